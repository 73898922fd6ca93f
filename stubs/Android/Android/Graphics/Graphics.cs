// Stand-in for the Android host: the Android.Graphics members the Droid code uses.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent
        {
            get { return new Color(0, 0, 0, 0); }
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8,
        StrikeThruText = 16
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    /// <summary>A font: a family name, or the font file it was made from.</summary>
    public class Typeface : Java.Lang.Object
    {
        Typeface(string familyName, string path, TypefaceStyle style)
        {
            FamilyName = familyName;
            Path = path;
            Style = style;
        }

        public string FamilyName { get; }
        public string Path { get; }
        public TypefaceStyle Style { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif", null, TypefaceStyle.Normal);

        public static Typeface Create(string familyName, TypefaceStyle style)
        {
            return new Typeface(familyName ?? "sans-serif", null, style);
        }

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            return new Typeface((family ?? Default).FamilyName, (family ?? Default).Path, style);
        }

        /// <summary>As on Android, a font missing from the assets throws.</summary>
        public static Typeface CreateFromAsset(AssetManager assets, string path)
        {
            var file = assets.GetPath(path);
            if (!File.Exists(file))
            {
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            }
            return new Typeface(null, file, TypefaceStyle.Normal);
        }

        public static Typeface CreateFromFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new Java.Lang.RuntimeException("Font not found " + path);
            }
            return new Typeface(null, path, TypefaceStyle.Normal);
        }
    }

    /// <summary>A bitmap of RGBA pixels.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat("JPEG");
            public static readonly CompressFormat Png = new CompressFormat("PNG");

            readonly string name;

            CompressFormat(string name)
            {
                this.name = name;
            }

            public override string ToString()
            {
                return name;
            }
        }

        internal Bitmap(int width, int height, byte[] rgba)
        {
            Width = width;
            Height = height;
            Pixels = rgba;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>Rows of RGBA bytes, top to bottom.</summary>
        internal byte[] Pixels { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }
            // Android throws its IllegalArgumentException for a size of 0 or less. This stub
            // throws System.ArgumentException instead, which a catch of the Java type does not
            // take.
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            var pixels = new byte[dstWidth * dstHeight * 4];
            for (int y = 0; y < dstHeight; y++)
            {
                for (int x = 0; x < dstWidth; x++)
                {
                    var target = (y * dstWidth + x) * 4;
                    if (filter)
                    {
                        // Bilinear: the four source pixels around the sample point, weighted by distance.
                        var sx = Math.Max(0, (x + 0.5) * src.Width / dstWidth - 0.5);
                        var sy = Math.Max(0, (y + 0.5) * src.Height / dstHeight - 0.5);
                        int x0 = (int)sx, y0 = (int)sy;
                        int x1 = Math.Min(x0 + 1, src.Width - 1), y1 = Math.Min(y0 + 1, src.Height - 1);
                        double fx = sx - x0, fy = sy - y0;
                        for (int c = 0; c < 4; c++)
                        {
                            var top = src.Pixels[(y0 * src.Width + x0) * 4 + c] * (1 - fx) + src.Pixels[(y0 * src.Width + x1) * 4 + c] * fx;
                            var bottom = src.Pixels[(y1 * src.Width + x0) * 4 + c] * (1 - fx) + src.Pixels[(y1 * src.Width + x1) * 4 + c] * fx;
                            pixels[target + c] = (byte)Math.Round(top * (1 - fy) + bottom * fy);
                        }
                    }
                    else
                    {
                        var sx = Math.Min(src.Width - 1, x * src.Width / dstWidth);
                        var sy = Math.Min(src.Height - 1, y * src.Height / dstHeight);
                        Buffer.BlockCopy(src.Pixels, (sy * src.Width + sx) * 4, pixels, target, 4);
                    }
                }
            }
            return new Bitmap(dstWidth, dstHeight, pixels);
        }

        /// <summary>Writes the bitmap as PNG (quality ignored, lossless) or JPEG (quality 0-100).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var writer = new StbImageWriteSharp.ImageWriter();
            if (format == CompressFormat.Png)
            {
                writer.WritePng(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            }
            else
            {
                // Android throws for a quality outside 0-100. Here it is clamped to 1-100, so -5
                // and 0 give 1 and 150 gives 100.
                writer.WriteJpg(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, Math.Max(1, Math.Min(100, quality)));
            }
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes PNG, JPEG, BMP or GIF data; data that is no image gives null, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // Android throws ArrayIndexOutOfBoundsException when offset or length fall outside
            // data. This stub returns null for those, as it does for null data, because the copy's
            // exception is caught below.
            if (data == null || length <= 0)
            {
                return null;
            }
            try
            {
                var bytes = new byte[length];
                Buffer.BlockCopy(data, offset, bytes, 0, length);
                var image = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap(image.Width, image.Height, image.Data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            // Android returns null when the resource cannot be opened, and it scales the bitmap
            // for screen density. This stub throws NotFoundException and keeps the file's own
            // size.
            var data = File.ReadAllBytes(res.GetResourcePath(id));
            return DecodeByteArray(data, 0, data.Length);
        }
    }
}
