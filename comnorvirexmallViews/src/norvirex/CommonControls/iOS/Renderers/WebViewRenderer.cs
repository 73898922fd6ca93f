/*
 * iOS WKWebView renderer for the shared WebView. When the element's URL source has a blank
 * address, it loads the element's Html1 markup instead, and a fixed fallback page when that is
 * blank too. It installs NavigationDelegateEx, which forwards finished and failed navigations to
 * optional callbacks. NavigationDelegate is a separate delegate that lets a caller-supplied
 * function allow or cancel each navigation request.
 */
using System;

using Foundation;
using WebKit;
using UIKit;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.iOS;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace norvirex.CommonControls.iOS.Renderers
{
    public class WebViewRenderer : Xamarin.Forms.Platform.iOS.WkWebViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
            // Setup runs only when an element is attached, not when one is detached.
            if (e.NewElement != null)
            {
                // The parameterless constructor leaves both callbacks null, so finish and failure
                // events have no effect.
                this.NavigationDelegate = new NavigationDelegateEx();
                var element = this.Element as norvirex.CommonControls.WebView;
                var source = element.Source;
                // Only a URL source whose Url is null, empty or whitespace falls back to Html1,
                // and other source types are left to the base renderer.
                if (source is Xamarin.Forms.UrlWebViewSource)
                {
                    // Only a UrlWebViewSource reaches this cast.
                    var urlwebsource = ((Xamarin.Forms.UrlWebViewSource)element.Source).Url;
                    if (string.IsNullOrWhiteSpace(urlwebsource))
                    {
                        loadhtml(element.Html1);
                    }
                }
            }
        }

        void loadhtml(string html)
        {
            // Clears the current body before loading new markup. A blank html string loads a fixed
            // fallback page, and a null baseUrl gives relative links no base.
            this.EvaluateJavaScript("document.body.innerHTML = ''", null);
            this.LoadHtmlString(string.IsNullOrWhiteSpace(html) ? "<html><body>没找到你要的页面</body></html>" : html, baseUrl: null);
        }
    }

    /// <summary>
    /// Register exposes the class to the Objective-C runtime under the name NavigationDelegate.
    /// </summary>
    [Register("NavigationDelegate")]
    class NavigationDelegateEx : WKNavigationDelegate
    {
        Action<WKNavigation, NSError> didSucces;
        Action<WKNavigation, NSError> didFailure;

        public NavigationDelegateEx()
        {
        }

        public NavigationDelegateEx(Action<WKNavigation, NSError> didFinish, Action<WKNavigation, NSError> didFail)
        {
            didSucces = didFinish;
            didFailure = didFail;
        }

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            didSucces?.Invoke(navigation, null);
        }

        public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
        {
            didFailure?.Invoke(navigation, error);
        }

    }

    //NavigationDelegate 实现
    public class NavigationDelegate : WKNavigationDelegate
    {
        public NavigationDelegate() : base() { }

        public NavigationDelegate(IntPtr handle) : base(handle) { }
        Func<WKWebView, WKNavigationAction, bool> _navDelgate;
        public override void DecidePolicy(WKWebView webView, WKNavigationAction navigationAction, Action<WKNavigationActionPolicy> decisionHandler)
        {
            // Navigation is allowed by default; once a delegate is set, its true result allows and
            // false cancels. decisionHandler is called exactly once on every path, as WebKit
            // expects.
            WKNavigationActionPolicy actionPolicy = WKNavigationActionPolicy.Allow;
            if (null != _navDelgate)
            {
                if (this._navDelgate(webView, navigationAction))
                {
                    actionPolicy = WKNavigationActionPolicy.Allow;
                }
                else
                {
                    actionPolicy = WKNavigationActionPolicy.Cancel;
                }
            }
            decisionHandler(actionPolicy);
        }

        /// <summary>
        /// Replaces any earlier delegate, and passing null restores allow-all.
        /// </summary>
        public void SetDecidePolicyDelegate(Func<WKWebView, WKNavigationAction, bool> action)
        {
            this._navDelgate = action;
        }
    }
}
