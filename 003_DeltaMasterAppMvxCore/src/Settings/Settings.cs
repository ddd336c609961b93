/*
 * Holds the active connection settings in memory, filled from the selected entry of a server list,
 * and answers fixed values for the other settings queries. Only the data service mode is
 * persisted, stored as an int through the persister service. ServerCount asks the settings service
 * for all stored servers on each read.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using DeltaMasterApp.Mvx.Core.Common.Utils;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using System.Collections.Generic;
using System.Linq;

namespace DeltaMasterApp.Mvx.Core.Settings
{
	public class Settings : ISettings
	{
		private static readonly string KeyCurrentDataServiceMode = "dataService.currentMode";

		private readonly IPersisterService _persisterService;
		private readonly ICoreSettingsService _settingsService;
		private string _server;
		private bool _secureConnection;
		private bool _checkServerCertificate;
		private string _userName;
		private string _password;
		public bool EnableTestDataService;

		public Settings(IPersisterService persisterService, ICoreSettingsService settingsService)
		{
			_persisterService = persisterService;
			_settingsService = settingsService;
		}

		/// <summary>
		/// A null list changes nothing. If several entries are selected the last one wins, and if
		/// none is, the current values stay.
		/// </summary>
		public void ApplyBundleSettings(IEnumerable<ServerSettings> servers)
		{
			if (servers != null)
			{
				foreach (var item in servers)
				{
					if (item.IsSelected)
					{
						Server = item.Server;
						SecureConnection = item.SecureConnection;
						CheckServerCertificate = item.CheckServerCertificate;
						UserName = item.UserName;
						Password = item.Password;
						AuthenticationMode = item.AuthenticationMode;
						ClientCertificateThumbprint = item.ClientCertificateThumbprint;
						AccessToken = item.AccessToken;
						RefreshToken = item.RefreshToken;
					}
				}
			}
		}

		public bool CheckServerCertificate
		{
			get => _checkServerCertificate;
			set => _checkServerCertificate = value;
		}

		/// <summary>
		/// These members return constants regardless of state, and setting Current has no effect.
		/// </summary>
		public bool ConnectToReport => true;
		public string Current { get => ""; set { } }

		/// <summary>
		/// Persisted as an int; when nothing is stored, Online is returned.
		/// </summary>
		public DataServiceMode CurrentDataServiceMode
		{
			// The stored int is cast back as is, so it should be a value written by the setter
			// below.
			get => (DataServiceMode)_persisterService.IntDataRead(KeyCurrentDataServiceMode, (int)DataServiceMode.Online);
			set => _persisterService.IntDataStore(KeyCurrentDataServiceMode, (int)value);
		}

		public int CurrentInt => 0;

		public int CurrentZeroBased => 0;

		public string FilteredFolder => null;

		public bool IgnoreServerApiVersion => false;

		public AuthenticationMode AuthenticationMode { get; set; }

		public string ClientCertificateThumbprint { get; set; }

		public bool MemoryCacheEnabled => true;

		public string Password
		{
			get => _password;
			set => _password = value;
		}

		public bool ReportPreviewsEnabled => true;

		public bool SecureConnection
		{
			get => _secureConnection;
			set => _secureConnection = value;
		}

		public string Server
		{
			get => _server;
			set => _server = value;
		}

		public string UserName
		{
			get => _userName;
			set => _userName = value;
		}

        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

		/// <summary>
		/// Enumerates a fresh GetAll result on every read.
		/// </summary>
		public int ServerCount => _settingsService.GetAll().Count();

		public void DeletePassword()
		{

		}
	}
}
