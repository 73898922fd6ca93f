/*
 * Builds the order request from the order-detail page, posts it, and on success sends the user to
 * a payment screen. SubmitOrder has two paths: when the cart list shopp has items, it makes one
 * order object per shop, all sharing one trade number, and posts them together as JSON. When shopp
 * is empty, it posts a single product held in LoginClass as form data. Both paths share the same
 * guards and the same choice of payment route (balance, WeChat or Alipay), read from page flags.
 * JsonText escapes user text for the hand-built JSON. OnAppearing reloads shipping, address and
 * member pricing each time the page shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderDetailPage : ContentPage
    {
        //创建订单
        private void SubmitOrder()
        {

            // An empty receiver name means no delivery address is loaded, so the final else branch
            // asks the user to pick one.
            if (!string.IsNullOrWhiteSpace(lbl_UserName.Text.Trim()))
            {
                // A total still at "0" is taken to mean the amounts are not computed yet; each
                // early return re-enables the submit button so the user can retry.
                if (lbl_sum.Text.Equals("0"))
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }
                // Submission is blocked while any of shipping, coupon and tax has not finished
                // loading.
                if (!邮费是否加载 || !优惠券是否加载 || !税费是否加载)
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }
                if (shopp.Count > 0)
                {
                    // Time-based trade number, to ten-thousandths of a second; every shop order in
                    // this submission shares it, and it is later passed to the payment page as the
                    // trade id.
                    var TradeID = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    var spp = shopp.GroupBy(x => x.ShopID).Select(
                        x => new
                        {
                            Key = x.Key,
                            BuyAmount = x.Sum(s => s.BuyPrice * s.BuyNumber)
                        });
                    StringBuilder sb2 = new StringBuilder();
                    foreach (var item in spp)
                    {
                        // 使用免运费的店铺 is a comma-separated list of shop ids; IsFreefreightVoucher
                        // becomes 1 only when this shop's id is in it. When the list is empty, the
                        // flag keeps whatever value it already held.
                        if (!string.IsNullOrEmpty(使用免运费的店铺))
                        {
                            if (使用免运费的店铺.EndsWith(","))
                            {
                                // Writes back to the field, so the trailing comma is dropped once
                                // and stays dropped for later shops.
                                使用免运费的店铺 = 使用免运费的店铺.Substring(0, 使用免运费的店铺.Length - 1);
                            }
                            #region 是否可以免运费

                            // After the trim, "S1,S2," has become "S1,S2", so Split yields no
                            // empty id.
                            string[] arr = 使用免运费的店铺.Split(',');
                            IsFreefreightVoucher = 0;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                if (item.Key.Equals(arr[i]))
                                {
                                    IsFreefreightVoucher = 1;
                                }

                            }
                            #endregion


                        }
                        // All cart lines of the current shop; they feed the tax sum and the
                        // product list below.
                        var dhz = shopp.Where(x => x.ShopID.Equals(item.Key)).ToList();

                        // Shipping (Express) and full-reduction discount (DownMoney) are looked up
                        // by matching the shop's goods total against val. Shops with equal totals
                        // get the same entry, the first match wins, and no match yields the type's
                        // default.
                        var dia = cList.Where(x => x.val.Equals(item.BuyAmount)).Select(t => t.Express).ToList();
                        var dib = cList.Where(x => x.val.Equals(item.BuyAmount)).Select(t => t.DownMoney).ToList();
                        var exp = dia.FirstOrDefault();
                        var dow = dib.FirstOrDefault();
                        var amou = item.BuyAmount + exp;
                        var cAmount = amou - dow;
                        // Shop payable amount: the shop's own tax is added, and its shipping is
                        // taken off again where a free-shipping voucher covers this shop. With
                        // goods 100, shipping 10, discount 5, tax 3 and no free shipping, this
                        // gives 100 + 10 − 5 + 3 − 0 = 108.
                        var shopSuiFei = dhz.Sum(x => Convert.ToDecimal(x.SuiFei) * x.BuyNumber);
                        var pp = cAmount + shopSuiFei - (IsFreefreightVoucher == 1 ? exp : 0);
                        // leirongStr gathers buyer notes as "ProductName:note|" for each product
                        // that has one, sent as ClientToSellerMsg.
                        var leirongStr = string.Empty;
                        string detail = string.Empty;
                        foreach (var m in dhz)
                        {
                            if (!string.IsNullOrEmpty(m.leirong))
                            {
                                leirongStr = leirongStr + m.Name + ":" + m.leirong + "|";
                            }
                            // Each product becomes a JSON object followed by a comma; free-text
                            // fields pass through JsonText, while numbers and ids are inserted as
                            // their ToString output.
                            detail = detail + "{\"BuyPrice\":" + m.BuyPrice +
                                     ",\"BuyNumber\":" + m.BuyNumber +
                                     ",\"Attributes\":\"\",\"MarketPrice\":" + m.MarketPrice +
                                     ",\"SpecificationValue\":\"" + JsonText(m.SpecificationValue) +
                                     "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(m.ShopName) +
                                     "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"ProductName\":\"" + JsonText(m.Name) +
                                     "\",\"ProductImg\":\"" + m.OriginalImge +
                                     "\",\"Guid\":\"" + Guid.NewGuid() +
                                     "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + m.ShopID +
                                     "\",\"ProductGuid\":\"" + m.ProductGuid +
                                     "\",\"CreateTime\":\"" + DateTime.Now +
                                     "\",\"MemLoginID\":\"" + Models.LoginClass.Login_MemLoginID +
                                     "\",\"SpecificationName\":\"" + JsonText(m.SpecificationName) +
                                     "\"},";

                        }
                        // Per-shop order header: ShouldPayPrice and OrderPrice both carry pp,
                        // InvoiceTax the shop's tax and DispatchPrice its shipping. It ends by
                        // opening ProductList.
                        sb2.Append("{\"ShouldPayPrice\":\"" + pp + "\",\"InvoiceTax\":\"" + shopSuiFei +
                                        "\",\"Shopid\":\"" + item.Key +
                                        "\",\"IsMemberPrice\":\"" + IsMemberPrice +
                                        "\",\"IsFreefreightVoucher\":\"" + IsFreefreightVoucher +
                                        "\",\"ClientToSellerMsg\":\"" + JsonText(leirongStr) +
                                        "\",\"ProductPrice\":\"" + item.BuyAmount +
                                        "\",\"Name\":\"" + JsonText(lbl_UserName.Text) +

                                        "\",\"OutOfStockOperate\":\"\"" +
                                        ",\"Email\":\"\"" +
                                        ",\"DispatchPrice\":\"" + exp +
                                        "\",\"OrderNumber\":\"2017" +
                                        "\",\"TradeID\":\"" + TradeID +
                                        "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text.ToString()) +
                                        "\",\"VoucherGuid\":\"" + VoucherGuid +
                                        "\",\"VoucherMoney\":\"" + Vouchermoeny +
                                        "\",\"FullReceiveMoney\":\"" + dow +
                                        "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) +
                                        "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) +
                                        "\",\"MemLoginID\":\"" + Models.LoginClass.Login_MemLoginID +
                                        "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + pp +
                                        "\",\"Tel\":\"\",\"RegionCode\":\"\"" +
                                        ",\"PostType\":\"2\"" +
                                        ",\"ProductList\":[");
                        sb2.Append(detail);
                        // Drops the comma after the last product object so the array is valid
                        // JSON; "~" then closes and separates this shop's order.
                        sb2.Remove(sb2.ToString().LastIndexOf(","), 1);
                        sb2.Append("]}~");
                    }
                    var sbb = string.Empty;

                    // Turns the "~"-separated orders into a comma list. "{A}~{B}~" splits to
                    // "{A}", "{B}" and an empty last item, joins to "{A},{B},,", and removing the
                    // final two characters leaves "{A},{B}".
                    String[] englishWord = sb2.ToString().Split('~');
                    for (int i = 0; i < englishWord.Count(); i++)
                    {
                        sbb = sbb + englishWord[i] + ",";
                    }
                    sbb = sbb.Substring(0, sbb.Length - 2);
                    var msg = new Helpers.AsyncMsg();
                    var url = Helpers.Common.appDomain + "ordernew20171208";
                    // Overall total from the page-level sums, independent of the per-shop loop:
                    // e.g. goods 200 + shipping 20 − discount 10 − voucher 15 + tax 6 − free
                    // shipping 10 = 191. It is stored in the field and shown in lbl_sum, and that
                    // text is the amount later handed to the payment page.
                    cAmount = camounta + totalExpress - totalDownMoney;
                    cAmount = cAmount - Vouchermoeny + SuiFei;
                    this.cAmount = cAmount - 免运费;
                    //总额
                    lbl_sum.Text = cAmount.ToString();
                    // A response whose text contains "200" counts as success. Then BalanceFlag,
                    // else WeChatFlag, else the Alipay default picks the payment route, and UI
                    // changes are marshalled to the main thread.
                    msg.Completion += (tage, ee) =>
                    {
                        try
                        {
                            if (tage.ToString().Contains("200"))
                            {
                                if (BalanceFlag)
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Balance payment stays on this page: it shows the
                                        // password panel and parks the trade id in ety_Pwd.ClassId
                                        // for the password step to read.
                                        st_black.IsVisible = true;
                                        Stack_YcAlipay.IsVisible = true;
                                        ety_Pwd.ClassId = TradeID;
                                    });

                                }
                                else if (WeChatFlag)
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // WeChat payment gets the trade id and the amount parsed
                                        // from lbl_sum, and this page is removed from the
                                        // navigation stack.
                                        Helpers.ViewHelper.OpenPage(new WXPayPage { OrderNo = TradeID, Amount = Convert.ToDecimal(lbl_sum.Text)}, false, false);
                                        Helpers.ViewHelper.RemovePage(this);
                                    });
                                }
                                else
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        string subject = "TD" + TradeID;
                                        Views.Pay.PayPage payPage = new Views.Pay.PayPage();
                                        payPage.Type = "Agent";
                                        // Alipay page URL carries subject "TD" + trade id,
                                        // out_trade_no and total_fee taken from lbl_sum; type
                                        // "Agent" marks the multi-shop cart path.
                                        payPage.url = Helpers.Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + TradeID + "&total_fee=" + lbl_sum.Text;
                                        Helpers.ViewHelper.OpenPage(payPage, false, false);
                                        Helpers.ViewHelper.RemovePage(this);
                                    });
                                }
                                btn_Submit.IsEnabled = true;

                            }
                            else
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("订单创建失败！");
                                });

                                btn_Submit.IsEnabled = true;

                            }
                        }
                        catch
                        {
                        }
                    };
                    // Cancel fires when the request does not complete; it reports the error and
                    // re-enables the button.
                    msg.Cancel += (tagess, ee) =>
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    };

                    // The per-shop orders go out as the body {"JsonData":[...]} to the cart-order
                    // endpoint.
                    Helpers.NetHelper.Post_Data(url, "{\"JsonData\":[" + sbb + "]}", msg);
                }
                else
                {
                    //购物车为0 
                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;//+ 优惠券(没有运费)
                    // Single-product path: the total is computed from the o-prefixed page sums
                    // with the same voucher, tax and free-shipping adjustments, and shown before
                    // sending.
                    lbl_sum.Text = oAmount.ToString();
                    Helpers.AsyncMsg msg1 = new Helpers.AsyncMsg();
                    var url2 = Helpers.Common.appDomain + "ordernew20171211";
                    // Order number is the time to hundredths of a second plus a suffix from
                    // getTreeNumRandom; it serves as both OrderNumber and TradeID.
                    var orderno = DateTime.Now.ToString("yyyyMMddHHmmssff") + Helpers.Common.getTreeNumRandom();
                    // One order with a one-item ProductList built from the LoginClass product
                    // values; ShouldPayPrice is the lbl_sum text just set.
                    string orderpd = "{\"ShouldPayPrice\":\"" + lbl_sum.Text +
                        "\",\"IsMemberPrice\":\"" + IsMemberPrice +
                        "\",\"IsFreefreightVoucher\":\"" + IsFreefreightVoucher +
                        "\",\"ClientToSellerMsg\":\"" + JsonText(leirong) +
                        "\",\"ProductPrice\":\"" + Models.LoginClass.Product_Price +
                        "\",\"Name\":\"" + JsonText(lbl_UserName.Text) +
                        "\",\"OutOfStockOperate\":\"\",\"Email\":\"\"" +
                        ",\"DispatchPrice\":\"" + oExpress +
                        "\",\"OrderNumber\":\"" + orderno +
                        "\",\"TradeID\":\"" + orderno +
                        "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text.ToString()) +
                        "\",\"VoucherGuid\":\"" + VoucherGuid +
                        "\",\"VoucherMoney\":\"" + Vouchermoeny +
                        "\",\"InvoiceTax\":\"" + SuiFei +
                        "\",\"FullReceiveMoney\":\"" + oDownMoney +
                        "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) +
                        "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) +
                        "\",\"MemLoginID\":\"" + Models.LoginClass.Login_MemLoginID +
                        "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + Models.LoginClass.Product_Price +
                        "\",\"Tel\":\"\",\"RegionCode\":\"\"" +
                        ",\"ProductList\":[" +
                        "{\"BuyPrice\":" + Models.LoginClass.Product_Price +
                        ",\"BuyNumber\":" + Models.LoginClass.Product_Qty +
                        ",\"Attributes\":\"\",\"MarketPrice\":" + MarketPrice +
                        ",\"SpecificationValue\":\"" + JsonText(Models.LoginClass.Product_Spec) +
                        "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(ShopName) +
                        "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonText(ProductName) +
                        "\",\"ProductImg\":\"" + OriginalImge +
                        "\",\"Guid\":\"" + Guid.NewGuid() +
                        "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + ShopID +
                        "\",\"ProductGuid\":\"" + Models.LoginClass.Product_Guid +
                        "\",\"CreateTime\":\"" + DateTime.Now +
                        "\",\"MemLoginID\":\"" + Models.LoginClass.Login_MemLoginID +
                        "\",\"SpecificationName\":\"" + JsonText(Models.LoginClass.Product_Spec) +
                        "\"}],\"PostType\":\"2\"}";
                    msg1.Completion += (tage, ee) =>
                    {
                        try
                        {
                            // "202" is checked before "200", so a response containing both counts
                            // as failure.
                            if (tage.ToString().Contains("202"))
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("创建订单失败！");
                                    btn_Submit.IsEnabled = true;

                                });
                                return;
                            }
                            if (tage.ToString().Contains("200"))
                            {
                                if (BalanceFlag)
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        st_black.IsVisible = true;
                                        Stack_YcAlipay.IsVisible = true;
                                        ety_Pwd.ClassId = orderno;
                                    });

                                }
                                else if (WeChatFlag)
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Helpers.ViewHelper.OpenPage(new WXPayPage { OrderNo = orderno, Amount = Convert.ToDecimal(lbl_sum.Text)}, false,false);
                                        Helpers.ViewHelper.RemovePage(this);
                                    });
                                }
                                else
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        string subject = "TD" + orderno;
                                        Views.Pay.PayPage payPage = new Views.Pay.PayPage();
                                        // Same Alipay route as the cart path, but with type
                                        // "shoporder" and the single order number as trade id.
                                        payPage.Type = "shoporder";
                                        payPage.url = Helpers.Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no=" + orderno + "&total_fee=" + lbl_sum.Text;
                                        Helpers.ViewHelper.OpenPage(payPage, false, false);
                                        Helpers.ViewHelper.RemovePage(this);
                                    }); ///收银台
                                }

                            }

                        }
                        catch
                        {
                        }
                    };
                    msg1.Cancel += (tagess, ee) =>
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    };
                    // This path posts form data with the JSON as the value of the model field,
                    // unlike the JSON body of the cart path.
                    Helpers.NetHelper.Post_FormData(url2, "model=" + orderpd, msg1);
                }
            }
            else
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请选择一个收货地址，再提交订单！");
                });
                btn_Submit.IsEnabled = true;
            }
        }
        private static string JsonText(object value)
        {
            var text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text))
            {
                return text ?? string.Empty;
            }
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 计算快递类型
        /// </summary> 
        public string PlicingExpress(string ShopID1, List<Models.ShoppingCart> cart, ref decimal tAmount)
        {
            StringBuilder sb2 = new StringBuilder();
            var lkj = cart.Where(t => t.ShopID == ShopID1).ToList();

            ///商品guid  饮品格式
            string skuList = string.Empty;
            decimal aa_p = 0;
            for (int j = 0; j < lkj.Count; j++)
            {
                aa_p += lkj[j].BuyPrice * lkj[j].BuyNumber;
                skuList = skuList + lkj[j].ProductGuid + "￥" + lkj[j].BuyNumber + "^";
            }

            sb2.Append(skuList);
            // Removes the trailing "^". This expects at least one cart line for the shop; with
            // none, LastIndexOf gives -1 and Remove throws.
            sb2.Remove(sb2.ToString().LastIndexOf("^"), 1);
            tAmount = aa_p;
            return sb2.ToString(); ;
        }
        /// <summary>
        /// Runs on every appearance, so shipping and the default address are reloaded each time the
        /// user returns. Member pricing is 1 only when Login_isWDStore equals 1.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadEms();//计算邮费
            LoadDefaultAddress();//加载默认地址
            //折扣是否会员专享
            if (Models.LoginClass.Login_isWDStore.Equals(1))
            {
                IsMemberPrice = 1;
            }
            else
            {
                IsMemberPrice = 0;
            }
            //配置地址/支付方式返回刷新
            if (LoadLocker)
            {

                // A Label is used as the binding context; its RotationX and RotationY hold 0.694
                // of the screen width and 0.344 of the screen height for bindings to read.
                this.BindingContext = new Label
                {
                    RotationX = com.norvirex.mall.App.ScreenWidth * 0.694,
                    RotationY = com.norvirex.mall.App.ScreenHeight * 0.344,
                };
                LoData();
                // Clearing LoadLocker limits the LoData reload to one run until the flag is set
                // again.
                LoadLocker = false;
            }
        }
    }
}
