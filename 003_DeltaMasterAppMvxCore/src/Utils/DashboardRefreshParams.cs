/*
 * Parameter object naming an application and a folder, with a flag to suppress the report
 * dashboard page.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace DeltaMasterApp.Mvx.Core.Utils
{
    public class DashboardRefreshParams
    {
        public Application Application { get; set; }
        public Folder Folder { get; set; }
        public bool SuppressReportDashboardPage { get; set; }
    }
}
