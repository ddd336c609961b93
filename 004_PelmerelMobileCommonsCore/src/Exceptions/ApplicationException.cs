using System;

namespace Pelmerel.Mobile.Commons.Core.Exceptions
{
    /// <summary>
    /// Signals an error in the app's own logic (not System.ApplicationException).
    /// </summary>
    public class ApplicationException : Exception
    {
        public ApplicationException(string message) : base(message) { }
    }
}
