/*
 * Fixed-message WebServiceException for an unspecified host that carries no inner exception.
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class NoHostException: WebServiceException {

        public NoHostException(): base("Host is not specified") {
        }
    }
}
