/*
 * Tests the core data layer in three parts. The first checks how typed IDs pack into a single
 * 64-bit number. The second checks how a web service tests the server's API version before other
 * calls, and how it turns a database-credentials result into an exception. The third checks how
 * the data-service chain caches bundles and switches between online and offline mode. The API
 * tests drive a WebServiceBase subclass whose transport records each call's last path segment and
 * arguments. The chain test uses CoreEnvironment, whose source lists every ID it is asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.LocalStorage;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Session;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Xunit;
using Application = Pelmerel.Mobile.DeltaMaster.Core.Model.Application.Application;

namespace Tests.Core
{
    public class StoredIdTests
    {
        [Fact]
        public void StoredNumberKeepsTypeAndBasicNumberAndEqualsTheTypedID()
        {
            var report = new ID(new ReportID(2, 5), ObjectType.ReportDetails);
            // The object type sits in the upper 32 bits (8 here, for ReportDetails), and the lower
            // bits hold 131077, which is 2 × 65536 + 5 for ReportID(2, 5).
            Assert.Equal((8L << 32) | 131077, report.AsNumber());
            // NumericID takes the type and the basic number back out of that long value, without
            // knowing the typed ID class.
            var decoded = new NumericID(report.AsNumber());
            Assert.Equal("ReportDetails 131077", $"{decoded.ObjectType} {decoded.BasicID.AsNumber()}");
            // Equality must hold in both directions between the numeric and the typed form.
            Assert.True(decoded.Equals(report) && report.Equals(decoded));

            // The placeholder root folder has negative numbers, which must not spill into the type.
            var root = new NumericID(new ID(new FolderID(-1, -1), ObjectType.Folder).AsNumber());
            // The type still reads Folder, and the basic number equals the folder's own number.
            Assert.Equal($"Folder {new FolderID(-1, -1).AsNumber()}", $"{root.ObjectType} {root.BasicID.AsNumber()}");
            // IDs of different object types are not equal.
            Assert.False(new NumericID(ApplicationTreeID.ID.AsNumber()).Equals(new ID(new ApplicationID(0), ObjectType.Application)));
        }
    }

    public class ApiCompatibilityTests
    {
        /// <summary>
        /// A web service whose server answers GetApiVersion with Version and every other call with
        /// an empty body (the method LoginRequired with a request for database credentials),
        /// checking prerequisites first as the platform service does.
        /// </summary>
        private class VersionServer : WebServiceBase
        {
            /// <summary>
            /// Version is the answer to GetApiVersion. LoginRequired names the method, by last path
            /// segment, that answers DatabaseCredentialsRequired; null means none does.
            /// </summary>
            public string Version, LoginRequired;
            /// <summary>
            /// A call is recorded only after CheckPrerequisites returns, so calls it rejects never
            /// appear here.
            /// </summary>
            public readonly List<(string Path, NameValueCollectionCore Arguments)> Requests = new List<(string, NameValueCollectionCore)>();

            public VersionServer(string version) : base(NullLoggerFactory.Instance)
            {
                Version = version;
                Server = "host";
                Credential = new Credential("user", "secret");
                // The new model is not kept here; the later DeviceID assertion reads it back
                // through service.SessionBasedModel.
                new SessionBasedModel(this, null, NullLoggerFactory.Instance);
            }

            /// <summary>
            /// Servers below 2.4 are rejected as too old.
            /// </summary>
            protected override ApiVersion MinSupportedServiceVersion => new ApiVersion(2, 4);
            protected override string AppType => "android";

            protected override async Task<Tuple<RequestResult, Stream>> CallMobileWebServiceAsync(SessionType sessionType, string path, bool expectResponseContent, NameValueCollectionCore arguments, string postContent, bool checkApi = true, string contentType = "application/xml")
            {
                // The prerequisite check runs first, just as in the platform service, so a version
                // check it triggers is itself recorded as a request.
                await CheckPrerequisites(checkApi);
                Requests.Add((path.Split('/').Last(), arguments));
                // Only the version call gets a body; every other call answers with an empty
                // stream.
                var body = path.EndsWith("/GetApiVersion") ? $"<api-version version=\"{Version}\"/>" : "";
                var result = path.EndsWith("/" + LoginRequired) ? RequestResult.DatabaseCredentialsRequired : RequestResult.Ok;
                return Tuple.Create(result, (Stream)new MemoryStream(Encoding.UTF8.GetBytes(body)));
            }

            /// <summary>
            /// The transport members below are stubbed out, either doing nothing or throwing,
            /// because these tests go only through CallMobileWebServiceAsync.
            /// </summary>
            protected override void CreateClients() { }
            protected override void CancelPendingRequests() { }
            protected override Task<HttpResponseMessage> GenericAjaxCall(string relativeUrl, string httpMethod, byte[] postData, NameValueCollectionCore arguments) => throw new NotSupportedException();
            protected override Task<Tuple<RequestResult, ExportDocument>> Export(SessionType sessionType, NameValueCollectionCore arguments, byte[] postData) => throw new NotSupportedException();
            protected override Task<HttpResponseMessage> CallWebServiceAsync(string method, byte[] postData, NameValueCollectionCore arguments) => throw new NotSupportedException();
            protected override bool HasClientCertificate() => false;
            protected override bool IsNetworkAvailable() => true;
            protected override void UpdateClientCertificate(string thumbprint) { }
            protected override void UpdateClientHandlerTimeouts(TimeSpan timeout) { }
            protected override void SaveAccessToken() { }
        }

        [Fact]
        public async Task ServerOutsideTheSupportedRangeIsRejectedUntilACheckPasses()
        {
            var service = new VersionServer("2.3");
            // 2.3 is below the minimum of 2.4, so the app is incompatible downwards.
            Assert.Equal(ApiIncompatibleException.Direction.Downwards, (await Assert.ThrowsAsync<ApiIncompatibleException>(() => service.OpenSession())).AppIncompatibilityDirection);
            service.Version = "5.0";
            // 5.0 is above the supported range, so the direction flips to upwards.
            Assert.Equal(ApiIncompatibleException.Direction.Upwards, (await Assert.ThrowsAsync<ApiIncompatibleException>(() => service.OpenSession())).AppIncompatibilityDirection);
            // The version call itself now asks for database credentials, which surfaces as
            // NoDatabaseCredentialException.
            service.LoginRequired = "GetApiVersion";
            await Assert.ThrowsAsync<NoDatabaseCredentialException>(() => service.OpenSession());
            service.LoginRequired = null;
            // 2.10 is above the minimum 2.4 but below 4.0, where OpenSession starts to be sent.
            service.Version = "2.10";
            await service.OpenSession();
            // There are four version calls, one per attempt, because a failed check is not
            // remembered. The successful check at 2.10 sends no OpenSession.
            Assert.Equal(new[] { "GetApiVersion", "GetApiVersion", "GetApiVersion", "GetApiVersion" }, service.Requests.Select(request => request.Path));
        }

        [Fact]
        public async Task IndicatorPollsAskedForDatabaseCredentialsFail_AndQuickReEnablingKeepsTheSession()
        {
            var service = new VersionServer("4.1");
            await service.OpenSession();
            service.LoginRequired = "FinishGetApplicationIndicator";
            // The application indicator call is not public, so it is reached by reflection. Its
            // finishing call now asks for credentials.
            var applicationIndicator = typeof(WebServiceBase).GetMethod("GetApplicationIndicatorAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            await Assert.ThrowsAsync<NoDatabaseCredentialException>(() => (Task<ApplicationIndicator>)applicationIndicator.Invoke(service, new object[] { new ApplicationID(1) }));
            service.LoginRequired = "GetReportIndicatorsUpdate";
            // The report indicator poll fails the same way when its update call asks for
            // credentials.
            await Assert.ThrowsAsync<NoDatabaseCredentialException>(() => service.GetReportIndicators(1));

            // Enabled again within the three seconds before the Disconnect, the service keeps its session.
            var disabling = service.SetDisabled(true);
            await service.SetDisabled(false);
            // The disabling task is awaited only after re-enabling, so its pending Disconnect is
            // skipped.
            await disabling;
            Assert.DoesNotContain("Disconnect", service.Requests.Select(request => request.Path));
        }

        [Fact]
        public async Task CheckedVersionDecidesClientInfoAndIsNotAskedAgain()
        {
            var service = new VersionServer("4.1");
            await service.OpenSession();
            // The second OpenSession reuses the checked version, so GetApiVersion is sent only
            // once.
            await service.OpenSession();

            Assert.Equal(new[] { "GetApiVersion", "OpenSession", "OpenSession" }, service.Requests.Select(request => request.Path));
            var (versionCall, openSession) = (service.Requests[0].Arguments, service.Requests[1].Arguments);
            // The version call identifies the client with ct and the session model's device ID.
            Assert.Equal("ios " + service.SessionBasedModel.DeviceID, versionCall["ct"] + " " + versionCall["deviceID"]);
            // OpenSession sends clienttype "app" and apptype from AppType, and leaves out ct.
            Assert.Equal("app android", openSession["clienttype"] + " " + openSession["apptype"]);
            Assert.False(openSession.ContainsKey("ct"));
        }
    }

    /// <summary>
    /// Shares the IoC and settings statics with the other classes in StaticsCollection, so they run
    /// one after another.
    /// </summary>
    [Collection(StaticsCollection.Name)]
    public class DataServiceTests
    {
        private static readonly ID TreeID = ApplicationTreeID.ID;
        private static readonly ID SalesDetails = new ID(new ApplicationID(1), ObjectType.ApplicationDetails);
        private static readonly ID RevenueDetails = new ID(new ReportID(1, 3), ObjectType.ReportDetails);

        /// <summary>
        /// The server holds the applications Sales (1) and Costs (2); Sales has a report at the top
        /// and one in a folder.
        /// </summary>
        private static void Serve(CoreEnvironment environment) => environment.Source.Serve = id => id.ObjectType switch
        {
            ObjectType.ApplicationTree => new ApplicationTreeSerializer().DeserializeTyped(new StringReader($"""
                <application-tree {Xml.Ns}><application-group id="1" title="All"><application id="1" title="Sales"/><application id="2" title="Costs"/></application-group></application-tree>
                """)),
            ObjectType.ApplicationDetails => new ApplicationDetailsSerializer().DeserializeTyped(new StringReader($"""
                <application-details {Xml.Ns} id="1"><report id="4" title="Overview" index="0" is-pre-calculated="false"/>
                <report-folder id="2" title="Folder"><report id="3" title="Revenue" index="1" is-pre-calculated="false"/></report-folder></application-details>
                """)),
            ObjectType.ApplicationIndicator => new ApplicationIndicator { HasResult = true, FormattedValue = "12 M" },
            ObjectType.ReportDetails => new ReportDetails($"<html>report {((ReportID)id.BasicID).RelativeReportID}</html>"),
            _ => (IBundle)null
        };

        /// <summary>
        /// Goes through the full data-service chain, so any caching layer sits between the test and
        /// Source.
        /// </summary>
        private static Task<IBundle> Get(CoreEnvironment environment, ID id) => environment.DataService.GetObjectBundleByIDAsync(id);

        [Fact]
        public async Task OnlineChainCachesAllButReportsAndOfflineChainEndsInAnEmptyTree()
        {
            using var environment = new CoreEnvironment();
            Serve(environment);
            // Asks for the tree twice and the report details twice.
            foreach (var id in new[] { TreeID, TreeID, RevenueDetails, RevenueDetails })
                await Get(environment, id);
            // Only one tree request reaches the source, so the tree was cached. Report details are
            // fetched every time.
            Assert.Equal(new[] { TreeID, RevenueDetails, RevenueDetails }, environment.Source.Requests);
            DataServiceModeChangedEventArgs changed = null;
            // Subscribes before switching, so the event raised by the switch is caught.
            environment.DataService.ModeChanged += (sender, args) => changed = args;

            // Going offline disables the web service and clears the preview cache twice, as the
            // asserts below show.
            environment.DataService.Mode = DataServiceMode.Offline;
            Assert.Equal(DataServiceMode.Offline, changed.NewMode);
            Assert.Equal(new object[] { true }, environment.WebService.CallsTo(nameof(IWebService.SetDisabled)).Last());
            Assert.Equal(2, environment.PreviewCache.CallsTo("Clear").Count());
            // The offline chain answers the tree with an empty tree.
            Assert.Empty(((ApplicationTree)await Get(environment, TreeID)).Children);
            await Assert.ThrowsAsync<ObjectException>(() => Get(environment, SalesDetails));
            // The failed offline requests never reached the online source; the count is still 3.
            Assert.Equal(3, environment.Source.Requests.Count);

            environment.DataService.Mode = DataServiceMode.Online;
            Assert.Equal(new object[] { false }, environment.WebService.CallsTo(nameof(IWebService.SetDisabled)).Last());
            // Back online, the served tree yields both applications, Sales and Costs.
            Assert.Equal(2, ((ApplicationTree)await Get(environment, TreeID)).GetDescendants(false).OfType<Application>().Count());
        }
    }
}
