/*
 * Hands out loggers by name or by type.
 */
namespace Pelmerel.Mobile.Commons.Core.Logging.NLog
{
    public interface ILogManager
    {
        ILogger GetLog(string loggerName);

        ILogger GetLog(System.Type loggerForType);
    }
}
