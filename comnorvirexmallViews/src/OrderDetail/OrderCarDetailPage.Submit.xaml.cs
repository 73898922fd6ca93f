/*
 * Handles taps and order submission on the cart checkout page. Taps toggle the address, ID card,
 * coupon and payment panels, and edit the quantities and buyer messages held in the shared shopp
 * list. Submission runs in stages: btn_Submit_Clicked disables the button and, if the ID card
 * panel is shown, binds the confirmed number through a GET request. SubmitOrder then checks the
 * address, the total and the postage, coupon and tax load flags, and posts one order per shop in a
 * single JSON body. On success it routes to balance, WeChat or Alipay payment by BalanceFlag and
 * WeChatFlag. Rejected steps re-enable the button.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Views.PersonalCenter.Order;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.OrderDetail
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderCarDetailPage : ContentPage
	{
        #region 点击事件
        /// <summary>
        /// Shared tap handler for many views, written as separate ifs rather than else-ifs; the
        /// sender is compared by reference, so only the block for the tapped view runs.
        /// </summary>
        void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(Stack_Address))
            {
                st_black.IsVisible = true;
                st_Address.IsVisible = true;
                // The overlay and address panel are shown before LoadAddress runs.
                LoadAddress();
            }

            if (sender.Equals(img_Buy_Close))
            {
                st_black.IsVisible = false;
                st_Address.IsVisible = false;
            }

            //关闭订单
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }

            //取消身份证
            if (sender.Equals(lbl_cannel))
            {
                // Accepts 15 digits, 18 digits, or 17 digits followed by a digit or X in either
                // case; anything else only shows a toast and leaves the entry panel open.
                if (!Regex.IsMatch(ety_IDCard.Text, @"^(^\d{15}$|^\d{18}$|^\d{17}(\d|X|x))$", RegexOptions.IgnoreCase))
                {
                    ihud.Show_Toast("请输入正确的身份证号");
                }
                else
                {
                    // Copying into lbl_IDCard is what marks the number as confirmed;
                    // btn_Submit_Clicked reads lbl_IDCard, not the entry.
                    lbl_IDCard.Text = ety_IDCard.Text;
                    St_IDCard_cannel.IsVisible = false;
                    St_IDCard_update.IsVisible = true;
                }
            }

            //更新身份证
            if (sender.Equals(lbl_Update))
            {
                // Clearing the label puts the card back into an unconfirmed state, so submission
                // is refused until the number is confirmed again; the old number stays visible as
                // the placeholder.
                ety_IDCard.Placeholder = lbl_IDCard.Text;
                lbl_IDCard.Text = string.Empty;
                St_IDCard_cannel.IsVisible = true;
                St_IDCard_update.IsVisible = false;
            }

            //点击添加收获地址
            if (sender.Equals(Stack_NoAddress))
            {
                // Unlike btnAdd_Clicked, this does not subscribe to pushData, so the address list
                // is not reloaded from here when the new page finishes.
                var pp = new OperationPage() { OperationType = "add", order = "add" };
                ViewHelper.OpenPage(pp, false, false);
            }
            if (sender.Equals(img_balk))
            {
                st_black.IsVisible = false;
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
            }
            if (sender.Equals(st_black))
            {
                // Tapping the dim overlay closes the voucher and address panels, but keeps the
                // overlay while the balance-payment password panel is open so that panel stays
                // modal.
                if (Stack_YcAlipay.IsVisible)
                {
                    st_black.IsVisible = true;
                }
                else
                {
                    st_black.IsVisible = false;
                }
                
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
                st_Address.IsVisible = false;
            }


            //支付密码
            if (sender.Equals(lbl_gotPassword))
            {
                // Picks the binding page by whether a mobile number is on record: no number opens
                // BindingMobilePage, otherwise UpdataBindingMobilePage, both with the same Type.
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    var page = new BindingMobilePage() { Type = "修改支付密码" };
                    ViewHelper.OpenPage(page, false, false);
                }
                else
                {
                    var page = new UpdataBindingMobilePage() { Type = "修改支付密码" };
                    ViewHelper.OpenPage(page, false, false);
                }
            }
            if (sender.Equals(lbl_colse))
            {
                st_black.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
                // Opens the member's order list and removes this checkout page from the stack.
                ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID }, false, false);
                ViewHelper.RemovePage(this);
            }
        }

        /// <summary>
        /// Finds the cart entry whose Guid matches the tapped row's binding context and lowers its
        /// BuyNumber, never below 1; the change and the SumshopData call run on the main thread.
        /// </summary>
        void Tap_Reduce(object sender, EventArgs e)
        {

            var st = (Models.ShoppingCart)((StackLayout)sender).BindingContext;
            foreach (var item in shopp)
            {
                if (st.Guid.Equals(item.Guid))
                {
                    if (item.BuyNumber > 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            item.BuyNumber--;
                            SumshopData();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("亲，不能在减了哦");
                        });
                    }
                }

            }

        }

        /// <summary>
        /// Mirrors Tap_Reduce, raising BuyNumber only while it is below RepertoryCount; at the
        /// stock limit it shows a toast instead.
        /// </summary>
        void Tap_add(object sender, EventArgs e)
        {

            var st = (Models.ShoppingCart)((StackLayout)sender).BindingContext;
            foreach (var item in shopp)
            {
                if (st.Guid.Equals(item.Guid))
                {
                    if (item.BuyNumber < item.RepertoryCount)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            item.BuyNumber++;
                            SumshopData();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("亲，库存不足哦");
                        });
                    }
                }

            }

        }

        /// <summary>
        /// Stores the buyer's note for the matching item in leirong; SubmitOrder joins these notes
        /// into each shop's ClientToSellerMsg as "Name:text|".
        /// </summary>
        private void MyEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var st = (Models.ShoppingCart)((MyEntry)sender).BindingContext;
            foreach (var item in shopp)
            {
                if (st.Guid.Equals(item.Guid))
                {
                    item.leirong = e.NewTextValue;
                }
            }
        }

        /// <summary>
        /// Payment choice is kept in two flags: balance sets BalanceFlag, WeChat sets WeChatFlag,
        /// and Alipay clears both, which is what sends SubmitOrder to its Alipay branch. The
        /// selected icon is coloured #e94e46 and the others #e4e4e4.
        /// </summary>
        async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(Stack_ye))
            {
                img_ye.TextColor = Color.FromHex("#e94e46");
                img_wx.TextColor = Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Color.FromHex("#e4e4e4");
                BalanceFlag = true;
                WeChatFlag = false;
            }
            else if (sender.Equals(Stack_wx))
            {
                img_ye.TextColor = Color.FromHex("#e4e4e4");
                img_wx.TextColor = Color.FromHex("#e94e46");
                img_zfb.TextColor = Color.FromHex("#e4e4e4");
                BalanceFlag = false;
                WeChatFlag = true;
            }
            else if (sender.Equals(Stack_zfb))
            {
                img_ye.TextColor = Color.FromHex("#e4e4e4");
                img_wx.TextColor = Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Color.FromHex("#e94e46");
                BalanceFlag = false;
                WeChatFlag = false;
            }

            else if (sender.Equals(stack_Favorable))
            {
                // The voucher list opens only when the coupon label holds something other than its
                // no-coupon text.
                if (!lbl_Favorable.Text.Equals("暂无优惠券"))
                {
                    st_black.IsVisible = true;
                    st_Voucher.IsVisible = true;
                    list_Voucher.IsVisible = true;
                }
            }

            else if (sender.Equals(stack_HongbaoDetil))
            {
                st_black.IsVisible = true;

                // The panel is first translated back to its origin, awaiting the animation, and
                // only then made visible; the red packet, member card and no-use branches below do
                // the same.
                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
            }

            //点击使用红包
            else if (sender.Equals(Stack_useHonbao))
            {
                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
            }

            //点击使用会员卡
            else if (sender.Equals(Stack_useVip))
            {
                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_Nouse))
            {
                st_black.IsVisible = true;

                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
            }
        }
        #endregion

        /// <summary>
        /// Disabled at once to stop a second tap from submitting twice.
        /// </summary>
        private void btn_Submit_Clicked(object sender, EventArgs e)
        {
            btn_Submit.IsEnabled = false;

            // With the ID card panel hidden, no ID card is sent: the label is cleared so the order
            // carries an empty IDCard.
            if (!St_IDCard.IsVisible)
            {
                lbl_IDCard.Text = string.Empty;
                SubmitOrder();
                return;
            }
            if (St_IDCard.IsVisible)
            {
                if (string.IsNullOrWhiteSpace(lbl_IDCard.Text.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请先输入身份证号和地址，才能提交订单");
                        btn_Submit.IsEnabled = true;
                    });
                    return;
                }
                else
                {
                    AsyncMsg am = new AsyncMsg();

                    // The confirmed number and member id are sent as query parameters; SubmitOrder
                    // runs only after the response's result is "200".
                    var URL = Common.appDomain + "IDCardBind/?memloginid=" + LoginClass.Login_MemLoginID + "&IDCard=" + lbl_IDCard.Text + "";
                    am.Completion += (senders, ee) =>
                    {
                        try
                        {
                            // The Completion sender carries the response text, which LoadTryTwo
                            // turns into a JObject; a parse failure or missing "result" lands in
                            // the catch.
                            JObject aa = NetHelper.LoadTryTwo(senders.ToString());

                            if ((aa["result"]).ToString() == "200")
                            {
                                SubmitOrder();
                            }
                            else if ((aa["result"]).ToString() == "400")
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("绑定失败");
                                    btn_Submit.IsEnabled = true;
                                });

                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Error("绑定异常");
                                    btn_Submit.IsEnabled = true;
                                });

                            }
                        }
                        catch
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("绑定异常");
                                btn_Submit.IsEnabled = true;
                            });
                        }
                    };
                    NetHelper.GetStringByUrl(URL, am);
                }
            }
        }


        /// <summary>
        /// Builds and posts the orders. The recipient name must be non-blank, the total label must
        /// not be "0", and the postage, coupon and tax load flags must all be set; otherwise it
        /// shows a toast and re-enables the button.
        /// </summary>
        void SubmitOrder()
        {
            if (!string.IsNullOrWhiteSpace(lbl_UserName.Text.Trim()))
            {
                if (lbl_sum.Text.Equals("0"))
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }

                // Submission is blocked while any of postage, coupon and tax has not finished
                // loading.
                if (!邮费是否加载 || !优惠券是否加载 || !税费是否加载)
                {
                    ihud.Show_Toast("您的速度太快咯，请稍等");
                    btn_Submit.IsEnabled = true;
                    return;
                }

                if (shopp.Count > 0)
                {
                    // One timestamp TradeID is shared by every shop order in this submission and
                    // is later used as the payment order number.
                    var TradeID = DateTime.Now.ToString("yyyyMMddHHmmssffff");

                    // Groups the cart by ShopID; for each shop, 公平价 is the sum of BuyPrice ×
                    // BuyNumber and hongbao is the sum of useHongbao.
                    var tuan = shopp.GroupBy(x => x.ShopID).Select(x => new
                    {
                        Key = x.Key,
                        公平价 = x.Sum(s => s.BuyPrice * s.BuyNumber),
                        hongbao = x.Sum(s => s.useHongbao),
                    });
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in tuan)
                    {
                        // 使用免运费的店铺 is a comma-separated list of shop ids; a shop in the list gets
                        // IsFreefreightVoucher = 1. When the list is empty, the flag keeps its
                        // current value.
                        if (!string.IsNullOrEmpty(使用免运费的店铺))
                        {
                            if (使用免运费的店铺.EndsWith(","))
                            {
                                // Drops one trailing comma so Split does not produce an empty
                                // final id; the trimmed value is written back to the field.
                                使用免运费的店铺 = 使用免运费的店铺.Substring(0, (使用免运费的店铺.Length) - 1);
                            }
                            var s = 使用免运费的店铺.Split(',');

                            IsFreefreightVoucher = 0;
                            for (var i = 0; i < s.Length; i++)
                            {
                                //店铺包含这个还要价免用券折扣
                                if (item.Key.Equals(s[i]))
                                {
                                    IsFreefreightVoucher = 1;
                                }
                            }
                        }
                        var newData = shopp.Where(t => t.ShopID == item.Key).ToList();

                        var tips = cList.Where(t => t.Shopid == item.Key).Select(t => t.Express).ToList();
                        var DownMoney = cList.Where(t => t.Shopid == item.Key).Select(t => t.DownMoney).ToList();
                        // Express and full-reduction money come from the shop's first cList entry;
                        // with no entry, they are null.
                        decimal? totalExpress = tips.FirstOrDefault();
                        decimal? totalDownMoney = DownMoney.FirstOrDefault();
                        // Per-shop amount chain: goods plus express, minus the full-reduction
                        // money, plus the shop's own tax, minus its express where a free-freight
                        // voucher waives it, minus the shop's red packets. For example,
                        // 100 + 10 - 5 + 3 - 10 - 1 = 97, which is sent as both ShouldPayPrice and
                        // OrderPrice.
                        decimal TotalPrice = (decimal)(item.公平价 + totalExpress);
                        var FullReceiveMoney = totalDownMoney;
                        var BalanceAmount = TotalPrice - FullReceiveMoney;
                        var shopSuiFei = newData.Sum(t => Convert.ToDecimal(t.SuiFei) * t.BuyNumber);
                        var Balance = BalanceAmount + shopSuiFei;
                        var Balances = Balance - (IsFreefreightVoucher == 1 ? totalExpress : 0);
                        var ShouldPayPrice = Balances - item.hongbao;

                        var msg = string.Empty;


                        // Only items with a non-empty note add to the seller message.
                        StringBuilder allmsg = new StringBuilder();
                        foreach (var ss in newData)
                        {
                            if (!string.IsNullOrEmpty(ss.leirong))
                            {
                                allmsg.Append(ss.Name + ":" + ss.leirong + "|");
                            }
                            // Each item becomes one JSON object built by hand, with strings
                            // escaped through JsonText; every object ends with a comma, and the
                            // last one is removed after the loop.
                            msg = msg + "{\"BuyPrice\":" + ss.BuyPrice + ",\"BuyNumber\":" + ss.BuyNumber + ",\"Attributes\":\"\",\"MarketPrice\":" + ss.MarketPrice + ",\"SpecificationValue\":\"" + JsonText(ss.SpecificationValue) + "\",\"ExtensionAttriutes\":\"\",\"ShopName\":\"" + JsonText(ss.ShopName) + "\",\"ChildSelected\":true,\"RepertoryNumber\":\"\",\"IsJoinActivity\":0,\"ProductName\":\"" + JsonText(ss.Name) + "\",\"ProductImg\":\"" + JsonText(ss.OriginalImge) + "\",\"Guid\":\"" + Guid.NewGuid() + "\",\"RepertoryCount\":\"399\",\"ShopID\":\"" + JsonText(ss.ShopID) + "\",\"ProductGuid\":\"" + JsonText(ss.ProductGuid) + "\",\"CreateTime\":\"" + DateTime.Now + "\",\"MemLoginID\":\"" + JsonText(LoginClass.Login_MemLoginID) + "\",\"SpecificationName\":\"" + JsonText(ss.SpecificationName) + "\"},";

                        }
                        sb.Append("{\"ShouldPayPrice\":\"" + ShouldPayPrice + "\",\"FavourableHongBao\":\"" + item.hongbao + "\",\"InvoiceTax\":\"" + shopSuiFei + "\",\"Shopid\":\"" + JsonText(item.Key) + "\",\"IsMemberPrice\":\"" + IsMemberPrice + "\",\"IsFreefreightVoucher\":\"" + IsFreefreightVoucher + "\",\"ClientToSellerMsg\":\"" + JsonText(allmsg) + "\",\"ProductPrice\":\"" + item.公平价 + "\",\"Name\":\"" + JsonText(lbl_UserName.Text) + "\",\"OutOfStockOperate\":\"\",\"Email\":\"\",\"DispatchPrice\":\"" + totalExpress + "\",\"OrderNumber\":\"2017\",\"TradeID\":\"" + TradeID + "\",\"IDCard\":\"" + JsonText(lbl_IDCard.Text.ToString()) + "\",\"VoucherGuid\":\"" + JsonText(VoucherGuid) + "\",\"VoucherMoney\":\"" + Vouchermoeny + "\",\"FullReceiveMoney\":\"" + FullReceiveMoney + "\",\"Address\":\"" + JsonText(lbl_UserAddress.Text) + "\",\"Mobile\":\"" + JsonText(lbl_UserPhone.Text) + "\",\"MemLoginID\":\"" + JsonText(LoginClass.Login_MemLoginID) + "\",\"Postalcode\":\"\",\"OrderPrice\":\"" + ShouldPayPrice + "\",\"Tel\":\"\",\"RegionCode\":\"\",\"PostType\":\"2\",\"ProductList\":[");

                        sb.Append(msg);
                        // Removes the comma after the last product object, since msg is always
                        // non-empty for a group drawn from shopp.
                        sb.Remove(sb.ToString().LastIndexOf(","), 1);
                        // "~" separates shop orders so they can be split and rejoined with commas
                        // below.
                        sb.Append("]}~");
                    }

                    string data = string.Empty;

                    // The trailing "~" leaves an empty last element. For two shops A and B, the
                    // loop gives "A,B,," and cutting two characters leaves "A,B".
                    string[] orderlist = sb.ToString().Split('~');
                    for (int i = 0; i < orderlist.Count(); i++)
                    {
                        data = data + orderlist[i] + ",";
                    }
                    data = data.Substring(0, (data.Length) - 2);
                    AsyncMsg am = new AsyncMsg();

                    string tatilURL = string.Empty;

                    // Orders that use a red packet post to a different endpoint than ordinary cart
                    // orders.
                    if (isuehongbao.Equals(1))
                    {
                        tatilURL = Common.appDomain + "AddHongBaoOrderByCart20180620";
                    }
                    else
                    {

                        tatilURL = Common.appDomain + "ordernew20171208";
                    }

                    // The loop's totalExpress and totalDownMoney locals are out of scope here, so
                    // these names refer to page members; the page total is recomputed from them
                    // and shown before posting.
                    cAmount = (camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao);
                    // Set before the request completes because the WeChat and Alipay branches read
                    // the amount back from lbl_sum.Text.
                    lbl_sum.Text = cAmount.ToString();

                 
                    am.Completion += (tage, ee) =>
                    {
                        try
                        {
                            // Success is detected by the response text containing "200".
                            if (tage.ToString().Contains("200"))
                            {
                                
                                if (BalanceFlag)
                                {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            st_black.IsVisible = true;
                                            Stack_YcAlipay.IsVisible = true;
                                            // The password panel gets the TradeID through ClassId,
                                            // so the balance payment can find the order it pays.
                                            ety_Pwd.ClassId = TradeID;
                                        });
                                }
                                else if (WeChatFlag)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ViewHelper.OpenPage(new WXPayPage() { OrderNo = TradeID, Amount = Convert.ToDecimal(lbl_sum.Text) }, false, false);
                                        ViewHelper.RemovePage(this);
                                    });

                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The Alipay subject is "TD" followed by the TradeID, and
                                        // total_fee is the page total shown in lbl_sum.
                                        string str = "TD" + TradeID;
                                        PayPage pa = new PayPage();
                                        pa.Type = "Agent";
                                        pa.url = Common.appPay + "alipay/Appdefault.aspx?subject=" + str + "&out_trade_no=" + TradeID + "&total_fee=" + lbl_sum.Text;
                                        ViewHelper.OpenPage(pa, false, false);
                                        ViewHelper.RemovePage(this);
                                    });


                                }
                                btn_Submit.IsEnabled = true;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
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
                    // Fires when the post is cancelled; the user sees an error and can submit
                    // again.
                    am.Cancel += (tagess, ee) =>
                    {
                        ihud.Show_Error("订单提交失败！");
                        btn_Submit.IsEnabled = true;
                    };

                    // All shop orders go in one request, wrapped as {"JsonData":[...]}.
                    NetHelper.Post_Data(tatilURL, "{\"JsonData\":[" + data + "]}", am);
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请选择一个收货地址，再提交订单！");
                });
                btn_Submit.IsEnabled = true;
            }
        }


        /// <summary>
        /// Escapes a value for splicing into a JSON string literal. JsonConvert.ToString returns a
        /// quoted literal, and the outer quotes are cut off; for example, a"b becomes a\"b. Null
        /// becomes an empty string.
        /// </summary>
        private static string JsonText(object value)
        {
            var quoted = JsonConvert.ToString(value == null ? string.Empty : value.ToString());
            return quoted.Substring(1, quoted.Length - 2);
        }

        //添加收获地址
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            // Subscribing to pushData reloads the address list when the add page raises it.
            var page = new OperationPage() { OperationType = "add" };
            page.pushData += () =>
            {
                LoadAddress();
            };
            ViewHelper.OpenPage(page, false, false);
        }
    }
}
