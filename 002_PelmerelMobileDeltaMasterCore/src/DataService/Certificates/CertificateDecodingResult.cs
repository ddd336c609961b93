/*
 * Outcomes of decoding a certificate file, as returned by TryAddCertificate.
 */
namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates
{
    public enum CertificateDecodingResult
    {
        Ok,
        InvalidFormat,
        InvalidPassword,
        InvalidFormatOnPlatform
    }
}
