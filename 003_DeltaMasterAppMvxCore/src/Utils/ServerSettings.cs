/*
 * Describes one server connection, including credentials, authentication mode, client certificate
 * thumbprint and session tokens. ModifiedByUser and UserParamsEqual compare only the user-editable
 * fields, ignoring Id, selection, the fixed flag and tokens. CreateEmpty builds a blank entry;
 * CreateFromFixedSettings builds a selected, fixed entry with Id 1.
 */
using Pelmerel.Mobile.DeltaMaster.Core.Settings;

namespace DeltaMasterApp.Mvx.Core.Utils
{
	public class ServerSettings
	{
		public int Id { get; set; }
		public string Server { get; set; }
		public bool SecureConnection { get; set; }
		public bool CheckServerCertificate { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public bool IsSelected { get; set; }
		public bool IsFixedSettings { get; set; }
		public AuthenticationMode AuthenticationMode { get; set; }
		public string ClientCertificateThumbprint { get; set; }
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }

		public bool ModifiedByUser(ServerSettings formerSettings)
		{
			// An entry that IsEmpty counts as unmodified whatever it is compared with. Otherwise
			// any differing field counts: Server "a" against a former "b" gives true.
			return !IsEmpty(this) && (Server != formerSettings.Server ||
									  SecureConnection != formerSettings.SecureConnection ||
									  CheckServerCertificate != formerSettings.CheckServerCertificate ||
									  UserName != formerSettings.UserName ||
									  Password != formerSettings.Password ||
									  AuthenticationMode != formerSettings.AuthenticationMode ||
									  ClientCertificateThumbprint != formerSettings.ClientCertificateThumbprint
									  );
		}

		public bool UserParamsEqual(ServerSettings settings)
		{
			// Because of the IsEmpty short-circuit, an empty entry counts as equal to any other
			// entry.
			return !ModifiedByUser(settings);
		}

		public void Copy(ServerSettings settings)
		{
			// Copies every property except IsFixedSettings.
			Id = settings.Id;
			Server = settings.Server;
			SecureConnection = settings.SecureConnection;
			CheckServerCertificate = settings.CheckServerCertificate;
			UserName = settings.UserName;
			Password = settings.Password;
			IsSelected = settings.IsSelected;
			AuthenticationMode = settings.AuthenticationMode;
			ClientCertificateThumbprint = settings.ClientCertificateThumbprint;
			AccessToken = settings.AccessToken;
			RefreshToken = settings.RefreshToken;
		}
		/// <summary>
		/// SecureConnection and CheckServerCertificate stay false, so the result satisfies IsEmpty.
		/// </summary>
		public static ServerSettings CreateEmpty() =>
			new ServerSettings
			{
				Server = string.Empty,
				UserName = string.Empty,
				Password = string.Empty,
				Id = -1,
				AuthenticationMode = AuthenticationMode.Standard,
				ClientCertificateThumbprint = string.Empty,
				AccessToken = string.Empty,
				RefreshToken = string.Empty
			};

		/// <summary>
		/// Tokens start empty; the remaining values are taken over from the fixed settings.
		/// </summary>
		public static ServerSettings CreateFromFixedSettings(FixedServerSettings settings) =>
			new ServerSettings
			{
				Id = 1,
				Server = settings.Server,
				SecureConnection = settings.SecureConnection,
				CheckServerCertificate = settings.CheckServerCertificate,
				UserName = settings.UserName,
				Password = settings.Password,
				IsSelected = true,
				IsFixedSettings = true,
				AuthenticationMode = settings.AuthenticationMode,
				ClientCertificateThumbprint = settings.ClientCertificateThumbprint,
				AccessToken = string.Empty,
				RefreshToken = string.Empty
			};

		/// <summary>
		/// AuthenticationMode, Id and the tokens are not checked, so an entry differing only in a
		/// non-Standard mode still counts as empty.
		/// </summary>
		public static bool IsEmpty(ServerSettings server) =>
			string.IsNullOrEmpty(server.Server) &&
			!server.SecureConnection &&
			!server.CheckServerCertificate &&
			string.IsNullOrEmpty(server.UserName) &&
			string.IsNullOrEmpty(server.Password) &&
			string.IsNullOrEmpty(server.ClientCertificateThumbprint);
	}
}
