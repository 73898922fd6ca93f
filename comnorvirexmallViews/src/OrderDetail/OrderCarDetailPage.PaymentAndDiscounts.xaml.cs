/*
 * Handles the order page's checkout interactions: it pays from the prepaid balance with a
 * password, picks a red-packet, VIP or no discount, applies a voucher and picks a delivery
 * address. The pay button calls the server through NetHelper and reacts to its result code.
 * YucunkuangState stays false while a request is in flight, so a second tap is refused. The
 * discount taps set IsMemberPrice and isuehongbao before SumshopData recalculates. The voucher and
 * address taps update labels directly and then hide their overlays.
 */
using System;
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.Order;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderCarDetailPage : ContentPage
    {
        private void Btn_True_clicked(object sender, EventArgs e)
        {
            // YucunkuangState is cleared before the request and set back to true when a handled
            // result, an exception, the cancel path or an empty password finishes the attempt.
            // Until then, further taps only show a "payment in progress" toast.
            if (YucunkuangState)
            {
                YucunkuangState = false;
                // The order number is carried in the password entry's ClassId, not in a separate
                // field.
                string orderNumber = ety_Pwd.ClassId;

                string remark = ety_Pwd.Text?.ToString();
                if (!string.IsNullOrWhiteSpace(remark))
                {
                    AsyncMsg msg = new AsyncMsg();
                    // Uri.EscapeDataString keeps characters such as '&' or '=' in the password
                    // from breaking the query string.
                    string url = Common.appDomain + @"order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + @"?OrderNumber=" + orderNumber + "&PayPwd=" + Uri.EscapeDataString(remark);
                    msg.Completion += (tage, ee) =>
                    {
                        try
                        {
                            // A null or non-JSON response, or a missing "result" key, throws here
                            // or on the next line and lands in the catch below.
                            JObject json = NetHelper.LoadTryTwo(tage.ToString());
                            // On "1" (success), the page opens the order list for the current
                            // member and removes itself from the navigation stack.
                            if (json["result"].ToString().Equals("1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付成功");
                                    // AllOrderPage is given memLoginID so it can show the current
                                    // member's orders.
                                    var Page1 = new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID };
                                    ViewHelper.OpenPage(Page1, false, false);
                                    ViewHelper.RemovePage(this);
                                    // This reset happens inside the main-thread callback, so the
                                    // flag is only cleared after the navigation has been queued
                                    // and run.
                                    YucunkuangState = true;
                                });
                            }

                            else if (json["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("密码错误");
                                });
                                YucunkuangState = true;
                            }

                            else if (json["result"].ToString().Equals("-1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("账户余额不足");
                                });
                                YucunkuangState = true;
                            } else if (json["result"].ToString().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("支付异常");
                                });
                                YucunkuangState = true;
                            } else if (json["result"].ToString().Equals("0"))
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
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Toast("支付接口异常");
                            });
                            YucunkuangState = true;
                        }
                    };
                    // A cancelled or failed request is reported like a server error and re-enables
                    // the button.
                    msg.Cancel += (ErrorData, Error) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付接口异常");
                        });
                        YucunkuangState = true;
                    };
                    NetHelper.GetStringByUrl(url, msg);

                }
                else
                {
                    // An empty or whitespace-only password never reaches the server.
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
        /// Each discount option highlights its own label in #e8264f and greys the other two with
        /// #f9f9f9. It shows only its matching summary row, then slides the panel down before
        /// recalculating.
        /// </summary>
        private async void Tap_TappedAsync(object sender, EventArgs e)
        {

            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, length: 300);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_Hongbao))
            {
                lbl_useHongbao.TextColor = Color.FromHex("#e8264f");
                lbl_useVip.TextColor = Color.FromHex("#f9f9f9");
                lbl_Nouse.TextColor = Color.FromHex("#f9f9f9");
                Stack_useHonbao.IsVisible = true;
                Stack_useVip.IsVisible = false;
                Stack_Nouse.IsVisible = false;
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, length: 300);
                st_fenxiang.IsVisible = false;

                // The three options set these pairs: red packet gives IsMemberPrice 0 and
                // isuehongbao 1, VIP gives 1 and 2, and none gives 0 and 0. SumshopData reads them
                // to compute the total.
                IsMemberPrice = 0;
                isuehongbao = 1;
                SumshopData();
            }
            else if (sender.Equals(Stack_VIP))
            {
                lbl_useHongbao.TextColor = Color.FromHex("#f9f9f9");
                lbl_useVip.TextColor = Color.FromHex("#e8264f");
                lbl_Nouse.TextColor =Color.FromHex("#f9f9f9");
                Stack_useHonbao.IsVisible = false;
                Stack_useVip.IsVisible = true;
                Stack_Nouse.IsVisible = false;
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, length: 300);
                st_fenxiang.IsVisible = false;
                IsMemberPrice = 1;
                isuehongbao = 2;
                SumshopData();
            }
            else if (sender.Equals(Stack_NoUse))
            {
                lbl_useHongbao.TextColor = Color.FromHex("#f9f9f9");
                lbl_useVip.TextColor = Color.FromHex("#f9f9f9");
                lbl_Nouse.TextColor =Color.FromHex("#e8264f");
                Stack_useHonbao.IsVisible = false;
                Stack_useVip.IsVisible = false;
                Stack_Nouse.IsVisible = true;
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 300, length: 300);
                st_fenxiang.IsVisible = false;
                IsMemberPrice = 0;
                isuehongbao = 0;
                SumshopData();
            }

        }

        /// <summary>
        /// Opens the discount panel: the dim layer appears first, then the panel slides back from a
        /// 300-unit offset to its resting position over 300 ms.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            st_black.IsVisible = true;
            await st_fenxiang.TranslateTo(0, 0, length: 300);
            st_fenxiang.IsVisible = true;
        }

        /// <summary>
        /// Remembers the chosen voucher's Guid and recomputes the displayed total in place without
        /// calling SumshopData.
        /// </summary>
        private void list_Voucher_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var Data = (ShopVoucher)e.Item;
            VoucherGuid = Data.Guid.ToString();

            Device.BeginInvokeOnMainThread(() =>
            {
                this.Vouchermoeny = Data.ParValue;
                // When shopp has items, the cart totals are used; otherwise the single-order
                // totals are used. Example: camounta 100, voucher 10, totalExpress 8,
                // totalDownMoney 5 gives 93. Adding SuiFei 2 and subtracting 免运费 8 and Hongbao 3
                // then gives 84.
                if (shopp.Count > 0)
                {
                    cAmount = this.camounta - Vouchermoeny + this.totalExpress - this.totalDownMoney;
                    cAmount = cAmount + SuiFei - this.免运费-this.Hongbao;
                    lbl_sum.Text = cAmount.ToString();
                }
                else
                {
                    oAmount = this.oamounta + this.oExpress - this.oDownMoney - this.Vouchermoeny;
                    oAmount = oAmount + SuiFei - this.免运费-this.Hongbao;
                    lbl_sum.Text = oAmount.ToString();
                }
                // The voucher's display text replaces the discount label, and all three voucher
                // overlays are hidden together.
                lbl_Favorable.Text = Data.ShopurlVoucher;
                st_black.IsVisible = false;
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
            });
        }

        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The type check ignores taps on anything other than a MemberAddress.
            if (e.Item != null && e.Item is MemberAddress)
            {
                var guid = ((MemberAddress)e.Item).Guid;
                // Every entry whose Guid matches is copied to the labels, so with duplicates the
                // last match wins. With no match the labels keep their old values, but the panel
                // still closes.
                foreach (var d in this.QueryData)
                {
                    if (d.Guid == guid)
                    {

                        lbl_UserName.Text = d.NAME;
                        lbl_UserPhone.Text = d.Mobile;
                        lbl_UserAddress.Text = d.AddressDesc;
                    }
                }
                st_black.IsVisible = false;
                st_Address.IsVisible = false;
            }
        }
    }
}
