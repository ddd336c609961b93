/*
 * Bridges the report web page to the native app. Each exported method can be called from the
 * page's JavaScript, and it forwards to the hosting ApplicationView, writes to the app logger, or
 * proxies an HTTP request. The view is reached through a weakly held context, so every call that
 * needs the view does nothing once that context is gone or is not an ApplicationView. The two
 * Invoke methods answer asynchronously: they pass the request id the page supplied back to
 * SetProxiedWebRequestResponse, together with a success flag and the response body. When the data
 * service is offline, neither Invoke method sends anything; both only unblock the UI.
 */
using Android.Content;
using Android.Webkit;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Diagnostics;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMaster.Android.UI.App;
using DeltaMaster.Android.Views.App;
using DeltaMasterApp.Core.Pgk.Extensions;
using Java.Interop;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using Android.App;
using Android.Runtime;
using Pelmerel.Mobile.DeltaMaster.Core.Common.Collections;

namespace DeltaMaster.Android.ReportView
{
    /// <summary>
    /// Derives from Java.Lang.Object, which the Export attributes below need to make its methods
    /// visible to Java.
    /// </summary>
    public class AppConnector : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so this object does not keep the context alive; see GetActvity.
        /// </summary>
        private readonly WeakReference<Context> _contextRef;
        private readonly Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService _dataService;
        private readonly ILogger _logger;

        public int ID { get; set; }

        /// <summary>
        /// The logger and the data service come from the MvvmCross IoC container, so both must be
        /// registered before construction.
        /// </summary>
        public AppConnector(Context context)
        {
            _logger = Mvx.IoCProvider.Resolve<ILoggerFactory>().CreateLogger<AppConnector>();
            _contextRef = new WeakReference<Context>(context);
            _dataService = Mvx.IoCProvider.Resolve<Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService>();
        }

