/*
 * Renders FonticonView on Android with the iconfont.ttf typeface from the app's asset root, not
 * the fonts/ folder that CustomLabelRender uses, setting it only when the first element arrives.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Controls;
using Xamarin.Forms;
using com.norvirex.mall.Droid.Renders;
using Android.Graphics;

[assembly: ExportRenderer(typeof(FonticonView), typeof(FonticonRenders))]
namespace com.norvirex.mall.Droid.Renders
{
    class FonticonRenders:LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement == null)
            {
                Control.Typeface = Typeface.CreateFromAsset(Forms.Context.Assets, "iconfont.ttf");
            }
        }
    }
}
