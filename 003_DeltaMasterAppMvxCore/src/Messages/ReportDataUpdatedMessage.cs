/*
 * Payload-free messenger message signalling that report data was updated.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ReportDataUpdatedMessage : MvxMessage
    {
        public ReportDataUpdatedMessage(object sender) : base(sender)
        { }
    }
}
