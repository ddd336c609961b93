/*
 * Base type of these network exceptions; its constructors accept a WebException with a default
 * message, a message together with a WebException, or a message alone.
 */
using System;
using System.Net;

namespace Pelmerel.Mobile.Commons.Core.Net.Exceptions
{
    public class WebServiceException: Exception
    {
        public WebServiceException(WebException inner): base("Web service call failed", inner)
        {
        }
		public WebServiceException(string message, WebException inner) : base(message, inner)
		{
		}
        public WebServiceException(string message) : base(message)
        {
        }
    }
}
