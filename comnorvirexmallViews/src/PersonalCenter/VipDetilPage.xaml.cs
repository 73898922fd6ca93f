/*
 * Shows one product for the member gift-bag flow and lets the user pick specifications, set a
 * quantity and add it to the bag. On its first appearance, OnAppearing points the web view at the
 * product detail page and calls LoadProduct, which fills the labels and carousel and then calls
 * LoadSpecificationList to build tappable specification chips. Each chip tap rewrites the comma
 * lists specname and Specvalueid through ReplaceGroupPart, asks 查询库存及价格 for the stock and price of
 * the full selection, and asks 产品规格点击规则 which other values to grey out. btn_FreeGifts_Clicked
 * posts the selection to AddVipCart and, on success, updates the bag total kept in the static
 * LoginClass. The other handlers run the share panel, the quantity stepper and the switch between
 * the native scroll view and the web details view.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.CommonView;
using com.norvirex.mall.Views.OrderDetail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zoo = com.norvirex.mall.Views.PinTuan.Zoo;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class VipDetilPage : ContentPage
    {
        /// <summary>
        /// Backing list for QueryData. The getter creates an empty list on first read, so QueryData
        /// is never null and LoadSpecificationList can use Count &gt; 0 to tell that the chips were
        /// already built.
        /// </summary>
        List<SpecificationProudct> _QueryData;
        /// <summary>
        /// True until the first OnAppearing has started the product load, so coming back to this
        /// page from another page does not reload the product or reset the web view.
        /// </summary>
        bool IsFrist = true;
        /// <summary>
        /// Set to false on iOS in OnAppearing; while false, the Stack_HY and Stack_KJ share targets
        /// show a toast instead of sharing.
        /// </summary>
        bool LoadLocker = true;
        /// <summary>
        /// Guards the scroll-to-web switch in Scroll_Details_Scrolled so it fires once per approach
        /// to the bottom; every path back to the native view sets it to true again.
        /// </summary>
        bool IsShowWeb = true;
        /// <summary>
        /// Stock of the product, or of the chosen specification combination, kept as text. The
        /// stepper, TextChanged and add handlers read it with Convert.ToInt32, which gives 0 for a
        /// null string, so before the product loads every quantity counts as over stock.
        /// </summary>
        string count { get; set; }
        /// <summary>
        /// Small image URL of the product, used as the image argument of every share call.
        /// </summary>
        string Orimg { get; set; }
        /// <summary>
        /// Set in LoadProduct to the shop price reduced by the WdgradeCashbackP1 percentage.
        /// </summary>
        decimal Vipproduct { get; set; }
        /// <summary>
        /// Unit price used for the bag total: the product price after loading, replaced by the
        /// specification price in 查询库存及价格 when that price is not zero.
        /// </summary>
        decimal ShopMoneny { get; set; }
        /// <summary>
        /// Product price from the detail response, kept so a specification whose price is 0 can
        /// fall back to it.
        /// </summary>
        decimal ProductPrice { get; set; }
        /// <summary>
        /// Together with orderSpecvalueData, the last complete selection written by 查询库存及价格: the
        /// value names, and the name,ID pairs joined by '|'.
        /// </summary>
        string orderSpecnam = string.Empty;
        string orderSpecvalueData = string.Empty;
        /// <summary>
        /// Comma list with one part per specification group plus an empty last part. Each part
        /// holds the group name until a value is picked, then the chosen SpecValueid. It runs in
        /// parallel with specname, whose parts hold 请选择 plus the group name, or the chosen value
        /// name.
        /// </summary>
        string Specvalueid { get; set; }
        /// <summary>
        /// Must be set before the page first appears: OnAppearing, LoadProduct, both specification
        /// requests, the view report and the share links all build their URLs from it.
        /// </summary>
        public string ProductGuid = string.Empty;
        string specname { get; set; }
        /// <summary>
        /// Image URLs pulled from the product's HTML description in LoadProduct, null until then.
        /// An empty array makes the details tab show placeholder HTML, and the scroll handler
        /// switches to the web view only when it holds at least one URL.
        /// </summary>
        string[] img { get; set; }
        public List<SpecificationProudct> QueryData
        {
            get
            {
                if (this._QueryData == null)
                {
                    this._QueryData = new List<SpecificationProudct>();
                }
                return this._QueryData;
            }
            set
            {
                this._QueryData = value;
            }
        }
        /// <summary>
        /// One recognizer shared by the close buttons, the share targets, the overlay and both
        /// stepper buttons; Tgr_Tapped tells them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Platform services are resolved once per page from DependencyService; ihud shows every
        /// toast, success and error message on the page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        Page1 page1 = new Page1();
        /// <summary>
        /// When Common.IsIphoneX() is true, adds 35 units of top padding and 15 of bottom padding.
        /// It then hides the navigation bar and wires the shared recognizer, the scroll handler and
        /// the quantity entry handler. Loading waits for OnAppearing.
        /// </summary>
        public VipDetilPage()
        {

            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;
            img_Share_Close.GestureRecognizers.Add(tgr);
            img_Buy_Close.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            Img_lx.GestureRecognizers.Add(tgr);
            img_addnumber.GestureRecognizers.Add(tgr);
            img_clearnumber.GestureRecognizers.Add(tgr);
            img_taobao.GestureRecognizers.Add(tgr);
            Scroll_Details.Scrolled += Scroll_Details_Scrolled;
            ety_number.TextChanged += Ety_number_TextChanged;
        }
        /// <summary>
        /// Checks each edit of the quantity entry against stock and stores an accepted value in
        /// LoginClass.Product_Qty. Empty or non-numeric text makes Convert.ToInt32 throw, and then
        /// only a toast appears and Product_Qty keeps its old value. Writing a corrected value into
        /// ety_number raises this handler again, and it then accepts that value.
        /// </summary>
        private void Ety_number_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Zero or a negative number is reset to 1 on the main thread.
                if (Convert.ToInt32(ety_number.Text) <= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，我们没有那么少的商品");
                        ety_number.Text = "1";
                    });
                    return;
                }
                else if (Convert.ToInt32(ety_number.Text) > Convert.ToInt32(count))
                {
                    // Above stock, the entry is clamped to the stock count; for example, stock 5
                    // and input 8 become 5. With stock 0 the text stays as typed and only the
                    // toast appears.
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
                else if (Convert.ToInt32(ety_number.Text) < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，您不要这件商品吗");
                        ety_number.Text = "1";
                    });
                    return;
                }
                // Reached only when the value lies between 1 and the stock count, so Product_Qty
                // holds an accepted quantity at this point.
                LoginClass.Product_Qty = ety_number.Text.ToString().Trim();
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请认真输入");
                });
            }
        }

        /// <summary>
        /// Opens a fixed address through Device.OpenUri; any exception while opening it is
        /// swallowed.
        /// </summary>
        private void Btn_Service_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("http://p2.qiao.baidu.com/im/index?siteid=YOUR_SITE_ID&ucid=YOUR_UCID&siteidstr=YOUR_SITE_ID_STR&mainid=YOUR_MAIN_ID&csNameType=2&csName=&qq-pf-to=pcqq.c2c"));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Single handler for the shared recognizer; each branch matches one registered view by
        /// reference. The four share branches build the same product link from wfxDomain and
        /// ProductGuid, with CommendPeople set to the logged-in member ID, and pass Orimg as the
        /// image.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            //控件点击
            if (sender.Equals(img_Share_Close))
            {
                // Hides the overlay first, then slides the share panel down 200 units over 250 ms
                // and hides it only after the slide ends.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    st_black.IsVisible = false;
                    await st_fenxiang.TranslateTo(0, 200, 250);
                    st_fenxiang.IsVisible = false;

                });
            }
            else if (sender.Equals(img_Buy_Close))
            {
                // Closing the buy panel also hides the dimming overlay st_black.
                Stack_Buy.IsVisible = false;
                this.st_black.IsVisible = false;
            }
            else if (sender.Equals(Stack_WXF))
            {
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID + "";
                // The two iwx.shareWebPage calls differ in the target string, "Chat" or "Friends",
                // and in which argument carries the product name.
                iwx.shareWebPage(url, "好物集市", LoginClass.Product_Name, "Chat", Orimg);

            }
            else if (sender.Equals(Stack_WXQ))
            {
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID + "";
                iwx.shareWebPage(url, LoginClass.Product_Name, "", "Friends", Orimg);

            }
            else if (sender.Equals(Stack_HY))
            {
                // LoadLocker is false on iOS, so these two share targets only show a toast there.
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID + "";
                iqq.QQShare(url, "好物集市", LoginClass.Product_Name, Orimg, "hy");
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (!LoadLocker)
                {
                    ihud.Show_Toast("正在开通敬请期待");
                    return;
                }
                string url = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID + "";
                iqq.QQShare(url, "好物集市", LoginClass.Product_Name, Orimg, "kj");
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the overlay closes the share panel and the buy panel at the same time.
                this.st_black.IsVisible = false;
                this.st_fenxiang.IsVisible = false;
                Stack_Buy.IsVisible = false;
            }
            else if (sender.Equals(Img_lx))
            {
                ViewHelper.OpenPage(new ServicePage(), false, false);
            }
            else if (sender.Equals(img_addnumber))
            {
                //库存判断
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    // An empty entry becomes 1 and unknown stock becomes "0" so that the parse and
                    // comparison below have values to work with.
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
                // Increments only while the shown quantity is below stock. The new value comes
                // from LoginClass.Product_Qty, not from the entry. For example, stock 3, entry 2
                // and Product_Qty "2" give "3". Writing the value back to ety_number runs
                // Ety_number_TextChanged, which checks it again.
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
                    // At or above stock, the plus button is greyed and the quantity does not
                    // change.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_addnumber.TextColor = Color.FromHex("#e4e4e4");
                        ihud.Show_Toast("亲，库存不够哦");
                    });

                    return;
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
                // Decrements only while the entry is above 1, so 3 becomes 2. At 1, the minus
                // button is greyed and a toast shows instead. As with the plus button, the new
                // value is derived from Product_Qty.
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
                    // After a decrement the quantity is below its previous value, so the plus
                    // button gets its active color back.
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
                // Opens ActivityPage on an external item page whose id is LoginClass.ProductNum,
                // which LoadProduct fills.
                ActivityPage page = new ActivityPage();
                Uri Webs=new Uri("https://detail.tmall.com/item.htm?id=" + LoginClass.ProductNum);
                page.WebSource = Webs.ToString();
                ViewHelper.OpenPage(page, false, false);
            }
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance and first refreshes the bag total and item count from
            // LoginClass, which btn_FreeGifts_Clicked updates. The product load and the benefit
            // banner run only on the first appearance, guarded by IsFrist.
            base.OnAppearing();
            Span_Buyprice.Text = LoginClass.BuyPrice.ToString("0.00");
            Span_Number.Text = LoginClass.ShopNumber.ToString();
            var platform = Device.RuntimePlatform as string;
            // On iOS the Stack_HY and Stack_KJ share targets are disabled through LoadLocker, and
            // their labels are greyed.
            if (platform == "iOS")
            {
                LoadLocker = false;
                lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
            }
            if (IsFrist)
            {
                // The web view is sized to the whole screen and loaded with the product detail
                // page right away. LoadProduct may later replace its source with placeholder HTML
                // when the description has no images.
                string url = Common.wfxDomain + "appProductDetailNew.aspx?id=" + ProductGuid + "";
                Web_Detil.WidthRequest = App.ScreenWidth;
                Web_Detil.HeightRequest = App.ScreenHeight;
                Web_Detil.Source = url;
                //加载商品详情
                LoadProduct();
                IsFrist = false;
                //设置图片宽高
                img_ProductShop.HeightRequest = App.ScreenWidth * 0.29;
                // The banner appears only for a logged-in user whose Login_isWDStore is non-zero
                // and whose IsPayVip and IsComfirmVip are not "0". IsLine and IsComfirmMoney
                // choose its text. The first two texts contain 点击, which makes
                // TapGestureRecognizer_Tapped_1 open VIPShopList; the third does not.
                if (LoginClass.IsLogin && LoginClass.Login_isWDStore != 0 && LoginClass.IsPayVip != "0" && LoginClass.IsComfirmVip != "0")
                {
                    if (LoginClass.IsLine.Equals("0"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Stack_Shop.IsVisible = true;
                            this.lbl_NoShopText.Text = "您免费送商品额度已用完，点击查看";
                        });
                    }
                    else
                    {
                        if (LoginClass.IsComfirmMoney > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.Stack_Shop.IsVisible = true;
                                this.lbl_NoShopText.Text = "您当前节日福利已用完，点击查看";
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.Stack_Shop.IsVisible = true;
                                this.lbl_NoShopText.Text = "您当前暂无节日福利,敬请期待下个节日福利";
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reports a product view to OpenProduct with a per-install ID, the product and the given
        /// state. The ID is read from Settings.guid, or created once with Guid.NewGuid and saved
        /// there so later reports reuse it. Every response handler only queues an empty action, so
        /// the result and any failure have no visible effect.
        /// </summary>
        void 记录商品详情(int state)
        {
            string Guids = string.Empty;
            if (!string.IsNullOrEmpty(Settings.guid))
            {
                Guids = Settings.guid;
            }
            else
            {
                string ID = System.Guid.NewGuid().ToString();
                Guids = ID;
                Settings.guid = ID;
            }
            string OPurl = Common.appDomain + "OpenProduct/?id=" + Guids + "&produgtguid=" + ProductGuid + "&state=" + state + "";
            #region 发送数据
            AsyncMsg sae = new AsyncMsg();
            sae.Completion += (jsonData, e) =>
            {
                try
                {
                    if (string.IsNullOrEmpty(jsonData.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {

                        });
                    }
                    else
                    {
                        if (!(jsonData.ToString()).Contains("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                            });
                        }
                    }
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                    });
                }
            };
            sae.Cancel += (jsonerror, errordata) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                });
            };
            // The request is started without waiting; this method returns before any response.
            NetHelper.GetStringByUrl(OPurl, sae);
            #endregion
        }
        protected override void OnDisappearing()
        {
            // Dismisses any HUD still shown by this page when it leaves the screen.
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// Fetches product/{ProductGuid}. The completion first clears the product fields in
        /// LoginClass, so nothing from a previously viewed product remains if parsing fails. It
        /// then queues the parse on the main thread and requests the specifications. A network
        /// failure only shows a toast.
        /// </summary>
        void LoadProduct()
        {
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "product/" + ProductGuid;
            am.Completion += (senders, ee) =>
            {
                LoginClass.Product_Guid = string.Empty;
                LoginClass.Product_Qty = string.Empty;
                LoginClass.Product_Price = string.Empty;
                LoginClass.SpecificationName = string.Empty;
                LoginClass.Product_Spec = string.Empty;
                LoginClass.Product_img = string.Empty;
                try
                {

                    #region 商品详情
                    // Parsing and control updates happen on the main thread. An exception inside
                    // this block is raised there and caught by the block's own try.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                        // If jo is null or has no ProductInfo, the ToString call throws and the
                        // catch at the end of this block shows the failure toast.
                        JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                        Product pr_tab = JsonConvert.DeserializeObject<Product>(jo["ProductInfo"].ToString());
                        string Multimages = pr_tab.MultiImages;
                        AsyncMsg amData = new AsyncMsg();
                        // The values copied into LoginClass are read later by the add-to-bag body,
                        // the share calls and the external item link; Product_Qty starts at 1.
                        LoginClass.Product_Guid = pr_tab.Guid.ToString();
                        LoginClass.Product_img = pr_tab.SmallImage.ToString();
                        LoginClass.Product_Name = pr_tab.Name;
                        LoginClass.ShopMemLoginID = pr_tab.MemLoginID;
                        LoginClass.ShopName = pr_tab.ShopName;
                        LoginClass.Product_Qty = "1";
                        LoginClass.ProductNum = pr_tab.ProductNum;
                        LoginClass.StoreID = pr_tab.ShopID.ToString();
                        Orimg = pr_tab.SmallImage.ToString();
                        ShopMoneny = pr_tab.ShopPrice;
                        ProductPrice = pr_tab.ShopPrice;
                        // The carousel handler receives the List<Zoo> built by LoadFilpData. It
                        // makes the carousel as tall as the screen is wide and shows page
                        // indicators only when there is more than one image.
                        amData.Completion += (tag, e) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                grid_CarouselView.HeightRequest = App.ScreenWidth;
                                List<Zoo> zoos = (List<Zoo>)tag;
                                if (zoos.Count > 1)
                                {
                                    CarouselZoos.ShowIndicators = true;
                                }
                                CarouselZoos.ItemsSource = zoos;
                            });
                        };
                        // LoadFilpData calls the handler above directly, so the carousel action is
                        // queued while this block is still running.
                        LoadFilpData(amData, Multimages);
                        if (!string.IsNullOrEmpty(pr_tab.IsSell.ToString()))
                        {
                            if (!string.IsNullOrEmpty(pr_tab.ShopInfoModel.IsClose.ToString()))
                            {
                                if (!string.IsNullOrEmpty(pr_tab.RepertoryCount.ToString()))
                                {
                                    if (string.IsNullOrEmpty(pr_tab.ShopInfoModel.IsClose.ToString()))
                                    {
                                        pr_tab.ShopInfoModel.IsClose = 0;
                                    }
                                    // The product counts as off the shelf when IsSell is 0, the
                                    // shop's IsClose is 1 or RepertoryCount is negative. The buy
                                    // grid is then hidden, and Stack_Daili shows btn_Dali with the
                                    // off-shelf text.
                                    if (pr_tab.IsSell == 0 || pr_tab.ShopInfoModel.IsClose == 1 || pr_tab.RepertoryCount < 0)
                                    {
                                        this.Grid_buy.IsVisible = false;
                                        this.Stack_Daili.IsVisible = true;
                                        btn_Dali.Text = "商品已下架";
                                        btn_Dali.TextColor = Color.FromHex("#363636");
                                    }
                                }
                            }
                        }
                        // A missing WdgradeCashbackP1 counts as 0 percent.
                        if (pr_tab.WdgradeCashbackP1 == null)
                        {
                            LoginClass.WdgradeCashbackP1 = "0";
                        }
                        else
                        {
                            LoginClass.WdgradeCashbackP1 = pr_tab.WdgradeCashbackP1.ToString();
                        }
                        // Applies the percentage as a discount on the shop price: price 100 and P1
                        // 20 give 100 × (1 − 0.2) = 80.
                        Vipproduct = Convert.ToDecimal(pr_tab.ShopPrice) * (1 - (Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100));
                        // The tax label shows only when SuiFei parses as a number above zero; text
                        // that does not parse counts as zero, and the label stays hidden.
                        if (!string.IsNullOrWhiteSpace(pr_tab.SuiFei))
                        {
                            double SuiFeeNum = 0;
                            try
                            {
                                SuiFeeNum = Convert.ToDouble(pr_tab.SuiFei);
                            }
                            catch
                            {
                                SuiFeeNum = 0;
                            }
                            if (SuiFeeNum > 0)
                            {
                                lbl_SuiFei.Text = "税费¥" + pr_tab.SuiFei;
                                lbl_SuiFei.IsVisible = true;
                            }
                        }
                        img_ProductImg.Source = pr_tab.OriginalImage.ToString();
                        lbl_Price.Text = "¥" + pr_tab.ShopPrice.ToString("0.00");
                        lbl_Stock.Text = "库存" + pr_tab.RepertoryCount.ToString() + "件";
                        // count starts as the product's total stock; 查询库存及价格 later replaces it
                        // with the stock of the chosen combination.
                        count = pr_tab.RepertoryCount.ToString();
                        lbl_ProductName.Text = pr_tab.Name;//商品名称
                        lbl_ShopPrice.Text = "¥" + pr_tab.ShopPrice.ToString();//商品价格
                        lbl_ShopBuyCount.Text = "售出:" + pr_tab.BuyCount.ToString();//售出件数
                        lbl_ShopFeeType.Text = "快递:" + pr_tab.FeeDesc.ToString();//配送
                        // img gets the image URLs found in the HTML description. When there are
                        // none, the details label and the web view switch to placeholder text. An
                        // exception anywhere earlier in this block skips the remaining label
                        // updates and shows the failure toast.
                        img = Common.GetHtmlImageUrlList(pr_tab.Wap_desc);
                        if (img.Length < 1)
                        {
                            this.lbl_DetilText.Text = "暂无商品详情";
                            HtmlWebViewSource Htmls_Nodown = new HtmlWebViewSource();
                            Htmls_Nodown.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                            Web_Detil.Source = Htmls_Nodown;
                        }
                        }
                        catch
                        {
                            ihud.Show_Toast("数据获取失败");
                        }
                    });
                    #endregion
                    //商品详情加载后，调用规格方法实现规格加载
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
            am.Cancel += (errorData, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品详情数据出错");
                    return;
                });
            };
            NetHelper.GetStringByUrl(url, am);
        }
        #region 描述tag
        private void Web_Details_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Reports a details view with state 2 each time the web view named by this handler
            // finishes a navigation.
            记录商品详情(2);
        }
        #region 规格
        void LoadSpecificationList()
        {

            #region 查询规格列表，进行加载展示
            // Builds the specification chips once per page: it returns at once when QueryData
            // already holds groups.
            if (QueryData.Count > 0)
            {
                return;
            }
            string url = Common.appDomain + "SpecificationList1226/" + ProductGuid + "";
            AsyncMsg am = new AsyncMsg();
            am.Completion += (JsonData, Jsonee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The response gives one SpecificationProudct per group, each with its
                    // Specification values. Only a non-empty list replaces QueryData.
                    List<SpecificationProudct> Data = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");
                    if (Data.Count > 0)
                    {
                        // For each group, 请选择 plus the group name is appended to lbl_Style.Text
                        // and specname, and the bare name to Specvalueid. With groups A and B,
                        // specname becomes "请选择A,请选择B," and Specvalueid "A,B,"; the trailing empty
                        // part is stripped later in 查询库存及价格.
                        QueryData = Data;
                        LoginClass.Product_Qty = "1";
                        if (QueryData.Count > 0)
                        {
                            foreach (var item in QueryData)
                            {
                                lbl_Style.Text += "请选择" + item.SpecValueName + ",";
                                Specvalueid += item.SpecValueName + ",";
                                specname += "请选择" + item.SpecValueName + ",";
                                Label stylename = new Label()
                                {
                                    Text = item.SpecValueName,
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    LineBreakMode = LineBreakMode.NoWrap,
                                    TextColor = Color.Black,
                                    FontSize = 14
                                };
                                StackLayout stacks = new StackLayout()
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    BackgroundColor = Color.Transparent,
                                    Spacing = 10,
                                };
                                Stack_Spec.Children.Add(stylename);
                                Stack_Spec.Children.Add(stacks);
                                //计算1汉字的宽度
                                double hanziWidth = (App.ScreenWidth - 20) / 26;
                                double ScreenWidth = App.ScreenWidth;
                                //给screenWidth的变量赋值一个固定值 , 记录一下 一行的宽度值
                                //规则就是  减去当前要显示内容的宽度 然后  ,留下一个剩余宽度
                                double screenWidth = ScreenWidth;
                                foreach (var spec in item.Specification)
                                {
                                    // Only values whose SpecName equals the group name become
                                    // chips of this group.
                                    if (spec.SpecName == item.SpecValueName)
                                    {
                                        Border border = new Border()
                                        {
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            CornerRadius = 30
                                        };
                                        var platform = Device.RuntimePlatform as string;
                                        // The corner radius is 15 on iOS and 30 elsewhere.
                                        if (platform == "iOS")
                                        {
                                            border.CornerRadius = 15;
                                        }
                                        string text1 = spec.SpecValueName;
                                        // Names longer than 24 characters are cut to 20 characters
                                        // plus "..". With the two padding spaces, a chip's text
                                        // therefore never exceeds 26 characters.
                                        if (text1.Length > 24)
                                        {
                                            text1 = text1.Substring(0, 20) + "..";
                                        }
                                        Label label = new Label()
                                        {
                                            Text = " " + text1 + " ",
                                            FontSize = 13,
                                            HorizontalTextAlignment = TextAlignment.Center,
                                            BackgroundColor = Color.White,
                                            LineBreakMode = LineBreakMode.NoWrap,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            VerticalTextAlignment = TextAlignment.Center,
                                            BindingContext = spec,
                                            HeightRequest = App.ScreenWidth / 13
                                        };
                                        // A value with no stock is greyed (#ccc) and marked with
                                        // index 1. The tap handler ignores greyed chips, and the
                                        // reset passes in 产品规格点击规则 skip index 1, so the value
                                        // stays grey.
                                        if (spec.GoodsStock.Equals(0))
                                        {
                                            spec.tColor = Color.FromHex("#ccc");
                                            spec.index = 1;
                                        }
                                        // The chip's background and text colors are bound to the
                                        // value's bColor and tColor. All selecting and greying
                                        // below works by setting those two properties, and an #f60
                                        // background marks a selected value.
                                        label.SetBinding(VisualElement.BackgroundColorProperty, "bColor");
                                        label.SetBinding(Label.TextColorProperty, "tColor");
                                        border.Content = label;
                                        double labelWidth = 0;
                                        // Text of up to 5 characters gets a fixed width of 5
                                        // units; longer text gets one unit per character.
                                        // labelWidth adds 10 for spacing, for example 13.08 × 5 +
                                        // 10 = 75.4 on a screen 360 wide.
                                        if (label.Text.Length <= 5)
                                        {
                                            label.WidthRequest = hanziWidth * 5;
                                            labelWidth = hanziWidth * 5 + 10;
                                        }
                                        else
                                        {
                                            label.WidthRequest = label.Text.Length * hanziWidth;
                                            labelWidth = label.Text.Length * hanziWidth + 10;
                                        }
                                        // Places the chip in the current row when it fits the
                                        // remaining width; otherwise it starts a new row and tries
                                        // again. Text is at most 26 characters, so labelWidth is
                                        // at most the screen width less 10. A chip therefore
                                        // always fits an empty row, and the loop adds at most one
                                        // row per chip.
                                        while (true)
                                        {
                                            if (labelWidth <= screenWidth)
                                            {
                                                stacks.Children.Add(border);
                                                screenWidth -= labelWidth;
                                                break;
                                            }
                                            StackLayout newStacks = new StackLayout()
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                BackgroundColor = Color.Transparent,
                                                Spacing = 5,
                                            };
                                            Stack_Spec.Children.Add(newStacks);
                                            stacks = newStacks;
                                            screenWidth = ScreenWidth;
                                        }
                                        TapGestureRecognizer tapSpec = new TapGestureRecognizer();
                                        label.GestureRecognizers.Add(tapSpec);
                                        // Tap handler for one chip. It resets the quantity to 1,
                                        // ignores greyed values, finds the group named by the
                                        // value's SpecName, toggles the tapped value and resets
                                        // its siblings.
                                        tapSpec.Tapped += (sender, e) =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ety_number.Text = "1";
                                                LoginClass.Product_Qty = "1";
                                            });
                                            // The tapped label carries its Specification as
                                            // BindingContext, which was set when the chip was
                                            // built.
                                            Models.Specification clickSpec = (sender as Label).BindingContext as Models.Specification;
                                            if (clickSpec.tColor == Color.FromHex("#ccc"))
                                            {
                                                return;
                                            }
                                            string SpecValueid = string.Empty;
                                            string Specid = string.Empty;
                                            foreach (var specProduct in QueryData)
                                            {
                                                if (specProduct.SpecValueName.Equals(clickSpec.SpecName))
                                                {
                                                    foreach (var item1 in specProduct.Specification)
                                                    {
                                                        if (item1.SpecValueid.Equals(clickSpec.SpecValueid))
                                                        {
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                // Selecting turns the value orange. If this group's
                                                                // part of specname still holds its placeholder, the
                                                                // placeholder is replaced; otherwise the previous
                                                                // pick, remembered in topTap and topSpcid, is
                                                                // replaced. For example, "请选择A,请选择B," with Red
                                                                // picked in A becomes "Red,请选择B,".
                                                                if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                                {
                                                                    item1.tColor = Color.FromHex("#fff");
                                                                    item1.bColor = Color.FromHex("#f60");
                                                                    // specname is indexed from its start here, while
                                                                    // ReplaceGroupPart counts from the end; specname has
                                                                    // no text before its first part, so both reach the
                                                                    // same part.
                                                                    if (specname.Split(',')[QueryData.IndexOf(specProduct)] == "请选择" + item1.SpecName)
                                                                    {
                                                                        lbl_Style.Text = ReplaceGroupPart(lbl_Style.Text, specProduct, "请选择" + item1.SpecName, item1.SpecValueName);
                                                                        specname = ReplaceGroupPart(specname, specProduct, "请选择" + item1.SpecName, item1.SpecValueName);
                                                                        Specvalueid = ReplaceGroupPart(Specvalueid, specProduct, item1.SpecName, item1.SpecValueid.ToString());
                                                                    }
                                                                    else
                                                                    {
                                                                        lbl_Style.Text = ReplaceGroupPart(lbl_Style.Text, specProduct, specProduct.topTap, item1.SpecValueName);
                                                                        Specvalueid = ReplaceGroupPart(Specvalueid, specProduct, specProduct.topSpcid, item1.SpecValueid.ToString());
                                                                        specname = ReplaceGroupPart(specname, specProduct, specProduct.topTap, item1.SpecValueName);
                                                                    }
                                                                    // With both lists set, stock and price are queried.
                                                                    // 查询库存及价格 goes ahead only once no placeholder is
                                                                    // left. The pick is then remembered for the next
                                                                    // swap, and 产品规格点击规则 asks which values of other
                                                                    // groups to grey out.
                                                                    if (string.IsNullOrEmpty(Specvalueid))
                                                                    {
                                                                        return;
                                                                    }
                                                                    if (string.IsNullOrEmpty(specname))
                                                                    {
                                                                        return;
                                                                    }
                                                                    查询库存及价格(specname, Specvalueid);
                                                                    specProduct.topTap = item1.SpecValueName;
                                                                    specProduct.topSpcid = item1.SpecValueid.ToString();
                                                                    产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                                                                    // A value with its own image replaces the main image
                                                                    // and the image sent with the bag item.
                                                                    if (!string.IsNullOrEmpty(item1.Imagepath))
                                                                    {
                                                                        img_ProductImg.Source = item1.Imagepath;
                                                                        LoginClass.Product_img = item1.Imagepath;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Deselecting returns the value to normal and joins
                                                                    // the IDs of all values still selected in any group
                                                                    // with commas, removing the trailing comma. It then
                                                                    // disables the add button, puts this group's
                                                                    // placeholder back, and calls 产品规格点击规则 with
                                                                    // "disabled".
                                                                    item1.tColor = Color.FromHex("#363636");
                                                                    item1.bColor = Color.FromHex("#f7f7f7");
                                                                    foreach (var product in QueryData)
                                                                    {
                                                                        foreach (var selected in product.Specification)
                                                                        {
                                                                            if (selected.bColor == Color.FromHex("#f60"))
                                                                            {
                                                                                SpecValueid += selected.SpecValueid.ToString() + ",";
                                                                                Specid += selected.Specid.ToString() + ",";
                                                                            }
                                                                        }
                                                                    }
                                                                    if (!string.IsNullOrEmpty(SpecValueid))
                                                                    {
                                                                        SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                                                    }
                                                                    if (!string.IsNullOrEmpty(Specid))
                                                                    {
                                                                        Specid = Specid.Substring(0, Specid.Length - 1);
                                                                    }
                                                                    Device.BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        btn_FreeGifts.IsEnabled = false;
                                                                        btn_FreeGifts.TextColor = Color.Black;
                                                                    });
                                                                    lbl_Style.Text = ReplaceGroupPart(lbl_Style.Text, specProduct, specProduct.topTap, "请选择" + item1.SpecName);
                                                                    Specvalueid = ReplaceGroupPart(Specvalueid, specProduct, specProduct.topSpcid, item1.SpecName);
                                                                    specname = ReplaceGroupPart(specname, specProduct, specProduct.topTap, "请选择" + item1.SpecName);
                                                                    产品规格点击规则(SpecValueid, Specid, "", "disabled", item1.SpecName);
                                                                }
                                                            });
                                                        }
                                                        else
                                                        {
                                                            // Other values in the tapped group lose their
                                                            // selection colors unless they are greyed.
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                if (item1.tColor != Color.FromHex("#ccc"))
                                                                {
                                                                    item1.tColor = Color.FromHex("#363636");
                                                                    item1.bColor = Color.FromHex("#f7f7f7");
                                                                }
                                                            });
                                                        }
                                                    }
                                                }
                                                // Clears Proint on the values of each group. This
                                                // runs directly in the tap, before the actions
                                                // queued above, and drops the greyed marks set by
                                                // earlier 产品规格点击规则 responses.
                                                foreach (var resetSpec in specProduct.Specification)
                                                {
                                                    resetSpec.Proint = 0;
                                                }
                                            }
                                        };
                                    }
                                }
                            }
                        }
                    }
                    else if (Convert.ToInt32(count) > 1)
                    {
                        // With no specification groups returned, the add button is enabled when
                        // stock is above 1, and the quantity is reset to 1.
                        btn_FreeGifts.IsEnabled = true;
                        LoginClass.Product_Qty = "1";
                    }
                });
            };
            am.Cancel += (error, tage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A failed specification request only shows a toast; no chips are built, and
                    // QueryData stays empty.
                    ihud.Show_Toast("产品规格获取失败");
                    return;
                });

            };
            NetHelper.GetStringByUrl(url, am);


            #endregion
        }

        /// <summary>
        /// Goes ahead only when lbl_Style.Text no longer contains 请选择, meaning every group has a
        /// pick. It pairs each value name with its ID, stores the pairs for the add-to-bag body,
        /// and requests the stock and price of that combination.
        /// </summary>
        void 查询库存及价格(string specname1, string Specvalueid1)
        {
            if (lbl_Style.Text.Contains("请选择"))
            {
                return;
            }
            // Strips the trailing comma, so "Red,XL," becomes "Red,XL".
            specname1 = specname1.Substring(0, specname1.Length - 1);
            if (string.IsNullOrEmpty(Specvalueid1))
            {
                return;
            }
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);
            string[] Newspecname = specname1.Split(',');
            string[] Newspecvalueid = Specvalueid1.Split(',');
            string SpecificationValue = string.Empty;
            //对完整的规格进行查询
            for (int i = 0; i < Newspecname.Length; i++)
            {
                // Pairs with an empty name or ID are skipped. With "Red,XL" and IDs "12,34" the
                // result is "Red,12|XL,34" once the last '|' is removed below.
                if (!string.IsNullOrEmpty(Newspecname[i]))
                {
                    if (!string.IsNullOrEmpty(Newspecvalueid[i]))
                    {
                        SpecificationValue += (Newspecname[i] + "," + Newspecvalueid[i] + "|");
                    }
                }
            }
            SpecificationValue = SpecificationValue.Substring(0, SpecificationValue.Length - 1);
            orderSpecvalueData = SpecificationValue;
            orderSpecnam = specname1;
            LoginClass.SpecificationName = specname1;
            // These two values are what btn_FreeGifts_Clicked sends as SpecificationName and
            // SpecificationValue.
            LoginClass.Product_Spec = SpecificationValue;
            string urls = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + SpecificationValue + "";
            AsyncMsg Mass = new AsyncMsg();
            Mass.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                    SpecificationProudct_New specNew = JsonConvert.DeserializeObject<SpecificationProudct_New>(jo["Specification"].ToString());
                    // A null Specification means the combination is not available; it is shown as
                    // sold out with stock 0.
                    if (specNew != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // count now holds the stock of the chosen combination, which the
                            // stepper, TextChanged and add checks read.
                            count = specNew.GoodsStock.ToString();
                            // A spec price of 0 means the spec has no price of its own, so the
                            // product price is shown and used again as the unit price. Otherwise
                            // the spec price becomes the unit price used for the bag total.
                            if (specNew.GoodsPrice.Equals(0))
                            {
                                lbl_Price.Text = "¥" + ProductPrice.ToString("0.00");
                                ShopMoneny = ProductPrice;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");
                                ShopMoneny = specNew.GoodsPrice;
                            }
                            lbl_Stock.Text = "库存" + specNew.GoodsStock.ToString() + "件";
                            // The stock is also copied into lbl_Stock_Hid. Below 1, the add button
                            // is disabled and shows a sold-out text; otherwise it is enabled and
                            // the quantity is reset to 1.
                            int NumberCount = specNew.GoodsStock;
                            lbl_Stock_Hid.Text = NumberCount.ToString();
                            if (NumberCount < 1)
                            {
                                btn_FreeGifts.IsEnabled = false;
                                btn_FreeGifts.Text = "商品已售罄";
                                // The price label falls back to LoginClass.Product_Price, which
                                // LoadProduct empties and btn_FreeGifts_Clicked fills.
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                return;
                            }
                            else
                            {
                                btn_FreeGifts.IsEnabled = true;
                                btn_FreeGifts.TextColor = Color.White;
                                LoginClass.Product_Qty = "1";
                                return;
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_FreeGifts.IsEnabled = false;
                            btn_FreeGifts.Text = "商品已售罄";
                            btn_FreeGifts.TextColor = Color.Black;
                            lbl_Stock.Text = "库存:0件";
                            lbl_Price.Text = "¥" + LoginClass.Product_Price;
                        });
                    }
                });
            };
            Mass.Cancel += (error, tage) =>
            {
                // A failed request only shows a network toast, and this handler shows it without
                // queueing it on the main thread.
                ihud.Show_Toast("当前网络不可用");
            };
            NetHelper.GetStringByUrl(urls, Mass);
        }

        void 产品规格点击规则(string specname, string specid, string name, string disabled, string 大类)
        {
            // Re-greys values after a pick. An empty first argument arrives when a deselect leaves
            // nothing selected; then every value that is neither selected nor marked index 1
            // returns to normal, and no request is made. Otherwise GetGoodsStockByGuid returns the
            // values to grey out.
            if (string.IsNullOrEmpty(specname))
            {
                foreach (var item in QueryData)
                {

                    foreach (var item2 in item.Specification)
                    {
                        if (item2.bColor != Color.FromHex("#f60"))
                        {
                            if (item2.index != 1)
                            {
                                item2.tColor = Color.FromHex("#363636");
                                item2.bColor = Color.FromHex("#f7f7f7");
                            }
                        }
                    }
                }
                return;
            }


            // Every '+' in the ID list and in the name becomes 'ℰ' before they go into the query
            // string, where a raw '+' is commonly read as a space.
            if (specname.Contains("+"))
            {
                var specname1 = specname.Replace('+', 'ℰ');
                specname = specname1;
            }
            if (name.Contains("+"))
            {
                var name1 = name.Replace('+', 'ℰ');
                name = name1;
            }
            string urls = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid + "&specname=" + specname + "&specid=" + specid + "&name=" + name + "";
            AsyncMsg Mass = new AsyncMsg();
            Mass.Completion += (JsonData, Jsonee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each entry of bindingData names a group in SpecName and a value in
                    // SpecValueid.
                    List<Models.Specification> bindingData = NetHelper.LoadTry<Models.Specification>(JsonData, "SpecificationProudct");


                    // First pass: values of every group except the tapped one, 大类, go back to
                    // normal unless they are selected, out of stock (index 1) or greyed by this
                    // rule (Proint 1).
                    foreach (var item in QueryData)
                    {
                        if (!item.SpecValueName.Equals(大类))
                        {
                            foreach (var spec in item.Specification)
                            {
                                if (spec.index != 1 && spec.Proint != 1)
                                {
                                    if (spec.bColor != Color.FromHex("#f60"))
                                    {
                                        spec.tColor = Color.FromHex("#363636");
                                        spec.bColor = Color.FromHex("#f7f7f7");
                                    }
                                }
                            }
                        }
                    }





                    if (disabled.Equals("disabled"))
                    {


                        // When values are returned, the disabled path and the normal path do the
                        // same thing. Each listed value is greyed and gets Proint 1; its siblings
                        // go back to normal unless they are selected or carry index 1 or Proint 1.
                        if (bindingData.Count > 0)
                        {
                            foreach (var item in bindingData)
                            {
                                foreach (var item2 in QueryData)
                                {
                                    if (item.SpecName.Equals(item2.SpecValueName))
                                    {
                                        foreach (var item3 in item2.Specification)
                                        {
                                            if (item.SpecValueid.Equals(item3.SpecValueid))
                                            {
                                                item3.tColor = Color.FromHex("#ccc");
                                                item3.bColor = Color.FromHex("#f7f7f7");
                                                item3.Proint = 1;
                                            }
                                            else
                                            {
                                                if (item3.index != 1 && item3.Proint != 1)
                                                {
                                                    if (item3.bColor != Color.FromHex("#f60"))
                                                    {
                                                        item3.tColor = Color.FromHex("#363636");
                                                        item3.bColor = Color.FromHex("#f7f7f7");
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
                            // Disabled path with nothing to grey: every value that is not
                            // selected, not index 1 and not already greyed returns to normal.
                            foreach (var item in QueryData)
                            {

                                foreach (var item2 in item.Specification)
                                {
                                    if (item2.bColor != Color.FromHex("#f60"))
                                    {
                                        if (item2.index != 1)
                                        {
                                            if (item2.tColor != Color.FromHex("#ccc"))
                                            {
                                                item2.tColor = Color.FromHex("#363636");
                                                item2.bColor = Color.FromHex("#f7f7f7");
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (bindingData.Count > 0)
                        {
                            foreach (var item in bindingData)
                            {
                                foreach (var item2 in QueryData)
                                {
                                    if (item.SpecName.Equals(item2.SpecValueName))
                                    {
                                        foreach (var item3 in item2.Specification)
                                        {
                                            if (item.SpecValueid.Equals(item3.SpecValueid))
                                            {
                                                item3.tColor = Color.FromHex("#ccc");
                                                item3.bColor = Color.FromHex("#f7f7f7");
                                                item3.Proint = 1;
                                            }
                                            else
                                            {
                                                if (item3.index != 1 && item3.Proint != 1)
                                                {
                                                    if (item3.bColor != Color.FromHex("#f60"))
                                                    {
                                                        item3.tColor = Color.FromHex("#363636");
                                                        item3.bColor = Color.FromHex("#f7f7f7");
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
                            // Normal path with nothing to grey: only groups that have a selection
                            // are touched. The inner loop stops at the first selected value with
                            // the same SpecName, so only values whose SpecName differs from it are
                            // reset.
                            foreach (var item in QueryData)
                            {
                                List<Models.Specification> specs = (from a in item.Specification
                                                                    where a.bColor == Color.FromHex("#f60")
                                                                    select a).ToList();
                                if (specs.Count > 0)
                                {
                                    foreach (var item2 in item.Specification)
                                    {
                                        foreach (var item3 in specs)
                                        {
                                            if (item2.SpecName == item3.SpecName)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                if (item2.index != 1)
                                                {
                                                    item2.tColor = Color.FromHex("#363636");
                                                    item2.bColor = Color.FromHex("#f7f7f7");
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            };
            Mass.Cancel += (ErrorData, Error) =>
            {
                // A failed request leaves all colors as they are.
                return;
            };
            NetHelper.GetStringByUrl(urls, Mass);
        }



        #endregion
        /// <summary>
        /// Replaces the value in the comma-separated part that belongs to the given group.
        /// </summary>
        private string ReplaceGroupPart(string source, SpecificationProudct group, string oldValue, string newValue)
        {
            string[] parts = source.Split(',');
            // The index counts from the end because lbl_Style.Text may hold text before the first
            // group part; every list ends with one empty part after the last group. Example: parts
            // ["请选择A","请选择B",""], two groups, and group B at index 1 give 3 − 1 − 2 + 1 = 1.
            int i = parts.Length - 1 - QueryData.Count + QueryData.IndexOf(group);
            // Only the tail matching oldValue is replaced, so any text before it in that part is
            // kept. If the part does not end with oldValue, or the index is out of range, the
            // string comes back unchanged.
            if (i >= 0 && i < parts.Length && parts[i].EndsWith(oldValue, StringComparison.Ordinal))
            {
                parts[i] = parts[i].Substring(0, parts[i].Length - oldValue.Length) + newValue;
            }
            return string.Join(",", parts);
        }
        /// <summary>
        /// Splits the comma-separated MultiImages into carousel items, one per entry and in order,
        /// and hands them to am.OnCompletion; the handler in LoadProduct casts its first argument
        /// back to List&lt;Zoo&gt;. Empty input shows a no-main-image toast and returns without
        /// calling am, so the carousel stays empty.
        /// </summary>
        public void LoadFilpData(AsyncMsg am, string topImage)
        {
            //添加轮播图的链接
            List<Zoo> Filps = new List<Zoo>();
            if (string.IsNullOrEmpty(topImage))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品无主图");
                    return;
                });
                return;
            }
            string[] Imgs = topImage.Split(',');
            // Entries are kept exactly as split, including an empty one left by a trailing comma.
            for (int i = 0; i < Imgs.Count(); i++)
            {
                string img = Imgs[i];
                Filps.Add(new Zoo() { ImageUrl = img, Name = "" });
            }

            if (am != null)
            {
                am.OnCompletion(Filps, topImage);
            }

        }


        #endregion


        /// <summary>
        /// 点击购物
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btn_Gift_ClickedAsync(object sender, EventArgs e)
        {
            // A user who is not logged in gets LoginPage with JumpType "vipshop" and this page as
            // JumpPage. A logged-in user with Login_isWDStore 0 or IsPayVip "0" is offered
            // AgentOrderPage. Otherwise, IsComfirmVip "0" opens VipGiftBag, which needs a non-zero
            // BuyPrice, and any other value opens VIPShopList.
            if (LoginClass.IsLogin)
            {
                if (LoginClass.Login_isWDStore.Equals(0) || LoginClass.IsPayVip.Equals("0"))
                {
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否") == true)
                    {
                        ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                    }
                }
                else
                {
                    if (LoginClass.IsComfirmVip.Equals("0"))
                    {
                        if (LoginClass.BuyPrice == 0)
                        {
                            ihud.Show_Toast("亲，您的赠品袋还没有商品哦");
                            return;
                        }
                        ViewHelper.OpenPage(new VipGiftBag(), false, false);
                    }
                    else
                    {
                        ViewHelper.OpenPage(new VIPShopList(), false, false);
                    }                        
                }
            }
            else
            {
                ViewHelper.OpenPage(new LoginPage() { JumpType="vipshop",JumpPage=this}, false, false);
            }
        }
        #region 添加购物车事件
        private async void btn_JoinGift_Clicked(object sender, EventArgs e)
        {
            // The login and membership checks match btn_Gift_ClickedAsync, but the login page gets
            // JumpType "Cart". Only IsComfirmVip "0" opens the buy panel and its overlay. Any
            // other IsComfirmVip gets the same used-up or no-benefit message that OnAppearing puts
            // in the banner, chosen by IsLine and IsComfirmMoney.
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this, JumpType = "Cart" }, false, false);
            }
            else
            {
                if (LoginClass.Login_isWDStore.Equals(0) || LoginClass.IsPayVip.Equals("0"))
                {
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否") == true)
                    {
                        ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                    }
                }
                else
                {
                    if (!LoginClass.IsComfirmVip.Equals("0"))
                    {
                        if (LoginClass.IsLine.Equals("0"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                this.lbl_NoShopText.IsVisible = true;
                                ihud.Show_Toast("您免费送商品额度已用完，点击查看 ");
                            });
                        }
                        else
                        {
                            if (LoginClass.IsComfirmMoney > 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.lbl_NoShopText.IsVisible = true;
                                    ihud.Show_Toast("您当前节日福利已用完，点击查看");
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.lbl_NoShopText.IsVisible = true;
                                    ihud.Show_Toast("您当前暂无节日福利,敬请期待下个节日福利");
                                });
                            }
                        }
                    }
                    else
                    {
                        // The panel and overlay close again through img_Buy_Close, st_black, or
                        // any add response except -2.
                        this.st_black.IsVisible = true;
                        Stack_Buy.IsVisible = true;
                    }
                }
            }
        }
        private void btn_FreeGifts_Clicked(object sender, EventArgs e)
        {
           //加入赠品袋
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage=this,JumpType="Cart" }, false, false);
                return;
            }
            AsyncMsg am = new AsyncMsg();
            LoginClass.Product_Qty = ety_number.Text;
            LoginClass.Product_Price = ShopMoneny.ToString("0.00");
            // Every group must have a pick; any 请选择 placeholder left in the style label stops the
            // add.
            if (lbl_Style.Text.Contains("请选择"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，你还有规格没选哦");
                    return;
                });
                return;
            }
            // The pattern accepts an optional minus sign with an integer that has no leading
            // zeros, or a lone 0. Zero and negatives then fail the less-than-1 check: "-2" passes
            // here and is rejected there, while "02" and "1.5" are rejected here.
            if (!Regex.IsMatch(ety_number.Text.ToString(), @"^-?[1-9]\d*$|^0$"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入正确数值");
                    return;
                });
                return;
            }
            if (string.IsNullOrEmpty(count))
            {
                count = "0";
            }
            if (string.IsNullOrEmpty(LoginClass.Product_Qty))
            {
                LoginClass.Product_Qty = "0";
            }

            string strnumber = LoginClass.Product_Qty;
            // The quantity must lie between 1 and stock. With stock unknown, count is "0" and
            // every quantity is over stock; an empty quantity becomes "0" and fails the lower
            // bound.
            if (Convert.ToInt32(strnumber) > Convert.ToInt32(count))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，超出库存咯");
                    return;
                });
                return;
            }
            else if (Convert.ToInt32(strnumber) < 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，商品数量不对哦");
                    return;
                });
                return;
            }

            // The new bag total is the unit price times the quantity plus the total already in the
            // bag, for example 39.90 × 2 + 20.00 = 99.80. It is written to LoginClass.BuyPrice
            // only when the server answers 1.
            decimal ShopMonenycount = ShopMoneny * (Convert.ToInt32(LoginClass.Product_Qty));
            //免费送商品多次加入购物车叠价

            ShopMonenycount = ShopMonenycount + LoginClass.BuyPrice;


            string url = Common.appDomain + "AddVipCart/";
            am.Completion += (tag, ee) =>
            {
                // The response's return field picks the outcome. "1" closes the panel, stores the
                // new total and shows Message as success; "0", "-3", "-1" and "error" close the
                // panel and show Message as an error. A null parse gives an add-error toast, and
                // any other return value does nothing.
                JObject jobj = NetHelper.LoadTryTwo(tag.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，添加错误");
                        return;
                    });
                    return;
                }
                if (jobj["return"].ToString().Equals("1"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Buy.IsVisible = false;
                        this.st_black.IsVisible = false;
                        LoginClass.BuyPrice = ShopMonenycount;
                        // ShopNumber grows by the entry's text as it reads when this success
                        // action runs.
                        LoginClass.ShopNumber += Convert.ToInt32(ety_number.Text);
                        Span_Buyprice.Text = LoginClass.BuyPrice.ToString("0.00");
                        Span_Number.Text = LoginClass.ShopNumber.ToString();
                        ihud.Show_Success(jobj["Message"].ToString());
                    });
                }
                else if (jobj["return"].ToString().Equals("0"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Buy.IsVisible = false;
                        this.st_black.IsVisible = false;
                        ihud.Show_Error(jobj["Message"].ToString());
                    });
                }
                else if (jobj["return"].ToString().Equals("-3"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Buy.IsVisible = false;
                        this.st_black.IsVisible = false;
                        ihud.Show_Error(jobj["Message"].ToString());
                    });
                }
                else if (jobj["return"].ToString().Equals("-2"))
                {
                    // For "-2", a dialog shows the server's message. Choosing yes opens
                    // AgentOrderPage and closes the panel; choosing no leaves the panel open.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await DisplayAlert("温馨提示", jobj["Message"].ToString(), "是", "否") == true)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                                Stack_Buy.IsVisible = false;
                                this.st_black.IsVisible = false;
                            });
                        }
                    });
                }
                else if (jobj["return"].ToString().Equals("-1"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Buy.IsVisible = false;
                        this.st_black.IsVisible = false;
                        ihud.Show_Error(jobj["Message"].ToString());
                    });
                }
                else if (jobj["return"].ToString().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Buy.IsVisible = false;
                        this.st_black.IsVisible = false;
                        ihud.Show_Error(jobj["Message"].ToString());
                    });
                }
            };
            am.Cancel += (tage, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    ihud.Show_Toast("网络连接失败。");
                    return;
                });

            };
            // The body is form-encoded by plain concatenation; the specification and name values
            // are escaped so each stays a single field.
            string P_Body = "MemLoginID=" + LoginClass.Login_MemLoginID + "&ProductGuid=" + LoginClass.Product_Guid + "&BuyNumber=" + LoginClass.Product_Qty + "&ShopPrice=" + LoginClass.Product_Price + "&ExtensionAttriutes=&SpecificationName=" + Uri.EscapeDataString(LoginClass.SpecificationName.Trim()) + "&SpecificationValue=" + Uri.EscapeDataString(LoginClass.Product_Spec.Trim()) + "&OriginalImge=" + LoginClass.Product_img + "&Name=" + Uri.EscapeDataString(LoginClass.Product_Name ?? "");
            NetHelper.Post_FormData(url, P_Body, am);
        }
        #endregion

        #region 房顶效果

        private void Scroll_Details_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Switches from the native scroll view to the web details once the user scrolls into
            // the last 20 units, and only when the description has images. Example: content 2000
            // high in a viewport 600 high gives a maximum offset of 1400, so the switch fires for
            // ScrollY strictly between 1380 and 1400.
            var ss = Scroll_Details.ContentSize.Height;
            var ss1 = Scroll_Details.Height;
            if (img != null && img.Length>0)
            {
                if ((e.ScrollY - 20) > (ss - ss1 - 40))
                {
                    if ((e.ScrollY - 20) < (ss - ss1 - 20))
                    {
                        if (this.IsShowWeb == false)
                        {
                            return;
                        }
                        // IsShowWeb is cleared before the switch so that further scroll events in
                        // the same band do nothing until a return to the native view sets it
                        // again.
                        this.IsShowWeb = false;
                        try
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Scrolls Stack_topShopDetil into view, then starts three
                                // translations and waits only for the first to finish, the
                                // shortest being the 300 ms move of the underline to x 60, before
                                // swapping visibility.
                                await Scroll_Details.ScrollToAsync(Stack_topShopDetil, ScrollToPosition.End, true);
                                await Task.WhenAny(
                                     Scroll_Details.TranslateTo(0, 0, 500),
                                     Web_Detil.TranslateTo(0, 0, 600),
                                     lbl_ShopLine.TranslateTo(60, 0, 300));
                                Web_Detil.IsVisible = true;
                                Scroll_Details.IsVisible = false;
                            });
                        }
                        catch (Exception ex)
                        {
                            NetHelper.SetLog("* 显示商品详情失败！ ErrMsg:", ex.Message);
                            this.IsShowWeb = true;
                        }
                    }
                }
            }
        }
        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any web URL containing '#' switches back to the native view, re-arms IsShowWeb and
            // moves the underline back to x 0. WebView_Navigating does the same on the navigating
            // event.
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(
                         Scroll_Details.TranslateTo(0, 0, 500),
                         Web_Detil.TranslateTo(0, 0, 600),
                         lbl_ShopLine.TranslateTo(0, 0, 300));
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }

        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(
                         Scroll_Details.TranslateTo(0, 0, 500),
                         Web_Detil.TranslateTo(0, 0, 600),
                         lbl_ShopLine.TranslateTo(0, 0, 300));
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Handles the page's top bar: img_Close closes the page, and lbl_fengxian slides the
            // share panel down 200 units, shows the overlay, slides the panel back to 0 and then
            // makes it visible.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_ShopDetil))
            {
                // The details tab moves the underline to x 60 and shows the web view without
                // touching IsShowWeb.
                await lbl_ShopLine.TranslateTo(60, 0, 300);
                Scroll_Details.IsVisible = false;
                Web_Detil.IsVisible = true;
                // img is assigned in LoadProduct's callback. Before the product has loaded, the
                // web source set in OnAppearing is kept.
                if (img != null && img.Length < 1)
                {
                    HtmlWebViewSource Htmls_Nodown = new HtmlWebViewSource();
                    Htmls_Nodown.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                    Web_Detil.Source = Htmls_Nodown;
                }
            }
            else if (sender.Equals(Stack_ShopName))
            {
                // Returning to the native tab re-arms IsShowWeb, so scrolling to the bottom can
                // switch to the web view again.
                IsShowWeb = true;
                await lbl_ShopLine.TranslateTo(0, 0, 300);
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }

        }
        #endregion

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // Navigates only when the banner text contains 点击. The two used-up texts set in
            // OnAppearing contain it, and the no-benefit text does not.
            if (lbl_NoShopText.Text.Contains("点击"))
            {
                ViewHelper.OpenPage(new VIPShopList(), false, false);
            }
        }
    }
}
