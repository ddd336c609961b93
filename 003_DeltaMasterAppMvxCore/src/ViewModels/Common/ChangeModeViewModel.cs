/*
 * Lets the user switch the data service between online and offline mode. Initialize picks the
 * button text from the current IsOnline value, and the change command closes this view before
 * publishing a ModeChangedMessage that asks for the opposite mode, leaving the switch itself to
 * whoever handles that message.
 */
namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    using System.Threading.Tasks;
    using Pelmerel.Mobile.DeltaMaster.Core.DataService;
    using Pelmerel.Mobile.DeltaMaster.Core.Utils;
    using DeltaMasterApp.Mvx.Core.Messages;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;

    public class ChangeModeViewModel : MvxViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly DataService _dataService;
        private string _changeModeText;

        /// <summary>
        /// Text that is shown on the button which indicates whether the change leads to offline or online mode.
        /// </summary>
        public string ChangeModeText
        {
            get { return _changeModeText; }
            set
            {
                _changeModeText = value;
                RaisePropertyChanged(() => ChangeModeText);
            }
        }

        public ChangeModeViewModel(IMvxMessenger messenger, IMvxNavigationService mvxNavigationService, DataService dataService)
        {
            _messenger = messenger;
            _mvxNavigationService = mvxNavigationService;
            _dataService = dataService;
        }

        public override Task Initialize()
        {
            // The text names the target mode, not the current one, so online shows GoOffline. It
            // is read once here, and nothing in this class updates it afterwards.
            ChangeModeText = _dataService.IsOnline ? Strings.GoOffline : Strings.GoOnline;

            return base.Initialize();
        }

        private MvxCommand _closeCommand;

        /// <summary>
        /// Created on first access and cached, so bindings always get the same command instance.
        /// </summary>
        public IMvxCommand CloseCommand => _closeCommand = _closeCommand ?? new MvxCommand(() => { _mvxNavigationService.Close(this); });

        private MvxCommand _changeModeCommand;
        
        public IMvxCommand ChangeModeCommand => _changeModeCommand = _changeModeCommand ?? new MvxCommand(() =>
                                                {
                                                    _mvxNavigationService.Close(this);
                                                    // The requested mode is the inverse of IsOnline at
                                                    // the moment of the click. This view model never
                                                    // changes the mode itself.
                                                    _messenger.Publish(new ModeChangedMessage(this, _dataService.IsOnline ? DataServiceMode.Offline : DataServiceMode.Online ));       
                                                });
    }
}
