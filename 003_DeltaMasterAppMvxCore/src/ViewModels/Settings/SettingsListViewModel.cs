/*
 * Builds and handles the settings list. Refresh gathers server entries, an optional certificate
 * store, the demo account, code lock, diagnostics and about rows into a new collection, and
 * OnItemSelected reacts to a tapped row. Server rows are told apart by type. Action rows are told
 * apart by comparing their Text with the same localized strings that Refresh gave them, so row
 * texts and handlers must stay in step. Code lock rows run dialog loops through DialogService and
 * the code lock service, then rebuild the list. Sub-screens report back with a BoolParam, and
 * Close returns whether the dashboard needs refreshing.
 */
using DeltaMasterApp.Mvx.Core.Services;
using MvvmCross.Navigation;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.ViewModels.About;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class SettingsListViewModel : MessageHandlerViewModel<BoolParam, BoolParam>
    {
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        private readonly ICoreSettingsService _settingsService;
        private readonly CertificateBaseService _certificateService;
        private readonly ICodeLockService _codeLockService;
        private readonly IPlatformService _platformService;
        private readonly IMvxWebBrowserTask _browserTask;
        /// <summary>
        /// Starts false and only ever becomes true: when any server row is opened, or when
        /// diagnostics reports a change. Close hands it back to the caller.
        /// </summary>
        private bool _shouldRefreshDashboard;
        private MvxAsyncCommand<SettingsBaseItem> _itemClickedCommand;

        /// <summary>
        /// Only the settings, certificate, code lock, platform and browser services are kept here.
        /// The others go to the base class, and the code reaches them through DialogService and
        /// MvxNavigationService.
        /// </summary>
        public SettingsListViewModel(
            ICoreSettingsService settingsService,
            IDialogService dialogService,
            IMvxMessenger messenger,
            IMvxNavigationService mvxNavigationService,
            CertificateBaseService certificateService,
            ICodeLockService codeLockService,
            ILocalStorage localStorage,
            IPlatformService platformService,
            IMvxWebBrowserTask browserTask,
            DataService dataService) :
            base(
                    messenger,
                    dialogService,
                    mvxNavigationService,
                    localStorage,
                    dataService)
        {
            _settingsService = settingsService;
            _certificateService = certificateService;
            _codeLockService = codeLockService;
            _platformService = platformService;
            _browserTask = browserTask;
            ToolbarViewModel.Title = Strings.Settings;
            ToolbarViewModel.Style = ToolbarStyle.Settings;
        }

        private ObservableCollection<SettingsBaseItem> _items;
        /// <summary>
        /// Refresh swaps in a whole new collection instead of changing the old one. The setter's
        /// change notification is what tells bindings that the list changed.
        /// </summary>
        public ObservableCollection<SettingsBaseItem> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Items are built before the base Initialize runs, so the list already exists when the
        /// base class finishes.
        /// </summary>
        public override async Task Initialize()
        {
            await Refresh();
            await base.Initialize();
        }

        /// <summary>
        /// Rebuilds every row from current service state. The code-lock texts depend on IsCodeSet
        /// at the time of the call, so Refresh must run again after any code change.
        /// </summary>
        public async Task Refresh()
        {
            var items = new List<SettingsBaseItem>();
            items.Add(new SettingsBaseItem());
            // With fixed server settings, only that one server row appears and no row with empty
            // settings is added. The demo account row below is then disabled too.
            if (ServicesCore.FixedServerSettings.Available)
            {
                items.Add(new SettingsServerItem
                {
                    ServerSettings = ServerSettings.CreateFromFixedSettings(ServicesCore.FixedServerSettings)
                });
            }
            else
            {
                foreach (var item in _settingsService.GetAll())
                {
                    items.Add(new SettingsServerItem
                    {
                        ServerSettings = item,
                        SeparatorType = SeparatorType.LeftMargin
                    });
                }

                // A row with empty settings comes after the stored ones; tapping it opens the same
                // server settings screen as the others.
                items.Add(new SettingsServerItem
                {
                    ServerSettings = ServerSettings.CreateEmpty()
                });
            }

            // Certificate store rows appear only on iOS. The store row is enabled only if at least
            // one certificate exists; with zero certificates it still shows, but a tap on it is
            // ignored.
            if (_platformService.IsIos())
            {
                items.Add(new SettingsBaseItem());
                items.Add(new SettingsActionItem
                {
                    Text = Strings.CertificateStoreTitle,
                    Enabled = _certificateService.GetCertificates().Any(),
                    HasArrow = true,
                    SeparatorType = SeparatorType.LeftMargin
                });
                items.Add(new SettingsBaseItem
                {
                    Text = Strings.CertificateImportHelpText,
                    IsFootNote = true,
                });
            }

            items.Add(new SettingsBaseItem());
            // The only row with a Url. Its text matches none of the named branches, so it reaches
            // the browser through the last branch of OnItemSelected.
            items.Add(new SettingsActionItem
            {
                Text = Strings.RequestDemoAccount,
                Url = Strings.DemoAccountRegistrationUrl,
                Enabled = !ServicesCore.FixedServerSettings.Available,
                SeparatorType = SeparatorType.LeftMargin
            });
            items.Add(new SettingsBaseItem
            {
                Text = Strings.RequestDemoAccountHint,
                IsFootNote = true
            });

            items.Add(new SettingsBaseItem
            {
                SeparatorType = SeparatorType.Hidden
            });
            // The header is a plain SettingsBaseItem, so tapping it matches neither type check and
            // does nothing.
            items.Add(new SettingsBaseItem
            {
                Text = Strings.CodeLock.ToUpper(),
            });
            // The text switches between Deactivate and Activate based on IsCodeSet, and
            // OnItemSelected picks the dialog flow from that text.
            items.Add(new SettingsActionItem
            {
                Text = await _codeLockService.IsCodeSet() ? Strings.DeactivateCodeLockButton : Strings.ActivateCodeLockButton,
                Enabled = true,
                SeparatorType = SeparatorType.LeftMargin
            });
            // Enabled only while a code is set; IsCodeSet is awaited again here instead of reusing
            // the earlier result.
            items.Add(new SettingsActionItem
            {
                Text = Strings.ChangePasswordButton,
                Enabled = await _codeLockService.IsCodeSet()
            });
            items.Add(new SettingsBaseItem());
            items.Add(new SettingsActionItem
            {
                Text = Strings.Diagnostics,
                Enabled = true,
                HasArrow = true
            });
            items.Add(new SettingsBaseItem());
            items.Add(new SettingsActionItem
            {
                Text = Strings.About,
                Enabled = true
            });
            items.Add(new SettingsBaseItem
            {
                SeparatorType = SeparatorType.Hidden
            });

            Items = new ObservableCollection<SettingsBaseItem>(items);
        }

        public ICommand ItemClickedCommand => _itemClickedCommand ?? (_itemClickedCommand =
                                                  new MvxAsyncCommand<SettingsBaseItem>(OnItemSelected));

        private async Task OnItemSelected(SettingsBaseItem item)
        {
            // Any server row opens the editor with its settings. The list is rebuilt only when the
            // editor returns true, but the dashboard is flagged for refresh even when the result
            // is null or false.
            if (item is SettingsServerItem serverItem)
            {
                var settings = serverItem.ServerSettings;
                var refreshServerSettings =
                    await MvxNavigationService.Navigate<ServerSettingsViewModel, ServerSettings, BoolParam>(settings);
                if (refreshServerSettings != null && refreshServerSettings.Param)
                {
                    await Refresh();
                }

                _shouldRefreshDashboard = true;
            }
            else if (item is SettingsActionItem actionItem)
            {
                // Disabled action rows are ignored, e.g. the certificate store with no
                // certificates, or change password when no code is set.
                if (actionItem.Enabled)
                {
                    if (item.Text == Strings.About)
                    {
                        // This screen closes first, and About opens after it.
                        await MvxNavigationService.Close(this);
                        await MvxNavigationService.Navigate<AboutViewModel>();
                    }
                    else if (item.Text == Strings.ActivateCodeLockButton)
                    {
                        var enterText = Strings.ActivateCodeLockMessage;
                        var repeatText = Strings.ActivateCodeLockRepeatMessage;
                        await SetCodeLockPassword(Strings.ActivateCodeLockCaption, enterText, repeatText);
                    }
                    else if (item.Text == Strings.DeactivateCodeLockButton)
                    {
                        // Loops until the entered code matches or a dialog is cancelled. After the
                        // first wrong code, every later prompt shows Strings.PasswordWasIncorrect.
                        // A match deactivates the code and rebuilds the list, so the row reads
                        // Activate again.
                        var passwordsMatched = false;
                        var nextTry = false;
                        while (!passwordsMatched)
                        {
                            CodeLockDialogResult lockDialogResult;
                            if (nextTry)
                            {
                                lockDialogResult = await DialogService.ShowCodeLockDialogWithErrorAsync(
                                    Strings.DeactivateCodeLockCaption, Strings.PasswordWasIncorrect,
                                    Strings.ActivateCodeLockMessage,
                                    Strings.OK, Strings.Cancel);
                            }
                            else
                            {
                                lockDialogResult = await DialogService.ShowCodeLockDialogAsync(
                                    Strings.DeactivateCodeLockCaption, Strings.ActivateCodeLockMessage,
                                    Strings.OK, Strings.Cancel);
                            }

                            if (lockDialogResult.Result != DialogResult.Positive)
                            {
                                break;
                            }

                            var codeIsMatching = await _codeLockService.IsCodeMatching(lockDialogResult.Password);
                            if (codeIsMatching)
                            {
                                passwordsMatched = true;
                                _codeLockService.DeactivateCode();
                                await Refresh();
                            }
                            else
                            {
                                nextTry = true;
                            }
                        }
                    }
                    else if (item.Text == Strings.ChangePasswordButton)
                    {
                        // The old code must match first. Once it does, the loop ends whatever
                        // happens in SetCodeLockPassword, so cancelling the new-code dialogs makes
                        // no ActivateCode call.
                        var wrongPassword = false;
                        var passwordSetSucceeded = false;
                        while (!passwordSetSucceeded)
                        {
                            CodeLockDialogResult lockDialogResult;
                            if (wrongPassword)
                            {
                                lockDialogResult = await DialogService.ShowCodeLockDialogWithErrorAsync(
                                    Strings.ChangePasswordCaption, Strings.PasswordWasIncorrect,
                                    Strings.ChangePasswordOldPassword,
                                    Strings.OK, Strings.Cancel);
                            }
                            else
                            {
                                lockDialogResult = await DialogService.ShowCodeLockDialogAsync(
                                    Strings.ChangePasswordCaption, Strings.ChangePasswordOldPassword,
                                    Strings.OK, Strings.Cancel);
                            }

                            if (lockDialogResult.Result != DialogResult.Positive)
                            {
                                break;
                            }

                            var isOldPasswordCorrect =
                                await _codeLockService.IsCodeMatching(lockDialogResult.Password);
                            if (isOldPasswordCorrect)
                            {
                                passwordSetSucceeded = true;
                                var enterText = Strings.ChangePasswordNewPassword;
                                var repeatText = Strings.ChangePasswordRepeatNewPassword;
                                await SetCodeLockPassword(Strings.ChangePasswordCaption, enterText, repeatText);
                            }
                            else
                            {
                                wrongPassword = true;
                            }
                        }
                    }
                    else if (item.Text == Strings.Diagnostics)
                    {
                        // Diagnostics returns a BoolParam. Only a true result rebuilds the list
                        // and flags the dashboard; a null or false result changes nothing.
                        var refreshDiagnostics =
                            await MvxNavigationService.Navigate<DiagnosticsSettingsViewModel, BoolParam, BoolParam>(
                                new BoolParam());
                        if (refreshDiagnostics != null && refreshDiagnostics.Param)
                        {
                            await Refresh();
                            _shouldRefreshDashboard = true;
                        }
                    }
                    else if (item.Text == Strings.CertificateStoreTitle)
                    {
                        // Certificate changes rebuild the list, which updates whether the store
                        // row is enabled, but they do not flag the dashboard.
                        var refreshSettings = await MvxNavigationService.Navigate<ClientCertificateStoreViewModel, BoolParam>();
                        if (refreshSettings != null && refreshSettings.Param)
                        {
                            await Refresh();
                        }
                    }
                    else if (!string.IsNullOrEmpty(actionItem.Url))
                    {
                        _browserTask.ShowWebPage(actionItem.Url);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for the new code, then asks again, and activates it only when both entries match.
        /// Cancelling either dialog ends without activating. An empty or whitespace-only entry gets
        /// Strings.PasswordInvalid and a retry. A mismatch, e.g. 1234 then 1243, gets
        /// Strings.PasswordsDoNotMatch and starts over at the first dialog, not the repeat one.
        /// </summary>
        private async Task SetCodeLockPassword(string caption, string enterText, string repeatText)
        {
            var passwordsMatched = false;
            var nextTry = false;
            var lastError = string.Empty;
            while (!passwordsMatched)
            {
                CodeLockDialogResult lockDialogResult;
                if (nextTry)
                {
                    lockDialogResult = await DialogService.ShowCodeLockDialogWithErrorAsync(caption, lastError,
                        enterText,
                        Strings.OK, Strings.Cancel);
                }
                else
                {
                    lockDialogResult = await DialogService.ShowCodeLockDialogAsync(caption, enterText,
                        Strings.OK, Strings.Cancel);
                }
                if (lockDialogResult.Result != DialogResult.Positive)
                {
                    break;
                }

                var validPassword = IsPasswordValid(lockDialogResult.Password);
                if (validPassword)
                {
                    var repeatDialogResult = await DialogService.ShowCodeLockDialogAsync(caption, repeatText,
                        Strings.OK, Strings.Cancel);
                    if (repeatDialogResult.Result != DialogResult.Positive)
                    {
                        break;
                    }

                    passwordsMatched = lockDialogResult.Password == repeatDialogResult.Password;
                    if (passwordsMatched)
                    {
                        await _codeLockService.ActivateCode(lockDialogResult.Password);
                        await Refresh();
                        break;
                    }
                    else
                    {
                        lastError = Strings.PasswordsDoNotMatch;
                        nextTry = true;
                    }
                }
                else
                {
                    lastError = Strings.PasswordInvalid;
                    nextTry = true;
                }
            }
        }

        /// <summary>
        /// Any entry with at least one non-whitespace character passes; there is no length or digit
        /// rule.
        /// </summary>
        private bool IsPasswordValid(string password)
        {
            return !string.IsNullOrWhiteSpace(password);
        }

        protected override void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();
            Close();
        }

        /// <summary>
        /// Returns the dashboard flag to whoever navigated here. The toolbar's left button also
        /// closes through this method, after the base handler has run.
        /// </summary>
        public void Close()
        {
            MvxNavigationService.Close(this, new BoolParam()
            {
                Param = _shouldRefreshDashboard
            });
        }

        /// <summary>
        /// The incoming parameter is ignored; the list depends only on the services read in
        /// Refresh.
        /// </summary>
        public override void Prepare(BoolParam parameter)
        {
        }
    }
}
