/*
 * Fixed-message exception with a null inner exception; the cast selects the base constructor that
 * takes a message and a WebException.
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class NetworkNotAvailableException : WebServiceException {

        public NetworkNotAvailableException() : base("No network available", null as WebException) {
        }
    }
}
