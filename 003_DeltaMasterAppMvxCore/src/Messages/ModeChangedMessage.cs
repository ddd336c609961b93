/*
 * Messenger message announcing a data service mode change, carrying the new DataServiceMode for
 * subscribers.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ModeChangedMessage : MvxMessage
    {
        public ModeChangedMessage(object sender, DataServiceMode mode) : base(sender)
        {
            DataServiceMode = mode;
        }

        public DataServiceMode DataServiceMode { get; }
    }
}
