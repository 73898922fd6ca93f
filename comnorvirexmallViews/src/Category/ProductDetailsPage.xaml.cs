/*
 * Shows one product and lets the user add it to the cart, buy it now, favourite it or share it.
 * OnAppearing runs LoadProduct once, and LoadProduct in turn starts the favourite check and the
 * specification list once its reply parses. Tapping a specification chip calls 查询库存及价格, which
 * fetches stock and price for the chosen combination, and 产品规格点击规则, which greys out values the
 * server reports unavailable. The static LoginClass product fields carry the state: LoadProduct
 * clears and refills them, the chip and stock handlers update them, and the cart and order paths
 * read them. Every request goes through an AsyncMsg with Completion and Cancel callbacks, and
 * ProductGuid must be set before the page first appears.
 */
using AsNum.XFControls;
using CarouselView.FormsPlugin.Abstractions;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zoo = com.norvirex.mall.Views.PinTuan.Zoo;

namespace com.norvirex.mall.Views.Category
{
    public partial class ProductDetailsPage : ContentPage
    {
        /// <summary>
        /// Stock for the product or the chosen combination, kept as a string. It is null until the
        /// LoadProduct reply is applied on the main thread, and Convert.ToInt32(null) gives 0, so
        /// before then every quantity above 0 counts as over stock. The submit and plus/minus paths
        /// turn an empty value into "0".
        /// </summary>
        private string count { get; set; }
        /// <summary>
        /// Small product image URL. Every share call passes it as the thumbnail.
        /// </summary>
        private string Orimg { get; set; }
        /// <summary>
        /// Backing field for 立即购买. When true, the buy panel's submit opens the order page; when
        /// false, it posts to the cart.
        /// </summary>
        private bool _立即购买 = false;

        /// <summary>
        /// Member price: the current unit price reduced by the WdgradeCashbackP1 percentage. It
        /// becomes Product_Price for store members and SC.VipProduct on the order page.
        /// </summary>
        private decimal Vipproduct { get; set; }
        /// <summary>
        /// Current unit price. It is the base ShopPrice, or the combination's GoodsPrice when that
        /// is non-zero. It is sent as RawPrice to the cart and used as MarketPrice on the order
        /// page.
        /// </summary>
        private decimal ShopMoneny { get; set; }
        /// <summary>
        /// Comma-terminated list with one slot per specification group. Each slot starts as the
        /// group name and is replaced with the chosen value id through Common.ReplaceListItem. It
        /// is the id input of 查询库存及价格.
        /// </summary>
        private string Specvalueid { get; set; }
        /// <summary>
        /// Comma-terminated list parallel to Specvalueid. Each slot holds "请选择&lt;group&gt;" or the
        /// chosen value name, and it is the name input of 查询库存及价格.
        /// </summary>
        private string specname { get; set; }
        /// <summary>
        /// Picture URLs taken from the product's detail HTML. It stays null until LoadProduct
        /// succeeds, and the scroll handler checks for null before reading Length.
        /// </summary>
        private string[] img { get; set; }

        /// <summary>
        /// Setting this also relabels btn_Submit, so the buy and cart buttons set it before opening
        /// the buy panel. The stock query reads it again when it re-enables submit.
        /// </summary>
        public bool 立即购买
        {
            get { return _立即购买; }
            set
            {
                _立即购买 = value;
                if (value)
                {
                    btn_Submit.Text = "立即购买";
                }
                else
                {
                    btn_Submit.Text = "加入购物车";
                }
            }
        }
        /// <summary>
        /// Specification groups, each holding its Specification values. The chip labels are bound
        /// to those value objects, so writing tColor or bColor on a value recolours its chip on
        /// screen.
        /// </summary>
        private List<SpecificationProudct> _QueryData;

        /// <summary>
        /// Never returns null. The first read creates an empty list, so Count checks and foreach
        /// loops work before the specifications arrive.
        /// </summary>
        public List<SpecificationProudct> QueryData
        {
            get
            {
                if (_QueryData == null)
                    _QueryData = new List<SpecificationProudct>();
                return _QueryData;
            }
            set { _QueryData = value; }
        }


        /// <summary>
        /// False while a favourite add or remove request is pending. CancelCollected and
        /// JoinCollected refuse to start a second request until a reply or cancel sets it back to
        /// true.
        /// </summary>
        private bool iscCollect = true;
        /// <summary>
        /// True until the first OnAppearing has started the loads. It also silences the "digits
        /// only" toast while the page is still being set up.
        /// </summary>
        private bool IsFrist = true;

        /// <summary>
        /// QQ分享是否可用
        /// </summary>
        private bool LoadLocker = true;
        /// <summary>
        /// 是否显示WebView
        /// </summary>
        private bool IsShowWeb = true;

        /// <summary>
        /// The most recently parsed product. Its HongBaoMoneny is recalculated whenever the
        /// effective price changes, and the order page reads MemLoginID, SuiFei, Guid and ShopName
        /// from it.
        /// </summary>
        private Product product = new Product();

        /// <summary>
        /// Trimmed name list saved by 查询库存及价格 together with the pairing string below.
        /// </summary>
        private string orderSpecnam = string.Empty;
        /// <summary>
        /// The "name,id|name,id" string built by 查询库存及价格 for the chosen combination.
        /// </summary>
        private string orderSpecvalueData = string.Empty;

        // 产品ID
        public string ProductGuid = string.Empty;
        private TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// The platform services are resolved once when the page is created. The DependencyService
        /// implementations supply the HUD toasts and the two share targets.
        /// </summary>
        private iHUD ihud = DependencyService.Get<iHUD>();
        private iWX iwx = DependencyService.Get<iWX>();
        private iQQ iqq = DependencyService.Get<iQQ>();

        /// <summary>
        /// The page only builds its XAML here; data loading waits for the first OnAppearing.
        /// </summary>
        public ProductDetailsPage()
        {
            InitializeComponent();

            //for iPhone X
            if (Common.IsIphoneX())
                this.Padding = new Thickness(0, 35, 0, 15);

            // The system navigation bar is hidden, so leaving the page goes through img_Close in
            // TapGestureRecognizer_Tapped.
            NavigationPage.SetHasNavigationBar(this, false);
        }


