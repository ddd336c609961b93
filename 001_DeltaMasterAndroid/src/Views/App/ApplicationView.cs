/*
 * Hosts one application's current report in the pager container. Whenever the view model's
 * CurrentReport changes, the container is emptied and refilled with a new item for that report,
 * and _webView is pointed at that report's web view. Page choices go through the view model's
 * page-changed command, which is how both the start page and later SelectedReportPage changes
 * become the current report. Calls from the report page and the web view's callbacks go to the
 * view model or its navigation bar view model. The connector calls go to _webView and do nothing
 * while no report is shown.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.Core.Content;
using DeltaMaster.Android.Views.Common;
using DeltaMaster.Android.Widgets;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Pelmerel.Mobile.DeltaMaster.Core.Model;

namespace DeltaMaster.Android.Views.App
{
    /// <summary>
    /// Shows an application: the current report's page in its web view, or a folder. The report
    /// page and its connector report back here, and the app's calls into the page go through here
    /// to the current report's web view.
    /// </summary>
    [Activity(Label = "Application", Theme = "@style/Theme.Dashboard")]
    public class ApplicationView : BaseFragmentActivity<ApplicationViewModel>, IWebCallback, IAppToWebViewConnectorService
    {
        /// <summary>
        /// Null while no report is shown; each use checks for that first.
        /// </summary>
        private ExtendedWebView _webView;

        public IReportWebView WebView
        {
            get => _webView;
            // A web view of any other type is stored as null, and the connector calls then do
            // nothing.
            set => _webView = value as ExtendedWebView;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.application_view);
            // A long press anywhere on the pager asks for the context menu of what is shown.
            FindViewById<ViewGroup>(Resource.Id.viewpager).LongClick += (sender, e) => OpenContextMenu();
            ViewModel.PropertyChanged += ViewModelPropertyChanged;
            // Shows a report that is already current when the activity is created, since no
            // property change will announce it.
            ShowCurrentReport();
            // The pager opens at the start page; turning to one other than the first reports it.
            if (ViewModel.CurrentReport == null)
            {
                // The start id is used as a page index. With no start id, page 0 is used, and
                // TurnTo leaves page 0 alone while no report is current.
                TurnTo(ViewModel.StartReportId ?? 0);
            }
        }

        protected override void OnDestroy()
        {
            // Unsubscribes so the view model stops calling into the destroyed activity.
            ViewModel.PropertyChanged -= ViewModelPropertyChanged;
            base.OnDestroy();
        }

        protected override Color GetStatusBarColor()
        {
            return new Color(ContextCompat.GetColor(this, Resource.Color.primary_dark));
        }

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ApplicationViewModel.CurrentReport))
            {
                ShowCurrentReport();
            }
            else if (e.PropertyName == nameof(ApplicationViewModel.SelectedReportPage))
            {
                TurnTo(ViewModel.SelectedReportPage);
            }
        }

        /// <summary>
        /// As the pager bound to the report pages does: turning to another page than the one shown
        /// reports the page change.
        /// </summary>
        private void TurnTo(int page)
        {
            var items = ViewModel.Items;
            // With 3 items and no current report, page 2 runs the command for items[2], page 0
            // does nothing, and page 3 or -1 is ignored. With a report current, a page whose item
            // is already that report is skipped.
            if (items != null && page >= 0 && page < items.Count && items[page] != ViewModel.CurrentReport && (page > 0 || ViewModel.CurrentReport != null))
            {
                ViewModel.ItemPageChangedCommand.Execute(items[page]);
            }
        }

        /// <summary>
        /// Puts the current report's page item, with its web view, into the pager.
        /// </summary>
        private void ShowCurrentReport()
        {
            var pager = FindViewById<ViewGroup>(Resource.Id.viewpager);
            // The old item and reference are cleared first, so neither a report switch nor an
            // empty report leaves the previous web view reachable.
            pager.RemoveAllViews();
            _webView = null;
            if (ViewModel.CurrentReport == null)
            {
                return;
            }
            var item = new CustomListItemView(this, this, ViewModel.CurrentReport, pager, Resource.Layout.row_report);
            pager.AddView(item);
            // Read from the report after its item is in the pager; a web view that isn't an
            // ExtendedWebView leaves the connector calls as no-ops.
            _webView = ViewModel.CurrentReport.WebView as ExtendedWebView;
            // As the item's binding of Html to HtmlText would: a page loaded before the item existed.
            _webView?.LoadHtml(ViewModel.CurrentReport.HtmlText, default);
        }

        /// <summary>
        /// A long press on the page asks for the menu of the folder or report shown.
        /// </summary>
        private void OpenContextMenu()
        {
            // The id is null when no folder, or no report, is selected.
            var message = ViewModel.IsFolderSelected
                ? new OpenContextMenuMessage(this, ObjectType.Folder, ViewModel.SelectedFolder?.Folder.BasicID.AsNumber(), 0)
                : new OpenContextMenuMessage(this, ObjectType.Report, ViewModel.CurrentReport?.Report.BasicID.AsNumber(), 0);
            // Only published here; whatever subscribes to the messenger decides how to show the
            // menu.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(message);
        }

        #region Calls from the report page

        public void ShowError(string title, string message) => ViewModel.ShowError(title, message);

        public void NotifyFullReportSupportedChanged() => _webView?.UpdateFullReportSupported();

        public void SetBlocked(bool blocked) => ViewModel.SetBlocked(blocked);

        public void FullReportRequested() => ViewModel.FullReportRequested();

        /// <summary>
        /// Recorded only on a current report; otherwise the value is dropped.
        /// </summary>
        public void ReportIndicatorChanged(IndicatorValueClass indicatorValueClass) =>
            ViewModel.CurrentReport?.Report.SetCalculatedIndicatorValueClass(indicatorValueClass);

        /// <summary>
        /// The caller gets no task to wait for; the view model's work continues after this returns.
        /// </summary>
        public async void ChangedToLinkedReport(int folderOrReportId) => await ViewModel.ChangedToLinkedReport(folderOrReportId);

        public void SetProxiedWebRequestResponse(string requestId, bool success, string responseText) =>
            _webView?.SetProxiedWebRequestResponse(requestId, success, responseText);

        public void SetAutoNavigation(bool autoNavigation) => ViewModel.NavigationbarViewModel.AutoNavigate = autoNavigation;

        public void LockAutoNavigation() => ViewModel.NavigationbarViewModel.AutoNavigateLocked = true;

        public void UnlockAutoNavigation() => ViewModel.NavigationbarViewModel.AutoNavigateLocked = false;

        #endregion

        #region IWebCallback

        public void Attached()
        {
            // Once the web view is attached, the report shows the live page instead of its
            // preview.
            if (ViewModel.CurrentReport != null)
            {
                ViewModel.CurrentReport.WebViewVisible = true;
                ViewModel.CurrentReport.PreviewVisible = false;
            }
        }

        /// <summary>
        /// Pinching in zooms out through the minus command, and PinchOut zooms in through the plus
        /// command.
        /// </summary>
        public void PinchIn() => ViewModel.NavigationbarViewModel.ZoomMinusClickedCommand.Execute();

        public void PinchOut() => ViewModel.NavigationbarViewModel.ZoomPlusClickedCommand.Execute();

        public void IsNavigable(bool navigable) => ViewModel.NavigationbarViewModel.NavigateEnabled = navigable;

        public void IsZoomable(bool zoomable) => ViewModel.NavigationbarViewModel.ZoomEnabled = zoomable;

        public void FullReportSupported(bool supported)
        {
            if (ViewModel.CurrentReport != null)
            {
                ViewModel.CurrentReport.FullReportSupported = supported;
            }
        }

        #endregion

        #region IAppToWebViewConnectorService, for the current report's web view

        /// <summary>
        /// Returns a completed task at once, whether or not a web view exists.
        /// </summary>
        public Task ShowFullReport()
        {
            _webView?.ShowFullReport();
            return Task.CompletedTask;
        }

        public Task ShowScrolledReport()
        {
            _webView?.ShowScrolledReport();
            return Task.CompletedTask;
        }

        /// <summary>
        /// With no web view, the report counts as scaled.
        /// </summary>
        public Task<bool> IsReportScaled() => _webView?.IsReportScaled() ?? Task.FromResult(true);

        public void SetZoomActive(bool active) => _webView?.SetSemanticZoomActive(active);

        public void ZoomPlus() => _webView?.SemanticallyZoomIn();

        public void ZoomMinus() => _webView?.SemanticallyZoomOut();

        public void SetPivotNavigationActive(bool active) => _webView?.SetPivotNavigationActive(active);

        public void NavigateIn(bool autoNavigation) => _webView?.NavigateIn(autoNavigation);

        public void NavigateOut(bool autoNavigation) => _webView?.NavigateOut(autoNavigation);

        public void ViewChanged() => _webView?.ViewChanged();

        public void DisableInteractions() => _webView?.DisableInteractions();

        public void SetWebViewUserInteractionEnabled(bool enabled)
        {
            if (_webView != null)
            {
                _webView.UserInteractionEnabled = enabled;
            }
        }

        #endregion
    }
}
