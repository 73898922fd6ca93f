/*
 * Shows a paged list of the free products the logged-in member has received, loaded ten at a time
 * from a web endpoint. OnAppearing resets to page one and loads it. Scrolling near the end of the
 * list raises the page index and appends the next page to the collection bound to the list. A
 * row's button opens shipment tracking for that item, and the close image goes back to the
 * free-product center page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views;
using System.Collections.ObjectModel;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeActivivtyShopPage : ContentPage
    {
        ObservableCollection<FreeNaProductReceive> _FreeReceive;

        ObservableCollection<FreeNaProductReceive> FreeReceive
        {
            get
            {
                if (_FreeReceive == null)
                {
                    _FreeReceive = new ObservableCollection<FreeNaProductReceive>();
                }
                return _FreeReceive;
            }
            set
            {
                _FreeReceive = value;
            }
        }

        TapGestureRecognizer tap = new TapGestureRecognizer();

        /// <summary>
        /// This is the 1-based page number sent to the server. It is 1 for a fresh load, and higher
        /// values mean append mode.
        /// </summary>
        int pageIndex = 1;

        iHUD ihud = DependencyService.Get<iHUD>();

        public FreeActivivtyShopPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            list_shop.ItemAppearing += List_shop_ItemAppearing;
            img_Close.GestureRecognizers.Add(tap);
        }

        private void List_shop_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // This needs at least one full page. With 10 items, the item at index 7 appearing
            // moves pageIndex to 2. A short list never asks for more.
            if (FreeReceive.Count >= 10 && (FreeNaProductReceive)e.Item == FreeReceive[FreeReceive.Count - 3])
            {
                pageIndex++;
                LoadData();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This resets paging so that every return to the page reloads from the first page and
            // replaces the list.
            pageIndex = 1;
            LoadData();
        }


        void LoadData()
        {
            AsyncMsg am = new AsyncMsg();
            // The pageCount of 10 matches the threshold of 10 in List_shop_ItemAppearing.
            string Url = Common.appDomain + "FreenaProduct/FreeNaProductReceive20171019/?MemLoginID=" + LoginClass.Login_MemLoginID + "&pageIndex=" + pageIndex + "&pageCount=10";
            am.Completion += (senders, ee) =>
            {
                List<FreeNaProductReceive> Shop = NetHelper.LoadTry<FreeNaProductReceive>(senders.ToString(), "Data");
                // A null result means the response could not be parsed. The list is left unchanged
                // and pageIndex is not rolled back.
                if (Shop == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起，商品信息错误");
                    });
                    return;
                }
                else if (Shop.Count.Equals(0))
                {
                    // An empty first page shows the no-data label instead of the list. An empty
                    // later page only shows a toast.
                    if (pageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            list_shop.IsVisible = false;
                            lbl_NoData.IsVisible = true;
                            lbl_NoData.Text = "亲,您还没有领取商品哦 ~";
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                         {
                             ihud.Show_Toast("抱歉，没有更多商品了");
                         });
                    }

                    return;
                }
                if (pageIndex.Equals(1))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The first page replaces the whole collection and rebinds ItemsSource, so
                        // items from an earlier visit are dropped.
                        FreeReceive = new ObservableCollection<FreeNaProductReceive>(Shop);
                        list_shop.ItemsSource = FreeReceive;
                    });
                }
                else
                {
                    // Later pages are appended to the collection that is already bound, and the
                    // list updates through its change notifications.
                    foreach (var i in Shop)
                    {
                        FreeReceive.Add(i);
                    }
                }
            };
            NetHelper.GetStringByUrl(Url, am);
        }

        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This opens the center page first and then removes this page from the stack.
                    ViewHelper.OpenPage(new CenterFreeNaPage(), false, false);
                    ViewHelper.RemovePage(this);
                });
            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // The button's BindingContext is the row's FreeNaProductReceive item, which supplies
            // the courier code and tracking number.
            FreeNaProductReceive model = (FreeNaProductReceive)((Button)sender).BindingContext;
            ViewHelper.OpenPage(new Order.EmsDatePage { LogisticsCompanyCode = model.WuLiName, ShipmentNumber = model.WuLiNum }, false, false);
        }

        void TapGestureRecognizer_Tapped()
        {
            
        }
    }
}
