/*
 * Android renderer for the Forms WebView that keeps the base renderer's behaviour and turns on
 * zoom support once the native control exists.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using norvirex.CommonControls;
using norvirex.CommonControls.Droid.Renderers;

namespace norvirex.CommonControls.Droid.Renderers
{
    public class WebViewRenderer : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) return;
            Control.Settings.SetSupportZoom(true);
        }
    }
}
