using System;

namespace Pelmerel.Mobile.Commons.Core.Net
{
	/// <summary>
	/// Provides data for the Elapsed event of Timer.
	/// </summary>
	public class ElapsedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ElapsedEventArgs"/> class.
		/// </summary>
		/// <param name="signalTime">The time the <see cref="Timer.Elapsed"/> event began.</param>
		public ElapsedEventArgs(DateTime signalTime)
		{
			// Passed in as given; no time zone conversion happens here.
			SignalTime = signalTime;
		}
		/// <summary>
		/// Gets the time the registered <see cref="Timer.Elapsed"/> event started.
		/// </summary>
		public DateTime SignalTime { get; }
	}
}
