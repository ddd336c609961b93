/*
 * Runs a synchronous or asynchronous action and logs any exception it throws instead of passing it
 * on. The logger is created lazily from the MvvmCross IoC container. The other helpers pick a
 * singular or plural clause by count and read an indicator's value class, falling back to Neutral.
 */
using System;
using System.Threading.Tasks;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Microsoft.Extensions.Logging;
using MvvmCross;

namespace DeltaMasterApp.Mvx.Core.Common
{
	public class Util
	{
		private static ILogger _logger;
		private static ILogger Logger
		{
			get
			{
				// Until an ILoggerFactory is registered the logger stays null, so caught
				// exceptions go unlogged and the lookup repeats on each access.
				if (_logger == null && MvvmCross.Mvx.IoCProvider.CanResolve<ILoggerFactory>())
				{
					_logger = MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger(typeof(Util));
				}

				return _logger;
			}
		}

		public static void LogExceptions(Action action)
		{
			try
			{
				action.Invoke();
			}
			catch (Exception exception)
			{
				Logger?.LogError(exception, "Error while logging exception.");
			}
		}

		public static async Task LogExceptionsAsync(Func<Task> asyncAction)
		{
			try
			{
				await asyncAction.Invoke();
			}
			catch (Exception exception)
			{
				Logger?.LogError(exception, "Error while logging exception.");
			}
		}

		public static string ChooseClauseByNumber(int count, string singularClause, string pluralClause)
		{
			return (count == 1) ? singularClause : pluralClause;
		}

		public static IndicatorValueClass GetIndicatorValueClass(Indicator indicator)
		{
			return indicator == null || !indicator.ValueClass.HasValue ? IndicatorValueClass.Neutral : indicator.ValueClass.Value;
		}
	}
}
