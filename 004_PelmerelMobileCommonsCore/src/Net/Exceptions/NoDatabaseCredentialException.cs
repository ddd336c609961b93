/*
 * Fixed-message WebServiceException for a missing database credential that carries no inner
 * exception.
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class NoDatabaseCredentialException: WebServiceException {

        public NoDatabaseCredentialException(): base("Database credential not specified") {
        }
    }
}
