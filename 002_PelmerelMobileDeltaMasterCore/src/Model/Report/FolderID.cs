/*
 * Identifies a folder by an application number and a folder number relative to that application,
 * with value equality over both numbers.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
    using System.Diagnostics;

    [DebuggerDisplay("{DebuggerDisplay,nq}")]
	public class FolderID : IBasicID
    {
        public int ApplicationID { get; }

        public int RelativeFolderID { get; }

        public FolderID(int applicationID, int relativeFolderID)
        {
            ApplicationID = applicationID;
            RelativeFolderID = relativeFolderID;
        }

        public override bool Equals(object obj)
        {
            return obj is FolderID && ((FolderID) obj).ApplicationID == ApplicationID && ((FolderID) obj).RelativeFolderID == RelativeFolderID;
        }

        public override int GetHashCode()
        {
            return ApplicationID.GetHashCode() ^ RelativeFolderID.GetHashCode();
        }

        /// <summary>
        /// Packs both numbers into one int, with the application in the upper 16 bits. For example,
        /// application 3 and folder 5 give 3*65536+5 = 196613. A folder number of 65536 or more
        /// carries into the application bits.
        /// </summary>
        public int AsNumber()
        {
            return (ApplicationID << 16) + RelativeFolderID;
        }

        public override string ToString()
        {
            return DebuggerDisplay;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string DebuggerDisplay
        {
            get { return $"[FolderID: Folder {RelativeFolderID}, Application {ApplicationID}]"; }
        }
    }
}
