/*
 * Reports a network error either by wrapping a WebException under a fixed message or by using a
 * caller-supplied message alone.
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {

    public class NetworkException : WebServiceException {

        public NetworkException(WebException inner) : base("Network error", inner) {
		}
		public NetworkException(string message) : base(message) {
		}
    }
}
