/*
 * Timer abstraction raising Elapsed with ElapsedEventArgs; NetworkActivityIndicator resolves one
 * from the IoC container.
 */
using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common
{
    public interface ITimer
    {
        double Interval { get; set; }
        bool AutoReset { get; set; }
        bool Enabled { get; set; }

        void Start();
        void Stop();
        event EventHandler<ElapsedEventArgs> Elapsed;
    }
}
