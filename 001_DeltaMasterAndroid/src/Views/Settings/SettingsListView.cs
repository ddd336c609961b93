/*
 * Hosts the settings list, whose rows pick their layouts through SettingsTemplateSelector, and the
 * settings fragments shown above it. On tablets it opens and closes with a zoom-fade transition,
 * keeps a transparent status bar and skips the base background. Each resume refreshes the view
 * model, and a back press goes first to the last fragment.
 */
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using DeltaMaster.Android.UI.Settings;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Settings;

namespace DeltaMaster.Android.Views.Settings;

[Activity(Label = "Settings", Theme = "@style/Theme.Settings")]
[Register("deltamaster.android.views.settings.SettingsListView")]
public class SettingsListView : BaseFragmentActivity<SettingsListViewModel>
{
    protected override void OnCreate(Bundle bundle)
    {
        if (IsTablet)
        {
            OverridePendingTransition(Resource.Animation.zoom_fade_in, Resource.Animation.zoom_fade_out);
        }

        base.OnCreate(bundle);
        SetContentView(Resource.Layout.settings_view);

        var recyclerView = FindViewById<DeltaMvxRecyclerView>(Resource.Id.recyclerView);
        recyclerView.SetLayoutManager(new LinearLayoutManager(this));
        recyclerView.ItemTemplateSelector = new SettingsTemplateSelector();
    }

    protected override Color GetStatusBarColor()
    {
        if (IsTablet)
        {
            return Color.Transparent;
        }

        return new Color(ContextCompat.GetColor(this, Resource.Color.primary_dark));
    }

    protected override void SetBackground(Color statusBarColor)
    {
        if (IsTablet)
            return;

        base.SetBackground(statusBarColor);
    }

    protected override void OnResume()
    {
        base.OnResume();
        ViewModel?.Refresh();
    }

    public override void Finish()
    {
        base.Finish();
        if (IsTablet)
        {
            // Called after base.Finish. Passing 0 means the screen coming back into view gets no
            // entering animation.
            OverridePendingTransition(0, Resource.Animation.zoom_fade_out);
        }
    }

    public override void OnBackPressed()
    {
        // If the last fragment implements ICustomBackPressFragment, it handles the press itself.
        // Any other fragment gets the default handling, and when there are no fragments the view
        // model is closed.
        var fragment = SupportFragmentManager.Fragments.LastOrDefault();
        if (fragment != null)
        {
            if (fragment is ICustomBackPressFragment fg)
            {
                fg.OnBackPressed();
            }
            else
            {
                base.OnBackPressed();
            }
        }
        else
        {
            ViewModel.Close();
        }
    }
}
