// Stand-in for the AsNum.XFControls package (not served by any registry here): only the members the app uses.
using Xamarin.Forms;

namespace AsNum.XFControls.AvLoading
{
    /// <summary>
    /// The package's loading animation. The app only imports this namespace; headless, it is a plain activity indicator.
    /// </summary>
    public class AvLoadingView : ActivityIndicator
    {
    }
}
