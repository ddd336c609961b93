/*
 * Holds an ASP.NET session identifier that comes either from a cookieless URL or from a cookie. It
 * turns that identifier back into what a request needs: a URL segment in the cookieless case, or a
 * cookie container in the cookie case. Instances come only from the two factory methods. These fix
 * IsCookieBased and keep the cookie only in the cookie case.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Session
{
    public class SessionID
    {
        public const string SessionCookieName = "ASP.NET_SessionId";

        /// <summary>
        /// This is null for IDs taken from a URL, and CreateSessionCookieContainer reads it only
        /// when IsCookieBased is true.
        /// </summary>
        private readonly Cookie _sessionCookie;


        public string Value { get; }
        public bool IsCookieBased { get; }

        private SessionID(string value, bool isCookieBased, Cookie sessionCookie)
        {
            Value = value;
            IsCookieBased = isCookieBased;
            _sessionCookie = sessionCookie;
        }

        public static SessionID FromCookielessUrl(string url)
        {
            return new SessionID(ExtractIDFromUrl(url), false, null);
        }

        public static SessionID FromCookie(Cookie sessionCookie)
        {
            return new SessionID(sessionCookie.Value, true, sessionCookie);
        }

        internal static string ExtractIDFromUrl(string url)
        {
            var regEx = new Regex(
                @"/ \( S \( (?<id> [^)]+) \) \) /",
                RegexOptions.IgnorePatternWhitespace);
            Match match = regEx.Match(url);
            if (!match.Success) throw new ApplicationException("No session ID found");

            return match.Groups["id"].Value;
        }

        public string GetCookielessSessionUrlPart()
        {
            // For the ID abc123 this yields "(S(abc123))/", with a trailing slash but no leading
            // one.
            return IsCookieBased ? "" : $"(S({Value}))/";
        }

        public CookieContainer CreateSessionCookieContainer()
        {
            var cookieContainer = new CookieContainer(1);
            if (IsCookieBased)
                cookieContainer.Add(_sessionCookie);
            return cookieContainer;
        }
    }
}
