/*
 * Payload-free messenger message signalling a click on the toolbar's left button.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ToolbarLeftClickedMessage : MvxMessage
    {
        public ToolbarLeftClickedMessage(object sender) : base(sender)
        {
        }
    }
}
