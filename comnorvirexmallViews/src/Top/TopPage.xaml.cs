/*
 * Shows a full-width banner image followed by product cards fetched from the server, and each card
 * opens a product details page when tapped. Every appearance calls LoadData. LoadData empties
 * Stack_Content, adds the banner at once, then requests "product/JianHuoProduct". When the
 * response arrives it appends one card per product, or a red notice if there are none. The close
 * image dismisses the page through ViewHelper.
 */
using System;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;


namespace com.norvirex.mall.Views.Top
{
    public partial class TopPage : ContentPage
    {
        public TopPage()
        {
            InitializeComponent();

            // On devices reported as iPhone X, the content is padded 35 units from the top and 15
            // from the bottom.
            if (Helpers.Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            // The page has its own close image, so the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);

            var tap = new TapGestureRecognizer();
            tap.Tapped += Close;
            img_Close.GestureRecognizers.Add(tap);
        }

        void Close(object sender, System.EventArgs e) { ViewHelper.ClosePage(); }

        /// <summary>
        /// LoadData clears Stack_Content before adding the banner and the product list, so every
        /// appearance rebuilds the content instead of appending below the previous one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();
        }

        public void LoadData()
        {
            // The banner is half the screen width tall, so its size scales with the device; for a
            // width of 400 it is 200 high.
            var img_Active = new Image
            {
                Source = "http://www.shop.example/ImgUpload/AppImg/header.jpg",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = App.ScreenWidth * .5
            };

            // The content is cleared before the banner is added, so the banner comes first. The
            // product cards are appended later by the completion callback, below it.
            Stack_Content.Children.Clear();
            Stack_Content.Children.Add(img_Active);

            var msg = Common.appDomain + "product/JianHuoProduct";

            var asyncMsg = new AsyncMsg();
            // The callback runs when the request finishes. Its body is moved onto the main thread
            // because it changes Stack_Content's children, and Xamarin.Forms UI elements are meant
            // to be changed there.
            asyncMsg.Completion += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // LoadTry reads the "Data" member of the response into ActiveProduct items.
                    // Count is read straight away, so a non-null list is expected here.
                    var list = NetHelper.LoadTry<ActiveProduct>(obj, "Data");

                    if (list.Count > 0) // 如果有数据，则显示
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            // ClassId carries the product guid, so the tap handler can recover it
                            // from the tapped layout.
                            var mktinfo = new StackLayout
                            {
                                Spacing = 3,
                                Padding = new Thickness(5, 10, 5, 0),
                                ClassId = list[i].ProductGuid,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                BackgroundColor = Color.White
                            };

                            var img_Market = new Image
                            {
                                Source = "http://" + list[i].Oimg,
                                HeightRequest = App.ScreenWidth * .9,
                                Aspect = Aspect.AspectFit
                            };

                            var lbl_MktDesc = new Label
                            {
                                Text = list[i].Title,
                                TextColor = Color.Black,
                                FontSize = Controls.Style.FontSize,
                                FontAttributes = FontAttributes.Bold
                            };

                            var lbl_DateTime = new Label
                            {
                                Text = list[i].ActiveDetail,
                                TextColor = Color.Black,
                                FontSize = Controls.Style.FourFontSize
                            };

                            mktinfo.Children.Add(img_Market);
                            mktinfo.Children.Add(lbl_MktDesc);
                            mktinfo.Children.Add(lbl_DateTime);

                            var tap = new TapGestureRecognizer();
                            mktinfo.GestureRecognizers.Add(tap);
                            // The guid is read from the sender's ClassId rather than from list[i].
                            // A lambda using i would share the single loop variable, which equals
                            // list.Count once the loop ends and would index past the list.
                            tap.Tapped += (sender, e) =>
                            {
                                var productGuid = ((StackLayout)sender).ClassId;
                                ViewHelper.OpenPage(new ProductDetailsPage { ProductGuid = productGuid }, false, false);
                            };

                            Stack_Content.Children.Add(mktinfo);

                        }  // for 

                    }
                    else // 如果list.count==0 则显示提示
                    {

                        // This notice takes the place of the cards when the server returns an
                        // empty list.
                        var tip_Label = new Label
                        {
                            Text = "抱歉，没有尖货商品。。。。。。",
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            FontSize = Controls.Style.PromptFontSize,
                            TextColor = Color.Red,
                            BackgroundColor = Color.White,
                        };
                        Stack_Content.Children.Add(tip_Label);
                    }
                });

            };
            // This starts the request and LoadData returns at once, with only the banner showing
            // until Completion fires.
            NetHelper.GetStringByUrl(msg, asyncMsg);
        }


    }
}
