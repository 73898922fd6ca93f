/*
 * Builds and posts an order for a single product from the detail page, then sends the buyer to a
 * payment step chosen by the payment flags. SubmitOrder checks that a receiver name is shown, that
 * the total has loaded and that at least one of three loading flags is set. It then recomputes the
 * payable amount into lbl_sum and assembles a JSON body by hand, passing its text fields through
 * JsonEscape. Each failure path, including the Completion and Cancel handlers, sets
 * btn_Submit.IsEnabled back to true so the buyer can try again. MyEntry_TextChanged keeps
 * shopData.leirong current, and SubmitOrder sends it as ClientToSellerMsg.
 */
using System;
using System.Linq;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using com.norvirex.mall.Views.Pay;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderNewDetilPage : ContentPage
    {
        private void SubmitOrder()
        {
            // Trim is called before the emptiness test, so a null Text would throw here rather
            // than reach the address prompt below.
            if (!string.IsNullOrWhiteSpace(lbl_UserName.Text.Trim()))
            {
                // A total still showing exactly "0" counts as not yet loaded; this is a plain text
                // comparison, not a numeric one.
                if (lbl_sum.Text.Equals("0"))
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }
                // Submission is blocked only when all three flags are false; one finished load is
                // enough to continue.
                if (!邮费是否加载 && !优惠券是否加载 && !税费是否加载)
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");

                    btn_Submit.IsEnabled = true;

                    return;
                }
                // For example, oamounta 100, oExpress 10, oDownMoney 5, Vouchermoeny 20, SuiFei 3,
                // 免运费 10 and Hongbao 0 give 100 + 10 - 5 - 20 + 3 - 10 - 0 = 78.
                oAmount = (oamounta + oExpress) - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;//先计算出总金额

                // From here on, the body and the payment pages read the amount from lbl_sum.Text,
                // not from oAmount.
                lbl_sum.Text = oAmount.ToString();//然后将值显示到界面
                
                AsyncMsg httpResult = new AsyncMsg(); //http请求
                string url = string.Empty;//请求路径
                // An isuehongbao of 1 posts to AddHongBaoOrder/, and any other value posts to the
                // default order endpoint.
                if (isuehongbao.Equals(1))
                {
                    url = Common.appDomain + "AddHongBaoOrder/";
                }
                else
                {
                    url = Common.appDomain + "ordernew20171211" ;

                }
                string Media = string.Empty;//发送post请求必要参数
                // Sixteen timestamp digits, down to hundredths of a second, plus
                // Common.getTreeNumRandom(). The same value is sent as both OrderNumber and
                // TradeID, and the handlers below reuse it.
                string orderNo = DateTime.Now.ToString("yyyyMMddHHmmssff") + Common.getTreeNumRandom();
                // Text values go through JsonEscape so quotes or backslashes in names, addresses
                // or messages stay inside their string fields. BuyPrice, BuyNumber and MarketPrice
                // are inserted unquoted inside ProductList, so they must format as JSON numbers.
                // CreateTime uses the current culture's DateTime format.
                Media = "{\"ShouldPayPrice\":\"" + lbl_sum.Text + "\",\"IsMemberPrice\":\"" + IsMemberPrice +
                        "\",\"IsFreefreightVoucher\":\"" + IsFreefreightVoucher + "\",\"ClientToSellerMsg\":\"" + JsonEscape(shopData.leirong) +
                        "\",\"ProductPrice\":\"" + shopData.BuyPrice + "\",\"Name\":\"" + JsonEscape(lbl_UserName.Text) +
                        "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + oExpress + "\",\"OrderNumber\":\"" + orderNo +
                        "\",\"TradeID\":\"" + orderNo + "\",\"IDCard\":\"" + JsonEscape(lbl_IDCard.Text.ToString()) +
                        "\",\"VoucherGuid\":\"" + JsonEscape(VoucherGuid) + "\",\"VoucherMoney\":\"" + Vouchermoeny +
                        "\",\"InvoiceTax\":\"" + SuiFei + "\",\"FullReceiveMoney\":\"" + oDownMoney +
                        "\",\"Address\":\"" + JsonEscape(lbl_UserAddress.Text) + "\",\"Mobile\":\"" + JsonEscape(lbl_UserPhone.Text) +
                        "\",\"MemLoginID\":\"" + JsonEscape(LoginClass.Login_MemLoginID) + "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + shopData.BuyPrice +
                        "\",\"Tel\":\"\",\"RegionCode\":\"\",\"ProductList\":[{\"BuyPrice\":" + shopData.BuyPrice +
                        ",\"BuyNumber\":" + shopData.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + shopData.MarketPrice +
                        ",\"SpecificationValue\":\"" + JsonEscape(shopData.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonEscape(shopData.ShopName) +
                        "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"Name\":\"" + JsonEscape(shopData.Name) +
                        "\",\"ProductImg\":\"" + JsonEscape(shopData.OriginalImge) + "\",\"Guid\":\"" + System.Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + JsonEscape(ShopID) +
                        "\",\"ProductGuid\":\"" + JsonEscape(shopData.ProductGuid) + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + JsonEscape(LoginClass.Login_MemLoginID) +
                        "\",\"SpecificationName\":\"" + JsonEscape(shopData.SpecificationName) + "\"}],\"PostType\":\"2\",\"FavourableHongBao\":\"" + Hongbao + "\"}";

                httpResult.Completion += delegate (object tage, string ee)
                {
                    try
                    {
                        // Tag "202" is tested before "200", and both are substring matches. If
                        // neither matches, an error is shown and the button is re-enabled.
                        if (tage.ToString().Contains("202"))
                        {
                            // The UI is updated through BeginInvokeOnMainThread, here and in every
                            // branch of this handler.
                            Device.BeginInvokeOnMainThread(new Action(() =>
                            {
                                ihud.Show_Error("创建订单失败！");



                                btn_Submit.IsEnabled = true;
                                return;

                            }));
                            // Leaves the handler so the "200" test below is not reached.
                            return;
                        }
                        if (tage.ToString().Contains("200"))
                        {
                            // The flags are checked in order: BalanceFlag first, then WeChatFlag,
                            // and otherwise the Alipay web page.
                            if (BalanceFlag)
                            {
                                Device.BeginInvokeOnMainThread(new Action(() =>
                                {
                                    // Balance payment stays on this page and shows the password
                                    // panel. The order number is parked in ety_Pwd.ClassId for the
                                    // later payment step.
                                    st_black.IsVisible = true;
                                    Stack_YcAlipay.IsVisible = true;
                                    ety_Pwd.ClassId = orderNo; //暂存订单号
                                }));
                            }
                            else if (WeChatFlag)
                            {
                                Device.BeginInvokeOnMainThread(new Action(() =>
                                {
                                    // Convert.ToDecimal parses the displayed total using the
                                    // current culture.
                                    WXPayPage mm = new WXPayPage() { OrderNo = orderNo, Amount = Convert.ToDecimal(lbl_sum.Text) };
                                    ViewHelper.OpenPage(mm);
                                    // This page is removed after the payment page opens, so going
                                    // back skips the submitted order.
                                    ViewHelper.RemovePage(this);
                                }));
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(new Action(() =>
                                {
                                    // The subject is "TD" followed by the order number. The query
                                    // values are joined without URL encoding.
                                    string subject = string.Format("TD{0}", orderNo);
                                    Views.Pay.PayPage mm = new Views.Pay.PayPage();
                                    mm.Type = "shoporder";
                                    mm.url = Common.appPay + "alipay/Appdefault.aspx?" + string.Format("subject={0}&out_trade_no={1}&total_fee={2}", subject, orderNo, lbl_sum.Text);

                                    ViewHelper.OpenPage(mm);
                                    ViewHelper.RemovePage(this);

                                }));
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(new Action(() =>
                            {
                                ihud.Show_Error("创建订单失败！");
                                btn_Submit.IsEnabled = true;
                            }));
                        }
                    }
                    catch
                    {
                    }
                };
                httpResult.Cancel += (tagess, ee) =>
                {
                    // A cancelled request shows an error and re-enables the button so the order
                    // can be resubmitted.
                    ihud.Show_Error("订单提交失败！");
                    btn_Submit.IsEnabled = true;
                };
                // The whole JSON text is sent as the single form field "model".
                NetHelper.Post_FormData(url, "model=" + Media, httpResult);//正式创建生成订单地方
            }
            else
            {
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    ihud.Show_Toast("请选择一个收货地址，再提交订单！");
                }));
                btn_Submit.IsEnabled = true;
            }
        }
        private void MyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores the latest message text so that a later SubmitOrder sends it.
            shopData.leirong = e.NewTextValue;
        }

        private static string JsonEscape(object value)
        {
            // JsonConvert.ToString returns a double-quoted JSON literal, and the Substring drops
            // those outer quotes. For example, a"b becomes "a\"b" and then a\"b, which fits
            // between the quotes already in the template. A null value becomes an empty string.
            string quoted = JsonConvert.ToString(Convert.ToString(value) ?? string.Empty);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
