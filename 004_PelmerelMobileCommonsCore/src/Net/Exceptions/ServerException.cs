/*
 * Pairs a ServerError with its WebException and builds Message from the error's code, title and
 * message each time Message is read.
 */
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions {

    public class ServerException: WebServiceException {

        public ServerError ServerError { get; private set; }

        public override string Message {
            get {
                return "ServerException " + ServerError.Code + ": " + ServerError.Title + ", " + ServerError.Message;
            }
        }

        /// <summary>
        /// The base constructor only receives the inner exception, and its default message is
        /// hidden by the Message override above.
        /// </summary>
        public ServerException(ServerError serverError, WebException inner): base(inner) {

            ServerError = serverError;
        }
    }
}
