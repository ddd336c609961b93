/*
 * Drives the display of one report. It selects the report through the view loader and fetches its
 * ReportDetails. It then pushes the indicator, view description and HTML into bindable properties
 * and loads the HTML into the attached web view. Init runs the whole sequence and shows a preview
 * until loading ends. LoadAsync can be rerun with the token from the source that Init creates, and
 * CancelLoad cancels that source. Errors become an ErrorViewModel that reloads when dismissed, and
 * a ReloadDataMessage subscription then calls Reload. Reload clears the cached details and reruns
 * either Init, after a session expiry, or only LoadAsync.
 */
#region Using Directives
using System;
using System.Threading;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
#endregion

namespace DeltaMasterApp.Mvx.Core.ViewModels.App
{
    public class ReportViewModel : MvxViewModel
    {
        #region Fields
        private readonly IMvxMessenger _messenger;
        private readonly IViewLoader _viewLoader;
        private readonly ILogger _logger;
        private readonly IAppToWebViewConnectorService _appToWebViewConnectorService;
        private readonly IWebService _webService;
        private readonly DataService _dataService;
        /// <summary>
        /// Created anew by each Init. Its token is passed to LoadAsync, Reload reuses it,
        /// CancelLoad cancels it, and UpdateReportScaling stops once it is cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The single active ReloadDataMessage subscription; ShowError replaces it and it is
        /// dropped when the message arrives.
        /// </summary>
        private MvxSubscriptionToken _reloadDataToken;

        private Report _report;
        private ErrorViewModel _errorViewModel;
        private IndicatorValueClass _currentIndicator;
        private bool _borderVisible;

        private bool _previewVisible;
        private bool _webViewVisible;
        private string _htmlText;

        private string _viewDescription;
        private bool _activityIndicator;
        private ReportScaling _scaling;
        #endregion Fields

        public Report Report
        {
            get { return _report; }
            set
            {
                // A null assignment is ignored, so Report keeps its previous value and no change
                // is raised.
                if (value != null)
                {
                    _report = value;
                    RaisePropertyChanged(() => Report);
                }
            }
        }

        /// <summary>
        /// Gets or sets the error view model.
        /// </summary>
        /// <value>The error view model.</value>
        public ErrorViewModel ErrorViewModel
        {
            get { return _errorViewModel; }
            set
            {
                _errorViewModel = value;
                RaisePropertyChanged(() => ErrorViewModel);
            }
        }


        public IndicatorValueClass CurrentIndicator
        {
            get { return _currentIndicator; }
            set
            {
                _currentIndicator = value;
                RaisePropertyChanged(() => CurrentIndicator);
            }
        }

        public bool BorderVisible
        {
            get { return _borderVisible; }
            set
            {
                _borderVisible = value;
                RaisePropertyChanged(() => BorderVisible);
            }
        }

        public bool PreviewVisible
        {
            get { return _previewVisible; }
            set { SetProperty(ref _previewVisible, value); }
        }
        
        public bool WebViewVisible
        {
            get { return _webViewVisible; }
            set
            {
                _webViewVisible = value;
                RaisePropertyChanged(() => WebViewVisible);
            }
        }

        public string HtmlText
        {
            get { return _htmlText; }
            set { SetProperty(ref _htmlText, value); }
        }
        public ReportDetails ReportDetails { get; private set; }

        public string ViewDescription
        {
            get { return _viewDescription; }
            set
            {
                _viewDescription = value;
                RaisePropertyChanged(() => ViewDescription);
            }
        }

        public bool ActivityIndicator
        {
            get { return _activityIndicator; }
            set { SetProperty(ref _activityIndicator, value); }
        }

        public ReportScaling Scaling
        {
            get { return _scaling;}
            set { SetProperty(ref _scaling, value); }
        }

        public bool? FullReportSupported { get; set; }
        /// <summary>
        /// When null, LoadAsyncInternal stores the HTML in HtmlText without loading it into a view.
        /// </summary>
        public IReportWebView WebView { get; set; }
        public ApplicationViewModel ParentViewModel { get; }
        public bool IsBlockingViewNeeded
        {
            // A blocking view is needed whenever the service lacks ReportBlocksInScaledMode support.
            get { return !_webService.Features.IsFeatureSupported(WebServiceFeature.ReportBlocksInScaledMode); }
        }

        #region Constructors

