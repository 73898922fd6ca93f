// Stand-in for ZXing.Net.Mobile (not served by any registry here): only the members the app calls.
// The result type is the served ZXing.Net package's own ZXing.Result.
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    /// <summary>
    /// The camera scanner. A headless device has no camera: Scan answers as when the user backs out of the
    /// scanner (null), unless a test has put a code in front of the camera with <see cref="PresentNext"/>.
    /// </summary>
    public class MobileBarcodeScanner
    {
        static readonly object gate = new object();
        static readonly Queue<string> presented = new Queue<string>();

        public static global::Android.App.Application Application { get; private set; }

        public static void Initialize(global::Android.App.Application application)
        {
            Application = application;
        }

        /// <summary>The next Scan reads this text (as a QR code).</summary>
        public static void PresentNext(string text)
        {
            lock (gate)
            {
                presented.Enqueue(text);
            }
        }

        public bool UseCustomOverlay { get; set; }

        public global::Android.Views.View CustomOverlay { get; set; }

        public Task<Result> Scan()
        {
            lock (gate)
            {
                if (presented.Count == 0)
                {
                    return Task.FromResult<Result>(null);
                }
                var text = presented.Dequeue();
                return Task.FromResult(new Result(text, System.Text.Encoding.UTF8.GetBytes(text), new ResultPoint[0], BarcodeFormat.QR_CODE));
            }
        }
    }
}
