/*
 * Sizes an ExtendedWebView to its loaded content on Android. On first attach the renderer installs
 * a client whose page-finished callback waits for a native content height and copies it into
 * HeightRequest. The client reads the element through its Renderer back-reference, so an element
 * swapped in later is the one resized.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Droid.Renders;
using Android.Webkit;

[assembly: ExportRenderer(typeof(ExtendedWebView), typeof(ExtendedWebViewRenderer))]
namespace com.norvirex.mall.Droid.Renders
{
    public class ExtendedWebViewRenderer: WebViewRenderer
    {
        /// <summary>
        /// This renderer's own view, which its client resizes.
        /// </summary>
        ExtendedWebView _xwebView;
        Android.Webkit.WebView _webView;
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            _xwebView = e.NewElement as ExtendedWebView;
            _webView = Control as Android.Webkit.WebView;

            // The client is installed only when the first element arrives; a later element reuses
            // the existing client.
            if (e.OldElement == null)
                _webView.SetWebViewClient(new ExtendedWebViewClient { Renderer = this });
        }

        class ExtendedWebViewClient: WebViewClient
        {
            public ExtendedWebViewRenderer Renderer;

            public async override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                if (Renderer._xwebView != null)
                {
                    // Polls at most ten times, 100 ms apart (about one second), while the height
                    // is 0, since i-- > 0 holds for i = 10 down to 1. If the height is still 0
                    // after that, 0 is assigned.
                    var i = 10;
                    while (view.ContentHeight == 0 && i-- > 0) await Task.Delay(100);
                    Renderer._xwebView.HeightRequest = view.ContentHeight; // This is what makes it fill
                }

                base.OnPageFinished(view, url);
            }
        }
    }
}
