/*
 * Messenger message for a navigate-out click on the navigation bar, carrying the AutoNavigate flag
 * from the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarNavigateOutClickedMessage : MvxMessage
    {
        public bool AutoNavigate { get; }

        public NavigationbarNavigateOutClickedMessage(object sender, bool autoNavigate) : base(sender)
        {
            AutoNavigate = autoNavigate;
        }
    }
}
