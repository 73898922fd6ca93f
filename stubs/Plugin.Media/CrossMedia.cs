// Stand-in for the Plugin.Media package (not served by any registry here): only the members the app uses.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    /// <summary>Entry point of the plugin: CrossMedia.Current is the device's camera and photo album.</summary>
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new HeadlessMedia());

        public static IMedia Current
        {
            get { return implementation.Value; }
        }
    }

    /// <summary>
    /// A headless device has no camera and no photo album: both report "not supported", and a call made
    /// anyway answers null, as the plugin does when the user cancels.
    /// </summary>
    public class HeadlessMedia : IMedia
    {
        public bool IsCameraAvailable
        {
            get { return false; }
        }

        public bool IsTakePhotoSupported
        {
            get { return false; }
        }

        public bool IsPickPhotoSupported
        {
            get { return false; }
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult<MediaFile>(null);
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            return Task.FromResult<MediaFile>(null);
        }
    }
}
