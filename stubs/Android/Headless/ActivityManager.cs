// Stand-in for the Android host: starts, stacks and finishes activities as Android's activity manager does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Headless
{
    internal enum ActivityState
    {
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>The task's activity stack. Every change runs on the main queue, after the message that asked for it.</summary>
    internal static class ActivityManager
    {
        internal static readonly List<Activity> Stack = new List<Activity>();

        internal static Activity Top
        {
            get { return Stack.LastOrDefault(a => a.State != ActivityState.Destroyed); }
        }

        internal static void Reset()
        {
            Stack.Clear();
        }

        static Type FindActivityClass(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                {
                    if (!typeof(Activity).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    var entry = type.GetCustomAttribute<ActivityAttribute>();
                    if ((entry != null && entry.Name == className) || type.FullName == className)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }
            Type type = null;
            if (intent.Component != null)
            {
                type = intent.Component.Type;
                if (type == null && intent.Component.PackageName == HeadlessHost.PackageName)
                {
                    type = FindActivityClass(intent.Component.ClassName);
                }
                if (type == null || !typeof(Activity).IsAssignableFrom(type))
                {
                    throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component.PackageName + "/" + intent.Component.ClassName + "}; have you declared this activity in your AndroidManifest.xml?");
                }
            }
            else if (intent.Action == Intent.ActionView && intent.Data != null
                && (intent.Data.Scheme == "http" || intent.Data.Scheme == "https"))
            {
                // The device's browser takes web addresses; a headless device has none, so the address is printed.
                HeadlessHost.RecordOpenedUri(intent.Data.ToString());
                return;
            }
            else
            {
                // An implicit intent other than a web address to view always throws here, unlike
                // Android, which resolves it against the intent filters of installed activities,
                // including this app's own.
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }

            var caller = from as Activity;
            HeadlessHost.Queue.Post(() => Launch(type, intent, caller, requestCode));
        }

        /// <summary>
        /// Sends the broadcast to each receiver of the installed app that the manifest registers for its action
        /// (a [BroadcastReceiver] with an [IntentFilter] naming it): a new receiver's OnReceive runs on the main
        /// queue after the current message, with the application as its context.
        /// </summary>
        internal static void Broadcast(Intent intent)
        {
            if (HeadlessHost.AppAssembly == null)
            {
                return;
            }
            // Receivers are matched on the action alone, unlike Android, which also matches the
            // filter's categories and data against the intent.
            var receivers = HeadlessHost.AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
            foreach (var type in receivers)
            {
                HeadlessHost.Queue.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(HeadlessHost.Application, intent));
            }
        }

        static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var top = Top;
            var entry = type.GetCustomAttribute<ActivityAttribute>();
            // Of launch modes and flags, only the SingleTop launch mode is honoured; intent flags
            // such as ClearTop are ignored, so every other launch pushes a new instance, unlike
            // Android.
            if (entry != null && entry.LaunchMode == LaunchMode.SingleTop && top != null && top.GetType() == type && !top.IsFinishing)
            {
                top.DispatchNewIntent(intent);
                return;
            }
            if (top != null && top.State == ActivityState.Resumed)
            {
                top.DispatchPause();
                top.State = ActivityState.Paused;
            }

            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            if (requestCode >= 0)
            {
                activity.ResultTo = caller;
                activity.RequestCodeForResult = requestCode;
            }
            Stack.Add(activity);
            activity.State = ActivityState.Created;
            HeadlessHost.OnActivityCreated(activity);
            activity.DispatchCreate(null);
            if (!activity.IsFinishing)
            {
                activity.DispatchStart();
                activity.State = ActivityState.Started;
                activity.DispatchResume();
                activity.State = ActivityState.Resumed;
            }

            if (top != null && top.State == ActivityState.Paused)
            {
                top.DispatchStop();
                top.State = ActivityState.Stopped;
            }
        }

        internal static void Destroy(Activity activity)
        {
            if (activity.State == ActivityState.Destroyed || !Stack.Contains(activity))
            {
                return;
            }
            var wasTop = activity == Top;
            if (activity.State == ActivityState.Resumed)
            {
                activity.DispatchPause();
                activity.State = ActivityState.Paused;
            }
            Stack.Remove(activity);

            if (wasTop)
            {
                var below = Top;
                if (below != null)
                {
                    if (activity.ResultTo == below && activity.RequestCodeForResult >= 0)
                    {
                        // The result reaches the caller before its restart and start here, unlike
                        // Android, which delivers onActivityResult after onStart, just before
                        // onResume.
                        below.DispatchActivityResult(activity.RequestCodeForResult, activity.PendingResultCode, activity.PendingResultData);
                    }
                    if (below.State == ActivityState.Stopped)
                    {
                        below.DispatchRestart();
                        below.DispatchStart();
                        below.State = ActivityState.Started;
                    }
                    if (below.State != ActivityState.Resumed)
                    {
                        below.DispatchResume();
                        below.State = ActivityState.Resumed;
                    }
                }
            }
            else if (activity.ResultTo != null && activity.RequestCodeForResult >= 0 && Stack.Contains(activity.ResultTo))
            {
                // A caller that is not on top gets its result at once here, even while stopped,
                // unlike Android, which holds it until that caller comes back to the front.
                activity.ResultTo.DispatchActivityResult(activity.RequestCodeForResult, activity.PendingResultCode, activity.PendingResultData);
            }

            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.Created)
            {
                activity.DispatchStop();
                activity.State = ActivityState.Stopped;
            }
            activity.DispatchDestroy();
            activity.State = ActivityState.Destroyed;
            HeadlessHost.OnActivityDestroyed(activity);
        }
    }
}
