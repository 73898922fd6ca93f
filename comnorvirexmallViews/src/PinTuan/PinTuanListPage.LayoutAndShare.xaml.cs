/*
 * Builds a group-buy list page entirely in code: a header bar, a banner image, a three-tab strip,
 * three list stacks, loading and empty-state views, a dimming overlay and a bottom share panel.
 * OnAppearing resets all three lists to page 1 and starts one request per list. Each callback
 * turns the JSON response into rows, advances that list's page counter and switches the shared
 * loading and empty views. Scrolling past a height-based threshold loads the next page of the list
 * that PageFlag selects, guarded by flag and runningLock. ShareView stores a URL, and the share
 * handlers send it through INativeHelper.
 */
using com.norvirex.mall.Service;
using com.norvirex.mall.Tools;
using Plugin.Settings;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using com.norvirex.mall.Views.Object;
using com.norvirex.mall.Views.OrderPage;
using com.norvirex.mall.Views.My;
using com.norvirex.mall.Views.Goods;
using com.norvirex.mall.Controls;
using System.Threading.Tasks;

namespace com.norvirex.mall.Views.PinTuan
{
    /// <summary>
    /// 拼团列表界面
    /// </summary>
    public partial class PinTuanListPage : ContentPage
    {
        Views.My.SettingService SettingService = new Views.My.SettingService();
        /// <summary>
        /// Expression-bodied, so each read returns the current Res.PinTuan value.
        /// </summary>
        public string Title => Res.PinTuan;
        public IView ParentView { get; set; }

        /// <summary>
        /// Set only by ShareView. While it is null, the cancel tap and every share handler show a
        /// timeout alert and stop.
        /// </summary>
        String url;

        #region 界面元素
        /// <summary>
        /// Created in InitializeComponent, registered in the page's name scope, and reassigned from
        /// that scope in OnSizeAllocated.
        /// </summary>
        FontIcon img_Close;
        Label lbl_Title;
        FontIcon lbl_fengxian;
        ScrollView Scro_Data;
        Image img_top;
        StackLayout Stack_Pintuanlist;
        Label lbl_Pintuanlist;
        AsNum.XFControls.CircleBox Stack_MypintuanNumber;
        StackLayout Stack_my;
        Label lbl_Mypintuannumber;
        StackLayout Stack_MyPintuan;
        Label lbl_Mypintuan;
        AsNum.XFControls.CircleBox Stack_CanjiaNumber;
        StackLayout Stack_Can;
        Label lbl_Canjianumber;
        StackLayout Stack_Canjiapintuan;
        Label lbl_Canjiapintuan;
        StackLayout Stack_PintaunlistData;
        StackLayout Stack_MypintaunData;
        StackLayout Stack_CanjiaData;
        StackLayout Stack_Noshop;
        Label lbl_Canjiaerror;
        StackLayout img_Noshop;
        StackLayout Stack_Loading;
        StackLayout st_black;
        StackLayout st_fenxiang;
        StackLayout Stack_WXF;
        StackLayout Stack_WXQ;
        StackLayout Stack_HY;
        FontIcon lbl_HY;
        StackLayout Stack_KJ;
        FontIcon lbl_KJ;
        Label img_Share_Close;
        #endregion

        /// <summary>
        /// InitializeComponent must run before the tap handler is attached, because img_Share_Close
        /// is created there and would still be null before that call.
        /// </summary>
        public PinTuanListPage()
        {
            InitializeComponent();

            #region   给btn设置分享    
            var BtnPinTuanSuccess = new TapGestureRecognizer();
            // When url is set, the handler passes 500 and 0 to LayoutTo for the share panel, waits
            // for it, and then hides the overlay.
            BtnPinTuanSuccess.Tapped += async (senders, e) =>
            {
                //校验参数
                if (url == null)
                {
                    await DisplayAlert(Res.Prompt, Res.ConnectTimeOut, Res.Confirm);
                    return;
                }

                await LayoutTo(st_fenxiang, 500, 0, Easing.CubicIn);
                st_black.IsVisible = false;
            };
            img_Share_Close.GestureRecognizers.Add(BtnPinTuanSuccess);
            #endregion
        }

