/*
 * Keeps an in-memory map of certificates keyed by thumbprint. The constructor loads it from an XML
 * file in the personal folder, and only Save writes it back. Each entry's raw data and display
 * name live in the XML, while its password is stored under the same thumbprint in the key store,
 * so a lookup succeeds only when both sides know the thumbprint. Subclasses supply the decoding of
 * certificate files and the building of X509 certificate objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Security;
using Microsoft.Extensions.Logging;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates
{
    public abstract class CertificateBaseService
    {
        private readonly string _filepath;
        private readonly IKeyStore _keyStore;
        private readonly IFileStore _fileStore;
        private readonly ILogger _logger;

        private const string CertificateStoreXmlName = "CertificateStore";
        private const string CertificateStoreElementXmlName = "CertificateStoreElement";
        private const string ThumbprintXmlName = "Thumbprint";
        private const string NiceNameXmlName = "NiceName";

        protected CertificateBaseService(IFileStore fileStore, IKeyStore keyStore, ILoggerFactory loggerFactory)
        {
            _fileStore = fileStore;
            _keyStore = keyStore;
            _logger = loggerFactory.CreateLogger<CertificateBaseService>();

            // The path is resolved once; a null or blank result aborts construction.
            _filepath = _fileStore.GetFullPath(FolderType.Personal, "CertificatesStorage.xml");
            if (string.IsNullOrWhiteSpace(_filepath))
                throw new ArgumentException(nameof(_filepath));
            if (keyStore == null)
                throw new ArgumentNullException(nameof(keyStore));

            // A missing file leaves the store empty; the file is created by the first Save.
            if (!fileStore.ExistsFile(_filepath))
                return;

            XDocument doc;
            try
            {
                using (var filestream = fileStore.TryOpenCreateFileStream(_filepath, false))
                {
                    doc = XDocument.Load(filestream);
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML is logged and the store starts empty; a later Save then overwrites
                // the file with only the entries added since.
                _logger.LogError(ex, "Error while loading certificate store file.");
                return;
            }
            // Only a root named CertificateStore is read; any other root leaves the store empty.
            var element = doc.Element(CertificateStoreXmlName);
            if (element == null)
                return;

            // Every child of the root is read whatever its element name: thumbprint and nice name
            // come from attributes, and the raw data from the element text.
            foreach (var c in element.Elements())
            {
                var cse = new CertificateStoreElement
                {
                    Thumbprint = c.Attribute(ThumbprintXmlName)?.Value,
                    RawData = c.Value,
                    NiceName = c.Attribute(NiceNameXmlName)?.Value
                };

                // Add throws on a repeated thumbprint, and on a missing Thumbprint attribute
                // because a null key is rejected, so such a file makes the constructor throw.
                _certificatesByThumbprint.Add(cse.Thumbprint, cse);
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this map already exists when the
        /// loading loop fills it.
        /// </summary>
        private readonly Dictionary<string, CertificateStoreElement> _certificatesByThumbprint = new Dictionary<string, CertificateStoreElement>();
        #region persistence

        /// <summary>
        /// Subclasses decode a certificate file with its password and return the thumbprint through
        /// the out parameter.
        /// </summary>
        public abstract CertificateDecodingResult TryAddCertificate(string filename, string password, out string thumbprint);

        /// <summary>
        /// Rebuilds the whole document from the map, so entries removed since loading disappear
        /// from the file. Passwords are not written here; they stay in the key store.
        /// </summary>
        public void Save()
        {
            var doc = new XDocument();
            var element = new XElement(CertificateStoreXmlName);
            foreach (var c in _certificatesByThumbprint.Values)
            {
                var xe = new XElement(CertificateStoreElementXmlName, c.RawData);
                xe.SetAttributeValue(ThumbprintXmlName, c.Thumbprint);
                xe.SetAttributeValue(NiceNameXmlName, c.NiceName);
                element.Add(xe);
            }
            doc.Add(element);

            using (var filestream = _fileStore.TryOpenCreateFileStream(_filepath, true))
            {
                // Truncating first stops trailing bytes of a longer earlier file from remaining
                // after the new document.
                filestream.SetLength(0);
                doc.Save(filestream);
            }
            _logger.LogDebug(doc.ToString());
        }

        #endregion
        #region certificates

        /// <summary>
        /// Overwrites any entry with the same thumbprint. The password goes into the key store at
        /// once, but the file changes only on the next Save.
        /// </summary>
        public void AddCertificate(string thumbprint, string rawData, string password, string niceName)
        {
            _keyStore.AddKey(thumbprint, password);
            var cse = new CertificateStoreElement { Thumbprint = thumbprint, RawData = rawData, NiceName = niceName };
            _certificatesByThumbprint[thumbprint] = cse;
        }

        /// <summary>
        /// Returns true only when both the map and the key store hold the thumbprint; otherwise
        /// both out values are null.
        /// </summary>
        public bool TryGetCertificateByThumbprint(string thumbprint, out string rawData, out string password)
        {
            var storedPassword = _keyStore.GetValue(thumbprint);

            if (!_certificatesByThumbprint.ContainsKey(thumbprint) || storedPassword == null)
            {
                rawData = null;
                password = null;
                return false;
            }

            password = storedPassword;
            rawData = _certificatesByThumbprint[thumbprint].RawData;
            return true;
        }

        public abstract bool TryGetCertificateByThumbprint(string thumbprint, out System.Security.Cryptography.X509Certificates.X509Certificate2 certificate);
        /// <summary>
        /// Returns thumbprint and nice-name pairs in a new list, so later changes to the map do not
        /// show in it.
        /// </summary>
        public IReadOnlyCollection<Tuple<string, string>> GetCertificates()
        {
            return _certificatesByThumbprint.Select(c => new Tuple<string, string>(c.Value.Thumbprint, c.Value.NiceName)).ToList();
        }

        /// <summary>
        /// Unknown thumbprints are ignored. Otherwise the password leaves the key store
        /// immediately, but the file keeps the entry until the next Save.
        /// </summary>
        public void RemoveCertificateByThumbprint(string thumbprint)
        {
            if (!_certificatesByThumbprint.ContainsKey(thumbprint)) return;
            _keyStore.RemoveKey(thumbprint);
            _certificatesByThumbprint.Remove(thumbprint);
        }

        public bool HasCertificate(string thumbprint)
        {
            // A null or blank thumbprint counts as absent without reaching the dictionary, which
            // would throw on a null key.
            return !string.IsNullOrWhiteSpace(thumbprint) && _certificatesByThumbprint.ContainsKey(thumbprint);
        }

        public string GetReadableNameForThumbprint(string thumbprint)
        {
            // Unknown or blank thumbprints give an empty string, never null.
            return HasCertificate(thumbprint) ? _certificatesByThumbprint[thumbprint].NiceName : string.Empty;
        }
        #endregion
    }
}
