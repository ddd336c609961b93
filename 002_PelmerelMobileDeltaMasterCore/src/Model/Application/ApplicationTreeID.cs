/*
 * Provides the single ID of the application tree; the private constructor leaves the static
 * instance as the only one.
 */
using System.Diagnostics;

namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Application
{    

    [DebuggerDisplay("ApplicationTree Singleton")]
    public class ApplicationTreeID : IBasicID
	{
		public static readonly ApplicationTreeID BasicID = new ApplicationTreeID();

        /// <summary>
        /// BasicID is declared above this field, so static initialization sets it before this ID
        /// uses it.
        /// </summary>
        public static readonly ID ID = new ID(BasicID, ObjectType.ApplicationTree);

		private ApplicationTreeID()
		{
		}

		public int AsNumber()
		{
			return 0;
		}

		public override string ToString()
		{
			return "ApplicationTreeID: Singleton";
		}
	}
}
