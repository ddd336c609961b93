/*
 * Asks for a code-lock password in an alert dialog and hands the answer to the dialog service's
 * CodeLockTaskCompletionSource. NewInstance stores title, error, action text and button labels in
 * Arguments; OnCreateDialog inflates a password field, opens the soft keyboard on API 23 and
 * later, and builds the dialog. The positive button reports the typed password, the negative
 * button reports only Negative, and each toggles the keyboard again first. The service's
 * completion source must exist before a button is pressed.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DeltaMasterApp.Core.Services;
using MvvmCross;
using static Android.App.ActionBar;

namespace DeltaMaster.Android.UI.Common
{
    public class CodeLockDialogFragment : DialogFragment
    {
        private const string Title = "title";
        private const string Error = "error";
        private const string Action = "action";
        private const string Positive = "positive";
        private const string Negative = "negative";

        public static CodeLockDialogFragment NewInstance(string title, string error, string action, string positiveButton, string negativeButton)
        {
            var frag = new CodeLockDialogFragment();
            var args = new Bundle();
            args.PutString(Title, title);
            args.PutString(Error, error);
            args.PutString(Action, action);
            args.PutString(Positive, positiveButton);
            args.PutString(Negative, negativeButton);
            frag.Arguments = args;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var title = Arguments.GetString(Title);
            var errorMessage = Arguments.GetString(Error);
            var action = Arguments.GetString(Action);
            var posBtn = Arguments.GetString(Positive);
            var negBtn = Arguments.GetString(Negative);
            var dialogService = Mvx.IoCProvider.Resolve<IDialogService>();

            // inflate the code lock view
            var linf = LayoutInflater.FromContext(Activity);
            var view = linf.Inflate(Resource.Layout.dialog_codelock, null);

            // An optional error goes on its own line above the action text: error "Wrong code"
            // with action "Enter code" gives "Wrong code", Environment.NewLine, "Enter code"; with
            // no error the message is just the action.
            var message = "";
            if (!string.IsNullOrEmpty(errorMessage))
                message = errorMessage + Environment.NewLine;
            message += action;

            // set the password context
            var etPassword = view.FindViewById<EditText>(Resource.Id.edPassword);
            etPassword.Hint = Pelmerel.Mobile.DeltaMaster.Core.Utils.Strings.Password;

            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                System.Action showSoftKeyboard = () => imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
                // The toggle runs 100 ms later from the password field's message queue rather than
                // during dialog creation; below API 23 the keyboard is not opened here.
                etPassword.PostDelayed(showSoftKeyboard, 100);
            }


            // build dialog
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetMessage(message)
                    .SetView(view)
                    .SetPositiveButton(posBtn, (s, args) =>
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    // Posted so the toggle runs after the click handler returns; it toggles the
                    // keyboard that was forced open above.
                    new Handler().Post(() =>
                    {
                        imm.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.None);
                    });
                }
                // SetResult throws if the source was already completed, so the dialog service
                // needs a fresh source for each dialog shown.
                dialogService.CodeLockTaskCompletionSource.SetResult(new CodeLockDialogResult { Result = DialogResult.Positive, Password = etPassword.Text });
            });

            // Without a negative label the user can only confirm.
            if(!string.IsNullOrEmpty(negBtn))
            {
                builder.SetNegativeButton(negBtn, (s, args) =>
                {
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                    {
                        new Handler().Post(() =>
                        {
                            imm.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.None);
                        });
                    }
                    dialogService.CodeLockTaskCompletionSource.SetResult(new CodeLockDialogResult { Result = DialogResult.Negative}); 
                });
            }

            return builder.Create();
        }
    }
}