        #region 界面布局
        /// <summary>
        /// Builds the tree in code. The tab grid has five columns (star, 2, star, 2, star): the
        /// tabs use columns 0, 2 and 4, and the gray separators use 1 and 3. Each badge shares a
        /// cell with a tab. The root RelativeLayout stretches mainStack and st_black over the whole
        /// parent. st_fenxiang is pinned 200 units high at the bottom; with an 800-high parent it
        /// gets y = 600 and height 200. Every named element is registered so that FindByName
        /// returns these same instances.
        /// </summary>
        private void InitializeComponent()
        {
            var pagePadding = new OnPlatform<Thickness>();
            pagePadding.iOS = new Thickness(0, 20, 0, 0);
            Padding = pagePadding;

            var grayColor = Color.FromHex("#E4E4E4");
            var darkColor = Color.FromHex("#363636");
            var tabTextColor = Color.FromHex("#555555");
            var shareTextColor = Color.FromHex("#9A999A");

            // 顶部标题栏
            img_Close = new FontIcon
            {
                Text = "\uE62F",
                TextColor = darkColor,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
            lbl_Title = new Label
            {
                Text = "演示商店",
                TextColor = darkColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = com.norvirex.mall.Controls.Style.TitleFontSize,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            lbl_fengxian = new FontIcon
            {
                Text = "\uE654",
                TextColor = darkColor,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End
            };
            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10)
            };
            headerStack.Children.Add(img_Close);
            headerStack.Children.Add(lbl_Title);
            headerStack.Children.Add(lbl_fengxian);

            // 顶部图片
            img_top = new Image
            {
                Source = "http://img.example/Active/fightGroup/images/banner.png",
                Aspect = Aspect.Fill
            };

            // 选项卡
            var tabGrid = new Grid
            {
                ColumnSpacing = 0,
                BackgroundColor = Color.White
            };
            tabGrid.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2) });
            tabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var tabRow = new RowDefinition();
            tabRow.SetBinding(RowDefinition.HeightProperty, "HeightRequest");
            tabGrid.RowDefinitions.Add(tabRow);

            // 拼团列表 角标
            var pintuanBadgeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 3, 10, 0)
            };
            pintuanBadgeStack.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            pintuanBadgeStack.Children.Add(new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            var pintuanBadge = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pintuanBadge.Children.Add(new AsNum.XFControls.CircleBox
            {
                Radius = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.FromHex("#FF6600"),
                Content = new Label
                {
                    Text = "11",
                    FontSize = 12,
                    BackgroundColor = Color.Transparent,
                    TextColor = Color.White
                }
            });
            pintuanBadge.Children.Add(new Label { VerticalOptions = LayoutOptions.EndAndExpand });
            pintuanBadgeStack.Children.Add(pintuanBadge);
            tabGrid.Children.Add(pintuanBadgeStack, 2, 0);

            // 拼团列表
            Stack_Pintuanlist = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            Stack_Pintuanlist.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            Stack_Pintuanlist.Children.Add(new Label
            {
                Text = "拼团列表",
                TextColor = tabTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            lbl_Pintuanlist = new Label
            {
                Text = "",
                HeightRequest = 2,
                BackgroundColor = Color.FromHex("#EA3323"),
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Stack_Pintuanlist.Children.Add(lbl_Pintuanlist);
            tabGrid.Children.Add(Stack_Pintuanlist, 0, 0);

            // 分隔线 1
            var separatorStack1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 10, 0, 10)
            };
            separatorStack1.Children.Add(new Label
            {
                Text = "",
                BackgroundColor = grayColor,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            tabGrid.Children.Add(separatorStack1, 1, 0);

            // 我开的团 角标
            var myBadgeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 3, 10, 0)
            };
            myBadgeStack.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            myBadgeStack.Children.Add(new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            var myBadge = new StackLayout
            {
                IsVisible = true,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lbl_Mypintuannumber = new Label
            {
                Text = "0",
                FontSize = 10,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            Stack_my = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Stack_my.Children.Add(lbl_Mypintuannumber);
            Stack_MypintuanNumber = new AsNum.XFControls.CircleBox
            {
                Radius = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Content = Stack_my
            };
            myBadge.Children.Add(Stack_MypintuanNumber);
            myBadge.Children.Add(new Label { VerticalOptions = LayoutOptions.EndAndExpand });
            myBadgeStack.Children.Add(myBadge);
            tabGrid.Children.Add(myBadgeStack, 2, 0);

            // 我开的团
            Stack_MyPintuan = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            Stack_MyPintuan.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            Stack_MyPintuan.Children.Add(new Label
            {
                Text = "我开的团",
                TextColor = tabTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            lbl_Mypintuan = new Label
            {
                Text = "",
                HeightRequest = 2,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Stack_MyPintuan.Children.Add(lbl_Mypintuan);
            tabGrid.Children.Add(Stack_MyPintuan, 2, 0);

            // 分隔线 2
            var separatorStack2 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 10, 0, 10)
            };
            separatorStack2.Children.Add(new Label
            {
                Text = "",
                BackgroundColor = grayColor,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            tabGrid.Children.Add(separatorStack2, 3, 0);

            // 参与的团 角标
            var canjiaBadgeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 3, 10, 0)
            };
            canjiaBadgeStack.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            canjiaBadgeStack.Children.Add(new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            var canjiaBadge = new StackLayout
            {
                IsVisible = true,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lbl_Canjianumber = new Label
            {
                Text = "0",
                FontSize = 10,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            Stack_Can = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Stack_Can.Children.Add(lbl_Canjianumber);
            Stack_CanjiaNumber = new AsNum.XFControls.CircleBox
            {
                Radius = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent,
                Content = Stack_Can
            };
            canjiaBadge.Children.Add(Stack_CanjiaNumber);
            canjiaBadge.Children.Add(new Label { VerticalOptions = LayoutOptions.EndAndExpand });
            canjiaBadgeStack.Children.Add(canjiaBadge);
            tabGrid.Children.Add(canjiaBadgeStack, 4, 0);

            // 参与的团
            Stack_Canjiapintuan = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            Stack_Canjiapintuan.SetBinding(VisualElement.HeightRequestProperty, "HeightRequest");
            Stack_Canjiapintuan.Children.Add(new Label
            {
                Text = "参与的团",
                TextColor = tabTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            lbl_Canjiapintuan = new Label
            {
                Text = "",
                HeightRequest = 2,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            Stack_Canjiapintuan.Children.Add(lbl_Canjiapintuan);
            tabGrid.Children.Add(Stack_Canjiapintuan, 4, 0);

            // 列表数据
            var dataStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = grayColor
            };
            Stack_PintaunlistData = new StackLayout
            {
                Spacing = 10,
                BackgroundColor = grayColor,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dataStack.Children.Add(Stack_PintaunlistData);
            Stack_MypintaunData = new StackLayout
            {
                Spacing = 10,
                BackgroundColor = grayColor,
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dataStack.Children.Add(Stack_MypintaunData);
            Stack_CanjiaData = new StackLayout
            {
                Spacing = 10,
                BackgroundColor = grayColor,
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            dataStack.Children.Add(Stack_CanjiaData);

            // 无数据
            Stack_Noshop = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0, 30, 0, 0)
            };
            Stack_Noshop.Children.Add(new Image
            {
                Source = "icon_NoShopData.png",
                HeightRequest = 80,
                WidthRequest = 45,
                Aspect = Aspect.AspectFit
            });
            lbl_Canjiaerror = new Label
            {
                Text = "暂时没有内容呢。",
                FontSize = 18,
                TextColor = Color.FromHex("#9E9E9E"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Stack_Noshop.Children.Add(lbl_Canjiaerror);
            dataStack.Children.Add(Stack_Noshop);

            img_Noshop = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10)
            };
            img_Noshop.Children.Add(new Image
            {
                Source = "icon_Noshop.png",
                HeightRequest = 30,
                WidthRequest = 60
            });
            dataStack.Children.Add(img_Noshop);

            // 加载中
            Stack_Loading = new StackLayout
            {
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10)
            };
            Stack_Loading.Children.Add(new com.norvirex.mall.ViewModels.LoadingViews
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50,
                WidthRequest = 50
            });
            dataStack.Children.Add(Stack_Loading);

            var scrollContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scrollContent.Children.Add(img_top);
            scrollContent.Children.Add(tabGrid);
            scrollContent.Children.Add(dataStack);

            Scro_Data = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scrollContent
            };
            Scro_Data.Scrolled += ScrollView_Scrolled;

            var mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = grayColor
            };
            mainStack.Children.Add(headerStack);
            mainStack.Children.Add(Scro_Data);

            // 遮罩
            st_black = new StackLayout
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.3
            };

            // 分享面板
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
            sharePanel.Children.Add(new Label
            {
                BackgroundColor = Color.White,
                Text = "推荐给好友",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = darkColor,
                HeightRequest = 50
            });

            var shareGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 0
            };
            shareGrid.BindingContext = st_fenxiang;
            shareGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // 微信好友
            Stack_WXF = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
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
                TextColor = shareTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_WXF, 0, 0);

            // 朋友圈
            Stack_WXQ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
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
                TextColor = shareTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_WXQ, 1, 0);

            // QQ好友
            Stack_HY = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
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
                TextColor = shareTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_HY, 2, 0);

            // QQ空间
            Stack_KJ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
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
                TextColor = shareTextColor,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            });
            shareGrid.Children.Add(Stack_KJ, 3, 0);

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

            var rootLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.Children.Add(mainStack,
                Constraint.RelativeToParent(parent => parent.Width * 0),
                Constraint.RelativeToParent(parent => parent.Height * 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            rootLayout.Children.Add(st_black,
                Constraint.RelativeToParent(parent => parent.Width * 0),
                Constraint.RelativeToParent(parent => parent.Height * 0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            rootLayout.Children.Add(st_fenxiang,
                Constraint.RelativeToParent(parent => parent.Width * 0),
                Constraint.RelativeToParent(parent => parent.Height - 200),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height * 0 + 200));

            Content = rootLayout;

            // 注册元素名称，供 FindByName 使用
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("img_Close", img_Close);
            nameScope.RegisterName("lbl_Title", lbl_Title);
            nameScope.RegisterName("lbl_fengxian", lbl_fengxian);
            nameScope.RegisterName("Scro_Data", Scro_Data);
            nameScope.RegisterName("img_top", img_top);
            nameScope.RegisterName("Stack_Pintuanlist", Stack_Pintuanlist);
            nameScope.RegisterName("lbl_Pintuanlist", lbl_Pintuanlist);
            nameScope.RegisterName("Stack_MypintuanNumber", Stack_MypintuanNumber);
            nameScope.RegisterName("Stack_my", Stack_my);
            nameScope.RegisterName("lbl_Mypintuannumber", lbl_Mypintuannumber);
            nameScope.RegisterName("Stack_MyPintuan", Stack_MyPintuan);
            nameScope.RegisterName("lbl_Mypintuan", lbl_Mypintuan);
            nameScope.RegisterName("Stack_CanjiaNumber", Stack_CanjiaNumber);
            nameScope.RegisterName("Stack_Can", Stack_Can);
            nameScope.RegisterName("lbl_Canjianumber", lbl_Canjianumber);
            nameScope.RegisterName("Stack_Canjiapintuan", Stack_Canjiapintuan);
            nameScope.RegisterName("lbl_Canjiapintuan", lbl_Canjiapintuan);
            nameScope.RegisterName("Stack_PintaunlistData", Stack_PintaunlistData);
            nameScope.RegisterName("Stack_MypintaunData", Stack_MypintaunData);
            nameScope.RegisterName("Stack_CanjiaData", Stack_CanjiaData);
            nameScope.RegisterName("Stack_Noshop", Stack_Noshop);
            nameScope.RegisterName("lbl_Canjiaerror", lbl_Canjiaerror);
            nameScope.RegisterName("img_Noshop", img_Noshop);
            nameScope.RegisterName("Stack_Loading", Stack_Loading);
            nameScope.RegisterName("st_black", st_black);
            nameScope.RegisterName("st_fenxiang", st_fenxiang);
            nameScope.RegisterName("Stack_WXF", Stack_WXF);
            nameScope.RegisterName("Stack_WXQ", Stack_WXQ);
            nameScope.RegisterName("Stack_HY", Stack_HY);
            nameScope.RegisterName("lbl_HY", lbl_HY);
            nameScope.RegisterName("Stack_KJ", Stack_KJ);
            nameScope.RegisterName("lbl_KJ", lbl_KJ);
            nameScope.RegisterName("img_Share_Close", img_Share_Close);
        }
        #endregion

        /// <summary>
        /// 界面显示前
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to the page reloads all three lists from page
            // 1 and drops previously appended rows.
            initPintuanListData();

            // Clears the page's busy flag before the tab bar and title messages are sent.
            this.IsBusy = false;
            // 取消tabbar
            MessagingCenter.Send<object>(new object(), EventName.BOTTOM);
            // 取消顶部
            MessagingCenter.Send<object>(new object(), EventName.TITLECANCEL);
        }

        /// <summary>
        /// Next page number to request for each list. Each starts at 1 and advances only after a
        /// non-empty response.
        /// </summary>
        private int CurPageIndex_PinTuan = 1;
        private int CurPageIndex_MyPinTuan = 1;
        private int CurPageIndex_CanJiaPinTuan = 1;

        /// <summary>
        /// 初始化页面数据
        /// </summary>
        private void initPintuanListData()
        {
            // Show_Loading reads PageFlag before it is reset on the next line, so it chooses
            // header visibility from the previous tab value.
            Show_Loading();
            // 0 selects the first list for the loading views and for scroll-triggered loading.
            PageFlag = 0;

            #region  所有的拼团清空数据
            // 1
            CurPageIndex_PinTuan = 1;
            Stack_PintaunlistData.Children.Clear();

            // 2
            CurPageIndex_MyPinTuan = 1;
            Stack_MypintaunData.Children.Clear();

            // 3
            CurPageIndex_CanJiaPinTuan = 1;
            Stack_CanjiaData.Children.Clear();
            #endregion

            // The three requests are started one after another. Their callbacks all write the same
            // Stack_Noshop, Stack_Loading and runningLock, so those end in the state left by
            // whichever callback ran last.
            Global.SearchPinTuanList(1, 0, CurPageIndex_PinTuan.ToString(), (responseMsg) =>
            {

                // Any response, including an error, releases the scroll lock at the start of the
                // callback.
                runningLock = false;

                // The helper's result picks the branch: ERROR shows the busy message, UNNORMAL
                // shows the empty message, and anything else goes on to parse the content.
                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    // The response content is parsed into the item list as a string.
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    // With zero items the empty view is shown and the return skips Hide_Loading;
                    // Show_Noshop has already hidden the spinner.
                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                        return;
                    }
                    else
                    {

                        // Exactly two items puts the lock back on. For example, two rows leave
                        // runningLock true and three rows leave it false. Another list's callback
                        // can still clear it, because each callback starts by setting it false.
                        if (results.Count() == 2)
                        {
                            runningLock = true;
                        }

                        // After page 1 succeeds, the next load-more asks for page 2.
                        CurPageIndex_PinTuan++;

                        // Clears the stack again so rows added since the reset are not kept under
                        // the fresh page.
                        Stack_PintaunlistData.Children.Clear();

                        foreach (var item in results)
                        {
                            // Each item becomes its own row view, which receives this page's
                            // Navigation.
                            Stack_PintaunlistData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();
                }
            });


            // First argument 1; the third list uses the same call with 0, and each result set goes
            // to its own stack.
            Global.SearchMyPinTuanList(1, 0, CurPageIndex_MyPinTuan.ToString(), (responseMsg) =>
            {

                runningLock = false;

                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    // This branch has no return, so execution goes on to Hide_Loading, which sets
                    // Stack_Noshop back to hidden right after Show_Noshop showed it.
                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                    }
                    else
                    {

                        if (results.Count() == 2)
                        {
                            runningLock = true;
                        }


                        CurPageIndex_MyPinTuan++;

                        Stack_MypintaunData.Children.Clear();

                        foreach (var item in results)
                        {
                            Stack_MypintaunData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();
                }
            });

            // Same request as the second list except for the first argument 0; rows go to
            // Stack_CanjiaData.
            Global.SearchMyPinTuanList(0, 0, CurPageIndex_CanJiaPinTuan.ToString(), (responseMsg) =>
            {

                runningLock = false;

                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                    }
                    else
                    {

                        if (results.Count() == 2)
                        {
                            runningLock = true;
                        }

                        CurPageIndex_CanJiaPinTuan++;

                        Stack_CanjiaData.Children.Clear();

                        foreach (var item in results)
                        {
                            Stack_CanjiaData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();
                }
            });

        }

        /// <summary>
        /// 加载更多 - 拼团
        /// </summary>
        private void LoadMorePinTuan()
        {
            // Appends to the existing rows without clearing, using the counter left by earlier
            // successful loads.
            Show_Loading();

            Global.SearchPinTuanList(1, 0, CurPageIndex_PinTuan.ToString(), (responseMsg) =>
            {

                runningLock = false;

                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    // An empty page leaves the counter unchanged, so the next scroll trigger asks
                    // for the same page again.
                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                    }
                    else
                    {
                        CurPageIndex_PinTuan++;

                        foreach (var item in results)
                        {
                            // Rows are appended after the ones already shown.
                            Stack_PintaunlistData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();


                    // The lock is released again once the new rows are added. It is also released
                    // when the response arrives, so an error or an empty page does not leave it set.
                    runningLock = false;
                }
            });
        }

        /// <summary>
        /// 加载更多 - 我的
        /// </summary>
        private void LoadMoreMyPinTuan()
        {
            Show_Loading();

            // Same request as the second list's initial load, but at the current page counter.
            Global.SearchMyPinTuanList(1, 0, CurPageIndex_MyPinTuan.ToString(), (responseMsg) =>
            {

                runningLock = false;

                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                    }
                    else
                    {
                        CurPageIndex_MyPinTuan++;

                        foreach (var item in results)
                        {
                            Stack_MypintaunData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();

                    runningLock = false;
                }
            });
        }

        /// <summary>
        /// 加载更多 - 参加的
        /// </summary>
        private void LoadMoreCanjiaPinTuan()
        {
            Show_Loading();

            // Same request as the third list's initial load, at its current page counter.
            Global.SearchMyPinTuanList(0, 0, CurPageIndex_CanJiaPinTuan.ToString(), (responseMsg) =>
            {

                runningLock = false;

                var result =
                Loading.ShowErrorWithConnectToNetWork(this.Navigation, responseMsg);
                if (result == Loading.ERROR)
                {
                    Show_Noshop("服务器繁忙请重试。");
                    return;
                }
                else if (result == Loading.UNNORMAL)
                {
                    Show_Noshop("暂时没有内容呢。");
                    return;
                }
                else
                {
                    var results = JsonHelper.JsonToPinTuanDetails(responseMsg.Content.ToString());

                    if (results.Count < 1)
                    {
                        Show_Noshop("暂时没有内容呢。");
                    }
                    else
                    {
                        CurPageIndex_CanJiaPinTuan++;

                        foreach (var item in results)
                        {
                            Stack_CanjiaData.Children.Add(new PinTuanItemListPage(item, this.Navigation));
                        }

                        ShowOrUnNoshopView(false);
                    }

                    Hide_Loading();

                    runningLock = false;
                }
            });

        }


        /// <summary>
        /// 加载更多
        /// </summary>
        private void LoadPinTuanListData()
        {
            // Dispatches on the current tab. Any value other than 0, 1 or 2 starts no request, so
            // nothing clears the runningLock that the scroll handler set before calling here.
            switch (PageFlag)
            {
                case 0:
                    LoadMorePinTuan();
                    break;
                case 1:
                    LoadMoreMyPinTuan();
                    break;
                case 2:
                    LoadMoreCanjiaPinTuan();
                    break;
                default:
                    break;
            }
        }


        #region  有无数据的试图 控制
        /// <summary>
        /// 显示 loading
        /// </summary>
        void Show_Loading()
        {
            // The two tab headers other than the current tab's are shown. The current tab's
            // header visibility is left unchanged.
            switch (PageFlag)
            {
                case 0:
                    Stack_MyPintuan.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 1:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 2:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_MyPintuan.IsVisible = true;
                    break;
                default:
                    break;
            }
            // The empty view is hidden so it never shows together with the spinner.
            Stack_Noshop.IsVisible = false;
            Stack_Loading.IsVisible = true;
        }

        /// <summary>
        /// 隐藏 loading
        /// </summary>
        void Hide_Loading()
        {
            // Uses the same header rule as Show_Loading, then hides both the empty view and the
            // spinner.
            switch (PageFlag)
            {
                case 0:
                    Stack_MyPintuan.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 1:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 2:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_MyPintuan.IsVisible = true;
                    break;
                default:
                    break;
            }
            Stack_Noshop.IsVisible = false;
            Stack_Loading.IsVisible = false;
        }

        /// <summary>
        /// 显示无数据视图
        /// </summary>
        /// <param name="string_wenzi"></param>
        void Show_Noshop(string string_wenzi)
        {
            // Uses the same header rule, then shows the empty view with the given text in place of
            // the spinner.
            switch (PageFlag)
            {
                case 0:
                    Stack_MyPintuan.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 1:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_Canjiapintuan.IsVisible = true;
                    break;
                case 2:
                    Stack_Pintuanlist.IsVisible = true;
                    Stack_MyPintuan.IsVisible = true;
                    break;
                default:
                    break;
            }
            Stack_Noshop.IsVisible = true;
            Stack_Loading.IsVisible = false;
            lbl_Canjiaerror.Text = string_wenzi;
        }

        #endregion

        /// <summary>
        /// 去拼团详情页画面
        /// </summary>
        /// <param name="GroupItemId"></param>
        public void GotoDetails(int GroupItemId)
        {
            // 去拼团详情页
            var page = new Views.PinTuan.PinTuanDetailPage(GroupItemId);

            // The push is animated and its task is not awaited, so this method returns before
            // navigation finishes.
            this.Navigation.PushAsync(page, true);
        }

        public void ShareView(string url_share)
        {

            // Stored first, so the cancel tap and share handlers see the URL as soon as the panel
            // appears.
            url = url_share;

            // Passes 500 and the panel's current height minus 200 to LayoutTo. Its task is not
            // awaited, so the overlay becomes visible at once.
            LayoutTo(st_fenxiang, 500, st_fenxiang.Bounds.Height - 200, Easing.CubicIn);
            st_black.IsVisible = true;


            // 取消tabbar
            MessagingCenter.Send<object>(new object(), EventName.BOTTOMCancel);


        }

        /// <summary>
        /// 分享微信朋友
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShareBtn_OnClickedWXF(object sender, EventArgs e)
        {
            // Without a URL the alert is shown, without awaiting it, and nothing is shared.
            if (url == null)
            {
                DisplayAlert(Res.Prompt, Res.ConnectTimeOut, Res.Confirm);
                return;
            }

            // Title, text and image come from resources; only the URL varies per call.
            var msgObject = new WeChatObject();
            msgObject.Url = url;
            msgObject.Title = Res.Title;
            msgObject.Content = Res.Content;
            msgObject.ImageUrl = Res.ImageUrl;
            // The first argument is true here and false in ShareBtn_OnClickedWXQ. That flag is the
            // only difference between the two native calls.
            DependencyService.Get<INativeHelper>().ShareMsgToWeChat(true, msgObject);

            // All three are hidden, and then one is shown again by tab: tabs 0 and 1 restore
            // Frame1, and tab 2 re-shows the share panel.
            Frame1.IsVisible = false;
            st_fenxiang.IsVisible = false;
            st_black.IsVisible = false;

            if (PageFlag == 0)
            {

                Frame1.IsVisible = true;

            }
            else if (PageFlag == 1)
            {
                Frame1.IsVisible = true;
            }
            else if (PageFlag == 2)
            {
                st_fenxiang.IsVisible = true;
            }

            // 取消tabbar
            MessagingCenter.Send<object>(new object(), EventName.BOTTOM);
        }

        /// <summary>
        /// 分享微信朋友圈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShareBtn_OnClickedWXQ(object sender, EventArgs e)
        {
            if (url == null)
            {
                DisplayAlert(Res.Prompt, Res.ConnectTimeOut, Res.Confirm);
                return;
            }

            var msgObject = new WeChatObject();
            msgObject.Url = url;
            msgObject.Title = Res.Title;
            msgObject.Content = Res.Content;
            msgObject.ImageUrl = Res.ImageUrl;
            // false selects the other WeChat target from the one ShareBtn_OnClickedWXF uses.
            DependencyService.Get<INativeHelper>().ShareMsgToWeChat(false, msgObject);

            Frame1.IsVisible = false;
            st_fenxiang.IsVisible = false;
            st_black.IsVisible = false;

            if (PageFlag == 0)
            {

                Frame1.IsVisible = true;

            }
            else if (PageFlag == 1)
            {
                Frame1.IsVisible = true;
            }
            else if (PageFlag == 2)
            {
                st_fenxiang.IsVisible = true;
            }

            // 取消tabbar
            MessagingCenter.Send<object>(new object(), EventName.BOTTOM);
        }

        /// <summary>
        /// 分享好友（暂不可用）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShareBtn_OnClickedHY(object sender, EventArgs e)
        {
            if (url == null)
            {
                DisplayAlert(Res.Prompt, Res.ConnectTimeOut, Res.Confirm);
                return;
            }

            // Even with a URL set, this handler only shows a notice and shares nothing.
            DisplayAlert("", "该功能暂时还无法使用稍徐一下下", Res.Yes);
        }

        /// <summary>
        /// 分享QQ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ShareBtn_OnClickedKJ(object sender, EventArgs e)
        {
            #region  未登陆 跳转登陆界面
            // Login is checked before the URL, so a user who is not logged in is sent to login
            // even when no URL is set.
            bool checkLogin = new WebHelper().IsLogin();
            if (!checkLogin)
            {
                UIHelpers.GotoLogin(false);
                return;
            }
            #endregion

            if (url == null)
            {
                DisplayAlert(Res.Prompt, Res.ConnectTimeOut, Res.Confirm);
                return;
            }

            var msgObject = new QZoneObject();
            msgObject.Url = url;
            msgObject.Title = Res.Title;
            msgObject.Content = Res.Content;
            msgObject.ImageUrl = Res.ImageUrl;
            // Uses the QZone message type and native call in place of the WeChat ones.
            DependencyService.Get<INativeHelper>().ShareMsgToQZone(msgObject);

            // Unlike the WeChat handlers, nothing is re-shown by tab after this hide.
            Frame1.IsVisible = false;
            st_fenxiang.IsVisible = false;
            st_black.IsVisible = false;


            // 取消tabbar
            MessagingCenter.Send<object>(new object(), EventName.BOTTOM);

        }

        #region ScrollView - 滑动条处理
        /// <summary>
        /// Re-entry guard. Scroll events that arrive while a previous event is still inside the
        /// handler, including its 100 ms delay, return at once.
        /// </summary>
        private bool flag = false;
        /// <summary>
        /// Set before each load-more. Only a response callback clears it, so at most one load-more
        /// is started per response.
        /// </summary>
        bool runningLock = false;
        public async void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {

            if (flag)
            {
                return;
            }
            flag = true;

            // The threshold comes from the height of the stack for the current tab. A PageFlag
            // outside 0 to 2 leaves it at 0.
            double y = 0.0f;
            if (PageFlag == 0)
            {
                y = CalculateY(Scro_Data, Stack_PintaunlistData.Height);
            }
            else if (PageFlag == 1)
            {
                y = CalculateY(Scro_Data, Stack_MypintaunData.Height);
            }
            if (PageFlag == 2)
            {
                y = CalculateY(Scro_Data, Stack_CanjiaData.Height);
            }

            // Example on Android with a 1000-high stack: y = 1000 - 69 + 220 = 1151, so loading
            // starts once ScrollY exceeds 1101.
            if (e.ScrollY > y - 50 && !runningLock)
            {
                runningLock = true;
                LoadPinTuanListData();
                // The load-more callbacks clear runningLock when their response arrives.
                await Task.Delay(100);
            }
            // Released only after the delay, which limits trigger checks to about one per 100 ms
            // while loading starts.
            flag = false;
        }

        /// <summary>
        /// 计算元素相较于视图顶部的y坐标
        /// </summary>
        /// <param name="contentView"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private double CalculateY(ScrollView contentView, double height)
        {
            // Returns height minus a per-platform padding plus 220: padding is 69 on Android, 100
            // on iOS and 0 otherwise. For example, an iOS stack 1000 high gives 1120.
            var padding = 0.0f;
            if (Device.OS == TargetPlatform.Android)
            {
                padding = 69.0f;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                padding = 100.0f;
            }
            else
            {
                padding = 0.0f;
            }
            return height - padding + 220;
        }
        #endregion


        #region  初始化元素，为了可以调用前面的方法
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Re-reads the fields only for this exact size pair. Since InitializeComponent
            // registered these same instances, the lookups assign back the objects the fields
            // already hold.
            if (width == 240 && height == -1)
            {
                img_Close = this.FindByName<FontIcon>("img_Close");
                lbl_Title = this.FindByName<Label>("lbl_Title");
                lbl_fengxian = this.FindByName<FontIcon>("lbl_fengxian");

                Scro_Data = this.FindByName<ScrollView>("Scro_Data");
                img_top = this.FindByName<Image>("img_top");

                Stack_Pintuanlist = this.FindByName<StackLayout>("Stack_Pintuanlist");
                lbl_Pintuanlist = this.FindByName<Label>("lbl_Pintuanlist");
                Stack_MypintuanNumber = this.FindByName<AsNum.XFControls.CircleBox>("Stack_MypintuanNumber");
                Stack_my = this.FindByName<StackLayout>("Stack_my");
                lbl_Mypintuannumber = this.FindByName<Label>("lbl_Mypintuannumber");
                Stack_MyPintuan = this.FindByName<StackLayout>("Stack_MyPintuan");
                lbl_Mypintuan = this.FindByName<Label>("lbl_Mypintuan");

                Stack_CanjiaNumber = this.FindByName<AsNum.XFControls.CircleBox>("Stack_CanjiaNumber");
                Stack_Can = this.FindByName<StackLayout>("Stack_Can");
                lbl_Canjianumber = this.FindByName<Label>("lbl_Canjianumber");
                Stack_Canjiapintuan = this.FindByName<StackLayout>("Stack_Canjiapintuan");
                lbl_Canjiapintuan = this.FindByName<Label>("lbl_Canjiapintuan");


                Stack_PintaunlistData = this.FindByName<StackLayout>("Stack_PintaunlistData");
                Stack_MypintaunData = this.FindByName<StackLayout>("Stack_MypintaunData");
                Stack_CanjiaData = this.FindByName<StackLayout>("Stack_CanjiaData");
                Stack_Noshop = this.FindByName<StackLayout>("Stack_Noshop");

                lbl_Canjiaerror = this.FindByName<Label>("lbl_Canjiaerror");
                img_Noshop = this.FindByName<StackLayout>("img_Noshop");
                Stack_Loading = this.FindByName<StackLayout>("Stack_Loading");

                st_black = this.FindByName<StackLayout>("st_black");


                st_fenxiang = this.FindByName<StackLayout>("st_fenxiang");
                Stack_WXF = this.FindByName<StackLayout>("Stack_WXF");
                Stack_WXQ = this.FindByName<StackLayout>("Stack_WXQ");
                Stack_HY = this.FindByName<StackLayout>("Stack_HY");
                lbl_HY = this.FindByName<FontIcon>("lbl_HY");
                Stack_KJ = this.FindByName<StackLayout>("Stack_KJ");
                lbl_KJ = this.FindByName<FontIcon>("lbl_KJ");
                img_Share_Close = this.FindByName<Label>("img_Share_Close");
            }
        }
        #endregion
    }
}
