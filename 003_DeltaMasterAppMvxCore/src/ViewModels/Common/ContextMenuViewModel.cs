/*
 * Shows a context menu built from a ContextMenuParam. Prepare stores the parameter, Initialize
 * turns it into a header row followed by one action row per command, and
 * CalculatePositionAndSetupCallout then places the menu using the item count. Picking an action
 * row, or closing the menu, closes this view model and publishes a ContextMenuActionMessage with
 * the action type, which is how the opener learns the outcome. ContextBaseItem and
 * ContextActionItem are the two row kinds, and only the latter reacts to a tap.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DeltaMasterApp.Mvx.Core.Messages;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Common
{
    public class ContextMenuViewModel : MvxViewModel<ContextMenuParam>
    {
        private readonly IMvxMessenger _messenger;
        private readonly IContextMenuPositionService _contextMenuPositionService;
        private readonly IMvxNavigationService _mvxNavigationService;

           private ObservableCollection<ContextBaseItem> _items;

        public ObservableCollection<ContextBaseItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Anchor index copied from the parameter and handed to the position service.
        /// </summary>
        private int _position;

        private ContextMenuPosition _contextPosition;
        public ContextMenuPosition ContextPosition
        {
            get => _contextPosition;
            set
            {
                _contextPosition = value;
                RaisePropertyChanged(() => ContextPosition);
            }
        }

        private bool _calloutUp;
        public bool CalloutUp
        {
            get => _calloutUp;

            set
            {
                _calloutUp = value;
                RaisePropertyChanged(() => CalloutUp);
            }
        }

        private bool _calloutDown;
        public bool CalloutDown
        {
            get => _calloutDown;

            set
            {
                _calloutDown = value;
                RaisePropertyChanged(() => CalloutDown); 
            }
        }

        private bool _calloutLeft;
        public bool CalloutLeft
        {
            get => _calloutLeft;

            set
            {
                _calloutLeft = value;
                RaisePropertyChanged(() => CalloutLeft);
            }
        }

        private bool _calloutRight;
        public bool CalloutRight
        {
            get => _calloutRight;

            set
            {
                _calloutRight = value;
                RaisePropertyChanged(() => CalloutRight);
            }
        }

        private ContextMenuParam _parameter;

        public ContextMenuViewModel(IMvxMessenger messenger, IContextMenuPositionService contextMenuPositionService,
                        IMvxNavigationService mvxNavigationService)
        {
            _messenger = messenger;
            _contextMenuPositionService = contextMenuPositionService;
            _mvxNavigationService = mvxNavigationService;
        }

        public override void Prepare(ContextMenuParam parameter)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// Relies on Prepare having run first; with no parameter stored, reading Position throws.
        /// The title row is always at index 0, so n commands give n+1 items.
        /// </summary>
        public override Task Initialize()
        {
            _position = _parameter.Position;
            var items = new List<ContextBaseItem>();
            items.Add(new ContextBaseItem { Title = _parameter.Title });
            items.AddRange(_parameter.Commands.Select(c => new ContextActionItem { AlertCommand = c }));
            Items = new ObservableCollection<ContextBaseItem>(items);

            return Task.CompletedTask;
        }

        public void CalculatePositionAndSetupCallout()
        {
            // The count includes the title row; for example, three commands give a count of four.
            ContextPosition = _contextMenuPositionService.GetContextMenuPosition(_position, Items.Count);
            switch (ContextPosition.CalloutType)
            {
                case CalloutType.Down:
                    CalloutDown = true;
                    break;
                case CalloutType.Left:
                    CalloutLeft = true;
                    break;
                case CalloutType.Right:
                    CalloutRight = true;
                    break;
                case CalloutType.Up:
                    CalloutUp = true;
                    break;
                // Any other callout type leaves all four flags as they are. Each call sets at most
                // one flag.
                default: break;
            }
        }

        private MvxCommand<ContextBaseItem> _itemClickedCommand;

        public ICommand ItemClickedCommand
        {
            get
            {
                _itemClickedCommand = _itemClickedCommand ?? new MvxCommand<ContextBaseItem>(OnItemSelected);
                return _itemClickedCommand;
            }
        }

        private async void OnItemSelected(ContextBaseItem item)
        {
            // The title row is a plain ContextBaseItem and is ignored, so tapping it neither
            // closes the menu nor publishes anything.
            if (item is ContextActionItem actionItem)
            {
                // Close is awaited before publishing, so subscribers handle the action only after
                // the close task has completed.
                await _mvxNavigationService.Close(this);
                _messenger.Publish(new ContextMenuActionMessage(this, actionItem.AlertCommand.ActionType));
            }
        }

        private MvxCommand _closeCommand;

        public IMvxCommand CloseCommand => _closeCommand = _closeCommand ?? new MvxCommand(() =>
        {
            // Here Close is not awaited, so the Close action can be published before the menu has
            // finished closing.
            _mvxNavigationService.Close(this);
            _messenger.Publish(new ContextMenuActionMessage(this, ContextMenuActionType.Close));
        });
    }

    /// <summary>
    /// Plain row that shows only a title; Initialize uses it for the menu header.
    /// </summary>
    public class ContextBaseItem
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// Selectable row; the ActionType of its AlertCommand is what the menu reports when the row is
    /// tapped.
    /// </summary>
    public class ContextActionItem: ContextBaseItem
    {
        public AlertCommand AlertCommand { get; set; }
    }
}
