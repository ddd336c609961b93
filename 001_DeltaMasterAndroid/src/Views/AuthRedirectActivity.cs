using Android.App;
using Android.OS;
using DeltaMasterApp.Core.Services;
using MvvmCross;

namespace DeltaMaster.Android.Views
{
    /// <summary>
    /// Receives the single sign-on redirect (AuthService.RedirectUri, deltamaster://auth?code=…)
    /// that the browser hands to the app after the sign-in page, passes it to the waiting
    /// IAuthService and finishes.
    /// </summary>
    [Activity(Label = "DeltaMaster App")]
    public class AuthRedirectActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (Intent?.Data != null)
            {
                Mvx.IoCProvider.Resolve<IAuthService>().ProcessResponse(new System.Uri(Intent.Data.ToString()));
            }
            Finish();
        }
    }
}
