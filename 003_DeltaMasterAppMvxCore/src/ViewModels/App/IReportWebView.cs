/*
 * Declares a report web view that exposes its ReportProxy and an interaction flag, and loads HTML
 * asynchronously with cancellation.
 */
namespace DeltaMasterApp.Mvx.Core.ViewModels.App
{
    using System.Threading;
    using System.Threading.Tasks;

    using Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl;

    public interface IReportWebView
    {
        ReportProxy ReportProxy { get; }
        bool UserInteractionEnabled { get; set; }
        Task LoadHtml(string html, CancellationToken cancellationToken);
    }
}
