/*
 * Keeps the server list, the diagnostics flag and the log scopes in SecureStorage, blocking on
 * each async call. The server list is stored as JSON. Add and Delete reread and rewrite the whole
 * list each time and pass the resulting selection to ApplyServerSettings. Turning diagnostics on
 * or off clears the log or deletes exported database copies, except during initialization.
 */
using AndroidX.Core.Content;

using global::Android.Content.PM;
using global::Android.Runtime;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;

using DeltaMaster.Android.Test;
using DeltaMaster.Android.Views.Settings;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;

using Microsoft.Extensions.Logging;

using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

using AppContext = global::Android.Content.Context;

namespace DeltaMaster.Android.CoreServices
{
    public class SettingsService : BaseSettingsService
    {
        private const string ServersKey = "servers";

        private const string CodeKey = "code";

        private const string DiagnosticsModeKey = "diagnostics_mode";
        private const string LogScopesKey = "log.scopes";

        public SettingsService(ILoggerFactory loggerFactory, IFileStore fileStore, ILocalStorage localStorage, IDiagnosticService diagnosticService)
            : base(loggerFactory, fileStore, localStorage, diagnosticService)
        {
        }

        /// <summary>
        /// The new server's id is the highest existing id plus 1, or 0 for an empty list. For
        /// example, ids {0, 3, 1} give 4, so ids freed by a delete are not reused.
        /// </summary>
        public override int Add(ServerSettings server)
        {
            IList<ServerSettings> servers = ReadItems();

            DeselectAll(servers);

            int newServerId = 0;
            if (servers.Count > 0)
            {
                ServerSettings last = servers.OrderByDescending(x => x.Id).First();
                if (last != null)
                {
                    newServerId = last.Id + 1;
                }
            }

            // DeselectAll has already run, so the new server is the only selected one.
            server.Id = newServerId;
            server.IsSelected = true;

            servers.Add(server);

            StoreItems(servers);

            ApplyServerSettings(server);
            return server.Id;
        }

        /// <summary>
        /// An unknown id does nothing. Deleting the selected server selects and applies the first
        /// remaining one in stored order, or applies empty settings when none is left. Deleting any
        /// other server leaves the selection unchanged.
        /// </summary>
        public override void Delete(int id)
        {
            IList<ServerSettings> servers = ReadItems();

            ServerSettings server = servers.FirstOrDefault(x => x.Id == id);

            if (server == null)
            {
                return;
            }

            // ToList gives an indexable list for servers[0] below.
            servers = servers.Where(x => x.Id != id).ToList();

            if (server.IsSelected)
            {
                if (servers.Count > 0)
                {
                    servers[0].IsSelected = true;
                    ApplyServerSettings(servers[0]);
                }
                else
                {
                    ApplyServerSettings(ServerSettings.CreateEmpty());
                }
            }

            StoreItems(servers);
        }

        protected override IList<ServerSettings> ReadItems()
        {
            // load the data from encrypted shared preferences
            string json = SecureStorage.GetAsync(ServersKey).Result;
            if (!string.IsNullOrEmpty(json))
            {
                // Stored JSON of "null" deserializes to null, which becomes an empty list.
                return JsonConvert.DeserializeObject<List<ServerSettings>>(json) ?? new List<ServerSettings>();
            }
            var assetHandler = new AssetHandler(global::Android.App.Application.Context.Assets);
            // Only the Development profile seeds from the bundled asset, and it persists the seed so the
            // asset is read once.
            if (Pelmerel.Mobile.DeltaMaster.Core.Utils.BuildConfiguration.Profile == Pelmerel.Mobile.DeltaMaster.Core.Utils.Profile.Development)
            {
                string assetFileServers = assetHandler.GetAssetAsString("test_data/InitServers.json");

                if (!string.IsNullOrEmpty(assetFileServers))
                {
                    List<ServerSettings> assetServers = JsonConvert.DeserializeObject<List<ServerSettings>>(assetFileServers);

                    StoreItems(assetServers);

                    return assetServers;
                }
            }

            // In other profiles, or when the asset is empty, an empty list is returned and nothing
            // is stored.
            return new List<ServerSettings>();
        }

        /// <summary>
        /// The write is waited for, so the next read sees the list and write failures reach the
        /// catch as serialisation errors do.
        /// </summary>
        protected override void StoreItems(IList<ServerSettings> servers)
        {
            try
            {
                string json = JsonConvert.SerializeObject(servers);
                SecureStorage.SetAsync(ServersKey, json).Wait();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error while storing server settings.");
            }
        }

