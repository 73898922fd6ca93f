/*
 * Scans a barcode with ZXing's MobileBarcodeScanner over a custom overlay view and returns the
 * decoded text.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using com.norvirex.mall.Services;
using Xamarin.Forms;
using ZXing.Mobile;
using static Android.Graphics.ColorFilter;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.Scanner))]

namespace com.norvirex.mall.Droid.Services
{
	public class Scanner : IScanner
	{
		public static MainActivity PA;
		public async Task<string> Scan()
		{
            try
            {
                var scanner = new MobileBarcodeScanner();

                // The overlay is inflated with PA as its context, so PA must already be set.
                Android.Views.View viewx = LayoutInflater.FromContext(PA).Inflate(Resource.Layout.LayoutForoverlay, null);

                scanner.UseCustomOverlay = true;
                scanner.CustomOverlay = viewx;
                var result = await scanner.Scan();
                // A null result, as when scanning is dismissed, and any exception both return an
                // empty string, so callers cannot tell them apart.
                if (result != null)
                {
                    return result.Text;
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
                 
            }
		} 
	}
}
