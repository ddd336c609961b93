namespace Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl
{
    /// <summary>
    /// The script side of a loaded report page, as a report web view exposes it.
    /// </summary>
    public class ReportProxy
    {
    }
}
