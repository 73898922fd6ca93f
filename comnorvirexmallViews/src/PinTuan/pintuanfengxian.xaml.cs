/*
 * Shows a group-buy share sheet with a countdown to LoginClass.EndTime and a remaining-people
 * count, and sends a group link to QQ or WeChat targets. Each time the page appears, it loads the
 * share image, asks the server for the group id (tid) by order number, and starts a countdown
 * timer and an icon animation timer. The appearVersion counter ties both timers to one appearance,
 * so they stop once the page disappears or appears again. Taps on all five controls go to one
 * handler, which builds the title from the countdown labels and the URL from tid and the member
 * login id.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pintuanfengxian : ContentPage
    {
        DateTime Statr_Date = DateTime.Now;
        TapGestureRecognizer tap = new TapGestureRecognizer();

        /// <summary>
        /// Platform services are resolved once per page instance through DependencyService and used
        /// by the tap handler, the countdown and the tid query.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Reset by CountDown on every appearance and used as the start point for the
        /// remaining-seconds calculation.
        /// </summary>
        DateTime Statetime = DateTime.Now;
        /// <summary>
        /// Cleared only on iOS in OnAppearing and never set back, so both QQ targets stay blocked
        /// for this instance afterwards.
        /// </summary>
        bool QQState = true;
        /// <summary>
        /// Timers capture this value and keep running only while it is unchanged. OnAppearing and
        /// OnDisappearing both increment it, which ends any earlier timer on its next tick.
        /// </summary>
        int appearVersion = 0;

        /// <summary>
        /// Stays empty until the query callback fills it, so a share made before then puts an empty
        /// tid in the URL.
        /// </summary>
        string tid = String.Empty;
        string Fximg = string.Empty;

        public pintuanfengxian()
        {
            this.InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }  
            NavigationPage.SetHasNavigationBar(this, false);

            // One recognizer is shared by all five controls, and Tap_Tapped tells them apart by
            // comparing the sender.
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);

            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_QQ.GestureRecognizers.Add(tap);
            Stack_WXP.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
           
        }


        /// <summary>
        /// 控件的单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(Stack_KJ))
            {
                // When QQ is blocked, a toast is shown on the main thread and the handler returns
                // without sharing.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                string title = string.Empty;
                // Picks the urgent title only on the last day with under 7 hours left. For
                // example, labels "00" and "05" parse to 0 and 5 and choose it, while "01" and
                // "05" fall back to the remaining-people title.
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    title = "【仅剩" + lbl_Hours.Text + "小时】我在好物集发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    title = "【剩余" + lbl_Number.Text + "人】我在好物集发现了这个好货，快来帮我拼，价格真的好低";
                }
                // The same URL shape is built in all four share branches, carrying the group id
                // and the sharer's login id.
                string url = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid=" + tid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                // The two QQ branches differ only in this last argument, "kj" here and "hy" below.
                iqq.QQShare(url, title, LoginClass.Product_Name, Fximg, "kj");
            }
            else if (sender.Equals(Stack_QQ))
            {
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");
                    });
                    return;
                }
                string title = string.Empty;
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    title = "【仅剩" + lbl_Hours.Text + "小时】我在好物集发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    title = "【剩余" + lbl_Number.Text + "人】我在好物集发现了这个好货，快来帮我拼，价格真的好低";
                }
                string url = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid=" + tid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iqq.QQShare(url, title, LoginClass.Product_Name, Fximg, "hy");
            }
            else if (sender.Equals(Stack_WXP))
            {
                string title = string.Empty;
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    title = "【仅剩" + lbl_Hours.Text + "小时】我在好物集发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    title = "【剩余" + lbl_Number.Text + "人】我在好物集发现了这个好货，快来帮我拼，价格真的好低";
                }
                string url = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid=" + tid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                // The two WeChat branches differ only in the target argument, "Chat" here and
                // "Friends" below.
                iwx.shareWebPage(url, title, LoginClass.Product_Name, "Chat", Fximg);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                string title = string.Empty;
                if (Convert.ToInt32(lbl_Day.Text) == 0 && Convert.ToInt32(lbl_Hours.Text) < 7)
                {
                    title = "【仅剩" + lbl_Hours.Text + "小时】我在好物集发现了这款好货，求帮拼，快到时间啦！";
                }
                else
                {
                    title = "【剩余" + lbl_Number.Text + "人】我在好物集发现了这个好货，快来帮我拼，价格真的好低";
                }
                string url = Common.wfxDomain + "/Active/fightGroup/groupsDetail.aspx?tid=" + tid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, title, LoginClass.Product_Name, "Friends", Fximg);
            }
        }

        /// <summary>
        /// 页面加载完成
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Fximg = LoginClass.Fximg;
            // The query runs asynchronously, so OnAppearing goes on before tid is known.
            查询拼团号码();

            // Captured after the increment, so this appearance's timers share one version number.
            int version = ++appearVersion;
            this.CountDown();//倒计时
            // On iOS the QQ targets are hidden and blocked; the UI change is posted to the main
            // thread.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        QQState = false;
                        Stack_KJ.IsVisible = false;
                        Stack_QQ.IsVisible = false;
                    });
            }
            // Shows one fewer than LoginClass.Number; for example, 3 displays "2".
            lbl_Number.Text = (LoginClass.Number - 1).ToString();

            // Runs every second to pulse the WeChat friends icon and draw attention to it.
            // The timer keeps running while this appearance of the page lasts.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Stack_WXP.ScaleTo(1, 1000);
                Stack_WXP.ScaleTo(2, 1000);
                Task.Delay(2000);
                Stack_WXP.ScaleTo(1, 1000);
                // Keeps the timer alive only while no later appear or disappear has changed
                // appearVersion.
                return version == appearVersion;
            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Bumping the version makes both timers from the last appearance return false on their
            // next tick.
            appearVersion++;
        }

        /// <summary>
        /// 倒计时
        /// </summary>
        void CountDown()
        {
            try
            {
                //计算时间差
                Statetime = DateTime.Now;
                int version = appearVersion;
                // The double difference is converted to whole seconds, and it is negative if
                // EndTime has already passed.
                int totalseconds = Convert.ToInt32(LoginClass.EndTime.Subtract(Statetime).TotalSeconds);
                // The count starts from Statetime, which is set each time the page appears.
                // The first tick subtracts one second before anything is shown.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (version != appearVersion)
                    {
                        return false;
                    }
                    // Worked example: if 90062 is decremented to 90061, it splits into day 1,
                    // remainder 3661, hours 1, remainder 61, min 1 and seconds 1.
                    totalseconds--;
                    int day = Convert.ToInt32(totalseconds / (60 * 60 * 24));
                    int temp = Convert.ToInt32(totalseconds % (60 * 60 * 24));
                    int hours = Convert.ToInt32(temp / (60 * 60));
                    int temps = Convert.ToInt32(temp % (60 * 60));
                    int min = Convert.ToInt32(temps / 60);
                    int seconds = Convert.ToInt32(temps % 60);
                    /* 赋值 */
                    lbl_Day.Text = day >= 10 ? day.ToString() : "0" + day;
                    lbl_Hours.Text = hours >= 10 ? hours.ToString() : "0" + hours;
                    lbl_Min.Text = min >= 10 ? min.ToString() : "0" + min;
                    lbl_Senders.Text = seconds >= 10 ? seconds.ToString() : "0" + seconds;

                    // Stops after the tick that shows zero; a start at zero or below still draws
                    // one tick and then stops.
                    return totalseconds > 0;
                });
            }
            catch (Exception ex)
            {
                // Only catches failures while setting up the timer; exceptions inside later ticks
                // are raised outside this try block.
                ihud.Show_Toast("错误" + ex.Message);
            }

        }

        /// <summary>
        /// 查询订单对应的拼团号码
        /// </summary>
        void 查询拼团号码()
        {
            // The order number from LoginClass identifies which group to look up.
            string WebUrl = Common.appDomain + "pintuan/GetPinTuanTid/?ordernumber=" + LoginClass.OrderNumber;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (object JsonData, string json) =>
            {
                JObject result = NetHelper.LoadTryTwo(JsonData.ToString());
                // On a null or empty parse result, a toast is shown and tid keeps its previous
                // value.
                if (result == null || string.IsNullOrEmpty(result.ToString()))
                {
                    ihud.Show_Toast("对不起查询订单失败");
                    return;
                }
                ;
                // The response's "result" value becomes the tid used in every share URL.
                tid = result["result"].ToString();
            };

            // On a request error, only a toast is shown and tid is left unchanged.
            asyncMsg.Cancel += (object ErrorData, string Error) =>
            {
                ihud.Show_Toast("对不起查询订单失败");
            };
            // The request is sent after both handlers are attached, so either outcome is handled.
            NetHelper.GetStringByUrl(WebUrl, asyncMsg);
        }
    }
}
