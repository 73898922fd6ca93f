/*
 * Builds the page's whole view tree in code: a title bar, a list with banner images in its header
 * and hidden empty and loading markers in its footer, and a bottom bar with two buttons. A
 * RelativeLayout stacks the back-to-top icon, a dim mask and a share panel above the list, in that
 * order.
 */
using Xamarin.Forms;
using com.norvirex.mall.Controls;
using com.norvirex.mall.ViewModels;

namespace com.norvirex.mall.Views.Category
{
    public partial class VipTaskPage : ContentPage
    {
        private StackLayout Stack_title;
        private FontIcon img_Close;
        private Label lbl_Title;
        private FontIcon lbl_fengxian;
        private ListView List_vip;
        private Image img_top;
        private Grid grid_vip;
        private Image img_topvip;
        /// <summary>
        /// Footer marker shown when nothing is listed; hidden at start.
        /// </summary>
        private StackLayout img_Noshop;
        private StackLayout Stack_Loading;
        private StackLayout Stack_Shopcar;
        private Label lbl_Number;
        private Label lbl_ShopPrice;
        private Button Btn_Car;
        private Button Btn_LQ;
        private Image lbl_top;
        private StackLayout st_black;
        /// <summary>
        /// Pinned to the bottom 200 units of the page; the share grid's visibility is bound to this
        /// panel's IsVisible.
        /// </summary>
        private StackLayout st_fenxiang;
        private StackLayout Stack_WXF;
        private StackLayout Stack_WXQ;
        private StackLayout Stack_HY;
        private FontIcon lbl_HY;
        private StackLayout Stack_KJ;
        private FontIcon lbl_KJ;
        private Label img_Share_Close;

        /// <summary>
        /// 页面布局
        /// </summary>
        private void InitializeComponent()
        {
            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            #region 标题栏
            img_Close = new FontIcon
            {
                Text = "\uE62F",
                TextColor = Color.FromRgb(54, 54, 54),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lbl_Title = new Label
            {
                Text = "VIP赠品中心",
                TextColor = Color.FromRgb(54, 54, 54),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = com.norvirex.mall.Controls.Style.TitleFontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            lbl_fengxian = new FontIcon
            {
                Text = "\uE654",
                TextColor = Color.FromRgb(54, 54, 54),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Stack_title = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10),
                Children = {
                    new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand, Children={ img_Close } },
                    new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand, Children={ lbl_Title } },
                    new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand, Children={ lbl_fengxian } },
                }
            };
            #endregion

            #region 列表
            img_top = new Image
            {
                Source = "https://images.example/images/vip/vipListBg1.jpg",
                Aspect = Aspect.Fill
            };
            Grid.SetRow(img_top, 0);
            Grid.SetColumn(img_top, 0);

            img_topvip = new Image
            {
                Source = "https://images.example/images/vip/vipListTitle.png"
            };
            grid_vip = new Grid();
            grid_vip.Children.Add(img_topvip, 0, 0);

