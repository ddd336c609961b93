/*
 * Payload-free messenger message signalling a click on the toolbar's second right button.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ToolbarRight2ClickedMessage : MvxMessage
    {
        public ToolbarRight2ClickedMessage(object sender) : base(sender)
        {
        }
    }
}
