// Stands in for ModernHttpClient's NativeMessageHandler (and the Xamarin.Android.Net namespace 001
// imports): .NET's HttpClientHandler does the HTTP work; this adds the handler's own timeout and,
// when asked, a preemptive Basic authorization header from Credentials.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeCookieHandler { }

    public class NativeMessageHandler : HttpClientHandler
    {
        public NativeMessageHandler() { }
        public NativeMessageHandler(bool throwOnCaptiveNetwork, bool customSSLVerification, NativeCookieHandler cookieHandler = null) { }

        public TimeSpan Timeout { get; set; }
        public bool AddBasicAuthenticationHeaderToRequests { get; set; }
        /// <summary>Settable after the first request, as on the device (the base handler refuses that).</summary>
        public new System.Net.ICredentials Credentials { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (AddBasicAuthenticationHeaderToRequests && request.Headers.Authorization == null
                && Credentials?.GetCredential(request.RequestUri, "Basic") is { UserName.Length: > 0 } credential)
            {
                var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", token);
            }
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            if (Timeout > TimeSpan.Zero)
                timeout.CancelAfter(Timeout);
            try
            {
                return await base.SendAsync(request, timeout.Token);
            }
            catch (HttpRequestException e) when (e.StatusCode == null)
            {
                // The device's HTTP stack reports a connection that cannot be made (refused,
                // unknown host, reset) as a java.io.IOException.
                throw new Java.IO.IOException(e.Message);
            }
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : HttpClientHandler { }
}
