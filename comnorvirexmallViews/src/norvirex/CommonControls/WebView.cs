namespace norvirex.CommonControls
{
    /// <summary>
    /// The web view that the platform renderers under CommonControls configure.
    /// </summary>
    public partial class WebView : Xamarin.Forms.WebView
    {
    }
}
