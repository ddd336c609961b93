/*
 * Holds the toolbar's display state (style, view buttons, data-service mode and title) for
 * binding. It relays each of four toolbar taps as its own message through the injected messenger,
 * with this view model as the sender. Apart from raising property changes it holds no logic, so
 * whatever acts on a tap has to subscribe to the matching message type.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace DeltaMasterApp.Mvx.Core.ViewModels
{
    public class ToolbarViewModel : MvxViewModel
    {
        #region Private fields
        private readonly IMvxMessenger _messenger;
        private ToolbarStyle _style;
        private List<ReportViewButton> _viewButtons;
        private DataServiceMode _dataServiceMode;
        private string _title;

        private MvxCommand _leftToolbarButtonClickedCommand;
        private MvxCommand _right1ToolbarButtonClickedCommand;
        private MvxCommand _right2ToolbarButtonClickedCommand;
        private MvxCommand _titleClickedCommand;
        #endregion

        public ToolbarStyle Style
        {
            get { return _style; }
            set { _style = value; RaisePropertyChanged(() => Style); }
        }

        /// <summary>
        /// Only assigning a new list raises a change. Adding to or removing from the current list
        /// notifies no binding, because it is a plain List.
        /// </summary>
        public List<ReportViewButton> ViewButtons
        {
            get { return _viewButtons; }
            set { _viewButtons = value; RaisePropertyChanged(() => ViewButtons); }
        }

        public DataServiceMode DataServiceMode
        {
            get { return _dataServiceMode; }
            set { _dataServiceMode = value; RaisePropertyChanged(() => DataServiceMode); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged(() => Title); }
        }

        /// <summary>
        /// Style, ViewButtons, DataServiceMode and Title keep their default values until a caller
        /// assigns them.
        /// </summary>
        public ToolbarViewModel(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        #region Commands

        public IMvxCommand LeftToolbarButtonClickedCommand
        {
            get
            {
                // Created lazily on first access and then reused. The message carries no data
                // beyond the sender, so receivers can only tell which button was tapped from its
                // type.
                _leftToolbarButtonClickedCommand = _leftToolbarButtonClickedCommand ?? new MvxCommand(() =>
                {
                    _messenger.Publish(new ToolbarLeftClickedMessage(this));
                });
                return _leftToolbarButtonClickedCommand;
            }
        }

        public IMvxCommand Right1ToolbarButtonClickedCommand
        {
            get
            {
                // Same pattern as the left button, with its own message type so subscribers can
                // tell the two right-hand buttons apart.
                _right1ToolbarButtonClickedCommand = _right1ToolbarButtonClickedCommand ?? new MvxCommand(() =>
                {
                    _messenger.Publish(new ToolbarRight1ClickedMessage(this));
                });
                return _right1ToolbarButtonClickedCommand;
            }
        }

        public IMvxCommand Right2ToolbarButtonClickedCommand
        {
            get
            {
                // Publishes the message type for the second right-hand button, built the same lazy
                // way.
                _right2ToolbarButtonClickedCommand = _right2ToolbarButtonClickedCommand ?? new MvxCommand(() =>
                {
                    _messenger.Publish(new ToolbarRight2ClickedMessage(this));
                });
                return _right2ToolbarButtonClickedCommand;
            }
        }

        public IMvxCommand TitleClickedCommand
        {
            get
            {
                // A tap on the title is published like a button tap, with its own message type.
                _titleClickedCommand = _titleClickedCommand ?? new MvxCommand(() =>
                {
                    _messenger.Publish(new ToolbarTitleClickedMessage(this));
                });
                return _titleClickedCommand;
            }
        }
        #endregion
    }
}
