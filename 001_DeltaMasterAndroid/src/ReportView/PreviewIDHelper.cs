/*
 * Builds a preview identifier for a report from the report's BasicID and the device orientation at
 * the moment of the call. A later rotation therefore needs a new call to get a matching ID.
 */
using Android.Content;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Report;


using MvvmCross;

namespace DeltaMaster.Android.ReportView
{
    public class PreviewIDHelper
    {
        public static PreviewID CreateFromReport(Report report, Context context)
        {
            return new PreviewID
            {
                ReportID = report.BasicID,
                DeviceOrientation = context.Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Portrait
                        ? DeviceOrientation.Portrait
                        : DeviceOrientation.Landscape
            };
        }
    }
}
