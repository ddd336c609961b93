/*
 * Sends this app's HTTP requests through two client/handler pairs, one for ordinary calls and one
 * for exports, each tied to its own session-ID container; CreateClients replaces both pairs.
 * Mobile-service calls, exports and generic ajax calls each check prerequisites and then run their
 * send inside HandleRedirect. On a 302, HandleRedirect stores a cookieless session ID and repeats
 * the send once. Each send also retries once after a successful single-sign-on login on a 401.
 * Mobile-service and export responses that are not OK become typed exceptions, and Java SSL/IO
 * exceptions become network exceptions. The session containers are shared state: responses write
 * cookie-based session IDs into them, and CreateUrl reads the cookieless URL part from them.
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
using Android.Content;
using Android.Net;
using Pelmerel.Mobile.Commons.Core.Exceptions;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Net.Exceptions;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Http;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Views;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.DataService.Session;
using Pelmerel.Mobile.DeltaMaster.Core.Export;
using Pelmerel.Mobile.DeltaMaster.Core.Settings;
using DeltaMasterApp.Core.Pgk.Extensions;
using DeltaMasterApp.Mvx.Core.Services;
using DeltaMasterApp.Mvx.Core.Utils;
using Microsoft.Extensions.Logging;
using ModernHttpClient;
using MvvmCross;
using Xamarin.Android.Net;
using Uri = System.Uri;
using LogScopes = Pelmerel.Mobile.DeltaMaster.Core.Diagnostics.LogScopes;

namespace DeltaMaster.Android.DataService
{
    public class WebService : WebServiceBase
    {
        /// <summary>
        /// Session container for ordinary calls; its Changed event is forwarded as the service's
        /// session-changed event.
        /// </summary>
        private readonly SessionIDContainer _commonSessionID;
        /// <summary>
        /// Session container for export calls; nothing subscribes to its Changed event, so export
        /// session changes raise no event.
        /// </summary>
        private readonly SessionIDContainer _exportSessionID;
        /// <summary>
        /// The handlers are kept next to their clients so credentials and timeouts can be set on
        /// them later and they can be disposed together with the client.
        /// </summary>
        private NativeMessageHandler _commonHandler;
        private NativeMessageHandler _exportHandler;
        private readonly Context _context;

        public WebService(Context context, string localization, ILoggerFactory loggerFactory): base(loggerFactory)
        {
            // Localization is later sent as the Accept-Language header by CreateClient, so null,
            // empty or whitespace values are rejected here.
            if (string.IsNullOrWhiteSpace(localization))
            {
                throw new ArgumentException(nameof(localization));
            }

            // Minimum server API version 2.4, which the base class can check against when checkApi
            // is requested.
            MinSupportedServiceVersion = new ApiVersion(2, 4);
            _context = context;
            Localization = localization;
            _commonSessionID = new SessionIDContainer();
            // Only the common container is wired to RaiseSessionChangedEvent.
            _commonSessionID.Changed += RaiseSessionChangedEvent;

            _exportSessionID = new SessionIDContainer();

            // This is a process-wide ServicePointManager setting, so it applies beyond this
            // instance, and a later instance replaces it.
            ServicePointManager.ServerCertificateValidationCallback = IsCertificateValid;
        }

        protected override ApiVersion MinSupportedServiceVersion { get; }

        protected sealed override string AppType => "android";

        /// <summary>
        /// Old clients are cancelled and disposed before new ones are built, so repeated calls do
        /// not leak handlers or leave requests running on a replaced client.
        /// </summary>
        protected override void CreateClients()
        {
            if (CommonClient != null)
            {
                CleanupClient(CommonClient, _commonHandler);
            }

            if (ExportClient != null)
            {
                CleanupClient(ExportClient, _exportHandler);
            }

            (CommonClient, _commonHandler) = CreateClient(_commonSessionID);
            (ExportClient, _exportHandler) = CreateClient(_exportSessionID);
            // CreateClient set RequestTimeout on both objects; the export pair is switched to
            // ExportRequestTimeout on both the client and the native handler.
            ExportClient.Timeout = ExportRequestTimeout;
            _exportHandler.Timeout = ExportRequestTimeout;
        }

        private void CleanupClient(HttpClient client, NativeMessageHandler handler)
        {
            // Pending requests are cancelled first, then the client is disposed, and the handler
            // it used is disposed last.
            client.CancelPendingRequests();
            client.Dispose();
            handler.Dispose();
        }

        protected override void ClearSessions()
        {
            // Both containers are cleared before the base class clears its own session state.
            _commonSessionID.Clear();
            _exportSessionID.Clear();
            base.ClearSessions();
        }

        protected override bool HasClientCertificate()
        {
            // Always false, matching UpdateClientCertificate, which installs nothing on this
            // platform.
            return false;
        }

        protected override bool IsNetworkAvailable()
        {
            var connectivityManager = (ConnectivityManager) _context.GetSystemService(Context.ConnectivityService);
            // Returns false if the service, the active network info or the connection flag is
            // missing; only an existing, connected active network gives true.
            return connectivityManager?.ActiveNetworkInfo?.IsConnected == true;
        }

        protected override void UpdateClientCertificate(string thumbprint)
        {
            // no certificate for Xamarin.Android, does not support client certificates
            // see https://forums.xamarin.com/discussion/80483/android-https-connection-connection-closed-by-peer-optionclientcertificate-mechanism-missing
        }

        protected override async Task<Tuple<RequestResult, Stream>> CallMobileWebServiceAsync(SessionType sessionType, string path, bool expectResponseContent, NameValueCollectionCore arguments, string postContent, bool checkApi = true, string contentType="application/xml")
        {
            var sessionContainer = GetSessionIdContainer(sessionType);
            return await CallMobileWebServiceAsync(sessionContainer, path, expectResponseContent, arguments, postContent, checkApi, contentType);
        }

        private SessionIDContainer GetSessionIdContainer(SessionType sessionType)
        {
            // Any session type other than Common or Export falls back to the common container.
            return sessionType switch
            {
                SessionType.Common => _commonSessionID,
                SessionType.Export => _exportSessionID,
                _ => _commonSessionID
            };
        }

        private async Task<Tuple<RequestResult, Stream>> CallMobileWebServiceAsync(SessionIDContainer session, string path,
                                                         bool expectResponseContent, NameValueCollectionCore arguments,
                                                         string postContent, bool checkApi = true, string contentType="application/xml")
        {
            try
            {
                // res starts as Ok and can only become DatabaseCredentialsRequired inside the
                // lambda; because the lambda captures it, a value set on a redirected attempt is
                // kept.
                RequestResult res = RequestResult.Ok;
                await CheckPrerequisites(checkApi);
                using (new NetworkActivityScope())
                {
                    using (var response = await HandleRedirect(async () =>
                        {
                            var r = await CallMobileWebServiceImplAsync(session, path, arguments, postContent, contentType);
                            // A database-login error is detected from response headers, and the
                            // empty-content check below is then skipped because res is no longer
                            // Ok.
                            var hasDatabaseLoginError = r != null && HasDatabaseLoginError(r.Headers);
                            if (hasDatabaseLoginError)
                            {
                                res=RequestResult.DatabaseCredentialsRequired;
                            }
                            // The body is read synchronously as a string here. Example:
                            // expectResponseContent true and an empty body with res Ok throws; a
                            // null response gives a null comparison, which is not 0, so nothing is
                            // thrown.
                            if (res==RequestResult.Ok && expectResponseContent && r?.Content.ReadAsStringAsync().Result.Length == 0)
                            {
                                throw new System.ApplicationException("Web request failed, content is empty");
                            }
                            if (r != null)
                            {
                                // The cookie-based session ID is taken from every response,
                                // including a 302 that HandleRedirect will repeat.
                                session.TrySetCookieBasedSessionID(r.GetCookies());
                            }
                            return r;
                        }, session))
                    {
                        UpdateClientTimeouts(response);
                        // The body is buffered into memory and rewound so LogServiceResponse reads
                        // from the start, and the stream stays usable after the response is
                        // disposed at the end of the using block.
                        var memoryStream = new MemoryStream();
                        await response.Content.CopyToAsync(memoryStream);
                        memoryStream.Position = 0;

                        var loggedContent = LogServiceResponse(memoryStream,
                                                                    CreateUrl(session, path, arguments));

                        // If logging returns no stream, the caller gets the result code with a
                        // null stream.
                        return loggedContent != null
                            ? new Tuple<RequestResult, Stream>(res, loggedContent)
                            : new Tuple<RequestResult, Stream>(res, await Task.FromResult<Stream>(null));
                    }
                }
            }
            catch (WebException ex)
            {
                // CreateWebServiceException throws most mapped exceptions itself; only the generic
                // WebServiceException it returns is thrown here.
                throw CreateWebServiceException(ex);
            }
            catch (Javax.Net.Ssl.SSLHandshakeException ex)
            {
                throw CreateNetworkException(ex);
            }
            catch (Javax.Net.Ssl.SSLPeerUnverifiedException ex)
            {
                throw CreateNetworkException(ex);
            }
            catch (Java.IO.IOException ex)
            {
                throw CreateNetworkException(ex);
            }
            finally
            {
                // reset test exception
                serverTestExceptionCode = null;
            }
        }

        /// <summary>
        /// Call to Mobile Web Service
        /// </summary>
        /// <param name="path">Path (file)</param>
        /// <param name="arguments">Arguments</param>
        /// <param name="postContent">Posted content</param>
        /// <returns>Task for HttpResponseMessage</returns>
        private async Task<HttpResponseMessage> CallMobileWebServiceImplAsync(SessionIDContainer session, string path,
                                                         NameValueCollectionCore arguments, string postContent, string contentType, bool isRetry = false)
        {
            // The URL is rebuilt on each attempt, so a cookieless session part stored after a
            // redirect is included in the repeated request.
            var url = CreateUrl(session, path, arguments);
            var client = GetClientForSession(session);
            HttpRequestMessage message;
            // Any non-null postContent, even an empty string, makes this a POST with the given
            // content type; null makes it a GET.
            if (postContent != null)
            {
                message = new HttpRequestMessage(HttpMethod.Post, new Uri(url))
                {
                    Content = new StringContent(postContent, Encoding.UTF8, contentType)
                };
            }
            else
            {
                message = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            }
            // The bearer token is attached only in single-sign-on mode and only when a token
            // exists.
            if (authenticationMode == AuthenticationMode.SingleSignOn && !string.IsNullOrEmpty(AccessToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            }
            var response = await client.SendAsync(message);
            // isRetry stops the recursion after one retry. If HandleSingleSignOnLogin fails, the
            // 401 stays and CreateWebServiceExceptionAsync turns it into
            // AuthenticationFailedException.
            if (response.StatusCode == HttpStatusCode.Unauthorized && authenticationMode == AuthenticationMode.SingleSignOn && !isRetry)
            {
                var authenticationResult = await HandleSingleSignOnLogin(response);
                if (authenticationResult)
                {
                    response = await CallMobileWebServiceImplAsync(session, path, arguments, postContent, contentType, true);
                }
            }
            // The mapping returns null for 200 and 302 and throws for 404, 401, 407 and 500. For
            // any other status it returns an exception, which is thrown here; for example, a 403
            // becomes WebServiceException("Forbidden").
            var webException = await CreateWebServiceExceptionAsync(response);
            if (webException != null)
            {
                throw webException;
            }
            // Logged only after the response passed the status mapping.
            Logger.Log(LogLevel.Debug, LogScopes.WebService, "Calling URL " + url + ", credential: " + Credential);
            return response;
        }

        /// <summary>
        /// Cancels pending requests.
        /// </summary>
        protected override void CancelPendingRequests()
        {
            // Both clients are cancelled, so a running export is aborted together with ordinary
            // calls.
            CommonClient.CancelPendingRequests();
            ExportClient.CancelPendingRequests();
        }

        protected override async Task<Tuple<RequestResult, ExportDocument>> Export(SessionType sessionType, NameValueCollectionCore arguments,
                                            byte[] postData)
        {
            var sessionContainer = GetSessionIdContainer(sessionType);
            return await Export(sessionContainer, arguments, postData);
        }
        /// <summary>
        /// Sends arguments and optional JSON post data to the export handler and returns the
        /// decoded file name with the buffered body, or DatabaseCredentialsRequired without a
        /// document.
        /// </summary>
        private async Task<Tuple<RequestResult, ExportDocument>> Export(SessionIDContainer session, NameValueCollectionCore arguments,
                                                    byte[] postData)
        {
            string url;

            try
            {
                using (new NetworkActivityScope())
                {
                    await CheckPrerequisites(true);
                    // url is initialised before the lambda so the database-error log below always
                    // has a value; the lambda overwrites it on each attempt.
                    url = string.Empty;
                    using (
                        var response = await HandleRedirect(async () =>
                                                                {
                                                                    // The fixed export handler path is recombined on
                                                                    // each attempt so a new cookieless session part is
                                                                    // picked up.
                                                                    url = CreateUrl(session, @"Handlers/ExportForMobile.ashx", arguments);

                                                                    Logger.Log(LogLevel.Debug, LogScopes.WebService, "Calling URL " + url + ", credential: " + Credential);

                                                                    var message = await CallExportImpl(session, url, postData);
                                                                    // Cookies are read before HandleRedirect inspects
                                                                    // the status, so a redirected export still updates
                                                                    // the cookie-based session ID.
                                                                    session.TrySetCookieBasedSessionID(message.GetCookies());
                                                                    return message;
                                                                },
                                           session))
                    {
                        // On a database-login error the body is not read and no document is
                        // returned.
                        if (response != null && HasDatabaseLoginError(response.Headers))
                        {
                            Logger.Log(LogLevel.Debug, LogScopes.WebService, $@"Response of {url} with result {RequestResult.DatabaseCredentialsRequired}");
                            return new Tuple<RequestResult, ExportDocument>(RequestResult.DatabaseCredentialsRequired, null);
                        }

                        // Emptiness is judged by the Content-Length header only; a missing header
                        // gives null, not 0, and does not throw.
                        if (response?.Content.Headers.ContentLength == 0)
                        {
                            throw new Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException("Web request failed, content is empty");
                        }

                        var stream = new MemoryStream();

                        if (response?.Content != null)
                        {
                            await response.Content.CopyToAsync(stream);
                        }
                        // Rewound so the consumer of ExportDocument.Stream reads from the first
                        // byte.
                        stream.Position = 0;

                        // The Content-Location header carries the file name as Base64 of UTF-8
                        // bytes. Example: "cmVwb3J0Lnhsc3g=" decodes to "report.xlsx".
                        var exportDocument = new ExportDocument
                        {
                            Stream = stream,
                            FileName = Encoding.UTF8.GetString(Convert.FromBase64String(response.Content.Headers.ContentLocation.OriginalString))
                        };

                        return
                            new Tuple<RequestResult, ExportDocument>(RequestResult.Ok,
                                                                     exportDocument);
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException and SSLHandshakeException are converted here; every other
                // exception reaches the caller unchanged.
                throw CreateWebServiceException(ex);
            }
            catch (Javax.Net.Ssl.SSLHandshakeException ex)
            {
                throw CreateNetworkException(ex);
            }
        }

        /// <summary>
        /// Export Impl
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="postData">post data</param>
        /// <returns>Http Response Message Task</returns>
        private async Task<HttpResponseMessage> CallExportImpl(SessionIDContainer session, string url, byte[] postData, bool isRetry = false)
        {
            var client = GetClientForSession(session);
            HttpRequestMessage message;
            // The byte payload is decoded as UTF-8 and sent as application/json; null postData
            // makes the request a GET.
            if (postData != null)
            {
                message = new HttpRequestMessage(HttpMethod.Post, new Uri(url))
                    {
                        Content = new StringContent(Encoding.UTF8.GetString(postData), Encoding.UTF8, @"application/json")
                    };
            }
            else
            {
                message = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            }
            if (authenticationMode == AuthenticationMode.SingleSignOn && !string.IsNullOrEmpty(AccessToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            }
            var response = await client.SendAsync(message);
            // Same single single-sign-on retry as the mobile-service path, guarded by isRetry.
            if (response.StatusCode == HttpStatusCode.Unauthorized && authenticationMode == AuthenticationMode.SingleSignOn && !isRetry)
            {
                var authenticationResult = await HandleSingleSignOnLogin(response);
                if (authenticationResult)
                {
                    response = await CallExportImpl(session, url, postData, true);
                }
            }
            var webException = await CreateWebServiceExceptionAsync(response);
            if (webException != null)
            {
                throw webException;
            }
            return response;
        }

        /// <summary>
        /// Every named web method is posted under the Services/DeltaMaster.asmx path through
        /// GenericAjaxCall.
        /// </summary>
        protected override async Task<HttpResponseMessage> CallWebServiceAsync(string method, byte[] postData, NameValueCollectionCore arguments)
        {
            // file name conform server calling
            return await GenericAjaxCall("Services/DeltaMaster.asmx/" + method, HttpMethod.Post.Method, postData, arguments);
        }

        protected override async Task<HttpResponseMessage> GenericAjaxCall(string relativeUrl, string httpMethod, byte[] postData,
                                                  NameValueCollectionCore arguments)
        {
            using (new NetworkActivityScope())
            {
                await CheckPrerequisites(true);
                // Generic ajax calls always use the common session and client.
                return await HandleRedirect(async () =>
                    {
                        // A null argument collection is replaced by a new one because a
                        // client-type pair is added below.
                        if (arguments == null)
                        {
                            arguments = new NameValueCollectionCore();
                        }

                        // This adds to the caller's own collection and runs again on each redirect
                        // repeat.
                        arguments.Add(@"ct", @"ios");

                        var url = CreateUrl(_commonSessionID, relativeUrl, arguments);
                        Logger.Log(LogLevel.Debug, LogScopes.WebService, "Calling URL " + relativeUrl);
                        var response = await GenericAjaxCallImpl(url, httpMethod, postData);
                        // A database-login error is only logged here; the response is still
                        // returned, and the caller can inspect its headers.
                        if (response != null && HasDatabaseLoginError(response.Headers))
                        {
                            Logger.Log(LogLevel.Debug, LogScopes.WebService, $@"Response of {relativeUrl} with result {RequestResult.DatabaseCredentialsRequired}");
                        }
                        Logger.Log(LogLevel.Debug, LogScopes.WebService, "Call returned " + relativeUrl);

                        _commonSessionID.TrySetCookieBasedSessionID(response.GetCookies());
                        return response;
                    },
                    _commonSessionID);
            }
        }

        /// <summary>
        /// GenericAjaxCall Impl
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="httpMethod">http Method</param>
        /// <param name="postData">post data</param>
        private async Task<HttpResponseMessage> GenericAjaxCallImpl(string url, string httpMethod, byte[] postData, bool isRetry = false)
        {
            var client = GetClientForSession(_commonSessionID);
            HttpRequestMessage message;
            // The method name is compared case-insensitively; anything other than POST becomes a
            // GET. A POST needs non-null postData because Encoding.GetString throws on null.
            if (string.Equals(HttpMethod.Post.Method, httpMethod, StringComparison.InvariantCultureIgnoreCase))
            {
                message = new HttpRequestMessage(HttpMethod.Post, new Uri(url))
                    {
                        Content = new StringContent(Encoding.UTF8.GetString(postData), Encoding.UTF8, @"application/json")
                    };
            }
            else
            {
                message = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            }
            // Marks the request as an XMLHttpRequest, as browser ajax calls do.
            message.Headers.Add(@"X-Requested-With", @"XMLHttpRequest");
            if (authenticationMode == AuthenticationMode.SingleSignOn && !string.IsNullOrEmpty(AccessToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            }
            var response = await client.SendAsync(message);
            // Same single retry, but no status mapping follows, so non-OK responses reach the
            // caller as they are.
            if (response.StatusCode == HttpStatusCode.Unauthorized && authenticationMode == AuthenticationMode.SingleSignOn && !isRetry)
            {
                var authenticationResult = await HandleSingleSignOnLogin(response);
                if (authenticationResult)
                {
                    response = await GenericAjaxCallImpl(url, httpMethod, postData, true);
                }
            }
            return response;
        }

        private async Task<HttpResponseMessage> HandleRedirect(Func<Task<HttpResponseMessage>> getResponse,
                                                               SessionIDContainer              session)
        {
            // A response that is not a 302, including null, ends the loop. The first 302 stores
            // the cookieless ID and repeats the send; a second 302 throws, so there are at most
            // two sends.
            var redirects = 0;
            HttpResponseMessage response;
            while (true)
            {
                response = await getResponse();
                if (response?.StatusCode != HttpStatusCode.Redirect)
                {
                    break;
                }

                Logger.LogWarning(@"*** Redirect occurred ***");

                ++redirects;
                if (redirects == 2)
                {
                    throw new Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException(@"Too many redirects");
                }
                // The cookieless session ID is stored before the repeat so the next CreateUrl call
                // includes it in the path.
                session.SetCookielessSessionID(response);
            }

            return response;
        }

        private string CreateUrl(SessionIDContainer session, string path, NameValueCollectionCore arguments)
        {
            // A null collection is replaced. When a test exception code is set, force-exc is added
            // to the collection that is passed in.
            arguments = arguments ?? new NameValueCollectionCore();
            if (serverTestExceptionCode.HasValue)
            {
                arguments.Add(@"force-exc", serverTestExceptionCode.Value.ToString());
            }

            // Builds one name=value pair for each value of each name, escaping values but not
            // names. Example: a with values 1 and 2 plus b with value "x y" gives
            // "?a=1&a=2&b=x%20y"; an empty collection gives "".
            var args = arguments.Count > 0 ? @"?" + arguments.Cast<string>().SelectMany(name => arguments.GetValues(name), (name, value) => new KeyValuePair<string, string>(name, value)).Select(nameValue => nameValue.Key + @"=" + Uri.EscapeDataString(nameValue.Value)).Join(@"&") : @"";
            return @"http" + (SecureConnection ? @"s" : string.Empty) + @"://" + Server + @"/" + session.GetCookielessSessionUrlPart() + path + args;
        }

        private HttpClient GetClientForSession(SessionIDContainer session)
        {
            // Containers are compared by reference, so only the two instance fields are accepted.
            if (session != _commonSessionID && session != _exportSessionID)
            {
                throw new ArgumentException("Unknown session container. Cannot find according HttpClient.", nameof(session));
            }

            HttpClient client = null;
            NativeMessageHandler handler = null;

            if (session == _commonSessionID)
            {
                client = CommonClient;
                handler = _commonHandler;
            }

            if (session == _exportSessionID)
            {
                client = ExportClient;
                handler = _exportHandler;
            }

            // In Anonymous and Standard modes the current credential is copied onto the handler on
            // every call, so credential changes apply to the next request; in single-sign-on mode
            // the handler credentials are not touched here.
            if (handler != null &&
                (authenticationMode == AuthenticationMode.Anonymous ||
                 authenticationMode == AuthenticationMode.Standard))
            {
                handler.Credentials = Credential.ToNetworkCredential();
            }

            return client;
        }

        /// <summary>
        /// Create http Client
        /// </summary>
        /// <returns>http Client</returns>
        private (HttpClient, NativeMessageHandler) CreateClient(SessionIDContainer session)
        {
            // No native cookie handler is passed; cookies are kept in the CookieContainer set
            // below.
            var handler = new NativeMessageHandler(false, true, (NativeCookieHandler)null);
            // The client and the handler both get RequestTimeout; CreateClients later overrides
            // the export pair.
            var client = new HttpClient(handler) { Timeout = RequestTimeout };
            handler.Timeout = RequestTimeout;

            // Every request sends this fixed User-Agent value.
            client.DefaultRequestHeaders.TryAddWithoutValidation(@"User-Agent", @"DeltaMasterApp/6.0 (iPad, AppleWebKit)");

            if (Localization == null)
            {
                throw new Pelmerel.Mobile.Commons.Core.Exceptions.ApplicationException("Localization must be specified");
            }
            client.DefaultRequestHeaders.TryAddWithoutValidation(@"Accept-Language", Localization);

            // Automatic redirects are off so that 302 responses reach HandleRedirect, which takes
            // the cookieless session ID from them.
            handler.AllowAutoRedirect = false;
            handler.AddBasicAuthenticationHeaderToRequests = true;
            // Each client gets its own cookie container, so the common and export sessions keep
            // separate cookies.
            handler.CookieContainer = new CookieContainer();
            handler.UseCookies = true;
            return (client, handler);
        }

        private WebServiceException CreateWebServiceException(WebException ex)
        {
            // The response can be null, which is why every status test below checks it first.
            var response = (HttpWebResponse)ex.Response;
            // Timeouts become RequestTimeoutException. Any other non-protocol error, or a protocol
            // error with 404, becomes NetworkException.
            if (ex.Status == WebExceptionStatus.Timeout)
            {
                throw new RequestTimeoutException(ex);
            }
            if (ex.Status != WebExceptionStatus.ProtocolError ||
                response != null && response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NetworkException(ex);
            }
            if ((response != null && response.StatusCode == HttpStatusCode.Unauthorized) ||
                (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
            {
                var authException = new AuthenticationFailedException(ex);
                authException.Data.Add(@"authenticationMode", authenticationMode);
                throw authException;
            }

            if (response != null && response.StatusCode == HttpStatusCode.InternalServerError)
            {
                var serverError = ParseServerError(response, ex);
                // Server error code 5 clears the common session and then still falls through to
                // ServerException.
                if (serverError.Code == 5)
                {
                    _commonSessionID.Clear();
                }
                // Codes 80 and 85 mean ObjectNotExistingException and code 103 means
                // SessionExpiredException; any other code becomes ServerException carrying the
                // parsed error.
                if (serverError.Code == 80 || serverError.Code == 85)
                {
                    throw new ObjectNotExistingException(ex);
                }
                if (serverError.Code == 103)
                {
                    throw new SessionExpiredException(ex);
                }
                throw new ServerException(serverError, ex);
            }

            // Reached only for protocol errors with a null response or an unmapped status.
            return new WebServiceException(ex);
        }

        private async Task<WebServiceException> CreateWebServiceExceptionAsync(HttpResponseMessage response)
        {
            // A redirect is no failure: HandleRedirect takes the cookieless session from it and repeats the call.
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Redirect)
            {
                // Only 200 and 302 count as success; other 2xx codes fall to the generic case, so
                // a 204 becomes WebServiceException("NoContent").
                return null;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 is reported as a network failure with an empty message.
                throw new NetworkException(string.Empty);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized ||
                response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
            {
                // No WebException exists on this path, so a typed null picks the matching
                // constructor.
                var authException = new AuthenticationFailedException((WebException)null);
                authException.Data.Add(@"authenticationMode", authenticationMode);
                throw authException;
            }

            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                // The error details are read from the response body and mapped with the same codes
                // as the WebException path.
                var serverError = await ParseServerError(response);
                if (serverError.Code == 5)
                {
                    _commonSessionID.Clear();
                }
                if (serverError.Code == 80 || serverError.Code == 85)
                {
                    throw new ObjectNotExistingException((WebException)null);
                }
                if (serverError.Code == 103)
                {
                    throw new SessionExpiredException((WebException)null);
                }
                throw new ServerException(serverError, (WebException)null);
            }

            // Returned rather than thrown; both callers throw it themselves.
            return new WebServiceException(response.StatusCode.ToString());
        }

        private NetworkException CreateNetworkException(Java.IO.IOException ex)
        {
            // The Java exception's type name is appended to its message, for example "...
            // (SSLHandshakeException)".
            return new NetworkException(ex.Message + @" (" + ex.GetType().Name + @")");
        }

        /// <summary>
        /// Callback that validates received certificate
        /// </summary>
        private bool IsCertificateValid(object                           sender,
                                        System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                        System.Security.Cryptography.X509Certificates.X509Chain       chain,
                                        System.Net.Security.SslPolicyErrors                          sslPolicyErrors)
        {
            // Logs the policy verdict, and notes when checking is switched off.
            Logger.Log(LogLevel.Debug, LogScopes.WebService, @"Server certificate " + (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None ? @"ok" : @"not ok (" + sslPolicyErrors + @")") + (CheckServerCertificate ? @"" : @", but ignored"));

            // With CheckServerCertificate off, every certificate is accepted.
            if (!CheckServerCertificate)
            {
                return true;
            }

            // Any chain or name policy error rejects the connection before the pinning test.
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
            {
                return false;
            }

            var serial = certificate?.GetSerialNumberString();

            // With pinning active, the certificate's serial-number string must equal
            // CertificateFingerprint; a null certificate gives a null serial. With pinning off,
            // any certificate that passed the policy check is accepted.
            return !Pelmerel.Mobile.DeltaMaster.Core.Utils.ServicesCore.FixedServerSettings.SSLPinningActive || serial == Pelmerel.Mobile.DeltaMaster.Core.Utils.ServicesCore.FixedServerSettings.CertificateFingerprint;
        }

        protected override void UpdateClientHandlerTimeouts(TimeSpan timeout)
        {
            // Both handlers are set, so CreateClients must have run before this is called.
            _commonHandler.Timeout = timeout;
            _exportHandler.Timeout = timeout;
        }

        protected override void SaveAccessToken()
        {
            // The settings service is resolved from the MvvmCross container, and the current
            // tokens are written into the selected server settings and saved.
            var settingsService = Mvx.IoCProvider.Resolve<ICoreSettingsService>();
            var serverSettings = settingsService.GetSelected();
            serverSettings.AccessToken = AccessToken;
            serverSettings.RefreshToken = RefreshToken;
            settingsService.Update(serverSettings);
        }
    }
}
