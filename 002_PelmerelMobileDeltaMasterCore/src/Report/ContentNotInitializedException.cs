using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.Report
{
    /// <summary>
    /// Exception thrown when content could not be initialized
    /// </summary>
    public class ContentNotInitializedException : Exception
    {
        /// <summary>
        /// Default ctor
        /// </summary>
        public ContentNotInitializedException()
            : base("Content could not be initialized")
        {
        }

        /// <summary>
        /// Constructs an exception with the given message
        /// </summary>
        /// <param name="message">The exception message for the error</param>
        public ContentNotInitializedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructs an exception with the given message and an inner exception
        /// </summary>
        /// <param name="message">The exception message for the error</param>
        /// <param name="innerException">The inner exception</param>
        public ContentNotInitializedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
