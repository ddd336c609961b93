/*
 * Payload-free messenger message signalling a click on the navigation bar's zoom-minus control.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarZoomMinusClickedMessage : MvxMessage
    {
        public NavigationbarZoomMinusClickedMessage(object sender) : base(sender)
        {
        }
    }
}
