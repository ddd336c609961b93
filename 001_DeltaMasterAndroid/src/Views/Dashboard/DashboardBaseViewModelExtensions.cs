/*
 * Maps a dashboard view model to its pager page's title, fragment tag and fragment type.
 * DashboardsView later finds the live page by that tag, so a report dashboard's tag is built from
 * the application ID and folder ID, the same parts as ReportDashboardFragment's map key. Any other
 * view model type gets empty strings and a null type.
 */
using System;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMasterApp.Mvx.Core.ViewModels.Dashboard;

namespace DeltaMaster.Android.Views.Dashboard
{
    public static class DashboardBaseViewModelExtensions
    {
        public static (string title, string tag) GetFragmentTitleAndTag(this DashboardBaseViewModel viewModel)
        {
            switch (viewModel)
            {
                case ApplicationDashboardViewModel _:
                    return (Strings.Portal, "Applications");

                case ReportDashboardViewModel model:
                    // Example: application ID 7 and folder ID 3 give the title "Reports7-3" and
                    // the tag "Fragment7-3".
                    var tag = string.Format("{0}-{1}", model.Application.BasicID.ID, model.Folder.BasicID.RelativeFolderID);

                    return ("Reports" + tag, "Fragment" + tag);
            }

            return (string.Empty, string.Empty);
        }

        public static Type GetFragmentType(this DashboardBaseViewModel viewModel)
        {
            switch (viewModel)
            {
                case ApplicationDashboardViewModel _:
                    return typeof(ApplicationDashboardFragment);
                case ReportDashboardViewModel _:
                    return typeof(ReportDashboardFragment);
            }

            return null;
        }
    }
}
