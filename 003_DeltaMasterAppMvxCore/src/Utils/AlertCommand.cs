/*
 * Describes one context menu entry: its title, the action it triggers and its CanExecute flag.
 */
using DeltaMasterApp.Mvx.Core.ViewModels.Common;

namespace DeltaMasterApp.Mvx.Core.Utils
{
    public class AlertCommand
    {
        public string Title { get; set; }

        public ContextMenuActionType ActionType { get; set; }

        public bool CanExecute { get; set; }
    }
}
