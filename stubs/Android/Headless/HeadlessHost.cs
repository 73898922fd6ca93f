// Stand-in for the Android host: the device itself, for the launcher and for tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.Headless
{
    /// <summary>What AndroidManifest.xml beside the app says (package, versionName, versionCode).</summary>
    public sealed class AppManifest
    {
        public string Package { get; internal set; }
        public string VersionName { get; internal set; } = "1.0";
        public int VersionCode { get; internal set; } = 1;
    }

    /// <summary>
    /// The headless device: it launches the app's MainLauncher activity, owns the one main-thread queue,
    /// and keeps what a person would have seen (toasts, dialogs, opened addresses) for tests to read.
    /// </summary>
    public static class HeadlessHost
    {
        static readonly object gate = new object();
        static readonly List<string> toasts = new List<string>();
        static readonly List<DialogRecord> dialogs = new List<DialogRecord>();
        static readonly List<string> openedUris = new List<string>();
        static readonly List<Intent> broadcasts = new List<Intent>();
        static readonly List<Intent> services = new List<Intent>();
        static readonly List<Exception> crashes = new List<Exception>();
        static readonly Queue<bool> alertAnswers = new Queue<bool>();
        static readonly Queue<string> actionSheetAnswers = new Queue<string>();
        static readonly Queue<string> promptAnswers = new Queue<string>();
        static Application application;

        static HeadlessHost()
        {
            Queue = new MainQueue();
            Queue.Thread = System.Threading.Thread.CurrentThread;
            Queue.MessageRan += () =>
            {
                try
                {
                    FrontPage.Update();
                }
                catch (Exception e)
                {
                    Crash(e);
                }
            };
            Queue.UnhandledException += Crash;
            HttpActivity.Start();
            DeviceNetwork.Start();
        }

        /// <summary>The main thread's queue (Looper.MainLooper's).</summary>
        public static MainQueue Queue { get; }

        /// <summary>Where lines are printed (toasts, dialogs, crashes). Console.Out unless set.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        public static string PackageName
        {
            get { return Manifest.Package; }
        }

        public static AppManifest Manifest { get; private set; } = new AppManifest { Package = "app" };

        /// <summary>The folder the app was installed to (its assembly's folder, with Resources/ and Assets/).</summary>
        public static string AppDirectory { get; private set; } = AppContext.BaseDirectory;

        /// <summary>
        /// The app's private data (/data/data/&lt;package&gt; on a device): env ANDROID_APP_DATA, else a folder
        /// under the system's temporary folder named after the package.
        /// </summary>
        public static string DataRoot
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("ANDROID_APP_DATA");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Path.GetTempPath(), "android-data", PackageName);
                }
                Directory.CreateDirectory(root);
                return root;
            }
        }

        public static Java.IO.File DataFolder(string name)
        {
            var path = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public static Application Application
        {
            get { return application ?? (application = new Application()); }
        }

        /// <summary>The installed app's code (its assembly), where its manifest's components are found.</summary>
        internal static Assembly AppAssembly { get; private set; }

        /// <summary>The activity marked MainLauncher = true.</summary>
        public static Type LauncherActivity { get; private set; }

        public static bool IsKilled { get; private set; }

        public static IReadOnlyList<Activity> Activities
        {
            get { return ActivityManager.Stack.ToList(); }
        }

        public static Activity TopActivity
        {
            get { return ActivityManager.Top; }
        }

        public static event Action<Activity> ActivityCreated;
        public static event Action<Activity> ActivityDestroyed;

        /// <summary>Raised when the last activity is gone (the app has left the screen).</summary>
        public static event Action AllActivitiesFinished;

        public static event Action<string> ToastShown;

        public static IReadOnlyList<string> Toasts
        {
            get { lock (gate) { return toasts.ToList(); } }
        }

        public static IReadOnlyList<DialogRecord> Dialogs
        {
            get { lock (gate) { return dialogs.ToList(); } }
        }

        public static IReadOnlyList<string> OpenedUris
        {
            get { lock (gate) { return openedUris.ToList(); } }
        }

        public static IReadOnlyList<Intent> Broadcasts
        {
            get { lock (gate) { return broadcasts.ToList(); } }
        }

        public static IReadOnlyList<Intent> Services
        {
            get { lock (gate) { return services.ToList(); } }
        }

        /// <summary>Exceptions that reached the main loop (each would have crashed the app on a device).</summary>
        public static IReadOnlyList<Exception> Crashes
        {
            get { lock (gate) { return crashes.ToList(); } }
        }

        /// <summary>
        /// Installs the app in <paramref name="appAssembly"/> (its folder, its AndroidManifest.xml) and starts its
        /// MainLauncher activity on the main queue. Run the queue with <see cref="Looper"/>.Loop or RunUntilIdle.
        /// </summary>
        public static void Launch(Assembly appAssembly)
        {
            Reset();
            AppAssembly = appAssembly;
            AppDirectory = Path.GetDirectoryName(appAssembly.Location) ?? AppContext.BaseDirectory;
            Manifest = ReadManifest(Path.Combine(AppDirectory, "AndroidManifest.xml"), appAssembly);
            // The app's process lives in its sandbox: its home is its data folder, and its Personal folder
            // (Environment.SpecialFolder.Personal, read through XDG_DOCUMENTS_DIR here) is its files folder, as on Android.
            Environment.SetEnvironmentVariable("HOME", DataRoot);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataFolder("files").Path);
            LauncherActivity = appAssembly.GetTypes().FirstOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (LauncherActivity == null)
            {
                throw new InvalidOperationException("No activity with MainLauncher = true in " + appAssembly.GetName().Name);
            }
            var intent = new Intent(Application, LauncherActivity);
            intent.SetAction(Intent.ActionMain);
            intent.SetFlags(ActivityFlags.NewTask);
            Application.StartActivity(intent);
        }

        static AppManifest ReadManifest(string path, Assembly appAssembly)
        {
            var manifest = new AppManifest { Package = appAssembly.GetName().Name };
            if (!File.Exists(path))
            {
                return manifest;
            }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(path).Root;
            manifest.Package = (string)root.Attribute("package") ?? manifest.Package;
            manifest.VersionName = (string)root.Attribute(android + "versionName") ?? manifest.VersionName;
            if (int.TryParse((string)root.Attribute(android + "versionCode"), out var code))
            {
                manifest.VersionCode = code;
            }
            return manifest;
        }

        /// <summary>Forgets the previous run: queue, activities, front page, records and test answers.</summary>
        public static void Reset()
        {
            Queue.Clear();
            HeadlessTicker.QueueCleared();
            ActivityManager.Reset();
            FrontPage.Reset();
            IsKilled = false;
            lock (gate)
            {
                toasts.Clear();
                dialogs.Clear();
                openedUris.Clear();
                broadcasts.Clear();
                services.Clear();
                crashes.Clear();
                alertAnswers.Clear();
                actionSheetAnswers.Clear();
                promptAnswers.Clear();
            }
            if (Xamarin.Forms.Application.Current != null)
            {
                Xamarin.Forms.Application.ClearCurrent();
            }
        }

        /// <summary>Runs the main queue until the app is idle (see <see cref="MainQueue.RunUntilIdle"/>). Defaults: 300 ms quiet, 30 s at most.</summary>
        public static bool RunUntilIdle(TimeSpan? quiet = null, TimeSpan? max = null)
        {
            return Queue.RunUntilIdle(quiet ?? TimeSpan.FromMilliseconds(300), max ?? TimeSpan.FromSeconds(30));
        }

        public static bool RunUntil(Func<bool> condition, TimeSpan? max = null)
        {
            return Queue.RunUntil(condition, max ?? TimeSpan.FromSeconds(30));
        }

        /// <summary>Runs <paramref name="action"/> on the main thread (as a tap would), then until idle.</summary>
        public static bool Invoke(Action action, TimeSpan? quiet = null, TimeSpan? max = null)
        {
            Queue.Post(action);
            return RunUntilIdle(quiet, max);
        }

        /// <summary>
        /// Another app (one the device does not have, such as the QQ app) answers a request that
        /// <paramref name="activity"/> made for a result: OnActivityResult runs after the current message.
        /// </summary>
        public static void DeliverActivityResult(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            Queue.Post(() =>
            {
                if (!activity.IsDestroyed)
                {
                    activity.DispatchActivityResult(requestCode, resultCode, data);
                }
            });
        }

        /// <summary>The next DisplayAlert is answered with accept (true) or cancel (false).</summary>
        public static void AnswerNextAlert(bool accept)
        {
            lock (gate)
            {
                alertAnswers.Enqueue(accept);
            }
        }

        /// <summary>The next DisplayActionSheet is answered with this button's text.</summary>
        public static void AnswerNextActionSheet(string button)
        {
            lock (gate)
            {
                actionSheetAnswers.Enqueue(button);
            }
        }

        /// <summary>The next DisplayPromptAsync is answered with this text (null: cancelled).</summary>
        public static void AnswerNextPrompt(string text)
        {
            lock (gate)
            {
                promptAnswers.Enqueue(text);
            }
        }

        internal static bool? TakeAlertAnswer()
        {
            lock (gate)
            {
                return alertAnswers.Count > 0 ? alertAnswers.Dequeue() : (bool?)null;
            }
        }

        internal static bool TakeActionSheetAnswer(out string answer)
        {
            lock (gate)
            {
                answer = actionSheetAnswers.Count > 0 ? actionSheetAnswers.Dequeue() : null;
                return answer != null;
            }
        }

        internal static bool TakePromptAnswer(out string answer)
        {
            lock (gate)
            {
                var has = promptAnswers.Count > 0;
                answer = has ? promptAnswers.Dequeue() : null;
                return has;
            }
        }

        static void Print(string line)
        {
            lock (gate)
            {
                Out.WriteLine(line);
                Out.Flush();
            }
        }

        internal static void RecordToast(string text)
        {
            lock (gate)
            {
                toasts.Add(text);
            }
            Print("TOAST: " + text);
            ToastShown?.Invoke(text);
        }

        internal static void RecordToastOffMainThread(string text)
        {
            Print("TOAST NOT SHOWN (made off the main thread, which throws on Android): " + text);
        }

        internal static void RecordProgress(string message)
        {
            Print("PROGRESS: " + message);
        }

        /// <summary>The device clipboard's text, or null.</summary>
        public static string ClipboardText
        {
            get { return ClipboardManager.Device.PrimaryClip?.Text; }
        }

        internal static void RecordDialog(DialogRecord record)
        {
            lock (gate)
            {
                dialogs.Add(record);
            }
            Print(record.ToString());
        }

        internal static void RecordOpenedUri(string uri)
        {
            lock (gate)
            {
                openedUris.Add(uri);
            }
            Print("OPEN URL: " + uri);
        }

        internal static void RecordBroadcast(Intent intent)
        {
            lock (gate)
            {
                broadcasts.Add(intent);
            }
        }

        internal static void RecordService(Intent intent)
        {
            lock (gate)
            {
                services.Add(intent);
            }
            Print("START SERVICE: " + intent);
        }

        internal static void Crash(Exception e)
        {
            lock (gate)
            {
                crashes.Add(e);
            }
            Print("CRASH (unhandled on the main thread): " + e);
        }

        internal static void OnActivityCreated(Activity activity)
        {
            ActivityCreated?.Invoke(activity);
        }

        internal static void OnActivityDestroyed(Activity activity)
        {
            ActivityDestroyed?.Invoke(activity);
            if (ActivityManager.Top == null)
            {
                AllActivitiesFinished?.Invoke();
            }
        }

        /// <summary>The app's process ends: its activities are gone and the main loop stops.</summary>
        internal static void KillProcess()
        {
            IsKilled = true;
            Print("PROCESS KILLED");
            ActivityManager.Reset();
            Queue.Clear();
            Queue.Quit();
        }
    }
}
