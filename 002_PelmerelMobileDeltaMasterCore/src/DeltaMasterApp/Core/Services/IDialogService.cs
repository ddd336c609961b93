using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;

namespace DeltaMasterApp.Core.Services
{
    public enum DialogResult
    {
        Positive,
        Negative
    }

    /// <summary>
    /// Shows platform dialogs and completes tasks when the user answers.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// The completion sources let platform code finish the dialog currently awaited.
        /// </summary>
        TaskCompletionSource<DialogResult?> AlertTaskCompletionSource  { get;}
        TaskCompletionSource<CodeLockDialogResult> CodeLockTaskCompletionSource { get;}

        /// <summary>
        /// A null result means the dialog gave neither button as its answer.
        /// </summary>
        Task<DialogResult?> ShowDialogAsync(string title, string message, string positiveButton, string negativeButton);
        Task<DialogResult?> ShowDiagnosticsStyleDialogAsync(string title, string message, string positiveButton, string negativeButton);
        Task<DialogResult?> ShowDialogAsync(string title, string message, string okButton);

        /// <summary>
        /// Shows a dialog that can be used to enter a code.
        /// </summary>
        Task<CodeLockDialogResult> ShowCodeLockDialogAsync(string title, string action, string positiveButton, string negativeButton);
        Task<CodeLockDialogResult> ShowCodeLockDialogAsync(string title, string action, string positiveButton);
        Task<CodeLockDialogResult> ShowCodeLockDialogWithErrorAsync(string title, string error, string action, string positiveButton);
        Task<CodeLockDialogResult> ShowCodeLockDialogWithErrorAsync(string title, string error, string action, string positiveButton, string negativeButton);

        /// <summary>
        /// The result is a tuple of (confirmed, username, password).
        /// </summary>
        TaskCompletionSource<Tuple<bool, string,string>> DatabaseCredentialsTaskCompletionSource { get; }

        /// <summary>
        /// Shows a dialog that can be used to enter username / password for database connections
        /// </summary>
        /// <returns>an awaitable indicating user confirmation / canceling</returns>
        Task<Tuple<bool,string, string>> ShowDBConnectDialogAsync(bool passwordRequired);
    }
}
