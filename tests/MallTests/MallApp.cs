using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Headless;
using MallServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MallTests
{
    /// <summary>
    /// Starts the mall server's replacement on a free loopback port, points the app at it through
    /// NORVIREX_SERVER and launches the app as the launcher does (SplashScreen -> MainActivity -> App).
    /// </summary>
    public sealed class MallApp : IDisposable
    {
        public RunningServer Server { get; }

        MallApp(RunningServer server)
        {
            Server = server;
        }

        /// <summary>The server running and the app started, idle on its first page.</summary>
        public static MallApp Start()
        {
            var server = MallServer.Server.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("NORVIREX_SERVER", server.Url);
            var app = new MallApp(server);
            Launch();
            return app;
        }

        /// <summary>The app started against an address where no server answers.</summary>
        public static void StartWithoutServer()
        {
            Environment.SetEnvironmentVariable("NORVIREX_SERVER", "http://127.0.0.1:" + FreePort() + "/");
            Launch();
        }

        static void Launch()
        {
            HeadlessHost.Launch(typeof(com.norvirex.mall.Droid.MainActivity).Assembly);
            HeadlessHost.RunUntilIdle();
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Page Front
        {
            get { return FrontPage.Current; }
        }

        /// <summary>A named element of the page's or view's XAML.</summary>
        public static T Find<T>(Element root, string name) where T : class
        {
            return root.FindByName<T>(name);
        }

        /// <summary>Runs the action on the main thread, as a tap would, then until the app is idle.</summary>
        public static void OnMain(Action action)
        {
            HeadlessHost.Invoke(action);
        }

        /// <summary>Fires every Tapped recognizer of the view, as a tap on it does.</summary>
        public static void Tap(View view)
        {
            OnMain(() =>
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    tap.SendTapped(view);
                }
            });
        }

        public void Dispose()
        {
            HeadlessHost.Reset();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
