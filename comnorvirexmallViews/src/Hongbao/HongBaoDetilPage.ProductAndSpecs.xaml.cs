/*
 * Drives one product detail page for the red envelope flow: it loads the product once on first
 * appearance, fills the labels, the image carousel and the detail web view, and copies key product
 * values into the static LoginClass fields that the share, quantity and cart code read later.
 * After the product loads, the page checks its collected state and fetches the spec list; spec
 * taps then re-query stock and repaint option colours, and a chosen spec combination re-queries
 * price and stock. Page state is shared through fields such as count (stock as text), ShopMoneny
 * (current price), QueryData (spec groups), iscCollect and LoadLocker.
 */
namespace com.norvirex.mall.Views.Hongbao
{
    using AsNum.XFControls;
    using com.norvirex.mall.Helpers;
    using com.norvirex.mall.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Plugin.Settings;
    using com.norvirex.mall.Views;
    using Zoo = com.norvirex.mall.Views.PinTuan.Zoo;

    public partial class HongBaoDetilPage : ContentPage
    {

        /// <summary>
        /// One handler serves many tappable views: it compares the sender reference against each
        /// named control in turn, runs only the first branch that matches, and does nothing for a
        /// sender that matches none.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {

            if (sender.Equals(Stack_Collect))
            {

                if (LoginClass.IsLogin)
                {
                    // The collected state is read back from the label's text colour: isCollected
                    // and CancelCollected set #c83015 for collected and #9d9d9d for not collected,
                    // so this colour test is the page's only record of which request to send.
                    if (lbl_Collect.TextColor.Equals(Color.FromHex("#c83015")))
                    {
                        //删除收藏
                        CancelCollected();
                    }
                    else
                    {
                        //增加
                        JoinCollected();
                    }
                }
                else {
                    // Without a login, iscCollect decides what happens: CancelCollected sets it to
                    // false while its delete request is pending, so a tap during that window shows
                    // a wait toast instead of opening LoginPage; the login page receives this page
                    // and the "Collect" jump type.
                    if (iscCollect)
                        ViewHelper.OpenPage(new LoginPage { JumpPage = this, JumpType = "Collect" }, false, false);
                    else
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("网络较慢，请稍候");
                        });
                }

            }
            else if (sender.Equals(img_Share_Close))
            {
                // The backdrop hides at once, then the share panel slides 200 units down over 250
                // ms; awaiting TranslateTo makes the panel hide only after the slide ends, so it
                // moves out instead of vanishing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    st_black.IsVisible = false;
                    await st_fenxiang.TranslateTo(0, 200, 250);
                    st_fenxiang.IsVisible = false;
                });

            }
            else if (sender.Equals(img_Buy_Close))
            {
                // The buy panel and backdrop close at once, with no slide animation.
                Stack_Buy.IsVisible = false;
                st_black.IsVisible = false;
            }
            else if (sender.Equals(img_Car))
            {
                // Opens the red envelope cart directly; unlike OpenCartPage, this branch makes no
                // login check.
                ViewHelper.OpenPage(new HongBaoCartPage(), false, false);

            }
            else if (sender.Equals(Stack_WXF))
            {
                // The share link joins wfxDomain, the product guid and the member ID as
                // CommendPeople; for example guid "abc" and member "m1" give
                // ProductDetail.aspx?id=abc&CommendPeople=m1 after the domain.
                string URl = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                // The "Chat" target passes a fixed title with the product name as description,
                // while the "Friends" target below passes the product name as title with an empty
                // description.
                iwx.shareWebPage(URl, "样板商店", LoginClass.Product_Name, "Chat", Orimg);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                string URl = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;


                iwx.shareWebPage(URl, LoginClass.Product_Name, "", "Friends", Orimg);
            }
            else if (sender.Equals(Stack_HY))
            {
                // LoadLocker gates this share and the one below; OnAppearing sets it to false on
                // iOS and greys both labels, so on iOS these taps only show a toast.
                if (LoadLocker)
                {
                    string URl = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;

                    // The last argument "hy" selects this share's target; the next branch sends
                    // "kj" with the same link, title and image.
                    iqq.QQShare(URl, "样板商店", LoginClass.Product_Name, Orimg, "hy");
                }
                else
                {
                    ihud.Show_Toast("正在开通敬请期待");
                }
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (LoadLocker)
                {
                    string URl = Common.wfxDomain + "ProductDetail.aspx?id=" + ProductGuid + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                    iqq.QQShare(URl, "样板商店", LoginClass.Product_Name, Orimg, "kj");
                }
                else
                {
                    ihud.Show_Toast("正在开通敬请期待");
                }
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the dim backdrop closes the share and buy panels together, without the
                // share panel's slide.
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
                Stack_Buy.IsVisible = false;
            }
            else if (sender.Equals(Img_lx))
            {


                // Opens the service page; the return ends the handler right after this branch.
                ViewHelper.OpenPage(new ServicePage(), false, false);
                return;
            }
            else if (sender.Equals(img_addnumber))
            {
                // An empty quantity field is treated as 1 and an empty stock as 0 before parsing,
                // so Convert.ToInt32 always receives digits from here; with stock "0" any quantity
                // fails the test below and the stock toast shows.
                if (string.IsNullOrEmpty(ety_number.Text))
                {
                    ety_number.Text = "1";
                }
                if (string.IsNullOrEmpty(count))
                {
                    count = "0";
                }
                // Reaching stock greys the plus button. For example, with count "3": field "3"
                // greys it and then falls to the toast; field "2" steps to 3, and the grey only
                // appears on the next tap.
                if (Convert.ToInt32(ety_number.Text) == Convert.ToInt32(count))
                {
                    img_addnumber.TextColor = Color.FromHex("#e4e4e4");
                }

                if (Convert.ToInt32(ety_number.Text) < Convert.ToInt32(count))
                {
                    // Product_Qty may be empty after LoadProduct clears it, so it restarts at 1
                    // before the increment, giving 2.
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }
                    img_clearnumber.TextColor = Color.FromHex("#9e9e9e");
                    // The new quantity is taken from LoginClass.Product_Qty rather than from the
                    // field text, and the field is then overwritten; if a user typed 5 while
                    // Product_Qty held 2, the next tap shows 3.
                    LoginClass.Product_Qty = (Convert.ToInt32(LoginClass.Product_Qty) + 1).ToString();
                    ety_number.Text = LoginClass.Product_Qty;
                }
                else
                {
                    // The toast and grey colour are posted to the main thread; the quantity stays
                    // unchanged.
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
                // Minus only acts above 1, so the quantity never drops under 1: field "2" with
                // Product_Qty "2" becomes "1", and the minus button then greys out.
                if (Convert.ToInt32(ety_number.Text) > 1)
                {
                    if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                    {
                        LoginClass.Product_Qty = "1";
                    }
                    LoginClass.Product_Qty = (Convert.ToInt32(LoginClass.Product_Qty) - 1).ToString();
                    // Any decrement leaves room below stock, so the plus button gets its normal
                    // colour back.
                    img_addnumber.TextColor = Color.FromHex("#9e9e9e");
                    ety_number.Text = LoginClass.Product_Qty;
                    if (ety_number.Text == "1")
                    {
                        img_clearnumber.TextColor = Color.FromHex("#e4e4e4");
                    }
                }
                else
                {
                    // At 1 the quantity stays put, the minus button greys, and a toast explains
                    // why.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_clearnumber.TextColor = Color.FromHex("#e4e4e4");
                        ihud.Show_Toast("亲，再减就没有咯");
                    });
                }


            }


        }

        /// <summary>
        /// The cart needs a login: without one it opens LoginPage with this page as the return
        /// target and no jump type; with one it opens the shared CartPage instance held by
        /// ViewHelper.
        /// </summary>
        public void OpenCartPage()
        {
            if (!LoginClass.IsLogin)
            {
                ViewHelper.OpenPage(new LoginPage { JumpPage = this }, false, false);
            }
            else
            {
                ViewHelper.OpenPage(ViewHelper.CartPage, false, false);
            }
        }

        /// <summary>
        /// Runs on every appearance: the iOS check and loadHongbao repeat each time, while IsFrist
        /// limits the product load and the view sizing to the first appearance of this page
        /// instance.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On iOS the two share options that LoadLocker gates are switched off and shown grey;
            // on other platforms LoadLocker keeps its current value.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                LoadLocker = false;
                lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
            }
            if (IsFrist)
            {
                // IsFrist is cleared only after LoadProduct starts its request, so a second
                // appearance before the reply arrives does not send a second request.
                LoadProduct();
                IsFrist = false;
                Web_Detil.WidthRequest = com.norvirex.mall.App.ScreenWidth;
                Web_Detil.HeightRequest = com.norvirex.mall.App.ScreenHeight;
                // The shop banner is sized from screen width; a 375-wide screen gives a height of
                // 108.75.
                img_ProductShop.HeightRequest = App.ScreenWidth * 0.29;
            }
            loadHongbao();
        }

        /// <summary>
        /// Reports a view of this product under a device key: Settings.guid is reused when set, and
        /// the first call creates a GUID and stores it, so later calls send the same key.
        /// </summary>
        void 记录商品详情(int state)
        {
            string key = string.Empty;
            if (!string.IsNullOrEmpty(Settings.guid))
            {
                key = Settings.guid;
            }
            else
            {
                key = Guid.NewGuid().ToString();
                Settings.guid = key;
            }


            // For example, key "k1", product "p1" and state 2 give
            // OpenProduct/?id=k1&produgtguid=p1&state=2 after appDomain.
            string URL1 = Common.appDomain + "OpenProduct/?id=" + key + "&produgtguid=" + ProductGuid + "&state=" + state;
            AsyncMsg msg = new AsyncMsg();
            // Each branch here posts an empty action, so neither the reply nor a failure changes
            // the page.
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
            msg.Cancel += (jsonerror, errordata) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                });
            };


            NetHelper.GetStringByUrl(URL1, msg);

        }

        /// <summary>
        /// Dismissing the hud on the main thread keeps a toast or spinner from this page from
        /// staying on screen after the page is left.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });


        }

        /// <summary>
        /// Fetches product/{ProductGuid}; the reply is parsed on the main thread, which fills the
        /// page, starts the carousel load and collected check, and finally calls
        /// LoadSpecificationList.
        /// </summary>
        void LoadProduct()
        {

            AsyncMsg msg = new AsyncMsg();

            string URl = Common.appDomain + "product/" + ProductGuid;
            msg.Completion += (senders, ee) =>
            {
                // The product fields in LoginClass are blanked before any parsing, so a reply that
                // fails to parse leaves them empty instead of holding the previous product's
                // values.
                LoginClass.Product_Guid = string.Empty;
                LoginClass.Product_Qty = string.Empty;
                LoginClass.Product_Price = string.Empty;
                LoginClass.SpecificationName = string.Empty;
                LoginClass.Product_Spec = string.Empty;
                LoginClass.Product_img = string.Empty;
                try
                {
                    // All parsing runs in the main-thread callback, which has its own try so a
                    // parse error there shows the failure toast.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      try
                      {
                        // LoadTryTwo gives a JObject whose ProductInfo property becomes a Product;
                        // a missing property throws here and the inner catch shows the failure
                        // toast.
                        JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                        Product JsonProduct = JsonConvert.DeserializeObject<Product>(jobj["ProductInfo"].ToString());
                        string GuideImg = JsonProduct.MultiImages;
                        AsyncMsg GuideAsy = new AsyncMsg();
                        // These static values feed the share links, the stepper and other pages;
                        // Product_Qty restarts at "1" to match the stepper's starting value.
                        LoginClass.Product_Guid = JsonProduct.Guid.ToString();
                        LoginClass.Product_img = JsonProduct.SmallImage.ToString();
                        LoginClass.Product_Name = JsonProduct.Name;
                        LoginClass.ShopMemLoginID = JsonProduct.MemLoginID;
                        LoginClass.ShopName = JsonProduct.ShopName;
                        LoginClass.Product_Qty = "1";
                        LoginClass.StoreID = JsonProduct.ShopID.ToString();
                        LoginClass.FavourableHongBao = JsonProduct.FavourableHongBao.ToString();
                        // Orimg keeps the small image for the share calls in Tgr_Tapped.
                        Orimg = JsonProduct.SmallImage.ToString();
                        // ShopMoneny starts as the product price and acts as the fallback when a
                        // chosen spec reports a zero price.
                        ShopMoneny = JsonProduct.ShopPrice;
                        // LoadFilpData reports back through GuideAsy with a List<Zoo>; the
                        // carousel is made square at screen width, and indicators appear only when
                        // there is more than one image.
                        GuideAsy.Completion += (tag, t) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                grid_CarouselView.HeightRequest = App.ScreenWidth;
                                List<Zoo> zoos = (List<Zoo>)tag;
                                if (zoos.Count > 1) {
                                    CarouselZoos.ShowIndicators = true;
                                }                                
                                CarouselZoos.ItemsSource = zoos;
                            });
                        };


                        // The MultiImages string from the product is handed to LoadFilpData, which
                        // completes through GuideAsy.
                        LoadFilpData(GuideAsy, GuideImg);
                        // These tests only look at the ToString() of each value, so a null
                        // ShopInfoModel throws before any test is made and the catch inside this
                        // lambda shows the failure toast.
                        if (!string.IsNullOrEmpty(JsonProduct.IsSell.ToString()))
                        {
                            if (!string.IsNullOrEmpty(JsonProduct.ShopInfoModel.IsClose.ToString()))
                            {
                                if (!string.IsNullOrEmpty(JsonProduct.RepertoryCount.ToString()))
                                {
                                    if (string.IsNullOrEmpty(JsonProduct.ShopInfoModel.IsClose.ToString()))
                                    {
                                        JsonProduct.ShopInfoModel.IsClose = 0;
                                    }
                                    // The product counts as off sale when IsSell is 0, the shop's
                                    // IsClose is 1, or stock is negative; the buy grid is then
                                    // swapped for Stack_Daili with a status text. Stock of exactly
                                    // 0 does not trigger this.
                                    if (JsonProduct.IsSell == 0 || JsonProduct.ShopInfoModel.IsClose == 1 || JsonProduct.RepertoryCount < 0)
                                    {
                                        Grid_buy.IsVisible = false;
                                        Stack_Daili.IsVisible = true;
                                        btn_Dali.Text = "商品已下架";
                                        btn_Dali.TextColor = Color.FromHex("#363636");
                                    }
                                }
                            }
                        }
                        // The tax label shows only when SuiFei parses to a positive number: "3.5"
                        // shows it with the raw text "3.5", while "0" or non-numeric text leaves
                        // it hidden.
                        if (!string.IsNullOrWhiteSpace(JsonProduct.SuiFei))
                        {
                            double fei = 0;
                            try
                            {
                                fei = Convert.ToDouble(JsonProduct.SuiFei);
                            }
                            catch
                            {
                                fei = 0;
                            }
                            if (fei > 0)
                            {
                                lbl_SuiFei.Text = "税费¥" + JsonProduct.SuiFei;
                                lbl_SuiFei.IsVisible = true;
                            }
                        }
                        img_ProductImg.Source = JsonProduct.OriginalImage.ToString();
                        // Prices are shown with two decimals; 12.5 shows "¥12.50" and 12.56 shows
                        // "¥12.56".
                        lbl_Price.Text = "¥" + JsonProduct.ShopPrice.ToString("0.00");
                        // count holds stock as text for the quantity stepper; 查询库存及价格 later
                        // replaces it with the chosen spec's stock.
                        lbl_Stock.Text = "库存" + JsonProduct.RepertoryCount.ToString() + "件";
                        lbl_hongBao.Text = "¥" + JsonProduct.FavourableHongBao.ToString();
                        count = JsonProduct.RepertoryCount.ToString();
                        lbl_ProductName.Text = JsonProduct.Name;
                        lbl_ShopPrice.Text = "¥" + JsonProduct.ShopPrice.ToString("0.00");
                        lbl_ShopMarketPrice.Text = "¥" + JsonProduct.MarketPrice.ToString("0.00");
                        lbl_ShopBuyCount.Text = "售出:" + JsonProduct.BuyCount.ToString();
                        lbl_ShopFeeType.Text = "快递:" + JsonProduct.FeeDesc.ToString();
                        // Image URLs are pulled from the Wap_desc HTML; with none, the web view
                        // shows inline placeholder HTML, otherwise it loads the detail page for
                        // this product guid.
                        img = Common.GetHtmlImageUrlList(JsonProduct.Wap_desc);
                        // The collected state is refreshed after each product load, but
                        // isCollected only sends a request when a user is logged in.
                        isCollected();
                        if (img.Length < 1)
                        {
                            lbl_DetilText.Text = "暂无商品详情";
                            var htmlSource = new HtmlWebViewSource();
                            htmlSource.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                            Web_Detil.Source = htmlSource;
                        }
                        else
                        {
                            Web_Detil.Source = Common.wfxDomain + "appProductDetailNew.aspx?id=" + ProductGuid;
                        }
                        // The spec list is requested last, after the product fields and labels it
                        // relies on have been set.
                        LoadSpecificationList();
                      }
                      catch
                      {
                        ihud.Show_Toast("数据获取失败");
                      }
                    });
                }
                catch
                {
                    // A failure before the main-thread post reaches this outer catch; parse errors
                    // inside the post are handled by the inner one.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("数据获取失败");
                    });
                }
            };
            // A network failure only shows a toast; the Completion path does not run, so the
            // LoginClass fields keep their current values.
            msg.Cancel += (errorData, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品详情数据出错");
                });
            };
            NetHelper.GetStringByUrl(URl, msg);
        }

        /// <summary>
        /// The spec list is fetched only while QueryData is empty, so later product loads do not
        /// reload it; 单选产品规格默认广播 handles the reply and 单选产品默认规格 handles failure.
        /// </summary>
        void LoadSpecificationList()
        {
            if (QueryData.Count > 0) return;
            string URl = Common.appDomain + "SpecificationList1226/" + ProductGuid;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += 单选产品规格默认广播;
            msg.Cancel += 单选产品默认规格;
            NetHelper.GetStringByUrl(URl, msg);
        }

        /// <summary>
        /// Builds the Detail query from two comma lists that each end in one extra character; for
        /// example specname1 "Color,Size," and ids "12,34," give "Color,12|Size,34". It returns
        /// early while lbl_Style still shows its prompt text or when no ids are given.
        /// </summary>
        void 查询库存及价格(string specname1, string Specvalueid1)
        {
            if (lbl_Style.Text.Contains("请选择"))
            {
                return;
            }

            // The last character of each list is cut off, so both lists need at least one
            // character at this point.
            specname1 = specname1.Substring(0, specname1.Length - 1);
            if (string.IsNullOrEmpty(Specvalueid1)) return;
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);
            string[] specnames = specname1.Split(',');
            string[] specvalueids = Specvalueid1.Split(',');
            string numbername = string.Empty;
            for (int i = 0; i < specnames.Length; i++)
            {
                // Pairs with an empty name or id are skipped; the id list must have at least as
                // many entries as the name list for the index to stay in range.
                if (!string.IsNullOrEmpty(specnames[i]) && !string.IsNullOrEmpty(specvalueids[i]))
                {
                    numbername = numbername + specnames[i] + "," + specvalueids[i] + "|";
                }
            }
            // This drops the final "|" separator; the joined value is stored on the page and in
            // LoginClass for the order.
            numbername = numbername.Substring(0, numbername.Length - 1);
            orderSpecvalueData = numbername;
            orderSpecnam = specname1;
            LoginClass.SpecificationName = specname1;
            LoginClass.Product_Spec = numbername;
            string URl = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + numbername;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (senders, ee) =>
            {
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());


                    // The reply's Specification property becomes the spec record; a null result
                    // marks the product off sale, and a parse error lands in the empty catch,
                    // leaving the UI unchanged.
                    SpecificationProudct_New specNew = JsonConvert.DeserializeObject<SpecificationProudct_New>(jobj["Specification"].ToString());
                    if (specNew != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            count = specNew.GoodsStock.ToString();
                            // A zero spec price falls back to ShopMoneny; a non-zero price is
                            // shown and becomes the new ShopMoneny. With product 10, spec A at 12
                            // shows 12, and a later spec B at 0 still shows 12.
                            if (specNew.GoodsPrice.Equals(decimal.Zero))
                            {
                                lbl_Price.Text = "¥" + ShopMoneny.ToString("0.00");
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");
                                ShopMoneny = specNew.GoodsPrice;
                            }
                            lbl_Stock.Text = "库存" + specNew.GoodsStock.ToString() + "件";
                            int num = specNew.GoodsStock;
                            lbl_Stock_Hid.Text = num.ToString();
                            // Stock under 1 disables submit; otherwise submit is enabled and its
                            // text depends on the 立即购买 flag.
                            if (num < 1)
                            {
                                btn_Submit.IsEnabled = false;
                                btn_Submit.Text = "商品已下架";
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                            }
                            else
                            {
                                btn_Submit.IsEnabled = true;
                                btn_Submit.TextColor = Color.White;
                                // Every in-stock spec change resets the quantity to 1, so a
                                // quantity picked for the previous spec is not carried over.
                                LoginClass.Product_Qty = "1";
                                ety_number.Text = LoginClass.Product_Qty;
                                if (立即购买)
                                {
                                    btn_Submit.Text = "立即购买";
                                }
                                else
                                {
                                    btn_Submit.Text = "加入红包袋";
                                }
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_Submit.IsEnabled = false;
                            btn_Submit.Text = "商品已下架";
                            btn_Submit.TextColor = Color.Black;
                            lbl_Stock.Text = "库存:0件";
                            lbl_Price.Text = "¥" + LoginClass.Product_Price;
                        });
                    }
                }
                catch
                {
                }
            };
            // A network failure shows a toast and leaves price, stock and the button as they were.
            msg.Cancel += (error, tage) =>
            {
                ihud.Show_Toast("当前网络不可用");
            };
            NetHelper.GetStringByUrl(URl, msg);
        }

        /// <summary>
        /// Repaints spec option items in QueryData by colour state: #f60 background marks a
        /// selected item, #ccc text with Proint 1 marks an unavailable one, #363636 on #f7f7f7 is
        /// normal, and items whose index is 1 are never reset. An empty specname resets locally
        /// without a request.
        /// </summary>
        void 产品规格点击规则(string specname, string specid, string name, string disabled, string 大类)
        {

            if (string.IsNullOrEmpty(specname))
            {

                foreach (var item in QueryData)
                {
                    foreach (var item1 in item.Specification)
                    {
                        if (item1.bColor != Color.FromHex("f60"))
                        {
                            if (item1.index != 1)
                            {
                                item1.tColor = Color.FromHex("#363636");
                                item1.bColor = Color.FromHex("#f7f7f7");
                            }
                        }
                    }
                }
            }
            else
            {
                if (specname.Contains("+"))
                {
                    // A '+' in the names is swapped for 'ℰ' before they go into the query string,
                    // where a raw '+' is commonly read as a space.
                    specname = specname.Replace('+', 'ℰ');
                }
                if (name.Contains("+"))
                {
                    name = name.Replace('+', 'ℰ');
                }
                // The server returns the option ids to mark unavailable for this click, read from
                // the SpecificationProudct list.
                string URl = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid + "&specname=" + specname + "&specid=" + specid + "&name=" + name;
                AsyncMsg msg = new AsyncMsg();
                msg.Completion += (JsonData, Jsonee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                List<Specification> spec = NetHelper.LoadTry<Specification>(JsonData, "SpecificationProudct");
                                // First every group except the clicked one (大类) is reset, skipping
                                // items that are selected, have index 1 or are marked with Proint,
                                // so the clicked group keeps its current look.
                                foreach (var item in QueryData)
                                {
                                    if (!item.SpecValueName.Equals(大类))
                                    {
                                        foreach (var item1 in item.Specification)
                                        {
                                            if (item1.index != 1 && item1.Proint != 1)
                                            {
                                                if (item1.bColor != Color.FromHex("#f60"))
                                                {
                                                    item1.tColor = Color.FromHex("#363636");
                                                    item1.bColor = Color.FromHex("#f7f7f7");
                                                }
                                            }
                                        }
                                    }
                                }
                                // Both the "disabled" branch and the other branch mark returned
                                // options the same way when the reply has items: each SpecName
                                // finds its group by SpecValueName and each SpecValueid its item.
                                // For example, Size/34 greys item 34 in group Size and sets its
                                // Proint to 1.
                                if (disabled.Equals("disabled"))
                                {
                                    if (spec.Count > 0)
                                    {
                                        foreach (var item in spec)
                                        {
                                            foreach (var item1 in QueryData)
                                            {
                                                if (item.SpecName.Equals(item1.SpecValueName))
                                                {
                                                    foreach (var item2 in item1.Specification)
                                                    {
                                                        if (item.SpecValueid.Equals(item2.SpecValueid))
                                                        {
                                                            item2.tColor = Color.FromHex("#ccc");
                                                            item2.bColor = Color.FromHex("#f7f7f7");
                                                            // Proint is set to 1 here and not reset by these
                                                            // methods, so a marked item is skipped by every
                                                            // later reset that checks Proint.
                                                            item2.Proint = 1;
                                                        }
                                                        else
                                                        {
                                                            if (item2.index != 1 && item2.Proint != 1)
                                                            {
                                                                if (item2.bColor != Color.FromHex("#f60"))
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
                                    else
                                    {
                                        // With an empty reply under "disabled", every item that is
                                        // not selected, not index 1 and not already greyed returns
                                        // to normal; greyed items keep their grey text.
                                        foreach (var item in QueryData)
                                        {
                                            foreach (var item1 in item.Specification)
                                            {
                                                if (item1.bColor != Color.FromHex("#f60"))
                                                {
                                                    if (item1.index != 1)
                                                    {
                                                        if (item1.tColor != Color.FromHex("#ccc"))
                                                        {
                                                            item1.tColor = Color.FromHex("#363636");
                                                            item1.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                else
                                {

                                    if (spec.Count > 0)
                                    {
                                        foreach (var item in spec)
                                        {
                                            foreach (var item1 in QueryData)
                                            {
                                                if (item.SpecName.Equals(item1.SpecValueName))
                                                {
                                                    foreach (var item2 in item1.Specification)
                                                    {
                                                        if (item.SpecValueid.Equals(item2.SpecValueid))
                                                        {
                                                            item2.tColor = Color.FromHex("#ccc");
                                                            item2.bColor = Color.FromHex("#f7f7f7");
                                                            item2.Proint = 1;
                                                        }
                                                        else
                                                        {
                                                            if (item2.index != 1 && item2.Proint != 1)
                                                            {
                                                                if (item2.bColor != Color.FromHex("#f60"))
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
                                    else
                                    {
                                        // With an empty reply otherwise, only groups that have a
                                        // selected item change: each item is checked against the
                                        // selected items in order, reset whenever one with a
                                        // different SpecName comes before a match, and left alone
                                        // once a match is found. With one selected item per group,
                                        // items sharing its SpecName stay as they are.
                                        foreach (var item in QueryData)
                                        {
                                            var result = item.Specification.Where(a => a.bColor == Color.FromHex("#f60")).ToList();
                                            if (result.Count > 0)
                                            {
                                                foreach (var item1 in item.Specification)
                                                {
                                                    foreach (var item2 in result)
                                                    {
                                                        if (item1.SpecName == item2.SpecName)
                                                        {
                                                            break;
                                                        }

                                                        else
                                                        {
                                                            if (item1.index != 1)
                                                            {
                                                                item1.tColor = Color.FromHex("#363636");
                                                                item1.bColor = Color.FromHex("#f7f7f7");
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
                // A failed stock request leaves the option colours unchanged.
                msg.Cancel += (ErrorData, Error) =>
                {

                };

                NetHelper.GetStringByUrl(URl, msg);
            }

        }


        /// <summary>
        /// Only a logged-in user is checked; a reply containing "true" anywhere counts as
        /// collected, and the colour set here is the one the collect tap reads back.
        /// </summary>
        public void isCollected()
        {
            if (LoginClass.IsLogin)
            {
                AsyncMsg msg = new AsyncMsg();
                string Url = Common.appDomain + "collectcheck/?ProductGuid=" + ProductGuid + "&MemLoginID=" + LoginClass.Login_MemLoginID;
                msg.Completion += (senders, ee) =>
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
                NetHelper.GetStringByUrl(Url, msg);
            }
        }



        /// <summary>
        /// iscCollect works as a one-at-a-time lock: it is cleared before the delete request and
        /// set back once the parsed reply has been checked, or in Cancel; while it is false, calls
        /// only show a wait toast.
        /// </summary>
        public void CancelCollected()
        {
            if (iscCollect)
            {
                iscCollect = false;
                AsyncMsg msg = new AsyncMsg();
                string Url = Common.appDomain + "mycollect/delete/?Guid=" + ProductGuid + "&memLoginID=" + LoginClass.Login_MemLoginID;
                msg.Completion += (senders, ee) =>
                {
                    try
                    {
                        JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                        // Success needs a non-empty body and a "return" value of "200"; the stored
                        // collect count is then lowered as text, for example "5" becomes "4".
                        if (!string.IsNullOrEmpty(senders.ToString()) && jobj["return"].ToString().Equals("200"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("取消收藏成功");
                                img_Collect.TextColor = Color.FromHex("#9d9d9d");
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
                        // The hud is dismissed on the main thread after either outcome, so a
                        // success or error message does not stay on screen.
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
                // On network failure the lock is released so a later tap can try again.
                msg.Cancel += (ErrorData, Error) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("收藏错误");
                    });
                    iscCollect = true;
                };
                NetHelper.GetStringByUrl(Url, msg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络较慢请稍后");
                });
            }
        }




    }
}
