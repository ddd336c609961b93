/*
 * Messenger message for a click on the navigation bar's navigate control, carrying the
 * NavigateActive flag from the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarNavigateClickedMessage : MvxMessage
    {
        public bool NavigateActive { get; }

        public NavigationbarNavigateClickedMessage(object sender, bool navigateActive) : base(sender)
        {
            NavigateActive = navigateActive;
        }
    }
}
