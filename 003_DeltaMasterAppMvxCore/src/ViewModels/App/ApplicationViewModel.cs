/*
 * Drives the screen for one application: its reports are shown as swipeable pages and its folders
 * as selectable items, with a toolbar, a navigation bar and, on tablets, a view bar of element
 * selections. Prepare stores the requested application, report and folder ids, and Initialize then
 * finds the application in the loaded tree, builds the folder and report view models and opens a
 * start folder or report page. Other screens (report tree, context menu, export, view editing)
 * answer through messenger messages. Those handlers change the shared selection state:
 * CurrentReport, SelectedFolder, IsFolderSelected, _linkedReportID and CurrentView. That state
 * decides which object the view loader, title and error display act on. When a session expires,
 * the session is reopened, the report indicator cache is cleared and the data is loaded again.
 */
using System;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportTree;
using MvvmCross.Commands;
using System.Windows.Input;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Messages;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using DeltaMasterApp.Mvx.Core.Services;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using System.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.Export;
using DeltaMasterApp.Core.Services;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using IDialogService = DeltaMasterApp.Core.Services.IDialogService;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App
{
    /// <summary>
    /// The same parameter type goes in and out: Prepare reads ids from it, and Close hands back the
    /// ids of whatever report or folder is showing when the screen closes.
    /// </summary>
    public class ApplicationViewModel : MessageHandlerViewModel<ApplicationViewModelParams, ApplicationViewModelParams>
    {
        #region CONSTRUCTOR
        private readonly IAppToWebViewConnectorService _appToWebViewConnectorService;
        private readonly IDeviceService _deviceService;
        private readonly IViewLoader _viewLoader;
        private readonly ILogger _logger;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IApplicationLoader _appLoader;
        private readonly IReportPreviewCacheCore _reportPreviewCache;
        private readonly IReportWebService _reportWebService;
        private readonly IWebService _webService;
        /// <summary>
        /// Holds the report indicator cache, which is cleared and refilled after a session expiry.
        /// </summary>
        private readonly SessionBasedModel _sessionBasedModel;
        /// <summary>
        /// Builds the context menu commands and carries out the document loading, download and
        /// local removal actions chosen from that menu.
        /// </summary>
        private readonly ContextMenuHelper _contextMenuHelper;

        /// <summary>
        /// Messenger subscription tokens. The context-menu-open subscription lasts from Initialize
        /// until UnsubscribeOnFinish. The others are taken when a report tree, context menu, export
        /// or view screen is opened, and each handler drops its own subscription on the first
        /// message.
        /// </summary>
        private MvxSubscriptionToken _reportSelectedToken;
        private MvxSubscriptionToken _folderSelectedToken;
        private MvxSubscriptionToken _contextMenuActionToken;
        private MvxSubscriptionToken _viewSelectedToken;
        private MvxSubscriptionToken _exportActionToken;
        private MvxSubscriptionToken _contextMenuOpenToken;

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public ApplicationViewModel(
            IMvxMessenger messenger,
            IApplicationLoader appLoader,
            IAppToWebViewConnectorService appToWebViewConnectorService,
            IDeviceService deviceService,
            IViewLoader viewLoader,
            ILoggerFactory loggerFactory,
            IReportWebService reportWebService,
            IReportPreviewCacheCore reportPreviewCache,
            IMvxNavigationService mvxNavigationService,
            IWebService webService,
            SessionBasedModel sessionBasedModel,
            ContextMenuHelper contextMenuHelper,
            IDialogService dialogService,
            ILocalStorage localStorage,
            DataService dataService)
            : base(messenger, dialogService, mvxNavigationService, localStorage, dataService)
        {
            _appToWebViewConnectorService = appToWebViewConnectorService;
            _appLoader = appLoader;
            _deviceService = deviceService;
            _viewLoader = viewLoader;
            _loggerFactory = loggerFactory;
            // The factory is kept as well as the logger, because Initialize passes it into every
            // ReportViewModel it creates.
            _logger = _loggerFactory.CreateLogger<ApplicationViewModel>();
            _reportPreviewCache = reportPreviewCache;
            _reportWebService = reportWebService;
            _webService = webService;
            _sessionBasedModel = sessionBasedModel;
            _contextMenuHelper = contextMenuHelper;

            // CanEditView goes false only while ApplyViewAsync runs, and ToolbarTitleClicked
            // checks it, so view editing cannot be reopened during an apply.
            UserInteractionEnabled = true;
            CanEditView = true;
        }
        #endregion

        #region PROPERTIES

        private Application _application;
        public Application Application
        {
            get { return _application; }
            set
            {
                _application = value;
                RaisePropertyChanged(() => Application);
            }
        }

        private ApplicationDetails _applicationDetails;
        public ApplicationDetails ApplicationDetails
        {
            get { return _applicationDetails; }
            set
            {
                _applicationDetails = value;
                RaisePropertyChanged(() => ApplicationDetails);
            }
        }

        /// <summary>
        /// One entry per report whose details are available, in tree order. StartReportId and
        /// SelectedReportPage are positions in this collection, not report ids.
        /// </summary>
        private ObservableCollection<ReportViewModel> _items;
        public ObservableCollection<ReportViewModel> Items
        {
            get
            {
                return _items;
            }

            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// The report page being shown. It is null until the first ItemPageChanged and stays set
        /// while a folder is selected, so folder mode does not clear it.
        /// </summary>
        private ReportViewModel _currentReport;
        public ReportViewModel CurrentReport
        {
            get { return _currentReport; }
            set
            {
                _currentReport = value;
                RaisePropertyChanged(() => CurrentReport);
            }
        }

        private bool _activityIndicator;
        public bool ActivityIndicator
        {
            get { return _activityIndicator; }
            set
            {
                _activityIndicator = value;
                RaisePropertyChanged(() => ActivityIndicator);
            }
        }

        public bool UserInteractionEnabled { get; set; }

        public bool CanEditView { get; set; }

        /// <summary>
        /// Position in Items, not a report id. If Items holds reports with ids 7, 9 and 12 and
        /// report 9 is requested, Initialize sets this to 1; with no match it becomes 0.
        /// </summary>
        private int? _startReportId;
        public int? StartReportId
        {
            get { return _startReportId; }
            set
            {
                _startReportId = value;
                RaisePropertyChanged(() => StartReportId);
            }
        }

        /// <summary>
        /// Position in Items that OnReportSelectedMessageArrived sets when a report is chosen in
        /// the report tree.
        /// </summary>
        private int _selectedReportPage;
        public int SelectedReportPage
        {
            get { return _selectedReportPage; }
            set
            {
                _selectedReportPage = value;
                RaisePropertyChanged(() => SelectedReportPage);
            }
        }

        private FolderViewModel _selectedFolder;
        public FolderViewModel SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                _selectedFolder = value;
                RaisePropertyChanged(() => SelectedFolder);
            }
        }

        /// <summary>
        /// On tablets DoReportView toggles this. While it is true, page, folder and view changes
        /// rebuild Selections from CurrentView.
        /// </summary>
        private bool _viewBarVisible;
        public bool ViewBarVisible
        {
            get { return _viewBarVisible; }
            set
            {
                _viewBarVisible = value;
                RaisePropertyChanged(() => ViewBarVisible);
            }
        }

        private bool _viewBarLoading;
        public bool ViewBarLoading
        {
            get { return _viewBarLoading; }
            set
            {
                _viewBarLoading = value;
                RaisePropertyChanged(() => ViewBarLoading);
            }
        }

        public string ViewBarLoadingText
        {
            get { return Strings.LoadingView; }
        }

        /// <summary>
        /// Decides whether title, view loading, view applying and error display target
        /// SelectedFolder or CurrentReport.
        /// </summary>
        private bool _isFolderSelected;
        public bool IsFolderSelected
        {
            get { return _isFolderSelected; }
            set
            {
                _isFolderSelected = value;
                RaisePropertyChanged(() => IsFolderSelected);
            }
        }

        private ObservableCollection<FolderViewModel> _folders;
        public ObservableCollection<FolderViewModel> Folders
        {
            get
            {
                return _folders;
            }

            set
            {
                _folders = value;
                RaisePropertyChanged(() => Folders);
            }
        }

        /// <summary>
        /// Copy of CurrentView.ElementSelections shown in the view bar. It is set to null on every
        /// page or folder change, so DoReportView knows it must be rebuilt.
        /// </summary>
        private ObservableCollection<ElementSelection> _selections;
        public ObservableCollection<ElementSelection> Selections
        {
            get { return _selections; }
            set
            {
                _selections = value;
                RaisePropertyChanged(() => Selections);
            }
        }

        /// <summary>
        /// _reportId and _folderId come from Prepare, but Initialize may replace them with the
        /// application's start report or start folder.
        /// </summary>
        private int _reportId;

        private int _folderId;

        private int _applicationId;

        /// <summary>
        /// Report tree item to mark as current when the tree opens. Initialize sets it to -1, and
        /// the report and folder selection messages set it afterwards.
        /// </summary>
        private int CurrentTreeItemId { get; set; }

        /// <summary>
        /// ExportItem and StorableItem both point to the object whose context menu was opened last.
        /// Export, print, download and removal actions are applied to it.
        /// </summary>
        private IExportable ExportItem { get; set; }

        private IStorable StorableItem { get; set; }

        /// <summary>
        /// Set to Export or Print by the context menu action before the export screen opens. It is
        /// then passed on to that screen and to document loading.
        /// </summary>
        private ProvisioningType ProvisioningType { get; set; }

        protected DocumentType DocumentType { get; set; }

        /// <summary>
        /// Limits the work in ViewAppeared to the first appearance.
        /// </summary>
        private bool _wasAlreadyShown = false;

        /// <summary>
        /// Report that the web view has moved to from the current report through a link. Null means
        /// the current report itself. View loading, selection changes and view parameters use it in
        /// preference to CurrentReport's id.
        /// </summary>
        private ReportID _linkedReportID;

        /// <summary>
        /// Expanded nodes reported by the last ReportSelectedMessage. They are handed back to the
        /// report tree so it reopens in the same state.
        /// </summary>
        private List<int> _openNodes;

        #endregion

        #region MvxViewModel operations

        /// <summary>
        /// Called before Initialize. An id of zero or less means nothing of that kind was
        /// requested.
        /// </summary>
        public override void Prepare(ApplicationViewModelParams parameter)
        {
            _applicationId = parameter.ApplicationId;
            _reportId = parameter.ReportId;
            _folderId = parameter.FolderId;
        }

        /// <summary>
        /// Loads the application and opens its start page. Errors are caught by type: session
        /// expiry restarts the whole load through HandleInitSessionException, and any other
        /// ObjectException is shown in a dialog.
        /// </summary>
        public override async Task Initialize()
        {
            ActivityIndicator = true;
            _viewLoader.ClearData();

            try
            {
                // get the current complete Application tree and get the Application object with the ID _applicationID
                Application = _appLoader.GetApplications().ApplicationTree
                        .GetDescendants(false)
                        .OfType<Application>()
                        .FirstOrDefault(a => a.BasicID.AsNumber() == _applicationId);

                // The application is missing from the loaded tree, so the screen leaves for the
                // dashboards without building any collections.
                if (Application == null)
                {
                    // session or connection lost: go to main page
                    await MvxNavigationService.Navigate<DashboardsViewModel>();
                    return;
                }

                ToolbarViewModel.Title = Application.Title;
                ToolbarViewModel.Style = ToolbarStyle.Application;
                NavigationbarViewModel.Style = NavigationbarStyle.Application;
                // Recorded so the navigation bar knows which application was opened last.
                NavigationbarViewModel.LastApplicationId = _applicationId;

                // Now get the ApplicationDetails object
                ApplicationDetails = await Application.GetDetails();

                //create a new Observable Collection 
                Folders = new ObservableCollection<FolderViewModel>(ApplicationDetails.ReportRoot.GetDescendantReportItems(false).OfType<Folder>().Where(f => f.DetailsAvailable).Select(f => new FolderViewModel(f, this, Messenger)));

                // create the collection of reports
                Items = new ObservableCollection<ReportViewModel>(
                 ApplicationDetails.ReportRoot.GetDescendantReports().Where(report => report.DetailsAvailable).Select(r => new ReportViewModel(Messenger, _viewLoader, _loggerFactory, _appToWebViewConnectorService, r, this, _webService, DataService)));

                // Subscribed only now, because the context menu handler looks objects up in
                // ApplicationDetails, which is set just above.
                SubscribeOnStart();

                // default to start report/folder, if neither is given
                if (_reportId <= 0 && (_folderId > 0 || ApplicationDetails?.StartFolder?.BasicID.AsNumber() > 0))
                {
                    // An explicitly requested folder takes precedence over the start folder. For
                    // example, _folderId 0 with start folder 4 opens folder 4. The handler is
                    // called directly instead of through the messenger, and the method returns
                    // early, so no report page is activated and CurrentReport stays null.
                    _folderId = _folderId > 0 ? _folderId : ApplicationDetails.StartFolder.BasicID.AsNumber();
                    OnFolderSelectedMessageArrived(new FolderSelectedMessage(this, _folderId, -1));
                    ActivityIndicator = false;
                    return;
                }
                else if (_reportId <= 0 && ApplicationDetails?.StartReportID > 0)
                {
                    // No report or folder was requested and there is no start folder, so the
                    // application's start report is used.
                    _reportId = ApplicationDetails.StartReport.BasicID.AsNumber();
                }

                // Turns the report id into its position in Items by comparing numeric ids.
                if (_reportId > 0)
                {
                    // retrieve the viewmodel with _reportId
                    for (int i = 0; i < Items.Count; i++)
                    {
                        if (Items[i].Report.BasicID.AsNumber() == _reportId)
                        {
                            StartReportId = i;
                            break;
                        }
                    }
                }
                // Falls back to the first page when no report was requested or none of the pages
                // matched.
                if (StartReportId == null) {
                    StartReportId = 0;
                }

                // No tree item is marked as current until the user picks one in the report tree.
                CurrentTreeItemId = -1;
                ActivityIndicator = false;
                // Only start position 0 is activated here. This method does not call
                // ItemPageChanged for any other start position.
                if (Items.Count > 0 && StartReportId == 0)
                {
                    await ItemPageChanged(Items[0]);
                }
            }
            catch (ObjectException e)
            {
                // Session expiry wrapped in an ObjectException is handled as such. Any other
                // ObjectException stops the activity indicator and is shown in a dialog.
                if (e.InnerException is SessionExpiredException)
                    await HandleInitSessionException();
                else
                {
                    ActivityIndicator = false;
                    ErrorViewModel.ShowMessageForException(e, (title, message) => DialogService.ShowDialogAsync(title, message, Strings.OK));
                }
            }
            catch (SessionExpiredException)
            {
                await HandleInitSessionException();
            }
        }

        /// <summary>
        /// Restores the session after it expired during Initialize. It shows a dialog, reopens the
        /// session, selects this application again, drops the cached report indicators, starts
        /// fetching fresh ones and then runs Initialize again from the start.
        /// </summary>
        private async Task HandleInitSessionException()
        {
            await DialogService.ShowDialogAsync(Strings.SessionExpiredTitle, Strings.SessionExpiredDialogMessage, Strings.OK);
            await _webService.OpenSession();
            await _webService.SelectApplication(_applicationId);

            // Changing the strategy from refetching the reportIndicators to deleting them. This is the most secure way to sync with the current server state when the session got expired.
            _sessionBasedModel.ReportIndicatorCache.Clear();

            // Fetch the initial reportIndicators with the already implemented _reportIndicatorCache method.
            _sessionBasedModel.ReportIndicatorCache.UpdateInitialReportIndicatorsAsync(_applicationId, null);

            await Initialize();
        }

        /// <summary>
        /// The first appearance re-raises Items so bindings pick up the collection, and it points
        /// the web view connector at the current report's web view. When offline, the current
        /// report is also initialised and reloaded. Later appearances only run the base behaviour.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            if (_wasAlreadyShown)
            {
                return;
            }

            await RaisePropertyChanged(() => Items);

            _wasAlreadyShown = true;
            _appToWebViewConnectorService.WebView = CurrentReport?.WebView;

            if (DataService.IsOffline && CurrentReport != null)
            {
                await CurrentReport.Init();
                await CurrentReport.Reload();
            }
        }

        /// <summary>
        /// Do all cleanups like unsubscribe to observables etc.
        /// </summary>
        /// <param name="viewFinishing">If set to <c>true</c> the view is finishing permanently otherwise temporarily.</param>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            UnsubscribeOnFinish();
        }

        public void SubscribeOnStart()
        {
            _contextMenuOpenToken = Messenger.Subscribe<OpenContextMenuMessage>(OnOpenContextMenuMessageArrived);
        }

        /// <summary>
        /// The context-menu-open subscription is removed through the messenger. The other tokens
        /// are disposed when set, and disposing a token ends its subscription.
        /// </summary>
        public void UnsubscribeOnFinish()
        {
            Messenger.Unsubscribe<OpenContextMenuMessage>(_contextMenuOpenToken);
            _reportSelectedToken?.Dispose();
            _folderSelectedToken?.Dispose();
            _viewSelectedToken?.Dispose();
            _contextMenuActionToken?.Dispose();
            _exportActionToken?.Dispose();
        }

        /// <summary>
        /// Opens the report tree. Session or object errors from it are shown on the current report
        /// or folder.
        /// </summary>
        protected override async void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();
            try
            {
                await DoReportTree();
            }
            catch (SessionExpiredException e)
            {
                ShowException(e);
            }
            catch (ObjectException e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Passes the current application, tree item, folder, open nodes, report index and folder
        /// mode to the report tree, then waits for it to close. Only a true result sets up the
        /// selection subscriptions and checks whether the application's details are still
        /// available.
        /// </summary>
        private async Task DoReportTree()
        {
            if (Application != null)
            {
                var result = await MvxNavigationService.Navigate<ReportTreeModel, ReportTreeModelParams, BoolParam>(new ReportTreeModelParams { ApplicationId = Application.BasicID.AsNumber(), CurrentTreeItemId = CurrentTreeItemId, CurrentFolderId = SelectedFolder?.Folder.BasicID.AsNumber() ?? -1, OpenNodes = _openNodes, CurrentReportIndex = CurrentReport?.Report.Index ?? -1, IsFolderSelected = IsFolderSelected });
                if (result.Param)
                {
                    // unsubscribe on Navigate back, because internal order of calls
                    if (_reportSelectedToken != null)
                    {
                        // The previous subscription is removed first, so each report selection is
                        // handled once no matter how often the tree has been opened.
                        Messenger.Unsubscribe<ReportSelectedMessage>(_reportSelectedToken);
                    }

                    _reportSelectedToken = Messenger.Subscribe<ReportSelectedMessage>(OnReportSelectedMessageArrived);

                    // unsubscribe on Navigate back, because internal order of calls
                    if (_folderSelectedToken != null)
                    {
                        Messenger.Unsubscribe<FolderSelectedMessage>(_folderSelectedToken);
                    }
                    _folderSelectedToken = Messenger.Subscribe<FolderSelectedMessage>(OnFolderSelectedMessageArrived);


                    // The application's details are no longer available, so the screen navigates
                    // back instead of staying on it.
                    if (Application.DetailsAvailable == false)
                    {
                        NavigationbarViewModel.NavigateBackClickedCommand.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a context menu for the application, folder or report named in the message. Nothing
        /// happens for an unknown object. Nothing happens either when no command can execute; for
        /// example, a report with no executable availability commands and no executable export
        /// commands gets no menu.
        /// </summary>
        private async void OnOpenContextMenuMessageArrived(OpenContextMenuMessage message)
        {
            // get object from ApplicationDetail (can be null)
            var mainObject = GetObject(message.ObjectType, message.ObjectId);

            if (mainObject != null)
            {
                // create ContextMenuParam for the navigation
                var param = new ContextMenuParam();
                param.Title = mainObject.Title;
                param.Position = message.ItemPosition;
                var commands = _contextMenuHelper.CreateAvailibilityCommandsForObject(mainObject);
                param.Commands = commands.Concat(_contextMenuHelper.CreateExportCommands()).Where(command => command.CanExecute).ToList();
                if (param.Commands.Count > 0)
                {
                    // navigate to ContextMenuViewModel
                    await MvxNavigationService.Navigate<ContextMenuViewModel, ContextMenuParam>(param);

                    // Subscribed after navigation to the menu returns. The action handler removes
                    // this subscription again on its first message.
                    _contextMenuActionToken = Messenger.Subscribe<ContextMenuActionMessage>(OnContextMenuActionMessageArrived);

                    // set StorableItem and ExportItem to subscribe actions (export, print, download) to mainObject
                    StorableItem = mainObject;
                    ExportItem = mainObject;
                }
            }
        }

        /// <summary>
        /// Navigation is started without being awaited, after the subscription is in place. Each
        /// call replaces _exportActionToken.
        /// </summary>
        private void OpenExportMenu()
        {
            // subscribe to ExporActionMessage 
            _exportActionToken = Messenger.Subscribe<ExportActionMessage>(OnExportActionMessageArrived);

            // the actions (export, print, download) can only be subscribed to an IExportable
            MvxNavigationService.Navigate<ExportViewModel, ExportViewModelParams>(new ExportViewModelParams { ProvisioningType = ProvisioningType, ItemTypeName = ExportItem.GetItemTypeString() });
        }

        /// <summary>
        /// Answers the export screen: it drops the subscription first, then loads the chosen
        /// document type for ExportItem using the ProvisioningType set by the menu action.
        /// </summary>
        private void OnExportActionMessageArrived(ExportActionMessage message)
        {
            // unsubscribe to ExportActionMessage, because one message is enough
            Messenger.Unsubscribe<ExportActionMessage>(_exportActionToken);

            // Without a document type nothing is loaded. The subscription has already been removed
            // regardless.
            if (message.DocumentType == null)
                return;
            // load document in new tab or dialog
            DocumentType = message.DocumentType.Value;
            // ProvisioningType comes from the menu action, Export for export or Print for print.
            // DocumentType comes from the export screen, which gets the document back.
            _contextMenuHelper.LoadDocument(ExportItem, DocumentType, ProvisioningType, message.Sender);
        }

        /// <summary>
        /// Dispatches one menu action on StorableItem or ExportItem. Export and Print differ only
        /// in the ProvisioningType they set before opening the export screen. UpdateLocally is a
        /// download with the extra flag set. Cancelling and removal go through Util.LogExceptions,
        /// so their exceptions are handled there rather than passed on to the caller.
        /// </summary>
        private void OnContextMenuActionMessageArrived(ContextMenuActionMessage message)
        {
            // unsubscribe to ContextMenuActionMessage, because one message is enough
            Messenger.Unsubscribe<ContextMenuActionMessage>(_contextMenuActionToken);

            switch (message.ActionType)
            {
                case ContextMenuActionType.Export:
                    ProvisioningType = ProvisioningType.Export;
                    OpenExportMenu();
                    break;
                case ContextMenuActionType.Print:
                    ProvisioningType = ProvisioningType.Print;
                    OpenExportMenu();
                    break;
                case ContextMenuActionType.Download:
                    _contextMenuHelper.Download(StorableItem, Application);
                    break;
                case ContextMenuActionType.UpdateLocally:
                    _contextMenuHelper.Download(StorableItem, Application, true);
                    break;
                case ContextMenuActionType.CancelDownload:
                    Util.LogExceptions(() => { LocalStorage.CancelStoringObject(StorableItem); });
                    break;
                case ContextMenuActionType.RemoveLocally:
                    Util.LogExceptions(() => { _contextMenuHelper.RemoveObject(StorableItem); });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns null for an unknown type or id. An Application always maps to the application
        /// itself, whatever the id.
        /// </summary>
        private IMainObject GetObject(ObjectType? type, int? id)
        {
            IMainObject obj = null;
            switch (type)
            {
                case ObjectType.Application:
                    obj = Application;
                    break;
                case ObjectType.Folder:
                    obj = ApplicationDetails.ReportRoot.GetDescendants(true)
                            .OfType<Folder>()
                            .FirstOrDefault(f => f.BasicID.AsNumber() == id);
                    break;
                case ObjectType.Report:
                    obj = ApplicationDetails.ReportRoot.GetDescendants(true)
                                .OfType<Report>()
                                .FirstOrDefault(r => r.BasicID.AsNumber() == id);
                    break;
            }
            return obj;
        }

        protected override void ToolbarRight2ButtonClicked()
        {
            base.ToolbarRight2ButtonClicked();
            ShowChangeModeView();
        }

        /// <summary>
        /// Reloads the current report, then reloads its view data. Loading state is cleared, the
        /// report is selected again in the view loader, CurrentView is refreshed, and the view bar
        /// is rebuilt when it is visible. A session expiry reloads the report with the expiry flag,
        /// and the activity indicator is always turned off at the end.
        /// </summary>
        protected override async void ToolbarRight1ButtonClicked()
        {
            base.ToolbarRight1ButtonClicked();
            if (CurrentReport != null)
            {
                CurrentReport.ErrorViewModel?.Hide();
                await CurrentReport.Reload();

                // reload ViewBar
                ActivityIndicator = true;
                _viewLoader.ClearData();
                try
                {
                    await _viewLoader.SelectReportAsync(CurrentReport.Report.BasicID);
                    await SetCurrentView();
                    if (ViewBarVisible)
                    {
                        SetupViewBarSelections();
                    }
                }
                catch (NetworkException)
                {
                }
                catch (SessionExpiredException)
                {
                    await CurrentReport.Reload(isSessionExpired: true);
                }
                finally
                {
                    ActivityIndicator = false;
                }
            }
        }

        /// <summary>
        /// Every read creates a new command instance.
        /// </summary>
        public ICommand ItemPageChangedCommand
        {
            get { return new MvxAsyncCommand<ReportViewModel>(ItemPageChanged); }
        }

        /// <summary>
        /// Switches to the given report page. Activating the page already shown is ignored unless a
        /// folder is selected, so picking the current report while in folder mode still leaves
        /// folder mode. The previous page goes back to its preview, zoom and pivot navigation are
        /// turned off, selections, view and linked report are reset, and the new page's web view is
        /// connected before Init.
        /// </summary>
        private async Task ItemPageChanged(ReportViewModel toPage)
        {
            if (CurrentReport != null && CurrentReport.Report.BasicID.Equals(toPage.Report.BasicID) && !IsFolderSelected)
            {
                return;
            }

            if (CurrentReport != null)
            {
                await
                    Task.Run(() =>
                    {
                        CurrentReport.PreviewVisible = true;
                        CurrentReport.WebViewVisible = false;
                    });
            }

            NavigationbarViewModel.ZoomEnabled = false;
            NavigationbarViewModel.NavigateEnabled = false;
            NavigationbarViewModel.LastReportId = toPage.Report.BasicID.AsNumber();
            if (IsFolderSelected)
            {
                IsFolderSelected = false;
            }

            // remove the "busy" bar immediately
            CurrentReport?.CancelLoad();

            Selections = null;

            CurrentReport = toPage;
            CurrentView = null;
            _linkedReportID = null;

            CurrentReport.ActivityIndicator = true;
            _appToWebViewConnectorService.WebView = toPage.WebView;
            await toPage.Init();

            // Only tablets with the view bar open load the view here. On phones CurrentView stays
            // null until the view is requested.
            if (_deviceService.IsTablet() && ViewBarVisible)
            {
                ViewBarLoading = true;
                CurrentView = await _viewLoader.GetCurrentViewAsync(toPage.Report.BasicID);
                CurrentReport.ActivityIndicator = false;

                SetupViewBarSelections();

                ViewBarLoading = false;
            }

            CurrentReport.ActivityIndicator = false;

            // When the description is already present the title is set at once.
            if (toPage.ViewDescription != null)
            {
                UpdateTitle();
            }
            else
            {
                // If the description is not there yet, the title is set once the report publishes
                // it. The handler is removed first, so a page keeps at most one.
                toPage.PropertyChanged -= OnReportViewDescriptionChanged;
                toPage.PropertyChanged += OnReportViewDescriptionChanged;
            }
        }

        /// <summary>
        /// Only a change of ViewDescription updates the title; other property changes are ignored.
        /// </summary>
        private void OnReportViewDescriptionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ReportViewModel.ViewDescription))
            {
                UpdateTitle();
            }
        }

        /// <summary>
        /// Any nonzero state shows the border on every page, and state 0 hides all of them.
        /// </summary>
        private void PageScrollStateChanged(int state)
        {
            foreach (var i in Items)
            {
                i.BorderVisible = state != 0;
            }
        }

        public ICommand PageScrollStateChangedCommand
        {
            get { return new MvxCommand<int>(PageScrollStateChanged); }
        }

        /// <summary>
        /// Handles the web view moving to a linked report or back. When back on the current report,
        /// the web view is asked whether the report is fully scaled: true gives Overview and false
        /// gives Detail. Otherwise the current scaling is re-applied. For example, in application 3
        /// with current relative report 5, linked id 8 gives ReportID(3, 8), while 5, 0 or a
        /// negative id give null. The view is then reloaded for whichever report is now shown.
        /// </summary>
        public async Task ChangedToLinkedReport(int linkedReportId)
        {
            if (linkedReportId == CurrentReport.Report.BasicID.RelativeReportID)
            {
                var fullScaled = await _appToWebViewConnectorService.IsReportScaled();
                SetReportScaling(fullScaled ? ReportScaling.Overview : ReportScaling.Detail);
            }
            else
            {
                UpdateReportScaling();
            }

            if (linkedReportId > 0)
            {
                if (linkedReportId == CurrentReport.Report.BasicID.RelativeReportID)
                {
                    _linkedReportID = null;
                }
                else
                {
                    _linkedReportID = new ReportID(_applicationId, linkedReportId);
                }
            }
            else
            {
                _linkedReportID = null;
            }

            try
            {
                CurrentView = await _viewLoader.ReloadAndGetCurrentViewAsync(_linkedReportID ?? CurrentReport.Report.BasicID);
                if (ViewBarVisible)
                {
                    SetupViewBarSelections();
                }
            }
            catch (SessionExpiredException)
            {
                await CurrentReport.Reload(isSessionExpired: true);
            }
            catch (WebServiceException e)
            {
                ShowException(e);
            }
        }

        /// <summary>
        /// Reports are matched by their tree Index, not by their id. When a folder is shown and the
        /// chosen report is already at SelectedReportPage, ItemPageChanged is called directly,
        /// because the index does not change. SelectedFolder is cleared and the report toolbar and
        /// navigation bar styles are restored.
        /// </summary>
        private async void OnReportSelectedMessageArrived(ReportSelectedMessage message)
        {
            _openNodes = message.OpenNodes;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Report.Index == message.ReportIndex)
                {
                    if (IsFolderSelected && SelectedReportPage == i)
                    {
                        await ItemPageChanged(Items[i]);
                    }
                    SelectedReportPage = i;
                    break;
                }
            }
            CurrentTreeItemId = message.ReportTreeItemId;
            SelectedFolder = null;

            NavigationbarViewModel.Style = NavigationbarStyle.Application;
            ToolbarViewModel.Style = ToolbarStyle.Application;

            UpdateTitle();
        }

        /// <summary>
        /// Shows a folder. An unknown folder id leaves SelectedFolder null and changes nothing
        /// else. Otherwise folder mode is set, the folder's view is loaded, session errors are
        /// shown on the folder, and the view bar is rebuilt on tablets.
        /// </summary>
        private async void OnFolderSelectedMessageArrived(FolderSelectedMessage message)
        {
            SelectedFolder = Folders.FirstOrDefault(f => f.Folder.BasicID.AsNumber() == message.FolderId);
            if (SelectedFolder == null)
            {
                return;
            }

            CurrentTreeItemId = message.FolderTreeItemId;
            IsFolderSelected = true;

            NavigationbarViewModel.Style = NavigationbarStyle.Folder;
            NavigationbarViewModel.LastFolderId = SelectedFolder.Folder.BasicID.AsNumber();
            ToolbarViewModel.Style = ToolbarStyle.Folder;

            try
            {
                CurrentView = await _viewLoader.GetFolderView(SelectedFolder.Folder.BasicID);
            }
            catch (SessionExpiredException e)
            {
                ShowException(e);
            }

            Selections = null;
            if (_deviceService.IsTablet() && ViewBarVisible)
            {
                ViewBarLoading = true;

                SetupViewBarSelections();

                ViewBarLoading = false;
            }

            UpdateTitle();
        }

        /// <summary>
        /// Zooming and pivot navigation both switch the report to Detail scaling before they are
        /// enabled in the web view.
        /// </summary>
        protected override void NavigationbarZoomClicked(bool zoomActive)
        {
            base.NavigationbarZoomClicked(zoomActive);
            if (zoomActive)
            {
                EnsureDetailScaling();
            }
            _appToWebViewConnectorService.SetZoomActive(zoomActive);
        }

        protected override void NavigationbarZoomPlusClicked()
        {
            base.NavigationbarZoomPlusClicked();
            _appToWebViewConnectorService.ZoomPlus();
        }

        protected override void NavigationbarZoomMinusClicked()
        {
            base.NavigationbarZoomMinusClicked();
            _appToWebViewConnectorService.ZoomMinus();
        }

        protected override void NavigationbarNavigateClicked(bool navigateActive)
        {
            base.NavigationbarNavigateClicked(navigateActive);
            if (navigateActive)
            {
                EnsureDetailScaling();
            }
            _appToWebViewConnectorService.SetPivotNavigationActive(navigateActive);
        }

        protected override void NavigationbarNavigateInClicked(bool autoNavigation)
        {
            base.NavigationbarNavigateInClicked(autoNavigation);
            _appToWebViewConnectorService.NavigateIn(autoNavigation);
        }

        protected override void NavigationbarNavigateOutClicked(bool autoNavigation)
        {
            base.NavigationbarNavigateOutClicked(autoNavigation);
            _appToWebViewConnectorService.NavigateOut(autoNavigation);
        }

        /// <summary>
        /// Going back closes the screen and hands the current selection back through Close.
        /// </summary>
        protected override void NavigationbarNavigateBackClicked()
        {
            base.NavigationbarNavigateBackClicked();
            Close();
        }

        /// <summary>
        /// Reports which report or folder was showing when the screen closed. For example, folder 4
        /// selected gives ReportId -1 and FolderId 4, and report 9 showing gives ReportId 9 and
        /// FolderId -1. If the current report has no details and no report in Items has any, both
        /// are -1. A null CurrentReport makes the "is int" test false.
        /// </summary>
        public void Close()
        {
            int validReportId = -1;
            int validFolderId = -1;

            if (CurrentReport?.Report.DetailsAvailable == false && Items.All((i) => !i.Report.DetailsAvailable))
            {
                validReportId = -1;
            }
            else if (!IsFolderSelected && CurrentReport?.Report.BasicID.AsNumber() is int)
            {
                validReportId = CurrentReport.Report.BasicID.AsNumber();
            }
            else if (IsFolderSelected && this.SelectedFolder?.Folder.BasicID.AsNumber() is int)
            {
                validFolderId = SelectedFolder.Folder.BasicID.AsNumber();
            }

            MvxNavigationService.Close(this, new ApplicationViewModelParams { ApplicationId = _applicationId, ReportId = validReportId, FolderId = validFolderId });
        }
        /// <summary>
        /// Only a change of scaling triggers an update of the report.
        /// </summary>
        public void EnsureDetailScaling()
        {
            if (CurrentReport.Scaling != ReportScaling.Detail)
            {
                CurrentReport.Scaling = ReportScaling.Detail;
                UpdateReportScaling();
            }
        }

        /// <summary>
        /// Toggles between Overview and Detail. Any scaling other than Overview becomes Overview.
        /// </summary>
        public void ChangeReportScaling()
        {
            if (CurrentReport.Scaling == ReportScaling.Overview)
            {
                CurrentReport.Scaling = ReportScaling.Detail;
            }
            else
            {
                CurrentReport.Scaling = ReportScaling.Overview;
            }
            UpdateReportScaling();
        }

        /// <summary>
        /// Moves to Overview only when the report supports a full view and is not already in
        /// Overview.
        /// </summary>
        public void FullReportRequested()
        {
            if (CurrentReport == null) { return; }

            if (CurrentReport.Scaling != ReportScaling.Overview)
            {
                if (CurrentReport.FullReportSupported == true)
                {
                    SetReportScaling(ReportScaling.Overview);
                }
            }
        }

        private void SetReportScaling(ReportScaling scaling)
        {
            CurrentReport.Scaling = scaling;
            UpdateReportScaling();
        }

        /// <summary>
        /// Fire-and-forget: callers continue before the report has finished rescaling.
        /// </summary>
        public async void UpdateReportScaling()
        {
            if (CurrentReport == null) { return; }

            await CurrentReport.UpdateReportScaling();
        }

        /// <summary>
        /// View editing is not offered offline or while a view is being applied.
        /// </summary>
        protected override async void ToolbarTitleClicked()
        {
            base.ToolbarTitleClicked();
            if (DataService.IsOffline) { return; }
            if (CanEditView)
            {
                await DoReportView();
            }
        }

        /// <summary>
        /// The title depends on CurrentView, so it is updated before the change is raised.
        /// </summary>
        private View _currentView;
        public View CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                UpdateTitle();
                RaisePropertyChanged(() => CurrentView);
            }
        }

        /// <summary>
        /// On tablets this toggles the view bar, loads the view and builds the selections if they
        /// are missing. On phones it loads the view and opens the view screen with no hierarchy
        /// preselected. ViewBarLoading is cleared in every case.
        /// </summary>
        private async Task DoReportView()
        {
            // load ViewBar
            ViewBarLoading = true;

            try
            {
                if (_deviceService.IsTablet())
                {
                    ViewBarVisible = !ViewBarVisible;
                    await SetCurrentView();

                    if (Selections == null)
                    {
                        SetupViewBarSelections();
                    }
                }
                else
                {
                    await SetCurrentView();
                    ShowViews(null);
                }
            }
            catch (SessionExpiredException e)
            {
                ShowException(e);
            }
            finally
            {
                ViewBarLoading = false;
            }
        }

        /// <summary>
        /// Answers the view screen. It drops its subscription, applies the edited view and, on
        /// tablets, reloads the view and refreshes the view bar.
        /// </summary>
        private async void OnViewSelectedMessageArrived(ViewSelectedMessage message)
        {
            Messenger.Unsubscribe<ViewSelectedMessage>(_viewSelectedToken);

            await ApplyViewAsync();

            if (_deviceService.IsTablet())
            {
                await SetCurrentView();

                SetupViewBarSelections();
            }
        }

        /// <summary>
        /// The view description takes precedence. Without a view the folder title or the report's
        /// own view description is used, and with no folder or report the title is empty.
        /// </summary>
        private void UpdateTitle()
        {
            if (IsFolderSelected)
            {
                ToolbarViewModel.Title = SelectedFolder != null ? (CurrentView != null ? CurrentView.Description : SelectedFolder.Folder.Title) : "";
            }
            else
            {
                ToolbarViewModel.Title = CurrentReport != null ? (CurrentView != null ? CurrentView.Description : CurrentReport.ViewDescription) : "";
            }

        }

        public void DisableInteractions()
        {

            _appToWebViewConnectorService.DisableInteractions();
        }

        private IMvxCommand _selectionClickedCommand;
        public IMvxCommand SelectionClickedCommand
        {
            get
            {
                // Created once and reused on later reads.
                _selectionClickedCommand = _selectionClickedCommand ?? new MvxCommand<ElementSelection>(DoSelection);
                return _selectionClickedCommand;
            }
        }

        /// <summary>
        /// Position of the clicked hierarchy in Selections, matched by hierarchy name. It is -1
        /// when no name matches.
        /// </summary>
        public int ViewBarSelectionIndex { get; set; }

        /// <summary>
        /// Selections with no elements are ignored. Others open the view screen focused on that
        /// hierarchy for the linked report or the current report.
        /// </summary>
        private void DoSelection(ElementSelection selection)
        {
            if (selection.Elements != null && selection.Elements.Any())
            {
                ViewBarSelectionIndex = Selections.ToList().FindIndex((s) => s.Hierarchy.Name == selection.Hierarchy.Name);
                var parameters = new ViewViewModelParams { Header = selection.Hierarchy.Name, Index = ViewBarSelectionIndex, IsFolderSelected = IsFolderSelected, ReportId = _linkedReportID ?? CurrentReport?.Report.BasicID };
                ShowViews(parameters);
            }
        }

        /// <summary>
        /// Without parameters the view screen opens for the whole view. Navigation is not awaited,
        /// and each call replaces _viewSelectedToken with a new subscription.
        /// </summary>
        private void ShowViews(ViewViewModelParams parameters)
        {
            if (parameters != null)
            {
                MvxNavigationService.Navigate<ViewViewModel, ViewViewModelParams>(parameters);
            }
            else
            {
                MvxNavigationService.Navigate<ViewViewModel, ViewViewModelParams>(new ViewViewModelParams { IsFolderSelected = IsFolderSelected, ReportId = _linkedReportID ?? CurrentReport?.Report.BasicID });
            }

            _viewSelectedToken = Messenger.Subscribe<ViewSelectedMessage>(OnViewSelectedMessageArrived);
        }

        /// <summary>
        /// Applies the view asynchronously.
        /// </summary>
        /// <returns>The view as a task.</returns>
        public async Task ApplyViewAsync()
        {
            try
            {
                CanEditView = false;
                ActivityIndicator = true;
                FolderUpdates folderUpdates = null;
                if (IsFolderSelected)
                {
                    folderUpdates = await _viewLoader.ApplyFolderView(SelectedFolder.Folder.BasicID, CurrentView.ElementSelections);
                }
                else if (_linkedReportID != null)
                {
                    await _reportWebService.SetSelection(_linkedReportID, CurrentView.ElementSelections.Where(e => e.Changed).ToList());
                    // The view loader still holds the linked report's view as edited; it is read again as applied.
                    await _viewLoader.ReloadAndGetCurrentViewAsync(_linkedReportID);
                }
                else
                {
                    await _viewLoader.ApplyViewAsync();
                }
                await SetCurrentView();
                if (!IsFolderSelected)
                {
                    _appToWebViewConnectorService.ViewChanged();
                }
                else
                {
                    UpdateKpis(folderUpdates);
                    DeleteReportPreviews();
                    SelectedFolder.Folder.View = CurrentView;
                }
            }
            catch (ObjectException e)
            {
                // Known object and session errors are logged at information level and shown with
                // their own message. Any other exception is logged as an error and shown with a
                // generic title.
                _logger.LogInformation(e, "Error while applying view.");
                ShowException(e);
            }
            catch (SessionExpiredException e)
            {
                _logger.LogInformation(e, "Error while applying view.");
                ShowException(e);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while applying view.");
                ShowError(Strings.ObjectExceptionTitle, string.Empty);
            }
            finally
            {
                ActivityIndicator = false;
                CanEditView = true;
            }
        }

        /// <summary>
        /// Refreshes the selected folder's reports after a folder view was applied. Indicator value
        /// classes are reset and shown first, then new indicators are fetched. Every descendant
        /// report loses its cached details and gets its new title and KPI values, and descendant
        /// folders get new titles. The lists are then shown again and other listeners are told
        /// through ReportDataUpdatedMessage.
        /// </summary>
        private async void UpdateKpis(FolderUpdates folderUpdates)
        {
            var currentFolder = SelectedFolder;
            currentFolder.ResetChildReportIndicatorValueClasses();

            await RaisePropertyChanged(() => Items);

            var reportIndicators = await _reportWebService.GetReportIndicatorsUpdate(Application.BasicID.ID, currentFolder.Folder.BasicID.RelativeFolderID);
            foreach (var reportItem in currentFolder.Folder.GetDescendants(true))
            {
                if (reportItem is Pelmerel.Mobile.DeltaMaster.Core.Model.Report.Report report)
                {
                    // invalidate details cache
                    Items.FirstOrDefault(r => report.ID == r.Report.ID)?.ResetDetails();

                    // update title
                    report.UpdateTitle(folderUpdates.Reports.FirstOrDefault(r => r.Id == report.BasicID.RelativeReportID));

                    // update KpiValues
                    if (reportIndicators != null && reportIndicators.IndicatorByReport.TryGetValue(report.BasicID, out ReportIndicator reportIndicator))
                    {
                        report.UpdateKpiValues(reportIndicator);
                    }
                }
                else if (reportItem is Folder folder)
                {
                    // update title for folders
                    folder.UpdateTitle(folderUpdates.Folders.FirstOrDefault(f => f.Id == folder.BasicID.RelativeFolderID));
                }
            }

            await RaisePropertyChanged(() => Items);

            Messenger.Publish(new ReportDataUpdatedMessage(this));
        }

        /// <summary>
        /// Previews are cached per orientation, so both the portrait and the landscape entry of
        /// every report under the selected folder are invalidated.
        /// </summary>
        private void DeleteReportPreviews()
        {
            var reports = SelectedFolder.Folder.GetDescendantReports();
            foreach (var report in reports)
            {
                _reportPreviewCache.Invalidate(new Pelmerel.Mobile.DeltaMaster.Core.Report.PreviewID
                {
                    ReportID = report.BasicID,
                    DeviceOrientation = Pelmerel.Mobile.DeltaMaster.Core.Report.DeviceOrientation.Portrait
                });
                _reportPreviewCache.Invalidate(new Pelmerel.Mobile.DeltaMaster.Core.Report.PreviewID
                {
                    ReportID = report.BasicID,
                    DeviceOrientation = Pelmerel.Mobile.DeltaMaster.Core.Report.DeviceOrientation.Landscape
                });
            }
        }

        /// <summary>
        /// Rebuilds state after a session expiry while the screen is open. An online session is
        /// reopened and the application selected, the indicator cache is cleared and refetched, and
        /// the cached application details are dropped and loaded again. New titles and KPI values
        /// are then copied into the tree items already in use. In report mode the report is
        /// selected again, and the view and title are refreshed.
        /// </summary>
        public async Task UpdateExpiredReportTree()
        {
            var mode = DataServiceMode.Online;
            await _webService.OpenSession(mode);
            await _webService.SelectApplication(_applicationId, mode);

            // No report is current yet when the screen was opened on a folder.
            if (CurrentReport != null)
            {
                CurrentReport.ActivityIndicator = true;
            }

            // Changing the strategy from refetching the reportIndicators to deleting them. This is the most secure way to sync with the current server state when the session got expired.
            _sessionBasedModel.ReportIndicatorCache.Clear();

            // Fetch the initial reportIndicators with the already implemented _reportIndicatorCache method.
            _sessionBasedModel.ReportIndicatorCache.UpdateInitialReportIndicatorsAsync(_applicationId, null);

            // Invalidating the cached application reportTree and updating it. 
            var detailsId = new ID(new ApplicationID(_applicationId), ObjectType.ApplicationDetails);
            // The tree is dropped from memory and refetched with CachedAndRemote, so the new server
            // state replaces the cached one.
            DataService.MemoryCache?.Invalidate(detailsId);
            // CachedAndRemote with the memory entry just invalidated makes the details come from
            // the server.
            var details = (ApplicationDetails)await DataService.GetObjectBundleByIDAsync(detailsId, CachePolicy.CachedAndRemote, mode);
            var newReportTreeItems = details.ReportRoot.GetDescendantReportItems(false).ToList();


            // When one clicks on a report a reportView is opened with the currentReport property. It comes from the ReportHub on the webside, so it has up to date reportIndicators aswell as an integrated title.
            foreach (var reportItem in (CurrentReport?.Report.Root ?? SelectedFolder.Folder.Root).GetDescendantReportItems(false))
            {
                // Items are matched by ID between the tree in use and the freshly loaded one.
                var item = newReportTreeItems.FirstOrDefault(n => n.ID == reportItem.ID);

                reportItem.UpdateTitle(item);
                // Each item's stored view is cleared along with the title update.
                reportItem.View = null;
                if (reportItem is Report report)
                {
                    if (item is Report rep)
                    {
                        report.UpdateKpiValues(rep);
                    }
                }
            }

            // Only in report mode is the current report selected again; folder views are loaded by
            // id in SetCurrentView.
            if (!IsFolderSelected)
            {
                await _viewLoader.SelectReportAsync(CurrentReport.Report.BasicID);
            }

            await SetCurrentView();
            UpdateTitle();

            await RaisePropertyChanged(() => Items);
        }

        /// <summary>
        /// Errors are shown on the folder in folder mode and on the current report otherwise. The
        /// overloads below route WebServiceException and plain messages the same way.
        /// </summary>
        private void ShowException(ObjectException exception)
        {
            if (IsFolderSelected)
            {
                SelectedFolder.ShowException(exception);
            }
            else
            {
                CurrentReport.ShowException(exception);
            }
        }

        private void ShowException(WebServiceException exception)
        {
            if (IsFolderSelected)
            {
                SelectedFolder.ShowException(exception);
            }
            else
            {
                CurrentReport.ShowException(exception);
            }
        }

        public void ShowError(string title, string message)
        {
            if (IsFolderSelected)
            {
                SelectedFolder.ShowError(title, message);
            }
            else
            {
                CurrentReport.ShowError(title, message);
            }
        }

        /// <summary>
        /// A folder loads its folder view. A report loads the view of the linked report when there
        /// is one, and of the current report otherwise. Setting CurrentView also updates the title.
        /// </summary>
        private async Task SetCurrentView()
        {
            View currentView;
            if (IsFolderSelected)
            {
                currentView = await _viewLoader.GetFolderView(SelectedFolder.Folder.BasicID);
            }
            else
            {
                currentView = await _viewLoader.GetCurrentViewAsync(_linkedReportID ?? CurrentReport.Report.BasicID);
            }

            CurrentView = currentView;
        }

        /// <summary>
        /// Inverted: blocked true turns user interaction in the web view off.
        /// </summary>
        public void SetBlocked(bool blocked)
        {
            _appToWebViewConnectorService.SetWebViewUserInteractionEnabled(!blocked);
        }

        private void SetupViewBarSelections()
        {
            // Copied into a new collection, so later changes to Selections do not alter
            // CurrentView's list. CurrentView must be set before this is called.
            Selections = new ObservableCollection<ElementSelection>(CurrentView.ElementSelections);
        }
        #endregion
    }
}
