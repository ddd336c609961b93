/*
 * Wraps a WebException as the inner exception under the fixed message "Session expired".
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {

    public class SessionExpiredException : WebServiceException {

        public SessionExpiredException(WebException inner) : base("Session expired", inner) {
        }
    }
}
