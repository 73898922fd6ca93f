/*
 * Builds and posts a red-packet order from the checkout page, then sends the buyer on to a payment
 * screen. SubmitOrder checks that an address and the shipping fee are ready. It then takes one of
 * two routes. With cart items in shopp, it builds one order object per shop and posts them
 * together as a JSON array. Otherwise it builds a single-product order from LoginClass fields and
 * posts it as form data. Both routes share the same callbacks: on success they branch to balance,
 * WeChat or Alipay payment, and on failure they re-enable btn_Submit so the buyer can retry.
 * OnAppearing refreshes the address and member-price flag each time the page appears, and loads
 * the page data only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Views.OrderDetail;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongBaoOrderPage : ContentPage
    {
        /// <summary>
        /// 转义JSON字符串内容（不含两端引号）
        /// </summary>
        private static string JsonText(object value)
        {
            // JsonConvert.ToString wraps the escaped text in double quotes. A null value becomes
            // "" through Convert.ToString, so it yields a pair of empty quotes.
            string quoted = JsonConvert.ToString(Convert.ToString(value));
            // Strips the outer quotes so the result can sit inside quotes the caller writes
            // itself. For example, the input a"b becomes "a\"b", and this returns a\"b.
            return quoted.Substring(1, quoted.Length - 2);
        }
        /// <summary>
        /// 提交订单
        /// </summary>
        private void SubmitOrder()
        {
            // A blank name label means no address has been chosen. That case goes to the final
            // else branch, which shows a toast instead of submitting.
            if (!String.IsNullOrWhiteSpace(lbl_UserName.Text.Trim()))
            {
                // Submitting is blocked until 是否加载邮费 shows the shipping fee has loaded, because
                // the fees feed DispatchPrice and the totals. Each early return re-enables the
                // button so the buyer can tap again.
                if (lbl_sum.Text.Equals("0") && 是否加载邮费 == false)
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }
                if (是否加载邮费 == false)
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }
                #region 购物车
                if (shopp.Count > 0)
                {
                    // The trade id is the current time down to ten-thousandths of a second. It is
                    // shared by every shop order in this post, and it becomes out_trade_no and
                    // ClassId for payment.
                    string TradeID = DateTime.Now.ToString("yyyyMMddHHmmssffff");
                    // Groups cart lines by shop. For example, lines priced 10×2 and 20×1 from one
                    // shop give a BuyAmount of 40, and hongbao sums each line's useHongbao.
                    var o = shopp.GroupBy(x => x.ShopMemloginid).Select(x => new { Key = x.Key, BuyAmount = x.Sum(s => s.ShopPrice * s.BuyNumber), hongbao = x.Sum(s => s.useHongbao) });
                    StringBuilder json = new StringBuilder();
                    //遍历订单字典
                    foreach (var item in o)
                    {
                        // Takes this shop's cart lines and its cList entries. Only the first
                        // matching entry's Express and DownMoney are used.
                        var aList = shopp.Where(t => t.ShopMemloginid == item.Key).ToList();
                        var solist = cList.Where(t => t.ShopID == item.Key).Select(t => t.Express).ToList();
                        var soDownMoney = cList.Where(t => t.ShopID == item.Key).Select(t => t.DownMoney).ToList();
                        // When no cList entry matches, hhhh is null and ff becomes 0, so the shop
                        // is charged no shipping.
                        decimal? hhhh = solist.FirstOrDefault();
                        var ff = hhhh.GetValueOrDefault();
                        var lowMoney = soDownMoney.FirstOrDefault();
                        decimal? full = lowMoney;
                      
                        // The shop's own shipping fee is added to that shop's amount. For example,
                        // 40 - 5 + 8 gives 43. If any operand is null,
                        // hl is null and is written as an empty string.
                        decimal? hl = item.BuyAmount - item.hongbao + ff;
                        string productArrary = "";
                        string BatchNumber = "";
                        foreach (var f in aList)
                        {
                            // Only lines with a note contribute, each as "Name:note|". The joined
                            // text is sent as ClientToSellerMsg.
                            if (!string.IsNullOrEmpty(f.leirong))
                            {
                                BatchNumber += f.Name + ":" + f.leirong + "|";//备注
                            }
                            // Appends one product object per line, each followed by a comma. Text
                            // fields go through JsonText, while price and quantity are written as
                            // bare numbers.
                            productArrary += "{\"BuyPrice\":" + f.BuyPrice + ",\"BuyNumber\":" + f.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + f.ShopPrice + ",\"SpecificationValue\":\"" + JsonText(f.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(f.Name) + "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"ProductName\":\"" + JsonText(f.Name) + "\",\"ProductImg\":\"" + JsonText(f.OriginalImage) + "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + JsonText(f.ShopMemloginid) + "\",\"ProductGuid\":\"" + JsonText(f.ProductGuid) + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + JsonText(LoginClass.Login_MemLoginID) + "\",\"SpecificationName\":\"" + JsonText(f.SpecificationName) + "\"},";
                        }
                        // Opens the shop's order object. ShouldPayPrice and OrderPrice both carry
                        // hl, DispatchPrice carries ff, and OrderNumber is the fixed text "2017".
                        // The product array is left open for the products that follow.
                        json.Append("{" + "\"ShouldPayPrice\":" + "\"" + hl + "\"" + "," + "\"FavourableHongBao\":" + "\"" + item.hongbao + "\",\"InvoiceTax\":" + "\"" + SuiFei + "\",\"Shopid\":\"" + item.Key + "\"," + "\"IsMemberPrice\":" + "\"" + this.IsMemberPrice + "\"" + "," + "\"IsFreefreightVoucher\":" + "\"" + this.IsFreefreightVoucher + "\"" + "," + "\"ClientToSellerMsg\":" + "\"" + JsonText(BatchNumber) + "\"" + "," + "\"ProductPrice\":" + "\"" + item.BuyAmount + "\"" + "," + "\"Name\":" + "\"" + JsonText(lbl_UserName.Text) + "\"" + "," + "\"OutOfStockOperate\":" + "\"" + "" + "\"" + "," + "\"Email\":" + "\"" + "" + "\"" + "," + "\"DispatchPrice\":" + "\"" + ff + "\"" + "," + "\"OrderNumber\":" + "\"" + "2017" + "\"" + "," + "\"TradeID\":" + "\"" + TradeID + "\"" + "," + "\"IDCard\":" + "\"" + "" + "\"" + ",\"VoucherGuid\":\"" + VoucherGuid + "\"" + ",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"FullReceiveMoney\":\"" + full + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) + "\"," + "\"Mobile\":" + "\"" + JsonText(lbl_UserPhone.Text) + "\"" + "," + "\"MemLoginID\":" + "\"" + LoginClass.Login_MemLoginID + "\"" + "," + "\"Postalcode\":" + "\"" + "" + "\"" + "," + "\"OrderPrice\":" + "\"" + hl + "\"" + "," + "\"Tel\":" + "\"" + "" + "\"" + "," + "\"RegionCode\":" + "\"" + "" + "\"" + "," + "\"PostType\":" + "\"" + 2 + "\"" + ",\"ProductList\":[");
                        json.Append(productArrary);
                        // Removes the comma after the last product object. aList always has at
                        // least one line, because each shop key came from shopp.
                        json.Remove(json.ToString().LastIndexOf(","), 1);
                        // Closes the array and the order, then adds "~" as a separator between
                        // shop orders.
                        json.Append("]}~");
                    }

                    string cartStr = "";

                    // The trailing "~" leaves an empty last element. For two shops, "{A}~{B}~"
                    // splits into "{A}", "{B}" and "", so cartStr becomes "{A},{B},,".
                    var cods = json.ToString().Split('~');
                    for (int i = 0; i < cods.Count(); i++)
                    {
                        cartStr += cods[i] + ",";
                    }
                    // Cutting two characters turns "{A},{B},," into "{A},{B}". This is a valid
                    // array body for the post.
                    cartStr = cartStr.Substring(0, cartStr.Length - 2);

                    AsyncMsg aMsg = new AsyncMsg();
                    string url = Common.appDomain + @"AddHongBaoOrderByCart/";//通过购物车提交订单

                    // The tag passed to Completion is treated as success whenever its text
                    // contains "200".
                    aMsg.Completion += delegate(object tage, string ee)
                    {
                        try
                        {
                            if (tage.ToString().Contains("200"))
                            {
                                // With balance payment, the password panel is shown and
                                // ety_Pwd.ClassId holds the trade id for the later payment step.
                                if (BalanceFlag)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        st_black.IsVisible = true;
                                        Stack_YcAlipay.IsVisible = true;
                                        ety_Pwd.ClassId = TradeID;
                                    });
                                }
                                else if (WeChatFlag)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The WeChat amount is parsed from the displayed total
                                        // lbl_sum, not from the per-shop hl values.
                                        ViewHelper.OpenPage(new WXPayPage()
                                        {
                                            OrderNo = TradeID,
                                            Amount = Convert.ToDecimal(lbl_sum.Text),

                                        }, false, false);
                                        // The order page is removed after the payment page opens,
                                        // so going back does not return to this form.
                                        ViewHelper.RemovePage(this);
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>//跳转支付
                                    {
                                        string subject = "TD" + TradeID;
                                        // The Alipay page gets a URL carrying the subject "TD"
                                        // plus the trade id, the id itself, and the total as shown
                                        // in lbl_sum. This route uses Type "Agent".
                                        ViewHelper.OpenPage(new Views.Pay.PayPage()
                                        {
                                            Type = "Agent",
                                            url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no="
                                              + TradeID + "&total_fee=" + lbl_sum.Text
                                        }, false, false);
                                        ViewHelper.RemovePage(this);
                                    });
                                }
                                btn_Submit.IsEnabled = true;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // UI calls go through BeginInvokeOnMainThread because the
                                    // callback may arrive off the main thread.
                                    ihud.Show_Error("订单创建失败！");
                                });
                                btn_Submit.IsEnabled = true;
                            }
                        }
                        catch
                        {

                        }

                    };
                    // A failed post shows an error and lets the buyer submit again.
                    aMsg.Cancel += delegate(object tagess, string ee)
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    };
                    // The cart route sends a JSON body whose JsonData array holds one order per
                    // shop.
                    NetHelper.Post_Data(url, "{\"JsonData\":[" + cartStr + "]}", aMsg);
                    #endregion
                }
                else
                {
                    #region 直接购买
                    // The direct-purchase route takes the single product's price, quantity, spec
                    // and guid from LoginClass fields.
                    AsyncMsg aMsg = new AsyncMsg();
                    string url = Common.appDomain + "AddHongBaoOrder/";
                    // This id is the time down to hundredths of a second followed by
                    // Common.getTreeNumRandom(). It serves as both OrderNumber and TradeID.
                    var orderNo = DateTime.Now.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();
                    // ShouldPayPrice comes from the displayed total. ProductPrice and OrderPrice
                    // both use Product_Price, and shipping and the full-reduction amount come from
                    // oExpress and oDownMoney. 立即购买红包 is sent last as FavourableHongBao.
                    string sesrtparms = "{" +
                                            "\"ShouldPayPrice\":" + "\"" + lbl_sum.Text + "\"" + "," +
                                            "\"IsMemberPrice\":" + "\"" + IsMemberPrice + "\"" + "," +
                                            "\"IsFreefreightVoucher\":" + "\"" + IsFreefreightVoucher + "\"" + "," +
                                            "\"ClientToSellerMsg\":" + "\"" + JsonText(leirong) + "\"" + "," +
                                            "\"ProductPrice\":" + "\"" + LoginClass.Product_Price + "\"" + "," +
                                            "\"Name\":" + "\"" + JsonText(lbl_UserName.Text) + "\"" + "," +
                                            "\"OutOfStockOperate\":" + "\"" + "" + "\"" + "," +
                                            "\"Email\":" + "\"" + "" + "\"" + "," +
                                            "\"DispatchPrice\":" + "\"" + oExpress + "\"" + "," +
                                            "\"OrderNumber\":" + "\"" + orderNo + "\"" + "," +
                                            "\"TradeID\":" + "\"" + orderNo + "\"" + "," +
                                            "\"IDCard\":" + "\"" + "" + "\"" + ",\"VoucherGuid\":\"" + VoucherGuid + "\"" + ",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"InvoiceTax\":" + "\"" + SuiFei + "\"" + ",\"FullReceiveMoney\":\"" + oDownMoney + "\"," +
                                            "\"Address\":" + "\"" + JsonText(lbl_UserAddress.Text) + "\"" + "," +
                                            "\"Mobile\":" + "\"" + JsonText(lbl_UserPhone.Text) + "\"" + "," +
                                            "\"MemLoginID\":" + "\"" + LoginClass.Login_MemLoginID + "\"" + "," +
                                            "\"Postalcode\":" + "\"" + "" + "\"" + "," +
                                            "\"OrderPrice\":" + "\"" + LoginClass.Product_Price + "\"" + "," +
                                            "\"Tel\":" + "\"" + "" + "\"" + "," +
                                            "\"RegionCode\":" + "\"" + "" + "\"" + "," +
                                            "\"ProductList\":[" +
                                                "{" +
                                                    "\"BuyPrice\":" + LoginClass.Product_Price + "," +
                                                    "\"BuyNumber\":" + LoginClass.Product_Qty + "," +
                                                    "\"Attributes\":" + "\"" + "" + "\"" + "," +
                                                    "\"MarketPrice\":" + MarketPrice + "," +
                                                    "\"SpecificationValue\":" + "\"" + JsonText(LoginClass.Product_Spec) + "\"" + "," +
                                                    "\"ExtensionAttriutes\":" + "\"" + "" + "\"" + "," +
                                                    "\"ShopName\":" + "\"" + JsonText(ShopName) + "\"" + "," +
                                                    "\"ChildSelected\":" + "true" + "," +
                                                    "\"RepertoryNumber\":" + "\"" + "" + "\"" + "," +
                                                    "\"IsJoinActivity\":" + 0 + "," +
                                                    "\"Name\":" + "\"" + JsonText(ProductName) + "\"" + "," +
                                                    "\"ProductImg\":" + "\"" + JsonText(OriginalImge) + "\"" + "," +
                                                    "\"Guid\":" + "\"" + Guid.NewGuid() + "\"" + "," +
                                                    "\"RepertoryCount\":" + "\"" + "399" + "\"" + "," +
                                                    "\"ShopID\":" + "\"" + JsonText(ShopID) + "\"" + "," +
                                                    "\"ProductGuid\":" + "\"" + LoginClass.Product_Guid + "\"" + "," +
                                                    "\"CreateTime\":" + "\"" + DateTime.Now + "\"" + "," +
                                                    "\"MemLoginID\":" + "\"" + LoginClass.Login_MemLoginID + "\"" + "," +
                                                    "\"SpecificationName\":" + "\"" + JsonText(LoginClass.Product_Spec) + "\"" +
                                                "}" +
                                            "],\"PostType\":\"2\",\"FavourableHongBao\":\"" + 立即购买红包 + "\"" +
                                        "}";

                    aMsg.Completion += delegate(object tage, string ee)
                    {
                        try
                        {
                            // "202" is checked first. A tag containing both "202" and "200" is
                            // therefore treated as a failure, and no payment page opens.
                            if (tage.ToString().Contains("202"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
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
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        st_black.IsVisible = true;
                                        Stack_YcAlipay.IsVisible = true;
                                        ety_Pwd.ClassId = orderNo;
                                    });
                                }
                                else if (WeChatFlag)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ViewHelper.OpenPage(new WXPayPage()
                                        {
                                            OrderNo = orderNo,
                                            Amount = Convert.ToDecimal(lbl_sum.Text),

                                        }, false, false);
                                        ViewHelper.RemovePage(this);
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        string subject = "TD" + orderNo;
                                        // This matches the cart route's Alipay step, except that
                                        // Type is "shoporder".
                                        ViewHelper.OpenPage(new Views.Pay.PayPage()
                                        {
                                            Type = "shoporder",
                                            url = Common.appPay + "alipay/Appdefault.aspx?subject=" + subject + "&out_trade_no="
                                              + orderNo + "&total_fee=" + lbl_sum.Text
                                        }, false, false);
                                        ViewHelper.RemovePage(this);
                                    });
                                }
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("创建订单失败！");
                                    btn_Submit.IsEnabled = true;
                                });
                            }
                        }
                        catch
                        {
                        }

                    };
                    aMsg.Cancel += delegate(object tagess, string ee)
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    };
                    // The direct route posts form data, with the whole JSON text as the model
                    // field.
                    NetHelper.Post_FormData(url, "model=" + sesrtparms, aMsg);
                    #endregion

                }
            }
            else
            {
                // With no address, nothing is posted and the button is re-enabled.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请选择一个收货地址，再提交订单！");
                });
                btn_Submit.IsEnabled = true;

            }
        }

        /// <summary>
        /// Runs on every appearance. Per-visit state is refreshed here, while the heavier data load
        /// is guarded by LoadLocker.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The address is reloaded each time, so the name, address and phone labels read by
            // SubmitOrder reflect the current default.
            LoadDefaultAddress();
            // IsMemberPrice is 1 only when Login_isWDStore equals 1, and 0 otherwise. Both order
            // payloads send it.
            if (LoginClass.Login_isWDStore.Equals(1))
            {
                IsMemberPrice = 1;

            }
            else
            {
                IsMemberPrice = 0;
            }

            // LoadLocker is cleared after the first LoData call, so later appearances skip the
            // load.
            if (LoadLocker)
            {
                // A bare Label becomes the binding context, with its RotationX and RotationY
                // holding screen-scaled sizes. For example, a width of 360 gives 360 × 0.694 =
                // 249.84.
                var o = new Label();
                o.RotationX = App.ScreenWidth * 0.694;
                o.RotationY = App.ScreenHeight * 0.344;
                this.BindingContext = o;
                LoData();
                LoadLocker = false;
            }
        }
    }
}