        public ReportViewModel(IMvxMessenger messenger, IViewLoader viewLoader, ILoggerFactory loggerFactory, IAppToWebViewConnectorService appToWebViewConnectorService, Report report, ApplicationViewModel parentViewModel, IWebService webService, DataService dataService)
        {
            _messenger = messenger;
            _viewLoader = viewLoader;
            _logger = loggerFactory.CreateLogger<ReportViewModel>();
            _appToWebViewConnectorService = appToWebViewConnectorService;
            _webService = webService;
            _dataService = dataService;
            Report = report;
            ParentViewModel = parentViewModel;
        }

        #endregion

        public async Task Init()
        {
            // LoadAsync handles its own exceptions, so these handlers mainly receive failures from
            // SelectReportAsync and the steps before the load.
            try
            {
                // Captured before loading, because LoadAsyncInternal fills ReportDetails. If
                // details were already present, a 2000 ms pause follows the load before the web
                // view replaces the preview.
                var wasReportDetailsSet = ReportDetails != null;

                // A fresh source for each Init means that a cancellation from an earlier
                // CancelLoad does not affect this run.
                _cancellationTokenSource = new CancellationTokenSource();
                PreviewVisible = true;
                WebViewVisible = false;

                // Starts from the indicator stored on the report; LoadAsyncInternal replaces it
                // only when the details carry a calculated class.
                CurrentIndicator = _report.IndicatorValueClass;

                await _viewLoader.SelectReportAsync((ReportID)Report.ID.BasicID);

                // Set on every Init, so a reinitialized report returns to overview scaling.
                Scaling = ReportScaling.Overview;
                await LoadAsync(_cancellationTokenSource.Token);

                if (wasReportDetailsSet)
                {
                    await Task.Delay(2000);
                }

                WebViewVisible = true;
                PreviewVisible = false;
            }
            catch (WebViewLoadBaseException)
            {
                ShowError(Strings.ReportDisplayErrorTitle, Strings.ReportDisplayErrorMessage);
            }
            catch (ContentNotInitializedException e)
            {
                _logger.LogInformation(e, "Error while initializing report.");
                ShowError(Strings.ReportDisplayErrorTitle, Strings.ReportDisplayErrorMessage);
            }
            catch (ObjectException e)
            {
                _logger.LogInformation(e, "Error while initializing report.");
                ShowException(e);
            }
            catch (SessionExpiredException e)
            {
                _logger.LogInformation(e, "Error while initializing report.");
                ShowException(e);
            }
            catch (Exception e)
            {
                // Other exceptions are only logged: no error view is shown and the preview stays
                // visible.
                _logger.LogError(e, "Error while initializing report.");
            }
        }

        public async Task LoadAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A cancellation ends the load quietly. Every other failure ends in an error view;
                // the generic case shows the display title with an empty message.
                await LoadAsyncInternal(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            catch (WebViewLoadBaseException)
            {
                ShowError(Strings.ReportDisplayErrorTitle, Strings.ReportDisplayErrorMessage);
            }
            catch (ContentNotInitializedException e)
            {
                _logger.LogInformation(e, "Error while loading report.");
                ShowError(Strings.ReportDisplayErrorTitle, Strings.ReportDisplayErrorMessage);
            }
            catch (ObjectException e)
            {
                _logger.LogInformation(e, "Error while loading report.");
                ShowException(e);
            }
            catch (SessionExpiredException e)
            {
                _logger.LogInformation(e, "Error while loading report.");
                ShowException(e);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while loading report.");
                ShowError(Strings.ReportDisplayErrorTitle, string.Empty);
            }
        }
        
        private async Task LoadAsyncInternal(CancellationToken cancellationToken)
        {
            // The token is checked here at entry and then passed to LoadHtml; the details fetch
            // takes no token.
            cancellationToken.ThrowIfCancellationRequested();

            // Details are fetched once and reused; Reload and ResetDetails set them to null to
            // force a new fetch.
            if (ReportDetails == null)
            {
                ReportDetails = await Report.GetReportDetailsAsync();
            }

            Report.IsCalculated = true;
            Report.SetCalculatedIndicatorValueClass(ReportDetails.CalculatedIndicatorValueClass);
            // A null calculated class keeps the previous indicator, for example the value Init
            // copied from the report.
            CurrentIndicator = ReportDetails.CalculatedIndicatorValueClass ?? CurrentIndicator;
            ViewDescription = ReportDetails.InitialViewDescription;

            HtmlText = ReportDetails.Html;

            if (WebView != null)
            {
                await WebView.LoadHtml(HtmlText, cancellationToken);
            }
        }

