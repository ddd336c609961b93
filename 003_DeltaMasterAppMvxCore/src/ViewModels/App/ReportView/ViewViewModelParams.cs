using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
    /// <summary>
    /// Opens the view screen on the selection at Index, for a report or the selected folder.
    /// </summary>
    public class ViewViewModelParams
    {
        public string Header { get; set; }
        public int Index { get; set; }
        public bool IsFolderSelected { get; set; }
        public ReportID ReportId { get; set; }
    }
}
