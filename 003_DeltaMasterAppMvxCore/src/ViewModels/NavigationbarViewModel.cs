/*
 * Holds the state of a navigation bar with a zoom mode and a navigate mode, and turns its button
 * presses into messages published through the injected messenger. Setting ZoomEnabled or
 * NavigateEnabled drives the matching Visible flag and, when disabling, also clears the Active
 * flag. Every change to a Visible or Active flag also sets CheckLayoutNeeded, so a bound view can
 * tell that the bar's layout may have changed. The two mode toggles record in ZoomClickedLast
 * which mode was switched on most recently. Three remembered ids, each starting at -1, decide
 * whether the back button is shown.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.Messages;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.ViewModels
{
    public class NavigationbarViewModel : MvxViewModel
    {
        #region Private fields
        private readonly IMvxMessenger _messenger;
        private NavigationbarStyle _style;
        /// <summary>
        /// This class only ever sets this to true, from the Visible and Active setters. Nothing in
        /// this class sets it back to false.
        /// </summary>
        private bool _checklayoutNeeded;

        private bool _zoomActive;
        private bool _zoomVisible;
        private bool _navigateVisible;
        private bool _navigateActive;
        private bool _autoNavigate;
        private bool _autoNavigateLocked;
        /// <summary>
        /// Null until zoom or navigate is first switched on. After that it is true if zoom was the
        /// last mode switched on and false if navigate was. Switching a mode off leaves it
        /// unchanged.
        /// </summary>
        private bool? _zoomClickedLast;
        private bool _zoomEnabled;
        private bool _navigateEnabled;
        private bool _controlsEnabled;

        private MvxCommand _zoomClickedCommand;
        private MvxCommand _zoomPlusClickedCommand;
        private MvxCommand _zoomMinusClickedCommand;
        private MvxCommand _navigateClickedCommand;
        private MvxCommand _navigateInClickedCommand;
        private MvxCommand _navigateOutClickedCommand;
        private MvxCommand _navigateBackClickedCommand;
        private MvxCommand _autoNavigateClickedCommand;

        /// <summary>
        /// Each starts at -1, which NavigateBackVisible treats as no id.
        /// </summary>
        private int _lastApplicationId;
        private int _lastReportId;
        private int _lastFolderId;
        #endregion

        public NavigationbarStyle Style
        {
            get { return _style; }
            set { _style = value; RaisePropertyChanged(() => Style); }
        }

        public bool CheckLayoutNeeded
        {
            get { return _checklayoutNeeded; }
            set { _checklayoutNeeded = value; RaisePropertyChanged(() => CheckLayoutNeeded); }
        }

        public string ZoomText => Strings.Zoom;
        public string NavigateText => Strings.Navigate;
        public string AutoText => Strings.Auto;

        public bool ZoomActive
        {
            get { return _zoomActive; }
            // The setter has no equality check, so assigning the same value still raises a change
            // and flags a layout check.
            set { _zoomActive = value; RaisePropertyChanged(() => ZoomActive); CheckLayoutNeeded = true; }
        }

        public bool ZoomVisible
        {
            get { return _zoomVisible; }
            set { _zoomVisible = value; RaisePropertyChanged(() => ZoomVisible); CheckLayoutNeeded = true; }
        }

        public bool NavigateVisible
        {
            get { return _navigateVisible; }
            set { _navigateVisible = value; RaisePropertyChanged(() => NavigateVisible); CheckLayoutNeeded = true; }
        }

        public bool NavigateActive
        {
            get { return _navigateActive; }
            set { _navigateActive = value; RaisePropertyChanged(() => NavigateActive); CheckLayoutNeeded = true; }
        }

        public bool AutoNavigate
        {
            get { return _autoNavigate; }
            // When locked, the new value is dropped but the change is still raised, so bindings
            // re-read the unchanged stored value.
            set { if (!AutoNavigateLocked) _autoNavigate = value; RaisePropertyChanged(() => AutoNavigate); }
        }

        public bool AutoNavigateLocked
        {
            get { return _autoNavigateLocked; }
            set { _autoNavigateLocked = value; RaisePropertyChanged(() => AutoNavigateLocked); }
        }

        public bool? ZoomClickedLast
        {
            get { return _zoomClickedLast; }
            set { _zoomClickedLast = value; RaisePropertyChanged(() => ZoomClickedLast); }
        }

        public bool ZoomEnabled
        {
            get { return _zoomEnabled; }
            // Enabling only makes zoom visible and does not reactivate it. Disabling hides zoom
            // and turns it off without publishing a zoom message, so subscribers are not told that
            // zoom was switched off.
            set
            {
                _zoomEnabled = value;
                if (!_zoomEnabled)
                {
                    ZoomVisible = false;
                    ZoomActive = false;
                }
                else
                {
                    ZoomVisible = true;
                }

                RaisePropertyChanged(() => ZoomEnabled);
            }
        }

        public bool NavigateEnabled
        {
            get { return _navigateEnabled; }
            // Works the same way as ZoomEnabled. Disabling clears NavigateActive silently, and
            // enabling only restores visibility.
            set
            {
                _navigateEnabled = value;
                if (!_navigateEnabled)
                {
                    NavigateVisible = false;
                    NavigateActive = false;
                }
                else
                {
                    NavigateVisible = true;
                }

                RaisePropertyChanged(() => NavigateEnabled);
            }
        }

        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set { _controlsEnabled = value; RaisePropertyChanged(() => ControlsEnabled); }
        }

        /// <summary>
        /// Going through the Enabled setters instead of relying on the field defaults raises the
        /// property changes. It also leaves CheckLayoutNeeded true on a new instance.
        /// </summary>
        public NavigationbarViewModel(IMvxMessenger messenger)
        {
            _messenger = messenger;
            ZoomEnabled = false;
            NavigateEnabled = false;
            ControlsEnabled = true;

            _lastApplicationId = -1;
            _lastReportId = -1;
            _lastFolderId = -1;
        }

        #region Commands

        public IMvxCommand ZoomClickedCommand
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same command
                // instance.
                _zoomClickedCommand = _zoomClickedCommand ?? new MvxCommand(DoZoom);
                return _zoomClickedCommand;
            }
        }

        /// <summary>
        /// Trace: with ZoomActive false, ZoomClickedLast becomes true, ZoomActive becomes true and
        /// the message carries true. A second click sends false and leaves ZoomClickedLast at true.
        /// NavigateActive is not touched, so both modes can be active at once.
        /// </summary>
        private void DoZoom()
        {
            if (!ZoomActive)
            {
                ZoomClickedLast = true;
            }
            ZoomActive = !ZoomActive;
            _messenger.Publish(new NavigationbarZoomClickedMessage(this, ZoomActive));
        }

        public IMvxCommand ZoomPlusClickedCommand
        {
            get
            {
                _zoomPlusClickedCommand = _zoomPlusClickedCommand ?? new MvxCommand(DoZoomPlus);
                return _zoomPlusClickedCommand;
            }
        }

        private void DoZoomPlus()
        {
            _messenger.Publish(new NavigationbarZoomPlusClickedMessage(this));
        }

        public IMvxCommand ZoomMinusClickedCommand
        {
            get
            {
                _zoomMinusClickedCommand = _zoomMinusClickedCommand ?? new MvxCommand(DoZoomMinus);
                return _zoomMinusClickedCommand;
            }
        }

        private void DoZoomMinus()
        {
            _messenger.Publish(new NavigationbarZoomMinusClickedMessage(this));
        }

        public IMvxCommand NavigateClickedCommand
        {
            get
            {
                _navigateClickedCommand = _navigateClickedCommand ?? new MvxCommand(DoNavigate);
                return _navigateClickedCommand;
            }
        }

        /// <summary>
        /// Mirrors DoZoom: switching navigate on sets ZoomClickedLast to false, and the message
        /// carries the new NavigateActive value.
        /// </summary>
        private void DoNavigate()
        {
            if (!NavigateActive)
            {
                ZoomClickedLast = false;
            }
            NavigateActive = !NavigateActive;
            _messenger.Publish(new NavigationbarNavigateClickedMessage(this, NavigateActive));
        }

        public IMvxCommand NavigateInClickedCommand
        {
            get
            {
                _navigateInClickedCommand = _navigateInClickedCommand ?? new MvxCommand(DoNavigateIn);
                return _navigateInClickedCommand;
            }
        }

        /// <summary>
        /// The message carries the current AutoNavigate flag, so the receiver gets that setting
        /// together with the click.
        /// </summary>
        private void DoNavigateIn()
        {
            _messenger.Publish(new NavigationbarNavigateInClickedMessage(this, AutoNavigate));
        }

        public IMvxCommand NavigateOutClickedCommand
        {
            get
            {
                _navigateOutClickedCommand = _navigateOutClickedCommand ?? new MvxCommand(DoNavigateOut);
                return _navigateOutClickedCommand;
            }
        }

        private void DoNavigateOut()
        {
            _messenger.Publish(new NavigationbarNavigateOutClickedMessage(this, AutoNavigate));
        }

        public IMvxCommand NavigateBackClickedCommand
        {
            get
            {
                _navigateBackClickedCommand = _navigateBackClickedCommand ?? new MvxCommand(DoNavigateBack);
                return _navigateBackClickedCommand;
            }
        }

        private void DoNavigateBack()
        {
            _messenger.Publish(new NavigationbarNavigateBackClickedMessage(this));
        }

        public IMvxCommand AutoNavigateClickedCommand
        {
            get
            {
                _autoNavigateClickedCommand = _autoNavigateClickedCommand ?? new MvxCommand(DoUpdateAutoNavigate);
                return _autoNavigateClickedCommand;
            }
        }

        /// <summary>
        /// With the lock on, this check means a click raises no change at all. The setter alone
        /// would drop the value but still raise a change.
        /// </summary>
        private void DoUpdateAutoNavigate()
        {
            if (!AutoNavigateLocked)
            {
                AutoNavigate = !AutoNavigate;
            }
        }

        #endregion
        
        /// <summary>
        /// NavigateBackVisible is computed from all three ids. Each id setter therefore raises a
        /// change for it as well as for itself.
        /// </summary>
        public int LastApplicationId
        {
            get { return _lastApplicationId; }
            set 
            { 
                _lastApplicationId = value; 
                RaisePropertyChanged(() => LastApplicationId);
                RaisePropertyChanged(() => NavigateBackVisible);
            }
        }

        public int LastReportId
        {
            get { return _lastReportId; }
            set 
            { 
                _lastReportId = value; 
                RaisePropertyChanged(() => LastReportId);
                RaisePropertyChanged(() => NavigateBackVisible);
            }
        }

        public int LastFolderId
        {
            get { return _lastFolderId; }
            set 
            { 
                _lastFolderId = value; 
                RaisePropertyChanged(() => LastFolderId);
                RaisePropertyChanged(() => NavigateBackVisible);
            }
        }

        public bool NavigateBackVisible
        {
            get
            {
                // Needs a known application and at least one of report or folder. Example:
                // application 3, report -1, folder 7 gives true. Application -1 gives false
                // whatever the other two ids are.
                return (LastReportId > -1 || LastFolderId > -1) && LastApplicationId > -1;
            }
        }
    }
}
