/*
 * Calls into a web page asynchronously: invokes a method on an object reference, with or without a
 * typed result, or evaluates JavaScript to a string.
 */
using System.Threading.Tasks;

namespace Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl
{
    public interface IWebPageProxy
    {
        Task InvokeVoidMethod(string objRef, string methodName, params object[] arguments);
        Task<T> InvokeMethod<T>(string objRef, string methodName, params object[] arguments);
        Task<string> EvaluateJavaScript(string javaScript);
    }
}
