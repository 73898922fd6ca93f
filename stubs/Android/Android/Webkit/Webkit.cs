// Stand-in for the Android host: the Android.Webkit members the Droid code uses. Headless: a web view loads nothing.
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool SupportZoom { get; private set; }
        public bool JavaScriptEnabled { get; set; }

        public void SetSupportZoom(bool support)
        {
            SupportZoom = support;
        }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>A web view: it keeps the address it was given; a headless device loads no page, so its content height stays 0.</summary>
    public class WebView : ViewGroup
    {
        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public string Url { get; private set; }

        public int ContentHeight
        {
            get { return 0; }
        }

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void LoadUrl(string url)
        {
            Url = url;
        }
    }
}