        /// <summary>
        /// The log scopes key is left in place.
        /// </summary>
        public override void Reset()
        {
            SecureStorage.Remove(ServersKey);
            SecureStorage.Remove(CodeKey);
            SecureStorage.Remove(DiagnosticsModeKey);
        }

        public override bool DiagnosticsEnabled()
        {
            // A missing or unparsable value counts as false. TryParse ignores case, so it reads
            // the "True" and "False" written by bool.ToString in SetDiagnosticsEnabled.
            if (bool.TryParse(SecureStorage.GetAsync(DiagnosticsModeKey).Result, out bool enabled))
            {
                return enabled;
            }

            return false;
        }

        public override void SetDiagnosticsEnabled(bool enabled)
        {
            SecureStorage.SetAsync(DiagnosticsModeKey, enabled.ToString()).Wait();
            if (!enabled)
            {
                // The diagnostic log is cleared only when diagnostics is switched off.
                DiagnosticService.ClearLog();
            }

            ApplyLogSettings();
        }

        public override String GetLogScopes()
        {
            // This is null while the value has never been set. After a call to SetLogScopes with
            // null, it reads back as an empty string.
            return SecureStorage.GetAsync(LogScopesKey).Result;
        }

        public override void SetLogScopes(String logScopes)
        {
            if (logScopes == null)
            {
                logScopes = string.Empty;
            }

            SecureStorage.SetAsync(LogScopesKey, logScopes).Wait();
            ApplyLogScopes();
        }

        /// <summary>
        /// With initializing set to true, only the log scopes are applied: no status report is
        /// written and no database copies are deleted.
        /// </summary>
        public override void ApplyLogSettings(bool initializing = false)
        {
            ApplyLogScopes();

            bool lDiagnosticsEnabled = DiagnosticsEnabled();

            if (lDiagnosticsEnabled && !initializing)
            {
                LogStatusReport();
            }

            if (!lDiagnosticsEnabled && !initializing)
            {
                DeleteDBFiles();
            }
        }

        private void DeleteDBFiles()
        {
            // Without read-storage permission the deletion is skipped silently, and no permission
            // is requested.
            if (ContextCompat.CheckSelfPermission(ActivityHelper.GetTopActivity(), global::Android.Manifest.Permission.ReadExternalStorage) == Permission.Denied)
            {
                return;
            }

            // The pattern matches the copies that ProvideDBFiles writes, such as
            // LocalStorage-x.db, and also names that continue past .db, such as
            // LocalStorage-x.db-wal.
            var files = FileStore.GetFiles(FileStore.GetFullPath(FolderType.InternetCache, ""), "LocalStorage-*.db*");
            foreach (var file in files)
            {
                FileStore.TryDeleteFile(file);
            }
        }

        public void LogStatusReport()
        {
            Logger.LogDebug(Pelmerel.Mobile.DeltaMaster.Core.Utils.Strings.StringManager.GetDiagnosticsString());

            new Pelmerel.Mobile.Commons.Core.Logging.LogScopes().LogStatus();

            var dataService = Mvx.IoCProvider.Resolve<Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService>();
            if (dataService != null)
            {
                // Local storage statistics are logged only when a DataService resolves to a
                // non-null value.
                LocalStorage.LogStatistics();
            }
        }

        public override void ProvideDBFiles(string suffix = null)
        {
            // Without permission, the request goes through the last fragment of the top activity,
            // using the diagnostics settings request code. The method then throws either way, so
            // the caller must try again once permission is granted.
            if (ContextCompat.CheckSelfPermission(ActivityHelper.GetTopActivity(), global::Android.Manifest.Permission.ReadExternalStorage) == Permission.Denied)
            {
                if (ActivityHelper.GetTopActivity() is AndroidX.Fragment.App.FragmentActivity activity)
                {
                    activity.SupportFragmentManager.Fragments.Last().RequestPermissions(new String[] { global::Android.Manifest.Permission.ReadExternalStorage }, DiagnosticsSettingsFragment.ExternalStorageRequestCode);
                }

                throw new UnauthorizedAccessException("Missing permissions");
            }

            // The default suffix is the local time down to the second, so names sort by when they
            // were created.
            suffix = suffix ?? $"{DateTime.Now:yyyy-MM-dd-HH-mm-ss}";

            // The copy goes to the internet cache folder, with the same name prefix that
            // DeleteDBFiles looks for.
            LocalStorage.ProvideDBFiles(FileStore.GetFullPath(FolderType.InternetCache, $"LocalStorage-{suffix}.db"));
        }
    }
}
