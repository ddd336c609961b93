/*
 * Fixed-message WebServiceException for an invalid server URL that carries no inner exception.
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class InvalidUrlException: WebServiceException {

        public InvalidUrlException(): base("Server URL is invalid") {
        }
    }
}
