// Stand-in for the Android host: the Android.Content members the Droid code uses.
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Headless;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's environment: its package, resources, files, and the way to start activities.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName
        {
            get { return HeadlessHost.PackageName; }
        }

        public virtual Resources Resources
        {
            get { return Resources.App; }
        }

        public virtual AssetManager Assets
        {
            get { return AssetManager.App; }
        }

        public virtual PackageManager PackageManager
        {
            get { return PackageManager.App; }
        }

        public virtual Context ApplicationContext
        {
            get { return HeadlessHost.Application; }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return HeadlessHost.DataFolder("files"); }
        }

        public virtual Java.IO.File CacheDir
        {
            get { return HeadlessHost.DataFolder("cache"); }
        }

        public virtual Java.IO.File GetDatabasePath(string name)
        {
            return new Java.IO.File(HeadlessHost.DataFolder("databases"), name);
        }

        /// <summary>Starts an activity after the current message, as Android does.</summary>
        public virtual void StartActivity(Intent intent)
        {
            ActivityManager.StartActivity(this, intent, -1);
        }

        /// <summary>Delivers the broadcast to the app's receivers registered for its action, after the current message.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            HeadlessHost.RecordBroadcast(intent);
            ActivityManager.Broadcast(intent);
        }

        public virtual ComponentName StartService(Intent intent)
        {
            // This stub only records the intent and returns its component without starting
            // anything; Android starts the service and returns the component it runs, or null when
            // none matches.
            HeadlessHost.RecordService(intent);
            return intent?.Component;
        }

        public const string ClipboardService = "clipboard";

        /// <summary>The device's system services the app asks for: the clipboard.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // In this stub only the clipboard name gives a service and every other name gives
            // null; Android also returns services for other names, such as the window or
            // notification service.
            return name == ClipboardService ? ClipboardManager.Device : null;
        }

        public virtual int CheckSelfPermission(string permission)
        {
            // This stub grants every permission; Android answers Denied for a dangerous permission
            // the user has not granted.
            return (int)Permission.Granted;
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        /// <summary>
        /// Here ClassName is the .NET type's full name; on Xamarin.Android the component names the
        /// type's generated Java class, which can differ.
        /// </summary>
        public ComponentName(Context context, Type type)
            : this(context?.PackageName ?? HeadlessHost.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName { get; }

        /// <summary>The app's class, where the component names one of the app's own types.</summary>
        public Type Type { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        ClearTask = 0x00008000,
        NoHistory = 0x40000000
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A request to start an activity or service, or a broadcast, with its extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Component = other.Component;
            Flags = other.Flags;
            if (other.extras != null)
            {
                extras = new Bundle(other.extras);
            }
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }

        /// <summary>A copy of the extras, or null when there are none (as on Android).</summary>
        public Bundle Extras
        {
            get { return extras == null ? null : new Bundle(extras); }
        }

        Bundle Writable()
        {
            return extras ?? (extras = new Bundle());
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            Component = new ComponentName(packageName, className);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Writable().PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Writable().PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            Writable().PutLong(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Writable().PutBoolean(name, value);
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            Writable().PutDouble(name, value);
            return this;
        }

        public Intent PutExtras(Bundle bundle)
        {
            if (bundle != null)
            {
                Writable().PutAll(bundle);
            }
            return this;
        }

        public bool HasExtra(string name)
        {
            return extras != null && extras.ContainsKey(name);
        }

        public string GetStringExtra(string name)
        {
            return extras?.GetString(name);
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        }

        public override string ToString()
        {
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "")
                + (Component != null ? "cmp=" + Component.PackageName + "/" + Component.ClassName + " " : "") + "}";
        }
    }

    /// <summary>Clipboard content: a label and its text.</summary>
    public class ClipData : Java.Lang.Object
    {
        ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }
        public string Text { get; }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(label, text);
        }
    }

    /// <summary>The device's one clipboard.</summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Device = new ClipboardManager();

        public ClipData PrimaryClip { get; set; }

        public bool HasPrimaryClip
        {
            get { return PrimaryClip != null; }
        }
    }

    /// <summary>Receives broadcasts.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
        KeyboardHidden = 0x20,
        Keyboard = 0x10,
        Locale = 0x4,
        UiMode = 0x200,
        SmallestScreenSize = 0x800,
        ScreenLayout = 0x100
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class NameNotFoundException : Java.Lang.Exception
    {
        public NameNotFoundException(string message)
            : base(message)
        {
        }
    }

    /// <summary>What the device knows of installed packages: here only the app itself.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager App = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // This stub knows only the app's own package; Android finds any installed package and
            // throws NameNotFoundException only for one that is not installed.
            if (packageName != HeadlessHost.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo
            {
                PackageName = HeadlessHost.PackageName,
                VersionName = HeadlessHost.Manifest.VersionName,
                VersionCode = HeadlessHost.Manifest.VersionCode
            };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // This stub gives null for every other package and adds no launcher category or
            // NewTask flag, both of which Android's launch intent carries.
            if (packageName != HeadlessHost.PackageName || HeadlessHost.LauncherActivity == null)
            {
                return null;
            }
            var intent = new Intent(HeadlessHost.Application, HeadlessHost.LauncherActivity);
            intent.SetAction(Intent.ActionMain);
            return intent;
        }
    }
}
