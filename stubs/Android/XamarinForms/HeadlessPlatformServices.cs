// Stand-in for Xamarin.Forms.Platform.Android: the platform services Xamarin.Forms asks the host for.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Headless;
using Android.Util;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Device.PlatformServices on the headless host: RuntimePlatform "Android"; BeginInvokeOnMainThread and
    /// StartTimer go to the one main-thread queue; named sizes are fixed; OpenUri prints the address.
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired
        {
            get { return !HeadlessHost.Queue.IsMainThread; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light, where Xamarin.Forms on Android reads the night-mode bits of the
            // device's configuration and can give Dark.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            HeadlessHost.Queue.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        /// <summary>The sizes Android's platform gives for each named size, in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // A failed status gives null, as on Android; a good body is copied into a MemoryStream
            // rewound to 0 rather than handed back as the response stream.
            using (var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                var memory = new MemoryStream();
                await response.Content.CopyToAsync(memory).ConfigureAwait(false);
                memory.Position = 0;
                return memory;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Files go to a folder under the host's data folder, where Xamarin.Forms on Android
            // wraps .NET's IsolatedStorageFile for the app.
            return new HeadlessIsolatedStorage(HeadlessHost.DataFolder("files").Path);
        }

        /// <summary>The device would hand the address to its browser; a headless device prints it.</summary>
        public void OpenUriAction(Uri uri)
        {
            HeadlessHost.RecordOpenedUri(uri.ToString());
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var ms = (long)interval.TotalMilliseconds;
            Action tick = null;
            tick = () =>
            {
                if (callback())
                {
                    HeadlessHost.Queue.PostTimerTick(tick, ms);
                }
            };
            HeadlessHost.Queue.PostTimerTick(tick, ms);
        }

        public void QuitApplication()
        {
            HeadlessHost.KillProcess();
        }

        /// <summary>Nothing is drawn, so a native view measures nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>Animation ticks: every 16 ms on the main queue while an animation runs.</summary>
    public class HeadlessTicker : Ticker
    {
        int generation;
        bool running;
        static HeadlessTicker current;

        /// <summary>A cleared queue dropped the next tick: a running ticker posts it again.</summary>
        internal static void QueueCleared()
        {
            if (current != null && current.running)
            {
                current.EnableTimer();
            }
        }

        protected override void EnableTimer()
        {
            current = this;
            running = true;
            var mine = ++generation;
            Action tick = null;
            tick = () =>
            {
                if (mine != generation)
                {
                    return;
                }
                SendSignals();
                if (mine == generation)
                {
                    HeadlessHost.Queue.PostTimerTick(tick, 16);
                }
            };
            // Ticks come every 16 ms from the host queue's timers, where Android's ticker runs on
            // a ValueAnimator's frames.
            HeadlessHost.Queue.PostTimerTick(tick, 16);
        }

        /// <summary>
        /// A finished animation's clean-up: on a device it is part of the frame, so it goes with the ticks and does
        /// not count as the app's own work (repeating animations would otherwise keep the app from ever being idle).
        /// </summary>
        public override void Remove(int handle)
        {
            HeadlessHost.Queue.PostTimerTick(() => base.Remove(handle, new InlineDispatcher()), 0);
        }

        sealed class InlineDispatcher : IDispatcher
        {
            public bool IsInvokeRequired
            {
                get { return false; }
            }

            public void BeginInvokeOnMainThread(Action action)
            {
                action();
            }
        }

        protected override void DisableTimer()
        {
            running = false;
            generation++;
        }
    }

    public class HeadlessDeviceInfo : DeviceInfo
    {
        readonly DisplayMetrics metrics;

        public HeadlessDeviceInfo(DisplayMetrics metrics)
        {
            this.metrics = metrics;
            // Portrait from the start and never changed, where the Android device info follows the
            // device's orientation as its configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize
        {
            get { return new Size(metrics.WidthPixels, metrics.HeightPixels); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density); }
        }

        public override double ScalingFactor
        {
            get { return metrics.Density; }
        }
    }

    /// <summary>The device styles (Device.Styles.*) Android's platform provides.</summary>
    public class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            // Each style sets only a fixed FontSize, where the Android provider builds these
            // styles from the theme's text appearances.
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(24);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    /// <summary>The app's own storage, in a folder of the app's data.</summary>
    public class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        readonly string root;

        public HeadlessIsolatedStorage(string root)
        {
            this.root = root;
        }

        string Full(string path)
        {
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
