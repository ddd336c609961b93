using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;

namespace DeltaMaster.Android.Views
{
    /// <summary>
    /// The launcher activity: keeps a .dmsettings file the app was opened with for the dashboards
    /// to import, and starts the app.
    /// </summary>
    [Activity(Label = "DeltaMaster App", Theme = "@style/Theme.Dashboard")]
    public class SplashScreen : Activity
    {
        public static Intent SettingsFileIntent { get; set; }

        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (Intent?.Data != null)
            {
                SettingsFileIntent = Intent;
            }
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().Start();
            Finish();
        }
    }
}
