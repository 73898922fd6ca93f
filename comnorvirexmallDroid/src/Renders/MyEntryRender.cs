/*
 * Renders MyEntry on Android by painting the native edit field's background transparent, so the
 * platform's default field background is not drawn; the null check skips this while no native
 * control exists.
 */
using Android.Content;
using com.norvirex.mall.Controls;
using Android.Graphics;
using com.norvirex.mall.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Droid.Renders;

[assembly: ExportRenderer(typeof(MyEntry), typeof(MyEntryRender))]
namespace com.norvirex.mall.Droid.Renders
{
    public class MyEntryRender : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
