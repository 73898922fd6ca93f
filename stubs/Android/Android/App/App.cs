// Stand-in for the Android host: the Android.App members the Droid code uses.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Headless;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>The manifest entry of an activity (what the build writes into AndroidManifest.xml).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The manifest entry of a broadcast receiver; its [IntentFilter]s name the actions it is sent.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    /// <summary>An intent filter of the component's manifest entry: the actions it takes.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    /// <summary>A dialog with a spinner and a message, up until dismissed. Headless: printed as "PROGRESS: message".</summary>
    public class ProgressDialog : Java.Lang.Object
    {
        ProgressDialog(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
        public bool IsShowing { get; private set; }

        /// <summary>The dialog showing now, or null.</summary>
        public static ProgressDialog Current { get; private set; }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            if (!HeadlessHost.Queue.IsMainThread)
            {
                throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
            }
            var dialog = new ProgressDialog(title, message) { IsShowing = true };
            Current = dialog;
            HeadlessHost.RecordProgress(message);
            return dialog;
        }

        public void Dismiss()
        {
            IsShowing = false;
            if (Current == this)
            {
                Current = null;
            }
        }
    }

    /// <summary>The app's process-wide context.</summary>
    public class Application : ContextWrapper
    {
        public static Context Context
        {
            get { return HeadlessHost.Application; }
        }
    }

    /// <summary>
    /// An activity. The host creates it for a started intent and runs OnCreate, OnStart and OnResume; it is paused,
    /// stopped and destroyed as others come to the front or it finishes, as on a device.
    /// </summary>
    public class Activity : ContextWrapper
    {
        internal ActivityState State;
        internal Activity ResultTo;
        internal int RequestCodeForResult = -1;
        internal Result PendingResultCode = Result.Canceled;
        internal Intent PendingResultData;

        public Intent Intent { get; set; }

        public Application Application
        {
            get { return HeadlessHost.Application; }
        }

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed
        {
            get { return State == ActivityState.Destroyed; }
        }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return true;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityManager.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            PendingResultCode = resultCode;
            PendingResultData = data;
        }

        /// <summary>Closes the activity after the current message; the one under it comes back.</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            HeadlessHost.Queue.Post(() => ActivityManager.Destroy(this));
        }

        /// <summary>A headless device grants the app's permissions: the answer comes back as granted.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = new Permission[permissions.Length];
            HeadlessHost.Queue.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal void DispatchCreate(Bundle bundle)
        {
            OnCreate(bundle);
        }

        internal void DispatchStart()
        {
            OnStart();
        }

        internal void DispatchRestart()
        {
            OnRestart();
        }

        internal void DispatchResume()
        {
            OnResume();
        }

        internal void DispatchPause()
        {
            OnPause();
        }

        internal void DispatchStop()
        {
            OnStop();
        }

        internal void DispatchDestroy()
        {
            OnDestroy();
        }

        internal void DispatchNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}
