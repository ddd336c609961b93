namespace Pelmerel.Mobile.DeltaMaster.Core.Settings
{
    /// <summary>
    /// A server connection fixed by the app's FixedServerSettings.xml asset; Available is true
    /// when it names a server.
    /// </summary>
    public class FixedServerSettings
    {
        public bool Available { get; set; }
        public string Server { get; set; }
        public bool SecureConnection { get; set; }
        public bool CheckServerCertificate { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public AuthenticationMode AuthenticationMode { get; set; }
        public string ClientCertificateThumbprint { get; set; }
        public bool SSLPinningActive { get; set; }
        public string CertificateFingerprint { get; set; }
    }
}
