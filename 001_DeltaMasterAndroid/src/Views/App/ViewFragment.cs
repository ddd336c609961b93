using Android.Runtime;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace DeltaMaster.Android.Views.App
{
    /// <summary>
    /// The view of the current report or folder, over the application screen.
    /// </summary>
    [MvxFragmentPresentation(typeof(ApplicationViewModel), Resource.Id.application_container, true)]
    [Register("deltamaster.android.views.app.ViewFragment")]
    public class ViewFragment : BaseViewFragment<ViewViewModel>
    {
    }
}
