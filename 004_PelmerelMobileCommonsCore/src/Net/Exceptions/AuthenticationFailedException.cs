/*
 * Wraps a WebException as the inner exception under the fixed message "Authentication failed".
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {

    public class AuthenticationFailedException: WebServiceException {

        public AuthenticationFailedException(WebException inner): base("Authentication failed", inner) {
        }
    }
}
