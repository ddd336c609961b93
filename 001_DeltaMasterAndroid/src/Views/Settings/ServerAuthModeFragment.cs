/*
 * Shows the server authentication mode choices as a vertical list in the settings screen's
 * main_content container, bound to ServerAuthModeViewModel. A back press closes the view model
 * instead of popping the fragment.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.DroidX.RecyclerView.Binding;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.Settings;

[MvxFragmentPresentation(typeof(SettingsListViewModel), Resource.Id.main_content, true, Resource.Animation.slide_in_right_left, Resource.Animation.slide_out_right_left, Resource.Animation.slide_in_left_right, Resource.Animation.slide_out_left_right)]
[Register("deltamaster.android.views.settings.serverauthmodefragment")]
public class ServerAuthModeFragment : MvxFragment<ServerAuthModeViewModel>, ICustomBackPressFragment
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        var view = this.BindingInflate(Resource.Layout.serverauthmode_view, null);

        // Every row uses the single authmodeitem_view template, with no template selector, and a
        // vertical DividerItemDecoration draws a line between rows.
        var recycler = view.FindViewById<DeltaMvxRecyclerView>(Resource.Id.authModeRecyclerView);

        var layoutManager = new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false);
        recycler.SetLayoutManager(layoutManager);
        recycler.ItemTemplateId = Resource.Layout.authmodeitem_view;
        recycler.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

        return view;
    }

    /// <summary>
    /// SettingsListView calls this through ICustomBackPressFragment when this is the last fragment,
    /// so the view model's Close decides what happens next.
    /// </summary>
    public void OnBackPressed()
    {
        ViewModel.Close();
    }
}
