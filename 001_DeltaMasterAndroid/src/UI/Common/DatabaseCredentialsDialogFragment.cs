/*
 * Collects a database user name and password in a custom dialog, checks them by connecting through
 * the web service, and reports the outcome through the dialog service's
 * DatabaseCredentialsTaskCompletionSource. NewInstance records whether a password is mandatory;
 * OnCreateView reads that flag, sets the texts and routes both buttons to OnClick. OK validates
 * the fields, attempts the connection and, only on success, hides the keyboard, dismisses and
 * completes with true plus the credentials; Cancel completes with false and two nulls. Validation
 * and connection errors appear in a separate dialog and leave this one open for another try.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Threading;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMaster.Android.Widgets;
using DeltaMasterApp.Core.Services;
using MvvmCross;
using static Android.App.ActionBar;

namespace DeltaMaster.Android.UI.Common
{
    public class DatabaseCredentialsDialogFragment : DialogFragment, View.IOnClickListener
    {
        private const string PasswordRequired = "PasswordRequired";

        /// <summary>
        /// Read from Arguments in OnCreateView; GetValidationErrorMessage depends on it, so the
        /// view must be created before any click is handled.
        /// </summary>
        private bool _isPasswordRequired;

        private EditText _usernameCtrl;
        private EditText _passwordCtrl;
        private Button _cancelCtrl;
        private Button _okCtrl;

        public static DatabaseCredentialsDialogFragment NewInstance(bool isPasswordRequired)
        {
            var frag = new DatabaseCredentialsDialogFragment();
            var args = new Bundle();
            args.PutBoolean(PasswordRequired, isPasswordRequired);
            frag.Arguments = args;
            return frag;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _isPasswordRequired = Arguments.GetBoolean(PasswordRequired);

            var view = inflater.Inflate(Resource.Layout.dialog_databasecredentials, container);

            var title = view.FindViewById<FontTextView>(Resource.Id.txtTitle);
            title.Text = Strings.LoginDatabase;

            _usernameCtrl = (EditText)view.FindViewById(Resource.Id.edUsername);
            _usernameCtrl.Hint = Strings.UserName;
            // The keyboard is opened 100 ms later from the user name field's message queue, not
            // while the view is being built.
            _usernameCtrl.PostDelayed(() => ShowKeyboard(), 100);

            _passwordCtrl = (EditText)view.FindViewById(Resource.Id.edPassword);
            _passwordCtrl.Hint = Strings.Password;

            _cancelCtrl = (Button)view.FindViewById(Resource.Id.btnCancel);
            _cancelCtrl.Text = Strings.Cancel;
            _cancelCtrl.SetOnClickListener(this);

            _okCtrl = (Button)view.FindViewById(Resource.Id.btnOK);
            _okCtrl.Text = Strings.OK;
            _okCtrl.SetOnClickListener(this);

            return view;
        }

        /// <summary>
        /// The clicked view is compared by reference with the two stored buttons; any other view
        /// does nothing.
        /// </summary>
        public async void OnClick(View v)
        {
            var dialogService = Mvx.IoCProvider.Resolve<IDialogService>();

            if (v == _okCtrl)
            {
                var errorMessage = GetValidationErrorMessage();
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    await dialogService.ShowDialogAsync("", errorMessage, Strings.OK);
                    return;
                }

                // Awaits the connection result before going on, leaving the UI thread free; a
                // non-empty string is an error message to show.
                var connectionError = await Mvx.IoCProvider.Resolve<IWebService>().ConnectApplication(_usernameCtrl.Text, _passwordCtrl.Text);

                if (!string.IsNullOrEmpty(connectionError))
                {
                    await dialogService.ShowDialogAsync("", connectionError, Strings.OK);
                    return;
                }

                HideKeyboard();
                Dismiss();
                // TrySetResult does nothing if the source was already completed, so a second
                // completion does not throw.
                dialogService.DatabaseCredentialsTaskCompletionSource.TrySetResult(
                        new Tuple<bool, string, string>(true, _usernameCtrl.Text, _passwordCtrl.Text));
            }
            else if (v == _cancelCtrl)
            {
                HideKeyboard();
                Dismiss();
                dialogService.DatabaseCredentialsTaskCompletionSource.TrySetResult(new Tuple<bool, string, string>(false, null, null));
            }
        }

        private void ShowKeyboard()
        {
            // Below API 23 the keyboard is left alone.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
        }

        private void HideKeyboard()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                // Posting runs the toggle after the current click handling has finished.
                new Handler().Post(() =>
                {
                    imm.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.None);
                });
            }
        }
        
        /// <summary>
        /// Returns an empty string when the input passes: the user name is always required, the
        /// password only when the flag is set. For example user "a" with an empty password gives
        /// empty when the flag is false and RequiredPasswordMessage when it is true.
        /// </summary>
        private string GetValidationErrorMessage()
        {
            if (string.IsNullOrEmpty(_usernameCtrl.Text))
                return Strings.RequiredUserMessage;

            if (_isPasswordRequired && string.IsNullOrEmpty(_passwordCtrl.Text))
                return Strings.RequiredPasswordMessage;

            return string.Empty;
        }
    }
}
