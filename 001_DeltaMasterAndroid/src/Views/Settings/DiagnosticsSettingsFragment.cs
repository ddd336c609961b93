/*
 * Shows diagnostics settings in the settings screen's main_content container, bound to
 * DiagnosticsSettingsViewModel. A back press closes the view model. A granted external-storage
 * permission result runs ProvideDataCommand, while a refusal shows a toast.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Settings;

[MvxFragmentPresentation(typeof(SettingsListViewModel), Resource.Id.main_content, true, Resource.Animation.slide_in_right_left, Resource.Animation.slide_out_right_left, Resource.Animation.slide_in_left_right, Resource.Animation.slide_out_left_right)]
[Register("deltamaster.android.views.settings.DiagnosticsSettingsFragment")]
public class DiagnosticsSettingsFragment : MvxFragment<DiagnosticsSettingsViewModel>, ICustomBackPressFragment
{
    /// <summary>
    /// Any storage permission request meant for this fragment must use this code, because
    /// OnRequestPermissionsResult handles only results that carry it.
    /// </summary>
    public const int ExternalStorageRequestCode = 1;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        return this.BindingInflate(Resource.Layout.diagnostics_view, null);
    }

    public void OnBackPressed()
    {
        ViewModel.Close();
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        switch (requestCode)
        {
            case ExternalStorageRequestCode:
                // The command runs only when there is exactly one result and it is granted. An
                // empty result array, as on a cancelled request, or a denial shows the failure
                // toast.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    ViewModel.ProvideDataCommand.Execute();
                }
                else
                {
                    Toast.MakeText(Context, Strings.DBFileProvideFailedTitle, ToastLength.Short).Show();
                }
                break;

            default:
                // Any other request code gets the default handling.
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                break;
        }
    }
}
