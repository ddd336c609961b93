/*
 * Wraps an inner exception as a WebRequestException with a fixed not-modified message.
 */
using System;

namespace Pelmerel.Mobile.Commons.Core.Exceptions
{
    public class NotModifiedException : WebRequestException
    {
        public NotModifiedException(Exception inner) : base("Content was not modified", inner) { }
    }
}
