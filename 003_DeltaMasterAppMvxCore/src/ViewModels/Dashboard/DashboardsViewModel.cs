/*
 * Runs a paged dashboard. Page 0 is the application dashboard, and any later pages are report
 * dashboards built from the chosen application's report tree. Choosing an application goes through
 * RefreshDashboard, which loads its details and builds report pages via RefreshReportDashboards.
 * It then moves to a report page, or navigates to the application screen when no usable page
 * exists. Tapping the toolbar title opens a folder view bar, and ApplyViewAsync applies the chosen
 * view, updates titles and KPIs, and publishes ReportDataUpdatedMessage, whose handler rebuilds
 * the report pages. Messenger subscriptions are kept in tokens so each can be replaced rather than
 * stacked, and UpdateTitle is re-run after every page or data change because the toolbar title
 * depends on CurrentPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Strings = Pelmerel.Mobile.DeltaMaster.Core.Utils.Strings;
using Microsoft.Extensions.Logging;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    /// <summary>
    /// The base class supplies Messenger, DialogService, MvxNavigationService, LocalStorage,
    /// DataService and the toolbar and navigation bar view models, all wired from the constructor
    /// arguments.
    /// </summary>
    public class DashboardsViewModel : MessageHandlerViewModel<object, object>
    {
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IApplicationLoader _applicationLoader;
        private readonly IDeviceService _deviceService;
        private readonly IViewLoader _viewLoader;
        private readonly IReportPreviewCacheCore _reportPreviewCache;
        private readonly IReportWebService _reportWebService;
        private readonly IWebService _webService;
        private readonly SessionBasedModel _sessionBasedModel;
        private readonly ContextMenuHelper _contextMenuHelper;

        /// <summary>
        /// Title for page 0 in multi-application mode; null after a failed fetch, which makes
        /// UpdateTitle fall back to Strings.Portal.
        /// </summary>
        private string _portalText;

        /// <summary>
        /// Non-null while a shown error waits for a ReloadDataMessage; the handler unsubscribes it
        /// and sets it back to null.
        /// </summary>
        private MvxSubscriptionToken _reloadDataToken;
        /// <summary>
        /// Subscribed only once: the null check in Initialize keeps a repeated Initialize from
        /// adding a second handler.
        /// </summary>
        private MvxSubscriptionToken _updateReportsToken;
        /// <summary>
        /// One-shot subscription for the result of the view selection screen.
        /// </summary>
        private MvxSubscriptionToken _viewSelectedToken;
        private ErrorViewModel _errorViewModel;
        private bool _activityIndicator;
        private Application _lastApplication;
        /// <summary>
        /// Index 0 is the application dashboard; every rebuild below copies it first, and indices
        /// from 1 on are report dashboards, one per folder group.
        /// </summary>
        private ObservableCollection<DashboardBaseViewModel> _dashboardViewModels;
        private bool _isViewBarLoading;
        private bool _isViewBarVisible;
        private ObservableCollection<ElementSelection> _viewSelection;
        private View _currentView;
        /// <summary>
        /// Starts at -1 so that the first PageChanged(0) is not skipped as a repeat of the current
        /// page.
        /// </summary>
        private int _currentPage = -1;
        private MvxCommand<int> _pageChangedCommand;
        private MvxCommand<ElementSelection> _viewSelectionCommand;

        public ErrorViewModel ErrorViewModel
        {
            get => _errorViewModel;
            set
            {
                _errorViewModel = value;
                RaisePropertyChanged(() => ErrorViewModel);
            }
        }

        public bool ActivityIndicator
        {
            get => _activityIndicator;
            set
            {
                _activityIndicator = value;
                RaisePropertyChanged(() => ActivityIndicator);
            }
        }

        public Application LastApplication
        {
            get => _lastApplication;
            set
            {
                _lastApplication = value;
                RaisePropertyChanged(() => LastApplication);
            }
        }

        public ObservableCollection<DashboardBaseViewModel> DashboardViewModels
        {
            get => _dashboardViewModels;
            set
            {
                _dashboardViewModels = value;
                RaisePropertyChanged(() => DashboardViewModels);
            }
        }
        public bool IsViewBarLoading
        {
            get => _isViewBarLoading;
            set
            {
                _isViewBarLoading = value;
                RaisePropertyChanged(() => IsViewBarLoading);
            }
        }

        public string ViewBarLoadingText => Strings.LoadingView;

        public bool IsViewBarVisible
        {
            get => _isViewBarVisible;
            set
            {
                _isViewBarVisible = value;
                RaisePropertyChanged(() => IsViewBarVisible);
            }
        }

        public ObservableCollection<ElementSelection> ViewSelection
        {
            get => _viewSelection;
            set
            {
                _viewSelection = value;
                RaisePropertyChanged(() => ViewSelection);
            }
        }

        public View CurrentView
        {
            get => _currentView;
            set
            {
                // Cache old current view if the new value is not `null`
                // otherwise we receive a null view if loading the view failes offline
                if (value != null)
                {
                    _currentView = value;
                    RaisePropertyChanged(() => CurrentView);
                }
            }
        }

        /// <summary>
        /// Only PageChanged assigns this, so a title update follows each change.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            private set
            {
                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        /// <summary>
        /// This class only ever sets it to true, after report pages were rebuilt on a
        /// ReportDataUpdatedMessage.
        /// </summary>
        public bool AreReportsUpdated { get; set; }

        /// <summary>
        /// Gates ToolbarTitleClicked; ApplyViewAsync holds it false while it runs, so the folder
        /// view cannot be opened during an apply.
        /// </summary>
        public bool CanEditView { get; set; }

        /// <summary>
        /// Folder of the report page shown when the view bar was opened; UpdateCurrentView,
        /// ApplyViewAsync, UpdateKpis and DeleteReportPreviews all read it, so ShowFolderView must
        /// set it first.
        /// </summary>
        public Folder CurrentFolder { get; private set; }

        public DashboardsViewModel(
            IDialogService dialogService,
            ILoggerFactory loggerFactory,
            IApplicationLoader applicationLoader,
            IDeviceService deviceService,
            IReportWebService reportWebService,
            IMvxMessenger messenger,
            IViewLoader viewLoader,
            IReportPreviewCacheCore reportPreviewCache,
            IMvxNavigationService mvxNavigationService,
            IWebService webService,
            SessionBasedModel sessionBasedModel,
            ILocalStorage localStorage,
            ContextMenuHelper contextMenuHelper,
            DataService dataService)
            : base(messenger, dialogService, mvxNavigationService, localStorage, dataService)
        {
            _logger = loggerFactory.CreateLogger<DashboardsViewModel>();
            _loggerFactory = loggerFactory;
            _applicationLoader = applicationLoader;
            _deviceService = deviceService;
            _viewLoader = viewLoader;
            _reportPreviewCache = reportPreviewCache;
            _reportWebService = reportWebService;
            _webService = webService;
            _sessionBasedModel = sessionBasedModel;
            _contextMenuHelper = contextMenuHelper;

            ToolbarViewModel.Style = ToolbarStyle.Dashboard;

            NavigationbarViewModel.Style = NavigationbarStyle.Dashboard;

            // Clearing all local storage has to reach every page so their items' availability is
            // recomputed.
            LocalStorage.Changed += HandleClearStorage;
        }

        /// <summary>
        /// Only RemovedAll is acted on; any other storage state is ignored.
        /// </summary>
        private void HandleClearStorage(StorageOperationState state)
        {
            if (state == StorageOperationState.RemovedAll)
            {
                // Assumes Initialize has already assigned DashboardViewModels. A RemovedAll event
                // before that would enumerate null.
                foreach (var dashboardBaseViewModel in DashboardViewModels)
                {
                    dashboardBaseViewModel.UpdateItemsAvailability(state);
                }
            }
        }

        /// <summary>
        /// Builds the page list with only the application page, fetches the portal text and shows
        /// page 0; report pages are added later by RefreshDashboard.
        /// </summary>
        public override async Task Initialize()
        {
            // Assigned through the field, so no PropertyChanged is raised until the finished
            // collection is set below.
            _dashboardViewModels = null;

            var viewModels = new List<DashboardBaseViewModel>();

            var applicationDashboard = new ApplicationDashboardViewModel(
                _loggerFactory,
                _applicationLoader,
                Messenger,
                this,
                MvxNavigationService,
                _webService,
                _sessionBasedModel,
                LocalStorage,
                _contextMenuHelper,
                DataService);

            // The indicator covers the application dashboard's Init only; the portal text fetch
            // after it runs without it.
            ActivityIndicator = true;
            await applicationDashboard.Init();
            ActivityIndicator = false;

            viewModels.Add(applicationDashboard);

            DashboardViewModels = new ObservableCollection<DashboardBaseViewModel>(viewModels);

            try
            {
                // A failed portal text fetch is not fatal; null lets UpdateTitle use the default
                // portal title.
                _portalText = await _webService.GetPortalText();
            }
            catch (WebServiceException)
            {
                _portalText = null;
            }

            // On the first run CurrentPage is still -1, so this sets page 0 and its title.
            PageChanged(0);

            CanEditView = true;

            if (_updateReportsToken == null)
            {
                _updateReportsToken = Messenger.Subscribe<ReportDataUpdatedMessage>(OnReportUpdatedMessageArrived);
            }
        }

        /// <summary>
        /// Going offline reloads each page in place, unless a report page's application has no
        /// stored details, in which case all report pages are dropped. Any other mode reloads all
        /// applications and rebuilds the report pages of LastApplication.
        /// </summary>
        protected override async void OnDataServiceModeChanged(DataServiceMode mode)
        {
            base.OnDataServiceModeChanged(mode);

            if (mode == DataServiceMode.Offline)
            {
                var cleanReports = false;

                if (DashboardViewModels != null)
                {
                    foreach (var dashboardViewModel in DashboardViewModels)
                    {
                        if (dashboardViewModel is ApplicationDashboardViewModel)
                        {
                            await dashboardViewModel.ReloadOnDataServiceModeChange();
                        }
                        else if (dashboardViewModel is ReportDashboardViewModel reportDashboard)
                        {
                            // The first report page whose application lacks details ends the loop,
                            // so the remaining report pages are not reloaded, because they are
                            // removed below.
                            if (!reportDashboard.Application.DetailsAvailable)
                            {
                                cleanReports = true;
                                break;
                            }

                            await dashboardViewModel.ReloadOnDataServiceModeChange();
                        }
                    }

                    // With only the application page left, or the report pages about to be dropped,
                    // the view is moved back to page 0. PageChanged does nothing if that page is
                    // already current.
                    if (cleanReports || DashboardViewModels.Count == 1)
                    {
                        PageChanged(0);
                    }

                    if (cleanReports)
                    {
                        // A new collection holding only the application page is assigned so
                        // PropertyChanged is raised for DashboardViewModels.
                        var viewModels = new List<DashboardBaseViewModel> { DashboardViewModels[0] };
                        DashboardViewModels = new ObservableCollection<DashboardBaseViewModel>(viewModels);
                    }
                }
            }
            else
            {
                try
                {
                    // This runs inside an async void handler with no caller to receive exceptions,
                    // so failures are only logged.
                    await ReloadAllApplications(true);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error while reloading applications.");
                }
            }
        }

        protected override async void ToolbarRight2ButtonClicked()
        {
            base.ToolbarRight2ButtonClicked();

            // Show settings
            var result = await MvxNavigationService.Navigate<SettingsListViewModel, BoolParam, BoolParam>(new BoolParam());

            // Only a true Param from the settings screen triggers the reset; a null result or
            // false leaves everything as it was.
            if (result?.Param == true)
            {
                // Clear the cache. This forces to reload the settings when the dashboard is shown again.
                (DashboardViewModels[0] as ApplicationDashboardViewModel)?.ClearApplications();

                // Clear the data from the cache.
                DataService.MemoryCache.Clear();
                _reportPreviewCache.Clear();

                // Report pages are dropped so only the application page remains while the session
                // is reopened.
                RemoveReportDashboards();

                try
                {
                    // The session is reopened before reloading; reloadLastUsedApplication is
                    // false, so no report pages are rebuilt for LastApplication.
                    await _webService.OpenSession();
                    await ReloadAllApplications(true, false);
                }
                catch (WebServiceException exception)
                {
                    // Failures of either call are shown on the application page.
                    DashboardViewModels[0]?.ShowException(exception);
                }
            }
        }

        protected override void ToolbarRight1ButtonClicked()
        {
            base.ToolbarRight1ButtonClicked();
            ShowChangeModeView();
        }

        /// <summary>
        /// Refresh button: closes the view bar, then reloads with cache invalidation, rebuilding
        /// report pages for LastApplication.
        /// </summary>
        protected override async void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();

            HideViewBar();
            await ReloadAllApplications(true);
        }

        /// <summary>
        /// Does nothing until Initialize has produced at least one page. Reloads the application
        /// page, optionally rebuilds report pages for LastApplication, then refreshes the portal
        /// text and the title. Example: (true, false) reloads the application list and keeps the
        /// current page list unchanged.
        /// </summary>
        public async Task ReloadAllApplications(bool invalidateCache, bool reloadLastUsedApplication = true)
        {
            if (DashboardViewModels != null && DashboardViewModels.Count > 0)
            {
                HideError();

                ActivityIndicator = true;

                // Page 0 is the application dashboard, as every rebuild of the list keeps it
                // first.
                await (DashboardViewModels[0] as ApplicationDashboardViewModel).Reload(invalidateCache);

                if (reloadLastUsedApplication && LastApplication != null)
                {
                    try
                    {
                        var details = await LastApplication.GetDetails();
                        // Its result is ignored: when no report pages come out, this path does not
                        // open the application screen, unlike RefreshDashboard.
                        RefreshReportDashboards(LastApplication, details);
                    }
                    catch (ObjectException ex)
                    {
                        _logger.LogError(ex, "Error while reloading the last application.");
                        ShowError(ex);
                    }
                }

                try
                {
                    _portalText = await _webService.GetPortalText();
                }
                catch (WebServiceException)
                {
                    _portalText = null;
                }

                // The title is refreshed after the portal text, since page 0 may show it.
                UpdateTitle();

                ActivityIndicator = false;
            }
        }

        /// <summary>
        /// Called when an application, and optionally a folder, is chosen: records it as
        /// LastApplication, builds report pages, then moves to a page or opens the application
        /// screen.
        /// </summary>
        public async void RefreshDashboard(DashboardRefreshParams param)
        {
            HideError();
            ActivityIndicator = true;

            LastApplication = param.Application;

            var details = await param.Application.GetDetails();

            // Confidentiality levels of 2 and above show a notice every time the dashboard is
            // refreshed for this application, before its pages or its application screen open.
            if (details.ConfidentialityLevel.HasValue && details.ConfidentialityLevel >= 2)
            {
                await DialogService.ShowDialogAsync(Strings.Confidentiality, Strings.ConfidentialityMessage, Strings.OK);
            }

            // Example: SuppressReportDashboardPage true gives 0, so report pages are built but the
            // application page stays shown; false gives 1, the first report page. The folder
            // branch below replaces this value.
            var pageNumber = param.SuppressReportDashboardPage ? 0 : 1;
            // Without a folder the first report page is chosen; with one, the page whose folder
            // matches it.
            if (param.Folder == null)
            {
                if (RefreshReportDashboards(param.Application, details))
                {
                    PageChanged(pageNumber);
                }
                else
                {
                    // False means no usable report page, so the application's own screen is opened
                    // instead.
                    await OpenApplication(param.Application);
                }
            }
            else
            {
                if (RefreshReportDashboards(param.Application, details))
                {
                    pageNumber = GetIndexByDashboardFolder(param.Folder);
                    PageChanged(pageNumber);
                }
                else
                {
                    await OpenApplication(param.Application);
                }
            }

            // OpenApplication awaits the navigation result, so on that path the indicator stays on
            // until the application screen returns.
            ActivityIndicator = false;
        }

        /// <summary>
        /// Returns the last report page whose folder ID matches, or 1 when none does. Example:
        /// pages [app, A, B] with folder B gives 2; an unknown folder gives 1.
        /// </summary>
        private int GetIndexByDashboardFolder(Folder folder)
        {
            var pageNumber = 1;
            // Starts at 1 because index 0 is the application page, which the cast below could not
            // handle.
            for (var i = 1; i < DashboardViewModels.Count; i++)
            {
                // Each report dashboard is identified by its own folder; a page without one (its
                // tiles are shown in a folder not in the tree) matches no folder, as the parent of
                // its first report is another folder. The IDs are compared as strings.
                if (((ReportDashboardViewModel)DashboardViewModels[i]).Folder?.ID.ToString() == folder.ID.ToString())
                    pageNumber = i;
            }

            return pageNumber;
        }

        /// <summary>
        /// Rebuilds the list as the application page plus one ReportDashboardViewModel per folder
        /// group and reports whether a report page can be shown. Offline, the pages are replaced
        /// either way, but true is returned only if some report has stored details.
        /// </summary>
        private bool RefreshReportDashboards(Application application, ApplicationDetails details)
        {
            var reportList = GetReportListByApplication(details);

            // No report pages means the application has to be opened on its own screen instead. A
            // start folder with no tiles still falls through to the empty-list check below and
            // returns false, but it does not remove the existing report pages. Without details
            // (offline, for an application not stored) the report pages are removed.
            if ((details?.StartReport != null && !reportList.Any()) ||
                (details?.StartReport == null && details?.StartFolder == null && !reportList.Any()))
            {
                RemoveReportDashboards();
                return false;
            }

            // The application page is carried over so the list keeps it at index 0.
            var viewModels = new List<DashboardBaseViewModel> { DashboardViewModels[0] };

            if (reportList.Count == 0)
            {
                return false;
            }

            if (reportList.Count > 0)
            {
                // Each group becomes one page, in the order GetReportListByApplication returned
                // the groups.
                viewModels.AddRange(
                    reportList.Select(i => new ReportDashboardViewModel(
                        application,
                        i.Reports.ToList(),
                        i.Folder,
                        Messenger,
                        _loggerFactory,
                        this,
                        MvxNavigationService,
                        _sessionBasedModel,
                        LocalStorage,
                        _contextMenuHelper)));
            }

            DashboardViewModels = new ObservableCollection<DashboardBaseViewModel>(viewModels);

            // Example: offline with two groups whose reports all lack details, this returns false,
            // so RefreshDashboard opens the application screen even though report pages were
            // built.
            if (DataService.IsOffline)
            {
                foreach (var folderReports in reportList)
                {
                    foreach (var report in folderReports.Reports)
                    {
                        if (report.DetailsAvailable)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tile groups from ShowInFolders take precedence; only when no report declares tile
        /// folders does it fall back to grouping reports by the folder that contains them. Null
        /// details give an empty list.
        /// </summary>
        private List<FolderReports> GetReportListByApplication(ApplicationDetails applicationDetails)
        {
            var reportTileGroups = new List<FolderReports>();

            try
            {
                if (applicationDetails == null)
                {
                    return reportTileGroups;
                }

                reportTileGroups = GetAllReportTiles(applicationDetails.ReportRoot);

                if (!reportTileGroups.Any())
                {
                    reportTileGroups = GetAllFolderReports(applicationDetails.ReportRoot);
                }

                // A successful build clears any error shown earlier.
                HideError();
            }
            catch (ObjectException ex)
            {
                // On failure the error is shown and the list as assigned before the failure is
                // returned.
                ActivityIndicator = false;
                _logger.LogError(ex, "Error while getting report list.");
                ShowError(ex);
            }

            return reportTileGroups;
        }

        /// <summary>
        /// Depth-first walk: a folder's own ShowInFolder reports come before its subfolders'
        /// groups, and folders without such reports are left out. Example: root holding R1 and
        /// subfolder F holding R2 gives [(root, [R1]), (F, [R2])].
        /// </summary>
        private List<FolderReports> GetAllFolderReports(Folder folder)
        {
            var reportGroups = new List<FolderReports>();
            var reports = folder.Children.OfType<Report>().Where(r => r.ShowInFolder).ToList();
            if (reports.Count > 0)
            {
                reportGroups.Add(new FolderReports(folder, reports));
            }

            foreach (var reportTreeItem in folder.Children.OfType<Folder>())
            {
                reportGroups.AddRange(GetAllFolderReports(reportTreeItem));
            }

            return reportGroups;
        }

        /// <summary>
        /// Inverts each report's ShowInFolders list into folder ID to reports, so one report can
        /// appear on several pages. Example: R1 in {3, 5} and R2 in {5} give 3: [R1] and 5: [R1,
        /// R2].
        /// </summary>
        private List<FolderReports> GetAllReportTiles(Folder root)
        {
            var tileReports = root.GetDescendantReports()
                .Where(r => r.ShowInFolders != null && r.ShowInFolders.Any())
                .ToList();

            var folders = root.GetDescendants(false).OfType<Folder>().ToList();

            var folderReportDictionary = new Dictionary<int, List<Report>>();
            foreach (var report in tileReports)
            {
                foreach (var folderId in report.ShowInFolders)
                {
                    if (folderReportDictionary.ContainsKey(folderId))
                    {
                        folderReportDictionary[folderId].Add(report);
                    }
                    else
                    {
                        folderReportDictionary[folderId] = new List<Report> { report };
                    }
                }
            }

            // Folders are matched by RelativeFolderID; a key with no matching descendant folder
            // yields a group whose Folder is null.
            return folderReportDictionary
                .Select(m => new FolderReports(
                    folders.Find(f => f.BasicID.RelativeFolderID == m.Key),
                    m.Value))
                .ToList();
        }

        /// <summary>
        /// Keeps only the application page; with one page or none nothing changes and no
        /// PropertyChanged is raised.
        /// </summary>
        private void RemoveReportDashboards()
        {
            if (DashboardViewModels.Count > 1)
            {
                DashboardViewModels = new ObservableCollection<DashboardBaseViewModel>(
                    new List<DashboardBaseViewModel> { DashboardViewModels[0] });
            }
        }

        /// <summary>
        /// Pairs a folder, which can be null for tile groups, with the reports shown on its page.
        /// </summary>
        private class FolderReports
        {
            public Folder Folder { get; }
            public IReadOnlyList<Report> Reports { get; }

            public FolderReports(Folder folder, IReadOnlyList<Report> reports)
            {
                Folder = folder;
                Reports = reports;
            }
        }

        /// <summary>
        /// ErrorViewModel stays null until the first error, hence the null-conditional call.
        /// </summary>
        public void HideError()
        {
            ErrorViewModel?.Hide();
        }

        /// <summary>
        /// When the inner cause is a NoDatabaseCredentialException, the error is marked with
        /// ReloadWhenDismissed.
        /// </summary>
        public void ShowError(ObjectException exception)
        {
            var viewModel = ErrorViewModel.FromObjectException(exception);
            if (exception.InnerException is NoDatabaseCredentialException)
            {
                viewModel.ReloadWhenDismissed = true;
            }
            ShowError(viewModel);
        }


        /// <summary>
        /// Re-subscribes ReloadDataMessage on every shown error, dropping any earlier token, so one
        /// shown error leads to one reload.
        /// </summary>
        private void ShowError(ErrorViewModel errorViewModel)
        {
            ErrorViewModel = errorViewModel;

            if (_reloadDataToken != null)
            {
                Messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            }

            _reloadDataToken = Messenger.Subscribe<ReloadDataMessage>(OnReloadDataMessageArrived);

            ErrorViewModel.Show();
        }

        /// <summary>
        /// Clearing the token before the reload matters: if the reload shows a new error, ShowError
        /// subscribes again and that fresh token is not overwritten with null afterwards. After a
        /// session expiry the last application is selected again on the application page.
        /// </summary>
        private async void OnReloadDataMessageArrived(ReloadDataMessage message)
        {
            Messenger.Unsubscribe<ReloadDataMessage>(_reloadDataToken);
            _reloadDataToken = null;

            await ReloadAllApplications(true, false);

            if (message.IsSessionExpired && LastApplication != null)
            {
                var appDashboard =
                    DashboardViewModels.FirstOrDefault() as ApplicationDashboardViewModel;

                if (appDashboard != null)
                {
                    try
                    {
                        await appDashboard.SelectAppAndUpdateReportKpis(LastApplication.BasicID.ID, true);
                    }
                    catch (WebServiceException exception)
                    {
                        appDashboard.ShowException(exception);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the application screen and waits for its result; the returned IDs record where the
        /// user ended up so the back action in NavigationbarNavigateBackClicked can reopen that
        /// spot.
        /// </summary>
        private async Task OpenApplication(Application application)
        {
            var res = await MvxNavigationService.Navigate<ApplicationViewModel, ApplicationViewModelParams, ApplicationViewModelParams>(
                new ApplicationViewModelParams { ApplicationId = application.BasicID.AsNumber() });

            if (res != null)
            {
                NavigationbarViewModel.LastApplicationId = res.ApplicationId;
                NavigationbarViewModel.LastReportId = res.ReportId;
                NavigationbarViewModel.LastFolderId = res.FolderId;
            }
            else
            {
                // With no result only the application ID is recorded; the report and folder IDs
                // keep their previous values.
                NavigationbarViewModel.LastApplicationId = application.BasicID.AsNumber();
            }
        }

        /// <summary>
        /// Reopens the application screen at the last report or folder. -1 marks an unset ID, so
        /// nothing happens when only the application ID is known.
        /// </summary>
        protected override async void NavigationbarNavigateBackClicked()
        {
            base.NavigationbarNavigateBackClicked();

            if (NavigationbarViewModel.LastApplicationId > -1)
            {
                if (NavigationbarViewModel.LastFolderId > -1 || NavigationbarViewModel.LastReportId > -1)
                {
                    var res = await MvxNavigationService.Navigate<ApplicationViewModel, ApplicationViewModelParams, ApplicationViewModelParams>(
                        new ApplicationViewModelParams
                        {
                            ApplicationId = NavigationbarViewModel.LastApplicationId,
                            ReportId = NavigationbarViewModel.LastReportId,
                            FolderId = NavigationbarViewModel.LastFolderId
                        });

                    if (res != null)
                    {
                        NavigationbarViewModel.LastApplicationId = res.ApplicationId;
                        NavigationbarViewModel.LastReportId = res.ReportId;
                        NavigationbarViewModel.LastFolderId = res.FolderId;
                    }
                }
            }
        }

        #region Commands
        public IMvxCommand PageChangedCommand
        {
            get
            {
                // Created on first access and reused after that.
                _pageChangedCommand = _pageChangedCommand ?? new MvxCommand<int>(PageChanged);
                return _pageChangedCommand;
            }
        }

        #endregion

        #region Commands Methods
        /// <summary>
        /// -1 and the page already shown are ignored, which avoids redundant title updates.
        /// </summary>
        private void PageChanged(int pageNumber)
        {
            if (pageNumber == -1 || pageNumber == CurrentPage)
            {
                return;
            }

            CurrentPage = pageNumber;

            UpdateTitle();
        }

        /// <summary>
        /// Example: page 2 of three shows that report page's Title; page 0 shows the portal text or
        /// Strings.Portal in multi-application mode, else Strings.Application; a page above 0 with
        /// only one page gives an empty title.
        /// </summary>
        private void UpdateTitle()
        {
            ToolbarViewModel.Title = CurrentPage > 0
                ? (DashboardViewModels.Count > 1 ? // If the dashboards have been inited we can set the titles, otherwise we have to do it latered.
                    (DashboardViewModels[CurrentPage] as ReportDashboardViewModel)?.Title ?? string.Empty
                    : string.Empty)
                : _applicationLoader.IsMultiApplication()
                    ? _portalText ?? Strings.Portal
                    : Strings.Application;
        }

        /// <summary>
        /// Handles every ReportDataUpdatedMessage, including the one UpdateKpis publishes, by
        /// rebuilding the report pages of LastApplication from fresh details.
        /// </summary>
        private async void OnReportUpdatedMessageArrived(ReportDataUpdatedMessage message)
        {
            if (LastApplication != null)
            {
                UpdateTitle();
                var app = LastApplication;
                var details = await LastApplication.GetDetails();
                RefreshReportDashboards(app, details);
                AreReportsUpdated = true;
            }
        }
        #endregion

        #region Toolbar

        /// <summary>
        /// A title tap opens the folder view only online, on a report page, and while no view apply
        /// is running.
        /// </summary>
        protected override async void ToolbarTitleClicked()
        {
            base.ToolbarTitleClicked();

            if (DataService.IsOffline || CurrentPage == 0)
            {
                return;
            }

            if (CanEditView)
            {
                await ShowFolderView();
            }
        }

        /// <summary>
        /// Tablets toggle an inline view bar; phones navigate to a separate view selection screen.
        /// CurrentFolder is set from the shown page first because loading and applying the view
        /// both depend on it.
        /// </summary>
        private async Task ShowFolderView()
        {
            IsViewBarLoading = true;

            try
            {
                // The cast holds because ToolbarTitleClicked only gets here with CurrentPage above
                // 0.
                var reportDashboardViewModel = (ReportDashboardViewModel)DashboardViewModels[this.CurrentPage];
                CurrentFolder = reportDashboardViewModel.Folder;

                if (_deviceService.IsTablet())
                {
                    IsViewBarVisible = !IsViewBarVisible;

                    await UpdateCurrentView();

                    // ViewSelection doubles as the open state: it is filled only when the bar has
                    // just become visible and was empty, and cleared in every other case.
                    if (IsViewBarVisible && ViewSelection == null)
                    {
                        ViewSelection = new ObservableCollection<ElementSelection>(CurrentView.ElementSelections);
                    }
                    else
                    {
                        ViewSelection = null;
                    }
                }
                else
                {
                    await UpdateCurrentView();
                    ShowViewSelection();
                }
            }
            finally
            {
                // Runs even if loading the view throws, so the loading flag never stays on.
                this.IsViewBarLoading = false;
            }
        }

        private void ShowViewSelection(ViewViewModelParams parameters = null)
        {
            if (parameters != null)
            {
                MvxNavigationService.Navigate<ReportDashboardViewViewModel, ViewViewModelParams>(parameters);
            }
            else
            {
                // Without parameters the selection screen opens at index 0 with no header.
                MvxNavigationService.Navigate<ReportDashboardViewViewModel, ViewViewModelParams>(new ViewViewModelParams { Header = null, Index = 0, IsFolderSelected = true });
            }

            // This is a one-shot subscription, removed when the first ViewSelectedMessage arrives
            // or when the selection is shown again before that.
            if (_viewSelectedToken != null)
            {
                Messenger.Unsubscribe<ViewSelectedMessage>(_viewSelectedToken);
            }

            _viewSelectedToken = Messenger.Subscribe<ViewSelectedMessage>(OnViewSelectedMessageArrived);
        }

        /// <summary>
        /// Applies the chosen selections, then on tablets reloads the view so the inline bar shows
        /// the new selections.
        /// </summary>
        private async void OnViewSelectedMessageArrived(ViewSelectedMessage message)
        {
            Messenger.Unsubscribe<ViewSelectedMessage>(_viewSelectedToken);

            await ApplyViewAsync();

            if (_deviceService.IsTablet())
            {
                await UpdateCurrentView();
                ViewSelection = new ObservableCollection<ElementSelection>(CurrentView.ElementSelections);
            }
        }

        private async Task UpdateCurrentView()
        {
            CurrentView = await _viewLoader.GetFolderView(CurrentFolder.BasicID);
        }

        #endregion

        #region View Bar

        public IMvxCommand ViewSelectionCommand
        {
            get
            {
                // Created on first access and reused after that.
                _viewSelectionCommand = _viewSelectionCommand
                                        ?? new MvxCommand<ElementSelection>(ExecuteViewSelection);
                return _viewSelectionCommand;
            }
        }

        /// <summary>
        /// Index of the tapped selection within ViewSelection, passed to the selection screen;
        /// FindIndex gives -1 if no entry matches.
        /// </summary>
        public int ViewBarSelectionIndex { get; set; }

        /// <summary>
        /// Selections with no elements are ignored. Entries are matched on dimension ID and
        /// hierarchy ID together, so two hierarchies of one dimension map to different indices.
        /// </summary>
        private void ExecuteViewSelection(ElementSelection selection)
        {
            if (selection.Elements != null && selection.Elements.Any())
            {
                this.ViewBarSelectionIndex = ViewSelection.ToList().FindIndex(
                    s => s.Hierarchy.Dimension.ID == selection.Hierarchy.Dimension.ID &&
                         s.Hierarchy.ID == selection.Hierarchy.ID);

                ShowViewSelection(new ViewViewModelParams { Header = selection.Hierarchy.Name, Index = ViewBarSelectionIndex, IsFolderSelected = true });
            }
        }

        /// <summary>
        /// Sends CurrentView's element selections for CurrentFolder to the view loader, takes the
        /// returned view, updates titles and KPIs, drops cached previews and refreshes the title.
        /// ObjectExceptions are shown to the user; any other exception is only logged. CanEditView
        /// and the indicator are restored in finally.
        /// </summary>
        public async Task ApplyViewAsync()
        {
            try
            {
                CanEditView = false;
                ActivityIndicator = true;

                await this._viewLoader.GetFolderView(CurrentFolder.BasicID);
                var folderUpdates = await _viewLoader.ApplyFolderView(this.CurrentFolder.BasicID, this.CurrentView.ElementSelections);

                CurrentView = folderUpdates.View;

                UpdateKpis(folderUpdates);

                // Previews are no longer valid so we need to load new ones.
                DeleteReportPreviews();

                // The applied view is also stored on the folder object itself.
                CurrentFolder.View = CurrentView;
                UpdateTitle();
            }
            catch (ObjectException ex)
            {
                _logger.LogInformation(ex, "Error while applying view.");
                ShowError(ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while applying view.");
            }
            finally
            {
                ActivityIndicator = false;
                CanEditView = true;
            }
        }
        /// <summary>
        /// Resets indicator classes under CurrentFolder, fetches new indicator values for it, then
        /// walks every descendant to update titles and KPIs. Finally it publishes
        /// ReportDataUpdatedMessage, which makes OnReportUpdatedMessageArrived rebuild the report
        /// pages.
        /// </summary>
        private async void UpdateKpis(FolderUpdates folderUpdates)
        {
            var folderTreeRoot = new FolderViewModel(CurrentFolder, null, Messenger);
            folderTreeRoot.ResetChildReportIndicatorValueClasses();

            await this.RaisePropertyChanged(() => this.DashboardViewModels);

            // Uses LastApplication, which RefreshDashboard sets before any report page exists.
            var indicators = await _reportWebService.GetReportIndicatorsUpdate(LastApplication.BasicID.ID, folderTreeRoot.Folder.BasicID.RelativeFolderID);

            foreach (var reportTreeItem in folderTreeRoot.Folder.GetDescendants(true))
            {

                if (reportTreeItem is Report report)
                {
                    report.IsCalculated = false;
                    // The calculated flag is cleared for every report; UpdateTitle receives null
                    // when the update has no entry for this report.
                    report.UpdateTitle(folderUpdates.Reports.FirstOrDefault(r => r.Id == report.BasicID.RelativeReportID));

                    // With no indicators, or no entry for this report, its KPI values are left as
                    // they were.
                    if (indicators != null && indicators.IndicatorByReport.TryGetValue(report.BasicID, out var indicator))
                    {
                        report.UpdateKpiValues(indicator);
                    }
                }
                else if (reportTreeItem is Folder folder)
                {
                    folder.UpdateTitle(folderUpdates.Folders.FirstOrDefault(f => f.Id == folder.BasicID.RelativeFolderID));
                }
            }

            Messenger.Publish(new ReportDataUpdatedMessage(this));
        }

        /// <summary>
        /// Previews are cached per orientation, so both entries are invalidated for each report
        /// under the folder.
        /// </summary>
        private void DeleteReportPreviews()
        {
            foreach (var report in CurrentFolder.GetDescendantReports())
            {
                _reportPreviewCache.Invalidate(new PreviewID { DeviceOrientation = DeviceOrientation.Landscape, ReportID = report.BasicID });
                _reportPreviewCache.Invalidate(new PreviewID { DeviceOrientation = DeviceOrientation.Portrait, ReportID = report.BasicID });
            }
        }

        /// <summary>
        /// Resets all three so the next title tap starts from a closed bar; a null ViewSelection
        /// lets ShowFolderView fill it again.
        /// </summary>
        public void HideViewBar()
        {
            IsViewBarVisible = false;
            IsViewBarLoading = false;
            ViewSelection = null;
        }

        #endregion

        /// <summary>
        /// No navigation parameter is used; all setup happens in Initialize.
        /// </summary>
        public override void Prepare(object parameter) { }
    }
}
