/*
 * Shows one group-buy product and runs its purchase flow. On each appearance it fetches the
 * product, fills the image carousel, price labels and shared LoginClass values, and then loads the
 * open teams, whose countdown timers start once they arrive. The buy buttons set Ispintuan and the
 * displayed price and then open the specification sheet. Picking specifications prices the chosen
 * combination through 查询库存及价格 into the order* fields. 提交结算 reads those fields to open either the
 * team order page or the single-purchase order page. Scrolling to the bottom swaps the scroll view
 * for the detail WebView, and a WebView navigation to a URL containing '#' swaps it back.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.OrderDetail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanDetailPage : ContentPage
    {
        /// <summary>
        /// 商品Guid
        /// </summary>
        public string ProductGuid = string.Empty;
        /// <summary>
        /// Platform toast service, resolved through DependencyService when the page is built and
        /// used by every failure path below.
        /// </summary>
        Services.iHUD ihud = DependencyService.Get<Services.iHUD>();
        /// <summary>
        /// 成团人数
        /// </summary>
        int Number;
        /// <summary>
        /// Deadline copied from the product; CountDown measures the remaining time from
        /// StartTimeTime up to this value.
        /// </summary>
        DateTime EndTime;
        /// <summary>
        /// Captured once, when the page instance is created, and not refreshed in OnAppearing, so
        /// each countdown starts from EndTime minus this construction time.
        /// </summary>
        DateTime StartTimeTime = DateTime.Now;
        /// <summary>
        /// Discount percentages from the product; a price P becomes P - P * (value / 100), so with
        /// P = 100 and 20 the result is 80.
        /// </summary>
        decimal tuanyuanWD;
        decimal tuanzhangWd;
        string tadayNum = string.Empty;
        /// <summary>
        /// 库存
        /// </summary>
        string count = string.Empty;
        string Orimg = string.Empty;
        /// <summary>
        /// Team-leader price as a two-decimal string, the same value shown on btn_Buy.
        /// </summary>
        string FXshopprice = string.Empty;
        /// <summary>
        /// 图文详情的图片
        /// </summary>
        string[] img = new string[0];
        /// <summary>
        /// Open teams from the last 正在拼单 response; CountDown starts one timer per entry, and the
        /// list view is bound to the same objects so their Time* fields update in place.
        /// </summary>
        List<PinTuanTeam> MypintuanData = new List<PinTuanTeam>();
        /// <summary>
        /// These three order fields are filled by 查询库存及价格 or the buy buttons and read by 提交结算 when
        /// the order page is opened.
        /// </summary>
        string orderSpecnam = string.Empty;
        string orderSpecvalueData = string.Empty;
        /// <summary>
        /// Kept as a string because it is passed straight to the order pages and into
        /// LoginClass.Product_Price.
        /// </summary>
        string orderMoneny = string.Empty;
        /// <summary>
        /// 是否拼团购买
        /// </summary>
        bool Ispintuan = true;
        /// <summary>
        /// 倒计时是否继续
        /// </summary>
        bool State = true;
        /// <summary>
        /// Gate for the scroll-to-WebView transition: Scroll_Details_Scrolled clears it so the
        /// transition runs once, and a '#' navigation in the WebView sets it again.
        /// </summary>
        bool IsShowWeb = true;
        string Specvalueid { get; set; }
        string specname { get; set; }

        /// <summary>
        /// Specification groups behind the option buttons; each group's Specification items carry
        /// the colour, index and Proint fields that 产品规格点击规则 rewrites.
        /// </summary>
        private List<SpecificationProudct> _QueryData;
        public List<SpecificationProudct> QueryData
        {
            // Creates an empty list on first read, so LoadSpecificationList and 提交结算 can test
            // Count without checking for null.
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
        /// The product and its teams are reloaded every time the page appears, and State is set
        /// back to true first so the timers started by this reload keep ticking.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            State = true;
            加载商品信息();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the countdown timers started by CountDown.
            State = false;
        }

        /// <summary>
        /// The specification list has arrived; the option buttons are built on the main thread.
        /// </summary>
        void Sp(object JsonData, string Json)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                createSpec(JsonData);
            });
        }

        /// <summary>
        /// Requests the product by ProductGuid. The response is parsed before any UI work, and all
        /// control writes are queued on the main thread. The carousel is built through LoadFilpData
        /// with its own callback, separate from the label updates. A failed request only shows a
        /// toast.
        /// </summary>
        void 加载商品信息()
        {
            AsyncMsg am = new AsyncMsg();
            var url = Common.appDomain + "pintuan/GetPinTuanProductByProductguid/?productguid=" + ProductGuid;
            am.Completion += delegate (object JsonData, string ee)
             {
                 // The payload's "Data" node is deserialized into the product model that every
                 // assignment below reads.
                 JObject JJ = NetHelper.LoadTryTwo(JsonData.ToString());
                 Models.PinTuan product = JsonConvert.DeserializeObject<Models.PinTuan>(JJ["Data"].ToString());
                 var Multimgs = product.MultiImages;
                 // Callback for LoadFilpData, which calls it synchronously with the list of Zoo
                 // items before returning.
                 AsyncMsg am1 = new AsyncMsg();
                 am1.Completion += delegate (object tag, string d)
                 {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         // Makes the carousel square, as tall as the screen is wide.
                         grid_CarouselView.HeightRequest = App.ScreenWidth;
                         List<Zoo> LZ = (List<Zoo>)tag;
                         // Indicators appear only when there is more than one image.
                         if (LZ.Count > 1)
                         {
                             CarouselZoos.ShowIndicators = true;
                         }
                         CarouselZoos.ItemsSource = LZ;
                     });

                 };
                 LoadFilpData(am1, Multimgs);
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     // MultiImages is a comma-separated list; only its first entry is used, with
                     // "_300x300.jpg" or "_100x100.jpg" appended for the large and small
                     // thumbnails.
                     if (!string.IsNullOrEmpty(product.MultiImages))
                     {
                         string[] ss = product.MultiImages.Split(',');
                         LoginClass.Product_img = ss[0] + "_300x300.jpg";
                         Orimg = ss[0] + "_100x100.jpg";
                         img_ProductImg.Source = ss[0] + "_300x300.jpg";
                         LoginClass.Fximg = ss[0] + "_100x100.jpg";
                     }
                     // LoginClass holds static values shared with the order pages; Product_Price
                     // is also the base that btn_Buy_Clicked and 查询库存及价格 discount from.
                     LoginClass.Product_Guid = product.Productguid.ToString();
                     LoginClass.Product_Name = product.name;
                     LoginClass.ShopName = product.name;
                     LoginClass.Product_Qty = "1";
                     LoginClass.Product_Price = product.ShopPrice.ToString("0.00");
                     LoginClass.EndTime = product.EndTime;
                     LoginClass.Number = product.Number;//成团人数
                     // Number has to be set before 正在拼单 runs, because its callback subtracts each
                     // team's joincount from it.
                     Number = product.Number;
                     // The open teams count their missing members against Number, so they load once it is set.
                     正在拼单();
                     EndTime = product.EndTime;
                     tuanyuanWD = product.tuanyuanWD;
                     tuanzhangWd = product.tuanzhangWD;
                     span_Number.Text = product.tadayNum.ToString();
                     tadayNum = product.tadayNum.ToString();
                     lbl_Price.Text = "¥" + product.ShopPrice.ToString();
                     lbl_Stock.Text = "库存" + product.RepertoryCount.ToString() + "件";
                     count = product.RepertoryCount.ToString();
                     lbl_ProductName.Text = product.name;
                     var da = (product.ShopPrice - product.ShopPrice * (product.tuanzhangWD / 100));
                     FXshopprice = da.ToString("0.00");
                     lbl_ShopPrice.Text = "团员价¥" + (product.ShopPrice - product.ShopPrice * (product.tuanyuanWD / 100)).ToString("0.00");
                     lbl_ShopMarketPrice.Text = "¥" + product.ShopPrice;
                     lbl_ShopBuyCount.Text = "售出:" + product.sumnum;
                     lbl_ShopFeeType.Text = "快递: 包邮";
                     btn_Cart.Text = "单独购买" + "¥" + product.ShopPrice.ToString("0.00");
                     btn_Buy.Text = "团长价" + "¥" + da.ToString("0.00");//团长价
                     // Collects the image URLs found in the product's HTML detail; an empty result
                     // makes the detail section show a placeholder page instead.
                     img = Common.GetHtmlImageUrlList(product.Detail);//图文详情
                     if (img.Length<1)
                     {
                         lbl_DetilText.Text = "暂无商品详情";
                         HtmlWebViewSource htm = new HtmlWebViewSource();
                         htm.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                         Web_Detil.Source = htm;
                         // This return ends only the queued lambda, so the remote detail page is
                         // never assigned and Scroll_Details_Scrolled will not switch to the
                         // WebView because img is empty.
                         return;
                     }
                     // When the detail has images, the WebView loads a separate detail page for
                     // this ProductGuid rather than the raw HTML.
                     Web_Detil.Source = Common.wfxDomain + "appProductDetailNew.aspx?id="+ProductGuid;//图文详情跳转页，用wfx的域名
                 });


             };
            am.Cancel += delegate (object ErrorData, string Error)
             {
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     ihud.Show_Toast("获取商品数据失败");
                 });
             };

            NetHelper.GetStringByUrl(url, am);
        }

        /// <summary>
        /// Turns a comma-separated image list into Zoo items for the carousel and hands them to
        /// am.OnCompletion together with the original string.
        /// </summary>
        public void LoadFilpData(AsyncMsg am,string topImage)
        {
            List<Zoo> largeImageList = new List<Zoo>();

            // With no images a toast is shown and the callback is never invoked, so the carousel
            // keeps whatever it showed before.
            if (String.IsNullOrEmpty(topImage))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品无主图");
                });
                return;
            }
            string[] Imgs = topImage.Split(',');
            var size = Imgs.Count();
            for (int i = 0; i < size; i++)
            {
                string Path = Imgs[i].ToString();

                var filpimage = new Zoo()
                {
                    ImageUrl = Path,
                    Name = ""

            };

                largeImageList.Add(filpimage);

            }
            // A null am lets the list be built without notifying anyone.
            if (am!=null)
            {
                am.OnCompletion(largeImageList, topImage);
            }
        }

        /// <summary>
        /// Fetches the open teams for this product. It fills the two fixed header slots from the
        /// first two teams and binds the full list to listView_pintuan, and then starts the
        /// countdowns. It must run after Number is set, since the remaining-member count depends on
        /// it.
        /// </summary>
        void 正在拼单()
        {
            var url = Common.appDomain + "pintuan/GetallTeamBuyProduct/?productguid=" + ProductGuid;
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object JsonData, string Jsonee)
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   List<PinTuanTeam> LTUAN = NetHelper.LoadTry<PinTuanTeam>(JsonData, "Data");
                   // With no teams, the list and team frame are hidden, a message label is shown
                   // instead, and CountDown is not started.
                   if (LTUAN.Count < 1)
                   {
                       Device.BeginInvokeOnMainThread(() =>
                       {
                           listView_pintuan.IsVisible = false;
                           lbl_NoData.Text = "抱歉，此商品没有正在拼单";
                           lbl_NoData.IsVisible = true;
                           Fram_PinTuan.IsVisible = false;
                       });
                       return;
                   }
                   Device.BeginInvokeOnMainThread(() =>
                   {
                       // With exactly one team, the second header slot and its label are hidden.
                       if (LTUAN.Count < 2)
                       {
                           lbl_GetallTeam2.IsVisible = false;
                           Stack_GetallTeam2.IsVisible = false;
                       }
                       //还差几人
                       for (int i = 0; i < LTUAN.Count; i++)
                       {
                           // renshu is the number of members still missing: with Number 5 and
                           // joincount 3 it is "2", and Number becomes the same count wrapped in
                           // the surrounding text.
                           LTUAN[i].renshu = (Number - LTUAN[i].joincount).ToString();
                           LTUAN[i].Number = "还差" + LTUAN[i].renshu + "人";
                           if (i==0)
                           {
                               img_userimg1.Source = LTUAN[i].Photo;
                               lbl_username1.Text = LTUAN[i].Tmemlogid;
                               span_Number1.Text = LTUAN[i].renshu;
                               // The tap image carries its team as BindingContext;
                               // TapGestureRecognizer_Tapped_1 reads it back to open the join
                               // page.
                               img_mashangpin1.BindingContext = LTUAN[i];
                           }
                           if (i == 1)
                           {
                               img_userimg2.Source = LTUAN[i].Photo;
                               lbl_username2.Text = LTUAN[i].Tmemlogid;
                               span_Number2.Text = LTUAN[i].renshu;
                               img_mashangpin2.BindingContext = LTUAN[i];
                           }

                       }
                       MypintuanData = LTUAN;
                       listView_pintuan.ItemsSource = MypintuanData;
                       CountDown();
                   });
                });
            };
            am.Cancel += delegate (object ErrorData, string Error)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("获取正在拼单失败");
                });
            };
            NetHelper.GetStringByUrl(url, am);
        }

        /// <summary>
        /// Opens the dark overlay and buy sheet every time, but requests the specification list
        /// only while QueryData is still empty, so it is fetched once per page instance.
        /// </summary>
        private void LoadSpecificationList()
        {

            st_black.IsVisible = true;
            Stack_Buy.IsVisible = true;
            if (QueryData.Count > 0)
            {
                return;
            }
            string SpecUrl = Common.appDomain + "SpecificationList1226/" + ProductGuid;
            AsyncMsg am = new AsyncMsg();
            am.Completion += Sp;
            am.Cancel += ErrSp;
            NetHelper.GetStringByUrl(SpecUrl, am);
        }
        /// <summary>
        /// Prices the chosen specification combination. Both arguments are strings ending in a
        /// trailing comma, which is trimmed before they are split into matching lists of names and
        /// ids. The result sets orderSpecvalueData, orderSpecnam and orderMoneny, the price and
        /// stock labels, and whether btn_Submit is enabled.
        /// </summary>
        void 查询库存及价格(string specname1, string Specvalueid1)
        {
            // While lbl_Style still contains its "请选择" prompt, nothing is priced and the order
            // fields keep their previous values.
            if (lbl_Style.Text.Contains("请选择"))
            {
                return;
            }
            specname1 = specname1.Substring(0, specname1.Length - 1);
            if (string.IsNullOrEmpty(Specvalueid1))
            {
                return;
            }
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);

            // Names and ids are paired by position, and pairs with an empty side are dropped:
            // "A,B," with "1,2," gives specs {A,B}, spid {1,2}, then str "A,1|B,2" after the final
            // '|' is cut.
            string[] specs = specname1.Split(',');
            string[] spid = Specvalueid1.Split(',');
            string str = string.Empty;
            for (int i = 0; i < specs.Length; i++)
            {
                if (!string.IsNullOrEmpty(specs[i]) && !string.IsNullOrEmpty(spid[i]))
                {
                    str += specs[i] + "," + spid[i] + "|";
                }
            }
            str = str.Substring(0, str.Length - 1);
            orderSpecvalueData = str;
            orderSpecnam = specname1;
            string SpecUrl = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + str;
            AsyncMsg am12 = new AsyncMsg();
            am12.Completion += delegate (object senders, string ee)
            {
                JObject JJ = NetHelper.LoadTryTwo(senders.ToString());
                SpecificationProudct_New specNew = JsonConvert.DeserializeObject<SpecificationProudct_New>(JJ["Specification"].ToString());
                if (specNew != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A zero GoodsPrice means the combination has no price of its own, so the
                        // product price is used, discounted by tuanzhangWd for a team purchase;
                        // that string is not formatted, so the decimal's own scale decides the
                        // number of digits.
                        if (specNew.GoodsPrice.Equals(0.00M))
                        {
                            if (Ispintuan)
                            {
                                decimal aa = Convert.ToDecimal(LoginClass.Product_Price);
                                orderMoneny = (aa - aa * (tuanzhangWd / 100)).ToString();
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                orderMoneny = LoginClass.Product_Price;
                            }
                        }
                        else
                        {
                            // A non-zero GoodsPrice is used directly for a single purchase, or
                            // discounted: 50.00 with tuanzhangWd 10 gives "45.00".
                            if (Ispintuan)
                            {
                                orderMoneny = (specNew.GoodsPrice - specNew.GoodsPrice * (tuanzhangWd / 100)).ToString("0.00");
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");//价格
                                orderMoneny = specNew.GoodsPrice.ToString("0.00");
                            }
                        }
                        lbl_Stock.Text = "库存" + specNew.GoodsStock.ToString() + "件";//存库
                        // This local count shadows the field of the same name; the stock is also
                        // written to the hidden label lbl_Stock_Hid.
                        int count = specNew.GoodsStock;
                        lbl_Stock_Hid.Text = count.ToString();
                        // The submit button is first reset to its enabled look, so a combination
                        // that is in stock undoes an earlier out-of-stock state.
                        btn_Submit.IsEnabled = true;
                        btn_Submit.Text = "立即拼团";
                        btn_Submit.BackgroundColor = Color.FromHex("#af2828");
                        btn_Submit.TextColor = Color.White;
                        // With no stock the button is disabled and the price falls back to the
                        // product price, with or without the team discount.
                        if (count < 1)
                        {
                            //不能下单处理
                            btn_Submit.IsEnabled = false;
                            btn_Submit.Text = "商品已下架";
                            btn_Submit.BackgroundColor = Color.FromHex("#9e9e9e");
                            btn_Submit.TextColor = Color.Black;

                            if (Ispintuan)
                            {
                                decimal bb = Convert.ToDecimal(LoginClass.Product_Price);
                                orderMoneny = (bb - bb * (tuanzhangWd / 100)).ToString();
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                orderMoneny = LoginClass.Product_Price;
                            }

                        }



                    });
                }
                else
                {
                    // A null Specification node means the combination cannot be bought: the button
                    // is disabled and stock shows zero.
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        btn_Submit.IsEnabled = false;
                        btn_Submit.Text = "商品已下架";
                        btn_Submit.BackgroundColor = Color.FromHex("#9e9e9e");
                        btn_Submit.TextColor = Color.Black;
                        lbl_Stock.Text = "库存:0件";
                        lbl_Price.Text = "RMB:" + LoginClass.Product_Price;
                    });

                }
            };
            // Failure only shows a toast, leaving the labels and order fields as they were.
            am12.Cancel += delegate (object error, string tage)
            {
                ihud.Show_Toast("当前网络不可用");

            };
            NetHelper.GetStringByUrl(SpecUrl, am12);
        }
        /// <summary>
        /// Recolours the option buttons in QueryData after a selection. Options with background
        /// "#f60" or index 1 are kept as they are. An empty specname only resets the other options
        /// to the default grey text and light background. Otherwise the server's list of
        /// unavailable values marks matching options "#ccc" and sets Proint to 1, which later
        /// resets skip, and no code here clears Proint.
        /// </summary>
        void 产品规格点击规则(string specname, string specid, string name, string disabled, string 大类)
        {
            if (string.IsNullOrEmpty(specname))//回复初始值
            {

                foreach (SpecificationProudct item in QueryData)
                {
                    foreach (Specification spe in item.Specification)
                    {
                        // This comparison uses "f60" without '#', unlike the checks below.
                        if (spe.bColor != Color.FromHex("f60"))
                        {
                            if (spe.index != 1)
                            {
                                spe.tColor = Color.FromHex("#363636");
                                spe.bColor = Color.FromHex("#f7f7f7");
                            }
                        }
                    }
                }

                return;
            }
            // The selected specname, specid and name go unescaped into the query string.
            string SpecUrl = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid + "&specname=" + specname + "&specid=" + specid + "&name=" + name;
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object JsonData, string Jsonee)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    List<Specification> stocklist = NetHelper.LoadTry<Specification>(JsonData, "SpecificationProudct");
                    //重设规格选择按钮
                    foreach (SpecificationProudct item in QueryData)
                    {
                        // Options in every group other than 大类, the clicked group, are reset
                        // unless they are index 1, already marked Proint 1, or "#f60".
                        if (!item.SpecValueName.Equals(大类))
                        {
                            foreach (Specification spe in item.Specification)
                            {
                                if (spe.index != 1)
                                {
                                    if (spe.Proint != 1)
                                    {
                                        if (spe.bColor != Color.FromHex("#f60"))
                                        {
                                            {
                                                spe.tColor = Color.FromHex("#363636");
                                                spe.bColor = Color.FromHex("#f7f7f7");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // When stocklist has entries, the "disabled" and non-disabled branches run the
                    // same marking loop; they differ only when stocklist is empty.
                    if (disabled.Equals("disabled"))
                    {

                        if (stocklist.Count > 0)
                        {
                            foreach (var item in stocklist)
                            {
                                foreach (SpecificationProudct su in QueryData)
                                {
                                    // A stock entry applies to the group whose SpecValueName
                                    // equals its SpecName, and within it to the option with the
                                    // same SpecValueid.
                                    if (item.SpecName.Equals(su.SpecValueName))
                                    {
                                        foreach (var sp in su.Specification)
                                        {
                                            if (item.SpecValueid.Equals(sp.SpecValueid))
                                            {
                                                sp.tColor = Color.FromHex("#ccc");
                                                sp.bColor = Color.FromHex("#f7f7f7");
                                                sp.Proint = 1;
                                            }
                                            else
                                            {
                                                if (sp.index != 1)
                                                {
                                                    if (sp.Proint != 1)
                                                    {
                                                        if (sp.bColor != Color.FromHex("#f60"))
                                                        {
                                                            sp.tColor = Color.FromHex("#363636");
                                                            sp.bColor = Color.FromHex("#f7f7f7");
                                                        }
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
                            // With nothing unavailable and "disabled" set, every option goes back
                            // to default unless it is "#f60", index 1, or already greyed "#ccc".
                            foreach (SpecificationProudct su in QueryData)
                            {
                                foreach (Specification sp1 in su.Specification)
                                {
                                    if (sp1.bColor != Color.FromHex("#f60"))
                                    {
                                        if (sp1.index != 1)
                                        {
                                            if (sp1.tColor != Color.FromHex("#ccc"))
                                            {

                                                sp1.tColor = Color.FromHex("#363636");
                                                sp1.bColor = Color.FromHex("#f7f7f7");
                                            }
                                        }
                                    }
                                }
                            }
                        }


                    }
                    else
                    {
                        if (stocklist.Count > 0)
                        {
                            foreach (var item in stocklist)
                            {
                                foreach (SpecificationProudct su in QueryData)
                                {
                                    if (item.SpecName.Equals(su.SpecValueName))
                                    {
                                        foreach (var sp in su.Specification)
                                        {

                                            if (item.SpecValueid.Equals(sp.SpecValueid))
                                            {
                                                sp.tColor = Color.FromHex("#ccc");
                                                sp.bColor = Color.FromHex("#f7f7f7");
                                                sp.Proint = 1;
                                            }
                                            else
                                            {
                                                if (sp.index != 1)
                                                {
                                                    if (sp.Proint != 1)
                                                    {
                                                        if (sp.bColor != Color.FromHex("#f60"))
                                                        {
                                                            sp.tColor = Color.FromHex("#363636");
                                                            sp.bColor = Color.FromHex("#f7f7f7");
                                                        }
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
                            foreach (var su in QueryData)
                            {
                                // Groups with no "#f60" option are left untouched.
                                List<Specification> selectoption = su.Specification.Where(a => a.bColor == Color.FromHex("#f60")).ToList();
                                if (selectoption.Count > 0)
                                {
                                    foreach (Specification sp1 in su.Specification)
                                    {
                                        // Because of the break, an option is reset as soon as it
                                        // meets a "#f60" option with a different SpecName before
                                        // meeting one with the same SpecName; with a single such
                                        // option, every option except it and index 1 goes back to
                                        // default.
                                        foreach (Specification sp2 in selectoption)
                                        {
                                            if (sp1.SpecName == sp2.SpecName)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                if (sp1.index != 1)
                                                {
                                                    sp1.tColor = Color.FromHex("#363636");
                                                    sp1.bColor = Color.FromHex("#f7f7f7");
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
            // A failed stock request leaves every option colour unchanged.
            am.Cancel += delegate (object ErrorData, string Error)
            {

            };
            NetHelper.GetStringByUrl(SpecUrl, am);
        }
        /// <summary>
        /// Single purchase: the list price is shown, without the "¥" prefix, and becomes the order
        /// amount until a specification is priced.
        /// </summary>
        private void btn_Cart_Clicked(object sender, EventArgs e)
        {
            Ispintuan = false;
            lbl_Price.Text = LoginClass.Product_Price;
            orderMoneny = LoginClass.Product_Price;
            LoadSpecificationList();
        }
        /// <summary>
        /// Team purchase: with Product_Price "100.00" and tuanzhangWd 20 the label and orderMoneny
        /// become "80.00".
        /// </summary>
        private void btn_Buy_Clicked(object sender, EventArgs e)
        {
            Ispintuan = true;
            var shopproprice = Convert.ToDecimal(LoginClass.Product_Price);
            lbl_Price.Text = (shopproprice - shopproprice * (tuanzhangWd / 100)).ToString("0.00");
            orderMoneny = (shopproprice - shopproprice * (tuanzhangWd / 100)).ToString("0.00");
            LoadSpecificationList();
        }

        private void btn_Submit_Clicked(object sender, EventArgs e)
        {
            提交结算();
        }
        /// <summary>
        /// Gatekeeper for checkout: it needs a login and, when the product has specification
        /// groups, a priced combination before opening an order page.
        /// </summary>
        public void 提交结算()
        {
            if (!LoginClass.IsLogin)
            {
                // The login page receives this page and the "Pintuan" jump type and is expected to
                // return here; nothing else happens until the user submits again.
                ViewHelper.OpenPage(new LoginPage()
                {
                    JumpPage = this,
                    JumpType = "Pintuan",
                }, false, false);
                return;

            }
            // A product with no specification groups can be ordered with an empty
            // orderSpecvalueData.
            if (QueryData.Count > 0)
            {
                if (string.IsNullOrEmpty(orderSpecvalueData))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请选择选择商品规格");
                    });
                    return;
                }
            }
            st_black.IsVisible = false;
            Stack_Buy.IsVisible = false;
            if (Ispintuan)
            {
                // Team orders always start a new team, tid "0"; joining an existing team goes
                // through TapGestureRecognizer_Tapped_1 instead.
                ViewHelper.OpenPage(new PinTuanOrderPaage()
                {
                    SpecificationName = orderSpecnam,
                    SpecificationValue = orderSpecvalueData,
                    ShopName = LoginClass.Product_Name,
                    ShopMoneny = orderMoneny,
                    tid = "0",
                    ProductGuid = this.ProductGuid,
                    imgurl = LoginClass.Product_img,
                }, false, false);
            }
            else//下单详情
            {
                LoginClass.Product_Qty = "1";//商品数量,
                LoginClass.Product_Guid = ProductGuid;//商品GUID
                // This overwrites the shared product price with orderMoneny, which btn_Buy_Clicked
                // and 查询库存及价格 later use as their base until 加载商品信息 runs again.
                LoginClass.Product_Price = orderMoneny;
                LoginClass.Product_Spec = orderSpecvalueData;
                ViewHelper.OpenPage(new OrderDetailPage(), false, false);
            }
        }
        /// <summary>
        /// Starts one one-second timer per team, writing padded day, hour, minute and second
        /// strings into that team's Time* fields, plus one timer for the page's two label sets. All
        /// timers count down from the same EndTime minus StartTimeTime.
        /// </summary>
        void CountDown()
        {
            try
            {
                foreach (var item in MypintuanData)
                {
                    TimeSpan ts = EndTime.Subtract(StartTimeTime);
                    int totalseconds = Convert.ToInt32(ts.TotalSeconds);
                    // Each timer stops when State turns false in OnDisappearing, or once its
                    // seconds reach zero, since returning false ends a Device timer.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (!State)
                        {
                            return false;
                        }
                        int ss = --totalseconds;
                        // Splitting seconds: 90061 gives day 1 and 3661 left, hours 1 and 61 left,
                        // minute 1 and second 1, shown as "01", "01", "01", "01".
                        int day = ss / 86400;//天
                        int exday = ss % 86400;
                        int hours = exday / 3600;//小时
                        int exhours = exday % 3600;
                        int minute = exhours / 60;//分钟
                        int second = exhours % 60;
                        // Values under 10 get a leading "0"; a day count of 100 or more is shown
                        // in full.
                        item.Timed = day < 10 ? "0" + day : day.ToString();
                        item.Timeh = hours < 10 ? "0" + hours : hours.ToString();
                        item.Timem = minute < 10 ? "0" + minute : minute.ToString();
                        item.Times = second < 10 ? "0" + second : second.ToString();
                        return ss > 0;
                    });
                }

                TimeSpan ts2 = EndTime.Subtract(StartTimeTime);
                int totalseconds2 = Convert.ToInt32(ts2.TotalSeconds);
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (!State)
                    {
                        return false;
                    }
                    int ss = --totalseconds2;
                    int day = ss / 86400;//天
                    int exday = ss % 86400;
                    int hours = exday / 3600;//小时
                    int exhours = exday % 3600;
                    int minute = exhours / 60;//分钟
                    int second = exhours % 60;
                    lbl_Day.Text = day < 10 ? "0" + day : day.ToString();
                    lbl_Day2.Text = day < 10 ? "0" + day : day.ToString();
                    lbl_Hours.Text = hours < 10 ? "0" + hours : hours.ToString();
                    lbl_Hours2.Text = hours < 10 ? "0" + hours : hours.ToString();
                    lbl_Min.Text = minute < 10 ? "0" + minute : minute.ToString();
                    lbl_Min2.Text = minute < 10 ? "0" + minute : minute.ToString();
                    lbl_Sendes.Text = second < 10 ? "0" + second : second.ToString();
                    lbl_Sendes2.Text = second < 10 ? "0" + second : second.ToString();
                    return ss > 0;
                });
            }
            catch (Exception ex)
            {
                ihud.Show_Toast("错误" + ex.Message);
            }

        }

        /// <summary>
        /// Closes the overlay and team-size frame and opens the join page for the team bound to the
        /// tapped image, passing its join count, Tid and State.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            st_black.IsVisible = false;
            Frame_pintuanNumber.IsVisible = false;
            var ss=(PinTuanTeam)((Image)sender).BindingContext;
            ViewHelper.OpenPage(new PinTuanLiji()
            {
                ProductGuid = this.ProductGuid,
                JoinNumber =ss.joincount,
                tid =ss.Tid.ToString(),
                State= ss.State,
               
            }, false, false);

        }

        /// <summary>
        /// Switches to the WebView detail when the scroll is near the bottom. With content height
        /// 2000 and view height 800, the test passes only for ScrollY strictly between 1180 and
        /// 1200. It does nothing when the detail had no images or when IsShowWeb has already been
        /// cleared.
        /// </summary>
        private void Scroll_Details_Scrolled(object sender, ScrolledEventArgs e)
        {
            var scrollheight = Scroll_Details.ContentSize.Height;
            var viewheight = Scroll_Details.Height;
            if (img.Length != 0)
            {
                if ((e.ScrollY - 20) > (scrollheight - viewheight - 40) && (e.ScrollY - 20) < (scrollheight - viewheight - 20))
                {
                    if (!IsShowWeb)
                    {
                        return;
                    }
                    IsShowWeb = false;
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Web_Detil.WidthRequest = App.ScreenWidth;
                            Web_Detil.HeightRequest = App.ScreenHeight;
                           // The scroll is first brought to the end of Stack_topShopDetil, then
                           // the views are animated before the visibility swap.
                           await Scroll_Details.ScrollToAsync(Stack_topShopDetil,ScrollToPosition.End, true);
                           
                            // WhenAny continues once the first of the three animations ends, here
                            // the 300 ms one, without waiting for the other two.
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
                        NetHelper.SetLog("* 显示商品详情失败！ ErrMsg:", ex.Message);//系统错误日志记录
                        // Re-arms the gate so a later scroll can try the switch again.
                        IsShowWeb = true;
                    }
                }
            }

        }

        async private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {

            // A URL containing '#' is treated as the signal to leave the detail page: the gate is
            // re-armed, the views slide back, and the scroll view is shown again.
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(
                      Scroll_Details.TranslateTo(0, 0, 500),
                      Web_Detil.TranslateTo(0, 0, 600),
                      lbl_ShopLine.TranslateTo(0, 0, 300)
                     );
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }

        /// <summary>
        /// Same return-to-scroll handling as WebView_Navigated, run at the start of navigation, so
        /// either event can bring the scroll view back.
        /// </summary>
        async private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("#"))
            {

                IsShowWeb = true;
                await Task.WhenAny(
                      Scroll_Details.TranslateTo(0, 0, 500),
                      Web_Detil.TranslateTo(0, 0, 600),
                      lbl_ShopLine.TranslateTo(0, 0, 300)
                     );
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
    }
}
