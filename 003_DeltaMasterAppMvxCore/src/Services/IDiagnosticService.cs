/*
 * Declares access to the app log: its logging scopes, clearing it, and reading it as text or as a
 * stream.
 */
using System.IO;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Logging;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface IDiagnosticService
    {
        LogScopes LogScopes { get; set; }
        void ClearLog();
        Task<string> GetLogTextAsync();
        Stream GetLogFileStream();
    }
}
