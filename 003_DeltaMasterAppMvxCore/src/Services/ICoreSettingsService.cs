/*
 * Declares storage of server settings, addressed by the int id that Add returns, with a selected
 * entry, XML import, and diagnostics and log scope settings.
 */
using System.Collections.Generic;
using DeltaMasterApp.Mvx.Core.Utils;

namespace DeltaMasterApp.Mvx.Core.Services
{
    public interface ICoreSettingsService
    {
        IEnumerable<ServerSettings> GetAll();
        ServerSettings GetSelected();
        int Add(ServerSettings server);
        void Update(ServerSettings server);
        void Delete(int id);
        /// <summary>
        /// The bool result tells whether settings from the given XML file were applied.
        /// </summary>
        bool ApplyFromXmlSingleSettings(string filePath);

        bool DiagnosticsEnabled();
        void SetDiagnosticsEnabled(bool enabled);

        string GetLogScopes();
        void SetLogScopes(string logScopes);
        void ApplyLogSettings(bool initializing = false);
        void ProvideDBFiles(string suffix = null);
        void Reset();
    }
}
