/*
 * Shows server settings, bound from serversettings_view, in the settings screen's main_content
 * container with slide animations. A back press closes ServerSettingsViewModel instead of popping
 * the fragment.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Settings;

[MvxFragmentPresentation(typeof(SettingsListViewModel), Resource.Id.main_content, true, Resource.Animation.slide_in_right_left, Resource.Animation.slide_out_right_left, Resource.Animation.slide_in_left_right, Resource.Animation.slide_out_left_right)]
[Register("deltamaster.android.views.settings.ServerSettingsFragment")]
public class ServerSettingsFragment : MvxFragment<ServerSettingsViewModel>, ICustomBackPressFragment
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        return this.BindingInflate(Resource.Layout.serversettings_view, null);
    }

    /// <summary>
    /// Reached through ICustomBackPressFragment when SettingsListView finds this as the last
    /// fragment, so Close decides the outcome, not the back stack.
    /// </summary>
    public void OnBackPressed()
    {
        ViewModel.Close();
    }
}
