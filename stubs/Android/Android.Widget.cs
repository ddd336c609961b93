// Stands in for Mono.Android's Android.Widget and Android.Webkit: widgets keep their text and
// layout rules; the web view keeps the page and the scripts it is given and runs nothing (there is
// no renderer or JavaScript engine).
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public enum BufferType { Normal, Spannable, Editable }

        public string Text { get; set; }
        public string Hint { get; set; }
        /// <summary>
        /// The buffer type is ignored and the text is kept as given, where Android wraps it as a
        /// spannable or editable buffer.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;
        /// <summary>
        /// Color and typeface calls change nothing here, while Android restyles the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTypeface(Typeface tf) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum LayoutRules { AlignParentRight = 11 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// Rules are not recorded, so nothing can read them back, unlike Android's
            /// RelativeLayout.LayoutParams.
            /// </summary>
            public void AddRule(LayoutRules verb) { }
            public void RemoveRule(LayoutRules verb) { }
        }
    }

    public class ScrollView : ViewGroup
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Nothing scrolls and the result is always false, where Android scrolls to the top or
        /// bottom edge.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => false;
    }

    public class HorizontalScrollView : ViewGroup
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        /// <summary>
        /// Text and duration are dropped and Show displays nothing, while Android pops the message
        /// up on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast();
        public void Show() { }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object { }

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public WebSettings Settings { get; } = new WebSettings();
        WebViewClient _client;
        public void SetWebViewClient(WebViewClient client) => _client = client;
        /// <summary>
        /// The chrome client is discarded, unlike Android, which keeps it for dialogs and progress.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient client) { }
        /// <summary>The objects exposed to the page's scripts, by their global name.</summary>
        public System.Collections.Generic.Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new System.Collections.Generic.Dictionary<string, Java.Lang.Object>();
        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => JavascriptInterfaces[interfaceName] = obj;
        /// <summary>The scripts given to EvaluateJavascript, in order; none runs, and a result comes back only when
        /// whoever plays the page answers the script's callback in ScriptCallbacks (same index; null where none was given).</summary>
        public System.Collections.Generic.List<string> Scripts { get; } = new System.Collections.Generic.List<string>();
        /// <summary>The page last given to LoadDataWithBaseURL, and its base URL.</summary>
        public string Data { get; private set; }
        public string BaseUrl { get; private set; }
        public System.Collections.Generic.List<IValueCallback> ScriptCallbacks { get; } = new System.Collections.Generic.List<IValueCallback>();
        public void EvaluateJavascript(string script, IValueCallback resultCallback) { lock (Scripts) { Scripts.Add(script); ScriptCallbacks.Add(resultCallback); } }
        /// <summary>Keeps the page; loading it finishes at once (nothing is fetched or run), as the client hears.</summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { BaseUrl = baseUrl; Data = data; _client?.OnPageFinished(this, baseUrl); }
    }
}
