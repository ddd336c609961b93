/*
 * Wraps a WebException as the inner exception under the fixed message "Request timeout".
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {

    public class RequestTimeoutException: WebServiceException {

        public RequestTimeoutException(WebException inner): base("Request timeout", inner) {
        }
    }
}
