/*
 * Report display scale: an overview or a detail level.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.Report
{
    public enum ReportScaling
    {
        Overview,
        Detail
    }
}
