/*
 * Wraps an application's numeric ID with equality by number and string forms for storage and
 * debugging.
 */
using System.Diagnostics;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + ",nq}")]
    public class ApplicationID : IBasicID
	{
		public int ID { get; }

		public ApplicationID(int id)
		{
			ID = id;
		}

		public override bool Equals(object obj)
		{
			return (obj is ApplicationID && ((ApplicationID) obj).ID == ID);
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public string AsString()
		{
			// Pads the number to at least three digits, e.g. 7 becomes Application_007, while 1234
			// keeps all four digits.
			return $"Application_{ID:000}";
		}

		public int AsNumber()
		{
			return ID;
		}

		public override string ToString() => DebuggerDisplay;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string DebuggerDisplay
        {
            // ToString returns the same text, e.g. "[ApplicationID: Application 7]".
            get { return $"[ApplicationID: Application {ID}]"; }
        }
    }
}
