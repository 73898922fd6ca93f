/*
 * Fetches the logged-in member's VIP product list each time the page appears, binds it to a list
 * view, and offers a close image plus a per-row logistics button. LoadData shows a loading panel
 * and requests a URL built from Common.appDomain and the member login id. NetHelper reports back
 * through an AsyncMsg's Completion or Cancel handler. Every view update is pushed to the main
 * thread. A row's button opens EmsDatePage with that row's shipping fields.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;

using com.norvirex.mall.Views.PersonalCenter.Order;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VIPShopList : ContentPage
    {
        /// <summary>
        /// A single recognizer whose handler checks the sender; only img_Close has it attached.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();

        public VIPShopList()
        {
            InitializeComponent();

            // Adds 35 units of top and 15 units of bottom padding when Common.IsIphoneX returns
            // true.
            if (Common.IsIphoneX())
                this.Padding = new Thickness(0, 35, 0, 15);

            // The bar is hidden, so the close image is this page's own way back.
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;

            img_Close.GestureRecognizers.Add(tap);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning from EmsDatePage fetches and rebinds the list
            // again.
            LoadData();
        }

        ObservableCollection<VipCartModel> _FreeReceive;
        /// <summary>
        /// Lazily created, so the getter never returns null before the first load.
        /// </summary>
        private ObservableCollection<VipCartModel> FreeReceive
        {
            get
            {
                if (_FreeReceive == null)
                {
                    _FreeReceive = new ObservableCollection<VipCartModel>();
                }
                return _FreeReceive;
            }
            set
            {
                _FreeReceive = value;
            }
        }
        private void LoadData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            AsyncMsg msg = new AsyncMsg();

            string geturl = Common.appDomain + "GetComfirmVIPProduct/?memloginid=" + LoginClass.Login_MemLoginID;

            msg.Completion += (senders, ee) =>
            {
                // Reads the "Data" field of the response text; a null result is handled the same
                // as an empty list.
                List<VipCartModel> Models = NetHelper.LoadTry<VipCartModel>(senders.ToString(), "Data");
                if (Models == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    });
                    return;
                }
                if (Models.Count.Equals(0))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                    });
                    return;
                }
                foreach (var item in Models)
                {
                    // For example, BuyPrice 12.5 becomes "¥12.50", and BuyNumber 3 becomes "数量：3".
                    item.shopmoneny = "¥" + item.BuyPrice.ToString("0.00");
                    item.CnBuyNumber ="数量："+ item.BuyNumber;
                }

                // A fresh collection replaces the old one and is rebound, rather than the old one
                // being cleared.
                FreeReceive = new ObservableCollection<VipCartModel>(Models);

                Device.BeginInvokeOnMainThread(() =>
                {
                    list_shop.ItemsSource = FreeReceive;
                    Stack_Loading.IsVisible = false;
                    img_Noshop.IsVisible = false;
                });

            };
            // Only hides the loading panel; the list and the empty-state image keep their previous
            // state.
            msg.Cancel += (jsonError, jsonMessage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
            };

            NetHelper.GetStringByUrl(geturl, msg);
        }

        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

        }
        /// <summary>
        /// 查看物流
        /// </summary>
        void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The row's BindingContext supplies its model; if the cast yields null, the
                // resulting exception is swallowed and no page opens.
                var thiss = ((Button)sender).BindingContext as VipCartModel;
                EmsDatePage page = new EmsDatePage();
                page.LogisticsCompanyCode = thiss.WuLiName;
                page.ShipmentNumber = thiss.WuLiNum;
                page.PShipmentTypeName = thiss.WuLiNameType;
                ViewHelper.OpenPage(page, false, false);
            }
            catch
            { }
        }
    }
}
