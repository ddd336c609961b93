/*
 * Gives access to one log file, Log.txt in the LogData folder, whose full path is fixed at
 * construction, and to log scopes seeded from the DeltaMaster scope list. When the file does not
 * exist, reading returns empty text, opening returns null and clearing does nothing.
 */
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;

namespace DeltaMasterApp.Mvx.Core.Services
{
	public class DiagnosticService : IDiagnosticService
	{
		private readonly IFileStore _fileStore;
		private readonly string _logFile;

		public Pelmerel.Mobile.Commons.Core.Logging.LogScopes LogScopes { get; set; }

		public DiagnosticService(IFileStore fileStore)
		{
			_fileStore = fileStore;
			_logFile = fileStore.GetFullPath(FolderType.LogData, "Log.txt");
			LogScopes = new Pelmerel.Mobile.Commons.Core.Logging.LogScopes();
			LogScopes.AddRange(Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes.GetScopes());
		}

		public async System.Threading.Tasks.Task<string> GetLogTextAsync()
		{
			if (!_fileStore.ExistsFile(_logFile))
			{
				return string.Empty;
			}

			var text = await _fileStore.ReadAllTextAsync(_logFile);
			// A null read result becomes empty text, so this method never hands back null.
			return text ?? string.Empty;
		}

		public System.IO.Stream GetLogFileStream()
		{
			if (!_fileStore.ExistsFile(_logFile))
			{
				return null;
			}

			return _fileStore.TryOpenCreateFileStream(_logFile, false);
		}

		public void ClearLog()
		{
			if (!_fileStore.ExistsFile(_logFile))
			{
				return;
			}

			_fileStore.TryDeleteFile(_logFile);
		}
	}
}
