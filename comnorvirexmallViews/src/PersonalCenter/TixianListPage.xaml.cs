/*
 * Shows the details of one withdrawal record on a full-screen page. The caller must set list
 * before the page appears, because OnAppearing fills every label from it. Tapping the close image
 * closes the page through ViewHelper.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class TixianListPage : ContentPage
    {
        public TiXianModel list { get; set; }

        TapGestureRecognizer tap = new TapGestureRecognizer();

        public TixianListPage()
        {
            InitializeComponent();



            // Adds extra top and bottom padding on iPhone X style devices.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            img_Close.GestureRecognizers.Add(tap);
            tap.Tapped += Tap_Tapped;
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            ViewHelper.ClosePage();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the labels are refilled from list each time the page is
            // shown.
            LoadData();
        }

        private void LoadData()
        {
            // The state value "yucunkuan" selects the pre-deposit withdrawal caption; any other
            // value selects the commission caption.
            if (list.State == "yucunkuan")
            {
                lbl_xingshi.Text = "预存款提现";
            }
            else
            {
                lbl_xingshi.Text = "佣金提现";
            }
            // Appending "" turns a null value into an empty label instead of null text.
            lbl_BankName.Text = list.BankName+"";
            lbl_BankNumber.Text = list.BankNumber + "";
            lbl_OwnerName.Text = list.OwnerName + "";
            // Status 0 means pending and 1 means approved; any other number is shown as rejected.
            if (list.Status == 0)
            {
                lbl_Status.Text = "未处理";
            }
            else if (list.Status == 1)
            {
                lbl_Status.Text = "已通过";
            }
            else
            {
                lbl_Status.Text = "已拒绝";
            }
            lbl_WithdrawPrice.Text = "¥" + list.WithdrawPrice.ToString();
            lbl_CreateTime.Text = list.CreateTime.ToString();
        }
    }
}
