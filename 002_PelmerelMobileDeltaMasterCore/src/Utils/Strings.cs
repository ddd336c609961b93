/*
 * Holds the app's user-visible texts as static members that all read through one shared
 * IStringManager, keyed by each member's own name. Initialize has to run first: it rejects a null
 * manager, stores it in StringManager, then registers a German and an English text per key with
 * AddString. After that, every getter or insert method forwards its key to GetString on each call.
 * Parameterless texts are properties keyed by nameof of themselves; texts with one insert are
 * methods keyed by MethodBase.GetCurrentMethod().Name and passing the insert as well. Nothing is
 * cached in this class, so each read goes back to the manager.
 */
using System;
using System.Reflection;
using Pelmerel.Mobile.Commons.Core.Localization;

namespace Pelmerel.Mobile.DeltaMaster.Core.Utils
{
    /// <summary>
    /// Static, so the manager and its registrations are shared process-wide by all callers, with no
    /// per-instance copy. The link between a getter and its registration is purely the key string.
    /// Both sides derive it from the member name, via nameof or GetCurrentMethod, so a rename done
    /// with a refactoring tool keeps the getter's lookup and the AddString key in step.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// Shared lookup backend for every member below. It starts null, so reading any text before
        /// Initialize, or after this is set back to null, throws NullReferenceException at the
        /// GetString call. The setter is public. Assigning a manager here directly bypasses
        /// Initialize, so this class then makes none of the AddString registrations on that
        /// manager.
        /// </summary>
        public static IStringManager StringManager { get; set; }

        /// <summary>
        /// Each expression-bodied getter runs its body on every read, so the returned text is
        /// whatever the manager answers at that moment rather than a value captured once.
        /// nameof(OK) compiles to the literal "OK", which is the same key Initialize registers with
        /// nameof(OK).
        /// </summary>
        public static string OK => StringManager.GetString(nameof(OK));
        public static string Back => StringManager.GetString(nameof(Back));
        public static string Yes => StringManager.GetString(nameof(Yes));
        public static string No => StringManager.GetString(nameof(No));

        /// <summary>
        /// Server and Applications are keys of their own, separate from Application and NewServer
        /// further down. Each key asks only for its own registration, so rewording one of these in
        /// Initialize leaves the others unchanged even where the words overlap.
        /// </summary>
        public static string Server => StringManager.GetString(nameof(Server));
        public static string Applications => StringManager.GetString(nameof(Applications));

        /// <summary>
        /// UserName and User are distinct keys with different registered texts ("User Name" versus
        /// "User"), so the wording a screen shows is decided by which member it reads.
        /// </summary>
        public static string UserName => StringManager.GetString(nameof(UserName));
        public static string Password => StringManager.GetString(nameof(Password));

        /// <summary>
        /// A general cancel label; CancelDownload and the cancel-download dialog texts further down
        /// are registered under their own keys.
        /// </summary>
        public static string Cancel => StringManager.GetString(nameof(Cancel));

        /// <summary>
        /// Inside this class the simple name Version binds to this property rather than to
        /// System.Version from the imported System namespace, because member lookup finds the
        /// class's own member first. nameof yields "Version" either way, so the key stays the same.
        /// </summary>
        public static string Version => StringManager.GetString(nameof(Version));
        public static string ShowLog => StringManager.GetString(nameof(ShowLog));

        /// <summary>
        /// Plain parameterless texts. Entries that need an object name, such as ReportWithName, are
        /// methods further down because they carry an extra argument.
        /// </summary>
        public static string SourceNotAvailable => StringManager.GetString(nameof(SourceNotAvailable));
        public static string ReportNotAvailable => StringManager.GetString(nameof(ReportNotAvailable));

        /// <summary>
        /// PasswordCheckMessage is registered with the same text as ActivateCodeLockMessage in both
        /// languages, but as a separate key, so either can be reworded in Initialize without
        /// touching the other.
        /// </summary>
        public static string PasswordCheckCaption => StringManager.GetString(nameof(PasswordCheckCaption));
        public static string PasswordCheckMessage => StringManager.GetString(nameof(PasswordCheckMessage));

        /// <summary>
        /// Caption, message, repeat-message and button entries for the code-lock and
        /// password-change dialogs. The two code-lock captions share their registered wording with
        /// ActivateCodeLockButton and DeactivateCodeLockButton, and ChangePasswordCaption shares it
        /// with ChangePasswordButton. Because the keys are split, a dialog title and its button can
        /// diverge without touching each other.
        /// </summary>
        public static string ActivateCodeLockCaption => StringManager.GetString(nameof(ActivateCodeLockCaption));
        public static string ActivateCodeLockMessage => StringManager.GetString(nameof(ActivateCodeLockMessage));
        public static string ActivateCodeLockRepeatMessage => StringManager.GetString(nameof(ActivateCodeLockRepeatMessage));
        public static string DeactivateCodeLockCaption => StringManager.GetString(nameof(DeactivateCodeLockCaption));
        public static string ChangePasswordCaption => StringManager.GetString(nameof(ChangePasswordCaption));
        public static string ChangePasswordOldPassword => StringManager.GetString(nameof(ChangePasswordOldPassword));
        public static string ChangePasswordNewPassword => StringManager.GetString(nameof(ChangePasswordNewPassword));
        public static string ChangePasswordRepeatNewPassword => StringManager.GetString(nameof(ChangePasswordRepeatNewPassword));
        /// <summary>
        /// PasswordPlaceholder registers the same text as Password, yet is a separate key, so a
        /// field hint can change independently of the field label.
        /// </summary>
        public static string PasswordPlaceholder => StringManager.GetString(nameof(PasswordPlaceholder));
        public static string PasswordWasIncorrect => StringManager.GetString(nameof(PasswordWasIncorrect));
        public static string PasswordsDoNotMatch => StringManager.GetString(nameof(PasswordsDoNotMatch));
        public static string PasswordInvalid => StringManager.GetString(nameof(PasswordInvalid));
        public static string ActivateCodeLockButton => StringManager.GetString(nameof(ActivateCodeLockButton));
        public static string DeactivateCodeLockButton => StringManager.GetString(nameof(DeactivateCodeLockButton));
        public static string ChangePasswordButton => StringManager.GetString(nameof(ChangePasswordButton));

        /// <summary>
        /// NoClientCertificateTitle further down registers the same text as Settings under its own
        /// key, so changing this label does not retitle that dialog.
        /// </summary>
        public static string Settings => StringManager.GetString(nameof(Settings));
        public static string SecureConnection => StringManager.GetString(nameof(SecureConnection));
        public static string CheckServerCertificate => StringManager.GetString(nameof(CheckServerCertificate));
        public static string CodeLock => StringManager.GetString(nameof(CodeLock));
        public static string About => StringManager.GetString(nameof(About));

        /// <summary>
        /// Report and Reports are separate singular and plural keys. No count is passed, so the
        /// caller picks the form by choosing the member.
        /// </summary>
        public static string Report => StringManager.GetString(nameof(Report));
        public static string Reports => StringManager.GetString(nameof(Reports));
        public static string Auto => StringManager.GetString(nameof(Auto));
        public static string Zoom => StringManager.GetString(nameof(Zoom));
        public static string Navigate => StringManager.GetString(nameof(Navigate));
        public static string Connection => StringManager.GetString(nameof(Connection));

