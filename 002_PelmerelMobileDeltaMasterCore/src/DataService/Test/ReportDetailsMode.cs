/*
 * Report-detail variants in the data service's Test namespace, ranging from a single report to one
 * loaded from a URL.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Test
{
    public enum ReportDetailsMode
    {
        Single,
        OneOfThree,
        FontTest,
        ZoomTest,
        WebToAppConnectorTest,
        AppToWebConnectorTest,
        FromUrl
    }
}
