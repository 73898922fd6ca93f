/*
 * Adds an Html1 bindable string to the shared partial WebView; the iOS renderer loads this markup
 * when the URL source has a blank address.
 */
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace norvirex.CommonControls
{
    public partial class WebView
    {
        public static readonly BindableProperty Html1Property = BindableProperty.Create(nameof(Html1), typeof(string), typeof(WebView));
        public string Html1
        {
            get { return (string)GetValue(Html1Property); }
            set { SetValue(Html1Property, value); }
        }
    }
}
