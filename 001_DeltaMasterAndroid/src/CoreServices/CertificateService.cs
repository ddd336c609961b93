/*
 * Imports certificate files and rebuilds certificates on top of CertificateBaseService. Import has
 * two stages: the file must be readable and of a known X.509 content type, and then it must open
 * with the given password. An accepted certificate is handed to the base class as Base64 text with
 * its password and a display name, keyed by thumbprint. TryGetCertificateByThumbprint reverses
 * this by decoding the stored text with the stored password.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Security;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Microsoft.Extensions.Logging;

namespace DeltaMaster.Android.CoreServices
{
    public class CertificateService : CertificateBaseService
    {
        public CertificateService(IFileStore fileStore, IKeyStore keyStore, ILoggerFactory loggerFactory)
            : base(fileStore, keyStore, loggerFactory)
        { }

        /// <summary>
        /// Returns InvalidFormat when the file cannot be read or its content type is
        /// unknown, InvalidPassword when the password or data fail to load,
        /// and sets thumbprint only on Ok.
        /// </summary>
        public override CertificateDecodingResult TryAddCertificate(string filename, string password,
            out string thumbprint)
        {
            string base64EncodedCert;
            try
            {
                var bytes = File.ReadAllBytes(filename);
                base64EncodedCert = Convert.ToBase64String(bytes, 0, bytes.Length);
                // The file bytes are Base64-encoded and decoded again, so the bytes that are
                // checked equal the file bytes, and the Base64 string is what gets stored.
                var bytesFromRasterData = Convert.FromBase64String(base64EncodedCert);
                var contentType = X509Certificate2.GetCertContentType(bytesFromRasterData);
                if (contentType == X509ContentType.Unknown)
                {
                    thumbprint = null;
                    return CertificateDecodingResult.InvalidFormat;
                }
            }
            catch (Exception)
            {
                thumbprint = null;
                return CertificateDecodingResult.InvalidFormat;
            }

            try
            {
                // Everything in this block shares one catch, so a wrong password, corrupt data or
                // a failure inside AddCertificate all report InvalidPassword.
                var cert = new X509Certificate2(Convert.FromBase64String(base64EncodedCert), password);
                if (!IsConvertableToSecIdentity(cert))
                {
                    thumbprint = null;
                    return CertificateDecodingResult.InvalidFormatOnPlatform;
                }
                // The display name is the subject's CN value, or the whole subject when no CN part
                // is found.
                AddCertificate(cert.Thumbprint, base64EncodedCert, password,
                    GetCommonNameFromSubject(cert.Subject) ?? cert.Subject);
                thumbprint = cert.Thumbprint;
            }
            catch (Exception)
            {
                thumbprint = null;
                return CertificateDecodingResult.InvalidPassword;
            }
            return CertificateDecodingResult.Ok;
        }

        public override bool TryGetCertificateByThumbprint(string thumbprint,
            out X509Certificate2 certificate)
        {
            // Calls the overload that supplies the stored Base64 text and password; when it
            // returns false, no certificate is built.
            if (!TryGetCertificateByThumbprint(thumbprint, out var base64EncodedCert, out var password))
            {
                certificate = null;
                return false;
            }

            try
            {
                certificate = new X509Certificate2(Convert.FromBase64String(base64EncodedCert), password);
                return true;
            }
            catch (Exception)
            {
                certificate = null;
                return false;
            }
        }

        private static string GetCommonNameFromSubject(string subject)
        {
            // Splits the subject on commas and takes the first part whose trimmed text starts with
            // CN, ignoring case.
            var commonNameSubclause = subject.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(p => p.Trim().StartsWith("CN", StringComparison.OrdinalIgnoreCase));
            if (commonNameSubclause == null)
                return null;
            // Everything after the first '=' is joined without separators and trimmed. For
            // "CN=Report Server, O=Example" the part "CN=Report Server" splits into ["CN", "Report
            // Server"] and yields "Report Server". A value that contains '=' loses those
            // characters, and a part with no '=' is returned whole.
            var splitCommonNameSubclause = commonNameSubclause.Split('=');
            return (splitCommonNameSubclause.Length == 1
                    ? splitCommonNameSubclause[0]
                    : string.Join("", splitCommonNameSubclause.Skip(1)))
                .Trim();
        }

        private static bool IsConvertableToSecIdentity(X509Certificate2 cert)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
