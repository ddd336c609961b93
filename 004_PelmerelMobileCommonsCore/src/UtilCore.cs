using System;
using Pelmerel.Mobile.Commons.Core.Logging;
using System.Drawing;
using MvvmCross;
using System.Threading.Tasks;


namespace Pelmerel.Mobile.Commons.Core
{
	/// <summary>
	/// Utility functions shared across all the native application pieces.
	/// </summary>
    public static class UtilCore
    {
		/// <summary>
		/// If set, the exception logging functions also flash an error sign after logging an exception.
		/// </summary>
		public static bool FlashOnException;

		/// <summary>
		/// Try the action and if it throws any exception log it and flash a sign if the properity is enabled..
		/// </summary>
		public static void LogExceptions(Action action)
		{
			// Every exception is caught and logged, including those from a null action, so the
			// caller never sees a failure.
			try {
				action.Invoke();
			}
			catch (Exception exception) {
				LogCore.Log.Error(exception);

				if (FlashOnException)
				{
					FlashErrorSign();
				}
			}
		}

        /// <summary>
        /// On failure, the fallback getter supplies the result; without one, default(T) is
        /// returned, e.g. null or 0. An exception from the getter itself is not caught.
        /// </summary>
        public static T LogExceptions<T>(Func<T> function, Func<T> returnValueGetterForException = null)
        {
			try {
				return function.Invoke();
			}
			catch (Exception exception) {
				LogCore.Log.Error(exception);

				if (FlashOnException)
				{
					FlashErrorSign();
				}

                return returnValueGetterForException == null ? default(T) : returnValueGetterForException.Invoke();
            }
        }

        /// <summary>
        /// Awaiting inside the try makes faults of the returned task logged as well. A null task
        /// from the delegate is also caught, because awaiting it throws.
        /// </summary>
        public static async Task LogExceptionsAsync(Func<Task> asyncAction)
        {
            try
            {
                await asyncAction.Invoke();
            }
            catch (Exception exception)
            {
                LogCore.Log.Error(exception);

                if (FlashOnException)
                {
                    FlashErrorSign();
                }
            }
		}


		private static void FlashErrorSign()
		{
		}

		/// <summary>
		/// Creates a color from an int value
		/// </summary>
		/// <param name="white">The amount of white</param>
		/// <returns></returns>
		public static Color ColorFromWhite(int white)
        {
            // No clamping: values outside 0 to 255 make Color.FromArgb throw.
            return Color.FromArgb(255, white, white, white);
        }

		/// <summary>
		/// Creates a white color from an unit value
		/// </summary>
		/// <param name="white">The amount of white</param>
		/// <returns></returns>
		public static Color ColorFromWhiteFloat(float white)
        {
            // Expects 0.0 to 1.0; 0.5 gives (int)127.5 = 127. Values outside the range throw in
            // FromArgb.
            return Color.FromArgb(255, (int)(white * 255), (int)(white * 255), (int)(white * 255));
        }

		/// <summary>
		/// Interpolates the specified start value to the end value.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="end">The end.</param>
		/// <param name="fraction">The fraction.</param>
		/// <returns></returns>
		public static Color Interpolate(Color start, Color end, double fraction)
        {
            // normalized value of color components
            double firstR = start.R / (double)255;
            double firstG = start.G / (double)255;
            double firstB = start.B / (double)255;
            double firstA = start.A / (double)255;

            double secondR = end.R / (double)255;
            double secondG = end.G / (double)255;
            double secondB = end.B / (double)255;
            double secondA = end.A / (double)255;

            // Fraction is not clamped; beyond 0..1 the channels can leave 0 to 255 and FromArgb
            // throws. Truncation means 0.5 between 0 and 255 gives 127.
            return Color.FromArgb((int)(Interpolate(firstA, secondA, fraction) * 255),
                                  (int)(Interpolate(firstR, secondR, fraction) * 255),
                                  (int)(Interpolate(firstG, secondG, fraction) * 255),
                                  (int)(Interpolate(firstB, secondB, fraction) * 255));
        }

        /// <summary>
        /// Linear: fraction 0 gives start and 1 gives end, e.g. (10, 20, 0.25) gives 12.5.
        /// </summary>
        public static double Interpolate(double start, double end, double fraction)
        {
            return start + (end - start) * fraction;
        }



        public static double GoldenRatio = 1.61803398874989;


		public enum ByteUnitSystem { Metric, Binary }

		/// <summary>
		/// Metric uses powers of 1000 ("1.5 kB"), Binary uses powers of 1024 with an "i" ("1.5
		/// kiB"). Plain bytes get no decimals, e.g. 999 gives "999 B" and 1536 in Binary gives "1.5
		/// kiB". Formatting uses the current culture.
		/// </summary>
		public static string FormatBytes(long bytes, ByteUnitSystem byteUnitSystem = ByteUnitSystem.Metric)
		{
            var unitSize = byteUnitSystem == ByteUnitSystem.Binary ? 1024 : 1000;
            var units = new[] { "", "k", "M", "G", "T", "P", "E" };
            long unit = 1;
            for (int i = 0; i < units.Length; i++) {
                // Integer division picks the first unit where the value is below one step.
                // Negative values always match at i == 0.
                if (bytes / unit < unitSize) {
                    var format = "{0:n" + (i == 0 ? 0 : 1) + "} {1}{2}B";
                    return string.Format(format, (float)bytes / unit, units[i], byteUnitSystem == ByteUnitSystem.Binary && i > 0 ? "i" : "");
                }
                else {
                    // With "E" the last unit, unit reaches 1000^6 at most, which still fits in a
                    // long.
                    unit *= unitSize;
                }                
            }
            // won't happen in the next decades
            return string.Format("{0} B", bytes);
		}
	}
}
