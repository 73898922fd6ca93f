/*
 * Product detail page for company customers: it loads a product from the server, shows its price,
 * stock, carousel images and HTML detail, and lets a logged-in member add it to a VIP gift bag.
 * LoadProduct fetches the product, clears and refills the static LoginClass fields, passes the
 * image list to the carousel through LoadFilpData, and then starts LoadSpecificationList. 查询库存及价格
 * turns a chosen specification set into a stock and price lookup that overwrites count and
 * ShopMoneny, and 产品规格点击规则 recolours specification options from a server list of unavailable
 * combinations. btn_FreeGifts_Clicked reads count, ShopMoneny and the LoginClass fields when it
 * posts to the gift-bag endpoint, so the specification lookup has to finish before a correct add
 * is possible. Scroll_Details_Scrolled swaps the scroll view for the web detail view once, when
 * the user nears the bottom.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter;
using Zoo = com.norvirex.mall.Views.PinTuan.Zoo;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyShopDetil : ContentPage
    {
        /// <summary>
        /// Product-level price saved by LoadProduct, so that a specification whose price is 0 can
        /// fall back to it in 查询库存及价格.
        /// </summary>
        private decimal productShopPrice;

        // 加载商品信息
        private void LoadProduct()
        {
            
            // AsyncMsg carries Completion and Cancel events; both handlers are attached here
            // before GetStringByUrl starts the request, which then raises one of them.
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "product/" + ProductGuid;

            //调取产品规格区域数据
            am.Completion += (senders, ee) =>
            {
                // LoginClass fields are static and shared across pages, so they are cleared first;
                // if parsing then fails, the previous product's selection does not carry over into
                // this one.
                LoginClass.Product_Guid = string.Empty;
                LoginClass.Product_Qty = string.Empty;
                LoginClass.Product_Price = string.Empty;
                LoginClass.SpecificationName = string.Empty;
                LoginClass.Product_Spec = string.Empty;
                LoginClass.Product_img = string.Empty;
                try
                {
                    // Only this inner block touches controls, so it is queued to the UI thread;
                    // LoadSpecificationList at the end of the outer handler runs right after
                    // queuing and can start before this block has run.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                        // LoadTryTwo gives a JObject whose ProductInfo node is deserialized; a
                        // missing node or field throws here, and the catch below shows a toast and
                        // leaves every later label unset.
                        var entity = Newtonsoft.Json.JsonConvert.DeserializeObject<Product>(NetHelper.LoadTryTwo(senders.ToString())["ProductInfo"].ToString());
                        //2017-12-08 对itme.MultiImages处理 
                        string topImage = entity.MultiImages;
                        // Local callback used only to receive the carousel list that LoadFilpData
                        // builds from topImage.
                        AsyncMsg flipMsg = new AsyncMsg();

                        LoginClass.Product_Guid = entity.Guid.ToString();
                        LoginClass.Product_img = entity.SmallImage.ToString();
                        LoginClass.Product_Name = entity.Name;
                        LoginClass.ShopMemLoginID = entity.MemLoginID;
                        LoginClass.ShopName = entity.ShopName;
                        // The quantity starts at 1 for each loaded product.
                        LoginClass.Product_Qty = "1";
                        LoginClass.ProductNum = entity.ProductNum;
                        //2017-09-20 修改 获取店铺ID 保存
                        LoginClass.StoreID = entity.ShopID.ToString();
                        //2017-12-07 保存分享链接图片地址
                        Orimg = entity.SmallImage.ToString();
                        //2017-12-7 修改获取商品价格
                        ShopMoneny = entity.ShopPrice;
                        // Kept apart from ShopMoneny, which a specification lookup can overwrite.
                        productShopPrice = ShopMoneny;
                        // The sender is the List<Zoo> from LoadFilpData; the carousel is made
                        // square (height equal to screen width) and shows indicators only when
                        // there are two or more images.
                        flipMsg.Completion += (tag, e) => Device.BeginInvokeOnMainThread(() =>
                        {
                            grid_CarouselView.HeightRequest = App.ScreenWidth;
                            var value = (List<Zoo>)tag;
                            if (value.Count > 1)
                            {
                                CarouselZoos.ShowIndicators = true;
                            }


                            CarouselZoos.ItemsSource = value;

                        });


                        //2017-12-08 加载滚动图片
                        LoadFilpData(flipMsg, topImage);

                        // The product is shown as off the shelf when it is not on sale (IsSell 0),
                        // its shop is closed (IsClose 1) or its stock is negative; a stock of
                        // exactly 0 does not take this branch.
                        if (!string.IsNullOrEmpty(entity.IsSell.ToString()))
                        {
                            if (!string.IsNullOrEmpty(entity.ShopInfoModel.IsClose.ToString()))
                            {
                                if (!string.IsNullOrEmpty(entity.RepertoryCount.ToString()))
                                {
                                    if (string.IsNullOrEmpty(entity.ShopInfoModel.IsClose.ToString()))
                                    {
                                        entity.ShopInfoModel.IsClose = 0;
                                    }
                                    if (entity.IsSell == 0 || entity.ShopInfoModel.IsClose == 1 || entity.RepertoryCount < 0)
                                    {//下架
                                        Grid_buy.IsVisible = false;
                                        Stack_Daili.IsVisible = true;
                                        btn_Dali.Text = "商品已下架";
                                        btn_Dali.TextColor = Color.FromHex("#363636");
                                    }
                                }
                            }
                        }
                        // The cashback percentage is kept as a string, with "0" when the product
                        // has none, so the Convert below always has a number to parse.
                        if (!entity.WdgradeCashbackP1.HasValue)
                        {
                            LoginClass.WdgradeCashbackP1 = "0";
                        }
                        else
                        {
                            LoginClass.WdgradeCashbackP1 = entity.WdgradeCashbackP1.ToString();
                        }
                        // Discounted price = shop price × (1 − percentage / 100); for example, 100
                        // with a percentage of 15 gives 100 × 0.85 = 85.
                        Vipproduct = Convert.ToDecimal(entity.ShopPrice) * (1 - Convert.ToDecimal(LoginClass.WdgradeCashbackP1) / 100);
                       
                        // The tax label appears only when SuiFei parses to a positive number; text
                        // that does not parse counts as 0 and the label stays hidden.
                        if (!string.IsNullOrWhiteSpace(entity.SuiFei))
                        {
                            double suifei =0;
                            try
                            {
                                suifei = Convert.ToDouble(entity.SuiFei);
                            }
                            catch
                            {
                                suifei = 0;
                            }
                            if (suifei >0)
                            {
                                lbl_SuiFei.Text = "税费¥" + entity.SuiFei;
                                lbl_SuiFei.IsVisible = true;
                            }
                        }

                        img_ProductImg.Source = entity.OriginalImage.ToString();
                        // lbl_Price is fixed to two decimals, while lbl_ShopPrice below uses the
                        // default decimal format.
                        lbl_Price.Text = "¥" + entity.ShopPrice.ToString("0.00");
                        lbl_Stock.Text = "库存" + entity.RepertoryCount.ToString() + "件";
                        // count holds the stock as a string; 查询库存及价格 replaces it with the
                        // specification stock, and btn_FreeGifts_Clicked checks the quantity
                        // against it.
                        count = entity.RepertoryCount.ToString();
                        lbl_ProductName.Text = entity.Name;
                        lbl_ShopPrice.Text = "¥" + entity.ShopPrice.ToString();
                        lbl_ShopBuyCount.Text = "售出:" + entity.BuyCount.ToString();
                        lbl_ShopFeeType.Text = "快递:" + entity.FeeDesc.ToString();
                        // img holds the image URLs found in the mobile HTML description;
                        // Scroll_Details_Scrolled also reads it and skips the web swap when it is
                        // empty.
                        img = Common.GetHtmlImageUrlList(entity.Wap_desc);
                        if (img.Length < 1)
                        {
                            lbl_DetilText.Text = "暂无商品详情";
                            HtmlWebViewSource html = new HtmlWebViewSource();
                            html.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                            Web_Detil.Source = html;
                            // This return leaves only the UI lambda; the outer handler still goes
                            // on to call LoadSpecificationList.
                            return;
                        }

                        // When the description has images, the web view loads the server's detail
                        // page for this ProductGuid.
                        Web_Detil.Source = Common.wfxDomain + "appProductDetailNew.aspx?id=" + ProductGuid;
                        }
                        catch
                        {
                            ihud.Show_Toast("数据获取失败");
                        }
                    });
                    // Called from the network callback thread, not the UI thread.
                    LoadSpecificationList();
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("数据获取失败");
                    });
                }
            };

            // A failed request shows a toast and leaves the fields cleared at the top of the
            // completion handler untouched.
            am.Cancel += (errorData, error) => Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("商品详情数据出错");
            });

            // Starts the request; the handlers above run when it completes or fails.
            NetHelper.GetStringByUrl(url, am);

        }



        //2016-12-09 Web加载完成事件 

        private void Web_Details_Navigated(object sender, WebNavigatedEventArgs e)
        {
            //2016-12-06 增加浏览商品浏览量
            记录商品详情(2);
        }

        //加载所有规格 ,获取json,填上用户添加到页面
        private void LoadSpecificationList()
        {
            // QueryData holds the specification groups already loaded, so a non-empty list means
            // the page does not request them again.
            if (this.QueryData.Count > 0)
            {//如果商品规格存在不再加载
                return;
            }

            // The results are handled by 产品规格成功回调 or 产品规格失败回调, attached below before the request
            // starts.
            string urls = Common.appDomain + "SpecificationList1226/" + ProductGuid;
            AsyncMsg am = new AsyncMsg();
            am.Completion += 产品规格成功回调;
            am.Cancel += 产品规格失败回调;
            NetHelper.GetStringByUrl(urls, am);
        }

        /// <summary>
        /// Both inputs are comma-terminated lists of equal length, for example "Color,Size," and
        /// "12,34,"; they are paired into "Color,12|Size,34", which is stored in orderSpecvalueData
        /// and LoginClass.Product_Spec and sent as the Detail query value.
        /// </summary>
        void 查询库存及价格(string specname1, string Specvalueid1)
        {
            // While the style label still shows the "请选择" prompt, not every group has been chosen,
            // so no lookup is made.
            if (lbl_Style.Text.Contains("请选择"))
            {
                return;
            }
            // The last character is taken to be the trailing separator and is dropped before
            // splitting.
            specname1 = specname1.Substring(0, specname1.Length - 1);

            if (String.IsNullOrEmpty(Specvalueid1))
            {
                return;
            }
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);
            string[] specnameArr = specname1.Split(',');

            string[] SpecidArr = Specvalueid1.Split(',');
            //2017-10-12 拼接orderSpecvalueData
            string orderSpecvalueDatas = string.Empty;

            // SpecidArr is indexed with specnameArr's index, so it must be at least as long; pairs
            // with an empty name or id are left out.
            for (int j = 0; j < specnameArr.Length; j++)
            {
                if (!string.IsNullOrEmpty(specnameArr[j]) && !string.IsNullOrEmpty(SpecidArr[j]))
                {
                    orderSpecvalueDatas += specnameArr[j] + "," + SpecidArr[j] + "|";
                }
            }
            // Drops the final '|' from the joined pairs.
            orderSpecvalueDatas = orderSpecvalueDatas.Substring(0, orderSpecvalueDatas.Length - 1);
            orderSpecvalueData = orderSpecvalueDatas;

            orderSpecnam = specname1;

            LoginClass.SpecificationName = specname1;
            LoginClass.Product_Spec = orderSpecvalueDatas;
            // The Detail value is added to the URL as built, without escaping.
            string Vip_Url = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + orderSpecvalueDatas;
            AsyncMsg am = new AsyncMsg();
            am.Completion += (senders, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This block already runs on the UI thread; the inner BeginInvokeOnMainThread
                    // queues the label updates once more.
                    var d = NetHelper.LoadTryTwo(senders.ToString());
                    var specNew = Newtonsoft.Json.JsonConvert.DeserializeObject<SpecificationProudct_New>(d["Specification"].ToString());
                    if (specNew != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Replacing count makes the quantity check in btn_FreeGifts_Clicked
                            // use this specification's stock rather than the product's.
                            count = specNew.GoodsStock.ToString();
                            // A price of 0 for a specification means "use the product price", and
                            // ShopMoneny goes back to the product price in that case.
                            if (specNew.GoodsPrice.Equals(0))
                            {
                                ShopMoneny = productShopPrice;
                                lbl_Price.Text = "¥" + ShopMoneny.ToString("0.00");
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");
                                ShopMoneny = specNew.GoodsPrice;
                            }
                            lbl_Stock.Text = "库存" + specNew.GoodsStock.ToString() + "件";
                            var ssa = specNew.GoodsStock;
                            lbl_Stock_Hid.Text = ssa.ToString();

                            // With stock below 1 the add button is disabled, and the price label
                            // shows LoginClass.Product_Price, which LoadProduct clears and only
                            // btn_FreeGifts_Clicked sets.
                            if (ssa < 1)
                            {//库存小于1
                                btn_FreeGifts.IsEnabled = false;
                                btn_FreeGifts.Text = "商品已售罄";
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                            }
                            else
                            {
                                btn_FreeGifts.IsEnabled = true;
                                btn_FreeGifts.Text = "加入赠品袋";
                                btn_FreeGifts.TextColor = Color.White;
                                // The quantity goes back to 1 whenever the chosen specification is
                                // in stock.
                                LoginClass.Product_Qty = "1";
                            }
                        });

                    }
                    else
                    {
                        // A null specification is treated as sold out, with stock shown as 0 and
                        // the button text in black.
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
            // On a network failure only a toast is shown; the previous price, stock and button
            // state stay as they were.
            am.Cancel += (error, tage) =>
            {
                ihud.Show_Toast("当前网络不可用");
            };
            NetHelper.GetStringByUrl(Vip_Url, am);
        }

        //2016-12-09 兼容地址
        void 产品规格点击规则(string specname, string specid, string name, string disabled, string 大类)
        {
            // Colour codes act as state here: a #f60 background marks the selected option, #ccc
            // text and Proint 1 mark a disabled one, and index 1 options are never reset. With an
            // empty specname, every option that is neither selected nor index 1 goes back to the
            // default colours.
            if (string.IsNullOrEmpty(specname))
            {
                foreach (var item in this.QueryData)
                {
                    foreach (var item1 in item.Specification)
                    {
                        if (item1.bColor != Color.FromHex("f60") && item1.index != 1)
                        {
                            item1.tColor = Color.FromHex("#363636");
                            item1.bColor = Color.FromHex("#f7f7f7");
                        }
                    }
                }
                return;
            }
            // In a decoded query string '+' reads as a space, so these values carry 'ℰ' in its
            // place; specid is sent unchanged.
            if (specname.Contains("+"))
            {
                specname = specname.Replace('+', 'ℰ');
            }
            if (name.Contains("+"))
            {
                name = name.Replace('+', 'ℰ');
            }
            string urls = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid + "&specname=" + specname + "&specid=" + specid + "&name=" + name;
            AsyncMsg am = new AsyncMsg();
            am.Completion += (JsonData, Jsonee) => Device.BeginInvokeOnMainThread(() =>
            {
                // Each returned specification is handled as an unavailable combination, matched to
                // a group by SpecName and to an option by SpecValueid.
                var models = NetHelper.LoadTry<Specification>(JsonData, "SpecificationProudct");

                // First pass: options in every group except the clicked one (大类) go back to
                // default colours unless they are index 1, disabled through Proint or selected.
                foreach (var itme in QueryData)
                {
                    if (!itme.SpecValueName.Equals(大类))
                    {//相同大类同级别不准改变状态
                        foreach (var iten in itme.Specification)
                        {
                            if (iten.index != 1 && iten.Proint != 1 && iten.bColor != Color.FromHex("#f60"))
                            {
                                iten.tColor = Color.FromHex("#363636");
                                iten.bColor = Color.FromHex("#f7f7f7");
                            }
                        }
                    }
                }
                // With a non-empty server list, both branches mark the same options disabled; they
                // differ only when the list is empty.
                if (disabled.Equals("disabled"))
                {
                    if (models.Count > 0)
                    {//所有禁用的规格 
                        foreach (var item in models)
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
                                        else if (item2.index != 1 && item2.Proint != 1 && item2.bColor != Color.FromHex("#f60"))
                                        {
                                            item2.tColor = Color.FromHex("#363636");
                                            item2.bColor = Color.FromHex("#f7f7f7");
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // Disabled click with nothing returned: every unselected, non-index-1
                        // option whose text is not #ccc, in all groups including the clicked one,
                        // goes back to default colours.
                        foreach (var itme in QueryData)
                        {
                            foreach (var iten in itme.Specification)
                            {
                                // The #ccc text test keeps options disabled earlier in their
                                // greyed state.
                                if (iten.bColor != Color.FromHex("#f60") && iten.index != 1 && iten.tColor != Color.FromHex("#ccc"))
                                {
                                    iten.tColor = Color.FromHex("#363636");
                                    iten.bColor = Color.FromHex("#f7f7f7");
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (models.Count > 0)
                    {//所有禁用的规格
                        foreach (var item in models)
                        {
                            foreach (var item1 in QueryData)
                            {
                                if (item.SpecName.Equals(item1.SpecValueName))
                                {
                                    foreach (var item3 in item1.Specification)
                                    {
                                        if (item.SpecValueid.Equals(item3.SpecValueid))
                                        {
                                            item3.tColor = Color.FromHex("#ccc");
                                            item3.bColor = Color.FromHex("#f7f7f7");
                                            item3.Proint = 1;
                                        }
                                        else if (item3.index != 1 && item3.Proint != 1 && item3.bColor != Color.FromHex("#f60"))
                                        {
                                            item3.tColor = Color.FromHex("#363636");
                                            item3.bColor = Color.FromHex("#f7f7f7");
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {//当前选中的规格
                        // Enabled click with nothing returned: only groups that have a selected
                        // (#f60) option are touched.
                        foreach (var itme in QueryData)
                        {
                            var List = itme.Specification.Where(a => a.bColor == Color.FromHex("#f60")).ToList();
                            if (List.Count > 0)
                            {
                                foreach (var iten in itme.Specification)
                                {
                                    foreach (var item2 in List)
                                    {
                                        // An option whose SpecName matches the first selected
                                        // entry stops the inner loop untouched; any other option
                                        // is reset for each selected entry it is compared with,
                                        // unless it is index 1.
                                        if (iten.SpecName == item2.SpecName)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            if (iten.index != 1)
                                            {
                                                iten.tColor = Color.FromHex("#363636");
                                                iten.bColor = Color.FromHex("#f7f7f7");
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            });
            // On failure the options keep the colours from earlier clicks.
            am.Cancel += (ErrorData, Error) => { };
            NetHelper.GetStringByUrl(urls, am);
        }




        /// <summary>
        /// topImage is a comma-separated list of image URLs; each becomes a Zoo with an empty name,
        /// and am's Completion gets the list as sender and the raw string as its second argument.
        /// An empty topImage gives a toast and never raises Completion, so the carousel keeps its
        /// old source.
        /// </summary>
        public void LoadFilpData(AsyncMsg am, String topImage)
        {
            List<Zoo> zoos = new List<Zoo>();
            if (string.IsNullOrEmpty(topImage))
            {
                Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("商品无主图"); });
                return;
            }
            string[] dallyFilm = topImage.Split(',');
            // A trailing comma yields a final Zoo whose ImageUrl is empty.
            for (int x = 0; x < dallyFilm.Count(); x++)
            {
                string imgUrl = dallyFilm[x];
                zoos.Add(new Zoo() { ImageUrl = imgUrl, Name = "" });
            }
            if (am != null)
            {
                am.OnCompletion(zoos, topImage);
            }
        }

        /// <summary>
        /// 点击赠品按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btn_Gift_ClickedAsync(object sender, EventArgs e)
        {
            // Logged in, member and not yet claimed: opens the gift bag, but only when BuyPrice
            // shows something has been added; after a claim (IsComfirmVip not "0") the list of
            // claimed products is opened instead. Without login, the login page opens with
            // JumpType "vipshop" and this page as the return target.
            if (LoginClass.IsLogin)
            {
                //IsWDStore !=0  && IsPayVip!=0
                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {
                    //判断会员是否已经领取过体会会员 1 领取过 0 未领取
                    if (LoginClass.IsComfirmVip.Equals("0"))
                    {
                        // BuyPrice is the running bag total that btn_FreeGifts_Clicked raises on
                        // each successful add, so 0 means nothing has been added yet.
                        if (LoginClass.BuyPrice == 0)
                        {
                            ihud.Show_Toast("亲，您的赠品袋还没有商品哦");
                            return;
                        }
                        ViewHelper.OpenPage(new VipGiftBag(), false, false);
                    }
                    else
                    {
                        //进入已领取产品列表
                        ViewHelper.OpenPage(new VIPShopList(), false, false);
                    }

                }
                else
                {
                    // Members who fail the Login_isWDStore / IsPayVip test are asked whether to go
                    // to the membership page.
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                    }
                    return;
                }
            }
            else
            {
                //未登录
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpType = "vipshop",
                    JumpPage = this,
                }, false, false);
            }
        }



        /// <summary>
        /// 点击领取0元购商品事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btn_JoinGift_Clicked(object sender, EventArgs e)
        {
            // Same eligibility test as btn_Gift_ClickedAsync, but an eligible member who has not
            // yet claimed gets the overlay and buy panel rather than a new page.
            if (!LoginClass.IsLogin)
            {//未登录
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpPage = this,
                    JumpType = "Cart",
                }, false, false);
            }
            else
            {//已登录
                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {//代表已经是体会会员
                    if (LoginClass.IsComfirmVip.Equals("0"))
                    {
                        //判断会员是否已经领取过体会会员 1 领取过 0 未领取
                        st_black.IsVisible = true;
                        // st_black and Stack_Buy are shown together, and each outcome of
                        // btn_FreeGifts_Clicked's request hides both.
                        Stack_Buy.IsVisible = true;
                        return;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("亲，您已经领取过了哦！"); });
                    }
                }
                else
                {
                    // Members who fail the test are offered the membership page; nothing else
                    // changes.
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                    }
                    return;
                }
            }
        }

        //点击添加购物车按钮事件
        void btn_FreeGifts_Clicked(object sender, EventArgs e)
        {

            // Without login, the login page opens with JumpType "Cart"; otherwise the input is
            // checked and the item is posted to AddVipCart.
            if (!LoginClass.IsLogin)
            {//未登录
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpPage = this,
                    JumpType = "Cart",
                }, false, false);
            }
            else
            {
                //2017-08-11 修改 【后台赠品珍惜下单无效修改版本 1.0.0 测试成功待发】
                AsyncMsg am = new AsyncMsg();
                // Quantity and price are written to LoginClass before any check, so a rejected
                // attempt still leaves them updated.
                LoginClass.Product_Qty = ety_number.Text;
                LoginClass.Product_Price = ShopMoneny.ToString("0.00");
                //规格选项是否为空
                if (lbl_Style.Text.Contains("请选择"))
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("亲，你还有规格没选哦"); });
                    return;
                }
                //输入数值是否正确
                if (!Regex.IsMatch(ety_number.Text + "", @"^-?[1-9]\d*$|^0$") || !int.TryParse(ety_number.Text, out _))
                {
                    // The pattern accepts an optional minus sign and an integer without leading
                    // zeros, or "0", and TryParse rejects values beyond int range; for example
                    // "05" fails here, while "-3" and "0" pass and are stopped by the check for
                    // values below 1.
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("请输入正确数值"); });
                    return;
                }
                // An empty count becomes "0", so any quantity of 1 or more is then reported as
                // over stock.
                if (string.IsNullOrEmpty(count))
                {
                    count = "0";
                }

                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                {//判断数量是否为空
                    LoginClass.Product_Qty = "0";
                }


                // Example: count "5" with quantity "6" gives 6 > 5 and the over-stock toast.
                if (Convert.ToInt32(LoginClass.Product_Qty) > Convert.ToInt32(count))
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("亲，超出库存咯"); });
                    return;
                }
                if (Convert.ToInt32(LoginClass.Product_Qty) < 1)
                {
                    Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("亲，商品数量不对哦"); });
                    return;
                }

                // New bag total = unit price × quantity + current BuyPrice; for example 12.50 × 2
                // + 30 = 55.00. It is saved to LoginClass.BuyPrice only when the server returns
                // "1".
                decimal ShopMonenycount = ShopMoneny * (Convert.ToInt32(LoginClass.Product_Qty));
                ShopMonenycount = ShopMonenycount + LoginClass.BuyPrice;
                var UPloadURl = Common.appDomain + "AddVipCart/";
                //添加采集
                am.Completion += (tag, ee) =>
                {
                    // The server's "return" field decides the outcome: "1" commits the totals,
                    // "0", "-3", "-1" and "error" show the server message and close the panel, and
                    // "-2" asks about membership; any other value changes nothing and the panel
                    // stays open.
                    JObject jobj = NetHelper.LoadTryTwo(tag.ToString());
                    if (jobj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉，添加错误");
                        });
                        return;
                    }
                    if (jobj["return"].ToString().Equals("1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            // On success the running total and item count shown in the page's
                            // spans are both updated.
                            LoginClass.BuyPrice = ShopMonenycount;
                            LoginClass.ShopNumber = LoginClass.ShopNumber + Convert.ToInt32(ety_number.Text);
                            Span_Buyprice.Text = LoginClass.BuyPrice.ToString("0.00");
                            Span_Number.Text = LoginClass.ShopNumber.ToString();
                            ihud.Show_Success(jobj["Message"].ToString());
                        });

                    }
                    else if (jobj["return"].ToString().Equals("0"))
                    {
                        //参数错误
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });

                    }
                    else if (jobj["return"].ToString().Equals("-3"))
                    {
                        //亲，赠品袋单品金额不能超过70元！
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });
                    }
                    else if (jobj["return"].ToString().Equals("-2"))
                    {
                        //提示会员不能购买赠品
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // For "-2" the panel stays open unless the user agrees to go to the
                            // membership page.
                            if (await DisplayAlert("温馨提示", jobj["Message"].ToString(), "是", "否"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.OpenPage(new AgentOrderPage(), false, false);
                                    Stack_Buy.IsVisible = false;
                                    st_black.IsVisible = false;
                                });

                            }
                        });
                        return;
                    }
                    else if (jobj["return"].ToString().Equals("-1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });
                    }
                    else if (jobj["return"].ToString().Equals("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });
                    }
                };
                // A network failure shows a toast and leaves the panel open and the totals
                // unchanged.
                am.Cancel += (tage, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("网络连接失败。");
                    });
                };
                // The form body is built by joining strings; the specification and name values
                // are escaped so each stays a single field.
                var Postdata = "MemLoginID=" + LoginClass.Login_MemLoginID + "&ProductGuid=" + LoginClass.Product_Guid + "&BuyNumber=" + LoginClass.Product_Qty + "&ShopPrice=" + LoginClass.Product_Price + "&ExtensionAttriutes=&SpecificationName=" + Uri.EscapeDataString(LoginClass.SpecificationName.Trim()) + "&SpecificationValue=" + Uri.EscapeDataString(LoginClass.Product_Spec.Trim()) + "&OriginalImge=" + LoginClass.Product_img + "&Name=" + Uri.EscapeDataString(LoginClass.Product_Name ?? "");

                // Sent as form data; the reply is handled by the Completion or Cancel handlers
                // above.
                NetHelper.Post_FormData(UPloadURl, Postdata, am);

            }
        }


        /// <summary>
        /// Fires the one-time swap to the web detail when ScrollY lies strictly between max − 20
        /// and max, where max = content height − view height; for example, content 2000 and view
        /// 800 give max 1200, so only ScrollY values strictly between 1180 and 1200 qualify.
        /// </summary>
        private void Scroll_Details_Scrolled(object sender, ScrolledEventArgs e)
        {
            Double ContentHeight = Scroll_Details.ContentSize.Height;
            Double ScrollViewHeight = Scroll_Details.Height;

            // img is set by LoadProduct; an empty list means there is no image detail to show.
            if (img.Length == 0)
            {
                return;
            }
            if (e.ScrollY - 20 > (ContentHeight - ScrollViewHeight - 40) && e.ScrollY - 20 < (ContentHeight - ScrollViewHeight - 20))
            {
                if (!IsShowWeb)
                {
                    return;
                }
                // Cleared before the work is queued, so later scroll events inside the window do
                // not start the swap again; only the catch below sets it back.
                IsShowWeb = false;

                try
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        //加载Web高度
                        Web_Detil.WidthRequest = App.ScreenWidth;
                        Web_Detil.HeightRequest = App.ScreenHeight;
                        await Scroll_Details.ScrollToAsync(Stack_topShopDetil, ScrollToPosition.End, true);
                        // WhenAny returns as soon as the first animation ends (the 300 ms label
                        // move), so the web view appears while the other two animations are still
                        // running.
                        await Task.WhenAny(
                            Scroll_Details.TranslateTo(0, 0, 500),
                            Web_Detil.TranslateTo(0, 0, 600),
                            lbl_ShopLine.TranslateTo(60, 0, 300)

                        );
                        Web_Detil.IsVisible = true;
                        Scroll_Details.IsVisible = false;

                    });
                }
                catch (Exception ex)
                {
                    // The catch covers only the call that queues the UI work; exceptions thrown
                    // inside the queued async lambda do not reach it.
                    NetHelper.SetLog("* 显示商品详情失败！ ErrMsg:", ex.Message);
                    IsShowWeb = true;
                }
            }
        }
    }
}
