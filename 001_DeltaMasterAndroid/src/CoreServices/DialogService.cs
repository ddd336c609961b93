using System;
using System.Threading.Tasks;
using DeltaMaster.Android.UI.Common;

using DeltaMasterApp.Core.Services;

using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Views;

namespace DeltaMaster.Android.CoreServices
{
    /// <summary>
    /// Each dialog kind keeps the completion source of the dialog shown last, which its fragment
    /// completes; an alert is handed the source it is shown with, so each alert answers its own caller.
    /// </summary>
    public class DialogService : IDialogService
    {
        public TaskCompletionSource<CodeLockDialogResult> CodeLockTaskCompletionSource { get; private set; }


        public TaskCompletionSource<DialogResult?> AlertTaskCompletionSource { get; private set; }


        public TaskCompletionSource<Tuple<bool, string, string>> DatabaseCredentialsTaskCompletionSource { get; private set; }


        /// <summary>
        /// A single-button dialog is shown by passing a null negative button.
        /// </summary>
        public Task<DialogResult?> ShowDialogAsync(string title, string message, string okButton)
        {
            return ShowDialogAsync(title, message, okButton, null);
        }

        public Task<DialogResult?> ShowDiagnosticsStyleDialogAsync(string title, string message, string positiveButton, string negativeButton)
        {
            return ShowDialogAsync(title, message, positiveButton, negativeButton, diagnosticsStyle: true);
        }

        public Task<DialogResult?> ShowDialogAsync(string title, string message, string positiveButton, string negativeButton)
        {
            return ShowDialogAsync(title, message, positiveButton, negativeButton, diagnosticsStyle: false);
        }
        /// <summary>
        /// The source is created before the activity check, so a throw here still replaces the
        /// previous source.
        /// </summary>
        private async Task<DialogResult?> ShowDialogAsync(string title, string message, string positiveButton, string negativeButton, bool diagnosticsStyle = false)
        {
            var completionSource = AlertTaskCompletionSource = new TaskCompletionSource<DialogResult?>();
            var activity = ActivityHelper.GetTopActivity();
            if (!(activity is MvxActivity act))
            {
                throw new MvxException("Cannot get current top activity");
            }

            // Waits at most 5 × 20 ms = 100 ms for the activity to reach Resumed, then shows the
            // dialog anyway.
            for (int tries = 0; !act.Lifecycle.CurrentState.IsAtLeast(AndroidX.Lifecycle.Lifecycle.State.Resumed) && tries < 5; ++tries)
            {
                await Task.Delay(20);
            }
            AlertDialogFragment newFragment = AlertDialogFragment.NewInstance(title, message, positiveButton, negativeButton, diagnosticsStyle);
            newFragment.CompletionSource = completionSource;
            // The DialogFragment's lifecycle is tied to the Activity's lifecycle,
            // which doesn't seem to work properly for us. The dialog is destroyed, e.g.
            // while the app is still in background.
            // Due to on the onSaveInstanceState getting called sometime after the users
            // clicks the positive or negative button, the Task to get the result
            // is getting cancelled. It is also possible that the activity that the
            // DialogFragment is associated with, is destroyed when the result gets created.
            // In that case the Task wont finish.
            // To work around all this, we call setCancelable(false) to tell the Android
            // Framework NOT to abort the fragment on save instance state call, which
            // in turn mitigates the 2. problem listed before.
            // For the 3rd problem we just check in the onDismiss callback whether the
            // current dialog is still the correct one or if another dialog was created
            // in the meanwhile. If so, we just don't signal the completion source.
            newFragment.Cancelable = false;

            // Show the dialog
            newFragment.Show(act.FragmentManager, "alert");

            // Completes only when the fragment sets a result on this source.
            return await completionSource.Task;
        }


        public Task<CodeLockDialogResult> ShowCodeLockDialogAsync(string title, string action, string positiveButton)
        {
            return ShowCodeLockDialogBaseAsync(title, null, action, positiveButton, null);
        }

