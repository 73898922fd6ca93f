/*
 * Resizes encoded image bytes for shared code and re-encodes them as JPEG.
 */
using System;
using System.IO;
using Android.Graphics;
using com.norvirex.mall.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.ReduceImage))]

namespace com.norvirex.mall.Droid.Services
{
    class ReduceImage:iReduceImage
    {
		public byte[] ResizeImage(Byte[] imageData, double maxWidth, double maxHeight)
		{
			return ResizeImageAndroid(imageData, maxWidth, maxHeight);
		}

		/// <summary>
		/// The bitmap is scaled to exactly width by height, each truncated to int (640.9 becomes
		/// 640). The aspect ratio is not kept and no filtering is applied.
		/// </summary>
		public static byte[] ResizeImageAndroid(byte[] imageData, double width, double height)
		{
			// Load the bitmap
			Bitmap originalImage = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length),(int)width,(int)height,false);

			using (MemoryStream ms = new MemoryStream()){
                // Quality 100 is the highest JPEG setting, and the returned bytes are JPEG
                // whatever the input format was.
                originalImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray(); 
            }
		}


    }
}
