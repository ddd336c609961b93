/*
 * Reads FixedServerSettings.xml through the asset handler and turns its webService attributes into
 * a FixedServerSettings object. The result starts with Available false. It stays that way when the
 * asset is missing or unparsable, when the flag is not "true", or when no server is given. The
 * logger is resolved lazily from the MvvmCross IoC container.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Microsoft.Extensions.Logging;
using MvvmCross;
using DeltaMaster.Android.Test;
using System.IO;

namespace DeltaMaster.Android.Settings
{
    internal static class FixedServerSettingsFactory
    {
        /// <summary>
        /// Cached on first successful resolution. It stays null while no ILoggerFactory is
        /// registered.
        /// </summary>
        private static ILogger _logger;

        private static ILogger Logger
        {
            get
            {
                // Resolution is retried on each access until a factory is registered, so early
                // calls do not fix the logger as null for good.
                if (_logger == null && MvvmCross.Mvx.IoCProvider.CanResolve<ILoggerFactory>())
                {
                    _logger = MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger(typeof(FixedServerSettingsFactory));
                }
                return _logger;
            }
        }
        internal static FixedServerSettings CreateFromFile(IAssetHandler assetHandler)
        {
            FixedServerSettings settings = new FixedServerSettings
            {
                Available = false
            };

            var stream = assetHandler.GetAssetAsStream("FixedServerSettings.xml");
            if (stream != null)
            {
                XDocument document;
                using (var streamReader = new StreamReader(stream))
                {
                    try
                    {
                        // Only loading is inside the try, so a malformed file returns the default
                        // settings with Available false.
                        document = XDocument.Load(streamReader);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e, "Error while reading fixed server settings.");
                        return settings;
                    }
                }

                // The root must be named settings in this namespace. Its children are then matched
                // by local name only, so their namespace does not matter.
                var details = document.Element(XName.Get("settings", "http://www.pelmerel.de/2014/deltamaster/fixed-server-settings")).Elements().ToList();

                var set = details.Where(x => x.Name.LocalName == "settings").FirstOrDefault()?.Attribute("setFixedServerUrl");
                // This check is case-sensitive, unlike the other boolean attributes. "True" or
                // "TRUE" stops here and returns Available false.
                if (string.IsNullOrEmpty(set?.Value) || set.Value != "true")
                    return settings;
                var webServiceSetting = details.Where(x => x.Name.LocalName == "webService").FirstOrDefault();

                var server = webServiceSetting.Attribute("server");
                settings.Server = server?.Value;
                var secureConnection = webServiceSetting.Attribute("secureConnection");
                // Missing attributes read as false. Present ones are compared case-insensitively
                // to "true", so "True" gives true and "yes" gives false.
                settings.SecureConnection = secureConnection != null && secureConnection.Value.ToLowerInvariant() == "true";
                var checkServerCertificate = webServiceSetting.Attribute("checkServerCertificate");
                settings.CheckServerCertificate = checkServerCertificate != null && checkServerCertificate.Value.ToLowerInvariant() == "true";
                var userName = webServiceSetting.Attribute("userName");
                settings.UserName = userName?.Value;
                var password = webServiceSetting.Attribute("password");
                settings.Password = password?.Value;
                var sslPinningActive = webServiceSetting.Attribute("sslPinningActive");
                settings.SSLPinningActive = (sslPinningActive != null) && (sslPinningActive.Value.ToLowerInvariant() == "true");
                var certificateFingerprint = webServiceSetting.Attribute("certificateFingerprint");
                settings.CertificateFingerprint = certificateFingerprint?.Value;
                // Available depends only on the server. For example, setFixedServerUrl="true" with
                // server="" returns the filled-in user name and password but Available false.
                settings.Available = !string.IsNullOrEmpty(settings.Server);
            }
            return settings;
        }
    }
}
