/*
 * Builds an alert with a title, a message, a positive button and an optional negative button, and
 * reports the pressed button through a TaskCompletionSource. NewInstance packs the texts and the
 * style flag into Arguments; OnCreateDialog reads them back when Android creates the dialog.
 * CompletionSource has to be assigned before a button is pressed, since each handler calls
 * SetResult on it.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using DeltaMasterApp.Core.Services;
using MvvmCross;

namespace DeltaMaster.Android.UI.Common
{
    /// <summary>
    /// Alert whose button answer goes to the completion source the dialog service showed it with.
    /// </summary>
    public class AlertDialogFragment : DialogFragment
    {
        private const string Title = "title";
        private const string Message = "message";
        private const string Positive = "positive";
        private const string Negative = "negative";
        private const string DiagnosticsStyle = "diagnostics_style";

        /// <summary>
        /// Completed with Positive or Negative by the button handlers; SetResult throws if the
        /// source is already completed, so each source serves a single answer.
        /// </summary>
        public TaskCompletionSource<DialogResult?> CompletionSource { get; set; }

        public static AlertDialogFragment NewInstance(string title, string message, string positiveButton, string negativeButton, bool diagnosticsStyle)
        {
            var frag = new AlertDialogFragment();
            var args = new Bundle();
            args.PutString(Title, title);
            args.PutString(Message, message);
            args.PutString(Positive, positiveButton);
            args.PutString(Negative, negativeButton);
            args.PutBoolean(DiagnosticsStyle, diagnosticsStyle);
            frag.Arguments = args;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var title = Arguments.GetString(Title);
            var message = Arguments.GetString(Message);
            var posBtn = Arguments.GetString(Positive);
            var negBtn = Arguments.GetString(Negative);
            var diagnosticsStyle = Arguments.GetBoolean(DiagnosticsStyle);

            // The diagnostics flag selects DiagnosticsAlertDialogTheme; otherwise the activity's
            // default dialog theme applies.
            var adb = diagnosticsStyle ? new AlertDialog.Builder(Activity, Resource.Style.DiagnosticsAlertDialogTheme) : new AlertDialog.Builder(Activity);
            adb.SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton(posBtn, (s, args) =>
            {
                CompletionSource.SetResult(DialogResult.Positive);
            });

            // A null or empty negative label leaves only the positive button, so Negative can then
            // never be reported.
            if (!string.IsNullOrEmpty(negBtn))
            {
                adb.SetNegativeButton(negBtn, (s, args) =>
                {
                    CompletionSource.SetResult(DialogResult.Negative);
                });
            }

            return adb.Create();
        }
    }
}
