/*
 * Base view model for screens that carry a toolbar and a navigation bar and follow the data
 * service's online or offline mode. The constructor builds both bar view models on the shared
 * messenger and subscribes to every toolbar and navigation-bar click message. It also hooks
 * DataService.ModeChanged, so the toolbar's mode and the OnDataServiceModeChanged hook track each
 * mode change. Each message handler checks that the sender is this instance's own bar before
 * calling the matching empty virtual hook, which subclasses override. ShowChangeModeView opens the
 * mode picker and waits for one ModeChangedMessage, which switches DataService online or offline;
 * going offline asks first about pending downloads, and an ApplicationViewModel closes itself
 * after either switch.
 */
using System;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Mvx.Core.Common;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels
{
    /// <summary>
    /// Both type arguments must be classes. This class only routes events; behaviour comes from
    /// subclasses overriding OnDataServiceModeChanged and the empty hooks at the end.
    /// </summary>
    public abstract class MessageHandlerViewModel<TParameter, TResult> :
        MvvmCross.ViewModels.MvxViewModel<TParameter, TResult> where TParameter : class where TResult : class
    {
        /// <summary>
        /// The same messenger is handed to ToolbarViewModel and NavigationbarViewModel, so their
        /// click messages reach the subscriptions made in Subscribe.
        /// </summary>
        protected readonly IMvxMessenger Messenger;
        protected readonly IDialogService DialogService;
        protected readonly IMvxNavigationService MvxNavigationService;
        protected readonly ILocalStorage LocalStorage;
        protected readonly DataService DataService;

        /// <summary>
        /// MvvmCross messenger subscriptions are weak by default and lapse once their token is
        /// collected, so each token is kept in a field for the life of the view model.
        /// </summary>
        private MvxSubscriptionToken _toolbarLeftClickedToken;
        private MvxSubscriptionToken _toolbarRight1ClickedToken;
        private MvxSubscriptionToken _toolbarRight2ClickedToken;
        private MvxSubscriptionToken _toolbarTitleClickedToken;
        private MvxSubscriptionToken _navigationbarNavigateBackClickedToken;
        private MvxSubscriptionToken _navigationbarZoomClickedToken;
        private MvxSubscriptionToken _navigationbarZoomPlusClickedToken;
        private MvxSubscriptionToken _navigationbarZoomMinusClickedToken;
        private MvxSubscriptionToken _navigationbarNavigateClickedToken;
        private MvxSubscriptionToken _navigationbarNavigateInClickedToken;
        private MvxSubscriptionToken _navigationbarNavigateOutClickedToken;



        /// <summary>
        /// This is set by ShowChangeModeView and unsubscribed by OnModeChangedMessageArrived on the
        /// first ModeChangedMessage, so it covers a single mode choice.
        /// </summary>
        private MvxSubscriptionToken _dataServiceModeChangedToken;

        /// <summary>
        /// Attached to DataService.ModeChanged in the constructor and detached when the screen is
        /// destroyed for good.
        /// </summary>
        private readonly EventHandler<DataServiceModeChangedEventArgs> _dataServiceModeChangedHandler;

        private ToolbarViewModel _toolbarViewModel;
        private NavigationbarViewModel _navigationbarViewModel;

        /// <summary>
        /// The setter raises PropertyChanged, so a bound view picks up a replaced instance. The
        /// sender checks read the backing field, so after a replacement only the new toolbar's
        /// messages are acted on.
        /// </summary>
        public ToolbarViewModel ToolbarViewModel
        {
            get => _toolbarViewModel;
            set { _toolbarViewModel = value; RaisePropertyChanged(() => this.ToolbarViewModel); }
        }

        public NavigationbarViewModel NavigationbarViewModel
        {
            get => _navigationbarViewModel;
            set { _navigationbarViewModel = value; RaisePropertyChanged(() => this.NavigationbarViewModel); }
        }





        /// <summary>
        /// Every subclass instance subscribes to all toolbar and navigation-bar messages and
        /// attaches a ModeChanged handler; only the ModeChanged handler is detached in this class,
        /// in ViewDestroy.
        /// </summary>
        protected MessageHandlerViewModel(
            IMvxMessenger messenger,
            IDialogService dialogService,
            IMvxNavigationService mvxNavigationService,
            ILocalStorage localStorage,
            DataService dataService
            )
        {
            Messenger = messenger;
            DialogService = dialogService;
            MvxNavigationService = mvxNavigationService;
            LocalStorage = localStorage;
            DataService = dataService;

            // initialize ToolbarViewModel
            ToolbarViewModel = new ToolbarViewModel(Messenger);
            // This seeds the toolbar with the current mode. Later changes arrive through the
            // ModeChanged handler below, which calls RefreshToolbar.
            ToolbarViewModel.DataServiceMode = DataService.Mode;

            // initialize NavigationbarViewModel
            NavigationbarViewModel = new NavigationbarViewModel(Messenger);

            // This subscribes to all eleven click messages: four from the toolbar and seven from
            // the navigation bar.
            Subscribe();

            // The handler is kept in a field rather than attached inline, because the -= in
            // ViewDestroy needs the same delegate instance. Its body refreshes the toolbar first
            // and then passes the subclass hook the mode read back from DataService, not anything
            // from the event args.
            _dataServiceModeChangedHandler = (sender, args) =>
                                       Util.LogExceptions(() =>
                                       {
                                           RefreshToolbar();
                                           OnDataServiceModeChanged(DataService.Mode);
                                       });
            DataService.ModeChanged += _dataServiceModeChangedHandler;
        }

        /// <summary>
        /// A screen closed for good no longer follows the data service mode.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true)
        {
            // With viewFinishing false the handler stays attached, so the view model keeps
            // following the mode. Only the default true detaches it.
            base.ViewDestroy(viewFinishing);
            if (viewFinishing)
            {
                DataService.ModeChanged -= _dataServiceModeChangedHandler;
            }
        }

        /// <summary>
        /// Empty hook called on every ModeChanged, after the toolbar already shows the new mode;
        /// override it to react to that mode.
        /// </summary>
        protected virtual void OnDataServiceModeChanged(DataServiceMode mode)
        {
        }

        protected void ShowChangeModeView()
        {
            // Navigate is not awaited. The subscription on the next line starts as soon as
            // navigation begins, and the user's choice comes back as a ModeChangedMessage rather
            // than as a navigation result.
            MvxNavigationService.Navigate<ChangeModeViewModel>(ViewModelRequestHelper.CreateBundleWithType(this));
            _dataServiceModeChangedToken = Messenger.Subscribe<ModeChangedMessage>(OnModeChangedMessageArrived);
        }

        #region Subscriptions

        private void Subscribe()
        {
            _toolbarLeftClickedToken = Messenger.Subscribe<ToolbarLeftClickedMessage>(OnToolbarLeftClickedMessageArrived);
            _toolbarRight1ClickedToken = Messenger.Subscribe<ToolbarRight1ClickedMessage>(OnToolbarRight1ClickedMessageArrived);
            _toolbarRight2ClickedToken = Messenger.Subscribe<ToolbarRight2ClickedMessage>(OnToolbarRight2ClickedMessageArrived);
            _toolbarTitleClickedToken = Messenger.Subscribe<ToolbarTitleClickedMessage>(OnToolbarTitleClickedMessageArrived);

            _navigationbarNavigateBackClickedToken = Messenger.Subscribe<NavigationbarNavigateBackClickedMessage>(OnNavigationbarNavigateBackClickedMessageArrived);
            _navigationbarZoomClickedToken = Messenger.Subscribe<NavigationbarZoomClickedMessage>(OnNavigationbarZoomClickedMessageArrived);
            _navigationbarZoomPlusClickedToken = Messenger.Subscribe<NavigationbarZoomPlusClickedMessage>(OnNavigationbarZoomPlusClickedMessageArrived);
            _navigationbarZoomMinusClickedToken = Messenger.Subscribe<NavigationbarZoomMinusClickedMessage>(OnNavigationbarZoomMinusClickedMessageArrived);
            _navigationbarNavigateClickedToken = Messenger.Subscribe<NavigationbarNavigateClickedMessage>(OnNavigationbarNavigateClickedMessageArrived);
            _navigationbarNavigateInClickedToken = Messenger.Subscribe<NavigationbarNavigateInClickedMessage>(OnNavigationbarNavigateInClickedMessageArrived);
            _navigationbarNavigateOutClickedToken = Messenger.Subscribe<NavigationbarNavigateOutClickedMessage>(OnNavigationbarNavigateOutClickedMessageArrived);
        }

        private void OnModeChangedMessageArrived(ModeChangedMessage message)
        {
            // This unsubscribes before acting, so one choice is handled once. Any mode other than
            // Online or Offline is dropped after the unsubscribe.
            Messenger.Unsubscribe<ModeChangedMessage>(_dataServiceModeChangedToken);

            if (message.DataServiceMode == DataServiceMode.Online)
            {
                GoOnline();
            }
            else if (message.DataServiceMode == DataServiceMode.Offline)
            {
                GoOffline();
            }
        }

        #endregion

        #region Toolbar handling

        /// <summary>
        /// Called from the ModeChanged handler, so the toolbar's displayed mode always matches
        /// DataService.Mode after a change.
        /// </summary>
        private void RefreshToolbar()
        {
            ToolbarViewModel.DataServiceMode = DataService.Mode;
        }

        /// <summary>
        /// Moves the DeltaMaster App into Online mode (see
        /// also <see cref="Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService.Mode"/>).
        /// </summary>
        private void GoOnline()
        {
            // Only an ApplicationViewModel closes itself after switching online; other screens
            // stay open. The Close task is not awaited.
            Util.LogExceptions(() =>
                               {
                                   DataService.Mode = DataServiceMode.Online;
                                   if (this is ApplicationViewModel)
                                   {
                                       MvxNavigationService.Close(this);
                                   }
                               });
        }

        /// <summary>
        /// Moves DeltaMaster App into Offline mode (see
        /// also <see cref="Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService.Mode"/>).
        /// In case of active downloads, asks the user whether
        /// the downloads should be canceled or remain in the
        /// growing queue.
        /// </summary>
        private void GoOffline()
        {
            // The download count is read once and used twice. Util.ChooseClauseByNumber receives
            // it to pick between the one-download and many-downloads strings, and its text form
            // fills CancelManyDownloadsMessage, for example 3 becomes "3".
            Util.LogExceptions(async () =>
                               {
                                   var downloadCount = LocalStorage.DownloadCount;
                                   // With no pending downloads there is nothing to ask, so the
                                   // else branch switches to offline at once and cancels nothing.
                                   if (downloadCount > 0)
                                   {
                                       // ask whether to cancel the downloads (and change the mode)
                                       var dialogResult = await DialogService.ShowDialogAsync(
                                                                                              Util.ChooseClauseByNumber(
                                                                                                                        downloadCount,
                                                                                                                        Strings
                                                                                                                            .CancelOneDownloadTitle,
                                                                                                                        Strings
                                                                                                                            .CancelManyDownloadsTitle),
                                                                                              Util.ChooseClauseByNumber(
                                                                                                                        downloadCount,
                                                                                                                        Strings
                                                                                                                            .CancelOneDownloadMessage,
                                                                                                                        Strings
                                                                                                                            .CancelManyDownloadsMessage(
                                                                                                                                                        downloadCount
                                                                                                                                                            .ToString
                                                                                                                                                            ())),
                                                                                              Strings.Yes, Strings.No);

                                       // Strings.Yes is the positive button, and it is reported as
                                       // DialogResult.Positive.
                                       if (dialogResult == DialogResult.Positive)
                                       {
                                           // Only a positive answer changes the mode, and it also
                                           // cancels the downloads. Any other answer leaves both
                                           // the mode and the download queue as they were.
                                           GoOffline(true);
                                       }
                                   }
                                   else
                                   {
                                       GoOffline(false);
                                   }
                               });
        }

        /// <summary>
        /// Moves DeltaMaster App into Offline mode (see
        /// also <see cref="Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService.Mode"/>).
        /// When <see cref="cancelDownloads"/> is set, the cancelation of
        /// active downloads will be requested.
        /// </summary>
        /// <param name="cancelDownloads">whether the downloads should be canceled or remain in the queue</param>
        private void GoOffline(bool cancelDownloads)
        {
            // Downloads are cancelled before the mode is switched.
            if (cancelDownloads)
            {
                LocalStorage.CancelAllDownloads();
            }

            DataService.Mode = DataServiceMode.Offline;

            // An ApplicationViewModel has its interactions disabled before it closes itself; other
            // subclasses only see the mode change. The Close task is not awaited.
            if (this is ApplicationViewModel applicationViewModel)
            {
                applicationViewModel.DisableInteractions();
                MvxNavigationService.Close(this);
            }
        }

        private void OnToolbarLeftClickedMessageArrived(ToolbarLeftClickedMessage message)
        {
            // Every live instance receives every ToolbarLeftClickedMessage. Comparing the sender
            // with this instance's own toolbar keeps a click on one screen from firing the hooks
            // of other screens.
            if (message.Sender == _toolbarViewModel)
            {
                ToolbarLeftButtonClicked();
            }
        }

        private void OnToolbarRight1ClickedMessageArrived(ToolbarRight1ClickedMessage message)
        {
            // Same sender filter as the left button, here for the first right button.
            if (message.Sender == _toolbarViewModel)
            {
                ToolbarRight1ButtonClicked();
            }
        }

        private void OnToolbarRight2ClickedMessageArrived(ToolbarRight2ClickedMessage message)
        {
            // Same sender filter, here for the second right button.
            if (message.Sender == _toolbarViewModel)
            {
                ToolbarRight2ButtonClicked();
            }
        }

        private void OnToolbarTitleClickedMessageArrived(ToolbarTitleClickedMessage message)
        {
            // Same sender filter, here for a tap on the title.
            if (message.Sender == _toolbarViewModel)
            {
                ToolbarTitleClicked();
            }
        }

        #endregion

        #region Navigationbar handling

        private void OnNavigationbarZoomClickedMessageArrived(NavigationbarZoomClickedMessage message)
        {
            // Navigation-bar messages are filtered against this instance's own navigation bar, in
            // the same way as toolbar messages.
            if (message.Sender == _navigationbarViewModel)
            {
                // The message's ZoomActive flag is passed through unchanged as the hook's
                // zoomActive argument.
                NavigationbarZoomClicked(message.ZoomActive);
            }
        }

        private void OnNavigationbarZoomPlusClickedMessageArrived(NavigationbarZoomPlusClickedMessage message)
        {
            if (message.Sender == _navigationbarViewModel)
            {
                NavigationbarZoomPlusClicked();
            }
        }

        private void OnNavigationbarZoomMinusClickedMessageArrived(NavigationbarZoomMinusClickedMessage message)
        {
            if (message.Sender == _navigationbarViewModel)
            {
                NavigationbarZoomMinusClicked();
            }
        }

        private void OnNavigationbarNavigateClickedMessageArrived(NavigationbarNavigateClickedMessage message)
        {
            if (message.Sender == _navigationbarViewModel)
            {
                // The NavigateActive flag from the message becomes the hook's navigateActive
                // argument.
                NavigationbarNavigateClicked(message.NavigateActive);
            }
        }

        private void OnNavigationbarNavigateInClickedMessageArrived(NavigationbarNavigateInClickedMessage message)
        {
            if (message.Sender == _navigationbarViewModel)
            {
                // The message's AutoNavigate flag becomes the hook's autoNavigation argument;
                // navigate-out below does the same.
                NavigationbarNavigateInClicked(message.AutoNavigate);
            }
        }

        private void OnNavigationbarNavigateOutClickedMessageArrived(NavigationbarNavigateOutClickedMessage message)
        {
            if (message.Sender == _navigationbarViewModel)
            {
                NavigationbarNavigateOutClicked(message.AutoNavigate);
            }
        }

        private void OnNavigationbarNavigateBackClickedMessageArrived(NavigationbarNavigateBackClickedMessage message)
        {
            // Same sender filter, here for back navigation, which carries no flag.
            if (message.Sender == _navigationbarViewModel)
            {
                NavigationbarNavigateBackClicked();
            }
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Empty defaults: a subclass overrides only the buttons its screen uses, and clicks on all
        /// other buttons are accepted and do nothing.
        /// </summary>
        protected virtual void ToolbarLeftButtonClicked() { }
        protected virtual void ToolbarRight1ButtonClicked() { }
        protected virtual void ToolbarRight2ButtonClicked() { }
        protected virtual void ToolbarTitleClicked() { }
        protected virtual void NavigationbarNavigateBackClicked() { }
        protected virtual void NavigationbarZoomClicked(bool zoomActive) { }
        protected virtual void NavigationbarZoomPlusClicked() { }
        protected virtual void NavigationbarZoomMinusClicked() { }
        protected virtual void NavigationbarNavigateClicked(bool navigateActive) { }
        protected virtual void NavigationbarNavigateInClicked(bool autoNavigation) { }
        protected virtual void NavigationbarNavigateOutClicked(bool autoNavigation) { }
        #endregion
    }
}
