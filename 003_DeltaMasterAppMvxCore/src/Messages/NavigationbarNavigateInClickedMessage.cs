/*
 * Messenger message for a navigate-in click on the navigation bar, carrying the AutoNavigate flag
 * from the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarNavigateInClickedMessage : MvxMessage
    {
        public bool AutoNavigate { get; }

        public NavigationbarNavigateInClickedMessage(object sender, bool autoNavigate) : base(sender)
        {
            AutoNavigate = autoNavigate;
        }
    }
}
