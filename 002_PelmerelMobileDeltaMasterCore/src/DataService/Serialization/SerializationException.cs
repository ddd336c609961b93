/*
 * Wraps any read or write failure under a fixed message and keeps the original as the inner
 * exception.
 */
using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.DataService.Serialization
{
    public class SerializationException : Exception
    {
        public SerializationException(Exception ex)
            : base("De/Serialization failed", ex)
        {}
    }
}
