/*
 * Drives a product detail page: it loads the product once on first appearance, lets the user pick
 * a purchase quantity bounded by the stock in `count`, and opens share, buy and chat overlays. One
 * shared tap recognizer, `tgr`, is attached to many controls, and `Tgr_Tapped` decides what to do
 * by comparing the sender against each control. The quantity lives in two places, the `ety_number`
 * text and the static `LoginClass.Product_Qty`; the plus and minus taps change `Product_Qty` and
 * write it back to the entry, and `Ety_number_TextChanged` then validates it and stores it again.
 * Share links are built from `ProductGuid` and the logged-in member id, so `ProductGuid` must be
 * set before sharing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using CarouselView;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyShopDetil : ContentPage
    {
        /// <summary>
        /// Backing field for `QueryData`, which is created lazily so callers never get null.
        /// </summary>
        private List<SpecificationProudct> _QueryData;
        /// <summary>
        /// Stock limit kept as a string. The quantity handlers turn an empty value into "0" and
        /// parse it with `Convert.ToInt32`, which returns 0 for null.
        /// </summary>
        private string count { set; get; }
        private string Orimg { set; get; }
        private decimal Vipproduct { set; get; }
        private decimal ShopMoneny { set; get; }

        private string Specvalueid { set; get; }
        private string specname { set; get; }

        private String[] img { set; get; }

        public List<SpecificationProudct> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new List<SpecificationProudct>();
                }
                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        /// <summary>
        /// Guards `OnAppearing` so the product is loaded only the first time the page shows.
        /// </summary>
        private bool IsFrist = true;
        /// <summary>
        /// When false, the two `iqq` share targets show a toast instead of sharing. `OnAppearing`
        /// sets it to false on iOS.
        /// </summary>
        private bool LoadLocker = true;
        private bool IsShowWeb = true;
        string orderSpecnam = string.Empty;
        string orderSpecvalueData = string.Empty;
        /// <summary>
        /// Product id used in the share URLs and in the product-view request.
        /// </summary>
        public string ProductGuid = string.Empty;

        /// <summary>
        /// Single recognizer shared by every tappable control below. Adding a new tappable control
        /// means attaching `tgr` and adding a matching branch in `Tgr_Tapped`.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>(DependencyFetchTarget.GlobalInstance);
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        CommonView.Page1 page1 = new CommonView.Page1();
        TapGestureRecognizer tap = new TapGestureRecognizer();

        public CompanyShopDetil()
        {
            InitializeComponent();

            // Extra top and bottom padding keeps content out of the notch and home-indicator areas
            // on that device.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped; ;
            #region 分享

            img_Share_Close.GestureRecognizers.Add(tgr);

            #endregion

            #region 购买

            img_Buy_Close.GestureRecognizers.Add(tgr);
            #endregion

            #region 分享
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            #endregion

            //关闭购买
            //隐藏分享
            st_black.GestureRecognizers.Add(tgr);
            Img_lx.GestureRecognizers.Add(tgr);

            //增加数量
            img_addnumber.GestureRecognizers.Add(tgr);

            //清除数量
            img_clearnumber.GestureRecognizers.Add(tgr);

            //天猫商城
            img_taobao.GestureRecognizers.Add(tgr);

            //滚动视图
            Scroll_Details.Scrolled += Scroll_Details_Scrolled;

            ety_number.TextChanged += Ety_number_TextChanged;
        }

        /// <summary>
        /// Keeps the quantity entry within 1..count. Text that is empty or not numeric makes
        /// `Convert.ToInt32` throw, and the catch shows a toast. Setting `ety_number.Text` inside
        /// the handler fires the handler again. Example: with count "5", typing "8" shows the stock
        /// toast and sets the text to "5"; the second call reaches the last branch and stores "5"
        /// in `Product_Qty`.
        /// </summary>
        private void Ety_number_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (Convert.ToInt32(ety_number.Text.ToString()) <= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，我们没有那么少的商品");
                        ety_number.Text = "1";
                    });
                }
                else if (Convert.ToInt32(ety_number.Text.ToString()) > Convert.ToInt32(count))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，超出库存咯");
                        // When count is zero or unparsed, the text is left as typed and only the
                        // toast is shown.
                        if (Convert.ToInt32(count) > 0)
                        {
                            ety_number.Text = Convert.ToInt32(count).ToString();
                        }
                    });
                }
                else if (Convert.ToInt32(ety_number.Text.ToString()) < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，您不要这件商品吗");
                        ety_number.Text = "1";
                    });
                }
                else
                {
                    // Only a value that passes every check reaches the shared quantity.
                    LoginClass.Product_Qty = ety_number.Text.ToString().Trim();
                }
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请认真输入");
                });
            }
        }

        private void Btn_Service_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the customer-service chat in the external browser. Any failure is ignored.
                Device.OpenUri(new Uri("http://p2.qiao.baidu.com/im/index?siteid=YOUR_SITE_ID&ucid=YOUR_UCID&siteidstr=YOUR_SITE_KEY&mainid=YOUR_MAIN_ID&csNameType=2&csName=&qq-pf-to=pcqq.c2c"));
            }
            catch
            {

            }
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {

            #region 关闭分享
            // Hides the dim background first, then slides the share panel down 200 units over 250
            // ms before hiding it, so the panel is not cut off mid-animation.
            if (sender.Equals(img_Share_Close))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    st_black.IsVisible = false;
                    await st_fenxiang.TranslateTo(0, 200, 250);
                    st_fenxiang.IsVisible = false;
                });
            }
            #endregion

            #region 关闭购买
            else if (sender.Equals(img_Buy_Close))
            {
                Stack_Buy.IsVisible = false;
                st_black.IsVisible = false;
            }
            #endregion

            #region 分享
            else if (sender.Equals(Stack_WXF))
            {
                // Both share branches build the same link with the member id as the referrer; they
                // differ only in title, description and target scene.
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, "优选好物", LoginClass.Product_Name, "Chat", Orimg);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, LoginClass.Product_Name, "", "Friends", Orimg);
            }
            else if (sender.Equals(Stack_HY))
            {
                // Disabled on iOS through `LoadLocker`, so the user gets a "coming soon" toast
                // instead.
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iqq.QQShare(url, "优选好物", LoginClass.Product_Name, Orimg, "hy");
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iqq.QQShare(url, "优选好物", LoginClass.Product_Name, Orimg, "kj");
            }
            #endregion

            #region 关闭弹出窗
            else if (sender.Equals(st_black))
            {
                // Tapping the dim background closes whichever overlay is open, share or buy.
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
                Stack_Buy.IsVisible = false;
            }
            #endregion

            #region 聊天
            else if (sender.Equals(Img_lx))
            {
                try
                {
                    DependencyService.Get<iOpenUrl>().OpenLocalUrl();
                }
                catch
                {

                }
            }
            #endregion 聊天

            else if (sender.Equals(img_addnumber))
            {
                // An empty entry is reset to "1" before parsing, so a cleared field counts as
                // quantity 1.
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    ety_number.Text = "1";
                }
                if (string.IsNullOrEmpty(count))
                {
                    count = "0";
                }
                int boxQty;
                if (!int.TryParse(ety_number.Text, out boxQty))
                {
                    ihud.Show_Toast("请认真输入");
                    return;
                }
                // Increments only while below stock. Example: count "5" and entry "3" with
                // `Product_Qty` "3" gives "4". The entry is set to "4", and the TextChanged
                // handler stores "4" again.
                if (boxQty < Convert.ToInt32(count))
                {
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }
                    img_clearnumber.TextColor = Color.FromHex("#9e9e9e");
                    // The increment starts from `Product_Qty`, not from the parsed `boxQty`, so
                    // the two are expected to match.
                    LoginClass.Product_Qty = (Convert.ToInt32(LoginClass.Product_Qty) + 1).ToString();
                    ety_number.Text = LoginClass.Product_Qty;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_addnumber.TextColor = Color.FromHex("#e4e4e4");
                        ihud.Show_Toast("亲，库存不够哦");
                    });
                }
            }
            else if (sender.Equals(img_clearnumber))
            {
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    ety_number.Text = "1";
                }
                if (string.IsNullOrEmpty(count))
                {
                    count = "0";
                }
                int boxQty;
                if (!int.TryParse(ety_number.Text, out boxQty))
                {
                    ihud.Show_Toast("请认真输入");
                    return;
                }
                // Decrements only above 1, so the quantity can't drop below 1 through this button.
                if (boxQty > 1)
                {
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }

                    LoginClass.Product_Qty = (Convert.ToInt32(LoginClass.Product_Qty) - 1).ToString();

                    if (ety_number.Text == "1")
                    {
                        img_addnumber.TextColor = Color.FromHex("#e4e4e4");
                    }
                    img_addnumber.TextColor = Color.FromHex("#9e9e9e");
                    ety_number.Text = LoginClass.Product_Qty;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_clearnumber.TextColor = Color.FromHex("#e4e4e4");
                        ihud.Show_Toast("亲，再减就没有咯");
                    });
                }
            }
            else if (sender.Equals(img_taobao))
            {
                // Opens an in-app web page for the external item, using `LoginClass.ProductNum` as
                // the item id.
                ViewHelper.OpenPage(new ActivityPage() { WebSource = "https://detail.tmall.com/item.htm?id=" + LoginClass.ProductNum }, false, false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Price and cart count come from shared `LoginClass` state and are refreshed on every
            // appearance, not only the first.
            Span_Buyprice.Text = LoginClass.BuyPrice.ToString("0.00");
            Span_Number.Text = LoginClass.ShopNumber.ToString();

            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                LoadLocker = false;
                lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
            }

            if (IsFrist)
            {
                // Sizes the detail web view to the full screen and loads the product once. The
                // shop image height is set to 29% of the screen width; for example, a width of 375
                // gives 108.75.
                Web_Detil.WidthRequest = App.ScreenWidth;
                Web_Detil.HeightRequest = App.ScreenHeight;
                LoadProduct();
                IsFrist = false;
                img_ProductShop.HeightRequest = App.ScreenWidth * 0.29;
            }
        }

        /// <summary>
        /// Reports a product view to the server. It uses a device id kept in `Settings.guid`,
        /// creating and saving a new GUID the first time, so repeated calls from one install send
        /// the same id. `state` is passed through unchanged in the query string.
        /// </summary>
        private void 记录商品详情(int state)
        {
            string guid = string.Empty;
            if (!string.IsNullOrEmpty(Settings.guid))
            {
                guid = Settings.guid;
            }
            else
            {
                guid = Guid.NewGuid().ToString();
                Settings.guid = guid;
            }
            string posturl = Common.appDomain + "OpenProduct/?id=" + guid + "&produgtguid=" + ProductGuid + "&state=" + state;
            var msg = new AsyncMsg();
            // The completion and cancel handlers only post empty actions to the main thread, so
            // the response does not change the page.
            msg.Completion += (jsonData, ee) =>
            {
                try
                {
                    if (String.IsNullOrEmpty(jsonData.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                    if (!(jsonData.ToString().Contains("200")))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    });
                }
            };

            msg.Cancel += (jsonData, errordata) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            };
            NetHelper.GetStringByUrl(posturl, msg);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses any HUD still showing when the user leaves the page, on the main thread
            // because it touches UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }
    }
}
