/*
 * Logger contract with six levels from Trace to Fatal, each taking a text and optional arguments.
 */
namespace Pelmerel.Mobile.Commons.Core.Logging.NLog
{
    public interface ILogger
    {
        void Trace(string text, params object[] args);

        void Debug(string text, params object[] args);

        void Info(string text, params object[] args);

        void Warn(string text, params object[] args);
        
        void Error(string text, params object[] args);

        void Fatal(string text, params object[] args);
    }
}
