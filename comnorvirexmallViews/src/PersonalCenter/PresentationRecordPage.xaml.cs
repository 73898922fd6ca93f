/*
 * Shows the logged-in member's withdrawal records in two tabs, pre-deposit and commission, and
 * defines the TextContent title/content pair. On first appearance it requests both lists from one
 * URL, tags each record with its source and fills the list view with the commission records. The
 * two tab buttons swap the highlight colours and point the list view at the matching list, or show
 * an empty-state message when it is null. Tapping a row opens TixianListPage with that record.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class PresentationRecordPage : ContentPage
    {
        /// <summary>
        /// Records parsed from "YuCunKuanList". This is null until loading finishes, or when
        /// parsing yields nothing, and null makes the pre-deposit tab show its empty message.
        /// </summary>
        List<TiXianModel> YuCunKuan { get; set; }
        List<TiXianModel> YongJin { get; set; }
        /// <summary>
        /// Starts true so the first OnAppearing loads data. It is then cleared, so returning to
        /// this page, for example from TixianListPage, does not request again.
        /// </summary>
        bool State = true;
        public PresentationRecordPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // Adds 35 units of top padding and 15 of bottom padding on iPhone X, and none
                // elsewhere.
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            img_Close.GestureRecognizers.Add(tgr);
            tgr.Tapped += Tgr_Tapped;
            // The tapped row's TiXianModel is handed to TixianListPage through its list property.
            listView.ItemTapped += (object senders, ItemTappedEventArgs e) =>
            {
                TiXianModel list = e.Item as TiXianModel;
                ViewHelper.OpenPage(new TixianListPage { list = list }, false, false);
            };
        }
        /// <summary>
        /// As a field initializer this runs before the constructor body, so tgr already exists when
        /// it is attached to img_Close.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            ViewHelper.ClosePage();
        }
        /// <summary>
        /// 预存款提现记录
        /// </summary>
        private void Btn_Yucunkuan_Clicked(object sender, EventArgs e)
        {
            // The active tab gets red text and a red underline label, and the other tab is reset
            // to black.
            btn_Yongjin.TextColor = Color.Black;
            lbl_Yongjin.BackgroundColor = Color.Black;
            btn_Yucunkuan.TextColor = Color.Red;
            lbl_Yucunkuan.BackgroundColor = Color.Red;
            if (YuCunKuan != null)
            {
                // When records exist the list is shown on the main thread. The empty branch below
                // updates the controls directly.
                Device.BeginInvokeOnMainThread(() =>
                {
                    listView.IsVisible = true;
                    lbl_NoData.IsVisible = false;
                    listView.ItemsSource = YuCunKuan;
                });

            }
            else
            {
                listView.IsVisible = false;
                lbl_NoData.IsVisible = true;
                lbl_NoData.Text = "还没有预存款提现记录哦！！！";
            }
        }
        /// <summary>
        /// 佣金提现记录
        /// </summary>
        private void Btn_Yongjin_Clicked(object sender, EventArgs e)
        {
            btn_Yucunkuan.TextColor = Color.Black;
            lbl_Yucunkuan.BackgroundColor = Color.Black;
            btn_Yongjin.TextColor = Color.Red;
            lbl_Yongjin.BackgroundColor = Color.Red;
            if (YongJin != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    listView.IsVisible = true;
                    lbl_NoData.IsVisible = false;
                    listView.ItemsSource = YongJin;
                });
            }
            else
            {
                listView.IsVisible = false;
                lbl_NoData.IsVisible = true;
                lbl_NoData.Text = "还没有佣金提现记录哦！！！";
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading is gated on State, so only the first appearance fetches.
            if (State)
            {
                LoadData();
                State = false;
            }
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        void LoadData()
        {
            // The request URL is the app domain plus the member login id as the memloginid query
            // value.
            string json = Common.appDomain + "/GetTiXianlist/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (object obj, string ee) =>
            {
                try
                {
                    // Parsing and every listView change happen inside the main-thread callback, so
                    // the lists and the controls are updated together on the UI thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        YuCunKuan = NetHelper.LoadTry<TiXianModel>(obj, "YuCunKuanList");
                        if (YuCunKuan != null)
                        {
                            for (int i = 0; i < YuCunKuan.Count; i++)
                            {
                                // Each record is marked with its source list: "yucunkuan" here and
                                // "yongjin" for commission records.
                                YuCunKuan[i].State = "yucunkuan";
                            }
                        }
                        YongJin = NetHelper.LoadTry<TiXianModel>(obj, "YongJinList");
                        if (YongJin != null)
                        {
                            for (int i = 0; i < YongJin.Count; i++)
                            {
                                YongJin[i].State = "yongjin";
                            }
                            // After loading, the commission records are what the list view shows
                            // first.
                            listView.ItemsSource = YongJin;
                        }
                        else
                        {
                            listView.IsVisible = false;
                            lbl_NoData.Text = "还没有佣金提现记录哦！！！";
                            return;
                        }
                    });
                }
                catch
                {
                    return;
                }

            };
            // Starts the request. The Completion handler above receives the response object.
            NetHelper.GetStringByUrl(json, msg);
        }
    }
    /// <summary>
    /// 文本和内容
    /// </summary>
    public class TextContent
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; }
    }
}