            img_Noshop = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10),
                Children = {
                    new Image{ Source="icon_Noshop.png",HeightRequest=30,WidthRequest=60 }
                }
            };
            Stack_Loading = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10),
                Children = {
                    new LoadingViews{ HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalOptions=LayoutOptions.CenterAndExpand,HeightRequest=50,WidthRequest=50 }
                }
            };

            List_vip = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                SeparatorColor = Color.White,
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                Header = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = { img_top, grid_vip }
                },
                ItemTemplate = new DataTemplate(CreateItemCell),
                Footer = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { img_Noshop, Stack_Loading }
                }
            };
            #endregion

            #region 底部赠品栏
            lbl_Number = new Label
            {
                Text = "",
                TextColor = Color.FromRgb(54, 54, 54),
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            lbl_ShopPrice = new Label
            {
                Text = "",
                TextColor = Color.FromRgb(169, 0, 0),
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center
            };
            Btn_Car = new Button
            {
                Text = "查看赠品袋",
                FontSize = 12,
                TextColor = Color.White,
                BorderRadius = 3,
                BackgroundColor = Color.FromRgb(169, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                WidthRequest = 90
            };
            Btn_Car.Clicked += Btn_Car_ClickedAsync;
            Btn_LQ = new Button
            {
                Text = "已领取",
                FontSize = 12,
                TextColor = Color.White,
                BorderRadius = 3,
                BackgroundColor = Color.FromRgb(169, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                WidthRequest = 80
            };
            Btn_LQ.Clicked += Btn_LQ_Clicked;

            Stack_Shopcar = new StackLayout
            {
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(5, 5, 5, 5),
                Spacing = 5,
                BackgroundColor = Color.White,
                Children = {
                    lbl_Number,
                    new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.CenterAndExpand,Spacing=0,
                        Children={
                            new Label{ Text="剩余",TextColor=Color.FromRgb(169, 0, 0),FontSize=12,VerticalTextAlignment=TextAlignment.Center },
                            lbl_ShopPrice,
                        }
                    },
                    new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.End,Spacing=1,
                        Children={ Btn_Car, Btn_LQ }
                    },
                }
            };
            #endregion

            StackLayout stl_main = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = {
                    Stack_title,
                    new Label{ Text="",HeightRequest=1,HorizontalOptions=LayoutOptions.FillAndExpand,BackgroundColor=Color.FromRgb(228, 228, 228) },
                    List_vip,
                    new Label{ Text="",BackgroundColor=Color.FromRgb(228, 228, 228),HeightRequest=1,HorizontalOptions=LayoutOptions.FillAndExpand },
                    Stack_Shopcar,
                }
            };

            #region 回到顶部
            lbl_top = new Image
            {
                Source = "icon_top.png",
                IsVisible = false
            };
            TapGestureRecognizer tapGesture_top = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapGesture_top.Tapped += TapGestureRecognizer_Tapped_2;
            lbl_top.GestureRecognizers.Add(tapGesture_top);
            #endregion

            st_black = new StackLayout//底部黑色遮罩层（背景半透明）
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.3
            };

            #region 分享窗
            st_fenxiang = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Spacing = 0
            };

            Stack_WXF = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = {
                    new FontIcon{Text="\uE61A",TextColor=Color.FromRgb(118, 214, 114), FontSize=40,HorizontalTextAlignment=TextAlignment.Center},
                    new Label{Text="微信好友",FontSize=13,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromRgb(154,153,154),HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Start},
                }
            };
            Stack_WXQ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = {
                    new FontIcon{Text="\uE633",TextColor=Color.FromRgb(118, 214, 114), FontSize=40,HorizontalTextAlignment=TextAlignment.Center},
                    new Label{Text="朋友圈",FontSize=13,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromRgb(154,153,154),HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Start},
                }
            };
            lbl_HY = new FontIcon { Text = "\uE73E", TextColor = Color.FromRgb(107, 202, 250), FontSize = 40, HorizontalTextAlignment = TextAlignment.Center };
            Stack_HY = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = {
                    lbl_HY,
                    new Label{Text="QQ好友",FontSize=13,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromRgb(154,153,154),HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Start},
                }
            };
            lbl_KJ = new FontIcon { Text = "\uE632", TextColor = Color.FromRgb(247, 207, 93), FontSize = 40, HorizontalOptions = LayoutOptions.Center };
            Stack_KJ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = {
                    lbl_KJ,
                    new Label{Text="QQ空间",FontSize=13,LineBreakMode=LineBreakMode.WordWrap,TextColor=Color.FromRgb(154,153,154),HorizontalTextAlignment=TextAlignment.Center,VerticalTextAlignment=TextAlignment.Start},
                }
            };

            Grid grid_share = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = st_fenxiang,
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                }
            };
            grid_share.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            grid_share.Children.Add(Stack_WXF, 0, 0);
            grid_share.Children.Add(Stack_WXQ, 1, 0);
            grid_share.Children.Add(Stack_HY, 2, 0);
            grid_share.Children.Add(Stack_KJ, 3, 0);

            img_Share_Close = new Label
            {
                BackgroundColor = Color.FromRgb(249, 249, 249),
                Text = "取消",
                TextColor = Color.FromRgb(102, 102, 102),
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            st_fenxiang.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    new Label{ BackgroundColor=Color.White,Text="推荐给好友",VerticalTextAlignment=TextAlignment.Center,HorizontalOptions=LayoutOptions.CenterAndExpand,TextColor=Color.FromRgb(54, 54, 54),HeightRequest=50 },
                    grid_share,
                    img_Share_Close,
                }
            });
            #endregion

            RelativeLayout rl_root = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rl_root.Children.Add(stl_main,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            rl_root.Children.Add(lbl_top,
                Constraint.RelativeToParent(parent => parent.Width * 0.85),
                Constraint.RelativeToParent(parent => parent.Height * 0.8),
                Constraint.Constant(40),
                Constraint.Constant(40));
            rl_root.Children.Add(st_black,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            rl_root.Children.Add(st_fenxiang,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 200),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(200));

            Content = rl_root;
        }
    }
}
