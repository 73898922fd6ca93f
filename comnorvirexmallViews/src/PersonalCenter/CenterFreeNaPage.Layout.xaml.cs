/*
 * Builds the page's controls in code: a header row, a top image with two tab labels, and a list
 * area holding two ListViews and an empty-state label, with hidden overlays stacked above.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using AsNum.XFControls;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class CenterFreeNaPage : ContentPage
    {
        private FontIcon img_Close;
        private Label lbl_Title;
        private Label lbl_jiang;
        private Image img_TopImg;
        private Label lbl_shoplist;
        private Label lbl_FreeNumber;
        private StackLayout Stack_list;
        private ListView list_Data;
        private ListView listView_Vip;
        private Label lbl_NoData;
        private StackLayout st_black;
        private StackLayout st_Daili;
        private WebView Web_name;
        private Image img_closeimg;

        public CenterFreeNaPage(string classId)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Children added to root later draw on top, so the dimming layer, web panel and image keep
        /// this order.
        /// </summary>
        private void InitializeComponent()
        {
            var darkText = Color.FromHex("#363636");
            var redText = Color.FromHex("#A4271D");

            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            var root = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };

            img_Close = new FontIcon
            {
                Text = "\uE62F",
                TextColor = darkText,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            header.Children.Add(img_Close);

            lbl_Title = new Label
            {
                Text = "示例商店",
                TextColor = darkText,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            header.Children.Add(lbl_Title);

            lbl_jiang = new Label
            {
                Text = "已领取",
                TextColor = darkText,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End
            };
            header.Children.Add(lbl_jiang);
            mainStack.Children.Add(header);

            var topStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            img_TopImg = new Image
            {
                Aspect = Aspect.Fill
            };
            topStack.Children.Add(img_TopImg);

            var tabStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50
            };

            lbl_shoplist = new Label
            {
                Text = "商品列表",
                TextColor = redText,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            tabStack.Children.Add(lbl_shoplist);

            lbl_FreeNumber = new Label
            {
                Text = "助力人数（100）",
                TextColor = redText,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            tabStack.Children.Add(lbl_FreeNumber);
            topStack.Children.Add(tabStack);
            mainStack.Children.Add(topStack);

            Stack_list = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            list_Data = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                SeparatorColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(CreateDataItemCell)
            };
            Stack_list.Children.Add(list_Data);

            listView_Vip = new ListView
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(CreateVipItemCell)
            };
            Stack_list.Children.Add(listView_Vip);

            lbl_NoData = new Label
            {
                IsVisible = false,
                Text = "",
                TextColor = Color.FromHex("#969696"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Stack_list.Children.Add(lbl_NoData);
            mainStack.Children.Add(Stack_list);

            root.Children.Add(mainStack,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            st_black = new StackLayout
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.4
            };
            root.Children.Add(st_black,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            st_Daili = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };

            Web_name = new WebView
            {
                Source = new UrlWebViewSource { Url = "" },
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            st_Daili.Children.Add(Web_name);

            root.Children.Add(st_Daili,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            img_closeimg = new Image
            {
                IsVisible = false
            };
            root.Children.Add(img_closeimg,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(300));

            Content = root;
        }
    }
}
