using Xamarin.Forms;

using com.norvirex.mall.Services;
using com.norvirex.mall.SQLData;
using com.norvirex.mall.Views;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall
{
    public partial class App : Application
    {
        private static TodoItemDatabase database;
        public static double ScreenHeight;
        public static double ScreenWidth;
        
        /// <summary>
        /// 设备宽高比
        /// </summary>
        public static int appWidth;
        public static int appHeight;
        public static TodoItemDatabase Database
        {
            // The database is created on the first read, at the path that the platform's
            // IDatabaseFileHelper returns for "SQLite.db3". Every later read returns that same
            // instance.
            get
            {
                if (database == null)
                {
                    database = new TodoItemDatabase(DependencyService.Get<IDatabaseFileHelper>().GetLocalDatabaseFilePath("SQLite.db3"));
                }
                return database;
            }
        }

        public int ResumeAtTodoId { get; set; }

        /// <summary>
        /// 登录账号
        /// </summary>
        public string MemLoginID { get; set; }
        /// <summary>
        /// 是否为正式版 0:正式，1测试
        /// </summary>
        public static string Release { get; set; }
        public static string Logset = string.Empty;//存储log日志
        public static string Odetail { get; set; }
        public App(NavigationPage navigationPage,string flag)
        {
            InitializeComponent();
            // With this flag, the caller's page becomes the root and the constructor returns
            // early, so the unobserved-task handler below is not attached on that path.
            if (flag == "jpush")
            {
                ViewHelper.AppNavigationPage = navigationPage;
                MainPage = ViewHelper.AppNavigationPage;
                return;
            }
            ViewHelper.AppNavigationPage = new NavigationPage(new MainPage());
            MainPage = ViewHelper.AppNavigationPage;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception as observed keeps the task scheduler from escalating it.
            // Nothing else is done with the exception.
            e.SetObserved();
        }

        protected override void OnStart()
        {
        }

        protected override void OnParentSet()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
