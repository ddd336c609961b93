/*
 * Pairs a dashboard application with the group it was loaded under, so each application keeps its
 * group alongside it.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;

namespace DeltaMasterApp.Mvx.Core.ViewModels.Dashboard
{
    public class ApplicationAndGroup
    {
        public ApplicationExt Application { get; set; }

        public ApplicationGroup Group { get; set; }

        public ApplicationAndGroup(ApplicationExt application, ApplicationGroup group)
        {
            Application = application;
            Group = group;
        }
    }
}
