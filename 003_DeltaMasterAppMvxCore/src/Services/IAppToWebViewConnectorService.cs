/*
 * Declares the contract between view models and the report web view: full or scrolled display,
 * zoom, pivot navigation, view changes and turning user interaction on or off.
 */
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using System.Threading.Tasks;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IAppToWebViewConnectorService
    {
        /// <summary>
        /// Settable, so the IReportWebView it drives can be assigned or replaced at runtime.
        /// </summary>
        IReportWebView WebView { get; set; }

        Task ShowFullReport();
        Task ShowScrolledReport();

        Task<bool> IsReportScaled();
        void SetZoomActive(bool active);
        void ZoomPlus();
        void ZoomMinus();

        // pivot table navigation like in desktop BI
        void SetPivotNavigationActive(bool active);
        void NavigateIn(bool autoNavigation);
        void NavigateOut(bool autoNavigation);

        void ViewChanged();
        void DisableInteractions();
        void SetWebViewUserInteractionEnabled(bool enabled);
    }
}
