using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Headless;
using MallServer;
using Member = MallServer.Member;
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
            FreshProcess();
            HeadlessHost.Launch(typeof(com.norvirex.mall.Droid.MainActivity).Assembly);
            HeadlessHost.RunUntilIdle();
        }

        /// <summary>
        /// A launch on a phone starts a new process: the app's static state (the logged-in member,
        /// the kept pages) starts over, and the tests' settings are cleared.
        /// </summary>
        static void FreshProcess()
        {
            foreach (var type in new[] { typeof(com.norvirex.mall.Models.LoginClass), typeof(com.norvirex.mall.Helpers.ViewHelper) })
            {
                var fields = type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    .Where(f => !f.IsLiteral && !f.IsInitOnly);
                foreach (var field in fields)
                {
                    if (!firstValues.ContainsKey(field))
                    {
                        firstValues[field] = field.GetValue(null);
                    }
                    field.SetValue(null, firstValues[field]);
                }
            }
            Plugin.Settings.CrossSettings.Current.Clear();
        }

        /// <summary>Each static field's value before the first launch of this test run.</summary>
        static readonly System.Collections.Generic.Dictionary<System.Reflection.FieldInfo, object> firstValues = new System.Collections.Generic.Dictionary<System.Reflection.FieldInfo, object>();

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

        /// <summary>A member kept by the server, made as registration makes one (test setup only).</summary>
        public Member AddMember(string loginId, string password, string mobile)
        {
            var member = new Member
            {
                Guid = System.Guid.NewGuid().ToString(),
                MemLoginID = loginId,
                Pwd = Store.HashPassword(password),
                Mobile = mobile,
                RegDate = DateTime.Now
            };
            Server.Store.Members.Add(member);
            return member;
        }

        /// <summary>Logs in through the footer's "我的" tab and the login page, as a person does.</summary>
        public static void LogIn(string account, string password)
        {
            var home = (com.norvirex.mall.Views.MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Tap(Find<View>(home, "btn_Footer_center"));
            var login = (com.norvirex.mall.Views.LoginPage)Front;
            OnMain(() =>
            {
                Find<Entry>(login, "ety_Account").Text = account;
                Find<Entry>(login, "ety_Password").Text = password;
            });
            Tap(Find<View>(login, "Btn_login"));
        }

        public void Dispose()
        {
            HeadlessHost.Reset();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
