/*
 * Fixed-message WebServiceException for an incompletely specified credential that carries no inner
 * exception.
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class NoCredentialException: WebServiceException {

        public NoCredentialException(): base("Credential not fully specified") {
        }
    }
} 
