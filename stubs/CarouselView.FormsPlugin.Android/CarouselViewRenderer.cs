// Stand-in for the Android part of the CarouselView.FormsPlugin package (not served by any registry here): only the members the app calls.
namespace CarouselView.FormsPlugin.Android
{
    /// <summary>
    /// The carousel's Android renderer. On a device Init keeps the linker from stripping it; the headless host
    /// draws nothing, so there is no renderer to keep.
    /// </summary>
    public class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}
