/*
 * Messenger message carrying the chosen context menu action type; the sender goes to the MvvmCross
 * base message.
 */
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using MvvmCross.Plugin.Messenger;


namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ContextMenuActionMessage : MvxMessage
    {
        public ContextMenuActionMessage(object sender, ContextMenuActionType actionType)
            : base(sender)
        {
            ActionType = actionType;
        }

        public ContextMenuActionType ActionType { get; }
    }
}
