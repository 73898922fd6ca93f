/*
 * Shows the logged-in member's withdrawal bank accounts and routes to a form page to add or edit
 * them. Each time the page appears, it requests the member's records by appending the login ID to
 * the bank/get/ URL. The completion callback deserializes the response's "Date" array and binds it
 * to the list on the main thread. Tapping a row opens OpCashAccountPage in update mode with that
 * record, the add button opens it in add mode, and the close image closes this page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;

using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.AccountManage
{  
    public partial class CashAccountPage : ContentPage
    {
        /// <summary>
        /// Lazily creates an empty collection on first read, so reading never yields null;
        /// assigning null only makes the next read build a new empty collection.
        /// </summary>
        public ObservableCollection<MemberBank> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new ObservableCollection<MemberBank>();
                }
                return _QueryData;
            }
            set { _QueryData = value; }
        }
        private ObservableCollection<MemberBank> _QueryData;

        TapGestureRecognizer tgr = new TapGestureRecognizer();
        public CashAccountPage()
        {
            InitializeComponent();

            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            //绑定事件
            listView.ItemTapped += (sender, e) =>
            {
                var item = (MemberBank)e.Item;

                // The tapped record is passed as list so the form can prefill its fields and send
                // the record's ID with the update.
                ViewHelper.OpenPage(new OpCashAccountPage() { OperationType = "update", list = item });
                listView.SelectedItem = null;  // 去掉列表的选中项背景色
            };

            btn_AddAddress.Clicked += Btn_AddAddress_Clicked;

            //注册一个Gesture,用来返回跳转页面
            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

        }

        /// <summary>
        /// 添加提现账户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Btn_AddAddress_Clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new OpCashAccountPage() { OperationType = "add" });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lbl_Title.Text = "提现账户管理";

            // LoadData only starts the request, and rows are bound later from its callback;
            // because this runs on every appearance, coming back from the form page reloads the
            // records.
            LoadData();

            listView.ItemsSource = null;
            this.QueryData = null;
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            //返回
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            AsyncMsg msg = new AsyncMsg();

            string url = Common.appDomain + "bank/get/";
            //获取从HTTP请求返回的字符串

            url = url + LoginClass.Login_MemLoginID;

            msg.Completion += (sender, ee) =>
            {
                // The callback's sender carries the response text, which LoadTryTwo turns into a
                // JObject.
                JObject results = NetHelper.LoadTryTwo(sender.ToString());

                // Rows are replaced only when the "Date" field's text is not the literal empty
                // array "[]"; for "[]" the list keeps whatever ItemsSource it already has.
                if (string.IsNullOrEmpty(results.ToString()) || (results["Date"].ToString() != "[]"))
                {
                    ObservableCollection<MemberBank> Data = JsonConvert.DeserializeObject<ObservableCollection<MemberBank>>(results["Date"].ToString());
                    
                    //数据显示
                    Device.BeginInvokeOnMainThread(() => {
                        listView.ItemsSource = Data;
                    });
                }
            };

            NetHelper.GetStringByUrl(url, msg);
        }

    }
}
