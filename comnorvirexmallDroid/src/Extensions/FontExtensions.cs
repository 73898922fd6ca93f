/*
 * Turns a Forms font into an Android typeface. It looks first in the shared cache under a key
 * built from family and attributes. On a miss it builds the typeface, stores it under that key and
 * returns it, so later calls with the same family and attributes get the same instance.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.Extensions
{
    public static class FontExtensions
    {
        /// <summary>
        /// The Android typeface of a Forms font, through TypefaceCache.SharedCache. A family with a dot is a
        /// font file under Assets/fonts/ ("Roboto.ttf"); any other family is a system family; none is the default.
        /// </summary>
        public static Typeface ToExtendedTypeface(this Font font, Context context)
        {
            // A null family becomes empty, so a bold font with no family gives "|Bold". Size is
            // not in the key, so fonts that differ only in size share a typeface.
            var key = (font.FontFamily ?? string.Empty) + "|" + font.FontAttributes;
            var typeface = TypefaceCache.SharedCache.RetrieveTypeface(key);
            if (typeface != null)
            {
                return typeface;
            }

            var style = TypefaceStyle.Normal;
            // Both flags are tested first, so Bold|Italic maps to BoldItalic. Otherwise the one
            // flag set decides the style, and with neither the style stays Normal.
            if ((font.FontAttributes & FontAttributes.Bold) != 0 && (font.FontAttributes & FontAttributes.Italic) != 0)
            {
                style = TypefaceStyle.BoldItalic;
            }
            else if ((font.FontAttributes & FontAttributes.Bold) != 0)
            {
                style = TypefaceStyle.Bold;
            }
            else if ((font.FontAttributes & FontAttributes.Italic) != 0)
            {
                style = TypefaceStyle.Italic;
            }

            if (string.IsNullOrEmpty(font.FontFamily))
            {
                typeface = Typeface.Create(Typeface.Default, style);
            }
            else if (font.FontFamily.Contains("."))
            {
                typeface = Typeface.Create(Typeface.CreateFromAsset(context.Assets, "fonts/" + font.FontFamily), style);
            }
            else
            {
                typeface = Typeface.Create(font.FontFamily, style);
            }

            // The typeface is stored only after it is created, so an asset load that throws caches
            // nothing.
            TypefaceCache.SharedCache.StoreTypeface(key, typeface);
            return typeface;
        }
    }
}
