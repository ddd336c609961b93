/*
 * Payload-free messenger message signalling a click on the toolbar's first right button.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ToolbarRight1ClickedMessage : MvxMessage
    {
        public ToolbarRight1ClickedMessage(object sender) : base(sender)
        {
        }
    }
}
