/*
 * Fragment for the context menu view model, placed over the screen that asked for it. That is the
 * root frame for the dashboards and the application container for an application view model. Each
 * presentation adds it to the back stack, so pressing back closes the menu.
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
    /// The actions for an application, folder or report, over the screen that asked for them.
    /// </summary>
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.rootframe, true)]
    [MvxFragmentPresentation(typeof(ApplicationViewModel), Resource.Id.application_container, true)]
    [Register("deltamaster.android.views.app.ContextMenuFragment")]
    public class ContextMenuFragment : MvxFragment<ContextMenuViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Only the base setup matters here; the view it returns isn't used.
            base.OnCreateView(inflater, container, savedInstanceState);
            // Bound to ContextMenuViewModel and inflated without a root; the fragment manager
            // attaches the view to the container.
            return this.BindingInflate(Resource.Layout.contextmenu_view, null);
        }
    }
}
