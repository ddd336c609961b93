/*
 * Messenger message requesting a data reload, with a flag for whether the session has expired.
 */
using MvvmCross.Plugin.Messenger;

namespace DeltaMasterApp.Mvx.Core.Messages
{
    public class ReloadDataMessage : MvxMessage
    {
	    public bool IsSessionExpired { get; }

		public ReloadDataMessage(object sender, bool isSessionExpired) : base(sender)
	    {
		    IsSessionExpired = isSessionExpired;
	    }
    }
}
