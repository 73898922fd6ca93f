/*
 * Lists the member's vouchers in two tabs, unused and used-or-expired, loading them from the
 * server through NetHelper. memLoginID must be set before the page first appears, because LoadData
 * builds its request URL from it. The first appearance loads the unused tab once, and each tab tap
 * refetches the whole list and filters it locally. Results arrive through an AsyncMsg: its
 * Completion handler labels each voucher's shop, filters the list, sets icon and date text and
 * binds listView, while Cancel reports the failure. Tapping a row opens VoucherDetails with that
 * voucher.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyVoucherPage : ContentPage
	{
		/// <summary>
		/// Used verbatim in the request URL; if it is left null, string concatenation makes the URL
		/// end at "membervoucher/".
		/// </summary>
		public string memLoginID { get; set; }
        /// <summary>
        /// Replaced with a fresh filtered list on every load and bound as listView's ItemsSource.
        /// </summary>
        public List<MemberVoucher> QueryList = new List<MemberVoucher>();
        iHUD ihud = DependencyService.Get<iHUD>();
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Guards OnAppearing so only the first appearance loads data; coming back from
        /// VoucherDetails keeps the current tab and list.
        /// </summary>
        bool State = true;

        public MyVoucherPage()
		{
			InitializeComponent();

            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            //激活自己定义的导航页条不能和系统同时用到
            NavigationPage.SetHasNavigationBar(this, false);
            lbl_Title.Text = "我的券包";
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

            // Clearing the selection at once keeps rows from staying highlighted and lets the same
            // row be tapped again; navigation runs from ItemTapped instead.
            listView.ItemSelected += (sender, e) =>
            {
                listView.SelectedItem = null;
            };
            listView.ItemTapped += ListView_ItemTapped;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Rows come from QueryList, which holds MemberVoucher objects, so this cast matches
            // every row.
            MemberVoucher list = (MemberVoucher)e.Item;
            ViewHelper.OpenPage(new Views.PersonalCenter.MyVoucher.VoucherDetails { VocherDate = list });
        }

        /// <summary>
        /// 返回上一层页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// 页面重新从堆栈中显示的时候运行的方法
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (State == true)
            {
                LoadData("nouse");
                State = false;
            }
        }

        /// <summary>
        /// 页面从堆栈中消失时运行的方法
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses the loading indicator if the user leaves while a request is still running.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// 未使用和已失效按钮状态改变方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTap_NoUse_Tapped(object sender, EventArgs args)
        {
            // Marks the unused tab in red and the other tab in black, then refetches from the
            // server.
            lb_weishiyong2.BackgroundColor = Color.Red;
            lb_weishiyong1.BackgroundColor = Color.Red;
            btn_weishiyong.TextColor = Color.Red;
            btn_yiguoqi.TextColor = Color.Black;
            lb_yiguoqi2.BackgroundColor = Color.Black;
            lb_yiguoqi1.BackgroundColor = Color.Black;
            LoadData("nouse");
        }

        /// <summary>
        /// 未使用和已失效按钮状态改变方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTap_Use_Tapped(object sender, EventArgs args)
        {
            lb_weishiyong2.BackgroundColor = Color.Black;
            lb_weishiyong1.BackgroundColor = Color.Black;
            btn_weishiyong.TextColor = Color.Black;
            btn_yiguoqi.TextColor = Color.Red;
            lb_yiguoqi2.BackgroundColor = Color.Red;
            lb_yiguoqi1.BackgroundColor = Color.Red;
            LoadData("use");
        }

        /// <summary>
        /// 加载数据方法
        /// </summary>
        /// <param name="isUse">use: 已使用 nouse:未使用</param>
        public void LoadData(string isUse)
        {
            //每次进入加载数据
            string url_member = Common.appDomain + "membervoucher/" + memLoginID;
            // The status message stays up until the Completion or Cancel handler dismisses it.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("加载中...");
            });
            List<MemberVoucher> MemberVoucherList = new List<MemberVoucher>();
            AsyncMsg _asyncMsg = new AsyncMsg();
            _asyncMsg.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Parsing, labelling and filtering all run on the main thread because they
                    // write to listView and the other controls.
                    MemberVoucherList = NetHelper.LoadTry<MemberVoucher>(obj, "MemberVoucher");
                    foreach (var i in MemberVoucherList)
                    {
                        // Vouchers whose ShopMemLoginID is "admin" get a fixed platform label in
                        // Shopmelogin; any other shop shows its own ID.
                        if (i.ShopMemLoginID.Equals("admin"))
                        {
                            i.Shopmelogin = "平台优惠券";
                        }
                        else
                        {
                            i.Shopmelogin = i.ShopMemLoginID;
                        }
                    }

                    if (isUse == "use")
                    {
                        QueryList.Clear();
                        //筛选数据为已使用的优惠券和已失效的优惠券
                        QueryList = MemberVoucherList.Where(a => a.IsUse == 1 || a.Validity <= DateTime.Now).ToList();
                        if (QueryList.Count > 0 && QueryList != null)
                        {
                            for (int i = 0; i < QueryList.Count; i++)
                            {
                                QueryList[i].ImgUrl = "Icon_use.png";
                                // ShowTime holds only month and day, e.g. a Validity of 5 March
                                // gives "03.05".
                                QueryList[i].ShowTime = QueryList[i].Validity.ToString("MM.dd");
                            }
                            listView.IsVisible = true;
                            Stack_NoVoucherDate.IsVisible = false;
                            listView.ItemsSource = QueryList;
                        }
                        else
                        {
                            listView.IsVisible = false;
                            lblNoResult.Text = "亲,暂无已使用的优惠卷哦~";
                            Stack_NoVoucherDate.IsVisible = true;
                        }
                    }
                    else
                    {
                        QueryList.Clear();
                        //筛选数据为未使用的优惠券,不取已失效的优惠券
                        QueryList = MemberVoucherList.Where(a => a.IsUse == 0 && a.Validity > DateTime.Now).ToList();
                        if (QueryList.Count > 0 && QueryList != null)
                        {
                            for (int i = 0; i < QueryList.Count; i++)
                            {
                                QueryList[i].ImgUrl = "Icon_nouse.png";
                                QueryList[i].ShowTime = QueryList[i].Validity.ToString("MM.dd");
                            }
                            Stack_NoVoucherDate.IsVisible = false;
                            listView.IsVisible = true;
                            listView.ItemsSource = QueryList;
                        }
                        else
                        {
                            listView.IsVisible = false;
                            lblNoResult.Text = "亲,暂无未使用的优惠卷哦~";
                            Stack_NoVoucherDate.IsVisible = true;
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                    });
                });
            };
            // On failure the indicator is dismissed first, then an error is shown with the event
            // arguments' ToString text appended; the list keeps its previous content.
            _asyncMsg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                });
            };

            // Returns before the data arrives; everything after this point happens in the
            // Completion or Cancel handler.
            NetHelper.GetStringByUrl(url_member, _asyncMsg);
        }
    }
}
