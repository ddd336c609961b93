/*
 * Runs the extended web view's Attach step each time a page load completes. It calls the base
 * handler first, then hands off to the ExtendedWebView it was built with.
 */
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Pelmerel.Mobile.DeltaMaster.Core.Model.Report;
using DeltaMaster.Android.Widgets;

namespace DeltaMaster.Android.ReportView
{
    public class DmWebViewClient : WebViewClient
    {
        /// <summary>
        /// Set once in the constructor. It is used on every page-finished callback, so it is
        /// expected to be non-null.
        /// </summary>
        private readonly ExtendedWebView _extendedWebView;

        public DmWebViewClient(ExtendedWebView extendedWebView)
        {
            _extendedWebView = extendedWebView;
        }

        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);

            _extendedWebView.Attach();
        }
    }
}
