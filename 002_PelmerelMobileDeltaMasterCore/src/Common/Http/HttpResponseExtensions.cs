/*
 * Turns the Set-Cookie headers of an HTTP response into a CookieCollection by parsing them into a
 * scratch CookieContainer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common.Http
{
    public static class HttpResponseExtensions
    {
        public static CookieCollection GetCookies(this HttpResponseMessage response)
        {
            if (response == null)
            {
                // A null response gives an empty collection instead of throwing.
                return new CookieCollection();
            }
            Uri responseUri = response.RequestMessage.RequestUri;
            CookieContainer cookieContainer = new CookieContainer();
            if (response.Headers.TryGetValues("set-cookie", out IEnumerable<string> cookies))
            {
                foreach (var cookie in cookies)
                {
                    // Each header value is parsed against the request URI, which supplies the
                    // default domain and path; cookies are then read back for that same URI.
                    cookieContainer.SetCookies(responseUri, cookie);
                }
            }
            return cookieContainer.GetCookies(responseUri);
        }
    }
}
