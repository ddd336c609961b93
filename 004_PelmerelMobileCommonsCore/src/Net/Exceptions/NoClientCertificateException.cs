/*
 * Fixed-message WebServiceException for a missing client certificate that carries no inner
 * exception.
 */
namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {
    public class NoClientCertificateException: WebServiceException {

        public NoClientCertificateException(): base("Client Certificate not provided") {
        }
    }
}
