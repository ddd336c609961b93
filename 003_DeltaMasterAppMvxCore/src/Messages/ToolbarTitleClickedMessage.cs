/*
 * Payload-free messenger message signalling a click on the toolbar's title.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ToolbarTitleClickedMessage : MvxMessage
    {
        public ToolbarTitleClickedMessage(object sender) : base(sender)
        {
        }
    }
}
