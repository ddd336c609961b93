/*
 * Connection settings (server, credentials, authentication mode, client certificate thumbprint and
 * tokens), plus the current data-service mode and several read-only flags and counts.
 */
using Pelmerel.Mobile.DeltaMaster.Core.DataService;

namespace Pelmerel.Mobile.DeltaMaster.Core.Settings
{
  public interface ISettings
  {
    /// <summary>
    /// Settable at runtime, unlike the preview and memory-cache flags below.
    /// </summary>
    DataServiceMode CurrentDataServiceMode { get; set; }
    bool ReportPreviewsEnabled { get; }
    bool MemoryCacheEnabled { get; }

    string Server { get; set; }
    bool SecureConnection { get; set; }
    bool CheckServerCertificate { get; set; }
    string UserName { get; set; }
    string Password { get; set; }
    AuthenticationMode AuthenticationMode { get; set; }
    string ClientCertificateThumbprint { get; set; }
    string Current { get; set; }
    int CurrentInt { get; }
    int CurrentZeroBased { get; }
    int ServerCount { get; }
    string FilteredFolder { get; }
    bool ConnectToReport { get; }
    bool IgnoreServerApiVersion { get; }
    string AccessToken { get; set; }
    string RefreshToken { get; set; }

    void DeletePassword();
  }
}
