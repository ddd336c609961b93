/*
 * Base for server-settings stores: subclasses read, write, add and delete the ServerSettings list,
 * while shared code selects, updates and imports entries. The chosen entry is handed to the
 * IWebService resolved from the IoC container. Update deselects all entries, copies the given
 * values onto the entry with the same id, marks it selected, applies it and stores the list.
 * ApplyFromXmlSingleSettings turns one webService element of a namespaced settings XML file into a
 * new entry passed to Add. Log scopes are reset and then configured from GetLogScopes at
 * construction and again in ApplyLogScopes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using DeltaMasterApp.Mvx.Core.Common.Utils;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace DeltaMasterApp.Mvx.Core.Services
{
	public abstract class BaseSettingsService : ICoreSettingsService
	{
		protected readonly ILogger Logger;
		protected readonly IFileStore FileStore;
		protected readonly ILocalStorage LocalStorage;
		protected readonly IDiagnosticService DiagnosticService;

		private const string XmlNamespace = "http://www.pelmerel.de/2014/deltamaster/mobile-settings";
		private const string ServerString = "server";
		private const string SecureConnectionString = "secureConnection";
		private const string CheckServerCertificateString = "checkServerCertificate";
		private const string AuthenticationModeString = "authenticationMode";
		private const string ClientCertificateThumbprintString = "clientCertificateThumbprint";
		private const string UserNameString = "userName";
		private const string PasswordString = "password";

		/// <summary>
		/// GetLogScopes is an abstract call made from the base constructor, so the override runs
		/// before the derived constructor body has assigned its fields.
		/// </summary>
		protected BaseSettingsService(ILoggerFactory loggerFactory, IFileStore fileStore, ILocalStorage localStorage, IDiagnosticService diagnosticService)
		{
			Logger = loggerFactory.CreateLogger<BaseSettingsService>();
			FileStore = fileStore;
			LocalStorage = localStorage;
			DiagnosticService = diagnosticService;
			DiagnosticService.LogScopes.ResetEnabling();
			DiagnosticService.LogScopes.ConfigureEnabling(GetLogScopes());
		}

		public abstract int Add(ServerSettings server);

		public IEnumerable<ServerSettings> GetAll()
		{
			return ReadItems();
		}

		public ServerSettings GetSelected()
		{
			return ReadItems().FirstOrDefault(s => s.IsSelected);
		}

		public void Update(ServerSettings server)
		{
			// Materialised once so that deselecting, copying and storing all act on the same
			// objects.
			var servers = ReadItems().ToList();
			DeselectAll(servers);

			var serverToUpdate = servers.FirstOrDefault(x => x.Id == server.Id);
			// For an unknown id nothing is applied or stored, so the deselection is never written.
			if (serverToUpdate != null)
			{
				// Copy also takes Id and IsSelected from the argument, but not IsFixedSettings, so
				// the stored entry keeps its own fixed flag; selection is then forced to true.
				serverToUpdate.Copy(server);
				serverToUpdate.IsSelected = true;

				ApplyServerSettings(serverToUpdate);
				StoreItems(servers);
			}
		}

		public abstract void Delete(int id);

		public bool ApplyFromXmlSingleSettings(string filePath)
		{
			// A missing file, unreadable XML, a wrong root or no webService child each return
			// false before Add is called.
			if (!File.Exists(filePath))
			{
				return false;
			}

			XDocument document;
			try
			{
				using (var reader = new StreamReader(filePath))
				{
					document = XDocument.Load(reader);
				}
			}
			catch (Exception)
			{
				return false;
			}

			var rootElement = document.Element(XName.Get("settings", XmlNamespace));
			if (rootElement == null)
			{
				return false;
			}

			// Matched by local name only, so the first webService child in any namespace is used.
			var settingsElement = rootElement.Elements().Where(x => x.Name.LocalName == "webService").FirstOrDefault();
			if (settingsElement == null)
			{
				return false;
			}

			// Defaults come from CreateEmpty. An absent string attribute overwrites its empty
			// default with null, while a missing or unparsable bool or enum attribute keeps the
			// default; for example, secureConnection="yes" leaves it false.
			var settings = ServerSettings.CreateEmpty();
			var serverAttribute = settingsElement.Attribute(ServerString);
			settings.Server = serverAttribute?.Value;

			if (bool.TryParse(settingsElement.Attribute(SecureConnectionString)?.Value, out bool secureConnection))
			{
				settings.SecureConnection = secureConnection;
			}

			if (bool.TryParse(settingsElement.Attribute(CheckServerCertificateString)?.Value, out bool checkServerCertificate))
			{
				settings.CheckServerCertificate = checkServerCertificate;
			}

			var userNameAttribute = settingsElement.Attribute(UserNameString);
			settings.UserName = userNameAttribute?.Value;

			var passwordAttribute = settingsElement.Attribute(PasswordString);
			settings.Password = passwordAttribute?.Value;

			if (Enum.TryParse<AuthenticationMode>(settingsElement.Attribute(AuthenticationModeString)?.Value, out AuthenticationMode authenticationMode))
			{
				settings.AuthenticationMode = authenticationMode;
			}

			var clientCertificateThumbprintAttribute = settingsElement.Attribute(ClientCertificateThumbprintString);
			settings.ClientCertificateThumbprint = clientCertificateThumbprintAttribute?.Value;

			settings.AccessToken = string.Empty;
			settings.RefreshToken = string.Empty;

			// Add's result is discarded; true only reports that the file was parsed into an entry.
			Add(settings);

			return true;
		}

		public abstract bool DiagnosticsEnabled();

		public abstract void SetDiagnosticsEnabled(bool enabled);

		public abstract string GetLogScopes();

		public abstract void SetLogScopes(string logScopes);

		public abstract void ApplyLogSettings(bool initializing = false);

		/// <summary>
		/// Changes the objects in memory only; callers must store them for the change to persist.
		/// </summary>
		protected void DeselectAll(IEnumerable<ServerSettings> servers)
		{
			foreach (var s in servers)
			{
				s.IsSelected = false;
			}
		}

		public abstract void ProvideDBFiles(string suffix = null);

		public abstract void Reset();

		protected abstract IList<ServerSettings> ReadItems();

		protected abstract void StoreItems(IList<ServerSettings> servers);

		/// <summary>
		/// Sends every connection field and both tokens; Id, IsSelected and IsFixedSettings are not
		/// passed on.
		/// </summary>
		protected void ApplyServerSettings(ServerSettings serverSettings)
		{
			var server = serverSettings.Server;
			var secureConnection = serverSettings.SecureConnection;
			var checkServerCertificate = serverSettings.CheckServerCertificate;
			var userName = serverSettings.UserName;
			var password = serverSettings.Password;
			var authenticationMode = serverSettings.AuthenticationMode;
			var clientCertificateThumbprint = serverSettings.ClientCertificateThumbprint;
			var accessToken = serverSettings.AccessToken;
			var refreshToken = serverSettings.RefreshToken;
			MvvmCross.Mvx.IoCProvider.Resolve<IWebService>().ApplySettings(server, secureConnection, checkServerCertificate, userName, password, authenticationMode, clientCertificateThumbprint, accessToken, refreshToken);
		}

		protected void ApplyLogScopes()
		{
			DiagnosticService.LogScopes.ResetEnabling();
			DiagnosticService.LogScopes.ConfigureEnabling(GetLogScopes());
		}
	}
}
