/*
 * Event data for ITimer.Elapsed, holding the moment the signal was raised.
 */
using System;

namespace Pelmerel.Mobile.DeltaMaster.Core.Common
{
    public class ElapsedEventArgs : EventArgs
    {
        public ElapsedEventArgs(DateTime signalTime)
        {
            SignalTime = signalTime;
        }

        public DateTime SignalTime { get; }
    }
}
