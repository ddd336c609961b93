/*
 * Client side of a mobile reporting web service. It holds the connection settings, credentials,
 * tokens and the negotiated API features, and turns data requests (application tree, details,
 * views, hierarchies, searches, indicators, exports) into calls on an abstract HTTP transport that
 * subclasses supply. Most requests build a NameValueCollectionCore of arguments and add database
 * credentials when the server supports that. They then pass through CallMobileWebServiceBaseAsync,
 * ExportBase, GenericAjaxCallBase or CallWebServiceBaseAsync, which append the device ID and
 * client info before the subclass sends them. The server's API version, fetched by
 * CheckPrerequisites while the re-check flag is set, becomes the WebServiceFeatures that choose
 * endpoints and argument names. Long server jobs are started once and then polled until a result
 * arrives, the service is disabled, or a time limit passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Net;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Common;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Views;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Session;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Application;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross;
using static DeltaMasterApp.Core.Pgk.Extensions.LoggerExtensions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DeltaMasterApp.Core.Services;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService
{
    /// <summary>
    /// Abstract base that serves several data, export and session interfaces at once. Subclasses
    /// provide the transport (clients, certificates, timeouts, the actual HTTP calls), while this
    /// class owns argument building, feature gating, polling, error parsing and version checks.
    /// </summary>
    public abstract class WebServiceBase : IExportService, IReportWebService, IProxiedAjaxRequestsService, ISessionBased, IWebService, IChainableDataService, IDataService
    {
        /// <summary>
        /// Relative endpoint base shared by most calls below; request paths are built by appending
        /// "/MethodName". GetReportDetailsRawAsync is the one shown request that uses a different
        /// path, "Session.aspx".
        /// </summary>
        const string mobileServicePath = "Services/MobileService.asmx";
        protected const string ExportForMobilePath = "Handlers/ExportForMobile.ashx";

        /// <summary>
        /// Set only through SetDisabled; both polling loops read it on every iteration and stop
        /// early once it is true.
        /// </summary>
        private bool _isDisabled;

        private string _server;
        private bool _secureConnection;
        private Credential _credential;
        /// <summary>
        /// Decides which prerequisites CheckPrerequisites enforces (credentials, client
        /// certificate, or both for TwoFactor) and whether ApplySettings passes a certificate
        /// thumbprint on.
        /// </summary>
        protected AuthenticationMode authenticationMode;
        /// <summary>
        /// Both tokens are set by ApplySettings and replaced by HandleSingleSignOnLogin after a
        /// successful refresh or login, which then calls SaveAccessToken.
        /// </summary>
        protected string AccessToken;
        protected string RefreshToken;

        /// <summary>
        /// Static, so the values are shared by every instance of every subclass.
        /// </summary>
        protected static TimeSpan ExportRequestTimeout = TimeSpan.FromMinutes(15);
        protected static TimeSpan RequestTimeout = TimeSpan.FromMinutes(2);

        private bool _ignoreApiVersion;
        /// <summary>
        /// True after construction and after every ClearSessions; CheckPrerequisites clears it only
        /// once CheckApiVersion has completed without throwing, so a failed check is retried on the
        /// next call.
        /// </summary>
        private bool _checkApiVersionOnNextCall;

        /// <summary>
        /// Written only by ThrowServerTestExceptionOnNextCall in the code here.
        /// </summary>
        protected int? serverTestExceptionCode;
        /// <summary>
        /// Starts at API version 1.0, so until CheckApiVersion replaces it every feature gate is
        /// judged as for a 1.0 server, and AddClientInfo sends the older "ct" argument.
        /// </summary>
        protected WebServiceFeatures features = new WebServiceFeatures(new ApiVersion(1, 0));
        /// <summary>
        /// Created by the subclass in CreateClients; UpdateClientTimeouts rebuilds them and sets a
        /// new Timeout on both when the server announces one.
        /// </summary>
        protected HttpClient CommonClient, ExportClient;
        /// <summary>
        /// Lowest server version CheckApiVersion accepts; anything below it raises
        /// ApiIncompatibleException with the Downwards direction.
        /// </summary>
        protected abstract ApiVersion MinSupportedServiceVersion { get; }

        protected ILogger Logger;

        /// <summary>
        /// Starts with an empty Credential and with the API check pending, so the first checked
        /// request queries the server version.
        /// </summary>
        protected WebServiceBase(ILoggerFactory loggerFactory)
        {
            _credential = new Credential();
            _checkApiVersionOnNextCall = true;
            Logger = loggerFactory.CreateLogger<WebServiceBase>();
        }

        protected abstract void CreateClients();

        protected abstract void CancelPendingRequests();

        /// <summary>
        /// Transport contract used by CallMobileWebServiceBaseAsync: it returns the request result
        /// and a response stream, and the shown callers dispose that stream themselves with using
        /// blocks.
        /// </summary>
        protected abstract Task<Tuple<RequestResult, Stream>> CallMobileWebServiceAsync(SessionType sessionType, string path, bool expectResponseContent, NameValueCollectionCore arguments, string postContent, bool checkApi = true, string contentType = "application/xml");

        protected abstract Task<HttpResponseMessage> GenericAjaxCall(string relativeUrl, string httpMethod, byte[] postData, NameValueCollectionCore arguments);

        /// <summary>
        /// Holds database credentials per server and application; it is emptied on every
        /// ApplySettings and is used both to add credentials to arguments and to retry requests
        /// that need them.
        /// </summary>
        private readonly DatabaseCredentialsProvider _databaseCredentialsProvider = new DatabaseCredentialsProvider();

        protected abstract Task<Tuple<RequestResult, ExportDocument>> Export(SessionType sessionType, NameValueCollectionCore arguments, byte[] postData);

        /// <summary>
        /// Must be set before any request, because AddDeviceId reads SessionBasedModel.DeviceID for
        /// every call.
        /// </summary>
        public SessionBasedModel SessionBasedModel { get; set; }

        public WebServiceFeatures Features => features;

        public event Action SessionChanged;

        /// <summary>
        /// Each of the Server, SecureConnection and Credential setters calls ClearSessions, which
        /// at least forces a new API version check on the next checked call.
        /// </summary>
        public string Server
        {
            get => _server;

            set
            {
                _server = value;

                ClearSessions();
            }
        }

        public bool SecureConnection
        {
            get => _secureConnection;

            set
            {
                _secureConnection = value;

                ClearSessions();
            }
        }

        public Credential Credential
        {
            get => _credential;

            set
            {
                _credential = value;

                ClearSessions();
            }
        }

        public bool CheckServerCertificate { get; set; }

        /// <summary>
        /// Gets or sets the client's current preferred localization.
        /// The client sends the localization as a hint to the server.
        /// The server may use this hint to decide which strings to return. 
        /// If the client and the server are able to communicate successfully, 
        /// the string data can be considered as successfully localized into the client's localization.
        /// The client may try to override this hint independently. For the iOS client this is true,
        /// since it overrides in CustomWebRequestCreator.
        /// Only the null value is undefined and is mapped to the empty string on the server.
        /// </summary>
        public string Localization { get; set; } // c# default value is null

        /// <summary>
        /// Setting this to false raises the re-check flag; setting it to true leaves the flag as it
        /// was, and CheckApiVersion then returns without asking the server.
        /// </summary>
        public bool IgnoreApiVersion
        {
            get => _ignoreApiVersion;

            set
            {
                _ignoreApiVersion = value;

                _checkApiVersionOnNextCall |= !_ignoreApiVersion;
            }
        }

        public IDataService Next { get; set; }

        /// <summary>
        /// Replaces the whole connection configuration in one step: host, security flags, auth
        /// mode, user credentials, tokens and client certificate, then resets sessions and database
        /// credentials and rebuilds the HTTP clients.
        /// </summary>
        public void ApplySettings(string host, bool currentSecureConnection, bool currentCheckServerCertificate, string username, string password, AuthenticationMode authMode, string clientCertificateThumbprint, string accessToken, string refreshToken)
        {
            Log(Logger, LogLevel.Debug, LogScopes.WebService, $"Applying Settings (Host={host}, Secure Connection={currentSecureConnection}, Check Server Certificate={currentCheckServerCertificate}, AuthMode={authMode}, ClientCertThumbprint={clientCertificateThumbprint})");

            // Writes the backing fields directly instead of the property setters, so ClearSessions
            // runs once below instead of once per property.
            _server = host;
            _secureConnection = currentSecureConnection;
            CheckServerCertificate = currentCheckServerCertificate;
            authenticationMode = authMode;
            _credential = new Credential(username, password);
            // Assigned through the property so that turning the ignore flag off also schedules a
            // version check.
            IgnoreApiVersion = ServicesCore.Settings.IgnoreServerApiVersion;
            AccessToken = accessToken;
            RefreshToken = refreshToken;

            // Only Certificate and TwoFactor modes pass the thumbprint; every other mode passes
            // null to the subclass.
            UpdateClientCertificate(authMode == AuthenticationMode.Certificate || authMode == AuthenticationMode.TwoFactor ? clientCertificateThumbprint : null);
            ClearSessions();

            // Drops all stored database credentials, because they were gathered under the previous
            // settings.
            _databaseCredentialsProvider.Clear();

            // Runs last so the new clients are built after the certificate, credentials and tokens
            // above are in place.
            CreateClients();
        }

        /// <summary>
        /// Fixed server settings win over user settings; the fixed branch passes empty access and
        /// refresh tokens. When neither fixed settings exist nor a user server is set, nothing is
        /// applied and the current configuration stays.
        /// </summary>
        public void ApplySettings()
        {
            if (ServicesCore.FixedServerSettings.Available)
                ApplySettings(CleanUpServerAddresss(ServicesCore.FixedServerSettings.Server), ServicesCore.FixedServerSettings.SecureConnection, ServicesCore.FixedServerSettings.CheckServerCertificate,
                    ServicesCore.FixedServerSettings.UserName, ServicesCore.FixedServerSettings.Password, ServicesCore.FixedServerSettings.AuthenticationMode, ServicesCore.FixedServerSettings.ClientCertificateThumbprint, string.Empty, string.Empty);
            else if (ServicesCore.Settings.Server != null)
                ApplySettings(CleanUpServerAddresss(ServicesCore.Settings.Server), ServicesCore.Settings.SecureConnection, ServicesCore.Settings.CheckServerCertificate,
                    ServicesCore.Settings.UserName, ServicesCore.Settings.Password, ServicesCore.Settings.AuthenticationMode, ServicesCore.Settings.ClientCertificateThumbprint, ServicesCore.Settings.AccessToken, ServicesCore.Settings.RefreshToken);
        }

        private static string CleanUpServerAddresss(string host) => host?.Trim().StripPrefix("http://").StripPrefix("https://").StripSuffix("/");

        protected void RaiseSessionChangedEvent() => SessionChanged?.Invoke();

        protected abstract Task<HttpResponseMessage> CallWebServiceAsync(string method, byte[] postData, NameValueCollectionCore arguments);

        protected abstract bool HasClientCertificate();
        protected abstract bool IsNetworkAvailable();
        protected abstract void UpdateClientCertificate(string thumbprint);
        protected abstract void UpdateClientHandlerTimeouts(TimeSpan timeout);
        protected abstract void SaveAccessToken();

        /// <summary>
        /// Issues a Ping request with the API check enabled and no arguments or body; the result is
        /// not inspected here.
        /// </summary>
        public async Task Ping()
        {
            await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/Ping", false, null, null, true, contentType: "application/xml");
        }

        /// <summary>
        /// Asks the server for its API version and parses it from the response XML. The request
        /// passes checkApi false, because this is the request that CheckApiVersion itself makes.
        /// </summary>
        internal async Task<ApiVersion> GetApiVersion()
        {
            const string ApiVersionRequestPath = mobileServicePath + "/GetApiVersion";

            (RequestResult result, Stream stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, ApiVersionRequestPath, true, null, null, false, contentType: "application/xml");

            // A non-Ok result returns null, and CheckApiVersion turns it into an error.
            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{ApiVersionRequestPath} request result {result}");

                return null;
            }

            using (stream)
            using (var responseStream = new StreamReader(stream))
            {
                string responseString = responseStream.ReadToEnd();
                XDocument responseDocument = XDocument.Parse(responseString);
                // Looks for the first top-level element whose local name is "api-version"; First
                // throws if there is none, and the "version" attribute must be present.
                XElement xApiVersion = responseDocument.Elements().First(e => e.Name.LocalName == "api-version");

                return ApiVersion.FromString(xApiVersion.Attribute("version").Value);
            }
        }

        /// <summary>
        /// Checks host, credentials, certificate and API version first; the OpenSession request is
        /// only sent when the server's features include SessionExpiring.
        /// </summary>
        public async Task OpenSession(DataServiceMode targetMode = DataServiceMode.Online)
        {
            await CheckPrerequisites(true);

            if (Features.IsFeatureSupported(WebServiceFeature.SessionExpiring))
            {
                const string OpenSessionPath = mobileServicePath + "/OpenSession";
                // The target mode picks the session: Online uses the Common session, any other
                // mode the Offline one. An empty body is posted.
                await CallMobileWebServiceBaseAsync(targetMode == DataServiceMode.Online ? SessionType.Common : SessionType.Offline, OpenSessionPath, false, null, postContent: string.Empty, contentType: "application/xml");
            }
        }

        /// <summary>
        /// Dispatches an ID to the matching loader by object type and the type of its BasicID. For
        /// example an ApplicationDetails ID whose BasicID is an ApplicationID goes to
        /// GetApplicationDetailsAsync with the requested target mode.
        /// </summary>
        public async Task<IBundle> GetObjectBundleByIDAsync(ID id, CachePolicy cachePolicy = CachePolicy.CachedAndRemote, DataServiceMode targetMode = DataServiceMode.Online)
        {
            try
            {
                // A cache-only request returns null at once without contacting the server.
                if (cachePolicy == CachePolicy.CachedOnly)
                {
                    return null;
                }

                // Both scopes are disposed when the block is left, including when a loader throws.
                using (new StopwatchScope("WebService.GetObjectBundleByIDAsync", LogScopes.WebService.EffectivelyEnabled))
                using (new NetworkActivityScope())
                {
                    if (id.ObjectType == ObjectType.ApplicationTree)
                    {
                        return await GetApplicationTreeAsync();
                    }
                    else if (id.ObjectType == ObjectType.ApplicationIndicator && id.BasicID is ApplicationID)
                    {
                        return await GetApplicationIndicatorAsync((ApplicationID)id.BasicID);
                    }
                    else if (id.ObjectType == ObjectType.ApplicationDetails && id.BasicID is ApplicationID)
                    {
                        return await GetApplicationDetailsAsync((ApplicationID)id.BasicID, targetMode);
                    }
                    else if (id.ObjectType == ObjectType.ReportIndicator && id.BasicID is ReportID)
                    {
                        throw new ObjectException(id);
                    }
                    else if (id.ObjectType == ObjectType.ReportDetails && id.BasicID is ReportID)
                    {
                        return await GetReportDetailsAsync((ReportID)id.BasicID, targetMode);
                    }
                    else
                    {
                        // Any other combination of object type and BasicID type is rejected here
                        // and then wrapped by the catch below.
                        throw new InvalidOperationException("Invalid ID");
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception from this method, including the ones thrown above, reaches the
                // caller as an ObjectException that carries the requested ID.
                throw new ObjectException(e, id);
            }
        }

        /// <summary>
        /// Returns null on a non-Ok result; otherwise the response stream is disposed after
        /// ApplicationTreeSerializer reads it.
        /// </summary>
        private async Task<ApplicationTree> GetApplicationTreeAsync()
        {
            var (result, stream) = await GetApplicationTreeXmlAsync();

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetApplications request result {result}");

                return null;
            }

            using (var applicationTreeStream = stream)
            {
                return new ApplicationTreeSerializer().DeserializeTyped(applicationTreeStream);
            }
        }

        /// <summary>
        /// Loads application details through the credential retry helper. A missing-credentials
        /// flag becomes NoDatabaseCredentialException, a null stream becomes a null result, and
        /// details with no descendant reports raise NoReportsInApplicationException.
        /// </summary>
        private async Task<ApplicationDetails> GetApplicationDetailsAsync(ApplicationID applicationID, DataServiceMode targetMode)
        {
            (bool missingDatabaseCredentials, Stream responseStream) = 
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, applicationID.ID, () => GetApplicationDetailsRaw(applicationID.ID, targetMode));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }

            if (responseStream == null)
            {
                return null;
            }

            using (var stream = responseStream)
            using (var reader = new StreamReader(stream))
            {
                var applicationDetails = new ApplicationDetailsSerializer().DeserializeTyped(reader);

                // An application whose report tree has no reports at any depth is treated as an
                // error rather than returned.
                if (!applicationDetails.ReportRoot.GetDescendantReports().Any())
                {
                    throw new NoReportsInApplicationException();
                }

                return applicationDetails;
            }
        }

        /// <summary>
        /// Builds the raw details request; note this endpoint takes the application under "appID",
        /// while most others use "applicationID".
        /// </summary>
        internal Task<Tuple<RequestResult, Stream>> GetApplicationDetailsRaw(int applicationID, DataServiceMode targetMode)
        {
            var arguments = new NameValueCollectionCore
            {
                { "appID", applicationID.ToString() }
            };

            // The collection is passed by ref so the provider can add entries to it.
            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            return CallMobileWebServiceBaseAsync(targetMode == DataServiceMode.Online ? SessionType.Common : SessionType.Offline, $"{mobileServicePath}/GetApplicationDetails", true, arguments, null);
        }

        /// <summary>
        /// Selects a report through the credential retry helper; only the missing-credentials flag
        /// of the result is used.
        /// </summary>
        public async Task SelectReportAsync(ReportID reportID)
        {
            (bool missingDatabaseCredentials, _) =
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, reportID.ApplicationID, () => SelectReportRawAsync(reportID));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }
        }

        /// <summary>
        /// Sends "appID" and "reportID" to SelectReport on the Common session without expecting
        /// response content.
        /// </summary>
        public Task<Tuple<RequestResult, Stream>> SelectReportRawAsync(ReportID reportID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "appID", reportID.ApplicationID.ToString() },
                { "reportID", reportID.RelativeReportID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(reportID.ApplicationID, ref arguments);

            return CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/SelectReport", false, arguments, null);
        }

        /// <summary>
        /// Returns null when the request is not Ok; otherwise ViewSerializer reads the initial view
        /// and the stream is disposed.
        /// </summary>
        public async Task<Model.View.View> GetInitialViewAsync(ReportID reportID)
        {
            var (requestResult, stream) = await GetInitialViewRaw(reportID.ApplicationID, reportID.RelativeReportID);

            if (requestResult != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetInitialView request result {requestResult}");

                return null;
            }

            using (var initialViewStream = stream)
            {
                return new ViewSerializer().DeserializeView(initialViewStream);
            }
        }

        private Task<Tuple<RequestResult, Stream>> GetInitialViewRaw(int appId, int reportId)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", appId.ToString() },
                { "reportID", reportId.ToString() }
            };

            AddDatabaseCredentialIfAvailable(appId, ref arguments);

            return CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetInitialView", true, arguments, null);
        }

        /// <summary>
        /// Fetches one hierarchy of a report's dimension. A non-Ok result is logged and gives null;
        /// otherwise ViewSerializer parses the hierarchy.
        /// </summary>
        public async Task<Hierarchy> GetHierarchy(int applicationID, int reportID, int dimensionID, int hierarchyID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() },
                { "reportID", reportID.ToString() },
                { "dimensionID", dimensionID.ToString() },
                { "hierarchyID", hierarchyID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            const string GetHierarchyPath = mobileServicePath + "/GetHierarchy";
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, GetHierarchyPath, true, arguments, null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{GetHierarchyPath} request result {result}");

                return null;
            }

            using (var hierarchyStream = stream)
            {
                return new ViewSerializer().DeserializeHierarchy(hierarchyStream);
            }
        }

        /// <summary>
        /// Applies element selections to a report and returns the resulting view. With ViewUpdates
        /// all selections travel as one JSON body; without it they go one dimension at a time
        /// through SetSelectionByDimension.
        /// </summary>
        public async Task<Model.View.View> SetSelection(ReportID reportId, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            if (!features.IsFeatureSupported(WebServiceFeature.ViewUpdates))
            {
                return await SetSelectionByDimension(reportId, elementSelections);
            }

            var arguments = new NameValueCollectionCore
            {
                { "applicationID", reportId.ApplicationID.ToString() },
                { "reportID", reportId.RelativeReportID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(reportId.ApplicationID, ref arguments);

            // This can be empty, but we need to send an empty collection to restore selection
            string postString = CreateElementSelectionsJson(elementSelections);

            const string SetSelectionForReportPath = mobileServicePath + "/SetSelectionForReport";
            // The selections travel in the body as JSON, so the content type is switched from the
            // XML default.
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, SetSelectionForReportPath, true, arguments, postString, contentType: "application/json");

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{SetSelectionForReportPath} request result {result}");

                return null;
            }

            using (var viewUpdateStream = stream)
            {
                return new ViewSerializer().DeserializeView(viewUpdateStream);
            }
        }

        /// <summary>
        /// Fallback for servers without ViewUpdates: one SetSelection request per dimension
        /// selection, each carrying that dimension's hierarchy and element IDs. The view from the
        /// last response is returned.
        /// </summary>
        private async Task<Model.View.View> SetSelectionByDimension(ReportID reportId, IEnumerable<ElementSelection> elementSelections)
        {
            Tuple<RequestResult, Stream> result = null;
            const string SetSelectionPath = mobileServicePath + "/SetSelection";

            // An empty sequence sends no request, leaves result null and makes the method return
            // null.
            foreach (ElementSelection elementSelection in elementSelections)
            {
                var arguments = new NameValueCollectionCore
                {
                    { "applicationID", reportId.ApplicationID.ToString() },
                    { "reportID", reportId.RelativeReportID.ToString() },
                    { "dimensionID", elementSelection.Hierarchy.Dimension.ID.ToString() },
                    { "hierarchyID", elementSelection.Hierarchy.ID.ToString() }
                };

                AddDatabaseCredentialIfAvailable(reportId.ApplicationID, ref arguments);

                foreach (Element element in elementSelection.Elements)
                {
                    // Adds one "elements" entry per selected element, keyed by the same name.
                    arguments.Add("elements", element.ID);
                }

                // Only the last response is read, so the one before it is disposed.
                result?.Item2?.Dispose();
                // Any non-Ok result stops the loop and returns null, so later dimensions are not
                // sent.
                result = await CallMobileWebServiceBaseAsync(SessionType.Common, SetSelectionPath, expectResponseContent: true, arguments: arguments, postContent: null);

                if (result.Item1 != RequestResult.Ok)
                {
                    Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{SetSelectionPath} request result {result.Item1}");

                    return null;
                }
            }

            // A null result or stream is allowed here: using ignores a null resource and the
            // method returns null.
            using (var viewUpdateStream = result?.Item2)
            {
                return viewUpdateStream == null ? null : new ViewSerializer().DeserializeView(viewUpdateStream);
            }
        }

        /// <summary>
        /// Returns null on a non-Ok result; otherwise the child elements are deserialized as a
        /// list.
        /// </summary>
        public async Task<List<Element>> GetChildElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string parentElementID)
        {
            var (result, stream) = await GetChildElementsRaw(applicationID, reportID, dimensionID, hierarchyID, parentElementID);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetChildElements request result {result}");

                return null;
            }

            using (var childElementsStream = stream)
            {
                return new ViewSerializer().DeserializeElements(childElementsStream);
            }
        }

        /// <summary>
        /// Besides the numeric IDs, the parent element ID is sent as given under "parentElementID".
        /// </summary>
        private Task<Tuple<RequestResult, Stream>> GetChildElementsRaw(int appID, int reportID, int dimensionID, int hierarchyID, string parentElementID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", appID.ToString() },
                { "reportID", reportID.ToString() },
                { "dimensionID", dimensionID.ToString() },
                { "hierarchyID", hierarchyID.ToString() },
                { "parentElementID", parentElementID }
            };

            AddDatabaseCredentialIfAvailable(appID, ref arguments);

            return CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetChildElements", true, arguments, null);
        }

        /// <summary>
        /// Sends the search term with the hierarchy coordinates; a non-Ok result gives null,
        /// otherwise ViewSerializer reads the SearchResult.
        /// </summary>
        public async Task<SearchResult> FindElements(int applicationID, int reportID, int dimensionID, int hierarchyID, string searchTerm)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() },
                { "reportID", reportID.ToString() },
                { "dimensionID", dimensionID.ToString() },
                { "hierarchyID", hierarchyID.ToString() },
                { "searchTerm", searchTerm }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            const string FindElementsPath = mobileServicePath + "/FindElements";
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, FindElementsPath, true, arguments, null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{FindElementsPath} request result {result}");

                return null;
            }

            using (var searchResultStream = stream)
            {
                return new ViewSerializer().DeserializeSearchResult(searchResultStream);
            }
        }

        /// <summary>
        /// Reads the report's current view, using the endpoint that matches the server's features.
        /// </summary>
        public async Task<Model.View.View> GetCurrentReportView(ReportID reportID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", reportID.ApplicationID.ToString() },
                { "reportID", reportID.RelativeReportID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(reportID.ApplicationID, ref arguments);
            // Servers with ViewUpdates serve "GetCurrentReportView"; older ones serve
            // "GetCurrentView" with the same arguments.
            string endpoint = features.IsFeatureSupported(WebServiceFeature.ViewUpdates) ? "GetCurrentReportView" : "GetCurrentView";
            string getCurrentViewPath = mobileServicePath + $"/{endpoint}";
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, getCurrentViewPath, true, arguments, null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{getCurrentViewPath} request result {result}");

                return null;
            }

            using (var currentViewStream = stream)
            {
                return new ViewSerializer().DeserializeView(currentViewStream);
            }
        }

        /// <summary>
        /// Returns null both when FolderView is not supported and when the request is not Ok, so
        /// callers cannot tell those cases apart from the result.
        /// </summary>
        public async Task<Model.View.View> GetFolderView(FolderID folderId)
        {
            if (!features.IsFeatureSupported(WebServiceFeature.FolderView))
            {
                return null;
            }

            var arguments = new NameValueCollectionCore
            {
                { "folderID", folderId.RelativeFolderID.ToString() },
                { "applicationID", folderId.ApplicationID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(folderId.ApplicationID, ref arguments);

            const string GetFolderViewPath = mobileServicePath + "/GetFolderView";
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, GetFolderViewPath, true, arguments, null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{GetFolderViewPath} request result {result}");

                return null;
            }

            using (var folderViewStream = stream)
            {
                return new ViewSerializer().DeserializeView(folderViewStream);
            }
        }

        /// <summary>
        /// Posts the folder's selections as JSON and returns the parsed FolderUpdates; null when
        /// FolderView is unsupported or the request fails.
        /// </summary>
        public async Task<FolderUpdates> SetSelectionForFolder(FolderID folderId, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            if (!features.IsFeatureSupported(WebServiceFeature.FolderView))
            {
                return null;
            }

            var arguments = new NameValueCollectionCore
            {
                { "folderID", folderId.RelativeFolderID.ToString() },
                { "applicationID", folderId.ApplicationID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(folderId.ApplicationID, ref arguments);

            // This can be empty, but we need to send an empty collection to restore selection
            string postString = CreateElementSelectionsJson(elementSelections);

            const string SetSelectionForFolderPath = mobileServicePath + "/SetSelectionForFolder";
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, SetSelectionForFolderPath, true, arguments, postString, contentType: "application/json");

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{SetSelectionForFolderPath} request result {result}");

                return null;
            }

            using (var viewUpdateStream = stream)
            {
                return new FolderUpdatesSerializer().Deserialize(viewUpdateStream);
            }
        }

        /// <summary>
        /// Does nothing on servers without ViewUpdates. Otherwise it tells the server which
        /// application is now current, with an empty body.
        /// </summary>
        public async Task SelectApplication(int applicationID, DataServiceMode targetMode = DataServiceMode.Online)
        {
            if (!features.IsFeatureSupported(WebServiceFeature.ViewUpdates))
            {
                return;
            }

            // Servers with the SelectApplication feature get that endpoint; others fall back to
            // ResetSession.
            string endpoint = features.IsFeatureSupported(WebServiceFeature.SelectApplication) ? "/SelectApplication" : "/ResetSession";
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            await CallMobileWebServiceBaseAsync(targetMode == DataServiceMode.Online ? SessionType.Common : SessionType.Offline, mobileServicePath + endpoint, false, arguments, string.Empty, contentType: "application/xml");
        }

        /// <summary>
        /// Requests report indicators for a folder and re-requests once per second while the server
        /// has no result yet. Without ViewUpdates, or when a request fails, an empty
        /// ReportIndicators is returned instead of null.
        /// </summary>
        public async Task<ReportIndicators> GetReportIndicatorsUpdate(int applicationId, int folderId)
        {
            if (!features.IsFeatureSupported(WebServiceFeature.ViewUpdates))
            {
                return new ReportIndicators();
            }

            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationId.ToString() },
                { "folderID", folderId.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationId, ref arguments);

            int tries = 0;
            ReportIndicators result = await ExecuteReportIndicatorsRequest(arguments);

            // Up to 121 requests: one before the loop and at most 120 retries, about two minutes
            // of waiting. A null result (failed or empty response) ends the loop at once.
            while (result != null && !result.HasResult && tries < 120)
            {
                tries++;
                await Task.Delay(TimeSpan.FromSeconds(1));

                result = await ExecuteReportIndicatorsRequest(arguments);
            }

            return result ?? new ReportIndicators();
        }

        /// <summary>
        /// Returns null for a non-Ok result and for an empty body; both make the caller stop
        /// polling.
        /// </summary>
        private async Task<ReportIndicators> ExecuteReportIndicatorsRequest(NameValueCollectionCore arguments)
        {
            var (result, okStream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetReportIndicators", true, arguments, null);

            if (result != RequestResult.Ok)
            {
                return null;
            }

            using (okStream)
            using (var reader = new StreamReader(okStream))
            {
                // A zero-length body means no indicators were sent, which is treated like a
                // failure.
                if (reader.BaseStream.Length == 0)
                {
                    return null;
                }

                return new ReportIndicatorsSerializer().Deserialize(reader);
            }
        }

        /// <summary>
        /// Plain request for the application tree; GetApplicationTreeAsync parses the stream.
        /// </summary>
        internal Task<Tuple<RequestResult, Stream>> GetApplicationTreeXmlAsync()
        {
            return CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetApplications", true, null, null);
        }

        /// <summary>
        /// Loads report details through the credential retry helper and the Online or Offline
        /// session; the body is read fully as a string before ReportDetailsSerializer parses it.
        /// </summary>
        private async Task<ReportDetails> GetReportDetailsAsync(ReportID reportID, DataServiceMode targetMode)
        {
            (bool missingDatabaseCredentials, Stream responseStream) =
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, reportID.ApplicationID, () => GetReportDetailsRawAsync(reportID.ApplicationID, reportID.RelativeReportID, targetMode));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }

            if (responseStream == null)
                return null;

            using (Stream stream = responseStream)
            {
                using (var reader = new StreamReader(stream))
                {
                    var reportDetailsSerializer = new ReportDetailsSerializer();
                    string responseString = await reader.ReadToEndAsync();
                    return reportDetailsSerializer.DeserializeTyped(responseString);
                }
            }
        }

        /// <summary>
        /// Uses "application", "report" and "mode" ("online" or "offline") as argument names and
        /// calls "Session.aspx" directly, outside mobileServicePath.
        /// </summary>
        internal Task<Tuple<RequestResult, Stream>> GetReportDetailsRawAsync(int applicationID, int reportID, DataServiceMode targetMode)
        {
            var arguments = new NameValueCollectionCore
            {
                { "application", applicationID.ToString() },
                { "report", reportID.ToString() },
                { "mode", targetMode == DataServiceMode.Online ? "online" : "offline" }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            return CallMobileWebServiceBaseAsync(targetMode == DataServiceMode.Online ? SessionType.Common : SessionType.Offline, "Session.aspx", true, arguments, null);
        }

        /// <summary>
        /// Adds database credentials only when the server supports LoginToDatabase; otherwise the
        /// arguments are left unchanged.
        /// </summary>
        private void AddDatabaseCredentialIfAvailable(int applicationID, ref NameValueCollectionCore arguments)
        {
            if (features.IsFeatureSupported(WebServiceFeature.LoginToDatabase))
            {
                _databaseCredentialsProvider.AddDatabaseCredentialIfAvailable(Server, applicationID, ref arguments);
            }
        }

        /// <summary>
        /// Two-phase job: a start request on the server, then polling until the indicator is ready.
        /// </summary>
        internal async Task<ApplicationIndicator> GetApplicationIndicatorAsync(ApplicationID applicationID)
        {
            await StartGetApplicationIndicatorAsync(applicationID);
            return await PollForApplicationIndicator(applicationID);
        }

        /// <summary>
        /// Sends only the application ID; the response content is not read.
        /// </summary>
        private async Task StartGetApplicationIndicatorAsync(ApplicationID applicationID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ID.ToString() }
            };

            await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/StartGetApplicationIndicator", false, arguments, postContent: null);
        }

        /// <summary>
        /// Polls FinishGetApplicationIndicator every 2 seconds after an initial 500 ms pause. It
        /// returns the first result that HasResult, and throws a timeout ApplicationException when
        /// the loop ends.
        /// </summary>
        private async Task<ApplicationIndicator> PollForApplicationIndicator(ApplicationID applicationID)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            var pollingInterval = TimeSpan.FromSeconds(2);
            var timeout = TimeSpan.FromMinutes(5);
            int tries = 1;

            // 5 minutes divided by 2 seconds gives 150, and tries starts at 1, so at most 149
            // polls run, about 298 seconds plus request time.
            while (tries < timeout.Ticks / pollingInterval.Ticks)
            {
                // Disabling the service breaks the loop, which reaches the same timeout exception
                // as running out of tries.
                if (_isDisabled)
                {
                    break;
                }
                var result = await GetApplicationIndicator(applicationID);
                // A failed request makes GetApplicationIndicator return null; the only non-Ok
                // result asks for database credentials, which polling again cannot give.
                if (result == null)
                {
                    throw new NoDatabaseCredentialException();
                }
                if (result.HasResult)
                {
                    return result;
                }
                await Task.Delay(pollingInterval);
                tries++;
            }
            throw new Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException("Getting application indicator timed out");
        }

        /// <summary>
        /// Reads one poll answer; null on a non-Ok result, otherwise the parsed
        /// ApplicationIndicator, which may not have a result yet.
        /// </summary>
        private async Task<ApplicationIndicator> GetApplicationIndicator(ApplicationID applicationID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ID.ToString() }
            };
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/FinishGetApplicationIndicator", true, arguments, null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/FinishGetApplicationIndicator request result {result}");
                return null;
            }

            using (Stream responseStream = stream)
            using (var reader = new StreamReader(responseStream))
            {
                var serializer = new ApplicationIndicatorSerializer();
                return serializer.DeserializeTyped(reader);
            }
        }

        /// <summary>
        /// Asks which requirements must be met to connect an application, either online or offline,
        /// and returns null on a non-Ok result.
        /// </summary>
        public async Task<Requirements> GetConnectRequirements(int appId, bool offline)
        {
            var arguments = new NameValueCollectionCore
            {
                { "appId", appId.ToString() },
                { "offline", offline.ToString() }
            };

            // The offline flag is sent as bool.ToString(), that is "True" or "False".
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetConnectRequirements", false, arguments, postContent: null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetConnectRequirements request result {result}");
                return null;
            }

            using (Stream responseStream = stream)
            using (var reader = new StreamReader(responseStream))
            {
                var serializer = new RequirementsSerializer();
                return serializer.DeserializeTyped(reader);
            }
        }

        /// <summary>
        /// Sends the user name and password as arguments and returns the response body as raw text,
        /// or null on a non-Ok result.
        /// </summary>
        public async Task<string> ConnectApplication(string username, string password)
        {
            var arguments = new NameValueCollectionCore
            {
                { "username", username },
                { "password", password }
            };

            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/ConnectApplication", false, arguments, postContent: null);
            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/ConnectApplication request result {result}");
                return null;
            }

            using (Stream responseStream = stream)
            using (var reader = new StreamReader(responseStream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Starts the report indicator update through the credential retry helper, then polls with
        /// PollForReportIndicators. Missing credentials raise NoDatabaseCredentialException before
        /// any polling.
        /// </summary>
        public async Task<ReportIndicators> GetReportIndicators(int applicationID)
        {
            (bool missingDatabaseCredentials, _) =
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, applicationID, () => StartReportIndicatorsUpdateRaw(applicationID));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }

            return await PollForReportIndicators();
        }

        /// <summary>
        /// Start request only; no response content is expected, and the result comes from the
        /// polling calls.
        /// </summary>
        internal async Task<Tuple<RequestResult, Stream>> StartReportIndicatorsUpdateRaw(int applicationID)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            return await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/StartReportIndicatorsUpdate", false, arguments, null);
        }

        /// <summary>
        /// Same timing as PollForApplicationIndicator: 500 ms pause, then up to 149 polls 2 seconds
        /// apart, stopping early on disable and throwing a timeout exception when no result
        /// arrives.
        /// </summary>
        internal async Task<ReportIndicators> PollForReportIndicators()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            var pollingInterval = TimeSpan.FromSeconds(2);
            var timeout = TimeSpan.FromMinutes(5);
            int tries = 1;

            while (tries < timeout.Ticks / pollingInterval.Ticks)
            {
                if (_isDisabled)
                {
                    break;
                }
                var result = await GetReportIndicatorsUpdate();
                // GetReportIndicatorsUpdate returns null on a non-Ok result, which asks for
                // database credentials, so a failed poll throws here instead of being retried.
                if (result == null)
                {
                    throw new NoDatabaseCredentialException();
                }
                if (result.HasResult)
                {
                    return result;
                }

                await Task.Delay(pollingInterval);
                tries++;
            }
            throw new Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException("Getting report indicators timed out");
        }

        /// <summary>
        /// Sends no arguments of its own, so the server has to tie it to the update started
        /// earlier; AddDeviceId and AddClientInfo still add theirs.
        /// </summary>
        private async Task<ReportIndicators> GetReportIndicatorsUpdate()
        {
            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetReportIndicatorsUpdate", true, null, postContent: null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetReportIndicatorsUpdate request result {result}");
                return null;
            }

            using (Stream responseStream = stream)
            using (var reader = new StreamReader(responseStream))
            {
                var serializer = new ReportIndicatorsSerializer();
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Returns the server's portal caption, falling back to the local Strings.Portal when the
        /// feature is missing, the request fails, or the text is empty.
        /// </summary>
        public async Task<string> GetPortalText()
        {
            if (!features.IsFeatureSupported(WebServiceFeature.PortalText))
            {
                return Strings.Portal;
            }

            var (result, stream) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/GetPortalText", true, null, postContent: null);

            if (result != RequestResult.Ok)
            {
                Log(Logger, LogLevel.Debug, LogScopes.WebService, $"{mobileServicePath}/GetPortalText request result {result}");
                return Strings.Portal;
            }

            using (Stream responseStream = stream)
            using (var reader = new StreamReader(responseStream))
            {
                // Takes the root element's text; an empty value falls back to the local string
                // below.
                var content = XDocument.Parse(reader.ReadToEnd()).Root?.Value;

                return string.IsNullOrEmpty(content) ? Strings.Portal : content;
            }
        }

        /// <summary>
        /// Starts or stops all background activities in this service (e.g. HTTP requests).
        /// </summary>
        /// <remarks>
        /// Calling this method with value `true` is an async operation that cancels all pending and in-progress requests and sends a Disconnect request.
        /// Calling the method again or calling the method with value `false` restarts network communication.
        /// </remarks>
        /// <param name="value">`true` to disable, `false` to enable</param>
        public async Task SetDisabled(bool value)
        {
            // Setting the same value twice has no effect, so repeated disable calls do not send
            // Disconnect again.
            if (_isDisabled == value)
            {
                return;
            }

            _isDisabled = value;

            if (_isDisabled)
            {   
                // Without the Disconnect feature, disabling only sets the flag that the polling
                // loops observe.
                if (!features.IsFeatureSupported(WebServiceFeature.Disconnect))
                {
                    return;
                }

                // The wait comes before cancelling, so requests already in flight get a short
                // chance to finish; re-enabling during the wait skips the Disconnect.
                await Task.Delay(3000);
                if (!_isDisabled)
                {
                    return;
                }
                await Disconnect();
            }
        }

        /// <summary>
        /// Cancels outstanding requests, then tells the server to disconnect. A failure while
        /// cancelling is logged and does not stop the Disconnect request.
        /// </summary>
        private async Task Disconnect()
        {
            try
            {
                CancelPendingRequests();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Error while disconnecting.");
            }

            var (result, _) = await CallMobileWebServiceBaseAsync(SessionType.Common, $"{mobileServicePath}/Disconnect", false, null, postContent: null);

            if (result != RequestResult.Ok)
            {
                Logger.LogDebug($"{mobileServicePath}/Disconnect request result {result}", LogScopes.WebService);
            }
        }

        /// <summary>
        /// Adds server arguments and performs the web request.
        /// </summary>
        /// <param name="sessionType">Indicates if this request belongs to an online or an offline session</param>
        /// <param name="path">Endpoint to call</param>
        /// <param name="expectResponseContent">Indicates if the server is expected to send response content</param>
        /// <param name="arguments">Request arguments</param>
        /// <param name="postContent">Optional string to encode in POST data</param>
        /// <returns>Result of the request</returns>
        private async Task<Tuple<RequestResult, Stream>> CallMobileWebServiceBaseAsync(SessionType sessionType, string path, bool expectResponseContent, NameValueCollectionCore arguments, string postContent, bool checkApi = true, string contentType = "application/xml")
        {
            // Callers may pass null arguments; AddDeviceId creates the collection in that case,
            // and neither helper overwrites a key the caller already set.
            arguments = AddDeviceId(arguments);
            arguments = AddClientInfo(arguments);

            return await CallMobileWebServiceAsync(sessionType, path, expectResponseContent, arguments, postContent, checkApi, contentType);
        }

        /// <summary>
        /// Only checks that the "databaseLoginError" header exists; its value is not read.
        /// </summary>
        protected bool HasDatabaseLoginError(HttpResponseHeaders headers)
        {
            return headers != null && headers.Contains("databaseLoginError");
        }

        /// <summary>
        /// Exports a whole application, retrying through the database credential provider; missing
        /// credentials become NoDatabaseCredentialException.
        /// </summary>
        public async Task<ExportDocument> ExportApplication(int applicationID, DocumentType documentType)
        {
            (bool missingDatabaseCredentials, ExportDocument exportDocument) = 
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, applicationID, () => ExportApplicationRaw(applicationID, documentType));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }

            return exportDocument;
        }

        /// <summary>
        /// Raw export for the credential helper: application ID and document type travel as
        /// arguments, with no body.
        /// </summary>
        public async Task<Tuple<RequestResult, ExportDocument>> ExportApplicationRaw(int applicationID, DocumentType documentType)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() },
                { "exportType", documentType.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            return await ExportBase(SessionType.Export, arguments);
        }

        /// <summary>
        /// Exports a folder with the given selections, retrying for database credentials and
        /// throwing when they are still missing.
        /// </summary>
        public async Task<ExportDocument> ExportFolder(int applicationID, int folderID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            (bool missingDatabaseCredentials, ExportDocument exportDocument) =
                await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, applicationID, () => ExportFolderRaw(applicationID, folderID, documentType, elementSelections));

            if (missingDatabaseCredentials)
            {
                throw new NoDatabaseCredentialException();
            }

            return exportDocument;
        }

        /// <summary>
        /// Folder export arguments plus the selections as UTF-8 JSON in the body, or no body when
        /// there are no selections.
        /// </summary>
        public async Task<Tuple<RequestResult, ExportDocument>> ExportFolderRaw(int applicationID, int folderID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() },
                { "folderID", folderID.ToString() },
                { "exportType", documentType.ToString() }
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            byte[] postData = CreateExportPostData(elementSelections);

            return await ExportBase(SessionType.Export, arguments, postData);
        }

        public async Task<ExportDocument> ExportReport(int applicationID, int reportID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            return (await _databaseCredentialsProvider.MakeRequestWithCredentialRetryAsync(Server, applicationID, () => ExportReportRaw(applicationID, reportID, documentType, elementSelections))).Item2;
        }

        /// <summary>
        /// Report export arguments plus the selections encoded by CreateExportPostData.
        /// </summary>
        public async Task<Tuple<RequestResult, ExportDocument>> ExportReportRaw(int applicationID, int reportID, DocumentType documentType, IReadOnlyCollection<ElementSelection> elementSelections)
        {
            var arguments = new NameValueCollectionCore
            {
                { "applicationID", applicationID.ToString() },
                { "reportID", reportID.ToString() },
                { "exportType", documentType.ToString() },
            };

            AddDatabaseCredentialIfAvailable(applicationID, ref arguments);

            byte[] postData = CreateExportPostData(elementSelections);

            return await ExportBase(SessionType.Export, arguments, postData);
        }

        /// <summary>
        /// Unlike the view calls, which post an empty string, an empty JSON here turns into null
        /// post data.
        /// </summary>
        private byte[] CreateExportPostData(IReadOnlyCollection<ElementSelection> elementSelections)
        {
            // This can be empty, but we need to send an empty collection to restore selection
            string postString = CreateElementSelectionsJson(elementSelections);

            if (!string.IsNullOrEmpty(postString))
            {
                return Encoding.UTF8.GetBytes(postString);
            }

            return null;
        }

        /// <summary>
        /// Null or empty input gives an empty string. Otherwise each selection becomes an object
        /// with DimensionID, HierarchyID and its SortedElements as ID and level index, and
        /// selections without elements are dropped, so a list of only empty selections serializes
        /// to "[]" rather than an empty string.
        /// </summary>
        private string CreateElementSelectionsJson(IReadOnlyCollection<ElementSelection> elementSelections)
        {
            // If there is no non-empty element selection, we just return an empty string, so that SessionTable will create a query that selects all the rows.
            if (elementSelections?.Any() != true)
            {
                return string.Empty;
            }
            // This is super ugly, but define an anonymous type, so that NewtonSoft will serialize it to the JSON format that ASP.NET expects, e.g.
            // [{"DimensionID":360,"HierarchyID":9310,"Elements":[{"ID":"55:1094724:1094724","Level":0},{"ID":"55:1094713:","Level":1},{"ID":"55:1094706:","Level":2},{"ID":"55:1094719:","Level":2}]}]
            return JsonConvert.SerializeObject(elementSelections.Select(es => new { DimensionID = es.Hierarchy.Dimension.ID, HierarchyID = es.Hierarchy.ID, Elements = es.SortedElements.Select(e => new { e.ID, Level = e.Level.Index }).ToArray() }).Where(es => es.Elements.Any()).ToList());
        }

        /// <summary>
        /// Adds device ID and client info before a free-form AJAX call handled by the subclass.
        /// </summary>
        public async Task<HttpResponseMessage> GenericAjaxCallBase(string relativeUrl, string httpMethod, byte[] postData, NameValueCollectionCore arguments)
        {
            arguments = AddDeviceId(arguments);
            arguments = AddClientInfo(arguments);

            return await GenericAjaxCall(relativeUrl, httpMethod, postData, arguments);
        }

        /// <summary>
        /// Every export passes through here, so exports carry the same device and client arguments
        /// as other requests.
        /// </summary>
        private async Task<Tuple<RequestResult, ExportDocument>> ExportBase(SessionType sessionType, NameValueCollectionCore arguments, byte[] postData = null)
        {
            arguments = AddDeviceId(arguments);
            arguments = AddClientInfo(arguments);

            return await Export(sessionType, arguments, postData);
        }

        public async Task<HttpResponseMessage> CallWebServiceBaseAsync(string method, byte[] postData)
        {
            // get server args
            NameValueCollectionCore arguments = AddDeviceId(new NameValueCollectionCore());
            // Unlike the other entry points, callers cannot supply arguments here; the collection
            // holds only the device ID and client info.
            arguments = AddClientInfo(arguments);

            return await CallWebServiceAsync(method, postData, arguments);
        }

        /// <summary>
        /// Throws a specific exception for the first missing prerequisite, in this order: host,
        /// credentials, client certificate. Then, if asked and still pending, it runs the API
        /// version check.
        /// </summary>
        protected async Task CheckPrerequisites(bool checkApi)
        {
            if (string.IsNullOrEmpty(Server))
            {
                throw new NoHostException();
            }

            // Standard and TwoFactor both need a non-empty user name and password.
            if (authenticationMode == AuthenticationMode.Standard || authenticationMode == AuthenticationMode.TwoFactor)
            {
                if (string.IsNullOrEmpty(Credential?.Username) || string.IsNullOrEmpty(Credential.Password))
                {
                    throw new NoCredentialException();
                }
            }

            // Certificate and TwoFactor both need a client certificate, so TwoFactor needs
            // credentials and a certificate.
            if (authenticationMode == AuthenticationMode.Certificate || authenticationMode == AuthenticationMode.TwoFactor)
            {
                if (!HasClientCertificate())
                {
                    throw new NoClientCertificateException();
                }
            }

            // The flag is cleared only after CheckApiVersion returns; when it throws, the next
            // checked call tries again.
            if (checkApi && _checkApiVersionOnNextCall)
            {
                await CheckApiVersion();
                _checkApiVersionOnNextCall = false;
            }
        }

        /// <summary>
        /// Turns a failed WebResponse into a ServerError from the error XML. An unreadable body or
        /// malformed XML is rethrown as WebServiceException wrapping the original WebException.
        /// </summary>
        protected static ServerError ParseServerError(WebResponse response, WebException webException)
        {
            string resultString;

            // Keep IDisposable properties open, when the exception is thrown, in case the caller wants to get more information from them
            // e.g. StatusCode and StatusDescription in the case of HttpWebResponse
            try
            {
                // StreamToString disposes the response stream, but the response object itself
                // stays open.
                resultString = StreamToString(response.GetResponseStream());
            }
            catch
            {
                throw new WebServiceException("Response not available", webException);
            }

            try
            {
                // DTDs are ignored while parsing the error document.
                XmlReader reader = XmlReader.Create(new StringReader(resultString), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore});
                var errorRootElement = XDocument.Load(reader).Root;

                // "error-no" and "header" are required here; a missing one throws inside the try
                // and becomes the "Unknown error" exception.
                return new ServerError
                {
                    Code = int.Parse(errorRootElement.Attribute("error-no").Value),
                    Title = errorRootElement.Attribute("header").Value,
                    Message = errorRootElement.Attribute("message") != null ? errorRootElement.Attribute("message").Value : null
                };
            }
            catch
            {
                // The message includes the raw response text, passed through
                // WithEllipsisIfLongerThan(200).
                throw new WebServiceException("Unknown error: " + resultString.WithEllipsisIfLongerThan(200), webException);
            }
        }

        /// <summary>
        /// HttpClient counterpart of the method above. Here only "error-no" is required; a missing
        /// "header" gives a null Title, and the thrown exceptions carry no inner exception.
        /// </summary>
        protected static async Task<ServerError> ParseServerError(HttpResponseMessage response)
        {
            string resultString;

            try
            {
                resultString = StreamToString(await response.Content.ReadAsStreamAsync());
            }
            catch
            {
                throw new WebServiceException("Response not available", null);
            }

            try
            {
                XmlReader reader = XmlReader.Create(new StringReader(resultString), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore});
                XElement errorRootElement = XDocument.Load(reader).Root;

                return new ServerError
                {
                    Code = int.Parse(errorRootElement.Attribute("error-no").Value),
                    Title = errorRootElement.Attribute("header")?.Value,
                    Message = errorRootElement.Attribute("message") != null ? errorRootElement.Attribute("message")?.Value : null
                };
            }
            catch
            {
                throw new WebServiceException("Unknown error: " + resultString.WithEllipsisIfLongerThan(200), null);
            }
        }

        /// <summary>
        /// Reads the whole stream as text and disposes the stream, so the caller must not use it
        /// afterwards.
        /// </summary>
        private static string StreamToString(Stream stream)
        {
            using (stream)
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Builds a readable copy of a string as a UTF-8 MemoryStream. The writer is flushed and
        /// left undisposed, because disposing it would close the MemoryStream.
        /// </summary>
        private static Stream StringToUtf8Stream(string s)
        {
            var stream = new MemoryStream();
            var streamWriter = new StreamWriter(stream, Encoding.UTF8);

            streamWriter.Write(s);
            streamWriter.Flush();
            // Rewinds so the reader starts at the first byte instead of at the end of what was
            // written.
            stream.Position = 0;

            return stream;
        }

        /// <summary>
        /// Base behaviour only schedules a new API version check; subclasses can override it to
        /// reset more state.
        /// </summary>
        protected virtual void ClearSessions()
        {
            _checkApiVersionOnNextCall = true;
        }

        /// <summary>
        /// Causes the next call to the webservice to throw a ServerException with the specifed exceptionCode.
        /// This is done for debuggin purposes, because the mobile service's SOAP extensions are not shown in fiddler2.
        /// </summary>
        /// <param name="exceptionCode"></param>
        public void ThrowServerTestExceptionOnNextCall(int exceptionCode)
        {
            serverTestExceptionCode = exceptionCode;
        }

        /// <summary>
        /// Reads the server version, rejects servers outside the supported range, and stores the
        /// features derived from that version. With IgnoreApiVersion it returns at once and keeps
        /// the current features.
        /// </summary>
        private async Task CheckApiVersion()
        {
            if (IgnoreApiVersion)
            {
                return;
            }
            var serverApiVersion = await GetApiVersion();

            // GetApiVersion gives null only when the server asks for database credentials.
            if (serverApiVersion == null)
            {
                throw new NoDatabaseCredentialException();
            }

            // A version below the minimum the subclass declares means the server is too old for
            // this client.
            if (serverApiVersion < MinSupportedServiceVersion)
            {
                throw new ApiIncompatibleException(ApiIncompatibleException.Direction.Downwards);
            }

            // Only major versions up to 4 are accepted; for example 4.9 passes and 5.0 throws the
            // Upwards incompatibility.
            if (serverApiVersion.Major > 4)
            {
                throw new ApiIncompatibleException(ApiIncompatibleException.Direction.Upwards);
            }

            // From here on, every feature gate in this class follows the server's reported
            // version.
            features = new WebServiceFeatures(serverApiVersion);
        }

        /// <summary>
        /// When response logging is on, the body is read completely, logged, and handed back as a
        /// fresh stream with the same text, because reading used up and disposed the original. When
        /// logging is off the original stream is returned untouched.
        /// </summary>
        protected Stream LogServiceResponse(Stream responseStream, string requestUrl)
        {
            try
            {
                if (LogScopes.WebServiceResponses.EffectivelyEnabled)
                {
                    string responseString = StreamToString(responseStream);
                    Logger.LogDebug("Response to " + requestUrl + ":\n" + responseString);

                    return StringToUtf8Stream(responseString);
                }
            }
            catch (ObjectException e)
            {
                Logger.LogError(e, "Error while waiting for log service response.");
            }

            return responseStream;
        }
        
        /// <summary>
        /// Virtual, so subclasses can change how the device ID is added. A key already set by the
        /// caller is left alone.
        /// </summary>
        protected virtual NameValueCollectionCore AddDeviceId(NameValueCollectionCore arguments)
        {
            if (arguments == null)
            {
                arguments = new NameValueCollectionCore();
            }

            if (!arguments.ContainsKey("deviceID"))
            {
                arguments.Add("deviceID", SessionBasedModel.DeviceID.ToString());
            }

            return arguments;
        }

        /// <summary>
        /// Picks the client identification by API level: servers with ClientInfo get "clienttype"
        /// and "apptype", older ones get "ct". Existing keys are kept.
        /// </summary>
        protected NameValueCollectionCore AddClientInfo(NameValueCollectionCore arguments)
        {
            if (arguments == null)
            {
                arguments = new NameValueCollectionCore();
            }

            if (features.IsFeatureSupported(WebServiceFeature.ClientInfo))
            {
                // as of API 3.0 the app sends two additional arguments
                if (!arguments.ContainsKey("clienttype"))
                {
                    arguments.Add("clienttype", "app");
                }

                if (!arguments.ContainsKey("apptype"))
                {
                    arguments.Add("apptype", AppType);
                }
            }
            else
            {
                // prior to API 3.0 the app only sends the "ct" parameter
                if (!arguments.ContainsKey("ct"))
                {
                    arguments.Add("ct", "ios");
                }
            }

            return arguments;
        }

        protected abstract string AppType { get; }

        /// <summary>
        /// Adopts a server-announced execution timeout from the "X-DM-ExecutionTimeout" header, in
        /// seconds. For example "300" becomes five minutes; a missing or unparsable header, or the
        /// same value as now, changes nothing.
        /// </summary>
        protected void UpdateClientTimeouts(HttpResponseMessage httpResponse)
        {
            if (httpResponse?.Headers != null && httpResponse.Headers.TryGetValues("X-DM-ExecutionTimeout", out var headerValues))
            {
                double timeout;

                if (double.TryParse(headerValues.FirstOrDefault(), out timeout))
                {
                    var newTimeout = TimeSpan.FromSeconds(timeout);

                    // Comparing against CommonClient avoids rebuilding the clients on every
                    // response that repeats the same timeout.
                    if (CommonClient.Timeout != newTimeout)
                    {
                        // HttpClient does not accept a Timeout change after it has sent a request,
                        // so fresh clients are created before both timeouts are set and passed on
                        // to the handlers.
                        CreateClients();
                        CommonClient.Timeout = newTimeout;
                        ExportClient.Timeout = newTimeout;

                        UpdateClientHandlerTimeouts(newTimeout);
                    }
                }
            }
        }

        /// <returns>true if single sign on login was performed and the we should call CallMobileWebServiceAsync again</returns>
        protected async Task<bool> HandleSingleSignOnLogin(HttpResponseMessage unauthorizedResponse)
        {
            // Single sign-on starts only when the response carries an "X-DM-Authority" header with
            // a non-empty identity URI; otherwise the method returns false.
            if (unauthorizedResponse?.Headers != null && unauthorizedResponse.Headers.TryGetValues("X-DM-Authority", out var headerValues))
            {
                var identityUri = headerValues.FirstOrDefault();

                if (string.IsNullOrEmpty(identityUri))
                {
                    return false;
                }

                // The auth service comes from the MvvmCross IoC container at the moment of use.
                var authService = Mvx.IoCProvider.Resolve<IAuthService>();

                try
                {
                    // try refeshing the token first
                    if (!string.IsNullOrEmpty(RefreshToken))
                    {
                        // A successful refresh avoids the interactive login; a failed refresh
                        // falls through to the login below.
                        var refreshResult = await authService.RefreshToken(identityUri, RefreshToken);
                        if (refreshResult.IsAuthenticated)
                        {
                            AccessToken = refreshResult.AccessToken;
                            RefreshToken = refreshResult.RefreshToken;

                            SaveAccessToken();

                            return true;
                        }
                    }

                    // Open web page to identity server for login
                    var authResult = await authService.Login(identityUri);
                    // A cancelled or failed login returns false, and the stored tokens stay as
                    // they were.
                    if (!authResult.IsAuthenticated)
                    {
                        return false;
                    }

                    AccessToken = authResult.AccessToken;
                    RefreshToken = authResult.RefreshToken;

                    SaveAccessToken();

                    return true;
                }
                catch(Exception e)
                {
                    // Any exception from refresh, login or saving is logged and turned into a
                    // false result, so the caller does not retry the request.
                    Logger.LogError(e, "Error while getting access token");
                }
            }

            return false;
        }
    }
}
