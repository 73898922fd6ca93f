/*
 * Builds a group-buy success page entirely in code: a header, status text, a rules line, a
 * remaining-slots countdown label, a recommendation grid and product list, and a hidden share
 * panel with a dimming overlay and a loading view, all layered in a RelativeLayout. The
 * constructor builds the controls first and then stores the order detail and countdown seconds.
 * Each size allocation rebuilds the recommendation grid for the new size, filters the order's
 * barcodes into dataSource, binds them to productGrid and calls ChangeState to write the countdown
 * text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Resources;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Methods;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanSuccess : ContentPage
    {

        #region Fields

        private ObservableCollection<MallCodeListModel> dataSource;
        private labelModel model;
        private OrderDetailListModel orderdata;
        private Order_detailModel orderinfo;
        /// <summary>
        /// Countdown length in seconds from the constructor, read on every size allocation and
        /// passed to ChangeState.
        /// </summary>
        int TimeInt;

        #endregion

        #region Controls

        private FontIcon img_Close;
        private Label lbl_Title;
        private FontIcon img_fengxian;
        private FontIcon lbl_pintaunzt;
        private Label lbl_pingtuanyu;
        private Label lbl_pintuanh;
        private Image img_zt;
        private Span span_kaituan;
        private Span span_chenggong;
        private Span span_shibai;
        private Label lbl_text;
        private Label lbl_weipincheng;
        private Span lbl_Number;
        private Span lbl_time;
        private Grid Grid_Navigation;
        private Grid grid_vipData;
        private StackLayout productGrid;
        private StackLayout st_black;
        private StackLayout st_fenxiang;
        private StackLayout Stack_WXF;
        private StackLayout Stack_WXQ;
        private StackLayout Stack_HY;
        private FontIcon lbl_HY;
        private StackLayout Stack_KJ;
        private FontIcon lbl_KJ;
        private Label img_Share_Close;
        private LoadingViews Stack_Loading;

        #endregion

        #region Constructors

        /// <summary>
        /// Controls are built before any field is set, so nothing in InitializeComponent may read
        /// orderinfo or TimeInt; data.order_detail must be non-null because OnSizeAllocated reads
        /// orderinfo.barcode.
        /// </summary>
        public PinTuanSuccess (OrderDetailListModel data,int time)
		{
			InitializeComponent ();
            model = new labelModel();
            this.orderinfo = data.order_detail;
            TimeInt = time;
            if (Device.OS != TargetPlatform.iOS)
            {
                NavigationPage.SetTitleIcon(this, "icon28.png");
            }

        }
        #endregion

        #region Layout

        /// <summary>
        /// Children added to rootLayout later are drawn above earlier ones, so the overlay, share
        /// panel and loading view cover mainStack when they become visible.
        /// </summary>
        private void InitializeComponent()
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                Padding = new Thickness(0, 20, 0, 0);
            }

            Color darkText = Color.FromHex("#363636");
            Color lightBackground = Color.FromHex("#F0F0F0");
            Color greyText = Color.FromHex("#9E9E9E");
            Color successGreen = Color.FromHex("#0AB10C");
            Color shareText = Color.FromHex("#9A999A");

            RelativeLayout rootLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StackLayout mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            //标题栏
            StackLayout header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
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
                Text = "优选购物",
                TextColor = darkText,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            header.Children.Add(lbl_Title);
            img_fengxian = new FontIcon
            {
                Text = "\uE6C4",
                TextColor = darkText,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 50
            };
            header.Children.Add(img_fengxian);
            mainStack.Children.Add(header);

            Label separator = new Label
            {
                Text = "",
                BackgroundColor = Color.FromHex("#E4E4E4"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
            mainStack.Children.Add(separator);

            ScrollView scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            StackLayout content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 10, 0, 0)
            };

            //拼团状态
            StackLayout stateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 2
            };
            lbl_pintaunzt = new FontIcon
            {
                Text = "\uE610",
                TextColor = successGreen,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Start
            };
            stateStack.Children.Add(lbl_pintaunzt);
            lbl_pingtuanyu = new Label
            {
                Text = "恭喜您拼团成功 ",
                TextColor = successGreen,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            stateStack.Children.Add(lbl_pingtuanyu);
            content.Children.Add(stateStack);

            lbl_pintuanh = new Label
            {
                Text = "我们会尽快为您发货，请耐心等待",
                FontSize = 14,
                TextColor = darkText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            content.Children.Add(lbl_pintuanh);

            StackLayout imageStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 10, 20, 10)
            };
            img_zt = new Image
            {
                Source = ImageSource.FromFile("icon_zaikaiyigetuan.png"),
                HeightRequest = 40,
                WidthRequest = 80,
                Aspect = Aspect.Fill
            };
            imageStack.Children.Add(img_zt);
            content.Children.Add(imageStack);

            //拼团规则
            StackLayout ruleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                HeightRequest = 40,
                BackgroundColor = lightBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 8, 0, 8)
            };
            span_kaituan = new Span
            {
                Text = "直接开团或者参团 ",
                ForegroundColor = darkText,
                FontSize = 12,
                BackgroundColor = lightBackground
            };
            span_chenggong = new Span
            {
                Text = " 拼团成功分别发货 ",
                ForegroundColor = darkText,
                FontSize = 12,
                BackgroundColor = lightBackground
            };
            span_shibai = new Span
            {
                Text = " 人数不足自动退款",
                ForegroundColor = Color.FromHex("#FF6F02"),
                FontSize = 12,
                BackgroundColor = lightBackground
            };
            Label ruleLabel = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 60,
                BackgroundColor = lightBackground,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        span_kaituan,
                        new Span { Text = ">", ForegroundColor = Color.FromHex("#757575"), FontSize = 12, BackgroundColor = Color.FromHex("#0F0F0F0F") },
                        span_chenggong,
                        new Span { Text = ">", ForegroundColor = Color.FromHex("#757575"), FontSize = 12 },
                        span_shibai
                    }
                }
            };
            ruleStack.Children.Add(ruleLabel);
            content.Children.Add(ruleStack);

            lbl_text = new Label
            {
                Text = "对于诸位大侠的帮助，团长感激涕零",
                TextColor = darkText,
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            content.Children.Add(lbl_text);

            //剩余名额及倒计时
            lbl_Number = new Span
            {
                Text = "7",
                ForegroundColor = Color.FromHex("#FE0000"),
                FontSize = 14
            };
            lbl_time = new Span
            {
                Text = "15:40:19",
                ForegroundColor = darkText,
                FontSize = 14
            };
            lbl_weipincheng = new Label
            {
                IsVisible = false,
                FontSize = 14,
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "仅剩", ForegroundColor = greyText, FontSize = 14 },
                        lbl_Number,
                        new Span { Text = "个名额, ", ForegroundColor = greyText, FontSize = 14 },
                        lbl_time,
                        new Span { Text = "后结束", ForegroundColor = greyText, FontSize = 14 }
                    }
                }
            };
            content.Children.Add(lbl_weipincheng);

            Grid_Navigation = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                ColumnSpacing = 8,
                Padding = new Thickness(10, 15, 10, 15),
                BackgroundColor = Color.White
            };
            Grid.SetRow(Grid_Navigation, 8);
            content.Children.Add(Grid_Navigation);

            //推荐商品
            grid_vipData = new Grid();
            Image vipImage = new Image
            {
                Source = ImageSource.FromFile("icon_vip.png")
            };
            grid_vipData.Children.Add(vipImage, 0, 0);
            Label recommendLabel = new Label
            {
                Text = "拼团商品推荐",
                TextColor = Color.FromHex("#ECA701"),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            grid_vipData.Children.Add(recommendLabel);
            content.Children.Add(grid_vipData);

            productGrid = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                Padding = new Thickness(10, 0, 10, 0)
            };
            content.Children.Add(productGrid);

            scrollView.Content = content;
            mainStack.Children.Add(scrollView);

            rootLayout.Children.Add(mainStack,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            //遮罩层
            st_black = new StackLayout
            {
                BackgroundColor = Color.Black,
                IsVisible = false,
                Opacity = 0.3
            };
            rootLayout.Children.Add(st_black,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            //分享面板
            st_fenxiang = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Spacing = 0
            };
            StackLayout sharePanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Label shareTitle = new Label
            {
                BackgroundColor = Color.White,
                Text = "推荐给好友",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = darkText,
                HeightRequest = 50
            };
            sharePanel.Children.Add(shareTitle);

            Grid shareGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BindingContext = st_fenxiang,
                ColumnSpacing = 0
            };
            shareGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
            for (int i = 0; i < 4; i++)
            {
                shareGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            Stack_WXF = CreateShareStack();
            Stack_WXF.Children.Add(new FontIcon
            {
                Text = "\uE61A",
                TextColor = Color.FromHex("#76D672"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            });
            Stack_WXF.Children.Add(CreateShareLabel("微信好友", shareText));
            shareGrid.Children.Add(Stack_WXF, 0, 0);

            Stack_WXQ = CreateShareStack();
            Stack_WXQ.Children.Add(new FontIcon
            {
                Text = "\uE633",
                TextColor = Color.FromHex("#76D672"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            });
            Stack_WXQ.Children.Add(CreateShareLabel("朋友圈", shareText));
            shareGrid.Children.Add(Stack_WXQ, 1, 0);

            Stack_HY = CreateShareStack();
            lbl_HY = new FontIcon
            {
                Text = "\uE73E",
                TextColor = Color.FromHex("#6BCAFA"),
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Stack_HY.Children.Add(lbl_HY);
            Stack_HY.Children.Add(CreateShareLabel("QQ好友", shareText));
            shareGrid.Children.Add(Stack_HY, 2, 0);

            Stack_KJ = CreateShareStack();
            lbl_KJ = new FontIcon
            {
                Text = "\uE632",
                TextColor = Color.FromHex("#F7CF5D"),
                FontSize = 40,
                HorizontalOptions = LayoutOptions.Center
            };
            Stack_KJ.Children.Add(lbl_KJ);
            Stack_KJ.Children.Add(CreateShareLabel("QQ空间", shareText));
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

            rootLayout.Children.Add(st_fenxiang,
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Height - 200),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.Constant(200));

            //加载中
            Stack_Loading = new LoadingViews
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 150,
                WidthRequest = 150
            };
            rootLayout.Children.Add(Stack_Loading,
                Constraint.RelativeToParent(parent => parent.Width * 0.3),
                Constraint.RelativeToParent(parent => parent.Height * 0.35));

            Content = rootLayout;
        }

        /// <summary>
        /// Each share option is a vertical stack holding an icon above a caption from
        /// CreateShareLabel.
        /// </summary>
        private static StackLayout CreateShareStack()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0
            };
        }

        private static Label CreateShareLabel(string text, Color color)
        {
            return new Label
            {
                Text = text,
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = color,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };
        }
        #endregion

        #region Override Methods

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Size values of -1 mean no real size has been assigned yet, so the grid rebuild is
            // skipped; the barcode filtering below still runs.
            if (width != -1 && height != -1)
            {
                grid_vipData.RowDefinitions.Clear();
                grid_vipData.ColumnDefinitions.Clear();

                //新建行
                if (height <= 411)
                {
                    // Row count and height follow the page height: up to 411 gives 2 rows of 140
                    // (200 on iOS tablets), above 850 gives 3 rows of 220, anything between gives
                    // 3 rows of 200; a height of 700, for example, gives 3 rows of 200.
                    for (int i = 0; i < 2; i++)
                    {
                        RowDefinition row = new RowDefinition();
                        if (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)
                        {
                            row.Height = 200;
                        }
                        else
                            row.Height = 140;

                        grid_vipData.RowDefinitions.Add(row);
                    }
                }
                else
                {
                    if (height > 850)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            RowDefinition row = new RowDefinition();
                            row.Height = 220;
                            grid_vipData.RowDefinitions.Add(row);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            RowDefinition row = new RowDefinition();
                            row.Height = 200;
                            grid_vipData.RowDefinitions.Add(row);
                        }
                    }
                }


                //新建列
                for (int i = 0; i < 2; i++)
                {
                    ColumnDefinition col = new ColumnDefinition();
                    // Two columns each take half the width minus 40, so a 400-wide page gets two
                    // 160-wide columns.
                    col.Width = width / 2 - 40;
                    grid_vipData.ColumnDefinitions.Add(col);
                }
            }

            // When barcode is null, dataSource keeps its previous value, which is null on the
            // first pass.
            if (orderinfo.barcode != null)
            {
                // A single barcode is kept unless its data_from is 2.
                if (orderinfo.barcode.Count() == 1)
                {
                    dataSource = new ObservableCollection<MallCodeListModel>(orderinfo.barcode.Where(p=>p.data_from != 2));
                }
                else
                {
                    
                    // With several barcodes, the push record for this voucher supplies the shop
                    // code to compare against.
                    RecvFrom frompush = SqliteDB<RecvFrom>.Instance().GetByVoucherID(this.orderinfo.voucher_number);
                    dataSource = new ObservableCollection<MallCodeListModel>(orderinfo.barcode.Where((arg) =>
                    {
                        MallCommodity temp = SqliteDB<MallCommodity>.Instance().SingleOrDefault(p => p.goods_code == arg.barcode);
                        // On Android a barcode whose shop code matches the push record's is
                        // dropped; a null or empty shop code counts as 1, and frompush is
                        // dereferenced here, so a missing push record throws.
                        if (Device.OS == TargetPlatform.Android && frompush.shop_code == (arg.shop_code == null || arg.shop_code == "" ? 1 : Convert.ToInt32(arg.shop_code)))
                        {
                            return false;
                        }
                        // Barcodes with no local MallCommodity are kept only when data_from is 1,
                        // and those that have one only when data_from is 2.
                        if (temp == null)
                        {
                            return arg.data_from == 1;
                        }
                        else
                        {
                            return arg.data_from == 2;
                        }

                    }).ToList());
                }
            }
            
            productGrid.BindingContext = dataSource;
            ChangeState(this.TimeInt);
        }
        #endregion

        #region Methods

        public void ChangeState(int time)
        {
            // Seconds become h:mm:ss text, e.g. 56419 gives "15:40:19"; values of a day or more
            // gain a day prefix, e.g. 90000 gives "1.01:00:00".
            lbl_time.Text = new TimeSpan(0, 0, time).ToString();

            TimerStart();
        }

        public async void TimerStart()
        {
        }

        void ImageButton_Clicked(object sender, System.EventArgs e)
        {
            // Returns to the previous page by popping this one from the navigation stack.
            this.Navigation.PopAsync();
        }
        #endregion

        #region Nested Classes

        /// <summary>
        /// The constructor creates one instance and stores it in the model field.
        /// </summary>
        public class labelModel
        {
            public string text { get; set; }

            public int number { get; set; }
        }
        #endregion
    }
}
