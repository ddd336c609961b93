/*
 * Exports an application, folder or report, addressed by integer IDs, into an ExportDocument of
 * the requested type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
    public interface IExportService
    {
        Task<ExportDocument> ExportApplication(int applicationID,
            DocumentType documentType);
        /// <summary>
        /// Folder and report exports also take element selections; an application export takes
        /// none.
        /// </summary>
        Task<ExportDocument> ExportFolder(int applicationID, int folderID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections);
        Task<ExportDocument> ExportReport(int applicationID, int reportID,
            DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections);
    }
}
