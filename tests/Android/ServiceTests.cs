/*
 * Tests Android-side services against a device kept in a temporary folder. TestDevice.Start
 * deletes and recreates that folder, points HOME, DeviceStorage and a new MvvmCross container at
 * it, and each test class calls it from a field initialiser, so every test begins on an empty
 * device. All classes share StaticsCollection, so xUnit runs them one after another, which the
 * process-wide HOME, DeviceStorage and Mvx.IoCProvider need. The tests cover file store paths and
 * file operations, refusal of foreign settings XML, the code lock timeout, and the import and
 * reload of PKCS#12 certificates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Android.Runtime;
using DeltaMaster.Android.CoreServices;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.IoC;
using Pelmerel.Mobile.Commons.Core.File;
using Pelmerel.Mobile.Commons.Core.Logging;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Certificates;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Tests.Core;
using Xunit;

namespace Tests.Droid
{
    /// <summary>
    /// The stand-in device of this test process: its data folder is also HOME, so 001's
    /// FileStoreAndroid, which reads the Personal folder (HOME/Documents) once per process, keeps
    /// its files there. It is the folder tests/Jobs/JobHost gives the host, so both agree on it.
    /// </summary>
    public static class TestDevice
    {
        /// <summary>
        /// The process id in the name keeps concurrent test processes apart, and the value stays
        /// fixed for the life of the process.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "dm-tests-" + Environment.ProcessId);
        /// <summary>
        /// Assets lies inside Folder, so deleting Folder removes the assets as well.
        /// </summary>
        public static readonly string Assets = Path.Combine(Folder, "test-assets");

        static TestDevice()
        {
            // The delete is recursive because tests leave files and subfolders behind; the Exists
            // check avoids an exception when the folder was never created.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (Directory.Exists(Folder))
                    Directory.Delete(Folder, true);
            };
        }

        /// <summary>
        /// A first start: an empty device with no assets, and a new container with logging and a
        /// web service that records the settings applied to it.
        /// </summary>
        public static Fake<IWebService> Start()
        {
            // Deleting first gives every start an empty device, whatever the previous test left in
            // it.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            // Documents is created up front so that the Personal folder exists on every start.
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            Directory.CreateDirectory(Assets);
            // HOME is set again on every start; since Folder never changes within the process, a
            // value read once per process still points here.
            Environment.SetEnvironmentVariable("HOME", Folder);
            DeviceStorage.DataDir = Folder;
            DeviceStorage.AssetsDir = Assets;
            // A new container replaces the global provider, so registrations made for an earlier
            // test do not reach this one.
            var ioc = new MvxIoCContainer();
            Mvx.IoCProvider = ioc;
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            // The out value, of type Fake<IWebService>, is what Start returns so callers can
            // inspect the calls made to the web service.
            ioc.RegisterSingleton(Fake<IWebService>.Create(out var webService));
            return webService;
        }
    }

    [Collection(StaticsCollection.Name)]
    public class FileStoreTests
    {
        /// <summary>
        /// Field initialisers run in textual order, so the device is reset before the store below
        /// is built.
        /// </summary>
        private readonly object _device = TestDevice.Start();
        private readonly FileStoreAndroid _store = new FileStoreAndroid();

        [Fact]
        public void LogsLieInThePrivateFilesFolderAndCacheInTheCacheFolder()
        {
            var personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Personal lies under Folder because HOME was pointed there.
            Assert.StartsWith(TestDevice.Folder, personal);
            Assert.Equal(Path.Combine(personal, "a.db"), _store.GetFullPath(FolderType.Personal, "a.db"));
            // Log files go one Documents level deeper than the Personal folder itself.
            Assert.Equal(Path.Combine(personal, "Documents", "log.txt"), _store.GetFullPath(FolderType.LogData, "log.txt"));
            // An empty file name yields the logging folder itself.
            Assert.Equal(FileStoreAndroid.LoggingPath, _store.GetFullPath(FolderType.LogData, ""));
            // The cache sits under the device data folder and not under the Personal folder.
            Assert.Equal(Path.Combine(TestDevice.Folder, "cache", "p.png"), _store.GetFullPath(FolderType.InternetCache, "p.png"));
        }

        [Fact]
        public async Task WrittenFilesReadBackAndListWithTheirFullPaths()
        {
            var folder = _store.GetFullPath(FolderType.InternetCache, "write");
            Assert.True(_store.TryCreateDirectory(folder));
            // A second create of an existing folder still reports true.
            Assert.True(_store.TryCreateDirectory(folder));
            var file = Path.Combine(folder, "a.txt");
            using (var writer = new StreamWriter(_store.TryOpenCreateFileStream(file, true)))
                writer.Write("hello world");
            File.WriteAllText(Path.Combine(folder, "b.db"), "");

            Assert.Equal("hello world", await _store.ReadAllTextAsync(file));
            // The 11 ASCII characters become 11 bytes, because StreamWriter writes UTF-8 without a
            // byte order mark.
            Assert.Equal(11, _store.GetSizeInBytes(file));
            using (var writer = new StreamWriter(_store.TryOpenCreateFileStream(file, true)))
                writer.Write("hello");
            // Reading "hello" and not "hello world" shows that reopening an existing file empties
            // it before writing.
            Assert.Equal("hello", await _store.ReadAllTextAsync(file));
            // The pattern leaves out b.db, and the result holds full paths.
            Assert.Equal(new[] { file }, _store.GetFiles(folder, "*.txt"));
            // A missing file gives null text and size 0 instead of an exception.
            Assert.Null(await _store.ReadAllTextAsync(Path.Combine(folder, "missing.txt")));
            Assert.Equal(0, _store.GetSizeInBytes(Path.Combine(folder, "missing.txt")));
            // Missing parent folders are not created; the open fails with null.
            Assert.Null(_store.TryOpenCreateFileStream(Path.Combine(folder, "no", "such", "dir.txt"), true));
        }

        [Fact]
        public void CopyAndDeleteReportWhatIsMissingOrInTheWay()
        {
            var folder = _store.GetFullPath(FolderType.InternetCache, "copy");
            _store.TryCreateDirectory(folder);
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            File.WriteAllText(a, "new");
            File.WriteAllText(b, "old");

            // Without overwrite an existing target blocks the copy and keeps its content.
            Assert.False(_store.TryCopy(a, b, false));
            Assert.Equal("old", File.ReadAllText(b));
            Assert.True(_store.TryCopy(a, b, true));
            Assert.Equal("new", File.ReadAllText(b));
            // A missing source fails even with overwrite allowed.
            Assert.False(_store.TryCopy(Path.Combine(folder, "missing.txt"), b, true));

            Assert.True(_store.TryDeleteFile(b));
            // Deleting a file that is already gone reports false.
            Assert.False(_store.TryDeleteFile(b));
            // A non-recursive delete refuses a folder that still holds a.txt and leaves the file
            // in place.
            Assert.False(_store.TryDeleteDirectory(folder, false));
            Assert.True(_store.ExistsFile(a));
            Assert.True(_store.TryDeleteDirectory(folder, true));
            // Deleting a folder that no longer exists reports false.
            Assert.False(_store.TryDeleteDirectory(folder, true));
        }
    }

    [Collection(StaticsCollection.Name)]
    public class SettingsServiceTests
    {
        private const string Ns = "http://www.pelmerel.de/2014/deltamaster/mobile-settings";
        private readonly object _device = TestDevice.Start();
        /// <summary>
        /// The diagnostic fake answers the get_LogScopes getter with a new LogScopes, and every
        /// other member gets the handler's null.
        /// </summary>
        private readonly SettingsService _settings = new SettingsService(NullLoggerFactory.Instance, Fake<IFileStore>.Create(out _),
            Fake<ILocalStorage>.Create(out _), Fake<IDiagnosticService>.Create(out _, (member, args) => member == "get_LogScopes" ? new LogScopes() : null));

        /// <summary>
        /// The cases are, in order: no file, a foreign namespace, a wrong root name, and the right
        /// root with an unknown child.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("<settings xmlns=\"http://example.test/other\"><webService server=\"x\"/></settings>")]
        [InlineData("<mobile xmlns=\"" + Ns + "\"><webService server=\"x\"/></mobile>")]
        [InlineData("<settings xmlns=\"" + Ns + "\"><database server=\"x\"/></settings>")]
        public void DocumentsNotInTheSettingsShapeAreRefused(string xml)
        {
            var file = Path.Combine(TestDevice.Folder, "refused.dmsettings");
            // File.Delete does not throw on a missing file, so the null case reads a file that
            // does not exist.
            File.Delete(file);
            if (xml != null)
                File.WriteAllText(file, xml);

            // A refusal must also store nothing, which GetAll checks.
            Assert.False(_settings.ApplyFromXmlSingleSettings(file));
            Assert.Empty(_settings.GetAll());
        }
    }

    [Collection(StaticsCollection.Name)]
    public class CodeLockServiceTests
    {
        private readonly object _device = TestDevice.Start();
        private readonly CodeLockService _codeLock = new CodeLockService();

        [Fact]
        public void UnlockLastsThreeMinutesFromTheLastActivity()
        {
            // The private timestamp is a DateTime?, so every value set below is cast to that type.
            var lastActivity = typeof(CodeLockService).GetField("_lastActivityTimestamp", BindingFlags.NonPublic | BindingFlags.Instance);
            // A new service with no activity yet counts as timed out.
            Assert.True(_codeLock.HasTimedOut());
            _codeLock.RenewTimeout();
            Assert.False(_codeLock.HasTimedOut());

            // 3 minutes minus 5 seconds ago is still inside the window.
            lastActivity.SetValue(_codeLock, (DateTime?)DateTime.UtcNow.AddMinutes(-3).AddSeconds(5));
            Assert.False(_codeLock.HasTimedOut());
            // 3 minutes and 1 second ago is outside the window.
            lastActivity.SetValue(_codeLock, (DateTime?)DateTime.UtcNow.AddMinutes(-3).AddSeconds(-1));
            Assert.True(_codeLock.HasTimedOut());
            // A timestamp one minute in the future also counts as timed out.
            lastActivity.SetValue(_codeLock, (DateTime?)DateTime.UtcNow.AddMinutes(1));
            Assert.True(_codeLock.HasTimedOut());
        }
    }

    [Collection(StaticsCollection.Name)]
    public class CertificateServiceTests
    {
        private const string Password = "s3cret";
        private readonly object _device = TestDevice.Start();

        /// <summary>
        /// Each call builds a new service over the device folder, so a second instance sees only
        /// what Save wrote to disk.
        /// </summary>
        private static CertificateService NewCertificateService() => new CertificateService(new FileStoreAndroid(), new KeyStore(), NullLoggerFactory.Instance);

        /// <summary>A self-signed client certificate with its private key, as a PKCS#12 file.</summary>
        private static (string File, string Thumbprint) Pkcs12(string subject)
        {
            // A P-256 key keeps key creation fast; the key is disposed when the method returns.
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            // Validity starts a day in the past, so small clock differences cannot make the
            // certificate not yet valid.
            using var certificate = new CertificateRequest(subject, key, HashAlgorithmName.SHA256).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            // A random name keeps several files in one test from overwriting each other.
            var file = Path.Combine(TestDevice.Folder, Guid.NewGuid() + ".p12");
            // The certificate from CreateSelfSigned carries its private key, so the
            // password-protected PKCS#12 export includes it.
            File.WriteAllBytes(file, certificate.Export(X509ContentType.Pkcs12, Password));
            return (file, certificate.Thumbprint);
        }

        [Fact]
        public void Pkcs12FileDecodesOnlyWithItsPassword()
        {
            var service = NewCertificateService();
            var (file, thumbprint) = Pkcs12("CN=Anna Client, O=Example");
            var (noCommonName, otherThumbprint) = Pkcs12("O=Example, C=DE");
            var notACertificate = Path.Combine(TestDevice.Folder, "notes.p12");
            File.WriteAllText(notACertificate, "no certificate");

            // A wrong password adds nothing, which the empty list checks.
            Assert.Equal(CertificateDecodingResult.InvalidPassword, service.TryAddCertificate(file, "wrong", out var none));
            Assert.Empty(service.GetCertificates());
            // Content that is not a certificate and a missing file are both reported as
            // InvalidFormat.
            Assert.Equal(CertificateDecodingResult.InvalidFormat, service.TryAddCertificate(notACertificate, Password, out none));
            Assert.Equal(CertificateDecodingResult.InvalidFormat, service.TryAddCertificate(Path.Combine(TestDevice.Folder, "missing.p12"), Password, out none));

            Assert.Equal(CertificateDecodingResult.Ok, service.TryAddCertificate(file, Password, out var added));
            Assert.Equal(thumbprint, added);
            // With a common name in the subject, the readable name is that common name alone.
            Assert.Equal("Anna Client", service.GetReadableNameForThumbprint(thumbprint));
            Assert.Equal(CertificateDecodingResult.Ok, service.TryAddCertificate(noCommonName, Password, out _));
            // Without a common name, the readable name falls back to the whole subject.
            Assert.Equal("O=Example, C=DE", service.GetReadableNameForThumbprint(otherThumbprint));
        }

        [Fact]
        public void SavedCertificateLoadsWithItsPrivateKeyAfterARestart()
        {
            var service = NewCertificateService();
            var (file, thumbprint) = Pkcs12("CN=Anna Client");
            service.TryAddCertificate(file, Password, out _);
            service.Save();
            // Deleting the source file means the restarted service can only load what Save wrote.
            File.Delete(file);

            var restarted = NewCertificateService();
            Assert.True(restarted.TryGetCertificateByThumbprint(thumbprint, out X509Certificate2 certificate));
            Assert.Equal(thumbprint, certificate.Thumbprint);
            // The private key has to survive the save and reload, not just the public certificate.
            Assert.True(certificate.HasPrivateKey);
            // An unknown thumbprint gives false.
            Assert.False(restarted.TryGetCertificateByThumbprint("00FF", out certificate));
        }
    }
}
