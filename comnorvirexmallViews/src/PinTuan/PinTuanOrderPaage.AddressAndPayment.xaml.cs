/*
 * Builds the group-buy checkout page, covering the delivery address, the product summary and the
 * payment choice. OnAppearing runs only when App.AccountId is non-zero. It calls InitData, which
 * starts LoadAddressData and fills the product panel from the local GroupClients row whose Id
 * equals DatabaseHelper.GroupClients.Id. The chosen payment method is kept only as the text colour
 * of img_wx and img_zfb, where RoyalBlue marks the selected one. Confirming needs a non-zero
 * App.AddressId, then posts the order through AddOrder, then calls the WeChat or Alipay helper.
 * The static fields App.AddressId, App.IsFindList and App.OrderNum are shared with other pages.
 */
using com.norvirex.mall.Models;
using com.norvirex.mall.PublicClass;
using com.norvirex.mall.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanOrderPaage : ContentPage
    {
        /// <summary>
        /// Set only in OnAppearing from App.AccountId, and passed to the default-address request in
        /// LoadAddressData.
        /// </summary>
        private string _currentUserid;
        public PinTuanOrderPaage()
        {
            InitializeComponent();
            // Starts with the address template; LoadAddressData replaces it with the goods
            // template when any type-11 cart rows exist.
            listView.ItemTemplate = CreateAddressTemplate();
        }

        /// <summary>
        /// 列表的默认模板
        /// </summary>
        private DataTemplate CreateAddressTemplate()
        {
            // The factory runs once per list cell, so each cell gets its own grid and labels.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 5,
                    ColumnSpacing = 1
                };
                // Two fixed 25-unit text rows and a 1-unit row; the silver label placed in the
                // third row draws as a thin divider line.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Two equal star columns split the width 50/50 between name and phone.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                //收货人
                Label label1 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                label1.SetBinding(Label.TextProperty, new Binding("NAME"));
                Grid.SetRow(label1, 0);
                Grid.SetColumn(label1, 0);
                label1.HorizontalTextAlignment = TextAlignment.Start;
                label1.VerticalTextAlignment = TextAlignment.End;
                grid.Children.Add(label1);

                //联系电话
                Label label2 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                label2.SetBinding(Label.TextProperty, new Binding("Mobile"));
                Grid.SetRow(label2, 0);
                Grid.SetColumn(label2, 1);
                label2.HorizontalTextAlignment = TextAlignment.Start;
                label2.VerticalTextAlignment = TextAlignment.End;
                grid.Children.Add(label2);

                //收货地址
                Label label3 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                label3.SetBinding(Label.TextProperty, new Binding("AddressDesc"));
                Grid.SetRow(label3, 1);
                Grid.SetColumn(label3, 0);
                // The address spans both columns so long text can use the full row width.
                Grid.SetColumnSpan(label3, 2);
                label3.HorizontalOptions = LayoutOptions.FillAndExpand;
                label3.VerticalOptions = LayoutOptions.StartAndExpand;
                label3.HorizontalTextAlignment = TextAlignment.Start;
                label3.VerticalTextAlignment = TextAlignment.Start;
                grid.Children.Add(label3);

                //分割线
                Label label4 = new Label { BackgroundColor = Color.Silver, FontSize = Controls.Style.FontSize };
                label4.HorizontalOptions = LayoutOptions.FillAndExpand;
                label4.VerticalOptions = LayoutOptions.FillAndExpand;
                Grid.SetRow(label4, 2);
                Grid.SetColumn(label4, 0);
                Grid.SetColumnSpan(label4, 2);
                grid.Children.Add(label4);
                return new ViewCell { View = grid };
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // An AccountId of 0 is treated as not logged in; no data is loaded and only a short
            // alert is shown.
            if (App.AccountId != 0)
            {
                _currentUserid = App.AccountId.ToString();
                // Runs on every appearance, including a return from the address page, so the
                // address and product panels are refreshed each time.
                InitData();
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请登录后再进行购买！");
            }
        }
        private void InitData()
        {

            //加载默认的地址数据
            LoadAddressData();

            try
            {
                using (var db = ClientHelper.NORVIREXConnection())
                {
                    //加载传过来的商品信息，并绑定显示
                    var shops = db.Table<GroupClients>().Where(p=>p.Id== DatabaseHelper.GroupClients.Id).FirstOrDefault();

                    // The image source is the App.HomeList prefix joined directly to the stored
                    // ShopImg path.
                    img_Shopimg.Source = App.HomeList + shops.shop.ShopImg;
                    lbl_ShopName.Text = shops.shop.ShopName;
                    lbl_ShopSpec.Text = "拼团规格：" + shops.desc;
                    //人均消费 商品价格
                    lbl_ShopMoneny.Text = "￥" + shops.shop.PageViewMoney;
                    // The total shows the same PageViewMoney as the unit price, with no
                    // multiplication by the count.
                    lbl_Sum.Text = "￥" + shops.shop.PageViewMoney;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("出错了，请重试1");
            }

            // Reset after loading; the address tap handlers set it to 1 before opening the address
            // page.
            App.IsFindList = 0;
        }

        #region 加载收货地址数据
        public async void LoadAddressData()
        {
            try
            {
                using (var db = ClientHelper.NORVIREXConnection())
                {
                    UserAddressData ress = await VMDataHelper.GetDefaultAddress(_currentUserid);
                    // Code "1" is the success code; in every other case, and when Date is null,
                    // AddressId is reset to 0 so the confirm handler refuses to continue.
                    if (ress.Ress.Code == "1")
                    {
                        UserAddress userAddress = ress.Date;
                        if (userAddress != null)
                        {
                            lbl_UserName.Text = "收货人：" + userAddress.UserName;
                            lbl_UserPhone.Text = userAddress.Mobile;
                            lbl_UserAddress.Text = "收货地址：" + userAddress.AddressDesc;
                            // Stored globally because AddOrder reads App.AddressId as the order's
                            // aId.
                            App.AddressId = userAddress.AddressId;

                            Stack_Address.IsVisible = true;
                            Stack_NoAddress.IsVisible = false;
                        }
                        else
                        {
                            App.AddressId = 0;
                            Stack_Address.IsVisible = false;
                            Stack_NoAddress.IsVisible = true;
                        }
                    }
                    else
                    {
                        App.AddressId = 0;
                        Stack_Address.IsVisible = false;
                        Stack_NoAddress.IsVisible = true;
                    }


                    //加载传过来的商品
                    Buygoodslist Buyg = new Buygoodslist();
                    var BuyGoodsLists = new List<BuyGoods>();
                    // Only cart rows with CarType 11 are listed, the same number AddOrder sends as
                    // orderType.
                    var atr = (from BuyList in db.Table<ShopCar>()
                               where BuyList.CarType == 11
                               select new
                               {
                                   GoodName = BuyList.GoodName,
                                   GoodPrice = BuyList.GoodPrice,
                                   Goodconsumptionvoucher = BuyList.Goodconsumptionvoucher
                               }).ToList();

                    foreach (var item in atr)
                    {
                        // Every listed item is given a ProductCount of 1 whatever the cart row
                        // holds.
                        var Goods = new BuyGoods()
                        {
                            name = item.GoodName,
                            GoodPrice = item.GoodPrice,
                            ProductCount = 1,
                            Goodconsumptionvoucher = item.Goodconsumptionvoucher
                        };
                        BuyGoodsLists.Add(Goods);
                    }
                    Buyg.GoodsList = BuyGoodsLists;
                    // With no matching rows the template and ItemsSource are left unchanged, so
                    // the list keeps the constructor's address template.
                    if (BuyGoodsLists.Count > 0)
                    {
                        listView.ItemTemplate = new DataTemplate(() =>
                        {
                            Grid grid = new Grid
                            {
                                Padding = new Thickness(10, 0, 0, 0),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                RowSpacing = 5,
                                ColumnSpacing = 1
                            };
                            // Auto rows size to their content, unlike the fixed 25-unit rows of
                            // the address template.
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                            //第一个格子
                            //商家店铺
                            Label label1 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                            label1.SetBinding(Label.TextProperty, new Binding("name"));
                            Grid.SetRow(label1, 0);
                            Grid.SetColumn(label1, 0);
                            label1.HorizontalTextAlignment = TextAlignment.Start;
                            label1.VerticalTextAlignment = TextAlignment.Center;
                            grid.Children.Add(label1);

                            //商家店铺人均
                            Label label2 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                            label2.SetBinding(Label.TextProperty, new Binding("GoodPrice"));
                            Grid.SetRow(label2, 0);
                            Grid.SetColumn(label2, 1);
                            label2.HorizontalTextAlignment = TextAlignment.Start;
                            label2.VerticalTextAlignment = TextAlignment.Center;
                            grid.Children.Add(label2);

                            //收货地址
                            Label label3 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                            label3.SetBinding(Label.TextProperty, new Binding("AddressDesc"));
                            Grid.SetRow(label3, 1);
                            Grid.SetColumn(label3, 0);
                            Grid.SetColumnSpan(label3, 2);
                            label3.HorizontalOptions = LayoutOptions.FillAndExpand;
                            label3.VerticalOptions = LayoutOptions.StartAndExpand;
                            label3.HorizontalTextAlignment = TextAlignment.Start;
                            label3.VerticalTextAlignment = TextAlignment.Start;
                            grid.Children.Add(label3);

                            //分割线
                            Label label4 = new Label { BackgroundColor = Color.Silver, FontSize = Controls.Style.FontSize };
                            label4.HorizontalOptions = LayoutOptions.FillAndExpand;
                            label4.VerticalOptions = LayoutOptions.FillAndExpand;
                            Grid.SetRow(label4, 2);
                            Grid.SetColumn(label4, 0);
                            Grid.SetColumnSpan(label4, 2);
                            grid.Children.Add(label4);
                            return new ViewCell { View = grid };
                        });
                        // The list is bound only after the new template is set, so the goods cells
                        // use the goods layout.
                        listView.ItemsSource = Buyg.GoodsList;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception from the address request or the cart query ends here, leaving the
                // visibility flags at whatever state they had reached.
                DependencyService.Get<IMessage>().ShortAlert("加载数据出错");

            }
        }
        #endregion

        #region 点击方法
        /// <summary>
        /// 选择收货地址
        /// </summary>
        private void Tap_Address_Tapped(object sender, EventArgs e)
        {
            // Set before navigating; InitData sets it back to 0 when this page appears again.
            App.IsFindList = 1;
            Navigation.PushAsync(new MyAddressPage(2));
        }
        /// <summary>
        /// 选择收货地址
        /// </summary>
        private void Tap_NoAddress_Tapped(object sender, EventArgs e)
        {
            // Same behaviour as Tap_Address_Tapped, serving the panel shown when no address is
            // set.
            App.IsFindList = 1;
            Navigation.PushAsync(new MyAddressPage(2));
        }

        /// <summary>
        /// 选择微信支付
        /// </summary>
        private void Tap_wx_Tapped(object sender, EventArgs e)
        {
            // The colour is the only record of the choice; the confirm handler compares
            // img_wx.TextColor with RoyalBlue.
            img_wx.TextColor = Color.RoyalBlue;
            img_zfb.TextColor = Color.Silver;
        }

        /// <summary>
        /// 选择支付宝支付
        /// </summary>
        private void Tap_zfb_Tapped(object sender, EventArgs e)
        {
            img_wx.TextColor = Color.Silver;
            img_zfb.TextColor = Color.RoyalBlue;
        }

        /// <summary>
        /// 点击确认支付
        /// </summary>
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            try
            {
                // A zero AddressId, set when there is no default address or the request failed,
                // stops the order before any database or network call.
                if (App.AddressId == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择收货地址！");
                    return;
                }
                using (var db = ClientHelper.NORVIREXConnection())
                {
                   
                    // SingleOrDefault throws when more than one row has this Id, and the outer
                    // catch handles it; InitData uses FirstOrDefault for the same lookup.
                    var GoodsInfo = db.Table<GroupClients>()
                            .Where(p => p.Id == DatabaseHelper.GroupClients.Id)
                            .SingleOrDefault();
                    if (GoodsInfo != null)
                    {
                        // AddOrder returns 0 on every failure path, so only a server-issued order
                        // id leads on to payment.
                        int order = await AddOrder(GoodsInfo);
                        if (order != 0)
                        {
                            WeChatPayModel wpay = new WeChatPayModel();
                            wpay.appid = "YOUR_WECHAT_APP_ID";
                            wpay.partnerid = "YOUR_WECHAT_PARTNER_ID";
                            wpay.prepayid = "";
                            wpay.packageValue = "Sign=WXPay";
                            // Builds a nonce from an 18-character random string.
                            wpay.noncestr = VMDataHelper.GetRandomString(18);
                            wpay.timestamp = "";
                            wpay.sign = "";
                            int suc = 0;
                            // Any img_wx colour other than RoyalBlue, including the starting state
                            // if neither option was tapped, falls through to the Alipay branch.
                            if (img_wx.TextColor == Color.RoyalBlue)
                            {
                                wpay.weixinpay = 1;
                                if (VMDataHelper.WechatPay(wpay))
                                {
                                    suc = 1;
                                }
                            }
                            else
                            {
                                wpay.weixinpay = 0;
                                // A null or empty string from AliPay counts as failure, and any
                                // non-empty string counts as success.
                                if (!string.IsNullOrEmpty(VMDataHelper.AliPay()))
                                {
                                    suc = 1;
                                }
                            }
                            // After a successful payment call, the address, payment and remark
                            // controls are hidden or disabled and btnAdd is disabled, so this page
                            // cannot submit again.
                            if (suc == 1)
                            {
                                Stack_Address.IsVisible = false;
                                Stack_NoAddress.IsVisible = false;
                                Stack_ye.IsVisible = false;
                                Stack_wx.IsVisible = false;
                                Stack_zfb.IsVisible = false;
                                st_black.IsVisible = false;
                                Ety_beizhu.IsEnabled = false;
                                img_Buy_Close.IsEnabled = false;
                                btnAdd.IsEnabled = false;
                            }


                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("出错了");
                    }
                    
                 
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("出错了");
            }
        }

        #endregion
        #region 创建订单
        private async Task<int> AddOrder(GroupClients goods)
        {

            try
            {
                // The endpoint name is appended directly to the base service URL.
                string url = App.Android_Ser_Url + "AddOrderShop";
                Hashtable ht = new Hashtable();
                ht.Add("orderType", 11);
                ht.Add("goodprice", goods.shop.PageViewMoney.ToString());
                ht.Add("aId", App.AddressId);
                ht.Add("discount", 0);
                ht.Add("Preferential", goods.shop.PageViewMoney.ToString());
                if (!string.IsNullOrEmpty(goods.shop.AuthInfo))
                {
                    // Convert.ToInt16 throws on non-numeric text or values outside -32768..32767;
                    // the catch then alerts and returns 0, so no order is created.
                    ht.Add("authid", Convert.ToInt16(goods.shop.AuthInfo));
                }
                else
                {
                    // A null or empty AuthInfo falls back to authid 3.
                    ht.Add("authid", 3);
                }
                
                // A null remark becomes an empty string before trimming, so the key is always
                // present.
                ht.Add("Remark", (Ety_beizhu.Text ?? "").Trim());
                ht.Add("payType", 0);
                ht.Add("isMember", 0);
                OrderData _datas = new OrderData();
                _datas.Links = new List<Links>();
                // A link line is added only for a non-zero ShopId; otherwise the links list is
                // sent empty.
                if(goods.shop.ShopId != 0)
                {
                    _datas.Links.Add(
                    new Links()
                    {
                        StoreId = goods.shop.ShopId,
                        OrderId = 0,
                        TotalProCount = goods.count,
                        OrderLinkId = 0,
                        GoodsId = goods.goodsid,
                        GoodsName = goods.shop.ShopName,
                        GoodsPrice = goods.shop.PageViewMoney,
                        SpecId = Convert.ToInt16(goods.SpecId),
                        Specification = goods.desc,
                        ProductCount = goods.count,
                        ConsumptionVaucher = 0
                    });
                }
               

                ht.Add("links", _datas.Links);

                // 查询参数
                string queryStr = VMDataHelper.GetQueryString(url, ht);

                string ress = await VMDataHelper.restful(queryStr);
                // An empty or null response is treated as failure and returns 0 without parsing.
                if (!string.IsNullOrEmpty(ress))
                {
                    OrderRes res = GlobalStatic.HttpAysncGet<OrderRes>(ress);
                    // On code "1" the server's OrderId is stored in App.OrderNum and returned; for
                    // example, OrderId 1520 becomes both App.OrderNum and the return value, and
                    // the caller goes on to payment.
                    if (res.Ress.Code == "1")
                    {
                        App.OrderNum = res.OrderId;
                        return res.OrderId;
                    }
                    else
                        return 0;
                }
                else
                    return 0;

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("出错了");
                return 0;
            }
        }
        #endregion

        #region 点击事件
        private void img_Close_Untapped(object sender, EventArgs e)
        {
            // Removes the last page in NavigationStack, which is the topmost page, with no
            // navigation animation.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 1]);
        }
        #endregion
    }
}
