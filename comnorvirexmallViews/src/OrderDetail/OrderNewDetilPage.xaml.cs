/*
 * Runs the order confirmation page's taps and data loads: choosing a payment method, picking or
 * adding a delivery address, changing the quantity, picking a coupon, choosing red packet, member
 * price or neither, and paying from the account balance. The payment flags, isuehongbao and
 * IsMemberPrice set here are read later by SubmitOrder, so they must be chosen before the submit
 * button is pressed. The quantity and coupon handlers recompute oAmount from the shared price
 * fields and write it to lbl_sum. Network replies arrive through AsyncMsg.Completion, and label
 * and page changes are pushed through Device.BeginInvokeOnMainThread. Balance payment depends on
 * SubmitOrder having stored the order number in ety_Pwd.ClassId.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderNewDetilPage : ContentPage
    {
        /// <summary>
        /// One tap handler for several rows, branching on which view sent the tap. The three
        /// payment rows set BalanceFlag and WeChatFlag. The chosen row's icon gets #e94e46 and the
        /// other two get #e4e4e4.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(Stack_ye))
            {
                img_ye.TextColor = Xamarin.Forms.Color.FromHex("#e94e46");
                img_wx.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                BalanceFlag = true;
                WeChatFlag = false;
            }
            else if (sender.Equals(Stack_wx))
            {
                img_ye.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                img_wx.TextColor = Xamarin.Forms.Color.FromHex("#e94e46");
                img_zfb.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                BalanceFlag = false;
                WeChatFlag = true;
            }
            else if (sender.Equals(Stack_zfb))
            {
                // Clearing both flags is what selects Alipay: SubmitOrder checks BalanceFlag
                // first, then WeChatFlag, and otherwise builds the Alipay PayPage.
                img_ye.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                img_wx.TextColor = Xamarin.Forms.Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Xamarin.Forms.Color.FromHex("#e94e46");
                BalanceFlag = false;
                WeChatFlag = false;
            }
            else if (sender.Equals(stack_Favorable))
            {
                // The coupon list opens only when the label shows something other than the
                // no-coupon text. Otherwise the tap does nothing.
                if (!lbl_Favorable.Text.Equals("暂无优惠券"))
                {
                    st_black.IsVisible = true;
                    st_Voucher.IsVisible = true;
                    list_Voucher.IsVisible = true;
                }
            }
            else if (sender.Equals(stack_HongbaoDetil))
            {
                // All four discount rows open the same sheet. The dim layer st_black is shown and
                // st_fenxiang slides to y 0 over 300 ms. Tap_TappedAsync moves it back to y 300
                // when it closes.
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 300);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_useHonbao))
            {
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 300);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_useVip))
            {
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 300);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_Nouse))
            {
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 300);
                st_fenxiang.IsVisible = true;
            }
        }
        /// <summary>
        /// 加载地址列表
        /// </summary>
        private void LoadAddress()
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            string memloginID = LoginClass.Login_MemLoginID.ToString();
            string url = $"{Common.appDomain}address/{memloginID}" ?? "";

            // The reply's AddressList is parsed into MemberAddress items. QueryData keeps the same
            // list so that listView_ItemTapped can match a tapped row by Guid.
            asyncMsg.Completion += (sender, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var data = NetHelper.LoadTry<Models.MemberAddress>(sender, "AddressList");
                        QueryData = data; listView.ItemsSource = data;
                    });
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }
        /// <summary>
        /// 减少购买数量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_Reduce(object sender, EventArgs e)
        {
            // The quantity never goes below 1. A tap at 1 changes nothing.
            if (shopData.BuyNumber > 1)
            {
                shopData.BuyNumber = shopData.BuyNumber - 1;
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_ShopNumber.Text = shopData.BuyNumber.ToString();
                    // The goods total and the tax both scale with BuyNumber. For example, BuyPrice
                    // 50, SuiFei "2" and BuyNumber 3 give oamounta 150 and SuiFei 6.
                    oamounta = shopData.BuyPrice * shopData.BuyNumber;
                    // An empty per-unit tax string is replaced with "0" so that Convert.ToDecimal
                    // does not throw on it.
                    if (String.IsNullOrEmpty(shopData.SuiFei))
                    {
                        shopData.SuiFei = "0";
                    }
                    SuiFei = (Convert.ToDecimal(shopData.SuiFei) * shopData.BuyNumber);
                    lbl_suifei.Text = "¥" + SuiFei;
                    // Hongbao is not part of this total. SubmitOrder recomputes oAmount with
                    // Hongbao before it builds the order, so the ShouldPayPrice that is sent
                    // includes it.
                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                    lbl_sum.Text = oAmount.ToString();
                    LoData();
                });
            }
        }
        /// <summary>
        /// 增加购买数量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tap_add(object sender, EventArgs e)
        {
            // The upper bound is RepertoryNumber converted to int. A null stock value converts to
            // 0 and blocks adding, and a non-numeric one makes Convert.ToInt32 throw here.
            if (shopData.BuyNumber < Convert.ToInt32(shopData.RepertoryNumber))
            {
                shopData.BuyNumber = shopData.BuyNumber + 1;
                Device.BeginInvokeOnMainThread(() =>
                {
                    lbl_ShopNumber.Text = shopData.BuyNumber.ToString();
                    oamounta = shopData.BuyPrice * shopData.BuyNumber;
                    if (String.IsNullOrEmpty(shopData.SuiFei))
                    {
                        shopData.SuiFei = "0";
                    }
                    SuiFei = (Convert.ToDecimal(shopData.SuiFei) * shopData.BuyNumber);
                    lbl_suifei.Text = "¥" + SuiFei;
                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                    lbl_sum.Text = oAmount.ToString();
                    LoData();
                });
            }
        }
        /// <summary>
        /// Handles the discount sheet: closing it, or choosing red packet, member price or neither.
        /// Each choice sets isuehongbao and IsMemberPrice, which SubmitOrder reads; IsMemberPrice
        /// goes into the order JSON. The chosen label turns #e8264f and only the matching summary
        /// row on the page is shown. After LoData runs, the sheet slides to y 300 over 300 ms and
        /// is hidden.
        /// </summary>
        private async void Tap_TappedAsync(object sender, EventArgs e)
        {
            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, 300);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_Hongbao))
            {
                lbl_useHongbao.TextColor = Xamarin.Forms.Color.FromHex("#e8264f");
                lbl_useVip.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                lbl_Nouse.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                Stack_useHonbao.IsVisible = true;
                Stack_useVip.IsVisible = false;
                Stack_Nouse.IsVisible = false;
                // SubmitOrder sends the order to the red packet endpoint only when isuehongbao is
                // 1.
                isuehongbao = 1;
                IsMemberPrice = 0;

                LoData();
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, 300);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_VIP))
            {
                lbl_useHongbao.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                lbl_useVip.TextColor = Xamarin.Forms.Color.FromHex("#e8264f");
                lbl_Nouse.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                Stack_useHonbao.IsVisible = false;
                Stack_useVip.IsVisible = true;
                Stack_Nouse.IsVisible = false;
                // A value of 2 here, like 0 below, sends the order to the regular endpoint,
                // because SubmitOrder tests only for 1.
                isuehongbao = 2;
                IsMemberPrice = 1;

                LoData();
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, 300);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_NoUse))
            {
                lbl_useHongbao.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                lbl_useVip.TextColor = Xamarin.Forms.Color.FromHex("#f9f9f9");
                lbl_Nouse.TextColor = Xamarin.Forms.Color.FromHex("#e8264f");
                Stack_useHonbao.IsVisible = false;
                Stack_useVip.IsVisible = false;
                Stack_Nouse.IsVisible = true;
                isuehongbao = 0;
                IsMemberPrice = 0;
                LoData();
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, 300);
                st_fenxiang.IsVisible = false;
            }
        }
        /// <summary>
        /// Pays an order that already exists from the account balance. YucunkuangState works as a
        /// busy flag. It is cleared when a request starts and set back to true on every outcome,
        /// including the empty-password, catch and Cancel paths, so a second tap meanwhile only
        /// shows a toast.
        /// </summary>
        private void Btn_True_clicked(object sender, EventArgs e)
        {
            if (YucunkuangState == true)
            {
                YucunkuangState = false;
                // SubmitOrder writes the order number into ety_Pwd.ClassId when the balance path
                // is chosen.
                string OrderNumber = ety_Pwd.ClassId;
                var PayPwd = ety_Pwd.Text?.ToString();
                if (!string.IsNullOrWhiteSpace(PayPwd))
                {
                    AsyncMsg asyncMsg = new AsyncMsg();

                    // Only the password is escaped with Uri.EscapeDataString. The member ID and
                    // order number go into the URL as they are.
                    string url = Common.appDomain + "order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + OrderNumber + "&PayPwd=" + Uri.EscapeDataString(PayPwd);

                    asyncMsg.Completion += (tage, ee) =>
                    {
                        try
                        {
                            // Result "1" is success: a toast is shown, AllOrderPage opens for the
                            // logged-in member and this page is removed. "-2" wrong password, "-1"
                            // insufficient balance, "error" and "0" each show their own toast. Any
                            // other value shows the generic failure toast.
                            JObject jsonData = NetHelper.LoadTryTwo(tage.ToString());
                            if (jsonData["result"].ToString().Equals("1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付成功");
                                    ViewHelper.OpenPage(new Views.PersonalCenter.Order.AllOrderPage()
                                    {
                                        memLoginID = LoginClass.Login_MemLoginID
                                    }, false, false);
                                    ViewHelper.RemovePage(this);
                                    YucunkuangState = true;
                                });
                            }
                            else if (jsonData["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("密码错误");
                                });
                                YucunkuangState = true;
                            }
                            else if (jsonData["result"].ToString().Equals("-1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("账户余额不足");
                                });
                                YucunkuangState = true;
                            }
                            else if (jsonData["result"].ToString().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付异常");
                                });
                                YucunkuangState = true;
                            }
                            else if (jsonData["result"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付失败");
                                });
                                YucunkuangState = true;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付失败");
                                });
                                YucunkuangState = true;
                            }
                        }
                        catch
                        {
                            // A reply that cannot be parsed, or one with no result key, throws on
                            // the lookup above and ends here. It is shown as a payment exception.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("支付异常");
                            });
                            YucunkuangState = true;
                        }
                    };

                    // A failed request also frees the busy flag so the buyer can try again.
                    asyncMsg.Cancel += (ErrorData, Error) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付接口异常");
                        });
                        YucunkuangState = true;
                    };
                    NetHelper.GetStringByUrl(url, asyncMsg);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("支付密码不能为空。");
                    });
                    YucunkuangState = true;
                }
            }
            else
            {
                ihud.Show_Toast("，正在支付，请稍后");
            }
        }
        /// <summary>
        /// Applies the tapped coupon. Its Guid is kept for the order JSON and its ParValue is
        /// subtracted from the total. For example, goods 100, shipping 10, reduction 0, coupon 20,
        /// tax 0, free shipping 0 and red packet 0 give 90. Tapping another coupon replaces the
        /// amount instead of adding to it, because Vouchermoeny is assigned, not accumulated.
        /// </summary>
        private void list_Voucher_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The item is cast directly, so list_Voucher must hold ShopVoucher items.
            var Data = (Models.ShopVoucher)e.Item;
            VoucherGuid = Data.Guid.ToString();
            Device.BeginInvokeOnMainThread(() =>
            {
                Vouchermoeny = Data.ParValue;
                oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                lbl_sum.Text = oAmount.ToString();
                lbl_Favorable.Text = Data.ShopurlVoucher;
                st_black.IsVisible = false;
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
            });
        }
        /// <summary>
        /// Copies the tapped address onto the summary labels by finding its Guid in QueryData. If
        /// the Guid is not there, the labels stay as they were, but the picker still closes. The
        /// address label is filled from AddressDesc here, while LoadDefaultAddress uses
        /// AddressValue.
        /// </summary>
        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                if (e.Item is MemberAddress)
                {
                    Guid guid = ((MemberAddress)e.Item).Guid;
                    foreach (var item in QueryData)
                    {
                        if (item.Guid == guid)
                        {
                            lbl_UserName.Text = item.NAME;
                            lbl_UserPhone.Text = item.Mobile;
                            lbl_UserAddress.Text = item.AddressDesc;
                        }
                    }
                    st_black.IsVisible = false;
                    st_Address.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Opens the add-address page. Its pushData callback reloads the address list so the new
        /// entry appears in the picker.
        /// </summary>
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            OperationPage opera = new OperationPage() { OperationType = "add" };
            opera.pushData += () =>
            {
                LoadAddress();
            };
            ViewHelper.OpenPage(opera, false, false);
        }
        /// <summary>
        /// Reads the member's free-shipping voucher count from the reply's return field into
        /// EmsNumber. If the parsed object prints as empty, a toast is shown. A missing field, a
        /// non-numeric value or a null parse result is swallowed by the catch, and EmsNumber keeps
        /// its earlier value. A failed request does nothing.
        /// </summary>
        private void LoadEms()
        {
            string url = Common.appDomain + "GetFreefreightVoucher/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (JsonData, JsonDataee) =>
            {
                try
                {
                    JObject wex = NetHelper.LoadTryTwo(JsonData.ToString());
                    if (string.IsNullOrEmpty(wex.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("获取优惠券数量错误");
                        });
                        return;
                    }
                    if (!string.IsNullOrEmpty(wex.ToString()))
                    {
                        EmsNumber = Convert.ToInt32(wex["return"].ToString());
                    }
                }
                catch
                {
                }
            };
            msg.Cancel += (ErrorJson, error) =>
            {
            };
            NetHelper.GetStringByUrl(url, msg);
        }
        /// <summary>
        /// Fetches the member's default address from the reply's Data field. isHasAddress records
        /// whether one was found. If Data holds a JSON null, it deserializes to null and the buyer
        /// is asked to set an address. If the Data key is missing, ToString throws and the catch
        /// swallows it.
        /// </summary>
        private void LoadDefaultAddress()
        {
            AsyncMsg asyncMsg = new AsyncMsg();
            string url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            asyncMsg.Completion += (sender, ee) =>
            {
                try
                {
                    var down = NetHelper.LoadTryTwo(sender.ToString());
                    MemberAddress newData = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.MemberAddress>(down["Data"].ToString());
                    if (newData != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isHasAddress = true;
                            // SubmitOrder treats a non-blank lbl_UserName as having an address, so
                            // filling it here is what lets a submit go ahead.
                            lbl_UserName.Text = newData.NAME;
                            lbl_UserPhone.Text = newData.Mobile;
                            lbl_UserAddress.Text = newData.AddressValue;
                            Stack_NoAddress.IsVisible = false;
                            Stack_Address.IsVisible = true;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isHasAddress = false;
                            ihud.Show_Toast("请先设置配送地址！");
                        });
                    }
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }
    }
}
