/*
 * Timer contract: interval, repeat flag, enabled state, start and stop, and an Elapsed event.
 */
namespace Pelmerel.Mobile.Commons.Core.Net
{
    public interface ITimer
    {
        double Interval { get; set; }

        bool AutoReset { get; set; }

        bool Enabled { get; set; }

        void Start();

        void Stop();

        event System.EventHandler<ElapsedEventArgs> Elapsed;
    }
}
