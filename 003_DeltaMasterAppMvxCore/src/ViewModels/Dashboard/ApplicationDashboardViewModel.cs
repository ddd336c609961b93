/*
 * Drives the application list on the dashboard. It opens a web session, loads the application tree
 * and flattens it into two bindable lists: one of application and group pairs, and one of rows
 * with optional group headers. Tapping a row selects the application on the server and refreshes
 * the report indicator cache. It then fetches the application details and asks the parent
 * dashboards view model to show the start report, the start folder or the application root. A long
 * press prepares the application for export, storage and the context menu. Session expiry and data
 * service mode changes trigger reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pelmerel.Mobile.Commons.Core;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.Utils;
using DeltaMasterApp.Mvx.Core.Services;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    /// <summary>
    /// ApplicationDashboardViewModel 
    /// </summary>
    public class ApplicationDashboardViewModel : DashboardBaseViewModel
    {
        private readonly IApplicationLoader _applicationLoader;
        private readonly IWebService _webService;
        /// <summary>
        /// Concrete data service, used here for its online flag and its memory cache of application
        /// details.
        /// </summary>
        private readonly DataService _dataService;

        /// <summary>
        /// Flat list of every loaded application paired with its group; null until the first Reload
        /// or ClearApplications.
        /// </summary>
        private ObservableCollection<ApplicationAndGroup> _items;

        /// <summary>
        /// Observable Collection of Application and Group
        /// </summary>
        public ObservableCollection<ApplicationAndGroup> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Rows for the list view: applications, each group's applications preceded by the group
        /// row when the tree has more than one top-level group.
        /// </summary>
        private ObservableCollection<ApplicationTreeItem> _applicationsAndGroups;
        /// <summary>
        /// Observable Collection of ApplicationTreeItems
        /// </summary>
        public ObservableCollection<ApplicationTreeItem> ApplicationsAndGroups
        {
            get { return _applicationsAndGroups; }
            set
            {
                _applicationsAndGroups = value;
                RaisePropertyChanged(() => ApplicationsAndGroups);
            }
        }

        /// <summary>
        /// Application Dashboard View Model Constructor
        /// </summary>
        /// <param name="loggerFactory">LoggerFactory</param>
        /// <param name="applicationLoader">Application Loader</param>
        /// <param name="messenger">MessengerService</param>
        /// <param name="parentViewModel">DashboardsViewModel</param>
        /// <param name="mvxNavigationService">MvxNavigationService</param>
        /// <param name="webService">IWebService</param>
        /// <param name="sessionBasedModel">SessionBasedModel</param>
        /// <param name="localStorage">ILocalStorage</param>
        /// <param name="contextMenuHelper">ContextMenuHelper</param>
        /// <param name="dataService">DataService</param>
        public ApplicationDashboardViewModel(ILoggerFactory loggerFactory,
            IApplicationLoader applicationLoader,
            IMvxMessenger messenger,
            DashboardsViewModel parentViewModel,
            IMvxNavigationService mvxNavigationService,
            IWebService webService,
            SessionBasedModel sessionBasedModel,
            ILocalStorage localStorage,
            ContextMenuHelper contextMenuHelper,
            DataService dataService)
            : base(messenger, loggerFactory, parentViewModel, mvxNavigationService, sessionBasedModel, localStorage, contextMenuHelper)
        {
            _applicationLoader = applicationLoader;
            _webService = webService;
            _dataService = dataService;
        }

        /// <summary>
        /// True only when the loaded applications belong to at least two distinct groups, compared
        /// by SimpleID.
        /// </summary>
        private bool _hasRealGroups;

        /// <summary>
        /// Has Real Groups
        /// </summary>
        public bool HasRealGroups
        {
            get { return _hasRealGroups; }
            set
            {
                _hasRealGroups = value;
                RaisePropertyChanged(() => HasRealGroups);
            }
        }

        /// <summary>
        ///     Opens session and executes first time application loading commands
        /// </summary>
        public async Task Init()
        {
            try
            {
                // A failed session open is shown and logged, and the method returns without
                // loading, so the lists keep their previous contents.
                await _webService.OpenSession();
            }
            catch (WebServiceException ex)
            {
                ShowException(ex);
                Logger.LogError(ex, "Error while initializing application dashboard.");
                return;
            }
            // The first load asks the loader to invalidate its cache.
            await Reload(true);
        }

        /// <summary>
        ///     Executes application loading commands to update properties
        /// </summary>
        public async Task Reload(bool invalidateCache)
        {
            HideError();
            try
            {
                // Both lists are emptied first, so the view shows nothing while loading and stays
                // empty if loading throws.
                WasViewAlreadyShown = false;
                Items = new ObservableCollection<ApplicationAndGroup>();
                ApplicationsAndGroups = new ObservableCollection<ApplicationTreeItem>();

                // Only top-level groups are read, and only their direct Application children are
                // collected below; applications directly under the tree root are not picked up.
                List<ApplicationGroup> groups = (await _applicationLoader.LoadApplications(invalidateCache)).ApplicationTree.Children.OfType<ApplicationGroup>().ToList();

                // Results are built in local collections and assigned at the end, so each bound
                // property raises one change notification instead of one per added row.
                ObservableCollection<ApplicationAndGroup> items = new ObservableCollection<ApplicationAndGroup>();
                ObservableCollection<ApplicationTreeItem> appsAndGroups = new ObservableCollection<ApplicationTreeItem>();
                foreach (ApplicationGroup group in groups)
                {
                    // Group header rows appear only with two or more groups; with a single group
                    // the list holds just its applications.
                    if (groups.Count > 1)
                        appsAndGroups.Add(group);
                    foreach (Application application in group.Children.OfType<Application>())
                    {
                        // The same ApplicationExt instance goes into both lists, so availability
                        // updates made through Items also reach the displayed rows.
                        ApplicationExt app = new ApplicationExt(application, LoggerFactory);
                        items.Add(new ApplicationAndGroup(app, group));
                        appsAndGroups.Add(app);
                    }
                }
                // Empty groups do not count: with groups A (two apps), B (none) and C (one app),
                // the IDs of A and C give 2, so this is true while B's header row is still shown;
                // with only A populated it is false.
                HasRealGroups = items.GroupBy(i => i.Group.SimpleID).Count() > 1;

                Items = items;
                ApplicationsAndGroups = appsAndGroups;
            }
            catch (ObjectException ex)
            {
                // Object and web service errors are shown to the user and logged; any other error
                // is only logged.
                ShowException(ex);
                Logger.LogError(ex, "Error while reloading application dashboard.");
            }
            catch (WebServiceException ex)
            {
                ShowException(ex);
                Logger.LogError(ex, "Error while reloading application dashboard.");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error while reloading application dashboard.");
            }
        }

        /// <summary>
        /// ReloadData 
        /// </summary>
        protected override async void ReloadData(bool isSessionExpired)
        {
            base.ReloadData(isSessionExpired);
            // On session expiry the session is reopened first; if that fails the error is shown
            // and nothing is reloaded.
            if (isSessionExpired)
            {
                try
                {
                    await _webService.OpenSession();
                }
                catch (WebServiceException ex)
                {
                    ShowException(ex);
                    Logger.LogError(ex, "Error while reloading application dashboard data.");
                    return;
                }
            }
            // Reloads with cache invalidation whether or not the session expired.
            await Reload(true);

            // The last opened application is re-selected only after an expired session; passing
            // true makes SelectAppAndUpdateReportKpis open the session once more before selecting.
            if (isSessionExpired && ParentViewModel.LastApplication != null)
            {
                //reload dashboards from li... they may have new indicators
                try
                {
                    await SelectAppAndUpdateReportKpis(ParentViewModel.LastApplication.BasicID.ID, true);
                }
                catch (WebServiceException ex)
                {
                    ShowException(ex);
                    Logger.LogError(ex, "Error while reloading application dashboard data.");
                }
            }
        }

        /// <summary>
        /// ReloadOnDataServiceModeChange
        /// </summary>
        public override async Task ReloadOnDataServiceModeChange()
        {
            // Reload(false) keeps the loader's cache; Reload catches errors thrown while loading,
            // so the indicator is switched off again after it.
            ParentViewModel.ActivityIndicator = true;
            await Reload(false);
            ParentViewModel.ActivityIndicator = false;
        }

        /// <summary>
        /// Updates availability of items.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void UpdateItemsAvailability(StorageOperationState state)
        {
            // Items is null before the first Reload or ClearApplications.
            if (Items == null)
            {
                return;
            }

            // Only applications are updated; group rows have no availability to update here.
            foreach (ApplicationAndGroup item in Items)
            {
                item.Application.UpdateAvailability(state);
            }
        }

        private MvxAsyncCommand<ApplicationTreeItem> _itemClickedCommand;

        /// <summary>
        /// ItemClicked Command
        /// </summary>
        public ICommand ItemClickedCommand
        {
            get
            {
                // Created once and reused; a tapped item that is not an Application, such as a
                // group row, reaches DoSelectApplication as null and is ignored.
                _itemClickedCommand = _itemClickedCommand ?? new MvxAsyncCommand<ApplicationTreeItem>(async ti =>
                {
                    await DoSelectApplication(ti as Application);
                });
                return _itemClickedCommand;
            }
        }

        /// <summary>
        /// Ignores null applications and those without details. Otherwise it runs the server
        /// selection and KPI refresh first, then fetches the details and picks the navigation
        /// target. Every exception path switches the parent's activity indicator off, and errors
        /// rethrown by NavigateTo end up in the general catch and are logged.
        /// </summary>
        private async Task DoSelectApplication(Application application)
        {
            HideError();
            if (application == null || !application.DetailsAvailable)
            {
                return;
            }
            ParentViewModel.ActivityIndicator = true;
            try
            {
                //Do this at each new application selection
                await SelectAppAndUpdateReportKpis(application.BasicID.ID, false);

                // Removes the cached ApplicationDetails entry for this application before
                // GetDetails is called; the null-conditional skips this when there is no memory
                // cache.
                _dataService.MemoryCache?.Invalidate(new ID(application.BasicID, ObjectType.ApplicationDetails));

                ApplicationDetails applicationDetails =
                    await application.GetDetails();
                // The indicator is switched off before navigation, and also when no details came
                // back.
                ParentViewModel.ActivityIndicator = false;
                if (applicationDetails == null)
                {
                    return;
                }

                // An ApplicationExt supplies its current, possibly merged, Indicator; if that is
                // null or the item is a plain Application, the static indicator is used. A Neutral
                // value class is passed to NavigateTo as having no weather.
                Indicator applicationIndicator = (application as ApplicationExt)?.Indicator ??
                                                 application.StaticIndicator;
                await NavigateTo(application,
                    Util.GetIndicatorValueClass(applicationIndicator).Equals(IndicatorValueClass.Neutral),
                    applicationDetails);
            }
            catch (ObjectException ex)
            {
                ParentViewModel.ActivityIndicator = false;
                ShowException(ex);
            }
            catch (WebServiceException ex)
            {
                ParentViewModel.ActivityIndicator = false;
                ShowException(ex);
            }
            catch (Exception ex)
            {
                ParentViewModel.ActivityIndicator = false;
                Logger.LogError(ex, "Error while selecting application.");
            }
        }

        /// <summary>
        /// Does nothing offline. Online, it reopens the session if asked, selects the application
        /// on the server, empties the report indicator cache and starts loading the application's
        /// initial report indicators. Web service exceptions reach the caller.
        /// </summary>
        public async Task SelectAppAndUpdateReportKpis(int applicationId, bool isSessionExpired)
        {
            if (_dataService.IsOnline)
            {
                if (isSessionExpired)
                {
                    await _webService.OpenSession();
                }
                await _webService.SelectApplication(applicationId);

                //do this when new data/session is loaded (after each new application selection for example)
                SessionBasedModel.ReportIndicatorCache.Clear();
                SessionBasedModel.ReportIndicatorCache.UpdateInitialReportIndicatorsAsync(applicationId, null);
            }
        }

        private MvxCommand<ApplicationTreeItem> _itemLongClickedCommand;

        /// <summary>
        /// ItemLongClicked Command
        /// </summary>
        public ICommand ItemLongClickedCommand
        {
            get
            {
                // Created once; items that are not an Application become null and are ignored by
                // DoApplicationMenu.
                _itemLongClickedCommand = _itemLongClickedCommand ?? new MvxCommand<ApplicationTreeItem>(ti =>
                {
                    DoApplicationMenu(ti as Application);
                });
                return _itemLongClickedCommand;
            }
        }

        /// <summary>
        /// DoApplicationMenu
        /// </summary>
        private void DoApplicationMenu(Application application)
        {

            if (application == null || !application.DetailsAvailable)
            {
                return;
            }


            // The same application becomes both the export and the storage target.
            ExportItem = application;
            //Storeable item
            StoreableItem = application;
            // Any earlier availability target is cleared. The menu position is the application's
            // index in the flat row list, which counts group rows: with groups A (a1, a2) and B
            // (b1) the rows are A, a1, a2, B, b1, so b1 is at 4.
            AvailabilityApplication = null;

            //ContextMenu
            ShowContextMenu(application.Title, ApplicationsAndGroups.IndexOf(application));
        }

        /// <summary>
        /// Chooses what the parent dashboard shows. The checks run in order, so a neutral indicator
        /// wins over any start report or start folder. Errors are logged and rethrown to
        /// DoSelectApplication.
        /// </summary>
        private async Task NavigateTo(Application application, bool hasNoWeather, ApplicationDetails applicationDetails)
        {
            try
            {
                // All three last IDs are reset first, so only the start-report branch leaves an
                // application and report ID recorded.
                ParentViewModel.NavigationbarViewModel.LastApplicationId = -1;
                ParentViewModel.NavigationbarViewModel.LastReportId = -1;
                ParentViewModel.NavigationbarViewModel.LastFolderId = -1;

                if (hasNoWeather)
                {
                    //Weather is neutral, no navigation
                    ReportDashboardsRefresh(application, null, false);
                }
                else if (applicationDetails.StartReport != null)
                {
                    //Navigate to start report    
                    ParentViewModel.NavigationbarViewModel.LastApplicationId = application.BasicID.AsNumber();
                    ParentViewModel.NavigationbarViewModel.LastReportId =
                        applicationDetails.StartReport.BasicID.AsNumber();
                    // Only this branch passes true, suppressing the report dashboard page while
                    // the start report IDs are recorded.
                    ReportDashboardsRefresh(application, null, true);
                }
                else if (applicationDetails.StartFolder != null)
                {
                    //No start report, but start folder, navigate to start folder
                    ReportDashboardsRefresh(application, applicationDetails.StartFolder, false);
                }
                else
                {
                    // No start report or folder: the application is shown without a folder.
                    ReportDashboardsRefresh(application, null, false);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Error while navigating.");
                throw;
            }
        }

        /// <summary>
        /// Packs the target into DashboardRefreshParams for the parent; a null folder means no
        /// specific folder is opened.
        /// </summary>
        private void ReportDashboardsRefresh(Application application, Folder folder, bool suppressReportDashboardPage)
        {
            ParentViewModel.RefreshDashboard(new DashboardRefreshParams
            {
                Application = application,
                Folder = folder,
                SuppressReportDashboardPage = suppressReportDashboardPage
            });
        }

        /// <summary>
        /// Clear application list
        /// </summary>
        public void ClearApplications()
        {
            // Both lists become empty rather than null, so a later UpdateItemsAvailability
            // iterates nothing.
            ApplicationsAndGroups = new ObservableCollection<ApplicationTreeItem>();
            Items = new ObservableCollection<ApplicationAndGroup>();
        }
    }
}
