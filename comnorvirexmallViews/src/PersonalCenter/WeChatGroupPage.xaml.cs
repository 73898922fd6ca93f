/*
 * Shows a full-screen page that fetches an image list each time it appears and lays the entries
 * out three per row, each as an image above a small caption, or a centered notice when the list is
 * empty. LoadData builds the view in the network completion callback and passes it to ShowContent
 * on the main thread, which swaps it into Stack_WeChat in place of the earlier view. The
 * navigation bar is hidden, so tapping img_Close is the page's own way out.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeChatGroupPage : ContentPage
    {
        /// <summary>
        /// One recognizer, attached only to img_Close in the constructor.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        View loadedView;
        /// <summary>
        /// Keeps at most one loaded child in Stack_WeChat by removing the earlier view before
        /// adding the new one, so repeated appearances don't stack copies.
        /// </summary>
        private void ShowContent(View view)
        {
            if (loadedView != null)
                Stack_WeChat.Children.Remove(loadedView);
            loadedView = view;
            Stack_WeChat.Children.Add(view);
        }
        public WeChatGroupPage()
        {
            InitializeComponent();
            // Adds top and bottom padding on iPhone X so content clears the screen edges.
            if(Common.IsIphoneX())
            {
                this.Padding = new Thickness(0,35,0,15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
        }

        private void Tap_Tapped(object sender, EventArgs e)
        {
            // Checks the sender so the handler only reacts to the close image.
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance; the previously loaded grid or notice is replaced.
            LoadData();
        }
        void LoadData()
        {
            AsyncMsg async = new AsyncMsg();
            string url = Common.appDomain + "ShopGGlist/" + 71;
            // The grid or label is built inside this callback, but only the insertion through
            // ShowContent is marshalled to the main thread.
            async.Completion+=(object Result,string ee) =>
            {
                List<ADimg> Item = NetHelper.LoadTry<ADimg>(Result, "ImageList");
                if(Item.Count>0)
                {
                    Grid grid = new Grid();
                    grid.Padding = new Thickness(5,10,5,10);
                    int numRow = 0;
                    int numColumn = 0;
                    foreach (var i in Item)
                    {
                        StackLayout stack = new StackLayout() { Spacing=0,VerticalOptions = LayoutOptions.Fill,HorizontalOptions= LayoutOptions.FillAndExpand,BindingContext=i };
                        // Each image is a square a third of the screen width less 30; with a width
                        // of 375 that is (375-30)/3 = 115.
                        Image img = new Image() { Source = i.Value,WidthRequest= (App.ScreenWidth - 30) / 3, HeightRequest = (App.ScreenWidth - 30) / 3,Aspect=Aspect.AspectFit };
                        Label lb = new Label() { Text = i.bewrite,FontSize=12, HorizontalTextAlignment=TextAlignment.Center, TextColor=Color.FromHex("#9d9d9d")};
                        stack.Children.Add(img);
                        stack.Children.Add(lb);
                        grid.RowSpacing = 10;
                        grid.Children.Add(stack, numColumn, numRow);
                        numColumn++;
                        // Wraps after column 2, so seven items fill rows 0 and 1 and place the
                        // seventh at row 2, column 0.
                        if (numColumn > 2)
                        {
                            numColumn = 0;
                            numRow++;
                        }
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ShowContent(grid);
                    });
                  
                }
                else
                {
                    Label lbl = new Label();
                    lbl.Text = "福利群马上开通，敬请期待吧。。";
                    lbl.TextColor = Color.FromHex("#363636");
                    lbl.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    lbl.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShowContent(lbl);
                    });
                }
            };
            NetHelper.GetStringByUrl(url,async);
        }
    }
}
