/*
 * Payload-free messenger message signalling that a view was selected.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ViewSelectedMessage : MvxMessage
    {
        public ViewSelectedMessage(object sender) : base(sender)
        {
        }
    }
}
