/*
 * Gives app code static, named access to common UI texts. Initialize stores the given
 * IStringManager and registers each key with a German and an English value. Each property or
 * method then asks that manager for its key on every read. Initialize must run before any text is
 * read, because the getters call StringManager directly and throw while it is null.
 */
using System;
using System.Text;
using Pelmerel.Mobile.Commons.Core.Localization;

namespace Pelmerel.Mobile.Commons.Core
{
    public static class Strings
    {
        /// <summary>
        /// This can also be set directly, but a manager set that way holds none of the keys below
        /// unless Initialize registers them.
        /// </summary>
        public static IStringManager StringManager { get; set; }

        // Common
        public static string OK => StringManager.GetString("OK");
        public static string Cancel => StringManager.GetString("Cancel");

        // Log view
        public static string Log => StringManager.GetString("Log");
        public static string Done => StringManager.GetString("Done");
        public static string LogView_SendAsMail => StringManager.GetString("LogView_SendAsMail");
        public static string LogView_FailedToSendMail => StringManager.GetString("LogView_FailedToSendMail");
        public static string LogView_SendLog => StringManager.GetString("LogView_SendLog");

        /// <summary>
        /// insert1 fills the single {} placeholder, so "X" gives "X Log".
        /// </summary>
        public static string LogView_MailSubject(string insert1) => StringManager.GetString("LogView_MailSubject", insert1);

        /// <summary>
        /// insert1 goes at the end of the text, so in English "X" gives "Log file from X".
        /// </summary>
        public static string LogView_MailBody(string insert1) => StringManager.GetString("LogView_MailBody", insert1);

        public static string LogView_CannotSendMails => StringManager.GetString("LogView_CannotSendMails");

        // Credential view
        public static string CredentialView_LogOn => StringManager.GetString("CredentialView_LogOn");
        public static string CredentialView_Title => StringManager.GetString("CredentialView_Title");
        public static string CredentialView_Username => StringManager.GetString("CredentialView_Username");
        public static string CredentialView_Password => StringManager.GetString("CredentialView_Password");

        public static void Initialize(IStringManager manager)
        {
            // The check runs before anything is stored, so a null argument leaves the previous
            // manager in place.
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            // Assigned first so that the AddString calls below and all later reads use the same
            // manager.
            StringManager = manager;

            // Common
            StringManager.AddString("OK"    , "OK"         , "OK"    );
            StringManager.AddString("Cancel", "Abbrechen"  , "Cancel");

            // Log view
            StringManager.AddString("Log"               , "Log"         , "Log"       );
            StringManager.AddString("Done"              , "Fertig"      , "Done"      );
            StringManager.AddString("LogView_SendAsMail", "Als Mail senden", "Send as mail");
            StringManager.AddString("LogView_FailedToSendMail", "Mail konnte nicht versendet werden.", "Failed to send mail.");
            StringManager.AddString("LogView_SendLog"   , "Log versenden" , "Send Log"  );
            // Both languages share one placeholder, which is filled by LogView_MailSubject.
            StringManager.AddString("LogView_MailSubject", "{} Log", "{} Log");
            StringManager.AddString("LogView_MailBody"   , "Log-Datei von der {}", "Log file from {}");
            StringManager.AddString("LogView_CannotSendMails", "Es können keine Mails versendet werden.", "Cannot send mails.");

            // Credential view
            StringManager.AddString("CredentialView_LogOn", "Anmelden", "Log On");
            StringManager.AddString("CredentialView_Title", "Authentifizierung erforderlich", "Authentication Required");
            StringManager.AddString("CredentialView_Username", "Benutzername", "User Name");
            StringManager.AddString("CredentialView_Password", "Kennwort", "Password");
        }
    }
}
