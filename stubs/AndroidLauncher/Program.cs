// The device's part of a run: install and start the app, run its main looper, show what comes to the front.
using System;
using System.Reflection;
using Android.Headless;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace AndroidLauncher
{
    public static class Program
    {
        /// <summary>The app's Android assembly (the APK's code).</summary>
        const string AppAssembly = "com.norvirex.mall.Droid";

        public static int Main(string[] args)
        {
            var server = System.Environment.GetEnvironmentVariable("NORVIREX_SERVER");
            Console.WriteLine("server: " + (string.IsNullOrEmpty(server) ? "(NORVIREX_SERVER not set: the app's default)" : server));

            FrontPage.Changed += page =>
            {
                var title = string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"";
                Console.WriteLine("PAGE: " + page.GetType().FullName + title);
            };
            HeadlessHost.AllActivitiesFinished += () =>
            {
                Console.WriteLine("no activity left: the app has closed");
                Looper.MainLooper.Quit();
            };
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Looper.MainLooper.Quit();
            };

            HeadlessHost.Launch(Assembly.Load(AppAssembly));
            // The app's preferences stay in its data folder from one run to the next, as on the phone.
            ((Plugin.Settings.MemorySettings)Plugin.Settings.CrossSettings.Current).KeepIn(HeadlessHost.DataFolder("shared_prefs").Path);
            Console.WriteLine("launched " + HeadlessHost.PackageName + " (" + HeadlessHost.LauncherActivity.FullName + "); Ctrl+C ends the run");
            // The touch screen: a person's commands, read from the console while the main looper runs.
            Console.WriteLine(Screen.Help);
            new System.Threading.Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (!Screen.Run(line))
                    {
                        Looper.MainLooper.Quit();
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
            Looper.Loop();
            return HeadlessHost.Crashes.Count == 0 ? 0 : 1;
        }
    }
}
