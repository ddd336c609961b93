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
            return await base.SendAsync(request, timeout.Token);
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : HttpClientHandler { }
}
