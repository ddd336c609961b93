/*
 * Shows a simple alert with a title, a message and one OK button that dismisses it. NewInstance
 * stores both texts in the fragment's Arguments bundle, and OnCreateDialog reads them back from
 * there when Android builds the dialog.
 */
using Android.App;
using Android.OS;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;

namespace DeltaMaster.Android.UI.App
{
    public class AlertFragment : DialogFragment
    {
        private const string Title = "title";
        private const string Message = "message";

        public static AlertFragment NewInstance(string title, string message)
        {
            var frag = new AlertFragment();
            var args = new Bundle();
            args.PutString(Title, title);
            args.PutString(Message, message);
            // Kept in Arguments rather than in fields, the texts survive Android recreating the
            // fragment.
            frag.Arguments = args;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var adb = new AlertDialog.Builder(Activity);
            adb.SetTitle(Arguments.GetString(Title));
            adb.SetMessage(Arguments.GetString(Message));
            adb.SetPositiveButton(Strings.OK, (senderAlert, args) =>
            {
                Dismiss();
            });

            return adb.Create();
        }
    }
}
