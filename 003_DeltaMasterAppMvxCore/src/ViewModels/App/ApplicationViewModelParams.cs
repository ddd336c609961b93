/*
 * Plain holder for three integer identifiers: an application, a report and a folder.
 */
using System;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App
{
    public class ApplicationViewModelParams
    {
        public int ApplicationId { get; set; }

        public int ReportId { get; set; }

        public int FolderId { get; set; }
    }
}
