using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl
{
    /// <summary>
    /// Exception for errors while loading a web view
    /// </summary>
    public class WebViewLoadBaseException : Exception
    {
        /// <summary>
        /// Constructs an exception without any message
        /// </summary>
        public WebViewLoadBaseException()
        {
        }

        /// <summary>
        /// Constructs an exception with the given message
        /// </summary>
        /// <param name="message">The exception message for the error</param>
        public WebViewLoadBaseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructs an exception with the given message and an inner exception
        /// </summary>
        /// <param name="message">The exception message for the error</param>
        /// <param name="innerException">The inner exception</param>
        public WebViewLoadBaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