        /// <summary>
        /// Validates the quantity entry in a fixed order: empty, non-numeric, not positive, over
        /// stock. Each correction writes ety_number.Text, which raises this handler again, so the
        /// corrected value goes through the same checks. Only a value that passes every check
        /// reaches LoginClass.Product_Qty.
        /// </summary>
        private void Ety_number_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text is reset to "1" at once, without a message. The nested call made by
                // this write then stores "1" in Product_Qty.
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    ety_number.Text = "1";
                    return;
                }
                // Non-numeric text is reset to 1. The toast is not shown on the first load, so the
                // reset done during setup does not show it.
                if (!Common.IsNumber(ety_number.Text))
                {
                    // The reset is posted to the main thread, not written inside the change event.
                    // IsFrist is read when the posted action runs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (!IsFrist)
                        {
                            ihud.Show_Toast("抱歉，我们只认识数字哦");
                        }
                        ety_number.Text = "1";
                    });

                    return;
                }

                // A digit string too large for Int32 makes Convert.ToInt32 throw. The catch below
                // then leaves both the text and Product_Qty as they were.
                if (Convert.ToInt32(ety_number.Text.ToString()) <= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，我们没有那么少的商品");
                        ety_number.Text = "1";
                    });
                    return;
                }
                // Above stock, the quantity shown stays as typed but Product_Qty is not updated;
                // the submit paths recheck against count.
                if (Convert.ToInt32(ety_number.Text.ToString()) > Convert.ToInt32(count))
                {
                    // Example: with count "5" and "8" typed, the toast shows and the text becomes
                    // "5". The nested call then passes and stores "5". With count "0", the text is
                    // left as typed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，超出库存咯");
                        if (Convert.ToInt32(count) > 0)
                        {
                            ety_number.Text = Convert.ToInt32(count).ToString();
                        }
                    });
                    return;
                }
                if (Convert.ToInt32(ety_number.Text.ToString()) < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，您不要这件商品吗");
                        ety_number.Text = "1";
                    });
                    return;
                }


                // Reached only by a value from 1 to count, so Product_Qty always mirrors the last
                // valid entry.
                LoginClass.Product_Qty = ety_number.Text.ToString().Trim();
            }
            catch
            {
                // Any exception is swallowed; the posted action is empty, so the user sees
                // nothing.
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            }
        }
        /// <summary>
        /// 设置滑动后产品详情事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async private void Scroll_Details_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Example: with content 2000 high and a viewport 800 high, the web view opens only
            // while ScrollY is strictly between 1180 and 1200. A fast fling can jump past that
            // band.
            var conHeight = Scroll_Details.ContentSize.Height; //滑动内容的高度
            double thisHeight = Scroll_Details.Height; //滚动条的高度
            // The detail web view slides in only when the scroll offset is 40 to 60 points from
            // the bottom (after a 20-point shift). The IsShowWeb flag stops this from firing again
            // while the offset stays in that band.
            if (img != null && img.Length > 0 && e.ScrollY - 20 > conHeight - thisHeight - 40 && e.ScrollY - 20 < conHeight - thisHeight - 20)
            {

                if (!IsShowWeb)
                {
                    return;
                }
                IsShowWeb = false;
                try
                {
                    // The web view is sized to the full screen before it slides in, so it covers
                    // the whole page.
                    Web_Detil.WidthRequest = App.ScreenWidth;
                    Web_Detil.HeightRequest = App.ScreenHeight;

                    // The scroll view first moves so the end of Stack_topShopDetil is shown.
                    // Task.WhenAny resumes when the first of the three animations finishes, which
                    // is the 300 ms one, so visibility flips while the others may still be
                    // running.
                    await Scroll_Details.ScrollToAsync(Stack_topShopDetil, ScrollToPosition.End, true);
                    await Task.WhenAny(Scroll_Details.TranslateTo(0, 0, 500),
                        Web_Detil.TranslateTo(0, 0, 600),
                        lbl_ShopLine.TranslateTo(60, 0, 300)
                        );

                    Web_Detil.IsVisible = true;
                    Scroll_Details.IsVisible = false;
                }
                catch (Exception ex)
                {
                    NetHelper.SetLog("* 显示商品详情失败！ ErrMsg:", ex.Message);
                    // Resets the flag on failure so a later scroll can try again.
                    IsShowWeb = true;
                }
            }
        }
        /// <summary>
        /// Opens a fixed customer-service chat address in the system browser. Any exception from
        /// the open is ignored.
        /// </summary>
        private void Btn_Service_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("http://p2.qiao.baidu.com/im/index?siteid=YOUR_SITE_ID&ucid=YOUR_UCID&siteidstr=YOUR_SITE_ID_STR&mainid=YOUR_MAIN_ID&csNameType=2&csName=&qq-pf-to=pcqq.c2c"));
            }
            catch { }
        }


        /// <summary>
        /// The buy panel and dim layer are hidden before the login check, so a logged-out user
        /// returns to a closed panel. 立即购买 decides between the order page and the cart post.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            Stack_Buy.IsVisible = false;
            st_black.IsVisible = false;
            if (!LoginClass.IsLogin)
            {
                // No JumpType is given here, unlike the login redirects in Open_CartPage and
                // Open_OrderDetailPage.
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
                return;
            }
            if (立即购买)
            {
                Open_OrderDetailPage();
                return;
            }
            Open_CartPage();
        }
        /// <summary>
        /// Switches the panel into add-to-cart mode. Opening the panel is skipped if it is already
        /// visible, but the mode still changes.
        /// </summary>
        private void Btn_Cart_Clicked(object sender, EventArgs e)
        {
            立即购买 = false;
            if (!Stack_Buy.IsVisible)
            {
                Stack_Buy.IsVisible = true;
                st_black.IsVisible = true;
            }
        }
        /// <summary>
        /// Checks the selection and quantity, picks the member or shop price, and posts the cart
        /// line to the shoppingcart20180626 endpoint. The outcome appears only as a toast or HUD
        /// message in the callbacks.
        /// </summary>
        public void Open_CartPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "Cart" }, false, false);
                return;
            }
            // The cart post and both of its callbacks use this one AsyncMsg.
            AsyncMsg AM = new AsyncMsg();
            // The quantity is read from the entry before validation; the regex also accepts 0 and
            // negative numbers, which the checks below then reject.
            LoginClass.Product_Qty = ety_number.Text;
            // Members flagged as store members (Login_isWDStore 1) are charged the member price;
            // everyone else pays the shop price.
            if (LoginClass.Login_isWDStore.Equals(1))
            {
                LoginClass.Product_Price = Vipproduct.ToString("0.00");
            }
            else
            {
                LoginClass.Product_Price = ShopMoneny.ToString("0.00");
            }
            // lbl_Style still holds a "请选择" placeholder while any group is unchosen, so the cart
            // is refused until every group has a value.
            if (lbl_Style.Text.Contains("请选择"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，你还有规格没选哦");
                });
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(ety_number.Text.ToString(), @"^-?[1-9]\d*$|^0$"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入正确数值");
                });
                return;
            }
            // An empty count becomes "0", so the stock check below refuses every quantity when
            // stock was never loaded.
            if (string.IsNullOrEmpty(count))
            {
                count = "0";
            }
            // An empty quantity becomes "0". TryParse accepts it, and the check below then rejects
            // it as under 1.
            if (string.IsNullOrEmpty(LoginClass.Product_Qty))
            {
                LoginClass.Product_Qty = "0";
            }
            string MemLoginID = LoginClass.Login_MemLoginID;
            string Product_jia = LoginClass.Product_Qty;
            int qtyValue;
            // Parse failures are reported as over stock, the same as real excess. Example: count
            // "3" with quantity "4" fails; quantity "3" passes.
            if (!int.TryParse(Product_jia, out qtyValue) || qtyValue > Convert.ToInt32(count))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，超出库存咯");
                });

                return;
            }
            if (Convert.ToInt32(Product_jia) < 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，商品数量不对哦");
                });
                return;
            }
            // Form-encoded POST target for adding a line to the cart.
            var url = $"{Common.appDomain}shoppingcart20180626";
            // Completion receives the raw reply text as tag. Exceptions inside it are swallowed.
            AM.Completion += (tag, ee) =>
            {
                try
                {
                    // The reply is matched by substring: "202" means added, "404" or "error" means
                    // failed. Any other reply leaves the buy panel open with no message.
                    if (tag.ToString().Contains("202"))
                    {
                        // Success closes the buy panel and dim layer before the success HUD
                        // appears.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;

                            ihud.Show_Success("加入购物车成功！");
                        });
                    }
                    else if (tag.ToString().Contains("404"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error("加入购物车失败！");
                        });
                    }
                    else if (tag.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error("加入购物车错误");
                        });
                    }
                }
                catch { }
            };
            // A failed request leaves the buy panel open and only shows a network toast.
            AM.Cancel += (tage, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络连接失败。");
                });

            };
            // Only the specification name and the pairing string are URL-escaped; the member id,
            // guid, quantity, price and image are inserted as they are. For a product without
            // specifications, LoadProduct left SpecificationName and Product_Spec empty, so those
            // fields are sent empty.
            string postdata = $"MemLoginID={LoginClass.Login_MemLoginID}&ProductGuid={LoginClass.Product_Guid}&BuyNumber={LoginClass.Product_Qty}&BuyPrice={LoginClass.Product_Price}&ExtensionAttriutes=&SpecificationName={Uri.EscapeDataString(LoginClass.SpecificationName.Trim())}&SpecificationValue={Uri.EscapeDataString(LoginClass.Product_Spec.Trim())}&OriginalImge={LoginClass.Product_img}&RawPrice={ShopMoneny}";
            NetHelper.Post_FormData(url, postdata, AM);
        }

        /// <summary>
        /// Switches the panel into buy-now mode, the counterpart of Btn_Cart_Clicked.
        /// </summary>
        private void Btn_Buy_Clicked(object sender, EventArgs e)
        {
            立即购买 = true;
            if (!Stack_Buy.IsVisible)
            {
                Stack_Buy.IsVisible = true;
                st_black.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs the same selection and quantity checks as the cart path, but sends no request. It
        /// builds a Models.ShoppingCart from the page state and opens OrderNewDetilPage with it.
        /// </summary>
        public void Open_OrderDetailPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "Order" }, false, false);
                return;
            }

            // Store members (Login_isWDStore 1) carry the member price into the order; everyone
            // else carries the shop price, both with two decimals.
            if (LoginClass.Login_isWDStore.Equals(1))
            {
                LoginClass.Product_Price = Vipproduct.ToString("0.00");
            }
            else
            {
                LoginClass.Product_Price = ShopMoneny.ToString("0.00");
            }

            if (lbl_Style.Text.Contains("请选择"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，你还有规格没选哦");
                });
                return;
            }
            if (!System.Text.RegularExpressions.Regex.IsMatch(ety_number.Text.ToString(), @"^-?[1-9]\d*$|^0$"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入正确的数值");
                });
                return;
            }
            // Here the quantity is read after the format check, and an empty value falls back to
            // "1" rather than the cart path's "0".
            LoginClass.Product_Qty = ety_number.Text;
            if (string.IsNullOrEmpty(LoginClass.Product_Qty))
            {
                LoginClass.Product_Qty = "1";
            }
            if (string.IsNullOrEmpty(count))
            {
                count = "0";
            }
            // The order page opens only for a quantity between 1 and the stock; anything else
            // returns silently, with no toast.
            int qtyValue;
            if (int.TryParse(LoginClass.Product_Qty, out qtyValue) && qtyValue >= 1 &&
                qtyValue <= Convert.ToInt32(count))
            {
                // The order page receives the product and price data through this object. BuyPrice
                // is the price chosen above, and MarketPrice and VipProduct are rounded to two
                // decimals.
                Models.ShoppingCart SC = new Models.ShoppingCart();
                SC.BuyNumber = Convert.ToInt32(LoginClass.Product_Qty);
                SC.Name = lbl_ProductName.Text;
                SC.BuyPrice = Convert.ToDecimal(LoginClass.Product_Price);
                SC.SpecificationName = LoginClass.SpecificationName;
                SC.SpecificationValue = LoginClass.Product_Spec;
                SC.OriginalImge = LoginClass.Product_img;
                SC.MarketPrice = Convert.ToDecimal(ShopMoneny.ToString("0.00"));
                // RepertoryNumber carries the stock string, which is the combination's stock if
                // one was chosen.
                SC.RepertoryNumber = count;
                SC.ShopID = product.MemLoginID;
                SC.SuiFei = product.SuiFei;
                SC.VipProduct = Convert.ToDecimal(Vipproduct.ToString("0.00"));
                // FavourableHongBao receives the computed red-packet amount, not the percentage.
                SC.FavourableHongBao = product.HongBaoMoneny;
                SC.ProductGuid = product.Guid;
                SC.ShopName = product.ShopName;
                ViewHelper.OpenPage(new OrderNewDetilPage() { shopData = SC }, false, false);
            }
        }

        /// <summary>
        /// A single tap handler for many views, chosen by comparing sender with each named view.
        /// Every matching branch returns, so at most one action runs per tap.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(Stack_Collect))
            {
                if (LoginClass.IsLogin)
                {
                    // The collect label colour (#c83015) stands for the favourited state, so the
                    // tap removes or adds the favourite depending on it.
                    if (lbl_Collect.TextColor.Equals(Color.FromHex("#c83015")))
                    {
                        CancelCollected();
                        return;
                    }
                    JoinCollected();
                    return;
                }
                // iscCollect is false while a favourite request is in flight; a tap while logged
                // out during that time shows a wait toast instead of login.
                if (iscCollect)
                {
                    ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "Collect" }, false, false);
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络较慢，请稍候");
                    });
                }
            }
            // The share sheet closes by hiding the dim layer at once, then sliding the sheet 200
            // down before hiding it, so the next open starts from that offset.
            if (sender.Equals(img_Share_Close))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    this.st_black.IsVisible = false;

                    await st_fenxiang.TranslateTo(0, 200, 250);
                    this.st_fenxiang.IsVisible = false;
                });
                return;
            }

            // Closes the buy panel without changing the quantity or the selection.
            if (sender.Equals(img_Buy_Close))
            {
                Stack_Buy.IsVisible = false;
                st_black.IsVisible = false;
                return;
            }
            if (sender.Equals(img_Car))
            {
                OpenCartPage();
                return;
            }

            // Share links point to the product page on wfxDomain and carry the current member id
            // as CommendPeople.
            if (sender.Equals(Stack_WXF))
            {
                var url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                // The "Chat" target gets a fixed title with the product name as description. The
                // "Friends" target below gets the product name as title and an empty description.
                iwx.shareWebPage(url, "示例购物平台", LoginClass.Product_Name, "Chat", Orimg);
                return;
            }
            if (sender.Equals(Stack_WXQ))
            {
                var url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(url, LoginClass.Product_Name, "", "Friends", Orimg);
                return;
            }
            // The two QQ targets ("hy" and "kj") are refused with a toast while LoadLocker is
            // false.
            if (sender.Equals(Stack_HY))
            {
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                var url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iqq.QQShare(url, "示例购物平台", LoginClass.Product_Name, Orimg, "hy");
                return;
            }
            if (sender.Equals(Stack_KJ))
            {
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                var url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid+ "&CommendPeople=" + LoginClass.Login_MemLoginID;
                iqq.QQShare(url, "示例购物平台", LoginClass.Product_Name, Orimg, "kj");
                return;
            }

            // A tap on the dim layer closes the share sheet and the buy panel together.
            if (sender.Equals(st_black))
            {
                this.st_black.IsVisible = false;
                this.st_fenxiang.IsVisible = false;
                this.Stack_Buy.IsVisible = false;
                return;
            }

            if (sender.Equals(Img_lx))
            {
                try
                {
                    ViewHelper.OpenPage(new ServicePage(), false, false);
                }
                catch { }
                return;
            }
            // Logged-in users open VipContenPage; others are sent to login with this page as the
            // return target.
            if (sender.Equals(lbl_Agent))
            {
                if (LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(new VipContenPage(), false, false);
                }
                else
                {
                    ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
                }
                return;
            }

            // The plus button adds one to Product_Qty, not to the text, then copies it back to the
            // entry. Example: with count "5" and text "3", the text becomes "4". With text "5",
            // the button greys out and the stock toast shows.
            if (sender.Equals(img_addnumber))
            {
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    ety_number.Text = "1";
                }
                if (string.IsNullOrEmpty(count))
                {
                    count = "0";
                }
                // Plus is greyed out when the quantity reaches stock. It only increments while the
                // quantity is below count, which defaults to "0" when stock is unknown.
                int boxQty;
                if (!int.TryParse(ety_number.Text, out boxQty))
                {
                    ihud.Show_Toast("抱歉，我们只认识数字哦");
                    return;
                }
                // Reaching stock greys the plus button before the branch below also refuses the
                // increment.
                if (boxQty == Convert.ToInt32(count))
                {
                    img_addnumber.TextColor = Color.FromHex("#e4e4e4");
                }
                if (boxQty < Convert.ToInt32(count))
                {
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }
                    img_clearnumber.TextColor = Color.FromHex("#9e9e9e");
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
                return;
            }
            // The minus button lowers the quantity by one down to 1. Example: text "2" becomes "1"
            // and the minus button greys out. At "1", the toast shows and nothing changes.
            if (sender.Equals(img_clearnumber))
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
                    ihud.Show_Toast("抱歉，我们只认识数字哦");
                    return;
                }
                if (boxQty > 1)
                {
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }

                    // Minus works from Product_Qty rather than the entry text, so both must agree;
                    // the entry change handler keeps them in sync.
                    LoginClass.Product_Qty = (Convert.ToInt32(LoginClass.Product_Qty) - 1).ToString();
                    // Any decrement takes the quantity below stock, so the plus button is shown
                    // active again.
                    img_addnumber.TextColor = Color.FromHex("#9e9e9e");

                    ety_number.Text = LoginClass.Product_Qty;

                    if (ety_number.Text == "1")
                    {
                        img_clearnumber.TextColor = Color.FromHex("#e4e4e4");
                    }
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
        }



        /// <summary>
        /// 打开购物车
        /// </summary>
        public void OpenCartPage()
        {
            // Opens the shared cart page, or login when nobody is signed in.
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false, false);
                return;
            }
            ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
        }
        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call runs first; the platform and membership checks below then adjust the
            // visible controls on every appearance.
            base.OnAppearing();
            // On iOS, QQ sharing is switched off by clearing LoadLocker and greying its labels.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                LoadLocker = false;

                this.lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                this.lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
            }
            // Store members never see the agent promotion. The check repeats on each appearance,
            // so it takes effect after a login made from this page.
            if (LoginClass.IsLogin && LoginClass.Login_isWDStore.Equals(1))
            {
                lbl_Agent.IsVisible = false;
                Stack_Agent.IsVisible = false;
            }
            // The product, price switch and size setup load only on first appearance; the
            // red-packet balance reloads every time the page appears.
            if (IsFrist)
            {
                LoadProduct();
                isShow();
                IsFrist = false;

                // The shop image height is 29% of the screen width, and the web view gets the full
                // screen height before any detail is shown.
                img_ProductShop.HeightRequest = App.ScreenWidth * 0.29;
                Web_Detil.HeightRequest = App.ScreenHeight;
            }
            loadHongbao();
        }
        /// <summary>
        /// 记录商品详情  用于第三方打开推广
        /// </summary>
        private void 记录商品详情(int state)
        {
            // Sends one product-open record to the OpenProduct endpoint, with the stored device
            // id, the product id and the given state value. Every reply and failure is ignored.
            string GUID = string.Empty;
            // A device id is kept in Settings and reused, so every product-open record from this
            // install carries the same id.
            if (!string.IsNullOrEmpty(Settings.guid))
            {
                GUID = Settings.guid;
            }
            else
            {
                GUID = System.Guid.NewGuid().ToString();
                Settings.guid = GUID;
            }
            // The state number goes into the query string exactly as passed.
            var url = $"{Common.appDomain}OpenProduct/?id={GUID}&produgtguid={ProductGuid}&state={state}";
            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (jsonData, ee) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(jsonData.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        });
                    }
                    if (!jsonData.ToString().Contains("200"))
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
            AM.Cancel += (jsonerror, errordata) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            };
            NetHelper.GetStringByUrl(url, AM);
        }
        /// <summary>
        /// Raises the disappearing event.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Dismisses the HUD when the page leaves, so a spinner or toast started here does not
            // stay on screen.
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
                return;
            });
        }


        /// <summary>
        /// Fetches product0626/&lt;ProductGuid&gt;, fills LoginClass and the page fields, computes
        /// the member price and red-packet amount, and updates the labels. If the reply parses, it
        /// starts the favourite check and the specification load. A parse failure shows a toast and
        /// starts neither.
        /// </summary>
        private void LoadProduct()
        {
            AsyncMsg AM = new AsyncMsg();
            var url = Common.appDomain + "product0626/" + ProductGuid;
            AM.Completion += (senders, ee) =>
            {
                // The shared LoginClass product fields are cleared before parsing, so values from
                // an earlier product cannot reach the cart or order paths if this reply fails.
                LoginClass.Product_Guid = string.Empty;
                LoginClass.Product_Qty = string.Empty;
                LoginClass.Product_Price = string.Empty;
                LoginClass.SpecificationName = string.Empty;
                LoginClass.Product_Spec = string.Empty;
                LoginClass.Product_img = string.Empty;
                try
                {
                    // The reply is parsed into a JObject; its "ProductInfo" object becomes the
                    // Product model.
                    var JO = NetHelper.LoadTryTwo(senders.ToString());
                    product = JsonConvert.DeserializeObject<Product>(JO["ProductInfo"].ToString());
                    string topimg = product.MultiImages;
                    LoginClass.Product_Guid = product.Guid.ToString();
                    LoginClass.HongBaobili = product.FavourableHongBao;
                    LoginClass.Product_img = product.SmallImage.ToString();
                    LoginClass.Product_Name = product.Name;
                    LoginClass.ShopMemLoginID = product.MemLoginID;
                    LoginClass.ShopName = product.ShopName;
                    // The quantity starts at 1 for each newly loaded product.
                    LoginClass.Product_Qty = "1";
                    LoginClass.StoreID = product.ShopID.ToString();
                    Orimg = product.SmallImage.ToString();
                    // img holds the picture URLs found in the detail HTML. The scroll handler and
                    // detail tab read img.Length, so they assume this load has already finished.
                    img = Common.GetHtmlImageUrlList(product.Wap_desc);

                    ShopMoneny = product.ShopPrice;

                    // This AsyncMsg receives the carousel item list from LoadFilpData and binds it
                    // to CarouselZoos on the main thread.
                    AsyncMsg gg = new AsyncMsg();
                    gg.Completion += (tag, e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            grid_CarouselView.HeightRequest = App.ScreenWidth;
                            // The completion tag is the List<Zoo> built by LoadFilpData; the
                            // second argument is not used.
                            List<Zoo> ZooList = (List<Zoo>)tag;
                            if (ZooList.Count > 1)
                            {
                                CarouselZoos.ShowIndicators = true;
                            }
                            CarouselZoos.ItemsSource = ZooList;
                        });

                    };

                    LoadFilpData(gg, topimg);
                    if (!string.IsNullOrEmpty(product.IsSell.ToString()))
                    {
                        if (!string.IsNullOrEmpty(product.ShopInfoModel.IsClose.ToString()))
                        {
                            if (!string.IsNullOrEmpty(product.RepertoryCount.ToString()))
                            {
                                if (string.IsNullOrEmpty(product.ShopInfoModel.IsClose.ToString()))
                                {
                                    product.ShopInfoModel.IsClose = 0;
                                }
                                // The buy bar is replaced by a "removed" notice when the item is
                                // not on sale, the shop is closed, or stock is negative.
                                if (product.IsSell == 0 || product.ShopInfoModel.IsClose == 1 || product.RepertoryCount < 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Grid_buy.IsVisible = false;
                                        Stack_Daili.IsVisible = true;
                                        btn_Dali.Text = "商品已下架";
                                        btn_Dali.TextColor = Color.FromHex("#363636");
                                    });
                                }
                            }
                        }
                    }

                    // A missing cashback percentage is stored as "0", so later Convert.ToDecimal
                    // calls on it always get a number.
                    if (!product.WdgradeCashbackP1.HasValue)
                    {
                        LoginClass.WdgradeCashbackP1 = "0";
                    }
                    else
                    {
                        LoginClass.WdgradeCashbackP1 = product.WdgradeCashbackP1.ToString();
                    }

                    if (!product.WdgradeCashbackP1.HasValue)
                    {
                        LoginClass.WdgradeCashbackP1 = "0";
                    }
                    else
                    {
                        LoginClass.WdgradeCashbackP1 = product.WdgradeCashbackP1.ToString();
                    }

                    // The member price uses the product-level cashback percentage, with 0 when it
                    // is missing, so with no cashback the member price equals the shop price.
                    Vipproduct = Convert.ToDecimal(product.ShopPrice) * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100);
                    // The red-packet amount is ShopPrice × HongBaobili / 100, rounded to 2 places.
                    // Example: 59.90 at 10% gives 5.99.
                    product.HongBaoMoneny = (Convert.ToDecimal(product.ShopPrice) * (1 - Convert.ToDecimal(LoginClass.HongBaobili) / 100));
                    product.HongBaoMoneny = Math.Round(product.ShopPrice - product.HongBaoMoneny, 2);

                    // Product_Price starts as the unformatted member price. The cart and order
                    // paths overwrite it with a two-decimal value for the right customer type.
                    LoginClass.Product_Price = Vipproduct.ToString();

                    // SuiFei is parsed as a double; text that does not parse counts as 0, and the
                    // tax label shows only for a positive amount.
                    if (!string.IsNullOrWhiteSpace(product.SuiFei))//（taxation 税 ）(affiliate-fee 附属费用)
                    {
                        double sui = 0;
                        try
                        {
                            sui = Convert.ToDouble(product.SuiFei);
                        }
                        catch { sui = 0; }
                        if (sui > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_SuiFei.Text = "税费¥" + product.SuiFei;
                                lbl_SuiFei.IsVisible = true;
                            });
                        }
                    }

                    // count is written inside this posted action. Quantity checks that run before
                    // the action executes still see the old value.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_ProductImg.Source = product.OriginalImage.ToString();
                        lbl_Price.Text = "¥" + product.ShopPrice.ToString("0.00");
                        lbl_Stock.Text = "库存" + product.RepertoryCount.ToString() + "件";
                        lbl_vipprice.Text = "会员价¥" + Vipproduct.ToString("0.00");

                        // This label works in double and reads WdgradeCashbackP1 directly; a
                        // missing value converts to 0, giving the full shop price.
                        lbl_vipproduct.Text = "¥" + (Convert.ToDouble(product.ShopPrice) * (1 - Convert.ToDouble(product.WdgradeCashbackP1) / 100)).ToString("0.00");
                        count = product.RepertoryCount.ToString();
                        lbl_ProductName.Text = product.Name;
                        lbl_ShopPrice.Text = "¥" + product.ShopPrice.ToString();
                        lbl_ShopMarketPrice.Text = "¥" + product.MarketPrice.ToString();
                        lbl_ShopBuyCount.Text = "售出:" + product.BuyCount.ToString();
                        lbl_ShopFeeType.Text = "快递:" + product.FeeDesc.ToString();

                        // With no detail pictures, the web view gets a fixed "no details" HTML
                        // page. Otherwise it loads the mobile detail page for this product id.
                        if (img.Length < 1)
                        {
                            lbl_DetilText.Text = "暂无商品详情";
                            var ww = new HtmlWebViewSource()
                            {
                                Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>"
                            };
                            Web_Detil.Source = ww;
                        }
                        else
                        {
                            Web_Detil.Source = Common.wfxDomain + "appProductDetailNew.aspx?id=" + ProductGuid;
                        }
                    });
                    // These two calls sit inside the try, after the UI update is posted, so both
                    // are skipped when parsing throws.
                    isCollected();
                    LoadSpecificationList();
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("数据获取失败");
                        return;
                    });
                }
            };
            AM.Cancel += (errorData, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品详情数据出错");

                });
            };
            NetHelper.GetStringByUrl(url, AM);
        }


        /// <summary>
        /// Asks the IsLine endpoint whether the price-comparison control Font_VS should show:
        /// IsPrice "0" hides it, "1" shows it. Any other value, a null reply, an error or a cancel
        /// leaves it as it is.
        /// </summary>
        private void isShow()
        {
            var url2 = $"{Common.appDomain}IsLine";
            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (jsonData, jsonEve) =>
            {
                try
                {
                    if (jsonData != null)
                    {
                        JObject JO = NetHelper.LoadTryTwo(jsonData.ToString());
                        if (((JValue)JO["IsPrice"]).Value.ToString().Equals("0"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Font_VS.IsVisible = false;
                            });
                            return;
                        }
                        if (((JValue)JO["IsPrice"]).Value.ToString().Equals("1"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Font_VS.IsVisible = true;
                            });
                            return;
                        }
                    }
                }
                catch
                {
                }
            };
            AM.Cancel += (jsonError, jsonMessage) =>
            {

            };
            NetHelper.GetStringByUrl(url2, AM);
        }


        /// <summary>
        /// 加载产品规格列表
        /// </summary>
        private void LoadSpecificationList()
        {
            // Specifications load only once per page instance; a non-empty list means the chips
            // are already built, and building again would duplicate them.
            if (QueryData.Count > 0)
                return;
            // Fetches the specification groups of this product. On success it builds one title
            // label plus rows of chips per group under Stack_Spec.
            var url = $"{Common.appDomain}SpecificationList1226/{ProductGuid}";
            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (JsonData, Jsonee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // The reply is read as a list of groups under the "SpecificationProudct"
                        // key; an empty list takes the no-specification branch.
                        List<SpecificationProudct> SpecificationModule = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");
                        if (SpecificationModule.Count > 0)
                        {
                            QueryData = SpecificationModule;
                            // A fresh specification set restarts the quantity at 1.
                            LoginClass.Product_Qty = "1";
                            if (QueryData.Count > 0)
                            {
                                foreach (var item in QueryData)
                                {
                                    // Each group adds "请选择<group>," to the style label, the
                                    // spec-name string and the id string. Later taps swap these
                                    // placeholders for chosen values by plain string Replace, so
                                    // all three strings must keep the same order and trailing
                                    // commas.
                                    lbl_Style.Text += "请选择" + item.SpecValueName + ",";
                                    Specvalueid += item.SpecValueName + ",";
                                    specname += "请选择" + item.SpecValueName + ",";
                                    // Group title label, placed above that group's chip rows.
                                    var stack = new Label()
                                    {
                                        Text = item.SpecValueName,
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        LineBreakMode = LineBreakMode.WordWrap,
                                        TextColor = Color.Black,
                                        FontSize = 14,
                                    };

                                    // First chip row of the group, with 10 spacing; wrapped rows
                                    // created below use 5.
                                    var grid = new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        BackgroundColor = Color.Transparent,
                                        Spacing = 10,
                                    };

                                    Stack_Spec.Children.Add(stack);
                                    Stack_Spec.Children.Add(grid);

                                    // The chip width unit is the screen width less 20, divided by
                                    // 26. Example: on a 380-wide screen, (380-20)/26 ≈ 13.85 per
                                    // character.
                                    double PerWidth = (App.ScreenWidth - 20) / 26;
                                    // Sy is the width left in the current row; it starts at the
                                    // full screen width and shrinks by each chip's myWidth.
                                    double TotalWidth = App.ScreenWidth;
                                    double Sy = TotalWidth;


                                    foreach (var item1 in item.Specification)
                                    {
                                        // Only values whose SpecName matches the group name become
                                        // chips in this group.
                                        if (item1.SpecName == item.SpecValueName)
                                        {

                                            // Each chip is a rounded Border wrapping one label.
                                            // iOS uses half the corner radius.
                                            var jc = new Border()
                                            {
                                                HorizontalOptions = LayoutOptions.Fill,
                                                VerticalOptions = LayoutOptions.Fill,
                                                CornerRadius = 30,
                                            };

                                            if (Device.RuntimePlatform.ToString() == "iOS")
                                            {
                                                jc.CornerRadius = 15;
                                            }


                                            string sp = item1.SpecValueName;
                                            // Names longer than 24 characters are cut to 20 plus
                                            // "..", so a chip never asks for more than about 24
                                            // width units.
                                            if (sp.Length > 24)
                                                sp = sp.Substring(0, 20) + "..";


                                            // The label's BindingContext is the value object, so
                                            // the tap handler can find the tapped value from the
                                            // sender.
                                            var jcLabel = new Label()
                                            {
                                                Text = " " + sp + " ",
                                                FontSize = 13,
                                                HorizontalTextAlignment = TextAlignment.Center,
                                                BackgroundColor = Color.White,
                                                LineBreakMode = LineBreakMode.WordWrap,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalTextAlignment = TextAlignment.Center,
                                                BindingContext = item1,
                                                HeightRequest = App.ScreenWidth / 13
                                            };

                                            // Out-of-stock values get grey text and index 1. Both
                                            // mark them as permanently unselectable: the tap
                                            // handler ignores grey chips, and the reset passes
                                            // skip index 1.
                                            if (item1.GoodsStock.Equals(0))
                                            {
                                                item1.tColor = Color.FromHex("#ccc");
                                                item1.index = 1;
                                            }

                                            // Colours are bound, not set, so every later change to
                                            // bColor or tColor on the value object repaints the
                                            // chip.
                                            jcLabel.SetBinding(Label.BackgroundColorProperty, "bColor");
                                            jcLabel.SetBinding(Label.TextColorProperty, "tColor");

                                            jc.Content = jcLabel;
                                            double myWidth = 0;

                                            // A chip is at least 5 units wide; longer text gets
                                            // one unit per character including the two padding
                                            // spaces. For example " Red " (5 chars) gets 5 units,
                                            // and " Large size " (12 chars) gets 12 units, with 10
                                            // more for spacing.
                                            if (jcLabel.Text.Length <= 5)
                                            {
                                                jcLabel.WidthRequest = PerWidth * 5;
                                                myWidth = (PerWidth * 5) + 10;
                                            }
                                            else
                                            {
                                                jcLabel.WidthRequest = (jcLabel.Text.Length) * PerWidth;
                                                myWidth = (jcLabel.Text.Length) * PerWidth + 10;
                                            }
                                            // This greedy wrap adds the chip to the current row if
                                            // it fits in the remaining width Sy. Otherwise it
                                            // starts a new row and retries. It ends because
                                            // myWidth is at most about 24×PerWidth+10, which is
                                            // below the full screen width.
                                            while (true)
                                            {
                                                if (myWidth <= Sy)
                                                {
                                                    grid.Children.Add(jc);
                                                    Sy -= myWidth;
                                                    break;
                                                }
                                                var grid1 = new StackLayout
                                                {
                                                    Orientation = StackOrientation.Horizontal,
                                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    BackgroundColor = Color.Transparent,
                                                    Spacing = 5,
                                                };
                                                Stack_Spec.Children.Add(grid1);
                                                grid = grid1;
                                                Sy = TotalWidth;
                                            }
                                            // Each chip gets its own recognizer, whose handler
                                            // captures nothing from the loop and finds the value
                                            // from the sender's BindingContext.
                                            var tgr = new TapGestureRecognizer();

                                            jcLabel.GestureRecognizers.Add(tgr);

                                            tgr.Tapped += (sender, e) =>
                                            {
                                                // Changing specification resets the quantity to 1,
                                                // because stock for the new combination may be lower
                                                // than the old quantity.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    ety_number.Text = "1";
                                                    LoginClass.Product_Qty = "1";
                                                });



                                                // The sender is the chip label; its BindingContext
                                                // gives the Specification that was tapped.
                                                var list = sender as Label;
                                                var Item = list.BindingContext as Specification;

                                                // Grey (#ccc) text means the value is unavailable,
                                                // either out of stock or excluded by the current
                                                // selection, so the tap does nothing.
                                                if (Item.tColor == Color.FromHex("#ccc"))
                                                {
                                                    return;
                                                }
                                                // These accumulators collect the ids of values still
                                                // selected, used only when the tap deselects a
                                                // value.
                                                string SpecValueid = string.Empty;
                                                string SpecID = string.Empty;
                                                // The tapped value's group is found by name. In that
                                                // group the tapped value toggles and every other
                                                // value is reset, so at most one value per group
                                                // stays orange.
                                                foreach (var cool in QueryData)
                                                {
                                                    if (cool.SpecValueName.Equals(Item.SpecName))
                                                    {
                                                        foreach (var spec in cool.Specification)
                                                        {
                                                            if (spec.SpecValueid.Equals(Item.SpecValueid))
                                                            {
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    // Orange background (#f60) marks the selected value;
                                                                    // tapping a selected value deselects it, which is
                                                                    // handled in the else branch.
                                                                    if (spec.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                                    {
                                                                        spec.tColor = Color.FromHex("#fff");
                                                                        spec.bColor = Color.FromHex("#f60");
                                                                        // On first choice in a group the placeholder is
                                                                        // replaced. Otherwise the previous choice stored in
                                                                        // topTap/topSpcid is replaced, so those two fields
                                                                        // must always hold the last chosen name and id of
                                                                        // the group.
                                                                        if (lbl_Style.Text.Contains("请选择" + spec.SpecName))
                                                                        {
                                                                            lbl_Style.Text = lbl_Style.Text.Replace("请选择" + spec.SpecName, spec.SpecValueName);
                                                                            specname = specname.Replace("请选择" + spec.SpecName, spec.SpecValueName);
                                                                            this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, spec.SpecName, spec.SpecValueid.ToString());
                                                                        }
                                                                        else
                                                                        {
                                                                            lbl_Style.Text = lbl_Style.Text.Replace(cool.topTap, spec.SpecValueName);
                                                                            this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, cool.topSpcid, spec.SpecValueid.ToString());
                                                                            specname = Common.ReplaceListItem(specname, cool.topTap, spec.SpecValueName);
                                                                        }

                                                                        // Nothing is queried if either list became empty
                                                                        // after the replacement.
                                                                        if (string.IsNullOrEmpty(this.Specvalueid))
                                                                        {
                                                                            return;
                                                                        }
                                                                        if (string.IsNullOrEmpty(specname))
                                                                        {
                                                                            return;
                                                                        }
                                                                        // The stock and price query runs before topTap is
                                                                        // updated; the query itself returns early while any
                                                                        // "请选择" remains in the style label.
                                                                        查询库存及价格(specname, this.Specvalueid);
                                                                        cool.topTap = spec.SpecValueName;
                                                                        cool.topSpcid = spec.SpecValueid.ToString();
                                                                        // Asks the server which values become unavailable
                                                                        // given this choice, then greys them out.
                                                                        产品规格点击规则(spec.SpecValueid.ToString(), spec.Specid.ToString(), spec.SpecValueName, "", spec.SpecName);
                                                                        // A value with its own image replaces the main
                                                                        // product picture, and that image goes with the cart
                                                                        // or order line.
                                                                        if (!string.IsNullOrEmpty(spec.Imagepath))
                                                                        {
                                                                            img_ProductImg.Source = spec.Imagepath;

                                                                            LoginClass.Product_img = spec.Imagepath;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Deselection returns the value to the normal grey
                                                                        // background and dark text before the remaining
                                                                        // selections are gathered.
                                                                        spec.tColor = Color.FromHex("#363636");
                                                                        spec.bColor = Color.FromHex("#f7f7f7");
                                                                        //用于判断当规格再次点击时后面规格的选定规则
                                                                        foreach (var jk in this.QueryData)
                                                                        {
                                                                            foreach (var nn in jk.Specification)
                                                                            {
                                                                                // Collects the ids of the values still selected in
                                                                                // every group, joined by commas, so the server can
                                                                                // recompute which combinations stay available after
                                                                                // a deselection.
                                                                                if (nn.bColor == Color.FromHex("#F60"))
                                                                                {
                                                                                    SpecValueid += nn.SpecValueid.ToString() + ",";
                                                                                    SpecID += nn.Specid.ToString() + ",";
                                                                                }
                                                                            }
                                                                        }
                                                                        if (!string.IsNullOrEmpty(SpecValueid))
                                                                        {
                                                                            // The trailing comma is dropped. Example: "12,34,"
                                                                            // becomes "12,34".
                                                                            SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                                                        }
                                                                        if (!string.IsNullOrEmpty(SpecID))
                                                                        {
                                                                            SpecID = SpecID.Substring(0, SpecID.Length - 1);
                                                                        }
                                                                        // Submit is disabled at once on deselection; a later
                                                                        // complete selection and stock reply turn it back
                                                                        // on.
                                                                        Device.BeginInvokeOnMainThread(() =>
                                                                        {
                                                                            btn_Submit.IsEnabled = false;
                                                                            btn_Submit.TextColor = Color.Black;
                                                                        });
                                                                        // Deselecting puts the "请选择<group>" placeholder
                                                                        // back, which keeps submit disabled until the group
                                                                        // is chosen again.
                                                                        lbl_Style.Text = lbl_Style.Text.Replace(cool.topTap, "请选择" + spec.SpecName);
                                                                        // The chosen id slot goes back to the group name and
                                                                        // the name slot goes back to its placeholder,
                                                                        // matching the initial layout built at load.
                                                                        this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, cool.topSpcid, spec.SpecName);
                                                                        specname = Common.ReplaceListItem(specname, cool.topTap, "请选择" + spec.SpecName);
                                                                        // The "disabled" flag tells the rule method this was
                                                                        // a deselection, with the remaining selected ids as
                                                                        // input.
                                                                        产品规格点击规则(SpecValueid, SpecID, "", "disabled", spec.SpecName);



                                                                    }
                                                                });

                                                            }
                                                            else
                                                            {
                                                                // Every other non-grey value in the tapped group is
                                                                // reset, which clears the group's previous orange
                                                                // choice.
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    if (spec.tColor != Color.FromHex("#ccc"))
                                                                    {
                                                                        spec.tColor = Color.FromHex("#363636");
                                                                        spec.bColor = Color.FromHex("#f7f7f7");
                                                                    }
                                                                });

                                                            }
                                                        }
                                                    }
                                                    // Proint marks values that the last availability
                                                    // reply made unavailable. It is cleared for the
                                                    // tapped group so the next reply can set those marks
                                                    // again.
                                                    foreach (var spec in cool.Specification)
                                                    {
                                                        spec.Proint = 0;
                                                    }
                                                }


                                            };
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This branch applies when the product has no specifications: submit
                            // is enabled straight away, without the stock and price query.
                            if (System.Convert.ToInt32(count) > 1)
                            {
                                // With no specifications, submit is enabled only when stock is
                                // above 1; otherwise btn_Submit keeps whatever state it already
                                // had.
                                btn_Submit.IsEnabled = true;
                                LoginClass.Product_Qty = "1";
                                if (立即购买)
                                {
                                    btn_Submit.Text = "立即购买";
                                }
                                else
                                {
                                    btn_Submit.Text = "加入购物车";
                                }
                            }

                        }
                    }
                    catch
                    {
                    }
                });

            };
            // A failed specification request shows a toast, and the buy panel keeps its "请选择"
            // state.
            AM.Cancel += (JsonErrorData, Jsonerror) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("产品规格获取失败");
                });

            };
            NetHelper.GetStringByUrl(url, AM);


        }

        /// <summary>
        /// 查询库存及价格
        /// </summary>
        private void 查询库存及价格(string specname1, string Specvalueid1)
        {
            // No query is made while any group is unchosen, so price and stock change only for
            // complete combinations.
            if (lbl_Style.Text.Contains("请选择"))
            {
                return;
            }

            #region 拼接成格式：衣服款式:衣服款式-简式|图片上传:图片上传-否，可以实现
            // Both inputs end with a trailing comma, which is removed here. Example: "颜色红,尺码L,"
            // becomes "颜色红,尺码L", and the ids "12,34," become "12,34".
            specname1 = specname1.Substring(0, specname1.Length - 1);
            // An empty id list stops the query after the name list is already trimmed.
            if (string.IsNullOrEmpty(Specvalueid1))
            {
                return;
            }
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);
            // The name list and the id list are split at the same commas, and position i in one
            // matches position i in the other.
            string[] sname = specname1.Split(',');//衣服款式,n
            string[] specid = Specvalueid1.Split(',');//衣服款式-简式,图片上传-否
            string str = string.Empty;
            for (int i = 0; i < sname.Length; i++)
            {
                // Pairs each name with the id at the same position into "name,id|...", and the
                // last '|' is then dropped. This assumes both lists have the same length and
                // order, as built by the tap handler.
                if (!string.IsNullOrEmpty(sname[i]) && !string.IsNullOrEmpty(specid[i]))
                {
                    str += sname[i] + "," + specid[i] + "|";
                }
            }
            // The final '|' is dropped. Example: names "颜色红","尺码L" with ids "12","34" give
            // "颜色红,12|尺码L,34".
            str = str.Substring(0, str.Length - 1);//完整拼接格式
            orderSpecvalueData = str;
            orderSpecnam = specname1;
            #endregion

            // The combination is stored in LoginClass, so the cart post and the order page send
            // this exact name list and pairing string.
            LoginClass.SpecificationName = specname1;
            LoginClass.Product_Spec = str;
            // The stock and price endpoint takes the product id plus the pairing string as the
            // Detail parameter.
            var url = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + str;
            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (senders, ee) =>
            {
                try
                {
                    var JO = NetHelper.LoadTryTwo(senders.ToString());

                    // The reply's "Specification" object holds the combination's GoodsStock and
                    // GoodsPrice.
                    SpecificationProudct_New specNew = JsonConvert.DeserializeObject<SpecificationProudct_New>(JO["Specification"].ToString());


                    if (specNew != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // count now follows the combination's stock, so every later quantity
                            // check uses it.
                            count = specNew.GoodsStock.ToString();

                            // A zero price for the combination means there is no price of its own,
                            // so the base shop price is used and the member price and red-packet
                            // amount are worked out from it.
                            if (specNew.GoodsPrice.Equals(decimal.Zero))
                            {
                                ShopMoneny = product.ShopPrice;
                                Vipproduct = Convert.ToDecimal(product.ShopPrice) * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100);
                                lbl_Price.Text = "¥" + ShopMoneny.ToString("0.00");
                                // The member price label is rebuilt from the base price here, in
                                // the same way as in LoadProduct.
                                lbl_vipprice.Text = "会员价:¥" + (ShopMoneny * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100)).ToString("0.00");
                                product.HongBaoMoneny = (Convert.ToDecimal(ShopMoneny) * (1 - Convert.ToDecimal(LoginClass.HongBaobili) / 100));
                                product.HongBaoMoneny = Math.Round(ShopMoneny - product.HongBaoMoneny, 2);
                            }
                            else
                            {
                                // The member price is the price reduced by the cashback
                                // percentage. Example: price 100 with WdgradeCashbackP1 = 15 gives
                                // 100 × (1 − 15/100) = 85.00.
                                decimal Vipproducts = Convert.ToDecimal(specNew.GoodsPrice.ToString()) * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100);
                                // The red-packet amount is price × HongBaobili / 100, rounded to 2
                                // places. It is computed as the price minus the discounted price;
                                // 100 at 8% gives 8.00.
                                product.HongBaoMoneny = (Convert.ToDecimal(specNew.GoodsPrice) * (1 - Convert.ToDecimal(LoginClass.HongBaobili) / 100));
                                product.HongBaoMoneny = Math.Round(specNew.GoodsPrice - product.HongBaoMoneny, 2);
                                lbl_vipprice.Text = "会员价:¥" + Vipproducts.ToString("0.00");
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");
                                ShopMoneny = specNew.GoodsPrice;
                                Vipproduct = Vipproducts;
                            }

                            // The hidden stock label gets the raw stock number, while the visible
                            // one gets the formatted text.
                            lbl_Stock.Text = "库存" + specNew.GoodsStock.ToString() + "件";
                            var cr = specNew.GoodsStock;
                            lbl_Stock_Hid.Text = cr.ToString();
                            // Zero stock for the chosen combination disables submit and restores
                            // prices from the stored product price; count already holds the new
                            // stock, so quantity checks fail too.
                            if (cr < 1)
                            {
                                // With no stock, submit stays disabled and is relabelled, and the
                                // prices fall back to the stored Product_Price.
                                btn_Submit.IsEnabled = false;
                                btn_Submit.Text = "商品已下架";
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                lbl_vipprice.Text = "会员价:¥" + (Convert.ToDouble(LoginClass.Product_Price) * (1 - Convert.ToDouble(LoginClass.WdgradeCashbackP1) / 100)).ToString("0.00");

                                product.HongBaoMoneny = (Convert.ToDecimal(ShopMoneny) * (1 - Convert.ToDecimal(LoginClass.HongBaobili) / 100));
                                product.HongBaoMoneny = Math.Round(ShopMoneny - product.HongBaoMoneny, 2);
                                return;
                            }
                            // A combination in stock re-enables submit with white text and
                            // restarts the quantity at 1.
                            btn_Submit.IsEnabled = true;
                            btn_Submit.TextColor = Color.White;
                            LoginClass.Product_Qty = "1";
                            if (立即购买)
                            {
                                btn_Submit.Text = "立即购买";
                            }
                            else
                            {
                                btn_Submit.Text = "加入购物车";
                            }
                        });
                    }
                    else
                    {
                        // A null combination is shown as unavailable: submit is disabled and the
                        // stock reads 0.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_Submit.IsEnabled = false;
                            btn_Submit.Text = "商品已下架";
                            btn_Submit.TextColor = Color.Black;
                            lbl_Stock.Text = "库存:0件";
                            lbl_Price.Text = "¥" + LoginClass.Product_Price;
                            lbl_vipprice.Text = "会员价:¥" + (ShopMoneny * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100)).ToString("0.00");
                        });
                    }


                }
                catch
                {
                }

            };
            // A failed request only shows a toast; the stock, price and submit state are left
            // unchanged.
            AM.Cancel += (error, tage) =>
            {
                ihud.Show_Toast("当前网络不可用");
            };
            NetHelper.GetStringByUrl(url, AM);
        }
        /// <summary>
        /// 产品规格点击规则
        /// </summary>
        /// <param name="specname"></param>
        /// <param name="specid"></param>
        private void 产品规格点击规则(string specname, string specid, string name, string disabled, string 大类)
        {
            // With an empty id list, no request is made: every value that is not selected and not
            // out of stock is reset locally.
            if (string.IsNullOrEmpty(specname))
            {
                foreach (var copy in QueryData)
                {
                    foreach (var copy1 in copy.Specification)
                    {
                        if (copy1.bColor != Color.FromHex("f60") && copy1.index != 1)
                        {
                            copy1.tColor = Color.FromHex("#363636");
                            copy1.bColor = Color.FromHex("#f7f7f7");
                        }
                    }
                }

                return;
            }
            // '+' in names is swapped for 'ℰ' before going into the query string, since a raw '+'
            // in a URL query is read as a space.
            if (specname.Contains("+"))
            {
                specname = specname.Replace('+', 'ℰ');
            }
            if (name.Contains("+"))
            {
                name = name.Replace('+', 'ℰ');
            }
            // The query carries the product id, the selected value ids, their group ids and the
            // tapped value's name.
            var url = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid + "&specname=" + specname + "&specid=" + specid + "&name=" + name;
            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (JsonData, Jsonee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {

                        // The reply lists the values to grey out, each naming its group in
                        // SpecName.
                        List<Specification> QueryData1 = NetHelper.LoadTry<Specification>(JsonData, "SpecificationProudct");
                        foreach (var copy in QueryData)
                        {
                            // Values in groups other than the tapped one are reset to normal,
                            // unless they are out of stock (index 1), marked unavailable (Proint
                            // 1) or selected (orange).
                            if (!copy.SpecValueName.Equals(大类))
                            {
                                foreach (var copy1 in copy.Specification)
                                {
                                    if (copy1.index != 1 && copy1.Proint != 1)
                                    {
                                        if (copy1.bColor != Color.FromHex("#f60"))
                                        {
                                            copy1.tColor = Color.FromHex("#363636");
                                            copy1.bColor = Color.FromHex("#f7f7f7");
                                        }
                                    }

                                }
                            }
                        }
                        // "disabled" means this call follows a deselection; the else branch
                        // handles a new selection. Both grey out the values the server returns for
                        // each group.
                        if (disabled.Equals("disabled"))
                        {
                            // A value named in the reply is greyed and marked with Proint 1. The
                            // other values in that group are reset unless they are out of stock,
                            // already marked, or selected.
                            if (QueryData1.Count > 0)
                            {
                                foreach (var cool2 in QueryData1)
                                {
                                    foreach (var cool in QueryData)
                                    {
                                        if (cool2.SpecName.Equals(cool.SpecValueName))
                                        {
                                            foreach (var cool1 in cool.Specification)
                                            {
                                                if (cool2.SpecValueid.Equals(cool1.SpecValueid))
                                                {
                                                    cool1.tColor = Color.FromHex("#ccc");
                                                    cool1.bColor = Color.FromHex("#f7f7f7");
                                                    cool1.Proint = 1;
                                                }
                                                else
                                                {
                                                    if (cool1.index != 1 && cool1.Proint != 1)
                                                    {
                                                        if (cool1.bColor != Color.FromHex("#f60"))
                                                        {
                                                            cool1.tColor = Color.FromHex("#363636");
                                                            cool1.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An empty reply after deselection resets every value that is not
                                // selected, not out of stock and not already greyed.
                                foreach (var cool in QueryData)
                                {
                                    foreach (var cool1 in cool.Specification)
                                    {
                                        if (cool1.bColor != Color.FromHex("#f60") && cool1.index != 1 && cool1.tColor != Color.FromHex("#ccc"))
                                        {
                                            cool1.tColor = Color.FromHex("#363636");
                                            cool1.bColor = Color.FromHex("#f7f7f7");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // After a new selection, values named in the reply are greyed and
                            // marked in the same way as in the deselection branch.
                            if (QueryData1.Count > 0)
                            {
                                foreach (var cool2 in QueryData1)
                                {
                                    foreach (var cool in QueryData)
                                    {
                                        if (cool2.SpecName.Equals(cool.SpecValueName))
                                        {
                                            foreach (var cool1 in cool.Specification)
                                            {
                                                if (cool2.SpecValueid.Equals(cool1.SpecValueid))
                                                {
                                                    cool1.tColor = Color.FromHex("#ccc");
                                                    cool1.bColor = Color.FromHex("#f7f7f7");
                                                    cool1.Proint = 1;
                                                }
                                                else
                                                {
                                                    if (cool1.index != 1 && cool1.Proint != 1)
                                                    {
                                                        if (cool1.bColor != Color.FromHex("#f60"))
                                                        {
                                                            cool1.tColor = Color.FromHex("#363636");
                                                            cool1.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (var cool in QueryData)
                                {
                                    var zj = cool.Specification.Where(a => a.bColor == Color.FromHex("#f60")).ToList();
                                    if (zj.Count > 0)
                                    {
                                        foreach (var cool1 in cool.Specification)
                                        {
                                            foreach (var ooo in zj)
                                            {
                                                if (cool1.SpecName == ooo.SpecName)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    if (cool1.index != 1)
                                                    {
                                                        cool1.tColor = Color.FromHex("#363636");
                                                        cool1.bColor = Color.FromHex("#f7f7f7");
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                });
            };
            AM.Cancel += (ErrorData, Error) =>
            {
            };
            NetHelper.GetStringByUrl(url, AM);



        }
        /// <summary>
        /// 判断是否收藏
        /// </summary>
        public void isCollected()
        {
            // Only runs for a logged-in user. The reply is checked for the substring "true", which
            // sets the favourited colour and "已收藏"; any other reply sets the plain state.
            if (LoginClass.IsLogin)
            {
                AsyncMsg AM = new AsyncMsg();
                // The check is keyed by product id and member id.
                string URL = Common.appDomain + "collectcheck/?ProductGuid=" + ProductGuid + "&MemLoginID=" + LoginClass.Login_MemLoginID;
                AM.Completion += (senders, ee) =>
                {
                    try
                    {
                        if (senders.ToString().Contains("true"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                img_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.Text = "已收藏";
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                img_Collect.TextColor = Color.FromHex("#9d9d9d");
                                lbl_Collect.TextColor = Color.FromHex("#9d9d9d");
                                lbl_Collect.Text = "收藏";
                            });
                        }
                    }
                    catch
                    {
                    }
                };
                NetHelper.GetStringByUrl(URL, AM);
            }
        }
        /// <summary>
        /// 取消收藏
        /// </summary>
        public void CancelCollected()
        {
            // Removes the favourite through mycollect/delete. A success reply is JSON whose
            // "return" field is "200", which restores the plain colours and lowers the local
            // favourites count.
            if (!iscCollect)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络较慢请稍后");
                });
                return;
            }
            // Blocks another favourite request until this one finishes. Every reply or cancel path
            // sets the flag back, except when parsing throws.
            iscCollect = false;
            AsyncMsg AM = new AsyncMsg();
            string URL = Common.appDomain + "mycollect/delete/?Guid=" + ProductGuid + "&memLoginID=" + LoginClass.Login_MemLoginID;
            AM.Completion += (senders, ee) =>
            {
                try
                {
                    var JO = NetHelper.LoadTryTwo(senders.ToString());
                    // An empty reply or any "return" other than "200" shows the failure message.
                    if (!string.IsNullOrEmpty(senders.ToString()) && ((JValue)JO["return"]).Value.ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("取消收藏成功");
                            img_Collect.TextColor = Color.FromHex("#9d9d9d");
                            // The favourites count is kept locally: one less after removal and one
                            // more after adding.
                            LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) - 1).ToString();
                            lbl_Collect.TextColor = Color.FromHex("#9d9d9d");
                            lbl_Collect.Text = "收藏";
                        });
                        iscCollect = true;
                        ihud.Dismiss();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("取消收藏失败");
                        });
                        iscCollect = true;
                    }
                    // The HUD is dismissed after either outcome.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                    });
                    iscCollect = true;
                }
                catch
                {
                }
            };
            AM.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("取消收藏失败");
                });
                iscCollect = true;
            };
            NetHelper.GetStringByUrl(URL, AM);
        }
        /// <summary>
        /// 加入收藏
        /// </summary>
        public void JoinCollected()
        {
            // Adds the favourite through the collect endpoint. A "return" of "202" marks it
            // favourited and raises the local count; "300" shows a failure; any other code only
            // dismisses the HUD.
            if (!iscCollect)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络较慢请稍后");
                });
                return;
            }
            iscCollect = false;
            AsyncMsg AM = new AsyncMsg();
            // The shop member id and shop name come from the LoginClass fields filled by
            // LoadProduct, so adding a favourite depends on that load having finished.
            string URL = Common.appDomain + "collect/?productGuid=" + ProductGuid + "&sellLoginid=" + LoginClass.ShopMemLoginID + "&shopname=" + LoginClass.ShopName + "&MemLoginID=" + LoginClass.Login_MemLoginID;
            AM.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        var JO = NetHelper.LoadTryTwo(senders.ToString());
                        if (((JValue)JO["return"]).Value.ToString().Equals("202"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("收藏成功");
                                img_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.Text = "已收藏";
                                iscCollect = true;
                                // An empty local count is treated as "0" before adding one.
                                if (string.IsNullOrEmpty(LoginClass.Login_CollectProductCount))
                                {
                                    LoginClass.Login_CollectProductCount = "0";
                                }
                                LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) + 1).ToString();
                            });
                            ihud.Dismiss();
                        }
                        if (((JValue)JO["return"]).Value.ToString().Equals("300"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("收藏失败");
                            });
                            iscCollect = true;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();
                        });
                        iscCollect = true;
                    }
                    catch
                    {
                    }
                });
            };
            AM.Cancel += (errordata, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("收藏失败");
                });
                iscCollect = true;
            };
            NetHelper.GetStringByUrl(URL, AM);
        }


        /// <summary>
        /// 加载红包获得比例
        /// </summary>
        public void loadHongbao()
        {
            // Runs on every appearance and reads the current member's remaining red-packet balance
            // into LoginClass.myhaobao.
            string url = Common.appDomain + "GetHongBaoByMemloginID//?memloginid=" + LoginClass.Login_MemLoginID;

            AsyncMsg AM = new AsyncMsg();
            AM.Completion += (jsonData, jsonEve) =>
            {
                // A reply that does not parse leaves JO null, and the balance is set to 0.
                JObject JO = NetHelper.LoadTryTwo(jsonData.ToString());
                if (JO == null)
                {
                    LoginClass.myhaobao = 0;
                    return;
                }
                // The surplus red-packet balance comes from a JSON string inside the "Data" field,
                // which is parsed a second time; any result other than 200 sets it to 0.
                if (((JValue)JO["result"]).Value.ToString().Equals("200"))
                {
                    // The inner JSON's "Surplus" value becomes the decimal balance.
                    var myhongbao = NetHelper.LoadTryTwo(((JValue)JO["Data"]).Value.ToString());
                    LoginClass.myhaobao = Convert.ToDecimal(((JValue)myhongbao["Surplus"]).Value.ToString());
                }
                else
                {
                    LoginClass.myhaobao = 0;
                }
            };
            NetHelper.GetStringByUrl(url, AM);
        }
        #region 获得产品详细图片的具体集合及Json


        /// <summary>
        /// Loads the product main image.
        /// </summary>
        public void LoadFilpData(AsyncMsg am, string topImage)
        {
            // Splits the comma-separated main image list into carousel items and hands them to
            // am's completion. An empty list shows a toast and delivers nothing, so the carousel
            // keeps its empty source.
            List<Zoo> ZooList = new List<Zoo>();
            if (string.IsNullOrEmpty(topImage))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品无主图");
                });
                return;
            }
            // Main images are a comma-separated URL list, with one carousel item per entry;
            // indicators show only for more than one image.
            string[] imageString = topImage.Split(',');
            int imageMax = imageString.Count();
            for (int i = 0; i < imageMax; i++)
            {
                var s = imageString[i];
                ZooList.Add(new Zoo { ImageUrl = s, Name = "" });
            }
            // With a null am, the list is built but not delivered.
            if (am != null)
            {
                // The list is the completion tag and the raw image string is the second argument;
                // LoadProduct's handler reads only the list.
                am.OnCompletion(ZooList, topImage);
            }
        }

        #endregion

        /// <summary>
        /// Handles the close button, the share button and the two tabs that switch between the
        /// native detail view and the web detail view.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            // If the web detail view is showing, close returns to the native view and resets
            // IsShowWeb so scrolling can open it again. Otherwise the page closes.
            if (sender.Equals(img_Close))
            {
                if (Web_Detil.IsVisible)
                {
                    IsShowWeb = true;

                    await lbl_ShopLine.TranslateTo(0, 0, 300);
                    Scroll_Details.IsVisible = true;
                    Web_Detil.IsVisible = false;
                }
                else
                {
                    ViewHelper.ClosePage();
                }
            }
            else if (sender.Equals(lbl_fengxian))
            {

                // The share sheet is moved down out of view first, then slid up, so it always
                // animates in from the same place.
                await st_fenxiang.TranslateTo(0, 200, 250);
                this.st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_ShopDetil))
            {
                // The detail tab moves the underline to the right and swaps the native view for
                // the web view.
                await lbl_ShopLine.TranslateTo(60, 0, 300);
                Scroll_Details.IsVisible = false;
                Web_Detil.IsVisible = true;

                // With no detail pictures, or before they have loaded, the web view gets the "no
                // details" HTML page.
                if (img == null || img.Length < 1)
                {
                    var ww = new HtmlWebViewSource()
                    {
                        Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>"
                    };
                    Web_Detil.Source = ww;
                }
            }
            else if (sender.Equals(Stack_ShopName))
            {
                // The product tab moves the underline back and restores the native view, re-arming
                // the scroll trigger.
                IsShowWeb = true;

                await lbl_ShopLine.TranslateTo(0, 0, 300);
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
            else if (sender.Equals(Font_VS))
            {
                // Opens an external product page in ActivityPage, built from the product's
                // ProductNum.
                var item = new ActivityPage();
                var url = new Uri("https://detail.tmall.com/item.htm?id=" + this.product.ProductNum);
                item.WebSource = url.ToString();
                ViewHelper.OpenPage(item, false, false);
            }
        }


        /// <summary>
        /// Both web view events run the same return-to-native logic, so a '#' URL triggers it from
        /// whichever event fires, and IsShowWeb is reset so scrolling can reopen the web view.
        /// </summary>
        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // A URL with '#' in the detail web view is taken as the signal to go back to the
            // native detail view.
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(Scroll_Details.TranslateTo(0, 0, 500),
                        Web_Detil.TranslateTo(0, 0, 600),
                        lbl_ShopLine.TranslateTo(0, 0, 300)
                        );
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }

        /// <summary>
        /// Same return-to-native logic as WebView_Navigated, run while the navigation is starting.
        /// </summary>
        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(Scroll_Details.TranslateTo(0, 0, 500),
                        Web_Detil.TranslateTo(0, 0, 600),
                        lbl_ShopLine.TranslateTo(0, 0, 300)
                        );
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
    }
}
