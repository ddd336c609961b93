/*
 * Wraps an inner exception as a WebRequestException with a fixed unable-to-load message.
 */
using System;

namespace Pelmerel.Mobile.Commons.Core.Exceptions
{
    public class UnableToLoadException : WebRequestException
    {
        public UnableToLoadException(Exception inner) : base("Unable to load URL", inner) { }
    }
}
