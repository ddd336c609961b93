/*
 * Activity that shows the log view model's content inside a scroll view, opening already scrolled
 * to the bottom so the newest entries are in view.
 */
using Android.App;
using Android.OS;
using DeltaMasterApp.Mvx.Core.ViewModels.Diagnostics;
using DeltaMaster.Android.Views.Common;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using AndroidX.Core.Content;

namespace DeltaMaster.Android.Views.Diagnostics
{
    [Activity(Label = "Log", Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class LogView : BaseFragmentActivity<LogViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_view_log);

            ScrollView scroll = FindViewById<ScrollView>(Resource.Id.scroll_log_view);
            // Posting defers the scroll until the scroll view has been laid out; scrolling before
            // that would have no content height to reach.
            scroll.Post(() => scroll.FullScroll(FocusSearchDirection.Down));
        }

        protected override Color GetStatusBarColor()
        {
            return new Color(ContextCompat.GetColor(this, Resource.Color.dm_modal_toolbar));
        }
    }
}
