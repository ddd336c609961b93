using System;

namespace Pelmerel.Mobile.Commons.Core.Exceptions
{
    /// <summary>
    /// Base of the failures of a single web request, wrapping the underlying failure.
    /// </summary>
    public class WebRequestException : Exception
    {
        public WebRequestException(string message, Exception inner) : base(message, inner) { }
    }
}
