/*
 * Lets the user choose between returning goods and a refund only, for the single OrderProduct
 * passed in OrderList. On the first appearance it builds a summary row from the product's image,
 * name, and attributes, and adds it to Stack_Content. The back image and both option stacks share
 * one TapGestureRecognizer, and the handler branches on the sender. Either choice opens
 * ReountGoodTuihuiPage with a Type string and the same order. Only the refund choice also removes
 * this page from the navigation stack.
 */
using System;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms;
namespace com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods
{
	public partial class ReountGooodStatePage : ContentPage
	{
        /// <summary>
        /// Must be set before the page appears, because LoadShopData reads its fields without a
        /// null check.
        /// </summary>
        public OrderProduct OrderList { get; set; }
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Stays true until the first OnAppearing, so returning to this page does not add a second
        /// product row.
        /// </summary>
        bool State = true;
		public ReountGooodStatePage ()
		{
			InitializeComponent ();     
            tap.Tapped += Tap_Tapped;
            img_black.GestureRecognizers.Add(tap);
            Stack_tuihuo.GestureRecognizers.Add(tap);
            Stack_tuikuan.GestureRecognizers.Add(tap);
            NavigationPage.SetHasNavigationBar(this, false);
		}
        public string oderid;

        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_black))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_tuihuo))
            {
                // This page stays on the stack, so going back from the return form lands here
                // again.
                ViewHelper.OpenPage(new ReountGoodTuihuiPage { Type = "tuihuo" ,Order = OrderList}, false, false);
            }
            if (sender.Equals(Stack_tuikuan))
            {
                ViewHelper.OpenPage(new ReountGoodTuihuiPage { Type = "tuikuan" ,Order = OrderList}, false, false);
                // The removal runs after the push, so going back from the refund form skips this
                // choice page.
                ViewHelper.RemovePage(this);               
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (State)
            {
                LoadShopData();
                SetHeight();
                State = false;
            }
        }

        void SetHeight()
        {
            Label label = new Label();
            // Sets the height to a quarter of the screen width, for example 360 / 4.0 = 90.
            this.HeightRequest =  App.ScreenWidth/ 4.0;
            this.BindingContext = label;
        }

        void LoadShopData()
        {
            // The fixed 80-unit row height matches the 80-unit image width. The 60-unit name label
            // leaves about 20 units for the attributes line.
            var ShopImgs = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 80
            };
            ShopImgs.Children.Add(new Image
            {
                Source = OrderList.ProductImg,
                WidthRequest = 80,
            });
            ShopImgs.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label { Text =OrderList.ProductName, TextColor = Color.FromHex("#979797"),HeightRequest = 60},
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = 
                        {                            
                            new Label
                            {                               
                                Text =OrderList.Attributes,
                                TextColor = Color.FromHex("#979797"),
                                HorizontalOptions = LayoutOptions.Start,
                                FontSize = global::com.norvirex.mall.Controls.Style.FontSize
                            }
                        }
                    }
                   
                }
            });
            var shopbb = ShopImgs;
            // Appends the row to Stack_Content. This must run only once per page, which the State
            // flag ensures.
            Stack_Content.Children.Add(shopbb);
        }

	}
}
