/*
 * Builds the page's view tree in code: a white body with a title bar and scrolling poster images,
 * then hidden overlays stacked in a RelativeLayout, where later children draw above earlier ones:
 * two dark layers, an enlarged bill with a save button, and a bottom share panel.
 */
using System;
using Xamarin.Forms;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.Profit
{
	public partial class BillImagePage : ContentPage
	{
        private FontIcon img_Close;
        private Label lbl_Title;
        private FontIcon lbl_fengxian;
        private Image img_vip4;
        private Image img_WX;
        private Label lbl_QQnum;
        private Image img_QQ;
        private StackLayout st_top;
        private Grid Grid_NewVip;
        private FontIcon lbl_closeimage;
        /// <summary>
        /// Sits in the star row of Grid_NewVip, taking the height left between the 20-unit close
        /// row and the 30-unit save row.
        /// </summary>
        private Image img_Fenxiang;
        private StackLayout st_black;
        private StackLayout st_fenxiang;
        private StackLayout Stack_WXF;
        private StackLayout Stack_WXQ;
        private StackLayout Stack_HY;
        private FontIcon lbl_HY;
        private StackLayout Stack_KJ;
        private FontIcon lbl_KJ;
        private Label img_Share_Close;

        private void InitializeComponent()
        {
            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            var root = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // page body: title bar, separator and scrolling posters
            var main = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(0)
            };

            var titleBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10)
            };

            img_Close = new FontIcon
            {
                Text = "\uE62F",
                TextColor = Color.FromHex("#363636"),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            titleBar.Children.Add(img_Close);

            lbl_Title = new Label
            {
                Text = "示例商店",
                TextColor = Color.FromHex("#363636"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = com.norvirex.mall.Controls.Style.TitleFontSize,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            titleBar.Children.Add(lbl_Title);

            lbl_fengxian = new FontIcon
            {
                Text = "\uE654",
                TextColor = Color.FromHex("#363636"),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End
            };
            titleBar.Children.Add(lbl_fengxian);
            main.Children.Add(titleBar);

            var separator = new Label
            {
                Text = "",
                BackgroundColor = Color.FromHex("#E4E4E4"),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            main.Children.Add(separator);

            var scroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var posters = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };

            var imgVip1 = new Image
            {
                Source = ImageSource.FromUri(new Uri("http://app.shop.example/images/share/img_vip01.jpg")),
                Aspect = Aspect.Fill
            };
            imgVip1.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            posters.Children.Add(imgVip1);

            var vip2Grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            vip2Grid.SetBinding(VisualElement.HeightRequestProperty, "TranslationX");
            vip2Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            vip2Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var imgVip2 = new Image
            {
                Source = ImageSource.FromUri(new Uri("http://app.shop.example/images/share/img_vip02.jpg")),
                Aspect = Aspect.Fill
            };
            imgVip2.SetBinding(VisualElement.HeightRequestProperty, "TranslationX");
            Grid.SetColumn(imgVip2, 0);
            Grid.SetColumnSpan(imgVip2, 2);
            vip2Grid.Children.Add(imgVip2);

            var leftArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var leftTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            leftTap.Tapped += TapGestureRecognizer_Tapped;
            leftArea.GestureRecognizers.Add(leftTap);
            Grid.SetColumn(leftArea, 0);
            vip2Grid.Children.Add(leftArea);

            var rightArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var rightTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            rightTap.Tapped += TapGestureRecognizer_Tapped_1;
            rightArea.GestureRecognizers.Add(rightTap);
            Grid.SetColumn(rightArea, 1);
            vip2Grid.Children.Add(rightArea);
            posters.Children.Add(vip2Grid);

            var imgVip3 = new Image
            {
                Source = ImageSource.FromUri(new Uri("http://app.shop.example/images/share/img_vip03.jpg")),
                Aspect = Aspect.Fill
            };
            imgVip3.SetBinding(VisualElement.HeightRequestProperty, "MinimumHeightRequest");
            var vip3Tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            vip3Tap.Tapped += TapGestureRecognizer_Tapped_2;
            imgVip3.GestureRecognizers.Add(vip3Tap);
            posters.Children.Add(imgVip3);

            var imgVip4Banner = new Image
            {
                Source = ImageSource.FromUri(new Uri("http://app.shop.example/images/share/img_vip04.jpg")),
                Aspect = Aspect.Fill
            };
            imgVip4Banner.SetBinding(VisualElement.HeightRequestProperty, "RotationX");
            var vip4Tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            vip4Tap.Tapped += TapGestureRecognizer_Tapped_3;
            imgVip4Banner.GestureRecognizers.Add(vip4Tap);
            posters.Children.Add(imgVip4Banner);

            img_vip4 = new Image
            {
                Source = "",
                Aspect = Aspect.Fill
            };
            img_vip4.SetBinding(VisualElement.HeightRequestProperty, "WidthRequest");
            var billTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            billTap.Tapped += Tap_Tapped;
            img_vip4.GestureRecognizers.Add(billTap);
            posters.Children.Add(img_vip4);

            var vip6Grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            vip6Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            vip6Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            vip6Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            vip6Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var imgVip6 = new Image
            {
                Source = ImageSource.FromUri(new Uri("http://app.shop.example/images/share/img_vip06.jpg")),
                Aspect = Aspect.Fill
            };
            imgVip6.SetBinding(VisualElement.HeightRequestProperty, "TranslationY");
            Grid.SetRow(imgVip6, 0);
            Grid.SetColumn(imgVip6, 0);
            Grid.SetColumnSpan(imgVip6, 2);
            Grid.SetRowSpan(imgVip6, 2);
            vip6Grid.Children.Add(imgVip6);

            var wxArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(wxArea, 1);
            Grid.SetColumn(wxArea, 0);
            img_WX = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 100,
                WidthRequest = 100,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            wxArea.Children.Add(img_WX);
            vip6Grid.Children.Add(wxArea);

            var qqArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(qqArea, 1);
            Grid.SetColumn(qqArea, 1);
            lbl_QQnum = new Label
            {
                FontSize = 12,
                TextColor = Color.FromHex("#363636"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            qqArea.Children.Add(lbl_QQnum);
            img_QQ = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 100,
                WidthRequest = 100
            };
            qqArea.Children.Add(img_QQ);
            vip6Grid.Children.Add(qqArea);
            posters.Children.Add(vip6Grid);

            scroll.Content = posters;
            main.Children.Add(scroll);

            root.Children.Add(main,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // dark layer behind the enlarged bill
            st_top = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.8
            };
            root.Children.Add(st_top,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // enlarged bill with save button
            Grid_NewVip = new Grid { IsVisible = false };
            Grid_NewVip.SetBinding(VisualElement.HeightRequestProperty, "RotationY");
            Grid_NewVip.SetBinding(VisualElement.WidthRequestProperty, "RotationX");
            Grid_NewVip.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            Grid_NewVip.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid_NewVip.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            lbl_closeimage = new FontIcon
            {
                Text = "\uE635",
                TextColor = Color.FromHex("#9E9E9E"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(lbl_closeimage, 0);
            Grid_NewVip.Children.Add(lbl_closeimage);

            img_Fenxiang = new Image
            {
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(img_Fenxiang, 1);
            Grid_NewVip.Children.Add(img_Fenxiang);

            var saveArea = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(40, 0, 40, 0)
            };
            Grid.SetRow(saveArea, 2);
            var saveButton = new Button
            {
                Text = "保存图片",
                TextColor = Color.FromHex("#EA3455"),
                BackgroundColor = Color.FromHex("#F9DE57")
            };
            saveButton.Clicked += Button_Clicked;
            saveArea.Children.Add(saveButton);
            Grid_NewVip.Children.Add(saveArea);

            root.Children.Add(Grid_NewVip,
                Constraint.RelativeToParent(parent => parent.Width * 0.1),
                Constraint.RelativeToParent(parent => parent.Height * 0.1));

            // dark layer behind the share panel
            st_black = new StackLayout
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.3
            };
            root.Children.Add(st_black,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // share panel at the bottom
            st_fenxiang = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Spacing = 0
            };

            var sharePanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var shareTitle = new Label
            {
                BackgroundColor = Color.White,
                Text = "推荐给好友",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromHex("#363636"),
                HeightRequest = 50
            };
            sharePanel.Children.Add(shareTitle);

            var shareGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = st_fenxiang,
                ColumnSpacing = 0
            };
            shareGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //微信
            Stack_WXF = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Grid.SetRow(Stack_WXF, 0);
            Grid.SetColumn(Stack_WXF, 0);
            Stack_WXF.Children.Add(new FontIcon
            {
                Text = "\uE61A",
                TextColor = Color.FromHex("#76D672"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            });
            Stack_WXF.Children.Add(new Label
            {
                Text = "微信好友",
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#9A999A"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_WXF);

            //朋友圈
            Stack_WXQ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Grid.SetRow(Stack_WXQ, 0);
            Grid.SetColumn(Stack_WXQ, 1);
            Stack_WXQ.Children.Add(new FontIcon
            {
                Text = "\uE633",
                TextColor = Color.FromHex("#76D672"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            });
            Stack_WXQ.Children.Add(new Label
            {
                Text = "朋友圈",
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#9A999A"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_WXQ);

            //QQ
            Stack_HY = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Grid.SetRow(Stack_HY, 0);
            Grid.SetColumn(Stack_HY, 2);
            lbl_HY = new FontIcon
            {
                Text = "\uE73E",
                TextColor = Color.FromHex("#6BCAFA"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Stack_HY.Children.Add(lbl_HY);
            Stack_HY.Children.Add(new Label
            {
                Text = "QQ好友",
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#9A999A"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_HY);

            //QQ空间
            Stack_KJ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Grid.SetRow(Stack_KJ, 0);
            Grid.SetColumn(Stack_KJ, 3);
            lbl_KJ = new FontIcon
            {
                Text = "\uE632",
                TextColor = Color.FromHex("#F7CF5D"),
                FontSize = 40,
                HorizontalOptions = LayoutOptions.Center
            };
            Stack_KJ.Children.Add(lbl_KJ);
            Stack_KJ.Children.Add(new Label
            {
                Text = "QQ空间",
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#9A999A"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_KJ);
            sharePanel.Children.Add(shareGrid);

            img_Share_Close = new Label
            {
                BackgroundColor = Color.FromHex("#F9F9F9"),
                Text = "取消",
                TextColor = Color.FromHex("#666666"),
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            sharePanel.Children.Add(img_Share_Close);
            st_fenxiang.Children.Add(sharePanel);

            root.Children.Add(st_fenxiang,
                Constraint.RelativeToParent(parent => 0),
                Constraint.RelativeToParent(parent => parent.Height - 200),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => 200));

            Content = root;
        }
    }
}
