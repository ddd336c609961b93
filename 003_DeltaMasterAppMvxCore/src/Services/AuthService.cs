/*
 * Runs login and token refresh against an OpenID discovery document that is fetched anew for each
 * call, and turns the token endpoint's JSON into an AuthResult. Login waits on a
 * TaskCompletionSource until ProcessResponse delivers the redirect URI, so the returned task stays
 * pending until the platform passes that redirect in. A bad redirect or a refused token request
 * yields an unauthenticated AuthResult. Network errors and JSON that cannot be parsed still throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DeltaMasterApp.Core.Services;
using DeltaMasterApp.Core.Settings;
using MvvmCross.Plugin.WebBrowser;
using Newtonsoft.Json.Linq;

namespace DeltaMasterApp.Mvx.Core.Services
{
    /// <summary>
    /// Single sign-on against the identity server that the DeltaMaster server names: the login page
    /// opens in the browser, the redirect back to the app is handed in through ProcessResponse, and
    /// its code is exchanged for tokens (OAuth 2.0 authorization code flow).
    /// </summary>
    public class AuthService : IAuthService
    {
        public const string RedirectUri = "deltamaster://auth";
        private const string ClientId = "mobile";

        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// Each Login replaces this, so only the newest login receives a redirect; a redirect meant
        /// for an older one then fails the state check.
        /// </summary>
        private TaskCompletionSource<Uri> _response;

        public event EventHandler ProcessCompleted;

        public bool UsesNativeUi { get; }

        public AuthService(bool usesNativeUi)
        {
            UsesNativeUi = usesNativeUi;
        }

        public async Task<AuthResult> Login(string authUri)
        {
            var configuration = JObject.Parse(await Client.GetStringAsync(authUri.TrimEnd('/') + "/.well-known/openid-configuration"));
            // A random value that the redirect must echo back, so a redirect not started by this
            // login is rejected.
            var state = Guid.NewGuid().ToString("N");
            _response = new TaskCompletionSource<Uri>();
            MvvmCross.Mvx.IoCProvider.Resolve<IMvxWebBrowserTask>().ShowWebPage(configuration.Value<string>("authorization_endpoint")
                + "?response_type=code&scope=openid%20offline_access&client_id=" + ClientId
                + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri) + "&state=" + state);

            // Waits for ProcessResponse. ProcessCompleted is raised whatever the redirect
            // contains.
            var query = ParseQuery(await _response.Task);
            ProcessCompleted?.Invoke(this, EventArgs.Empty);
            // A missing code, a missing state or a state that does not match returns an
            // unauthenticated result without calling the token endpoint.
            if (!query.TryGetValue("code", out var code) || !query.TryGetValue("state", out var returnedState) || returnedState != state)
            {
                return new AuthResult();
            }
            return await RequestTokens(configuration.Value<string>("token_endpoint"), new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" }, { "code", code }, { "redirect_uri", RedirectUri }, { "client_id", ClientId }
            });
        }

        public async Task<AuthResult> RefreshToken(string authUri, string refreshToken)
        {
            var configuration = JObject.Parse(await Client.GetStringAsync(authUri.TrimEnd('/') + "/.well-known/openid-configuration"));
            return await RequestTokens(configuration.Value<string>("token_endpoint"), new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" }, { "refresh_token", refreshToken }, { "client_id", ClientId }
            });
        }

        /// <summary>
        /// Takes the redirect back to the app after the login page.
        /// </summary>
        public void ProcessResponse(Uri uri)
        {
            // With no login in progress the URI is ignored, and TrySetResult also ignores a second
            // redirect for the same login.
            _response?.TrySetResult(uri);
        }

        private static async Task<AuthResult> RequestTokens(string tokenEndpoint, Dictionary<string, string> form)
        {
            var response = await Client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form));
            // Any non-success status gives an unauthenticated result. Tokens absent from the JSON
            // come back as null.
            if (!response.IsSuccessStatusCode)
            {
                return new AuthResult();
            }
            var tokens = JObject.Parse(await response.Content.ReadAsStringAsync());
            return new AuthResult
            {
                IsAuthenticated = true,
                AccessToken = tokens.Value<string>("access_token"),
                RefreshToken = tokens.Value<string>("refresh_token")
            };
        }

        private static Dictionary<string, string> ParseQuery(Uri uri)
        {
            // Example: "?code=a%20b&state=x&flag" gives code "a b", state "x" and flag "".
            // Splitting at the first '=' only keeps any '=' inside a value, and a repeated key
            // makes ToDictionary throw.
            return uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                      .Select(pair => pair.Split('=', 2))
                      .ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
        }
    }
}
