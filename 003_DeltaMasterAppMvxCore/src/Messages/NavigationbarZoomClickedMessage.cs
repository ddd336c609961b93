/*
 * Messenger message for a click on the navigation bar's zoom control, carrying the ZoomActive
 * flag.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class NavigationbarZoomClickedMessage : MvxMessage
    {
        public bool ZoomActive { get; }

        public NavigationbarZoomClickedMessage(object sender, bool zoomActive) : base(sender)
        {
            ZoomActive = zoomActive;
        }
    }
}