        /// <summary>
        /// Export gives the method a Java name, and JavascriptInterface lets page script call it;
        /// every exported method below carries the same pair.
        /// </summary>
        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void Log(string level, string message)
        {
            // The level name is matched to a LogLevel member while ignoring case, so "warning" and
            // "Warning" both give LogLevel.Warning. The entry is written under the ReportWebView
            // scope.
            var logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), level, true);
            _logger.Log(logLevel, LogScopes.ReportWebView, message);
        }

        /// <summary>
        /// Displays an alert box with the specified caption and message.
        /// </summary>
        /// <param name="caption">The title of the popup.</param>
        /// <param name="message">The message of the popup.</param>
        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void Alert(string caption, string message)
        {
            var activity = GetActvity();
            if (activity != null)
            {
                // A null caption falls back to Strings.Report. The fragment is shown on the
                // activity's FragmentManager with the tag "alert".
                AlertFragment.NewInstance(caption ?? Strings.Report, message).Show(activity.FragmentManager, "alert");
            }
        }

        /// <summary>
        /// Displays an error to the user. Generally used when an unexpected error occurred on the server side.
        /// </summary>
        /// <param name="caption"> The title of the error popup</param>
        /// <param name="message"> The error message.</param>
        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void ShowError(string caption, string message)
        {
            MakeToast("showError: " + caption + ", " + message);
            GetActvity()?.ShowError(caption, message);
        }

        /// <summary>
        /// Displays the UI that a critical error occurred. The message parameter usually only contains some hints for the support.
        /// </summary>
        /// <param name="message">some hints about the error addressed to support engineers.</param>
        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void ShowUnresolvableError(string message)
        {
            MakeToast("showUnresolvableError: " + message);
            // The support hints only go to the log; the user sees fixed error strings instead.
            _logger.LogInformation("Unresolved error in web view: " + message);
            GetActvity()?.ShowError(Strings.ErrorInReport, Strings.ReportDisplayErrorMessage);
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void NotifyFullReportSupportedChanged()
        {
            MakeToast("notifyFullReportSupportedChanged");
            GetActvity()?.NotifyFullReportSupportedChanged();
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void BlockUI()
        {
            MakeToast("blockUI");
            GetActvity()?.SetBlocked(true);
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void UnBlockUI()
        {
            MakeToast("unBlockUI");
            GetActvity()?.SetBlocked(false);
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void FullReportRequested()
        {
            MakeToast("fullReportRequested");

            GetActvity()?.FullReportRequested();
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void ReportIndicatorChanged(string data)
        {
            MakeToast("reportIndicatorChanged");
            try
            {
                // The data arrives as text and must be an integer string such as "3". Text such as
                // "abc" makes int.Parse throw, which is logged and leaves the view unchanged.
                var indicatorValue = new IndicatorValueClass(int.Parse(data));
                GetActvity()?.ReportIndicatorChanged(indicatorValue);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while changing report indicator.");
            }
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void ChangedToLinkedReport(int folderOrReportId)
        {
            MakeToast("changedToLinkedReport");

            GetActvity()?.ChangedToLinkedReport(folderOrReportId);
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public async void InvokeScriptService(string requestId, string servicePath, string methodName, string argsJson)
        {
            // While offline, no request is made and no response is sent for requestId; only the UI
            // block is lifted.
            if (_dataService.IsOffline)
            {
                GetActvity()?.SetBlocked(false);
                return;
            }

            // The JSON arguments are sent as the UTF-8 request body to the service method named by
            // methodName.
            var data = Encoding.UTF8.GetBytes(argsJson);

            try
            {
                // The response, stream and reader are disposed after the body has been read and
                // handed to the page as a success.
                using (var response = await Mvx.IoCProvider.Resolve<IProxiedAjaxRequestsService>().CallWebServiceBaseAsync(methodName, data))
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (StreamReader reader = new StreamReader(stream))
                {
                    var message = reader.ReadToEnd();
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, true, message);
                }
            }
            catch (WebException webException) when (webException.Response != null)
            {
                // For a WebException with a response the server's error body is passed to the page
                // as a failed response; one without a response is handled below.
                using (var reader = new StreamReader(webException.Response.GetResponseStream()))
                {
                    var response = reader.ReadToEnd();
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, false, response);
                }
            }
            catch (Exception e)
            {
                // Other failures are logged and reported to the page as unsuccessful with a null
                // body.
                _logger.LogError(e, "Error while invoking script service");

                try
                {
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, false, null);
                }

                catch (Exception)
                {
                    // Nothing to do, if invoking the javascript is not possible.
                }
            }
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public async void InvokeMvcRequest(string requestId, string controller, string action, string dataJson, bool cache, string httpMethod)
        {
            if (_dataService.IsOffline)
            {
                GetActvity()?.SetBlocked(false);
                return;
            }
            // For example, controller "Report" and action "Data" give "/MVC/Report/Data".
            var methodUrl = "/MVC/" + controller + "/" + action;
            NameValueCollectionCore getVariables = new NameValueCollectionCore();
            byte[] data = null;
            try
            {
                // The comparison is ordinal and case-sensitive, so only exactly "GET" sends
                // dataJson as query variables. Any other value, including "get", sends it as the
                // UTF-8 body.
                if (string.Equals("GET", httpMethod))
                {
                    //push the dataJson to get variables.
                    JObject record = JObject.Parse(dataJson);
                    // Each top-level property becomes one variable holding the token's string
                    // form, so {"id":5} gives id=5. dataJson must parse as a JSON object, or
                    // JObject.Parse throws into the general catch below.
                    foreach (JProperty property in record.Properties())
                    {
                        getVariables.Add(property.Name, record[property.Name].ToString());
                    }
                }
                else
                {
                    data = Encoding.UTF8.GetBytes(dataJson);
                }

                // _t carries the current tick count, so the query differs on every call.
                if (cache)
                    getVariables.Add("_t", DateTime.Now.Ticks.ToString());
                var response = await Mvx.IoCProvider.Resolve<IProxiedAjaxRequestsService>()
                    .GenericAjaxCallBase(methodUrl, httpMethod, data, getVariables);
                // A non-success status is reported as a failure carrying the server's body. The
                // method then returns before reaching the success path.
                if (!response.IsSuccessStatusCode)
                {
                    using (var err = response)
                    using (var stream = await err.Content.ReadAsStreamAsync())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var message = await reader.ReadToEndAsync();
                        GetActvity()?.SetProxiedWebRequestResponse(requestId, false, message);
                        return;
                    }
                }

                using (var success = response)
                using (var stream = await success.Content.ReadAsStreamAsync())
                using(var reader = new StreamReader(stream))
                {
                    var message = reader.ReadToEnd();
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, true, message);
                }
            }
            catch (WebException webException) when (webException.Response != null)
            {
                // As in InvokeScriptService, the error body of a WebException that has a response
                // goes to the page as a failed response.
                using (var reader = new StreamReader(webException.Response.GetResponseStream()))
                {
                    var response = reader.ReadToEnd();
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, false, response);
                }
            }
            catch (Exception e)
            {
                // Any other failure is logged and reported to the page as unsuccessful with a null
                // body.
                _logger.LogError(e, "Error while invoking MVX request.");

                try
                {
                    GetActvity()?.SetProxiedWebRequestResponse(requestId, false, null);
                }

                catch (Exception)
                {
                    // Nothing to do, if invoking the javascript is not possible.
                }
            }
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void OpenExternalLink(string url)
        {
            try
            {
                // Only http and https links leave the app. Any other scheme, or a URL with no
                // scheme, is logged and ignored.
                var uri = global::Android.Net.Uri.Parse(url);
                var scheme = uri?.Scheme;
                if (!string.Equals(scheme, "http", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(scheme, "https", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning("Not opening " + url + " in external browser: unsupported scheme.");
                    return;
                }
                var intent = new Intent(Intent.ActionView);
                intent.SetData(uri);
                var title = Pelmerel.Mobile.DeltaMaster.Core.Utils.Strings.OpenWith;
                // The chooser lets the user pick the app that opens the link, titled with
                // Strings.OpenWith.
                var chooser = Intent.CreateChooser(intent, title);
                // Started from the application context, not the activity, so in a new task.
                chooser.AddFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(chooser);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error while opening " + url + " in external browser.");
            }
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void SetNavAutoButtonChecked(bool autoNavigationState)
        {
            // These three navigation methods only forward the auto-navigation state or lock to the
            // view.
            GetActvity()?.SetAutoNavigation(autoNavigationState);
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void LockNavAutoButton()
        {
            GetActvity()?.LockAutoNavigation();
        }

        [Export]
        [global::Android.Webkit.JavascriptInterface]
        public void UnlockNavAutoButton()
        {
            GetActvity()?.UnlockAutoNavigation();
        }

        /// <summary>
        /// Returns null when the context has been collected or is not an ApplicationView. Callers
        /// use ?., so their calls then do nothing.
        /// </summary>
        private ApplicationView GetActvity()
        {
            if (_contextRef.TryGetTarget(out var cont))
                return cont as ApplicationView;
            return null;
        }

        private void MakeToast(string text)
        {
        }
    }
}
