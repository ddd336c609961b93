/*
 * Two guard helpers that throw the imported ApplicationException when a boolean is false, with a
 * message prefix that names the kind of check.
 */
using Pelmerel.Mobile.Commons.Core.Exceptions;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common
{
    public static class Assertion {
		public static void Require(bool precondition, string conditionDescription = null)
		{
            if (!precondition)
			{
			    // A null description gives just "Precondition failed"; the description "x" gives
			    // "Precondition failed: x".
			    throw new ApplicationException("Precondition failed" + (conditionDescription != null ? ": " + conditionDescription : ""));
			}
		}

		public static void Assert(bool condition, string conditionDescription = null)
		{
            if (!condition)
			{
                throw new ApplicationException("Assertion failed" + (conditionDescription != null ? ": " + conditionDescription : ""));
            }
		}
	}
}