        /// <summary>
        /// UpdateLocally and RemoveLocally register the short texts "Update" and "Remove". The
        /// "Locally" part appears only in the key names, not in what users read.
        /// </summary>
        public static string Download => StringManager.GetString(nameof(Download));
        public static string CancelDownload => StringManager.GetString(nameof(CancelDownload));
        public static string UpdateLocally => StringManager.GetString(nameof(UpdateLocally));
        public static string RemoveLocally => StringManager.GetString(nameof(RemoveLocally));
        public static string RemovingClientApplicationTitle => StringManager.GetString(nameof(RemovingClientApplicationTitle));
        public static string RemovingClientApplicationMessage => StringManager.GetString(nameof(RemovingClientApplicationMessage));
        public static string ProvideOfflineStorage => StringManager.GetString(nameof(ProvideOfflineStorage));
        public static string ClearOfflineStorage => StringManager.GetString(nameof(ClearOfflineStorage));
        public static string GoOffline => StringManager.GetString(nameof(GoOffline));
        public static string GoOnline => StringManager.GetString(nameof(GoOnline));
        /// <summary>
        /// Online and Offline register identical text for both languages. They still go through
        /// GetString like every other entry, so the manager decides what is returned.
        /// </summary>
        public static string Online => StringManager.GetString(nameof(Online));
        public static string Offline => StringManager.GetString(nameof(Offline));