        public async Task Reload(bool isSessionExpired = false)
        {
            ActivityIndicator = true;

            // Discards the cached entry for this report, if a memory cache exists, before
            // reloading.
            _dataService.MemoryCache?.Invalidate(new ID(_report.BasicID, ObjectType.Report));

            // A session expiry while offline skips the tree update and goes straight to Init.
            if (isSessionExpired && _dataService.IsOnline)
            {
                // The parent is unblocked also when the tree update fails; the catch blocks then
                // stop the activity indicator and return without reloading.
                ParentViewModel.SetBlocked(true);
                try
                {
                    await ParentViewModel.UpdateExpiredReportTree();
                }
                catch (ObjectException e)
                {
                    _logger.LogInformation(e, "Error while reloading report.");
                    ShowException(e);
                    ActivityIndicator = false;
                    return;
                }
                catch (WebServiceException e)
                {
                    _logger.LogInformation(e, "Error while reloading report");
                    ShowException(e);
                    ActivityIndicator = false;
                    return;
                }
                finally
                {
                    ParentViewModel.SetBlocked(false);
                }
            }

            ActivityIndicator = true;

            // Clearing the details makes LoadAsyncInternal fetch them again.
            ReportDetails = null;
            if (isSessionExpired)
            {
                // Hands the current web view to the connector service, then reruns the full Init,
                // which creates a new cancellation source and shows the preview again.
                _appToWebViewConnectorService.WebView = WebView;
                await Init();
            }
            else
            {
                // Reuses the source from the last Init, which must have run. If CancelLoad
                // cancelled it, the load stops at its first check and nothing is reloaded.
                await LoadAsync(_cancellationTokenSource.Token);
            }

            ActivityIndicator = false;
        }

        public void ShowException(ObjectException exception)
        {
            var errorViewModel = ErrorViewModel.FromObjectException(exception);
            // Unlike the folder view, errors here are marked to reload when dismissed.
            errorViewModel.ReloadWhenDismissed = true;
            ShowError(errorViewModel);
        }

        public void ShowException(WebServiceException exception)
        {
            var errorViewModel = ErrorViewModel.FromWebServiceException(exception);
            errorViewModel.ReloadWhenDismissed = true;
            ShowError(errorViewModel);
        }

        public void ShowError(string title, string message)
        {
            // The third argument is true only when the title is exactly "Session expired"; any
            // other text gives false.
            ShowError(new ErrorViewModel(title, message, title == "Session expired")
            {
                ReloadWhenDismissed = true
            }
                );
        }

        private void ShowError(ErrorViewModel errorViewModel)
        {
            ErrorViewModel = errorViewModel;
            // Only one reload subscription is kept, so an error shown before the previous one has
            // been dismissed does not add another.
            if (_reloadDataToken != null)
            {
                _messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            }
            _reloadDataToken = _messenger.Subscribe<ReloadDataMessage>(OnReloadDataMessageArrived);
            ErrorViewModel.Show();
        }

        private async void OnReloadDataMessageArrived(ReloadDataMessage message)
        {
            // The subscription is dropped before reloading, so one message triggers one Reload.
            // The message's flag chooses the session-expired path.
            _messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            await Reload(message.IsSessionExpired);
        }

        public void ResetDetails()
        {
            // After this, the next LoadAsync fetches details again, and the report stays unmarked
            // as calculated until that load succeeds.
            ReportDetails = null;
            Report.IsCalculated = false;
            HtmlText = null;
        }

        public void CancelLoad()
        {
            // Does nothing before the first Init, when no source exists.
            _cancellationTokenSource?.Cancel();
        }

        public async Task UpdateReportScaling()
        {
            // Once the load has been cancelled, no scaling change is sent to the web view.
            if (_cancellationTokenSource?.Token.IsCancellationRequested == true)
            {
                return;
            }

            // Any exception from the connector is swallowed, so a scaling failure shows no error
            // view.
            try
            {
                // Reads the current Scaling without changing it. Overview disables interaction and
                // shows the full report; any other value enables interaction and shows the
                // scrolled report.
                if (Scaling == ReportScaling.Overview)
                {
                    _appToWebViewConnectorService.SetWebViewUserInteractionEnabled(false);
                    await _appToWebViewConnectorService.ShowFullReport();
                }
                else
                {
                    _appToWebViewConnectorService.SetWebViewUserInteractionEnabled(true);
                    await _appToWebViewConnectorService.ShowScrolledReport();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
