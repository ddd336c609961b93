/*
 * Export service that waits two seconds and then either throws AuthenticationFailedException or
 * opens a sample document from a relative path chosen by document type. Application and folder
 * exports forward to ExportReport with zero IDs, so all three return the same file for a given
 * type.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;

namespace DeltaMaster.Android.Test
{
    public class TestExportService : IExportService
    {
        /// <summary>
        /// When true, every export fails after the delay instead of opening a file.
        /// </summary>
        public bool ThrowException
        {
            get;
            set;
        }

        public Task<ExportDocument> ExportApplication(int applicationID, DocumentType documentType)
        {
            // Passes an empty selection list, because application exports have none.
            return ExportReport(0, 0, documentType, new List<ElementSelection>());
        }

        public Task<ExportDocument> ExportFolder(int applicationID, int folderID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            return ExportReport(0, 0, documentType, elementSelections);
        }

        public async Task<ExportDocument> ExportReport(int applicationID, int reportID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            await Task.Delay(2000);
            if (ThrowException)
                throw new AuthenticationFailedException(null);
            return new ExportDocument
            {
                Stream = new FileStream("src/Export.Test/Documents/Report." + GetExtension(documentType), FileMode.Open, FileAccess.Read),
                FileName = "Report." + GetExtension(documentType)
            };
        }

        /// <summary>
        /// GetExtension runs before the FileStream is constructed, so an unknown type throws before
        /// any file is opened.
        /// </summary>
        private static string GetExtension(DocumentType documentType)
        {
            switch (documentType)
            {
                case DocumentType.Pdf:
                    return "pdf";
                case DocumentType.Excel:
                    return "xlsx";
                case DocumentType.Word:
                    return "docx";
                case DocumentType.PowerPoint:
                    return "pptx";
                default:
                    throw new System.Exception();
            }
        }
    }
}
