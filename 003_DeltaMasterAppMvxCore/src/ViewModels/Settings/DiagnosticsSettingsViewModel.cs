/*
 * Drives the diagnostics page of the settings: toggling diagnostics mode, opening the log, editing
 * log scopes, resetting all settings, exporting the database files and clearing offline storage.
 * The dialog service, navigation service and local storage come from the MessageHandlerViewModel
 * base, which also supplies the toolbar configured in Initialize. The reset and clear actions run
 * only after a positive answer in a confirmation dialog. Closing, through either the toolbar's
 * left button or Close, returns a BoolParam that is true only after a settings reset, so the
 * caller can tell whether it must reload.
 */
using System;
using DeltaMasterApp.Mvx.Core.Services;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.ViewModels.Diagnostics;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using DeltaMasterApp.Core.Services;
using MvvmCross.Commands;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using static DeltaMasterApp.Mvx.Core.Common.Utils.Services;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class DiagnosticsSettingsViewModel : MessageHandlerViewModel<BoolParam, BoolParam>
    {
        private readonly ICoreSettingsService _settingsService;
        private readonly IWebService _webService;
        /// <summary>
        /// Becomes true only in DoResetSettings after a confirmed reset, and it is the value
        /// returned on close.
        /// </summary>
        private bool _shouldRefresh;
        private readonly ILogger _logger;
        private readonly IDiagnosticService _diagnosticsService;

        public DiagnosticsSettingsViewModel(
            IDialogService dialogService,
            ICoreSettingsService settingsService,
            IMvxMessenger messenger,
            IMvxNavigationService mvxNavigationService,
            IWebService webService,
            ILocalStorage localStorage,
            DataService dataService,
            ILoggerFactory loggerFactory,
            IDiagnosticService diagnosticsService)
            : base(messenger, dialogService, mvxNavigationService, localStorage, dataService)
        {
            _settingsService = settingsService;
            _webService = webService;
            _logger = loggerFactory.CreateLogger<DiagnosticsSettingsViewModel>();
            _diagnosticsService = diagnosticsService;
        }

        public System.Threading.Tasks.TaskCompletionSource<object> CloseCompletionSource { get; set; }
        public string DiagnosticsModeTitle => Strings.DiagnosticsMode;
        public string ShowLogTitle => Strings.ShowLog;
        public string ResetSettingsTitle => Strings.ResetSettings;
        public string ProvideDataTitle => Strings.ProvideOfflineStorage;
        public string ClearDataTitle => Strings.ClearOfflineStorage;
        public string LogScopesTitle => "Log Scopes";

        /// <summary>
        /// Resetting is offered only when no fixed server settings are available.
        /// </summary>
        public bool ResetSettingsEnabled => !ServicesCore.FixedServerSettings.Available;

        /// <summary>
        /// Reads and writes straight through the settings service, so the value lives beyond this
        /// view model.
        /// </summary>
        public bool DiagnosticsMode
        {
            get => _settingsService.DiagnosticsEnabled();
            set
            {
                _settingsService.SetDiagnosticsEnabled(value);
                RaisePropertyChanged(() => DiagnosticsMode);
            }
        }

        public override Task Initialize()
        {
            ToolbarViewModel.Title = Strings.Settings + " " + Strings.Diagnostics;
            ToolbarViewModel.Style = ToolbarStyle.ServerSettings;
                
            return base.Initialize();
        }

        /// <summary>
        /// The base handler runs first, then the page closes with the refresh flag as its result.
        /// </summary>
        protected override void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();
            Close();
        }

        public void Close()
        {
            MvxNavigationService.Close(this, new BoolParam { Param = _shouldRefresh });
        }

        private MvxCommand _showLogCommand;
        public IMvxCommand ShowLogCommand => _showLogCommand = _showLogCommand ?? new MvxCommand(DoShowLog);

        private void DoShowLog()
        {             
            MvxNavigationService.Navigate<LogViewModel>();
        }

        private MvxAsyncCommand _resetSettingsCommand;
        public IMvxCommand ResetSettingsCommand => _resetSettingsCommand = _resetSettingsCommand ?? new MvxAsyncCommand(DoResetSettings);

        /// <summary>
        /// Order matters here: the stored settings are reset, bundle settings are applied on top of
        /// them, and the web service then picks up the result. Finally the diagnostics flag is
        /// re-read so the toggle shows the value after the reset.
        /// </summary>
        private async Task DoResetSettings()
        {
            var result = await DialogService.ShowDiagnosticsStyleDialogAsync(Strings.ResetSettingsTitle, Strings.ResetSettingsMessage, Strings.ResetSettingsCommand, Strings.Cancel);

            if (result == DialogResult.Positive)
            {
                _settingsService.Reset();
                Core.Common.Utils.Services.Settings.ApplyBundleSettings(_settingsService.GetAll());
                _webService.ApplySettings();
                // Going through the setter writes the value back and raises the change
                // notification for the toggle.
                DiagnosticsMode = _settingsService.DiagnosticsEnabled();
                _shouldRefresh = true;
            }
        }

        private MvxAsyncCommand _provideDataCommand;
        public IMvxCommand ProvideDataCommand => _provideDataCommand = _provideDataCommand ?? new MvxAsyncCommand(DoProvideData);

        private async Task DoProvideData()
        {
            try
            {
                // An UnauthorizedAccessException ends the command silently with no dialog; any
                // other exception is logged and reported to the user with a failure dialog.
                _settingsService.ProvideDBFiles(null);
                await DialogService.ShowDialogAsync(Strings.DBFileProvidedTitle, Strings.DBFileProvidedDownloadMessage, Strings.OK);
            }
            catch (UnauthorizedAccessException) { }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while providing data.");
                await DialogService.ShowDialogAsync(Strings.DBFileProvideFailedTitle, Strings.DBFileProvideFailedMessage, Strings.OK);
            }
        }

        /// <summary>
        /// No change notification is raised; the text is read from and passed to the settings
        /// service on each access.
        /// </summary>
        public string LogScopes
        {
            get => _settingsService.GetLogScopes();
            set => _settingsService.SetLogScopes(value);
        }

        private MvxAsyncCommand _clearDataCommand;
        public IMvxCommand ClearDataCommand => _clearDataCommand = _clearDataCommand ?? new MvxAsyncCommand(DoClearData);

        private async Task DoClearData()
        {
            var result = await DialogService.ShowDiagnosticsStyleDialogAsync(Strings.ClearOfflineStorageTitle, Strings.ClearOfflineStorageMessage, Strings.ClearOfflineStorageCommand, Strings.Cancel);
            if (result == DialogResult.Positive)
            {
                // Both clears run inside the LogExceptions wrapper, and the log is cleared after
                // local storage.
                Core.Common.Util.LogExceptions(() =>
                {
                    LocalStorage.Clear();
                    _diagnosticsService.ClearLog();
                });
            }
        }

        /// <summary>
        /// The incoming parameter is not read.
        /// </summary>
        public override void Prepare(BoolParam parameter)
        {
        }
    }
}
