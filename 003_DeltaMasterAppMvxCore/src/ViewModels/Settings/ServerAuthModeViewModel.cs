/*
 * Lets the user choose the authentication mode for a server and returns the choice as an
 * AuthenticationModeParam when the page closes. AuthModeNames defines the offered modes.
 * Initialize turns them into list items, marks the mode passed to Prepare, and disables
 * certificate-based modes when the certificate store is empty. Clicks on selectable items move the
 * single selection. The toolbar's left-button message is subscribed only while the view is
 * visible, and it closes the page with the last chosen mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Settings;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Settings
{
    public class ServerAuthModeViewModel : MvxViewModel<AuthenticationModeParam, AuthenticationModeParam>
    {
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly IMvxMessenger _messenger;
        private readonly CertificateBaseService _certificateService;

        private MvxSubscriptionToken _closeSubscriptionToken;
        private AuthenticationMode _selectedAuthMode;

        /// <summary>
        /// A mode must have an entry here to appear in the list, and the mode passed to Prepare
        /// must be one of these keys for Initialize to succeed.
        /// </summary>
        public static readonly IDictionary<AuthenticationMode, string> AuthModeNames = new Dictionary<AuthenticationMode, string> 
        {
            {AuthenticationMode.Standard, Strings.AuthModeStandard },
            {AuthenticationMode.Anonymous, Strings.AuthModeAnonymous },
            {AuthenticationMode.SingleSignOn, Strings.AuthModeSingleSignOn },
            {AuthenticationMode.Certificate, Strings.AuthModeCertificate },
            {AuthenticationMode.TwoFactor, Strings.AuthModeTwoFactor },
        };

        private ObservableCollection<AuthModeListItem> _modes;
        public ObservableCollection<AuthModeListItem> Modes { get => _modes; set { _modes = value; RaisePropertyChanged(() => Modes); } }

        private ToolbarViewModel _toolbarViewModel;
        public ToolbarViewModel ToolbarViewModel { get => _toolbarViewModel; set { _toolbarViewModel = value; RaisePropertyChanged(() => ToolbarViewModel); } }

        public ServerAuthModeViewModel(
            IMvxNavigationService mvxNavigationService,
            IMvxMessenger messenger,
            CertificateBaseService certificateService)
        {
            _mvxNavigationService = mvxNavigationService;
            _messenger = messenger;
            _certificateService = certificateService;

            // The toolbar is created here with the shared messenger; its left-button click arrives
            // as a ToolbarLeftClickedMessage handled in CloseClicked.
            ToolbarViewModel = new ToolbarViewModel(messenger) { Title = Strings.AuthMode, Style = ToolbarStyle.ServerSettings};
        }

        public override void Prepare(AuthenticationModeParam parameter)
        {
            _selectedAuthMode = parameter.Param;
        }

        public override Task Initialize()
        {
            var modes = AuthModeNames.Select(a => new AuthModeListItem(a.Key, a.Value, IsAuthModeSelectable(a.Key))).ToList();

            // First throws if the prepared mode has no entry. The prepared mode is marked even
            // when it is not selectable: for example, Certificate with an empty store shows as
            // selected, but it cannot be picked again once another mode is clicked.
            modes.First(m => m.AuthMode == _selectedAuthMode).IsSelected = true;

            Modes = new ObservableCollection<AuthModeListItem>(modes);

            return Task.CompletedTask;
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // The token is kept in a field because disposing it in ViewDisappearing ends the
            // subscription; a new token is made on each appearance.
            _closeSubscriptionToken = _messenger.Subscribe<ToolbarLeftClickedMessage>(CloseClicked);
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            // Assumes ViewAppearing has already run and set the token.
            _closeSubscriptionToken.Dispose();
        }

        private bool IsAuthModeSelectable(AuthenticationMode authMode)
        {
            switch (authMode)
            {
                case AuthenticationMode.Standard:
                case AuthenticationMode.Anonymous:
                case AuthenticationMode.SingleSignOn:
                    return true;
                case AuthenticationMode.Certificate:
                case AuthenticationMode.TwoFactor:
                    // Certificate and TwoFactor both require at least one stored client
                    // certificate.
                    return _certificateService.GetCertificates().Any();
                default:
                    // Any mode outside the five listed makes building the list fail.
                    throw new ArgumentOutOfRangeException(nameof(authMode), authMode, null);
            }
        }

        private IMvxCommand<AuthModeListItem> _itemClickedCommand;
        /// <summary>
        /// CanClickItem is passed as the can-execute check, so items built with IsSelectable false
        /// cannot run the command.
        /// </summary>
        public IMvxCommand<AuthModeListItem> ItemClickedCommand => _itemClickedCommand ?? (_itemClickedCommand = new MvxCommand<AuthModeListItem>(DoItemClicked, CanClickItem));

        private void DoItemClicked(AuthModeListItem item)
        {
            _selectedAuthMode = item.AuthMode;

            // Relies on exactly one item being flagged, which Initialize establishes and each
            // click preserves; First throws if none is flagged.
            Modes.First(m => m.IsSelected).IsSelected = false;
            item.IsSelected = true;

            RaisePropertyChanged(() => Modes);
        }

        private bool CanClickItem(AuthModeListItem item)
        {
            return item.IsSelectable;
        }

        private void CloseClicked(ToolbarLeftClickedMessage message)
        {
            Close();
        }

        public void Close()
        {
            _mvxNavigationService.Close(this, new AuthenticationModeParam { Param = _selectedAuthMode });
        }
    }

    public class AuthModeListItem : MvxViewModel
    {
        public string AuthModeTitle { get; }
        public AuthenticationMode AuthMode { get; }
        public bool IsSelectable { get; }

        private bool _isSelected;
        /// <summary>
        /// SetProperty raises a change notification, so each row updates when its own flag flips,
        /// in addition to the collection-wide notification in DoItemClicked.
        /// </summary>
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public AuthModeListItem(AuthenticationMode authMode, string title, bool isSelectable)
        {
            AuthMode = authMode;
            AuthModeTitle = title;
            IsSelectable = isSelectable;
        }
    }
}
