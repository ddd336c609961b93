/*
 * Fakes the export service by returning documents loaded from resources embedded in this assembly,
 * after a two-second delay. Application and folder exports delegate to the report export with zero
 * IDs. All three therefore return the same Report file for a given document type. When
 * ThrowException is set, every call throws an authentication error after the delay instead.
 */
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Export.Test
{
    public class TestExportService : IExportService
	{
		public bool ThrowException { get; set; }

		public Task<ExportDocument> ExportApplication(int applicationID, DocumentType documentType)
		{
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
			{
				throw new AuthenticationFailedException(null);
			}

			// The resource name and file name both come from the extension, e.g. Pdf gives the
			// resource ending in Documents.Report.pdf and the file name Report.pdf.
			return new ExportDocument
			{
				Stream = GetResource($"Pelmerel.Mobile.DeltaMaster.Core.Export.Test.Documents.Report.{GetExtension(documentType)}"),
				FileName = $"Report.{GetExtension(documentType)}"
			};
		}

		private static string GetExtension(DocumentType documentType)
		{
			switch (documentType)
			{
				case DocumentType.Pdf:
					return "pdf";
				case DocumentType.Word:
					return "docx";
				case DocumentType.Excel:
					return "xlsx";
				case DocumentType.PowerPoint:
					return "pptx";
				default:
					// Any document type outside the four mapped ones makes the export throw
					// instead of returning a document.
					throw new System.Exception();
			}
		}

		private static Stream GetResource(string resourceId)
		{
			// GetManifestResourceStream returns null when no embedded resource has that name.
			return typeof(TestExportService).GetTypeInfo().Assembly.GetManifestResourceStream(resourceId);
		}
	}
}
