/*
 * Declares async access to report views by ReportID, current or reloaded, selecting a report,
 * applying its view, clearing loaded data, and reading folder views.
 */
namespace DeltaMasterApp.Mvx.Core.Services
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
    using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

    /// <summary>
    /// Responsible to update the web view with a new report.
    /// </summary>
    public interface IViewLoader
    {
        Task<View> GetCurrentViewAsync(ReportID reportId);
        Task<View> ReloadAndGetCurrentViewAsync(ReportID reportId);
        Task SelectReportAsync(ReportID reportId);
        Task ApplyViewAsync();
        void ClearData();

        Task<View> GetFolderView(FolderID id);

        /// <summary>
        /// Applies the given element selections to the folder's view and returns the resulting
        /// FolderUpdates.
        /// </summary>
        Task<FolderUpdates> ApplyFolderView(FolderID id, IReadOnlyCollection<ElementSelection> elementSelections);
    }
}
