/*
 * Fragment for the change-mode view model, shown over whichever screen asked for it. It goes into
 * the root frame under a DashboardsViewModel and into the application container under an
 * ApplicationViewModel. Both presentations add it to the back stack, so the back button removes it
 * again.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace DeltaMaster.Android.Views.App
{
    /// <summary>
    /// Asks whether to switch between online and offline mode, over the screen that asked.
    /// </summary>
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.rootframe, true)]
    [MvxFragmentPresentation(typeof(ApplicationViewModel), Resource.Id.application_container, true)]
    [Register("deltamaster.android.views.app.ChangeModeFragment")]
    public class ChangeModeFragment : MvxFragment<ChangeModeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Runs the MvvmCross setup for the fragment; the view it returns is discarded.
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated with bindings to ChangeModeViewModel and no parent, because the fragment
            // manager places the view in the container itself.
            return this.BindingInflate(Resource.Layout.changemode_view, null);
        }
    }
}