        /// <summary>
        /// Reads the running method's name through reflection to use as the key; here it is
        /// "ApplicationWithName", matching nameof(ApplicationWithName) in Initialize. Example:
        /// ApplicationWithName("Sales") calls GetString("ApplicationWithName", "Sales"). The
        /// English template registered for that key is Application ‘{}‘, with one {} marker for the
        /// argument.
        /// </summary>
        public static string ApplicationWithName(string insert1)
        {
            // MethodBase.Name is the bare method name, with no class or parameter information, so
            // overloads of one name would share a single key.
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Same pattern as ApplicationWithName. Both registered templates already wrap {} in quote
        /// marks, so the quotes come from the registered text, not from insert1.
        /// </summary>
        public static string FolderWithName(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Example: ReportWithName("Q3") passes key "ReportWithName" and insert "Q3". The templates
        /// registered under that key are Bericht '{}' and Report ‘{}‘.
        /// </summary>
        public static string ReportWithName(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Diagnostics and DiagnosticsMode further down are separate keys with different registered
        /// texts ("Diagnostics" versus "Diagnostics Mode").
        /// </summary>
        public static string Diagnostics => StringManager.GetString(nameof(Diagnostics));

        /// <summary>
        /// The title of the download-failure pair takes no insert; only its message,
        /// DownloadFailedMessage, carries the object text.
        /// </summary>
        public static string DownloadFailedTitle => StringManager.GetString(nameof(DownloadFailedTitle));

        /// <summary>
        /// The insert sits at {} rather than being concatenated, because the word order differs:
        /// the German template starts with {}, while the English one ends with it ("Could not
        /// download {}"). Example: DownloadFailedMessage("X") sends key "DownloadFailedMessage"
        /// with "X".
        /// </summary>
        public static string DownloadFailedMessage(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Title of the update-failure pair, with the same no-insert split as DownloadFailedTitle.
        /// </summary>
        public static string UpdateFailedTitle => StringManager.GetString(nameof(UpdateFailedTitle));

        /// <summary>
        /// Mirrors DownloadFailedMessage: the German template opens with {} and the English one,
        /// "Could not update {}", closes with it, so the manager places insert1 at the marker for
        /// either language.
        /// </summary>
        public static string UpdateFailedMessage(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// ObjectExceptionTitle has no message counterpart among these members.
        /// OperationCancelledMessage's registered text contains a \n escape, so it spans two lines
        /// where the display honours line breaks.
        /// </summary>
        public static string ObjectExceptionTitle => StringManager.GetString(nameof(ObjectExceptionTitle));
        public static string OperationCancelledTitle => StringManager.GetString(nameof(OperationCancelledTitle));
        public static string OperationCancelledMessage => StringManager.GetString(nameof(OperationCancelledMessage));

        /// <summary>
        /// Title/Message pairs for first start, missing settings, unreachable server and login
        /// problems. Each half is its own key, so a title can be reused or reworded alone.
        /// AuthenticationNonStandardFailedMessage has no title of its own. Its text matches the
        /// first sentence of AuthenticationFailedMessage, without the hint about checking user name
        /// and password in the settings.
        /// </summary>
        public static string WelcomeTitle => StringManager.GetString(nameof(WelcomeTitle));
        public static string WelcomeMessage => StringManager.GetString(nameof(WelcomeMessage));
        public static string NoHostTitle => StringManager.GetString(nameof(NoHostTitle));
        public static string NoHostMessage => StringManager.GetString(nameof(NoHostMessage));
        public static string NoCredentialTitle => StringManager.GetString(nameof(NoCredentialTitle));
        public static string NoCredentialMessage => StringManager.GetString(nameof(NoCredentialMessage));
        public static string NoClientCertificateTitle => StringManager.GetString(nameof(NoClientCertificateTitle));
        public static string NoClientCertificateMessage => StringManager.GetString(nameof(NoClientCertificateMessage));
        /// <summary>
        /// NoDatabaseCredentialTitle registers the same text as OperationCancelledTitle ("Operation
        /// cancelled"), but under its own key.
        /// </summary>
        public static string NoDatabaseCredentialTitle => StringManager.GetString(nameof(NoDatabaseCredentialTitle));
        public static string NoDatabaseCredentialMessage => StringManager.GetString(nameof(NoDatabaseCredentialMessage));
        public static string InvalidUrlTitle => StringManager.GetString(nameof(InvalidUrlTitle));
        public static string InvalidUrlMessage => StringManager.GetString(nameof(InvalidUrlMessage));
        public static string NotReachedTitle => StringManager.GetString(nameof(NotReachedTitle));
        public static string NotReachedMessage => StringManager.GetString(nameof(NotReachedMessage));
        public static string NetworkNotAvailableTitle => StringManager.GetString(nameof(NetworkNotAvailableTitle));
        public static string NetworkNotAvailableMessage => StringManager.GetString(nameof(NetworkNotAvailableMessage));
        public static string AuthenticationFailedTitle => StringManager.GetString(nameof(AuthenticationFailedTitle));
        public static string AuthenticationFailedMessage => StringManager.GetString(nameof(AuthenticationFailedMessage));
        public static string AuthenticationNonStandardFailedMessage => StringManager.GetString(nameof(AuthenticationNonStandardFailedMessage));
        public static string ObjectDeletedTitle => StringManager.GetString(nameof(ObjectDeletedTitle));
        public static string ObjectDeletedMessage => StringManager.GetString(nameof(ObjectDeletedMessage));
        public static string NoReportsInApplicationTitle => StringManager.GetString(nameof(NoReportsInApplicationTitle));
        public static string NoReportsInApplicationMessage => StringManager.GetString(nameof(NoReportsInApplicationMessage));

        /// <summary>
        /// The one-download and many-download cases are separate keys, so the singular or plural
        /// wording is chosen by picking the member. Only the many-downloads message takes an
        /// insert.
        /// </summary>
        public static string CancelOneDownloadTitle => StringManager.GetString(nameof(CancelOneDownloadTitle));
        public static string CancelManyDownloadsTitle => StringManager.GetString(nameof(CancelManyDownloadsTitle));
        public static string CancelOneDownloadMessage => StringManager.GetString(nameof(CancelOneDownloadMessage));

        /// <summary>
        /// insert1 is a string, so a numeric count has to be converted before the call. Example:
        /// CancelManyDownloadsMessage("3") sends key "CancelManyDownloadsMessage" with "3"; the
        /// English template registered for it begins "{} downloads are in progress".
        /// </summary>
        public static string CancelManyDownloadsMessage(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// The four format names register identical text in both languages, yet are still fetched
        /// from the manager on each read, like every other entry.
        /// </summary>
        public static string ChooseExportFormat => StringManager.GetString(nameof(ChooseExportFormat));
        public static string ExportFormatPdf => StringManager.GetString(nameof(ExportFormatPdf));
        public static string ExportFormatWord => StringManager.GetString(nameof(ExportFormatWord));
        public static string ExportFormatExcel => StringManager.GetString(nameof(ExportFormatExcel));
        public static string ExportFormatPowerPoint => StringManager.GetString(nameof(ExportFormatPowerPoint));
        public static string Export => StringManager.GetString(nameof(Export));
        public static string Print => StringManager.GetString(nameof(Print));
        /// <summary>
        /// The three item-type entries are plain nouns registered per language ("Report", "Folder",
        /// "Application" in English); they take no insert themselves.
        /// </summary>
        public static string ExportItemTypeReport => StringManager.GetString(nameof(ExportItemTypeReport));
        public static string ExportItemTypeFolder => StringManager.GetString(nameof(ExportItemTypeFolder));
        public static string ExportItemTypeApplication => StringManager.GetString(nameof(ExportItemTypeApplication));

        /// <summary>
        /// The German template puts {} before the verb ("{} exportieren") and the English one after
        /// it ("Export {}"), which is why the insert is placed by the manager rather than joined
        /// here.
        /// </summary>
        public static string ExportItem(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Same placement split as ExportItem, using the print templates "{} drucken" and "Print
        /// {}".
        /// </summary>
        public static string PrintItem(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// CreatingDocument's registered text ends with an ellipsis in both languages.
        /// ChooseAction, DocumentCreationFailedTitle and ErrorInReport take no insert.
        /// </summary>
        public static string CreatingDocument => StringManager.GetString(nameof(CreatingDocument));
        public static string ChooseAction => StringManager.GetString(nameof(ChooseAction));
        public static string DocumentCreationFailedTitle => StringManager.GetString(nameof(DocumentCreationFailedTitle));
        public static string ErrorInReport => StringManager.GetString(nameof(ErrorInReport));

        /// <summary>
        /// AppName registers one identical text for both languages.
        /// </summary>
        public static string AppName => StringManager.GetString(nameof(AppName));

        /// <summary>
        /// Takes one insert for the {} that follows the © sign. The registered text is identical in
        /// both languages and embeds \r\n pairs, so it renders as several lines where the display
        /// honours those breaks.
        /// </summary>
        public static string Copyright(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }

        /// <summary>
        /// Success and failure pairs for applying settings. The unsupported-file-type text is a
        /// separate key with no title of its own.
        /// </summary>
        public static string SettingsAppliedMessage => StringManager.GetString(nameof(SettingsAppliedMessage));
        public static string SettingsAppliedTitle => StringManager.GetString(nameof(SettingsAppliedTitle));
        public static string SettingsApplicationFailedMessage => StringManager.GetString(nameof(SettingsApplicationFailedMessage));
        public static string SettingsApplicationFailedTitle => StringManager.GetString(nameof(SettingsApplicationFailedTitle));
        public static string SettingsApplicationUnsupportedFileType => StringManager.GetString(nameof(SettingsApplicationUnsupportedFileType));
        public static string DiagnosticsMode => StringManager.GetString(nameof(DiagnosticsMode));

        /// <summary>
        /// ClearOfflineStorageTitle and ClearOfflineStorageCommand register the same text as
        /// ClearOfflineStorage. Three keys keep the menu entry, the dialog title and the confirm
        /// button independently editable.
        /// </summary>
        public static string ClearOfflineStorageTitle => StringManager.GetString(nameof(ClearOfflineStorageTitle));
        public static string ClearOfflineStorageMessage => StringManager.GetString(nameof(ClearOfflineStorageMessage));
        public static string ClearOfflineStorageCommand => StringManager.GetString(nameof(ClearOfflineStorageCommand));

        /// <summary>
        /// One shared title with two messages, one per direction of the version mismatch: the
        /// downward message asks for a server update, the upward one for an app update.
        /// </summary>
        public static string IncompatibleTitle => StringManager.GetString(nameof(IncompatibleTitle));
        public static string AppDownwardIncompatibleMessage => StringManager.GetString(nameof(AppDownwardIncompatibleMessage));
        public static string AppUpwardIncompatibleMessage => StringManager.GetString(nameof(AppUpwardIncompatibleMessage));

        /// <summary>
        /// The registered warning quotes the texts of the SecureConnection and
        /// CheckServerCertificate labels verbatim. Rewording those labels in Initialize leaves this
        /// warning quoting the old wording unless it is changed too; NotReachedMessage quotes
        /// 'Secure Connection' the same way.
        /// </summary>
        public static string ConnectionSecurityWarning => StringManager.GetString(nameof(ConnectionSecurityWarning));

        /// <summary>
        /// ReportDisplayErrorMessage's registered text tells the user to tap the message to reload
        /// the report.
        /// </summary>
        public static string ReportDisplayErrorTitle => StringManager.GetString(nameof(ReportDisplayErrorTitle));
        public static string ReportDisplayErrorMessage => StringManager.GetString(nameof(ReportDisplayErrorMessage));

        /// <summary>
        /// ResetSettings and ResetSettingsTitle register identical text, while ResetSettingsCommand
        /// is the shorter button text "Reset".
        /// </summary>
        public static string ResetSettings => StringManager.GetString(nameof(ResetSettings));
        public static string ResetSettingsTitle => StringManager.GetString(nameof(ResetSettingsTitle));
        public static string ResetSettingsMessage => StringManager.GetString(nameof(ResetSettingsMessage));
        public static string ResetSettingsCommand => StringManager.GetString(nameof(ResetSettingsCommand));

        /// <summary>
        /// Button, caption and the two result texts of the connection test. The failure text
        /// carries no detail about the cause.
        /// </summary>
        public static string TestConnectionButton => StringManager.GetString(nameof(TestConnectionButton));
        public static string ConnectionTestCaption => StringManager.GetString(nameof(ConnectionTestCaption));
        public static string ConnectionOK => StringManager.GetString(nameof(ConnectionOK));
        public static string ConnectionTestFailedForUnknownReason => StringManager.GetString(nameof(ConnectionTestFailedForUnknownReason));

        /// <summary>
        /// ChangeHierarchy registers the same text as Hierarchy. The key View is registered with
        /// the text "Filter", and LoadingView with "Loading filter ...", so the displayed word
        /// differs from the key name.
        /// </summary>
        public static string AddToSelection => StringManager.GetString(nameof(AddToSelection));
        public static string RemoveFromSelection => StringManager.GetString(nameof(RemoveFromSelection));
        public static string Hierarchy => StringManager.GetString(nameof(Hierarchy));
        public static string ChangeHierarchy => StringManager.GetString(nameof(ChangeHierarchy));
        public static string View => StringManager.GetString(nameof(View));
        public static string LoadingView => StringManager.GetString(nameof(LoadingView));
        public static string SearchInHierarchy => StringManager.GetString(nameof(SearchInHierarchy));
        /// <summary>
        /// Example: SearchIn("Region") sends key "SearchIn" with "Region", for the templates "Suche
        /// in {}" and "Search in {}". SearchInHierarchy and Search, declared next to it, take no
        /// insert and both read "Search" in English.
        /// </summary>
        public static string SearchIn(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }
        public static string Search => StringManager.GetString(nameof(Search));
        /// <summary>
        /// Title and message for an invalid selection of parent and child members. The hierarchy
        /// detail comes from the separate insert method below.
        /// </summary>
        public static string AncestorAndDescendantSelectedTitle => StringManager.GetString(nameof(AncestorAndDescendantSelectedTitle));
        public static string AncestorAndDescendantSelectedMessage => StringManager.GetString(nameof(AncestorAndDescendantSelectedMessage));
        /// <summary>
        /// The registered templates wrap the insert in parentheses ("(Hierarchy {})"), so the
        /// brackets come from the text, not from insert1.
        /// </summary>
        public static string AncestorAndDescendantSelectedHierarchy(string insert1)
        {
            return StringManager.GetString(MethodBase.GetCurrentMethod().Name, insert1);
        }
        /// <summary>
        /// Hint texts and the Total label take no insert.
        /// </summary>
        public static string StartSearchingHint => StringManager.GetString(nameof(StartSearchingHint));
        public static string NoResultsHint => StringManager.GetString(nameof(NoResultsHint));
        public static string Total => StringManager.GetString(nameof(Total));

        /// <summary>
        /// Title and message shown when removal is refused while downloads are running.
        /// </summary>
        public static string ObjectRemovalNotPossibleTitle => StringManager.GetString(nameof(ObjectRemovalNotPossibleTitle));
        public static string ObjectRemovalNotPossibleMessage => StringManager.GetString(nameof(ObjectRemovalNotPossibleMessage));

        /// <summary>
        /// Success and failure texts for providing the offline data file.
        /// DBFileProvidedDownloadMessage, further down, is an alternative success message that
        /// names a different location.
        /// </summary>
        public static string DBFileProvidedTitle => StringManager.GetString(nameof(DBFileProvidedTitle));
        public static string DBFileProvidedMessage => StringManager.GetString(nameof(DBFileProvidedMessage));
        public static string DBFileProvideFailedTitle => StringManager.GetString(nameof(DBFileProvideFailedTitle));
        public static string DBFileProvideFailedMessage => StringManager.GetString(nameof(DBFileProvideFailedMessage));

        /// <summary>
        /// Label and hint for the demo-access request. The matching web address is a separate key,
        /// DemoAccountRegistrationUrl.
        /// </summary>
        public static string RequestDemoAccount => StringManager.GetString(nameof(RequestDemoAccount));
        public static string RequestDemoAccountHint => StringManager.GetString(nameof(RequestDemoAccountHint));

        /// <summary>
        /// Application here is a parameterless label, distinct from ApplicationWithName and
        /// ExportItemTypeApplication, although the latter registers the same text.
        /// </summary>
        public static string Portal => StringManager.GetString(nameof(Portal));
        public static string Application => StringManager.GetString(nameof(Application));
        public static string NewServer => StringManager.GetString(nameof(NewServer));

        /// <summary>
        /// Delete and DeleteServer are separate keys. UriFormatError and UriFormatErrorMessage form
        /// a title/message pair for a malformed server address.
        /// </summary>
        public static string Delete => StringManager.GetString(nameof(Delete));
        public static string UriFormatError => StringManager.GetString(nameof(UriFormatError));
        public static string UriFormatErrorMessage => StringManager.GetString(nameof(UriFormatErrorMessage));
        public static string DeleteServer => StringManager.GetString(nameof(DeleteServer));
        public static string DeleteServerConfirm => StringManager.GetString(nameof(DeleteServerConfirm));

        /// <summary>
        /// Confidentiality is a caption, ConfidentialityMessage a sentence, and Confidential a
        /// one-word marker, each registered under its own key.
        /// </summary>
        public static string Confidentiality => StringManager.GetString(nameof(Confidentiality));
        public static string ConfidentialityMessage => StringManager.GetString(nameof(ConfidentialityMessage));
        public static string Confidential => StringManager.GetString(nameof(Confidential));

        /// <summary>
        /// Validation prompts for empty login fields, plus the User and LoginDatabase labels.
        /// </summary>
        public static string RequiredUserMessage => StringManager.GetString(nameof(RequiredUserMessage));
        public static string RequiredPasswordMessage => StringManager.GetString(nameof(RequiredPasswordMessage));
        public static string User => StringManager.GetString(nameof(User));
        public static string LoginDatabase => StringManager.GetString(nameof(LoginDatabase));

        /// <summary>
        /// Open, Share and OpenWith take no insert. DBFileProvidedDownloadMessage pairs with the
        /// titles declared with DBFileProvidedMessage.
        /// </summary>
        public static string Open => StringManager.GetString(nameof(Open));
        public static string Share => StringManager.GetString(nameof(Share));
        public static string DBFileProvidedDownloadMessage => StringManager.GetString(nameof(DBFileProvidedDownloadMessage));
        public static string OpenWith => StringManager.GetString(nameof(OpenWith));

        /// <summary>
        /// Unlike its neighbours, this key's registered values are web addresses, one per language,
        /// rather than display text, and they contain no {} marker.
        /// </summary>
        public static string DemoAccountRegistrationUrl => StringManager.GetString(nameof(DemoAccountRegistrationUrl));

        /// <summary>
        /// Certificate import, selection and deletion texts. The import error entries split a
        /// general failure from format, platform and password causes.
        /// </summary>
        public static string CertificateImportTitle => StringManager.GetString(nameof(CertificateImportTitle));
        public static string CertificateImportInfo => StringManager.GetString(nameof(CertificateImportInfo));
        public static string CertificateImportError => StringManager.GetString(nameof(CertificateImportError));
        public static string CertificateImportErrorFormat => StringManager.GetString(nameof(CertificateImportErrorFormat));
        public static string CertificateImportErrorFormatOnPlatform => StringManager.GetString(nameof(CertificateImportErrorFormatOnPlatform));
        public static string CertificateImportErrorPassword => StringManager.GetString(nameof(CertificateImportErrorPassword));
        public static string CertificateImportSuccess => StringManager.GetString(nameof(CertificateImportSuccess));
        public static string CertificateImportSuccessMessage => StringManager.GetString(nameof(CertificateImportSuccessMessage));
        /// <summary>
        /// Labels for the authentication modes. AuthModeSingleSignOn registers the same text in
        /// both languages.
        /// </summary>
        public static string AuthMode => StringManager.GetString(nameof(AuthMode));
        public static string AuthModeStandard => StringManager.GetString(nameof(AuthModeStandard));
        public static string AuthModeCertificate => StringManager.GetString(nameof(AuthModeCertificate));
        public static string AuthModeTwoFactor => StringManager.GetString(nameof(AuthModeTwoFactor));
        public static string AuthModeAnonymous => StringManager.GetString(nameof(AuthModeAnonymous));
        public static string AuthModeSingleSignOn => StringManager.GetString(nameof(AuthModeSingleSignOn));
        public static string CertificateSelected => StringManager.GetString(nameof(CertificateSelected));
        public static string CertificateStoreTitle => StringManager.GetString(nameof(CertificateStoreTitle));
        public static string CertificateImportHelpText => StringManager.GetString(nameof(CertificateImportHelpText));
        public static string CertificateDeletionTitle => StringManager.GetString(nameof(CertificateDeletionTitle));
        public static string CertificateDeletionMessage => StringManager.GetString(nameof(CertificateDeletionMessage));

        /// <summary>
        /// Session-expiry and timeout texts. SessionExpiredMessage and SessionExpiredDialogMessage
        /// are separate keys with different wording.
        /// </summary>
        public static string SessionExpiredTitle => StringManager.GetString(nameof(SessionExpiredTitle));
        public static string SessionExpiredMessage => StringManager.GetString(nameof(SessionExpiredMessage));
        public static string SessionExpiredDialogMessage=> StringManager.GetString(nameof(SessionExpiredDialogMessage));
        public static string RequestTimeoutTitle => StringManager.GetString(nameof(RequestTimeoutTitle));
        public static string RequestTimeoutMessage => StringManager.GetString(nameof(RequestTimeoutMessage));
        /// <summary>
        /// Eula is the last declared text; its registration is also the last AddString call in
        /// Initialize.
        /// </summary>
        public static string Eula => StringManager.GetString(nameof(Eula));

        /// <summary>
        /// Installs the manager and registers every text this class can look up. It must be called
        /// before any member above is read.
        /// </summary>
        public static void Initialize(IStringManager manager)
        {
            // The null check runs before the assignment, so passing null throws
            // ArgumentNullException and leaves any previously installed manager in place.
            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }
            // The assignment comes before the AddString calls because they go through the
            // StringManager property. If an AddString call throws, the new manager stays installed
            // holding only the entries added before the failure.
            StringManager = manager;

            // Each call passes the key, then the German text, then the English text. The key comes
            // from nameof, so it is the exact string the matching getter sends to GetString.
            StringManager.AddString(nameof(OK), "OK", "OK");
            StringManager.AddString(nameof(Back), "Zurück", "Back");
            StringManager.AddString(nameof(Yes), "Ja", "Yes");
            StringManager.AddString(nameof(No), "Nein", "No");

            StringManager.AddString(nameof(Server), "Server", "Server");
            StringManager.AddString(nameof(Applications), "Anwendungen", "Applications");

            StringManager.AddString(nameof(UserName), "Benutzername", "User Name");
            StringManager.AddString(nameof(Password), "Passwort", "Password");

            StringManager.AddString(nameof(Cancel), "Abbrechen", "Cancel");

            StringManager.AddString(nameof(Version), "Version", "Version");
            StringManager.AddString(nameof(ShowLog), "Log anzeigen", "Show Log");

            StringManager.AddString(nameof(SourceNotAvailable), "Quelle nicht verfügbar", "Source not available");
            StringManager.AddString(nameof(ReportNotAvailable), "Bericht nicht verfügbar", "Report not available");

            StringManager.AddString(nameof(PasswordCheckCaption), "Passwortabfrage", "Password Check");
            StringManager.AddString(nameof(PasswordCheckMessage), "Passwort eingeben", "Enter Password");

            StringManager.AddString(nameof(ActivateCodeLockCaption), "Codesperre aktivieren", "Activate Code Lock");
            StringManager.AddString(nameof(ActivateCodeLockMessage), "Passwort eingeben", "Enter Password");
            StringManager.AddString(nameof(ActivateCodeLockRepeatMessage), "Passwort wiederholen", "Repeat Password");
            StringManager.AddString(nameof(DeactivateCodeLockCaption), "Codesperre deaktivieren", "Deactivate Code Lock");
            StringManager.AddString(nameof(ChangePasswordCaption), "Passwort ändern", "Change Password");
            StringManager.AddString(nameof(ChangePasswordOldPassword), "Altes Passwort eingeben", "Enter old Password");
            StringManager.AddString(nameof(ChangePasswordNewPassword), "Neues Passwort eingeben", "Enter new Password");
            StringManager.AddString(nameof(ChangePasswordRepeatNewPassword), "Neues Passwort wiederholen", "Repeat new password");
            StringManager.AddString(nameof(PasswordPlaceholder), "Passwort", "Password");
            StringManager.AddString(nameof(PasswordWasIncorrect), "Falsches Passwort", "Incorrect Password");
            StringManager.AddString(nameof(PasswordsDoNotMatch), "Passwörter stimmen nicht überein", "Passwords do not match");
            StringManager.AddString(nameof(PasswordInvalid), "Passwort ungültig", "Password invalid");
            StringManager.AddString(nameof(ActivateCodeLockButton), "Codesperre aktivieren", "Activate Code Lock");
            StringManager.AddString(nameof(DeactivateCodeLockButton), "Codesperre deaktivieren", "Deactivate Code Lock");
            StringManager.AddString(nameof(ChangePasswordButton), "Passwort ändern", "Change Password");

            StringManager.AddString(nameof(Settings), "Einstellungen", "Settings");
            StringManager.AddString(nameof(SecureConnection), "Sichere Verbindung", "Secure Connection");
            StringManager.AddString(nameof(CheckServerCertificate), "Server-Zertifikat überprüfen", "Check Server Certificate");
            StringManager.AddString(nameof(CodeLock), "Codesperre", "Code Lock");
            StringManager.AddString(nameof(About), "Über DeltaMaster", "About DeltaMaster");

            StringManager.AddString(nameof(Report), "Bericht", "Report");
            StringManager.AddString(nameof(Reports), "Berichte", "Reports");
            StringManager.AddString(nameof(Auto), "Auto", "Auto");
            StringManager.AddString(nameof(Zoom), "Zoomen", "Zoom");
            StringManager.AddString(nameof(Navigate), "Navigieren", "Navigate");
            StringManager.AddString(nameof(Connection), "Verbindung", "Connection");

            StringManager.AddString(nameof(Download), "Herunterladen", "Download");
            StringManager.AddString(nameof(CancelDownload), "Herunterladen abbrechen", "Cancel Download");
            StringManager.AddString(nameof(UpdateLocally), "Aktualisieren", "Update");
            StringManager.AddString(nameof(RemoveLocally), "Löschen", "Remove");
            StringManager.AddString(nameof(RemovingClientApplicationTitle), "Offline-Kopie löschen", "Remove offline copy");
            StringManager.AddString(nameof(RemovingClientApplicationMessage), "Soll das Objekt wirklich vom Gerät gelöscht werden?", "Do you really want to remove the object from this device?");
            StringManager.AddString(nameof(ProvideOfflineStorage), "Daten bereitstellen", "Provide Data");
            StringManager.AddString(nameof(ClearOfflineStorage), "Daten löschen", "Clear Data");
            StringManager.AddString(nameof(GoOffline), "Offline gehen", "Go offline");
            StringManager.AddString(nameof(GoOnline), "Online gehen", "Go online");
            StringManager.AddString(nameof(Online), "Online", "Online");
            StringManager.AddString(nameof(Offline), "Offline", "Offline");
            // nameof on a method group yields just the method name, such as "ApplicationWithName",
            // the same value GetCurrentMethod().Name returns inside that method. The {} markers
            // are not composite-format placeholders: string.Format would throw FormatException on
            // "{}", so these templates are meant for GetString's insert argument.
            StringManager.AddString(nameof(ApplicationWithName), "Anwendung '{}'", "Application ‘{}‘");
            StringManager.AddString(nameof(FolderWithName), "Ordner '{}'", "Folder ‘{}‘");
            StringManager.AddString(nameof(ReportWithName), "Bericht '{}'", "Report ‘{}‘");

            StringManager.AddString(nameof(Diagnostics), "Diagnose", "Diagnostics");
            StringManager.AddString(nameof(DownloadFailedTitle), "Herunterladen fehlgeschlagen", "Download failed");
            StringManager.AddString(nameof(DownloadFailedMessage), "{} konnte nicht heruntergeladen werden", "Could not download {}");
            StringManager.AddString(nameof(UpdateFailedTitle), "Aktualisierung fehlgeschlagen", "Update failed");
            StringManager.AddString(nameof(UpdateFailedMessage), "{} konnte nicht aktualisiert werden", "Could not update {}");
            StringManager.AddString(nameof(ObjectExceptionTitle), "Objekt konnte nicht geladen werden", "Could not load Object");
            StringManager.AddString(nameof(OperationCancelledTitle), "Vorgang abgebrochen", "Operation cancelled");
            // The \n escapes are real line breaks inside the registered text, in both languages.
            StringManager.AddString(nameof(OperationCancelledMessage), "Bitte ein gültiges Server-Zertifikat verwenden oder \ndie Überprüfung des Server-Zertifikats ausschalten.", "Please use a valid server certificate or \ndisable the server certificate check.");
            StringManager.AddString(nameof(WelcomeTitle), "Willkommen in der DeltaMaster-App!", "Welcome to DeltaMaster App!");
            StringManager.AddString(nameof(WelcomeMessage), "Ein Schritt noch und es geht los:\nBitte richten Sie in den Einstellungen die Verbindung zum Server ein.", "One more step and then you're off:\nPlease enter the server address in the settings.");
            StringManager.AddString(nameof(NoHostTitle), "Keine Server Adresse", "No Server Address");
            StringManager.AddString(nameof(NoHostMessage), "Bitte geben Sie die Server Adresse in den Einstellungen an.", "Please enter the server address in the settings.");
            StringManager.AddString(nameof(NoCredentialTitle), "Keine Anmeldedaten", "No Credentials");
            StringManager.AddString(nameof(NoCredentialMessage), "Bitte geben Sie Benutzernamen und Passwort in den Einstellungen an.", "Please enter username and password in the settings.");
            // NoClientCertificateTitle reuses the wording of Settings under its own key, and
            // NoDatabaseCredentialTitle below reuses that of OperationCancelledTitle.
            StringManager.AddString(nameof(NoClientCertificateTitle), "Einstellungen", "Settings");
            StringManager.AddString(nameof(NoClientCertificateMessage), "Bitte ein Zertifikat auswählen.", "Please select a certificate.");
            StringManager.AddString(nameof(NoDatabaseCredentialTitle), "Vorgang abgebrochen", "Operation cancelled");
            StringManager.AddString(nameof(NoDatabaseCredentialMessage), "Es wurden keine Datenbank Zugangsdaten eingegeben.", "No database credentials were provided.");
            StringManager.AddString(nameof(InvalidUrlTitle), "Unzulässige URL", "Invalid URL");
            StringManager.AddString(nameof(InvalidUrlMessage), "Mit dieser speziellen URL kann keine Verbindung aufgebaut werden.", "Cannot connect to this specific URL.");
            StringManager.AddString(nameof(NotReachedTitle), "Server nicht erreichbar", "Cannot connect to Server");
            StringManager.AddString(nameof(NotReachedMessage), "Der Server ist nicht erreichbar.\nBitte den Servernamen und die Einstellung 'Sichere Verbindung' überprüfen.", "Please check the server name and the setting 'Secure Connection'.");
            StringManager.AddString(nameof(NetworkNotAvailableTitle), "Netzwerk nicht verfügbar", "Network Not Available");
            StringManager.AddString(nameof(NetworkNotAvailableMessage), "Es konnte nicht auf den Server zugegriffen werden, da das Netzwerk nicht verfügbar ist.", "Could not access the server because the network is not available.");
            StringManager.AddString(nameof(AuthenticationFailedTitle), "Anmeldung fehlgeschlagen", "Login Failed");
            StringManager.AddString(nameof(AuthenticationFailedMessage), "Es konnte nicht auf den Server zugegriffen werden, da die Anmeldung fehlschlug. Bitte überprüfen Sie den Benutzernamen und das Passwort in den Einstellungen.", "Could not access the server because the login failed. Please check user name and password in the settings.");
            StringManager.AddString(nameof(AuthenticationNonStandardFailedMessage), "Es konnte nicht auf den Server zugegriffen werden, da die Anmeldung fehlschlug.", "Could not access the server because the login failed.");
            StringManager.AddString(nameof(ObjectDeletedTitle), "Objekt wurde gelöscht", "Object was deleted");
            StringManager.AddString(nameof(ObjectDeletedMessage), "Das Objekt kann nicht angezeigt werden, da es gelöscht wurde.", "Cannot show the Object because it is deleted.");
            StringManager.AddString(nameof(NoReportsInApplicationTitle), "Keine Berichte", "No Reports");
            StringManager.AddString(nameof(NoReportsInApplicationMessage), "Die Anwendung enthält keine oder keine zugreifbaren Berichte.", "The appliction does not contain any accessible reports.");
            StringManager.AddString(nameof(CancelOneDownloadTitle), "Download wird durchgeführt", "Download in progress");
            StringManager.AddString(nameof(CancelManyDownloadsTitle), "Downloads werden durchgeführt", "Downloads in progress");
            StringManager.AddString(nameof(CancelOneDownloadMessage), "Ein Download wird gerade durchgeführt. Soll dieser abgebrochen werden?", "A download is in progress. Would you like to cancel it?");
            // The only registered template whose {} stands in front of a plural noun; the caller
            // supplies the count as text through CancelManyDownloadsMessage.
            StringManager.AddString(nameof(CancelManyDownloadsMessage), "{} Downloads werden durchgeführt. Sollen diese abgebrochen werden?", "{} downloads are in progress. Would you like to cancel them?");

            StringManager.AddString(nameof(ChooseExportFormat), "Format wählen:", "Choose Format:");
            StringManager.AddString(nameof(ExportFormatPdf), "PDF", "PDF");
            StringManager.AddString(nameof(ExportFormatWord), "Word", "Word");
            StringManager.AddString(nameof(ExportFormatExcel), "Excel", "Excel");
            StringManager.AddString(nameof(ExportFormatPowerPoint), "PowerPoint", "PowerPoint");
            StringManager.AddString(nameof(Export), "Exportieren", "Export");
            StringManager.AddString(nameof(Print), "Drucken", "Print");
            StringManager.AddString(nameof(ExportItemTypeReport), "Bericht", "Report");
            StringManager.AddString(nameof(ExportItemTypeFolder), "Ordner", "Folder");
            StringManager.AddString(nameof(ExportItemTypeApplication), "Anwendung", "Application");
            StringManager.AddString(nameof(ExportItem), "{} exportieren", "Export {}");
            StringManager.AddString(nameof(PrintItem), "{} drucken", "Print {}");
            StringManager.AddString(nameof(CreatingDocument), "Dokument erstellen...", "Creating Document...");
            StringManager.AddString(nameof(ChooseAction), "Aktion wählen", "Choose Action");
            StringManager.AddString(nameof(DocumentCreationFailedTitle), "Dokument konnte nicht erstellt werden", "Could not create Document");
            StringManager.AddString(nameof(ErrorInReport), "Fehler im Bericht", "Error in Report");

            StringManager.AddString(nameof(AppName), "DeltaMaster App", "DeltaMaster App");
            StringManager.AddString(nameof(Copyright), "© {} Pelmerel & Company GmbH.\r\nAll rights reserved.\r\nDesign by Example Design Works.\r\nDeltaMaster, Sparkfonts, Sparkticker,\r\nSparknumbers,Pelmerel’Numbers and other\r\nPelmerel products and services mentioned\r\nherein as well as their respective logos are\r\ntrademarks or registered trademarks of Pelmerel.", "© {} Pelmerel & Company GmbH.\r\nAll rights reserved.\r\nDesign by Example Design Works.\r\nDeltaMaster, Sparkfonts, Sparkticker,\r\nSparknumbers,Pelmerel’Numbers and other\r\nPelmerel products and services mentioned\r\nherein as well as their respective logos are\r\ntrademarks or registered trademarks of Pelmerel.");
            StringManager.AddString(nameof(SettingsAppliedMessage), "Die Einstellungen wurden geändert.", "The settings have been applied.");
            StringManager.AddString(nameof(SettingsAppliedTitle), "Einstellungen geändert", "Settings applied");
            StringManager.AddString(nameof(SettingsApplicationFailedMessage), "Die Einstellungen wurden nicht geändert, es ist ein Fehler aufgetreten.", "The settings have not been applied, an error occurred.");
            StringManager.AddString(nameof(SettingsApplicationFailedTitle), "Einstellungen nicht geändert", "Settings not Applied");
            StringManager.AddString(nameof(SettingsApplicationUnsupportedFileType), "Das Dateiformat wird nicht unterstützt", "The file type is not supported");
            StringManager.AddString(nameof(DiagnosticsMode), "Diagnosemodus", "Diagnostics Mode");
            StringManager.AddString(nameof(ClearOfflineStorageTitle), "Daten löschen", "Clear Data");
            StringManager.AddString(nameof(ClearOfflineStorageMessage), "Möchten Sie die Offline-Daten wirklich endgültig löschen? Diese Aktion kann nicht widerrufen werden.", "Do you really want to delete offline data permanently? This action cannot be undone.");
            StringManager.AddString(nameof(ClearOfflineStorageCommand), "Daten löschen", "Clear Data");
            StringManager.AddString(nameof(IncompatibleTitle), "App und Server nicht kompatibel", "App and Server not compatible");
            StringManager.AddString(nameof(AppDownwardIncompatibleMessage), "Diese App-Version ist zur eingesetzten Server-Version nicht abwärtskompatibel. Bitte den Server auf die neueste Version aktualisieren.", "This app version is not downward compatible to the used server version. Please update the server.");
            StringManager.AddString(nameof(AppUpwardIncompatibleMessage), "Diese App-Version ist zur eingesetzten Server-Version nicht aufwärtskompatibel. Bitte die App auf die neueste Version aktualisieren.", "This app version is not upward compatible to the used server version. Please update the app.");
            // This text names the two connection settings by the same words registered for
            // SecureConnection and CheckServerCertificate above.
            StringManager.AddString(nameof(ConnectionSecurityWarning), "Achtung, diese Einstellungen sind unsicher. 'Sichere Verbindung' und 'Server-Zertifikat überprüfen' sollten aktiv sein und nur zu Testzwecken deaktiviert werden.", "Caution, these settings are insecure. 'Secure Connection' and 'Check Server Certificate' should be enabled and only be disabled for testing purposes.");
            StringManager.AddString(nameof(ReportDisplayErrorTitle), "Bericht kann nicht angezeigt werden.", "Report cannot be displayed.");
            StringManager.AddString(nameof(ReportDisplayErrorMessage), "Durch Tippen auf diese Meldung kann der Bericht neu geladen werden.", "By tapping on this message the report can be reloaded.");
            StringManager.AddString(nameof(ResetSettings), "Einstellungen zurücksetzen", "Reset Settings");
            StringManager.AddString(nameof(ResetSettingsTitle), "Einstellungen zurücksetzen", "Reset Settings");
            StringManager.AddString(nameof(ResetSettingsMessage), "Möchten Sie die Einstellungen wirklich zurücksetzen? Diese Aktion kann nicht widerrufen werden.", "Do you really want to reset the settings? This action cannot be undone.");
            StringManager.AddString(nameof(ResetSettingsCommand), "Zurücksetzen", "Reset");
            StringManager.AddString(nameof(TestConnectionButton), "Verbindung testen", "Test Connection");
            StringManager.AddString(nameof(ConnectionTestCaption), "Verbindungstest", "Connection Test");
            StringManager.AddString(nameof(ConnectionOK), "Die Verbindung zum Server funktioniert.", "The Connection to the server is working.");
            StringManager.AddString(nameof(ConnectionTestFailedForUnknownReason), "Die Verbindung funktioniert nicht.", "The Connection does not work.");
            StringManager.AddString(nameof(AddToSelection), "Hinzufügen", "Add");
            StringManager.AddString(nameof(RemoveFromSelection), "Entfernen", "Remove");
            StringManager.AddString(nameof(Hierarchy), "Hierarchie", "Hierarchy");
            // ChangeHierarchy gets the same pair of texts as Hierarchy, and View is registered
            // with the filter wording, as in the declarations.
            StringManager.AddString(nameof(ChangeHierarchy), "Hierarchie", "Hierarchy");
            StringManager.AddString(nameof(View), "Filter", "Filter");
            StringManager.AddString(nameof(LoadingView), "Lade Filter ...", "Loading filter ...");
            StringManager.AddString(nameof(SearchInHierarchy), "Durchsuchen", "Search");
            // SearchIn is the only search entry with an insert, "Search in {}"; SearchInHierarchy
            // and Search register plain texts.
            StringManager.AddString(nameof(SearchIn), "Suche in {}", "Search in {}");
            StringManager.AddString(nameof(Search), "Suchen", "Search");
            StringManager.AddString(nameof(AncestorAndDescendantSelectedTitle), "Auswahl ungültig", "Selection Invalid");
            StringManager.AddString(nameof(AncestorAndDescendantSelectedMessage), "Untergeordnete und übergeordnete Elemente können nicht gemeinsam ausgewählt werden.", "It is not possible to jointly select subordinated and superior members.");
            // The parentheses belong to the template, so AncestorAndDescendantSelectedHierarchy
            // returns the insert already bracketed.
            StringManager.AddString(nameof(AncestorAndDescendantSelectedHierarchy), "(Hierarchie {})", "(Hierarchy {})");
            StringManager.AddString(nameof(StartSearchingHint), "Starten Sie die Suche mit der Taste 'Suchen' bzw. mit der Eingabetaste", "Start searching with 'Search' key resp. return key");
            StringManager.AddString(nameof(NoResultsHint), "Keine Ergebnisse", "No Results");
            StringManager.AddString(nameof(Total), "Gesamt", "Total");

            StringManager.AddString(nameof(ObjectRemovalNotPossibleTitle), "Löschen nicht möglich", "Removal not possible");
            StringManager.AddString(nameof(ObjectRemovalNotPossibleMessage), "Löschen ist momentan nicht möglich, da gerade Objekte heruntergeladen werden.", "Removal is not possible, because there are downnloads going on.");

            StringManager.AddString(nameof(DBFileProvidedTitle), "Offline-Daten bereitgestellt", "Offline Data provided");
            StringManager.AddString(nameof(DBFileProvidedMessage), "Die Offline-Daten wurden zur Diagnose in der iTunes-Dateifreigabe bereitgestellt.", "Offline data have been provided in iTunes file sharing for diagnosis.");
            StringManager.AddString(nameof(DBFileProvideFailedTitle), "Offline-Daten nicht bereitgestellt", "Offline data not provided");
            StringManager.AddString(nameof(DBFileProvideFailedMessage), "Das Bereitstellen der Offline-Daten ist fehlgeschlagen", "Providing the offline data failed");

            StringManager.AddString(nameof(RequestDemoAccount), "Zugang zu Demo-System anfordern", "Request access to demo system");
            StringManager.AddString(nameof(RequestDemoAccountHint), "Öffnet eine Webseite, auf der Sie Zugangsdaten für ein Demo-System von Pelmerel & Company anfordern können.", "Opens a web page where you can request login credentials for a demo system by Pelmerel & Company.");

            StringManager.AddString(nameof(Portal), "Portal", "Portal");
            StringManager.AddString(nameof(Application), "Anwendung", "Application");
            StringManager.AddString(nameof(NewServer), "Neuer Server", "New Server");
            StringManager.AddString(nameof(Delete), "Löschen", "Delete");

            StringManager.AddString(nameof(UriFormatError), "Falsches Format der Uri", "Wrong uri format");
            StringManager.AddString(nameof(UriFormatErrorMessage), "Das Format des Uri Strings ist falsch!", "The format of the uri string is wrong!");
            StringManager.AddString(nameof(DeleteServer), "Server löschen", "Delete server");
            StringManager.AddString(nameof(DeleteServerConfirm), "Wollen Sie wirklich die Servereinstellungen löschen?", "Do you really want to delete the server settings?");
            StringManager.AddString(nameof(Confidentiality), "Vertraulichkeit", "Confidentiality");
            StringManager.AddString(nameof(ConfidentialityMessage), "Die Daten dieser Anwendung sind vertraulich.", "The data of this application are confidential.");
            StringManager.AddString(nameof(Confidential), "Vertraulich", "Confidential");
            StringManager.AddString(nameof(RequiredUserMessage), "Bitte geben Sie den Nutzernamen ein.", "Please enter the user name.");
            StringManager.AddString(nameof(RequiredPasswordMessage), "Bitte geben Sie das Passwort ein.", "Please enter the password.");
            StringManager.AddString(nameof(User), "Benutzer", "User");
            StringManager.AddString(nameof(LoginDatabase), "Anmeldung Datenbank", "Login to database");

            StringManager.AddString(nameof(Open), "Öffnen", "Open");
            StringManager.AddString(nameof(Share), "Teilen", "Share");
            StringManager.AddString(nameof(DBFileProvidedDownloadMessage), "Die Offline-Daten wurden zur Diagnose in der Download Mappe bereitgestellt.", "Offline data have been provided in Download folder for diagnosis.");
            StringManager.AddString(nameof(OpenWith), "Öffnen mit", "Open with");

            // Registers a web address per language rather than display text, so anything reading
            // DemoAccountRegistrationUrl receives an address string from the manager.
            StringManager.AddString(nameof(DemoAccountRegistrationUrl), "https://de.vendor.example/demo-registration", "https://www.vendor.example/demo-registration");

            // The import texts reference the authentication modes and the settings screen, so
            // rewording the AuthMode labels may call for matching changes here.
            StringManager.AddString(nameof(CertificateImportTitle), "Zertifikatsimport", "Certificate Import");
            StringManager.AddString(nameof(CertificateImportInfo), "Das Zertifikat wird im Zertifikatsspeicher abgelegt. Um es zu verwenden, bitte in den Einstellungen den Authentifizierungsmodus auf Client oder Zwei-Faktor stellen und das Zertifikat auswählen.", "The certificate will be added to the certificate storage. To use it, please go to settings and set the authentication mode to Client or Two-Factor and select the certificate.");
            StringManager.AddString(nameof(CertificateImportError), "Import fehlgeschlagen", "Import failed");
            StringManager.AddString(nameof(CertificateImportErrorFormat), "Bitte stellen Sie sicher, dass die Datei ein gültiges Zertifikat enthält (X.509).", "Please make sure the file contains a vaild certificate (X.509).");
            StringManager.AddString(nameof(CertificateImportErrorFormatOnPlatform), "Das X.509 Zertifikat ist mit diesem System nicht kompatibel.", "The X.509 Certificate is not compatible with this system.");
            StringManager.AddString(nameof(CertificateImportErrorPassword), "Das angegebene Passwort ist nicht korrekt. Bitte versuchen Sie es erneut.", "The entered password is not correct. Please try again.");
            StringManager.AddString(nameof(CertificateImportSuccess), "Import erfolgreich", "Import successful");
            StringManager.AddString(nameof(CertificateImportSuccessMessage), "Das Zertifiakt wurde dem Zertifikatsspeicher hinzugefügt und kann jetzt in den Einstellungen verwendet werden.", "The certificate was added to the certificate storage and can be used in the settings now.");
            // One registration per authentication mode label, following the AuthMode caption.
            StringManager.AddString(nameof(AuthMode), "Authentifizierungsmodus", "Authentication Mode");
            StringManager.AddString(nameof(AuthModeStandard), "Standard", "Standard");
            StringManager.AddString(nameof(AuthModeCertificate), "Zertifikat", "Certificate");
            StringManager.AddString(nameof(AuthModeTwoFactor), "Zwei-Faktor", "Two-Factor");
            StringManager.AddString(nameof(AuthModeAnonymous), "Anonym", "Anonymous");
            StringManager.AddString(nameof(AuthModeSingleSignOn), "Single Sign On", "Single Sign On");
            StringManager.AddString(nameof(CertificateSelected), "Zertifikat", "Certificate");
            StringManager.AddString(nameof(CertificateStoreTitle), "Zertifikatsspeicher", "Certificate Storage");
            StringManager.AddString(nameof(CertificateImportHelpText), "Um ein Zertifikat zu importieren öffnen Sie bitte mit der DeltaMaster App eine PFX Datei (.cert), die ein X.509 Zertifikat inkl. privatem Schlüssel enthält.", "To import a certificate please open a PFX file (.cert) containing a X.509 certificate and a Private Key with the DeltaMaster App.");
            StringManager.AddString(nameof(CertificateDeletionTitle), "Achtung", "Caution");
            StringManager.AddString(nameof(CertificateDeletionMessage), "Das Zertifikat wird aktuell verwendet. Wollen Sie es wirklich löschen?", "The certificate is being used. Do you really want to delete it?");

            // The session-expiry and timeout registrations, matching the declarations near the end
            // of the member list.
            StringManager.AddString(nameof(SessionExpiredTitle), "Sitzung abgelaufen", "Session expired");
            StringManager.AddString(nameof(SessionExpiredMessage), "Bitte neu laden", "Please reload");
            StringManager.AddString(nameof(SessionExpiredDialogMessage), "Die Serversession ist abgelaufen und wird neu geladen", "The server session timed out and will be reloaded");
            StringManager.AddString(nameof(RequestTimeoutTitle), "Zeitüberschreitung der Anforderung", "Request timeout");
            StringManager.AddString(nameof(RequestTimeoutMessage), "Die Anfrage dauerte zu lange.", "The request took too long.");
            // Eula's registration completes the set. Once Initialize returns, the getters and
            // insert methods above can be read.
            StringManager.AddString(nameof(Eula), "Endbenutzer-Lizenzvertrag (EULA)", "End User License Agreement (EULA)");
        }
    }
}
