/*
 * Shows the logged-in member's confirmed VIP products, loaded over HTTP each time the page
 * appears. LoadData requests the list, fills in display text for price and quantity, and binds the
 * result to list_shop on the main thread. It toggles a loading panel and a no-items image as the
 * request runs. Tapping img_Close closes the page, and each row's button opens the logistics
 * tracking page for that row's item.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Views.PersonalCenter.Order;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyReceiveList : ContentPage
    {

        private ObservableCollection<VipCartModel> _FreeReceive;
        /// <summary>
        /// The getter creates an empty collection on first read, so it never returns null. LoadData
        /// replaces the collection on each successful load instead of adding to it.
        /// </summary>
        private ObservableCollection<VipCartModel> FreeReceive
        {
            get
            {
                if (_FreeReceive == null)
                {
                    _FreeReceive = new ObservableCollection<Models.VipCartModel>();
                }
                return _FreeReceive;
            }
            set { _FreeReceive = value; }
        }
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();

        public CompanyReceiveList()
        {

            InitializeComponent();
            if (Common.IsIphoneX())
            {
                // On devices where Common.IsIphoneX() is true, this adds 35 units of padding at
                // the top and 15 at the bottom.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loading here rather than in the constructor refreshes the list each time the page
            // appears again, for example after the tracking page closes.
            LoadData();
        }
        /// <summary>
        /// 显示加载数据
        /// </summary>
        private void LoadData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            AsyncMsg asyncMsg = new AsyncMsg();
            string url = Common.appDomain + "GetComfirmVIPProduct/?memloginid=" + LoginClass.Login_MemLoginID;
            asyncMsg.Completion += (senders, ee) =>
            {

                // Reads the "Data" field of the response text into a list. A null or empty result
                // shows img_Noshop and stops the load before the bound list changes.
                List<VipCartModel> data = NetHelper.LoadTry<VipCartModel>(senders.ToString(), "Data");
                if (data == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    });
                    return;
                }
                if (data.Count.Equals(0))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    });
                    return;
                }
                foreach (VipCartModel p in data)
                {
                    // For example, a BuyPrice of 12.5 becomes "¥12.50", and a BuyNumber of 3
                    // becomes "数量：3".
                    p.shopmoneny = "¥" + p.BuyPrice.ToString("0.00");
                    p.CnBuyNumber = "数量：" + p.BuyNumber;
                }


                FreeReceive = new ObservableCollection<VipCartModel>(data);
                Device.BeginInvokeOnMainThread(() =>
                {

                    list_shop.ItemsSource = FreeReceive;
                    Stack_Loading.IsVisible = false;
                    img_Noshop.IsVisible = false;
                });
            };
            // A failed request only hides the loading panel, so the list and img_Noshop keep their
            // previous state.
            asyncMsg.Cancel += (jsonError, jsonMessage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);


        }


        private void Tap_Tapped(object sender, EventArgs e)
        {
            // Only a tap on img_Close closes the page; other senders do nothing.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
        }


        private void Button_Clicked(object sender, EventArgs e)
        {

            // The row's BindingContext is its VipCartModel. WuLiName is passed as the carrier code
            // and WuLiNum as the shipment number.
            VipCartModel vipCart = (VipCartModel)(((Button)sender).BindingContext);
            ViewHelper.OpenPage(new EmsDatePage() { LogisticsCompanyCode = vipCart.WuLiName, ShipmentNumber = vipCart.WuLiNum }, false, false);
        }
    }
}
