/*
 * Base for MvvmCross activities that, on creation, marks the window secure when the phone resource
 * flag is set, then on Android M and later colors the status bar with a subclass-supplied color.
 * When that color is transparent, it falls back to a drawable background. It also finds fragments
 * by type and passes permission results to Xamarin.Essentials before the base handler.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Android.OS;
using Xamarin.Essentials;

namespace DeltaMaster.Android.Views.Common
{
    [MvxActivityPresentation]
    public abstract class BaseFragmentActivity<TViewModel>
        : MvxActivity<TViewModel> where TViewModel : class, IMvxViewModel
    {

        protected bool IsTablet => Resources.GetBoolean(Resource.Boolean.isTablet);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (Resources.GetBoolean(Resource.Boolean.phone))
            {
                // The secure flag stops screenshots and screen recording of this window.
                Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
            }

            SetupStatusBarColor();
        }

        private void SetupStatusBarColor()
        {
            // Below M the light status bar flag is unavailable, so the system's default status bar
            // is left unchanged.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            var statusBarColor = GetStatusBarColor();

            Window.SetStatusBarColor(statusBarColor);
            SetBackground(statusBarColor);

            if (statusBarColor != Color.Transparent)
            {
                // This assignment replaces any other visibility flags. It asks for dark status bar
                // icons on the colored bar.
                Window.DecorView.SystemUiVisibility =
                    (StatusBarVisibility) SystemUiFlags.LightStatusBar;
            }
        }

        protected abstract Color GetStatusBarColor();
        protected virtual void SetBackground(Color statusBarColor)
        {
            // The default only supplies a background when the bar is transparent; overrides can
            // change this.
            if (statusBarColor == Color.Transparent)
            {
                Window.SetBackgroundDrawableResource(Resource.Drawable.background);
            }
        }

        protected TFragment GetFragment<TFragment>() where TFragment : global::AndroidX.Fragment.App.Fragment
        {
            // Returns the first attached fragment of that type, or null if there is none.
            return SupportFragmentManager.Fragments.FirstOrDefault(f => f is TFragment) as TFragment;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Essentials needs the result to finish its pending permission requests.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
