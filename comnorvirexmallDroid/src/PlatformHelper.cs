/*
 * An extension that returns the Android renderer attached to a Forms element. If there is none, it
 * creates one and attaches it first, so later calls get the same renderer.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace com.norvirex.mall.Droid
{
    internal static class PlatformHelper
    {
        public static IVisualElementRenderer GetOrCreateRenderer(this VisualElement bindable)
        {
            var renderer = Platform.GetRenderer(bindable);
            if (renderer == null)
            {
                renderer = Platform.CreateRenderer(bindable);
                Platform.SetRenderer(bindable, renderer);
            }

            return renderer;
        }
    }
}
