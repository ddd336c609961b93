/*
 * Edits one server connection entry. Prepare stores the incoming ServerSettings and its Id, and
 * Initialize copies those values into bindable properties whose setters keep dependent flags in
 * step: encryption, certificate checking, the caution text, the login mode and which rows are
 * visible. Commands test the connection with the values currently on screen, delete the entry
 * after confirmation, or open sub-screens to pick a login mode or a client certificate. On close,
 * SaveChanges builds a fresh ServerSettings from the properties and adds or updates it, and the
 * BoolParam returned to the caller says whether anything was stored. Prepare must run before
 * Initialize, because Setup reads _initialSettings.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.WebBrowser;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.Settings;
using Microsoft.Extensions.Logging;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    /// <summary>
    /// The ServerSettings type parameter is the value received on navigation, and BoolParam is the
    /// value sent back when the screen closes.
    /// </summary>
    public class
        ServerSettingsViewModel : MessageHandlerViewModel<ServerSettings, BoolParam>
    {
        private readonly ICoreSettingsService _settingsService;
        private readonly CertificateBaseService _certificateService;
        private readonly IWebService _webService;
        private readonly ILogger _logger;

        /// <summary>
        /// The settings object exactly as passed to Prepare. SaveChanges compares against it and
        /// uses ServerSettings.IsEmpty on it to tell a new entry from an existing one.
        /// </summary>
        private ServerSettings _initialSettings;

        /// <summary>
        /// Kept separately so GetServerSettings writes back the same Id and DoDelete removes the
        /// right entry.
        /// </summary>
        private int _id;
        /// <summary>
        /// The tokens have no bindable property. They are carried from the initial settings into
        /// GetServerSettings, so saving keeps them.
        /// </summary>
        private string _accessToken;
        private string _refreshToken;
        private string _server;
        private bool _secureConnection;
        private bool _checkServerCertificate;
        private string _userName;
        private string _password;
        private bool _userCredentialsVisible;
        private AuthenticationMode _authenticationMode;
        private string _selectedAuthModeName;
        private string _clientCertificateThumbprint;
        private bool _clientCertificateVisible;
        private bool _cautionVisible;
        private bool _deleteVisible;
        private bool _editEnabled;
        private bool _checkCertSwithEnabled;

        private MvxAsyncCommand _testConnectionCommand;
        private MvxAsyncCommand _deleteCommand;
        private IMvxAsyncCommand _authModeClickedCommand;
        private IMvxAsyncCommand _certificateClickedCommand;

        public ServerSettingsViewModel(DeltaMasterApp.Core.Services.IDialogService dialogService, ICoreSettingsService settingsService, IMvxMessenger messenger, IMvxNavigationService mvxNavigationService,
            CertificateBaseService certificateService, IWebService webService, ILocalStorage localStorage, Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService dataService, ILoggerFactory loggerFactory) : base(messenger, dialogService, mvxNavigationService, localStorage, dataService)
        {
            _settingsService = settingsService;
            _certificateService = certificateService;
            _webService = webService;
            _logger = loggerFactory.CreateLogger<ServerSettingsViewModel>();
        }

        /// <summary>
        /// Stores the reference only. A null parameter throws here when Id is read.
        /// </summary>
        public override void Prepare(ServerSettings parameter)
        {
            _initialSettings = parameter;
            _id = parameter.Id;
        }

        public override Task Initialize()
        {
            // Setup runs before base.Initialize, so the properties already hold the stored values
            // when the base initialisation continues.
            Setup();
            return base.Initialize();
        }

        private void Setup()
        {
            Server = _initialSettings.Server;
            // Order matters here. If the stored value is false, the SecureConnection setter
            // cascades: it clears the certificate check, can reset the login mode and nulls the
            // thumbprint. The following lines then restore those values from _initialSettings.
            // Moving this assignment below them would overwrite the stored choices.
            SecureConnection = _initialSettings.SecureConnection;
            CheckServerCertificate = _initialSettings.CheckServerCertificate;
            UserName = _initialSettings.UserName;
            Password = _initialSettings.Password;
            DeleteVisible = !_initialSettings.IsFixedSettings;
            EditEnabled = !_initialSettings.IsFixedSettings;
            AuthenticationMode = _initialSettings.AuthenticationMode;
            ClientCertificateThumbprint = _initialSettings.ClientCertificateThumbprint;
            _accessToken = _initialSettings.AccessToken;
            _refreshToken = _initialSettings.RefreshToken;
            CheckCertSwithEnabled = SecureConnection;
            // The title falls back to the new-server text when no address is stored yet.
            ToolbarViewModel.Title = string.IsNullOrEmpty(Server) ? Strings.NewServer : Server;
            ToolbarViewModel.Style = ToolbarStyle.ServerSettings;
        }

        public string Server
        {
            get => _server;
            set
            {
                _server = value;
                RaisePropertyChanged(() => Server);
            }
        }

        public string ServerTitle
        {
            get => Strings.Server;
        }

        /// <summary>
        /// Turning encryption off cascades. Certificate checking goes off, which shows the caution
        /// text. Any certificate-based login mode drops to Standard, and the client
        /// certificate is cleared. Turning it on changes nothing else besides re-enabling the check
        /// switch.
        /// </summary>
        public bool SecureConnection
        {
            get => _secureConnection;
            set
            {
                _secureConnection = value;
                RaisePropertyChanged(() => SecureConnection);
                if (!value)
                {
                    // Setting this to false also makes CautionVisible true through its setter.
                    CheckServerCertificate = false;
                    if ((AuthenticationMode == AuthenticationMode.Certificate) ||
                        (AuthenticationMode == AuthenticationMode.TwoFactor))
                    {
                        // Certificate and TwoFactor both need a client certificate.
                        // AuthModeClicked enforces the reverse rule by turning encryption on for
                        // these two modes.
                        AuthenticationMode = AuthenticationMode.Standard;
                    }

                    ClientCertificateThumbprint = null;
                }

                // The CheckCertSwithEnabled setter turns this into false whenever EditEnabled is
                // false.
                CheckCertSwithEnabled = value;
            }
        }

        public string SecureConnectionTitle
        {
            get => Strings.SecureConnection;
        }

        public bool CheckServerCertificate
        {
            get => _checkServerCertificate;
            set
            {
                _checkServerCertificate = value;
                RaisePropertyChanged(() => CheckServerCertificate);
                // The warning shows whenever the server certificate is not checked, including when
                // encryption itself is off.
                CautionVisible = !value;
            }
        }

        public string CheckServerCertificateTitle
        {
            get => Strings.CheckServerCertificate;
        }

        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public string UserNameTitle
        {
            get => Strings.UserName;
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string PasswordTitle
        {
            get => Strings.Password;
        }

        public bool UserCredentialsVisible
        {
            get => _userCredentialsVisible;
            set
            {
                _userCredentialsVisible = value;
                RaisePropertyChanged(() => UserCredentialsVisible);
            }
        }

        public AuthenticationMode AuthenticationMode
        {
            get => _authenticationMode;
            set
            {
                _authenticationMode = value;
                RaisePropertyChanged(() => AuthenticationMode);

                // Updates the display name shown in the row and recomputes which rows are visible.
                // The field has already been stored and announced by the time UpdateVisibilities
                // can throw for an unexpected mode.
                SelectedAuthModeName = ServerAuthModeViewModel.AuthModeNames[AuthenticationMode];
                UpdateVisibilities();
            }
        }

        public string SelectedAuthModeName
        {
            get => _selectedAuthModeName;
            set
            {
                _selectedAuthModeName = value;
                RaisePropertyChanged(() => SelectedAuthModeName);
            }
        }

        public string AuthenticationModeTitle
        {
            get => Strings.AuthMode;
        }

        public string ClientCertificateThumbprint
        {
            get => _clientCertificateThumbprint;
            set
            {
                _clientCertificateThumbprint = value;
                RaisePropertyChanged(() => ClientCertificateThumbprint);
                // ClientCertificateNiceName is derived from the thumbprint, so bound views need
                // their own change notification for it.
                RaisePropertyChanged(() => ClientCertificateNiceName);
            }
        }

        public string ClientCertificateNiceName
        {
            // Computed on every read by the certificate service. Nothing is cached.
            get => _certificateService.GetReadableNameForThumbprint(ClientCertificateThumbprint);
        }

        public string ClientCertificateTitle
        {
            get => Strings.CertificateSelected;
        }

        public bool ClientCertificateVisible
        {
            get => _clientCertificateVisible;
            set
            {
                _clientCertificateVisible = value;
                RaisePropertyChanged(() => ClientCertificateVisible);
            }
        }

        public string DeleteTitle
        {
            get => Strings.Delete;
        }

        public string TestConnectionTitle
        {
            get => Strings.TestConnectionButton;
        }

        public string CautionInfo
        {
            get => Strings.ConnectionSecurityWarning;
        }

        public bool CautionVisible
        {
            get => _cautionVisible;
            set
            {
                _cautionVisible = value;
                RaisePropertyChanged(() => CautionVisible);
            }
        }

        public bool DeleteVisible
        {
            get => _deleteVisible;
            set
            {
                _deleteVisible = value;
                RaisePropertyChanged(() => DeleteVisible);
            }
        }

        public bool EditEnabled
        {
            get => _editEnabled;
            set
            {
                _editEnabled = value;
                RaisePropertyChanged(() => EditEnabled);
            }
        }

        public bool CheckCertSwithEnabled
        {
            get => _checkCertSwithEnabled;
            set
            {
                // For fixed settings (EditEnabled false), the switch stays disabled whatever value
                // is assigned.
                _checkCertSwithEnabled = EditEnabled ? value : false;
                RaisePropertyChanged(() => CheckCertSwithEnabled);
            }
        }

        public IMvxCommand TestConnectionCommand
        {
            // The command is created on first access and reused afterwards. The other command
            // properties follow the same pattern.
            get => _testConnectionCommand = _testConnectionCommand ?? new MvxAsyncCommand(DoTestConnection);
        }

        private async Task DoTestConnection()
        {
            try
            {
                try
                {
                    // Pushes the unsaved values on screen into the web service before Ping, so the
                    // test uses them rather than the stored entry. The stored tokens are not
                    // passed; two empty strings fill those positions.
                    _webService.ApplySettings(Server, SecureConnection, CheckServerCertificate,
                        UserName, Password, AuthenticationMode, ClientCertificateThumbprint, String.Empty,
                        string.Empty);
                    await _webService.Ping();
                    await DoShowTestDialogCommand(Strings.ConnectionTestCaption, Strings.ConnectionOK);
                }
                catch (WebServiceException we)
                {
                    // FromWebServiceException may give no view model. Only in that case is the
                    // exception logged and a generic failure message shown.
                    var errorViewModel = ErrorViewModel.FromWebServiceException(we);
                    if (errorViewModel == null)
                    {
                        _logger.LogError(we, "Error while testing connection.");
                        errorViewModel = new ErrorViewModel(Strings.ConnectionTestCaption, Strings.ConnectionTestFailedForUnknownReason);
                    }
                    await DoShowTestDialogCommand(errorViewModel.Title, errorViewModel.Message);
                }
                catch (FormatException fe)
                {
                    _logger.LogError(fe, "Error while testing connection.");
                    // Format errors are reported with the address-format dialog instead of a
                    // connection failure.
                    await DoShowTestDialogCommand(Strings.UriFormatError, Strings.UriFormatErrorMessage);
                }

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while testing connection.");
            }
        }

        public IMvxCommand DeleteCommand
        {
            get => _deleteCommand = _deleteCommand ?? new MvxAsyncCommand(DoDelete);
        }

        private async Task DoDelete()
        {
            // Only a Positive answer deletes. Any other result leaves the entry and the screen as
            // they are.
            var answer = await DialogService.ShowDialogAsync(
                Strings.DeleteServer, Strings.DeleteServerConfirm, Strings.Yes, Strings.No);
            if (answer == DialogResult.Positive)
            {
                // Deletion bypasses SaveChanges. The screen closes with refresh set to true, so
                // the caller reloads its list.
                _settingsService.Delete(_id);
                Close(true);
            }
        }

        /// <summary>
        /// Decides between add, update or nothing. Example: a new entry arrives empty and the user
        /// types an address, so it was modified, the initial was empty and the result is not, and
        /// it is added. An existing entry closed untouched fails the first test but is non-empty,
        /// so it is updated and true is returned anyway. A new entry left blank is empty, so
        /// nothing is stored and false is returned.
        /// </summary>
        public bool SaveChanges()
        {
            var serverSettingsModified = GetServerSettings();
            if (serverSettingsModified.ModifiedByUser(_initialSettings) && ServerSettings.IsEmpty(_initialSettings) && !ServerSettings.IsEmpty(serverSettingsModified))
            {
                _settingsService.Add(serverSettingsModified);
                return true;
            }
            if (!ServerSettings.IsEmpty(serverSettingsModified))
            {
                _settingsService.Update(serverSettingsModified);
                return true;
            }
            return false;
            
        }
        private async Task DoShowTestDialogCommand(string title, string message)
        {
            // Single-button dialog used for every connection-test result.
            await DialogService.ShowDialogAsync(title, message, Strings.OK);
        }

        /// <summary>
        /// Builds a new object from the current property values on each call. The Id and tokens
        /// come from the fields captured at Prepare and Setup.
        /// </summary>
        public ServerSettings GetServerSettings()
        {
            return new ServerSettings()
            {
                Id = _id,
                Server = Server,
                UserName = UserName,
                Password = Password,
                SecureConnection = SecureConnection,
                CheckServerCertificate = CheckServerCertificate,
                AuthenticationMode = AuthenticationMode,
                ClientCertificateThumbprint = ClientCertificateThumbprint,
                AccessToken = _accessToken,
                RefreshToken = _refreshToken,
            };
        }

        private void Close(bool shouldRefresh)
        {
            // The BoolParam tells the previous screen whether to refresh.
            MvxNavigationService.Close(this, new BoolParam() { Param = shouldRefresh });
        }

        /// <summary>
        /// Leaving with the toolbar back button saves first, through Close().
        /// </summary>
        protected override void ToolbarLeftButtonClicked()
        {
            base.ToolbarLeftButtonClicked();
            Close();
        }

        public void Close()
        {
            // Whether anything was added or updated becomes the refresh flag for the caller.
            var hasChanges = SaveChanges();
            Close(hasChanges);
        }

        public IMvxAsyncCommand AuthModeClickedCommand
        {
            get => _authModeClickedCommand = _authModeClickedCommand ??
                                             new MvxAsyncCommand(AuthModeClicked);
        }

        private async Task AuthModeClicked()
        {
            var result =
                await MvxNavigationService.Navigate<ServerAuthModeViewModel, AuthenticationModeParam,
                    AuthenticationModeParam
                >(new AuthenticationModeParam { Param = AuthenticationMode });
            // A null result means the picker returned no choice, and the current mode is kept.
            if (result == null)
            {
                return;
            }

            // The setter refreshes the mode name and visibilities before encryption is adjusted.
            AuthenticationMode = result.Param;
            if ((AuthenticationMode == AuthenticationMode.Certificate)
                || (AuthenticationMode == AuthenticationMode.TwoFactor))
            {
                // Setting SecureConnection to true causes no cascade, so the chosen
                // certificate-based mode is not reset to Standard.
                SecureConnection = true;
            }
        }

        public IMvxAsyncCommand CertificateClickedCommand
        {
            get => _certificateClickedCommand =
                _certificateClickedCommand ?? new MvxAsyncCommand(CertificateClicked);
        }

        private async Task CertificateClicked()
        {
            // The returned value replaces the thumbprint directly, which also refreshes
            // ClientCertificateNiceName through its setter.
            ClientCertificateThumbprint =
                await MvxNavigationService.Navigate<ClientCertificateSelectionViewModel, string, string
                >(ClientCertificateThumbprint);
        }

        /// <summary>
        /// Shows the credential fields and the certificate row according to the mode. SingleSignOn and
        /// anonymous login show neither.
        /// </summary>
        private void UpdateVisibilities()
        {
            switch (AuthenticationMode)
            {
                case AuthenticationMode.Standard:
                    UserCredentialsVisible = true;
                    ClientCertificateVisible = false;
                    break;
                case AuthenticationMode.Certificate:
                    UserCredentialsVisible = false;
                    ClientCertificateVisible = true;
                    break;
                case AuthenticationMode.TwoFactor:
                    UserCredentialsVisible = true;
                    ClientCertificateVisible = true;
                    break;
                case AuthenticationMode.SingleSignOn:
                    UserCredentialsVisible = false;
                    ClientCertificateVisible = false;
                    break;
                case AuthenticationMode.Anonymous:
                    UserCredentialsVisible = false;
                    ClientCertificateVisible = false;
                    break;
                // Any value outside these five modes throws. Because the AuthenticationMode setter
                // calls this method, such a value fails there after it has already been stored.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
