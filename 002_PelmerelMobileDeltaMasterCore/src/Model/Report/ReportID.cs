/*
 * Identifies a report by application number and report number within that application. Value
 * equality over both lets it key dictionaries such as the session's calculation states.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Model.Report
{
    using System.Diagnostics;

    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public class ReportID : IBasicID
    {
        public int ApplicationID { get; }

        public int RelativeReportID { get; }

        public ReportID(int applicationID, int simpleReportID)
        {
            ApplicationID = applicationID;
            RelativeReportID = simpleReportID;
        }

        public override bool Equals(object obj)
        {
            return obj is ReportID && ((ReportID) obj).ApplicationID == ApplicationID && ((ReportID) obj).RelativeReportID == RelativeReportID;
        }

        public override int GetHashCode()
        {
            // Combines both numbers with XOR, so equal IDs always produce equal hashes, as Equals
            // requires.
            return this.ApplicationID ^ this.RelativeReportID;
        }

        public int AsNumber()
        {
            // Shifts the application into the upper 16 bits and adds the report number. For
            // example, application 2 with report 7 gives 2*65536+7 = 131079.
            return (this.ApplicationID << 16) + this.RelativeReportID;
        }

        public override string ToString()
        {
            return this.DebuggerDisplay;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string DebuggerDisplay
        {
            get { return $"[ReportID: Report {this.RelativeReportID}, Application {this.ApplicationID}]"; }
        }
    }
}
