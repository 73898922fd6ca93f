using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.Headless;
using MallServer;
using Member = MallServer.Member;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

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

        /// <summary>The server running (without the back office's seeded members: each test makes its own) and the app started, idle on its first page.</summary>
        public static MallApp Start()
        {
            var server = MallServer.Server.Start("http://127.0.0.1:0", backOffice: false);
            // The app and the phone's network (the mall's hosts, the parcel-tracking host) find the server here.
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

        /// <summary>The app closed and started again as a phone does: a new process, the saved settings kept.</summary>
        public static void Relaunch()
        {
            Launch(keepSettings: true);
        }

        static void Launch(bool keepSettings = false)
        {
            FreshProcess(keepSettings);
            HeadlessHost.Launch(typeof(com.norvirex.mall.Droid.MainActivity).Assembly);
            HeadlessHost.RunUntilIdle();
        }

        /// <summary>
        /// A launch on a phone starts a new process: the app's static state (the logged-in member,
        /// the kept pages) starts over, and the tests' settings are cleared.
        /// </summary>
        static void FreshProcess(bool keepSettings)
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
            if (!keepSettings)
            {
                Plugin.Settings.CrossSettings.Current.Clear();
            }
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

        /// <summary>The home (MainPage), the root of the app's NavigationPage.</summary>
        public static com.norvirex.mall.Views.MainPage Home()
        {
            return (com.norvirex.mall.Views.MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
        }

        /// <summary>Opens a page the way the app opens every page (for the pages nothing in the app opens).</summary>
        public static T Open<T>(T page) where T : Page
        {
            OnMain(() => com.norvirex.mall.Helpers.ViewHelper.OpenPage(page, false, false));
            Assert.Same(page, Front);
            return page;
        }

        /// <summary>The elements inside a page or view (not the root itself), depth first.</summary>
        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element root)
        {
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        /// <summary>The first button inside the root showing that text (for buttons the XAML leaves unnamed).</summary>
        public static Button ButtonWithText(Element root, string text)
        {
            return Descendants(root).OfType<Button>().First(b => b.Text == text);
        }

        /// <summary>Clicks the button on the main thread, as a tap on it does.</summary>
        public static void Click(Button button)
        {
            OnMain(() => button.SendClicked());
        }

        /// <summary>Types the text into the named Entry of the page, on the main thread.</summary>
        public static void Type(Element page, string entry, string text)
        {
            OnMain(() => Find<Entry>(page, entry).Text = text);
        }

        /// <summary>The items the list shows (none while it has no ItemsSource).</summary>
        public static System.Collections.Generic.List<T> Items<T>(ListView list)
        {
            return ((System.Collections.IEnumerable)list.ItemsSource ?? new System.Collections.Generic.List<T>()).Cast<T>().ToList();
        }

        /// <summary>The items the page's named ListView shows.</summary>
        public static System.Collections.Generic.List<T> Items<T>(Page page, string list)
        {
            return Items<T>(Find<ListView>(page, list));
        }

        /// <summary>A row as the platform shows it: its cell made from the list's template for that item.</summary>
        public static ViewCell Row(ListView list, object item)
        {
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            cell.Parent = list;
            return cell;
        }

        /// <summary>The platform shows the row (scrolling to it): its cell is made from the template and appears.</summary>
        public static View ShowRow(ListView list, object item)
        {
            View view = null;
            OnMain(() =>
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = item;
                list.SendCellAppearing(cell);
                view = cell.View;
            });
            return view;
        }

        /// <summary>The last toast shown, or null.</summary>
        public static string LastToast()
        {
            return HeadlessHost.Toasts.LastOrDefault();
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
            Tap(Find<View>(Home(), "btn_Footer_center"));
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
