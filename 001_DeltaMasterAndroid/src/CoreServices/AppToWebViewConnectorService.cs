/*
 * Relays report and web-view commands from shared code to whichever activity is on top, provided
 * that activity itself implements the same connector interface. Each call looks the activity up
 * again through GetService, so commands reach the screen that is visible at that moment. When no
 * suitable activity exists, the command is silently dropped.
 */
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.App;

namespace DeltaMaster.Android.CoreServices
{
    public class AppToWebViewConnectorService : IAppToWebViewConnectorService
    {
        public IReportWebView WebView { get; set; }

        public void SetZoomActive(bool active)
        {
            var service = GetService();
            if (service != null)
            {
                service.SetZoomActive(active);
            }
        }

        /// <summary>
        /// With no target activity, the returned task completes at once without doing anything.
        /// </summary>
        public async Task ShowFullReport()
        {
            var service = GetService();
            if (service != null)
            {
                await service.ShowFullReport();
            }
        }

        public async Task ShowScrolledReport()
        {
            var service = GetService();
            if (service != null)
            {
                await service.ShowScrolledReport();
            }
        }

        public async Task<bool> IsReportScaled()
        {
            var service = GetService();
            // Returns true when no activity can answer, so callers treat an unknown state as
            // scaled; otherwise the activity's answer is awaited.
            return service == null || await service.IsReportScaled();
        }

        public void ZoomMinus()
        {
            var service = GetService();
            if (service != null)
            {
                service.ZoomMinus();
            }
        }

        public void ZoomPlus()
        {
            var service = GetService();
            if (service != null)
            {
                service.ZoomPlus();
            }
        }
        
        public void ViewChanged()
        {
            var service = GetService();
            if (service != null)
            {
                service.ViewChanged();
            }
        }

        public void SetWebViewUserInteractionEnabled(bool enabled)
        {
            var service = GetService();
            if (service != null)
            {
                service.SetWebViewUserInteractionEnabled(enabled);
            }
        }

        public void SetPivotNavigationActive(bool active)
        {
            var service = GetService();
            if (service != null)
            {
                service.SetPivotNavigationActive(active);
            }
        }

        /// <summary>
        /// The autoNavigation flag is passed through unchanged; this class adds no logic of its
        /// own.
        /// </summary>
        public void NavigateIn(bool autoNavigation)
        {
            var service = GetService();
            if (service != null)
            {
                service.NavigateIn(autoNavigation);
            }
        }

        public void NavigateOut(bool autoNavigation)
        {
            var service = GetService();
            if (service != null)
            {
                service.NavigateOut(autoNavigation);
            }
        }

        public void DisableInteractions()
        {
            var service = GetService();
            if (service != null)
            {
                service.DisableInteractions();
            }
        }

        /// <summary>
        /// Yields null both when there is no top activity and when the top activity does not
        /// implement the interface; every public member guards against that null.
        /// </summary>
        private IAppToWebViewConnectorService GetService()
        {
            return ActivityHelper.GetTopActivity() as IAppToWebViewConnectorService;
        }
    }
}
