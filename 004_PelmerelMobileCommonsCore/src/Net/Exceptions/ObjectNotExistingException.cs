using System;
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions
{
    /// <summary>
    /// If this exception is thrown you should refresh the list 
    /// so that the containing object is gone.
    /// </summary>
    public class ObjectNotExistingException : WebServiceException
    {
        /// <summary>
        /// The message says "Object deleted". The summary asks callers to reload the list rather
        /// than retry.
        /// </summary>
        public ObjectNotExistingException(WebException inner) : base("Object deleted", inner) {
        }
    }
}
