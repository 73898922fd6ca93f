/*
 * Renders CustomLabel on Android: on each element change it picks a typeface by precedence
 * (FontName, then FontNameAndroid, then a non-default Font) and applies size, underline and
 * strikethrough to the native TextView. Font files go through TrySetFont, which falls back from
 * assets to a file path and finally to Typeface.Default, so a missing font never throws out of
 * rendering.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using com.norvirex.mall.Droid.Renders;
using com.norvirex.mall.Droid.Extensions;
using com.norvirex.mall.Controls;
using Android.Graphics;

[assembly: ExportRenderer(typeof(CustomLabel), typeof(CustomLabelRender))]
namespace com.norvirex.mall.Droid.Renders
{
    public class CustomLabelRender : LabelRenderer
    {
        public CustomLabelRender() : base() { }
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            var view = (CustomLabel)Element;
            var control = Control;

            UpdateUi(view, control);
        }

        private void UpdateUi(CustomLabel view, Android.Widget.TextView control)
        {
            if (!string.IsNullOrEmpty(view.FontName))
            {
                var fontName = view.FontName;
                // Appends ".ttf" unless a dot sits exactly four characters from the end: "Roboto"
                // becomes "Roboto.ttf", "Roboto.ttf" (dot at 6, length 10) stays, and
                // "icons.woff2" (dot at 5, length 11) becomes "icons.woff2.ttf".
                if (fontName.LastIndexOf(".", System.StringComparison.Ordinal) != (fontName.Length - 4))
                {
                    fontName = string.Format("{0}.ttf", fontName);
                }

                control.Typeface = TrySetFont(fontName);
            }
            else if (!string.IsNullOrEmpty(view.FontNameAndroid))
            {
                // FontNameAndroid is used as given, with no extension added, so it must name the
                // full file.
                control.Typeface = TrySetFont(view.FontNameAndroid);
            }
            else if (view.Font != Font.Default)
            {
                control.Typeface = view.Font.ToExtendedTypeface(Context);
            }

            // A FontSize of zero or less leaves the native text size as it is.
            if (view.FontSize > 0)
                control.TextSize = (float)(view.FontSize);

            // These flags are only ORed in, never cleared; with both properties false the existing
            // paint flags are kept.
            if (view.IsUnderline)
                control.PaintFlags |= PaintFlags.UnderlineText;
            if (view.IsStrikeThrough)
                control.PaintFlags |= PaintFlags.StrikeThruText;
        }

        private Typeface TrySetFont(string fontName)
        {
            //Typefaces must be placed at &lt;Android project&gt;/Assets/fonts/&lt;fontFile.extension&gt;
            try
            {
                return Typeface.CreateFromAsset(Context.Assets, "fonts/" + fontName);
            }
            catch (Exception e)
            {
                Console.WriteLine("not found in assets. Exception: {0}", e);
                try
                {
                    return Typeface.CreateFromFile("fonts/" + fontName);
                }
                catch (Exception ee)
                {
                    Console.WriteLine("not found by file. Exception: {0}", ee);
                    return Typeface.Default;
                }
            }
        }
    }
}
