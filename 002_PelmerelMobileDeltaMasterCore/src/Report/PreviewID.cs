using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace Pelmerel.Mobile.DeltaMaster.Core.Report
{
    /// <summary>
    /// The key of a cached report preview: one per report and device orientation.
    /// </summary>
    public class PreviewID
    {
        public ReportID ReportID { get; set; }

        public DeviceOrientation DeviceOrientation { get; set; }

        /// <summary>
        /// A name for the preview that is unique per report and orientation, usable as a file name.
        /// </summary>
        public string AsString() => $"{ReportID.ApplicationID}_{ReportID.RelativeReportID}_{DeviceOrientation}";

        public override bool Equals(object obj) => obj is PreviewID other && Equals(ReportID, other.ReportID) && DeviceOrientation == other.DeviceOrientation;

        public override int GetHashCode() => (ReportID?.GetHashCode() ?? 0) * 2 + (int)DeviceOrientation;
    }
}
