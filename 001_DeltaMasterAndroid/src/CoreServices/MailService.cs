/*
 * Opens an email draft to a fixed support address, with the current log attached as plain-text
 * Log.txt and a localized subject and body.
 */
using System;
using Pelmerel.Mobile.Commons.Core;
using DeltaMaster.Android.Common.Logging;
using DeltaMasterApp.Mvx.Core.Services;
using MvvmCross;
using MvvmCross.Plugin.Email;

namespace DeltaMaster.Android.CoreServices
{
    public class MailService : IMailService
    {
        public void SendLogAsEmailAttachment()
        {
            // The using declaration disposes the stream when the method returns, after
            // ComposeEmail has been handed the attachment.
            using var log = Mvx.IoCProvider.Resolve<IDiagnosticService>().GetLogFileStream();
            // A missing log stream stops the method with ArgumentNullException before any email is
            // composed.
            if (log == null)
                throw new ArgumentNullException(nameof(log));
            var composeEmailTask = new ComposeEmailTask();
            var emailAttachment = new EmailAttachment
            {
                ContentType = "text/plain",
                FileName = "Log.txt",
                Content = log
            };
            composeEmailTask.ComposeEmail(new [] { "support@pelmerel.de" }, new [] { string.Empty }, 
                Strings.LogView_MailSubject("DeltaMaster App (Android)"), 
                Strings.LogView_MailBody("DeltaMaster App (Android)"),
                false, new[] { emailAttachment }, string.Empty);
        }
    }
}
