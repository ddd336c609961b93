/*
 * Payload-free messenger message signalling a click on the navigation bar's back button.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarNavigateBackClickedMessage : MvxMessage
    {
        public NavigationbarNavigateBackClickedMessage(object sender) : base(sender)
        {
        }
    }
}
