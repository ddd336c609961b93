using System.Net;
using System.Net.Http;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Session
{
    /// <summary>
    /// Provides the SessionID and cross-platform helper methods.
    /// </summary>
    public class SessionIDContainer
    {
        public SessionID? SessionID { get; private set; }

        /// <summary>
        /// Raised when the session ID changes, i.e. when re-authentication is occurring
        /// </summary>
        public event System.Action? Changed;

        /// <summary>
        /// Try to retrieve the session ID from a cookie set by the server
        /// </summary>
        public void TrySetCookieBasedSessionID(CookieCollection cookies)
        {
            // Without this cookie the current session stays as it is and no event is raised.
            var cookie = cookies[SessionID.SessionCookieName];

            if (cookie != null)
                SetSessionID(SessionID.FromCookie(cookie));
        }


        /// <summary>
        /// Try to retrieve the session ID from a redirect URL
        /// </summary>
        public void SetCookielessSessionID(WebResponse response)
        {
            var url = response.Headers["Location"];
            // A response without a Location header carries no cookieless session ID, so this
            // throws rather than keeping the old one.
            if (url == null)
                throw new System.ApplicationException("No session ID found");

            SetSessionID(SessionID.FromCookielessUrl(url));
        }


        /// <summary>
        /// Try to retrieve the session ID from a redirect URL
        /// </summary>
        public void SetCookielessSessionID(HttpResponseMessage response)
        {
            var url = response.Headers.Location?.OriginalString;
            if (url == null)
                throw new System.ApplicationException("No session ID found");

            SetSessionID(SessionID.FromCookielessUrl(url));
        }


        /// <summary>
        /// Set a new session ID, raising <see cref="Changed"/> if it changed
        /// </summary>
        private void SetSessionID(SessionID newSessionID)
        {
            // Compares the ID strings, so receiving the same ID again leaves Changed silent, while
            // any first ID always counts as a change.
            bool changed = (SessionID == null) || (SessionID.Value != newSessionID.Value);
            SessionID = newSessionID;

            // Raised only after the new ID is stored, so handlers already see it through
            // SessionID.
            if (changed && Changed != null)
                Changed();
        }


        /// <summary>
        /// Create a cookie container containing the session ID
        /// </summary>
        public CookieContainer CreateSessionCookieContainer()
        {
            // With no session, requests go out with an empty container.
            return (SessionID != null)
                ? SessionID.CreateSessionCookieContainer()
                : new CookieContainer();
        }


        /// <summary>
        /// Returns the cookieless URL part to use for following requests
        /// </summary>
        public string GetCookielessSessionUrlPart()
        {
            // Empty when there is no session, so callers can append it unconditionally.
            return (SessionID != null) ? SessionID.GetCookielessSessionUrlPart() : "";
        }


        /// <summary>
        /// Clears the session, raising <see cref="Changed"/> if necessary
        /// </summary>
        public void Clear()
        {
            // Clearing an already empty container raises no event.
            bool changed = SessionID != null;
            SessionID = null;

            if (changed && Changed != null)
                Changed();
        }

        public override string ToString()
        {
            return SessionID != null
                ? SessionID.Value!
                : "<none>";
        }
    }
}
