/*
 * Presents the reports of one application, optionally within a folder, as a dashboard page. The
 * constructor copies the given list into an observable collection and subscribes to
 * SessionBasedModel.Changed, so every report's KPI values are raised again when the session data
 * changes. A tap opens the report in ApplicationViewModel and records in the parent's navigation
 * bar the application and report the user ended on. A long press points the base class's export
 * and storage targets at the report and shows the context menu. Mode switches and storage
 * operations are passed on to each report so its availability follows.
 * ReportDashboardViewViewModel only forwards its dependencies to ViewViewModel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Windows.Input;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Services;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    public class ReportDashboardViewModel : DashboardBaseViewModel
    {
        private ObservableCollection<Report> _reports;
        private Application _application;
        private MvxAsyncCommand<Report> _reportClickedCommand;
        private MvxCommand<Report> _reportLongClickedCommand;

        public ObservableCollection<Report> Reports
        {
            get => _reports;
            set
            {
                _reports = value;
                RaisePropertyChanged(() => Reports);
            }
        }

        public Application Application
        {
            get => _application;
            set
            {
                _application = value;
                RaisePropertyChanged(() => Application);
            }
        }

        public Folder Folder { get; }

        public string Title
        {
            get
            {
                // Falls back to the title of the first report's parent when no folder is given.
                // An empty list yields an empty string.
                return Folder?.ViewDescription ?? (Reports.Count > 0 ? Reports[0].Parent.Title : string.Empty);
            }
        }

        public ReportDashboardViewModel(Application application, List<Report> reportList, Folder folder, IMvxMessenger messenger,
                                        ILoggerFactory loggerFactory, DashboardsViewModel parentViewModel, IMvxNavigationService mvxNavigationService,
                                        SessionBasedModel sessionBasedModel, ILocalStorage localStorage, ContextMenuHelper contextMenuHelper) : base(messenger,
                                        loggerFactory, parentViewModel, mvxNavigationService, sessionBasedModel, localStorage, contextMenuHelper)
        {
            Reports = new ObservableCollection<Report>(reportList);
            Application = application;
            Folder = folder;
            // Subscribing in the constructor means KPI refreshes start as soon as the page exists.
            SessionBasedModel.Changed += ReportIndicatorsChanged;
        }

        private void ReportIndicatorsChanged()
        {
            // Raising Reports makes bound lists read the collection again. Each report then raises
            // its own KPI change so that per-row values refresh.
            RaisePropertyChanged(() => Reports);
            foreach(var report in Reports)
            {
                report.RaiseKpiValuesChanged();
            }
        }

        /// <summary>
        /// Navigate to Report View if a report was selected.
        /// </summary>
        public ICommand ReportClickedCommand
        {
            get
            {
                // Created once and cached, so bindings keep the same command instance.
                _reportClickedCommand = _reportClickedCommand ?? new MvxAsyncCommand<Report>(DoSelectReport);
                return _reportClickedCommand;
            }
        }

        /// <summary>
        ///  Show context menu for an item.
        /// </summary>
        public ICommand ReportLongClickedCommand
        {
            get
            {
                _reportLongClickedCommand = _reportLongClickedCommand ?? new MvxCommand<Report>(DoReportMenu);
                return _reportLongClickedCommand;
            }
        }

        private void DoReportMenu(Report report)
        {
            // Reports without details get no menu, and a null argument is ignored as well.
            if (report == null || !report.DetailsAvailable)
                return;

            // Sets the base class's current export and storage targets to this report before the
            // menu opens.
            ExportItem = report;
            StoreableItem = report;

            AvailabilityApplication = Application;

            // The report's index in Reports serves as the menu's anchor position; for example, the
            // third report gives 2.
            ShowContextMenu(report.Title, Reports.IndexOf(report));
        }

        public async Task DoSelectReport(Report report)
        {
            // Clear any errors showed before because we entered a report
            HideError();

            // Reports without details are not opened, but any earlier error has already been
            // cleared.
            if (report.DetailsAvailable)
            {
                // Waits for ApplicationViewModel to close and receives the ids the user ended on,
                // which can differ from the ones passed in.
                var result = await MvxNavigationService.Navigate<ApplicationViewModel, ApplicationViewModelParams, ApplicationViewModelParams>(new ApplicationViewModelParams
                {
                    ApplicationId = Application.BasicID.AsNumber(),
                    ReportId = report.BasicID.AsNumber()
                }, null);

                // If no result comes back, the ids that were opened are kept. For example, opening
                // report 7 in application 3 with a null result stores 3 and 7.
                ParentViewModel.NavigationbarViewModel.LastApplicationId = result == null ? Application.BasicID.AsNumber() : result.ApplicationId;
                ParentViewModel.NavigationbarViewModel.LastReportId = result == null ? report.BasicID.AsNumber() : result.ReportId;
            }
        }

        public override Task ReloadOnDataServiceModeChange()
        {
            HideError();

            // The indicator is set and cleared around a synchronous loop, and the method completes
            // synchronously.
            ParentViewModel.ActivityIndicator = true;
            foreach (var report in Reports)
            {
                report.UpdateDetailsAvailable();
            }
            ParentViewModel.ActivityIndicator = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each report updates its own availability from the given storage operation state.
        /// </summary>
        public override void UpdateItemsAvailability(StorageOperationState state)
        {
            foreach (var report in Reports)
            {
                report.UpdateAvailability(state);
            }
        }
    }
}


namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    public class ReportDashboardViewViewModel : ViewViewModel
    {
        public ReportDashboardViewViewModel(IMvxMessenger messenger, ILoggerFactory loggerFactory,
                                            IDialogService dialogService, IViewLoader viewLoader,
                                            IDeviceService deviceService, IScreenService screenService,
                                            IMvxNavigationService mvxNavigationService,
                                            ILocalStorage localStorage, DataService dataService)
                                            : base(messenger, loggerFactory,
                                                   dialogService, viewLoader, deviceService, screenService, mvxNavigationService,
                                                   localStorage, dataService)
        {
        }
    }
}
