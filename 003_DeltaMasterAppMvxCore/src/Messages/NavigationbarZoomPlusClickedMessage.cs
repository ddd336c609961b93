/*
 * Payload-free messenger message signalling a click on the navigation bar's zoom-plus control.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarZoomPlusClickedMessage : MvxMessage
    {
        public NavigationbarZoomPlusClickedMessage(object sender) : base(sender)
        {
        }
    }
}
