/*
 * One stored certificate, written to the XML store file and keyed by Thumbprint.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates
{
    public class CertificateStoreElement
    {
        public string Thumbprint { get; set; }
        public string RawData { get; set; }
        public string NiceName { get; set; }
    }
}