        public Task<CodeLockDialogResult> ShowCodeLockDialogAsync(string title, string action, string positiveButton, string negativeButton)
        {
            return ShowCodeLockDialogBaseAsync(title, null, action, positiveButton, negativeButton);
        }

        public Task<CodeLockDialogResult> ShowCodeLockDialogWithErrorAsync(string title, string error, string action, string positiveButton)
        {
            return ShowCodeLockDialogBaseAsync(title, error, action, positiveButton, null);
        }

        public Task<CodeLockDialogResult> ShowCodeLockDialogWithErrorAsync(string title, string error, string action, string positiveButton, string negativeButton)
        {
            return ShowCodeLockDialogBaseAsync(title, error, action, positiveButton, negativeButton);
        }

        /// <summary>
        /// Title, error, action and buttons go straight to the fragment; a null error or negative
        /// button is passed through unchanged.
        /// </summary>
        private Task<CodeLockDialogResult> ShowCodeLockDialogBaseAsync(string title, string error, string action, string positiveButton, string negativeButton)
        {
            CodeLockTaskCompletionSource = new TaskCompletionSource<CodeLockDialogResult>();

            var activity = ActivityHelper.GetTopActivity();
            if (!(activity is MvxActivity act))
            {
                throw new MvxException("Cannot get current top activity");
            }

            CodeLockDialogFragment newFragment = CodeLockDialogFragment.NewInstance(title, error, action, positiveButton, negativeButton);
            // The DialogFragment's lifecycle is tied to the Activity's lifecycle,
            // which doesn't seem to work properly for us. The dialog is destroyed, e.g.
            // while the app is still in background.
            // Due to on the onSaveInstanceState getting called sometime after the users
            // clicks the positive or negative button, the Task to get the result
            // is getting cancelled. It is also possible that the activity that the
            // DialogFragment is associated with, is destroyed when the result gets created.
            // In that case the Task wont finish.
            // To work around all this, we call setCancelable(false) to tell the Android
            // Framework NOT to abort the fragment on save instance state call, which
            // in turn mitigates the 2. problem listed before.
            // For the 3rd problem we just check in the onDismiss callback whether the
            // current dialog is still the correct one or if another dialog was created
            // in the meanwhile. If so, we just don't signal the completion source.
            newFragment.Cancelable = false;
            // Show the dialog
            newFragment.Show(act.FragmentManager, "codelock");

            return CodeLockTaskCompletionSource.Task;
        }


        /// <summary>
        /// The tuple holds a flag and two strings set by the credentials fragment when it completes
        /// the source.
        /// </summary>
        public Task<Tuple<bool, string, string>> ShowDBConnectDialogAsync(bool passwordRequired)
        {
            DatabaseCredentialsTaskCompletionSource = new TaskCompletionSource<Tuple<bool, string, string>>();
            var activity = ActivityHelper.GetTopActivity();
            if (!(activity is MvxActivity act))
            {
                throw new MvxException("Cannot get current top activity");
            }

            DatabaseCredentialsDialogFragment newFragment = DatabaseCredentialsDialogFragment.NewInstance(passwordRequired);
            // The DialogFragment's lifecycle is tied to the Activity's lifecycle,
            // which doesn't seem to work properly for us. The dialog is destroyed, e.g.
            // while the app is still in background.
            // Due to on the onSaveInstanceState getting called sometime after the users
            // clicks the positive or negative button, the Task to get the result
            // is getting cancelled. It is also possible that the activity that the
            // DialogFragment is associated with, is destroyed when the result gets created.
            // In that case the Task wont finish.
            // To work around all this, we call setCancelable(false) to tell the Android
            // Framework NOT to abort the fragment on save instance state call, which
            // in turn mitigates the 2. problem listed before.
            // For the 3rd problem we just check in the onDismiss callback whether the
            // current dialog is still the correct one or if another dialog was created
            // in the meanwhile. If so, we just don't signal the completion source.
            newFragment.Cancelable = false;
            // Show the dialog
            newFragment.Show(activity.FragmentManager, "databasecredentials");

            return DatabaseCredentialsTaskCompletionSource.Task;
        }
    }
}
