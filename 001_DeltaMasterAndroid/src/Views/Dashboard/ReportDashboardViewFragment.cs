/*
 * Shows a report dashboard view in the root frame above the dashboards pager, added to the back
 * stack, with all behaviour from BaseViewFragment. DashboardsView looks it up to route the Back
 * button to it.
 */
using Android.OS;
using Android.Runtime;
using DeltaMaster.Android.Views.Common;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace DeltaMaster.Android.Views.Dashboard
{
    [MvxFragmentPresentation(typeof(DashboardsViewModel), Resource.Id.rootframe, true)]
    [Register("deltamaster.android.views.app.ReportDashboardViewFragment")]
    public class ReportDashboardViewFragment : BaseViewFragment<ReportDashboardViewViewModel>
    {
    }
}
