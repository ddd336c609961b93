/*
 * Writes an export document's stream to a file in an "Export" folder of the chosen folder type and
 * returns the written path. The file store comes from the MvvmCross container. Both save methods
 * first rebuild that folder, so saving a document removes any file saved there earlier. They
 * dispose the source stream once copying ends.
 */
using Pelmerel.Mobile.Commons.Core.File;
using MvvmCross;
using System.IO;
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Export
{
	public static class ExportDocumentExtensions
	{
		public static string SaveLocal(this ExportDocument exportDocument, FolderType folderType)
		{
			var fileStore = Mvx.IoCProvider.Resolve<IFileStore>();
			var exportDocumentFilePath = GetExportDocumentFilePath(fileStore, exportDocument, folderType);
			// Disposing the source stream here means a document can be saved only once, because
			// its Stream cannot be read after the save.
			using (exportDocument.Stream)
			using (var exportDocumentFile = fileStore.TryOpenCreateFileStream(exportDocumentFilePath, true))
			{
				exportDocument.Stream.CopyTo(exportDocumentFile);
				exportDocumentFile.Flush();
			}
		    	   
			return exportDocumentFilePath;
		}

		public static async Task<string> SaveLocalAsync(this ExportDocument exportDocument, FolderType folderType)
		{
			var fileStore = Mvx.IoCProvider.Resolve<IFileStore>();
			var exportDocumentFilePath = GetExportDocumentFilePath(fileStore, exportDocument, folderType);
			using (exportDocument.Stream)
            using (var exportDocumentFile = fileStore.TryOpenCreateFileStream(exportDocumentFilePath, true))
			{
				await exportDocument.Stream.CopyToAsync(exportDocumentFile);
				exportDocumentFile.Flush();
			}

			return exportDocumentFilePath;
		}

		private static string GetExportDocumentFilePath(IFileStore fileStore, ExportDocument exportDocument, FolderType folderType)
		{
			// The folder is deleted recursively and then recreated, so it is empty before the new
			// file is written.
			var exportFolderPath = fileStore.GetFullPath(folderType, "Export");
			if (fileStore.ExistsDirectory(exportFolderPath))
			{
				fileStore.TryDeleteDirectory(exportFolderPath, true);
			}
			fileStore.TryCreateDirectory(exportFolderPath);
			// FileName is joined to the folder path as given, e.g. "Report.pdf" gives a path
			// ending in Export/Report.pdf.
			return Path.Combine(exportFolderPath, exportDocument.FileName);
		}
	}
}
