/*
 * Checks how the fixed server settings file is read. Each test writes the given XML into the asset
 * folder of a freshly started test device. It then has FixedServerSettingsFactory read the file
 * through an AssetHandler and inspects the result. The fact checks that a file whose switch is on
 * carries every web service attribute through. The theory checks that a missing file, a broken
 * document, a switch other than lowercase "true" or an empty server leaves Available false.
 */
using System.IO;
using DeltaMaster.Android.Settings;
using DeltaMaster.Android.Test;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Tests.Core;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// FixedServerSettingsFactory is internal to 001, which DeltaMasterAndroid.csproj opens to
    /// Tests; it reads FixedServerSettings.xml from the device's assets.
    /// </summary>
    [Collection(StaticsCollection.Name)]
    public class FixedServerSettingsTests
    {
        /// <summary>
        /// Every inline document uses this namespace, so the theory's cases differ only in content
        /// and not in namespace.
        /// </summary>
        private const string Ns = "http://www.pelmerel.de/2014/deltamaster/fixed-server-settings";
        /// <summary>
        /// xUnit builds the class once per test, and Start wipes the device folder, so each test
        /// begins with no asset file.
        /// </summary>
        private readonly object _device = TestDevice.Start();

        private static FixedServerSettings Read(string xml)
        {
            // A null document writes nothing, so the factory meets no file at all; the first
            // theory case relies on this.
            if (xml != null)
                File.WriteAllText(Path.Combine(TestDevice.Assets, "FixedServerSettings.xml"), xml);
            // Start set DeviceStorage.AssetsDir to the same folder the file was written to.
            return FixedServerSettingsFactory.CreateFromFile(new AssetHandler(global::Android.App.Application.Context.Assets));
        }

        [Fact]
        public void SwitchedOnFileGivesTheFixedServer()
        {
            // The boolean attributes come in three casings (True, true, TRUE) and all must read as
            // true, unlike the switch in the theory below, where "True" leaves the fixed server
            // off.
            var settings = Read($"<settings xmlns=\"{Ns}\"><settings setFixedServerUrl=\"true\"/><webService server=\"dm.example.test\" secureConnection=\"True\" "
                + "checkServerCertificate=\"true\" userName=\"anna\" password=\"pw\" sslPinningActive=\"TRUE\" certificateFingerprint=\"AB:CD\"/></settings>");

            // All eight values are compared as one tuple, so a failure shows every field at once.
            Assert.Equal((true, "dm.example.test", true, true, "anna", "pw", true, "AB:CD"),
                (settings.Available, settings.Server, settings.SecureConnection, settings.CheckServerCertificate, settings.UserName, settings.Password, settings.SSLPinningActive, settings.CertificateFingerprint));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<settings xmlns=\"" + Ns + "\"><settings setFixedServerUrl=\"true\"/><webService server=\"x\">")]
        [InlineData("<settings xmlns=\"" + Ns + "\"><settings setFixedServerUrl=\"false\"/><webService server=\"x\"/></settings>")]
        [InlineData("<settings xmlns=\"" + Ns + "\"><settings setFixedServerUrl=\"True\"/><webService server=\"x\"/></settings>")]
        [InlineData("<settings xmlns=\"" + Ns + "\"><settings setFixedServerUrl=\"true\"/><webService server=\"\" userName=\"anna\"/></settings>")]
        public void NoFixedServerWithoutFileSwitchOrServer(string xml)
        {
            // Every case must give false rather than throw, so an unclosed document is reported
            // the same way as a missing one.
            Assert.False(Read(xml).Available);
        }
    }
}
