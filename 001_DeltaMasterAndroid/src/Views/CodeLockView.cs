/*
 * Shows the code lock screen: after base setup it inflates codelock_view, and it asks the base
 * activity's status-bar hook for a transparent colour.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels;

namespace DeltaMaster.Android.Views;

[Activity(Label = "CodeLock", Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
public class CodeLockView : BaseFragmentActivity<CodeLockViewModel>
{
    protected override void OnCreate(Bundle bundle)
    {
        base.OnCreate(bundle);
        SetContentView(Resource.Layout.codelock_view);
    }

    protected override Color GetStatusBarColor()
    {
        return Color.Transparent;
    }
}
