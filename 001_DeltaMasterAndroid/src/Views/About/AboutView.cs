/*
 * Activity that shows the about layout in the settings theme, with its status bar tinted in the
 * modal toolbar colour.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.About;

namespace DeltaMaster.Android.Views.About
{
    /// <summary>
    /// The about page: version, build details and copyright.
    /// </summary>
    [Activity(Label = "About", Theme = "@style/Theme.Settings")]
    public class AboutView : BaseFragmentActivity<AboutViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.about_view);
        }

        protected override Color GetStatusBarColor()
        {
            // ContextCompat.GetColor resolves the resource to a packed ARGB int, which is wrapped
            // as a Color.
            return new Color(ContextCompat.GetColor(this, Resource.Color.dm_modal_toolbar));
        }
    }
}
