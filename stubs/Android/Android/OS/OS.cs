// Stand-in for the Android host: the Android.OS members the Droid code uses.
using System;
using System.Collections.Generic;
using Android.Headless;

namespace Android.OS
{
    /// <summary>A key/value bundle of extras or saved state.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                PutAll(other);
            }
        }

        public bool IsEmpty
        {
            get { return values.Count == 0; }
        }

        public int Size()
        {
            return values.Count;
        }

        public ICollection<string> KeySet()
        {
            return new List<string>(values.Keys);
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public object Get(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public void Remove(string key)
        {
            values.Remove(key);
        }

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public void PutString(string key, string value)
        {
            values[key] = value;
        }

        public void PutInt(string key, int value)
        {
            values[key] = value;
        }

        public void PutLong(string key, long value)
        {
            values[key] = value;
        }

        public void PutBoolean(string key, bool value)
        {
            values[key] = value;
        }

        public void PutDouble(string key, double value)
        {
            values[key] = value;
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        public string GetString(string key, string defaultValue)
        {
            return Get(key) as string ?? defaultValue;
        }

        public int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public int GetInt(string key, int defaultValue)
        {
            return Get(key) is int value ? value : defaultValue;
        }

        public long GetLong(string key)
        {
            return Get(key) is long value ? value : 0L;
        }

        public bool GetBoolean(string key)
        {
            return GetBoolean(key, false);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return Get(key) is bool value ? value : defaultValue;
        }

        public double GetDouble(string key)
        {
            return Get(key) is double value ? value : 0d;
        }
    }

    /// <summary>A thread's message loop. The main looper runs the app's one main-thread queue.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Looper main = new Looper();

        Looper()
        {
        }

        public static Looper MainLooper
        {
            get { return main; }
        }

        /// <summary>The calling thread's looper: the main looper on the main thread, else null.</summary>
        public static Looper MyLooper()
        {
            return HeadlessHost.Queue.IsMainThread ? main : null;
        }

        /// <summary>
        /// Does nothing, unlike Android: the calling thread gets no looper, so MyLooper stays null
        /// off the main thread.
        /// </summary>
        public static void Prepare()
        {
        }

        /// <summary>Runs the main queue on the calling thread until Quit.</summary>
        public static void Loop()
        {
            HeadlessHost.Queue.Loop();
        }

        public Java.Lang.Object Thread
        {
            // Always null here, where Android gives the looper's thread.
            get { return null; }
        }

        public void Quit()
        {
            // Android throws IllegalStateException when the main looper is told to quit; here the
            // main queue stops.
            HeadlessHost.Queue.Quit();
        }
    }

    /// <summary>Posts work to a looper's queue.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
            : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            // The Looper passed in is ignored: every post goes to the main queue. True is returned
            // even where Android would return false for a looper that has quit.
            HeadlessHost.Queue.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            HeadlessHost.Queue.PostDelayed(action, delayMillis);
            return true;
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return System.Environment.ProcessId;
        }

        /// <summary>Killing the app's own process ends the headless host, as it ends the app on a device.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                HeadlessHost.KillProcess();
            }
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt
            {
                // Fixed at P (28), unlike a device, which reports its own level.
                get { return BuildVersionCodes.P; }
            }
        }
    }

    /// <summary>The device's storage folders: under the app's data folder on this machine.</summary>
    public static class Environment
    {
        public static readonly string DirectoryDcim = "DCIM";
        public static readonly string DirectoryPictures = "Pictures";
        public static readonly string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = System.IO.Path.Combine(HeadlessHost.DataRoot, "sdcard");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(ExternalStorageDirectory.Path, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
