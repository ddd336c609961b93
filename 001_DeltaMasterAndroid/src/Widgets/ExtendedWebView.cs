/*
 * Hosts a report page in an Android WebView and talks to it in both directions. Setting Html
 * injects a bridge script, a connector id and a font stylesheet into the page head, then loads the
 * page under a fixed base URL. The page can call back into the app through the registered
 * AppConnector object. Attach starts a polling handshake that asks the page whether the report is
 * ready; once it is, the view enables interactions and reads navigation, zoom and full-report
 * support into the hosting context's IWebCallback. Every other command is a JavaScript call posted
 * to the UI thread, with its arguments serialized as JSON.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using AndroidX.AppCompat.App;
using Pelmerel.Mobile.DeltaMaster.Core.DataService;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Report;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using DeltaMaster.Android.ReportView;
using DeltaMaster.Android.Test;
using DeltaMaster.Android.UI;
using DeltaMaster.Android.Views.App;
using DeltaMasterApp.Mvx.Core.ViewModels.App;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DeltaMaster.Android.Widgets
{
    public class ExtendedWebView : WebView, IReportWebView
    {
        public static readonly string Host = "web-to-app-connector";

        private ILogger _logger = null;
        private Context _context;
        private IWebCallback _webCallback;
        /// <summary>
        /// Counts handshake retries for the current page. IsInitialized and WaitAndRetry share it,
        /// and it is reset to zero on success or when retrying gives up.
        /// </summary>
        private int _waitCycles = 0;
        public ExtendedWebView(Context context) : base(context)
        {
            Init(context);
        }

        public ExtendedWebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init(context);
        }

        public ExtendedWebView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Init(context);
        }

        /// <summary>
        /// Starts loading through the Html setter and returns an already completed task, so
        /// awaiting it does not wait for the page to finish loading. Null or empty html loads
        /// nothing.
        /// </summary>
        public Task LoadHtml(string html, CancellationToken cancellationToken)
        {
            Html = html;
            return Task.CompletedTask;
        }

        public void Init(Context context)
        {
            _logger = MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<ExtendedWebView>();
            _context = context;
            // Half-transparent white background (alpha 128 of 255).
            this.SetBackgroundColor(global::Android.Graphics.Color.Argb(128, 255, 255, 255));
            SetWebViewClient(new ReportView.DmWebViewClient(this));
            // JavaScript must be on for the injected bridge script and for the EvaluateJavascript
            // calls below.
            Settings.JavaScriptEnabled = true;
            SetWebChromeClient(new WebChromeClient());
            // Exposes an AppConnector instance to page scripts as a global object named
            // AppConnector.
            AddJavascriptInterface(new AppConnector(Context), "AppConnector");
            // _webCallback stays null when the hosting context is not an IWebCallback. Its callers
            // use ?. for that case.
            if (_context is IWebCallback)
                _webCallback = _context as IWebCallback;
        }

        private Report _report;

        public Report Report
        {
            get { return _report; }
            // Null is ignored, so once a report is set it can be replaced but never cleared.
            set { if (value != null) { _report = value; } }
        }

        private string _html;

        public String Html
        {
            get { return _html; }
            set
            {
                // Null or empty values keep the current page. Any other value reloads the page,
                // even the same string again.
                if (String.IsNullOrEmpty(value)) { return; }
                _html = value;
                LoadHtmlString(_html);
            }
        }

        /// <summary>
        /// Runs when the view comes into use. If a report is set, it schedules a preview capture
        /// 200 ms later. It starts the handshake only when the settings ask to connect to the
        /// report and the data service is online. Last, it tells the callback that the view is
        /// attached.
        /// </summary>
        public void Attach()
        {
            if (Report != null)
            {
                PostDelayed(() => Mvx.IoCProvider.Resolve<IReportPreviewCache>().CreatePreview(PreviewIDHelper.CreateFromReport(Report, _context), this), 200);
            }

            if (ServicesCore.Settings.ConnectToReport && Mvx.IoCProvider.Resolve<Pelmerel.Mobile.DeltaMaster.Core.DataService.DataService>().IsOnline)
            {
                InitReport();
            }

            _webCallback?.Attached();
        }

        public bool UserInteractionEnabled { get; set; }

        public Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl.ReportProxy ReportProxy { get; } = new Pelmerel.Mobile.DeltaMaster.Core.Report.WebControl.ReportProxy();

        /// <summary>
        /// Distance between the first two fingers when the current pinch started; cleared on each
        /// new Down event.
        /// </summary>
        float? mStartingDist;

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    mStartingDist = null;
                    break;
                case MotionEventActions.Move:
                    var dist = Spacing(e);
                    // A first Move with fewer than two pointers stores null, so the start distance
                    // comes from the first Move that has two.
                    if (!mStartingDist.HasValue)
                    {
                        mStartingDist = dist;
                    }
                    // Example: a pinch that starts 100 px apart and reaches 130 px gives a ratio
                    // of 1.3 and calls PinchIn; at 70 px the ratio is 0.7 and PinchOut is called.
                    // The start distance is kept until the next Down, so every further Move past
                    // either threshold fires again.
                    if (dist.HasValue)
                    {
                        float ratio = dist.Value / (float)mStartingDist;
                        if (ratio > 1.2)
                        {
                            _webCallback?.PinchIn();
                        }
                        else if (ratio < 0.8)
                        {
                            _webCallback?.PinchOut();
                        }
                    }
                    break;
            }

            // The gesture tracking above runs for every event. The event reaches the page only if
            // the service supports report blocks in scaled mode or user interaction is enabled;
            // otherwise it is consumed here.
            var webService = Mvx.IoCProvider.Resolve<IWebService>();
            if (webService.Features.IsFeatureSupported(WebServiceFeature.ReportBlocksInScaledMode) || UserInteractionEnabled)
            {
                return base.OnTouchEvent(e);
            }

            return true;
        }

        /// <summary>
        /// Euclidean distance between pointers 0 and 1; for example, offsets of 3 and 4 give 5.
        /// Returns null with fewer than two pointers.
        /// </summary>
        private float? Spacing(MotionEvent e)
        {
            if (e.PointerCount < 2)
                return null;

            var x = e.GetX(0) - e.GetX(1);
            var y = e.GetY(0) - e.GetY(1);

            return (float)Java.Lang.Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Logs the failure, then shows the report display error only when the hosting context is
        /// the ApplicationView activity.
        /// </summary>
        public void ShowInitError(Exception ex)
        {
            _logger.LogInformation(ex, "Exception during InitReport.");

            if (_context is DeltaMaster.Android.Views.App.ApplicationView)
            {
                (_context as ApplicationView).ShowError(Strings.ReportDisplayErrorTitle, Strings.ReportDisplayErrorMessage);
            }
        }

        /// <summary>
        /// Polling handshake. While the page reports false, the check is repeated every 50 ms. The
        /// counter allows retries at counts 0 to 10 (11 retries). The next false then resets the
        /// counter and throws, which InitializeCallback turns into an error display. A true also
        /// resets it, so each load of a page gets all retries.
        /// </summary>
        public async Task IsInitialized(bool initialized)
        {
            if (initialized)
            {
                _waitCycles = 0;
                EnableInteractions();
                UpdateControls();
                UpdateFullReportSupported();
            }
            else
            {
                if (_waitCycles > 10)
                {
                    _waitCycles = 0;
                    throw new ContentNotInitializedException();
                }
                await WaitAndRetry();
            }
        }

        /// <summary>
        /// Waits 50 ms and asks the page again. The retry is counted right after the query is
        /// queued.
        /// </summary>
        private async Task WaitAndRetry()
        {
            await Task.Delay(50);
            InitReport();
            _waitCycles++;
        }

        /// <summary>
        /// Queues the isReportInitialized query. Its answer goes to InitializeCallback, which calls
        /// IsInitialized and so closes the retry loop.
        /// </summary>
        private void InitReport()
        {
            _logger.LogDebug("InitReport start");
            IsReportInitialized(new InitializeCallback { WebView = this });
        }

        /// <summary>
        /// Both queries report back asynchronously to the hosting context's callback, if there is
        /// one.
        /// </summary>
        public void UpdateControls()
        {
            CanNavigate(new NavigateCallback { WebCallback = _webCallback });
            CanZoomSemantically(new ZoomCallback { WebCallback = _webCallback });
        }

        public void UpdateFullReportSupported()
        {
            FullReportSupported(new FullSupportedCallback { WebCallback = _webCallback });
        }

        /// <summary>
        /// Turns the callback-based query into a task. The task completes with true only when the
        /// page answers with the string true.
        /// </summary>
        public Task<bool> IsReportScaled()
        {
            var completionSource = new TaskCompletionSource<bool>();
            IsReportScaled(new IsReportScaledCallback { CompletionSource = completionSource });
            return completionSource.Task;
        }

        class InitializeCallback : IJsCallback
        {
            private ILogger _logger = MvvmCross.Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<InitializeCallback>();
            public ExtendedWebView WebView { get; set; }

            /// <summary>
            /// The method is async void, so the exception has to be handled here. Only
            /// ContentNotInitializedException is caught, and it ends the retry loop with an error
            /// display.
            /// </summary>
            public async void OnReceiveValue(String value)
            {
                _logger.LogDebug("InitReport finished: " + value);
                try
                {
                    // EvaluateJavascript returns results as JSON text, so a boolean true arrives
                    // as the string true. Any other answer, such as null or undefined, counts as
                    // not ready.
                    await WebView.IsInitialized(value == "true");
                }
                catch (ContentNotInitializedException e)
                {
                    WebView.ShowInitError(e);
                }
            }
        }

        /// <summary>
        /// Forwards whether the page can navigate. The callbacks below use the same test on the
        /// string "true".
        /// </summary>
        class NavigateCallback : IJsCallback
        {
            public IWebCallback WebCallback { get; set; }

            public void OnReceiveValue(String value)
            {
                WebCallback?.IsNavigable(value == "true");
            }
        }

        class ZoomCallback : IJsCallback
        {
            public IWebCallback WebCallback { get; set; }

            public void OnReceiveValue(String value)
            {
                WebCallback?.IsZoomable(value == "true");
            }
        }

        class FullSupportedCallback : IJsCallback
        {
            public IWebCallback WebCallback { get; set; }

            public void OnReceiveValue(String value)
            {
                WebCallback?.FullReportSupported(value == "true");
            }
        }

        class IsReportScaledCallback : IJsCallback
        {
            public TaskCompletionSource<bool> CompletionSource;

            public void OnReceiveValue(String value)
            {
                // Completes the task that IsReportScaled returned.
                CompletionSource.SetResult(value == "true");
            }
        }

        /// <summary>
        /// Adapts Android's IValueCallback to IJsCallback by passing on the string form of the
        /// result.
        /// </summary>
        class JsCallback : Java.Lang.Object, IValueCallback
        {
            private Context mContext;
            private IJsCallback mCallback;

            public JsCallback(Context context, IJsCallback callback)
            {
                mContext = context;
                mCallback = callback;
            }

            public void OnReceiveValue(Java.Lang.Object value)
            {
                mCallback.OnReceiveValue(value.ToString());
            }
        }

        /// <summary>
        /// Runs one script on the given WebView with its callback; created by
        /// EvaluateJavascriptOnUIThread.
        /// </summary>
        class EvaluateRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            public WebView WebView { get; set; }
            public String Script { get; set; }
            public IValueCallback ValueCallback { get; set; }
            public void Run()
            {
                WebView.EvaluateJavascript(Script, ValueCallback);
            }
        }

        public interface IJsCallback
        {
            void OnReceiveValue(String value);
        }

        /// <summary>
        /// Builds the page with the bridge injected, then loads it with the fixed base URL, UTF-8
        /// encoding and no history URL.
        /// </summary>
        private void LoadHtmlString(String html)
        {
            _logger.LogDebug("LoadHtmlString start");
            string injectedHtml = InjectAppProxyJavaScript(html, 1);
            LoadDataWithBaseURL("http://" + Host, injectedHtml, "text/html", "UTF-8", null);
            _logger.LogDebug("LoadHtmlString finished");
        }

        /// <summary>
        /// The connector id is written into the page as window.Web2App.id, and this class always
        /// passes 1. Both asset files are read again on every load.
        /// </summary>
        private string InjectAppProxyJavaScript(string html, int appConnectorID)
        {
            var assetHandler = new AssetHandler(Context.Assets);

            var script = assetHandler.GetAssetAsString("scripts/Web2App.js");
            var style = assetHandler.GetAssetAsString("css/Fonts.css");

            var htmlWithScripts = InjectIntoHeader(html, WrapScriptWithElement(script) + WrapScriptWithElement("window.Web2App.id = " + appConnectorID + ";\n"));
            // Each insertion goes right after the head tag. The resulting order is: head tag,
            // style block, bridge script, id script, then the page's own head content.
            return InjectIntoHeader(htmlWithScripts, WrapStyleWithElement(style));
        }

        private static string InjectIntoHeader(string html, string headerHtml)
        {
            // IgnorePatternWhitespace drops the spaces in the pattern, so it matches <head
            // followed by any characters up to the first >, attributes included. Only the first
            // match is replaced. Html without a head tag comes back unchanged and gets no bridge.
            return new Regex("<head [^>]* >", RegexOptions.IgnorePatternWhitespace).Replace(html, match => match.Value + "\n" + headerHtml, 1);
        }

        private static string WrapScriptWithElement(string script)
        {
            return "<script type=\"text/javascript\">\n" + script + "\n</script>\n";
        }

        private static string WrapStyleWithElement(string style)
        {
            return "<style type=\"text/css\">\n" + style + "\n</style>\n";
        }

        /// <summary>
        /// The query methods below wrap their callback in JsCallback. The command methods pass no
        /// callback and ignore any result.
        /// </summary>
        public void IsReportInitialized(IJsCallback callback)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.isReportInitialized();", new JsCallback(_context, callback));
        }

        public void FullReportSupported(IJsCallback callback)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.get_fullReportSupported();", new JsCallback(_context, callback));
        }

        public void CanZoomSemantically(IJsCallback callback)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.canZoomSemantically();", new JsCallback(_context, callback));
        }

        public void CanNavigate(IJsCallback callback)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.canNavigate();", new JsCallback(_context, callback));
        }

        public void IsReportScaled(IJsCallback callback)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.isReportScaled();", new JsCallback(_context, callback));
        }

        public void ShowFullReport()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.showFullReport();", null);
        }

        public void ShowScrolledReport()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.showScrolledReport();", null);
        }

        public void SetSemanticZoomActive(bool active)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.setSemanticZoomActive(" + ConvertArguments(active) + ");", null);
        }

        public void SemanticallyZoomIn()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.semanticallyZoomIn();", null);
        }

        public void SemanticallyZoomOut()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.semanticallyZoomOut();", null);
        }

        public void SetPivotNavigationActive(bool active)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.setPivotNavigationActive(" + ConvertArguments(active) + ");", null);
        }

        public void NavigateIn(bool autoNavigation)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.navigateIn(" + ConvertArguments(autoNavigation) + ");", null);
        }

        public void NavigateOut(bool autoNavigation)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.navigateOut(" + ConvertArguments(autoNavigation) + ");", null);
        }

        public void EnableInteractions()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.enableInteractions();", null);
        }

        public void DisableInteractions()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.disableInteractions();", null);
        }

        public void ViewChanged()
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.viewChanged();", null);
        }

        /// <summary>
        /// Example: ("r1", true, "ok") produces setProxiedWebRequestResponse("r1", true, "ok"). The
        /// JSON serializer escapes quotes and backslashes inside the texts.
        /// </summary>
        public void SetProxiedWebRequestResponse(string requestId, bool success, string responseText)
        {
            EvaluateJavascriptOnUIThread("javascript:Pelmerel.MobileAppConnector.setProxiedWebRequestResponse(" + ConvertArguments(requestId, success, responseText) + ");", null);
        }

        /// <summary>
        /// WebView methods must be called on its UI thread. Posting to the view's queue lets
        /// callers on any thread use these methods, and calls run in the order they were posted.
        /// </summary>
        private void EvaluateJavascriptOnUIThread(String script, IValueCallback resultCallback)
        {
            this.Post(new EvaluateRunnable { WebView = this, Script = script, ValueCallback = resultCallback });
        }

        /// <summary>
        /// Escapes and converts the arguments to Json to be used in JavaScript calls.
        /// </summary>
        private string ConvertArguments(params object[] arguments)
        {
            // Example: the arguments "a", false and null become "a", false, null.
            return string.Join(", ", arguments.Select(argument => this.ConvertToJavaScriptLiteral(argument)));
        }

        /// <summary>
        /// Escapes and converts the object/value to Json to be used in JavaScript calls.
        /// </summary>
        private string ConvertToJavaScriptLiteral(object @object)
        {
            return JsonConvert.SerializeObject(@object);
        }
    }
}
