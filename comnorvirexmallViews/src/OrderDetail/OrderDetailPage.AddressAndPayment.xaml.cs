/*
 * Drives the order-confirmation page's network lookups and tap handling: the ID-card section for
 * the selected shops, the delivery-address picker and default address, the voucher list with the
 * payable total, and payment from the stored balance. Each request follows one pattern: build a
 * URL under Common.appDomain, attach handlers to an AsyncMsg, and start it with
 * NetHelper.GetStringByUrl. The handlers parse the reply with NetHelper.LoadTryTwo or LoadTry and
 * marshal every control change through Device.BeginInvokeOnMainThread. Shared fields carry state
 * between steps: the amount fields feed the voucher totals, 税费是否加载 and 优惠券是否加载 mark finished
 * loads, and YucunkuangState blocks a second payment while one is in flight.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderDetailPage : ContentPage
    {
        #region 发布订单

        //加载身份证信息
        private void LoDataIdCard()
        {
            // Only queries when shop IDs were collected; with none, the ID-card section keeps its
            // XAML visibility and 税费是否加载 is never set here.
            if (!string.IsNullOrEmpty(Shopmemloginid) && Shopmemloginid.Length > 0)
            {
                AsyncMsg hh = new AsyncMsg();
                // Drops the final character of the shop-ID string before it goes into the query,
                // and writes the shortened string back to the field.
                Shopmemloginid = Shopmemloginid.Remove(Shopmemloginid.Length - 1, 1);
                string Url = Common.appDomain + "IsKJGShop/?memloginid=" + LoginClass.Login_MemLoginID + "&shopmemloginid=" + Shopmemloginid;
                hh.Completion += (senders, ee) =>
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                    // A count of "0" from the server hides the whole ID-card section, because no
                    // ID number is collected for this order.
                    if (jobj["KJGShopCount"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            St_IDCard.IsVisible = false;
                        });
                    }
                    else
                    {
                        // With no stored ID number, the editable row (St_IDCard_cannel) is shown
                        // so the user can enter one. Otherwise the stored number is displayed with
                        // the row that offers to change it.
                        if (string.IsNullOrWhiteSpace(jobj["IDCard"].ToString()))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                St_IDCard.IsVisible = true;
                                St_IDCard_update.IsVisible = false;
                                St_IDCard_cannel.IsVisible = true;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                St_IDCard.IsVisible = true;
                                St_IDCard_update.IsVisible = true;
                                St_IDCard_cannel.IsVisible = false;
                                lbl_IDCard.Text = jobj["IDCard"].ToString();
                            });
                        }
                    }
                    // Set from the callback thread once the reply has been handled, whichever
                    // branch ran.
                    税费是否加载 = true;
                };
                NetHelper.GetStringByUrl(Url, hh);
            }
        }
        /// <summary>
        /// 页面消失时
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
            });
        }

        /// <summary>
        /// One handler shared by many tap recognizers; it tells them apart by comparing sender with
        /// each named control, so adding a tappable control needs a matching branch here.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Tapping the address strip shows the dim backdrop and the address panel, then
            // refetches the list so it reflects addresses added elsewhere.
            if (sender.Equals(Stack_Address))
            {
                st_black.IsVisible = true;
                st_Address.IsVisible = true;
                LoadAddress();
            }
            if (sender.Equals(img_Buy_Close))
            {
                st_black.IsVisible = false;
                st_Address.IsVisible = false;
            }
            //关闭页面
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            //改变身份证状态
            if (sender.Equals(lbl_cannel))
            {
                // Confirms the typed ID number. The pattern accepts exactly 15 digits, exactly 18
                // digits, or 17 digits followed by a digit or X in either case; for example 17
                // digits plus "X" passes, while 16 digits fails and shows a toast.
                if (!Regex.IsMatch(ety_IDCard.Text, "^(^\\d{15}$|^\\d{18}$|^\\d{17}(\\d|X|x))$", RegexOptions.IgnoreCase))
                {
                    ihud.Show_Toast("请输入正确的身份证号");
                }
                else
                {
                    lbl_IDCard.Text = ety_IDCard.Text;
                    St_IDCard_cannel.IsVisible = false;
                    St_IDCard_update.IsVisible = true;
                }
            }
            if (sender.Equals(lbl_Update))
            {
                // Switches back to edit mode: the current number becomes the entry's placeholder
                // and the displayed value is cleared, so the old number stays visible only as a
                // hint.
                ety_IDCard.Placeholder = lbl_IDCard.Text;
                lbl_IDCard.Text = string.Empty;
                St_IDCard_cannel.IsVisible = true;
                St_IDCard_update.IsVisible = false;
            }
            if (sender.Equals(Stack_NoAddress))
            {
                // With no address on file, opens the address editor in add mode. The order = "add"
                // flag marks that the editor was opened from this page.
                OperationPage detail = new OperationPage { OperationType = "add", order = "add" };
                ViewHelper.OpenPage(detail);
            }
            if (sender.Equals(img_balk))
            {
                st_black.IsVisible = false;
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
            }
            if (sender.Equals(st_black))
            {
                // Tapping the backdrop closes the voucher and address panels. The backdrop stays
                // visible while Stack_YcAlipay is showing, so that panel cannot be dismissed this
                // way.
                if (Stack_YcAlipay.IsVisible)
                {
                    st_black.IsVisible = true;
                }
                else { st_black.IsVisible = false; }

                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
                st_Address.IsVisible = false;
            }
            ///找回支付密码
            if (sender.Equals(lbl_gotPassword))
            {
                // The payment-password reset goes through phone verification: the bind page when
                // the login has no mobile number, otherwise the page that changes the bound
                // number.
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    ViewHelper.OpenPage(new BindingMobilePage { Type = "修改支付密码" });
                }
                else
                {
                    ViewHelper.OpenPage(new UpdataBindingMobilePage { Type = "修改支付密码" });
                }
            }
            if (sender.Equals(lbl_colse))
            {
                // Closing the payment panel abandons in-page payment: it opens the order list and
                // removes this page from the stack, so Back does not return to the confirmed
                // order.
                st_black.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
                ViewHelper.OpenPage(new PersonalCenter.Order.AllOrderPage { memLoginID = LoginClass.Login_MemLoginID });
                ViewHelper.RemovePage(this);
            }
        }
        /// <summary>
        ///    预存款快捷支付按钮
        /// </summary>
        private void Btn_True_clicked(object sender, EventArgs e)
        {
            // YucunkuangState is a re-entry guard. It is cleared before the request and set again
            // in each handled reply, the empty-password path and the Cancel handler, so repeated
            // taps while a payment is pending only show a toast.
            if (!YucunkuangState)
            {
                ihud.Show_Toast("，正在支付，请稍后");
                return;
            }
            YucunkuangState = false;
            // The order number travels in the password entry's ClassId, so it must be assigned
            // there before this button is used.
            string id = ety_Pwd.ClassId;
            string Pwd = ety_Pwd.Text;
            if (!string.IsNullOrWhiteSpace(Pwd))
            {
                AsyncMsg hh = new AsyncMsg();
                // The password is escaped with Uri.EscapeDataString so characters such as '&' or
                // '+' cannot break the query string.
                string ur3 = Common.appDomain + "order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + id + "&PayPwd=" + Uri.EscapeDataString(Pwd);
                hh.Completion += (tage, ee) =>
                {
                try
                {
                    JObject JobjTwo = NetHelper.LoadTryTwo(tage.ToString());
                    // The server's result codes map to toasts: "1" success, "-2" wrong password,
                    // "-1" insufficient balance, "error" payment exception, "0" payment failure.
                    if (JobjTwo["result"].ToString().Equals("1"))
                    {

                        // On success the order-list page opens and this page is removed. The guard
                        // is reset inside the same main-thread block, after navigation.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付成功");
                            ViewHelper.OpenPage(new PersonalCenter.Order.AllOrderPage { memLoginID = LoginClass.Login_MemLoginID });
                            ViewHelper.RemovePage(this);
                            YucunkuangState = true;
                        });
                    }
                    else if (JobjTwo["result"].ToString().Equals("-2"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("密码错误");
                        });
                        YucunkuangState = true;
                    }
                    else if (JobjTwo["result"].ToString().Equals("-1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("账户余额不足");
                        });
                        YucunkuangState = true;
                    }
                    else if (JobjTwo["result"].ToString().Equals("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付异常");
                        });
                        YucunkuangState = true;
                    }
                    else if (JobjTwo["result"].ToString().Equals("0"))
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
                    // Any parse failure, such as a reply without a "result" key, is reported like
                    // a network failure, and the guard is released so the user can retry.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("支付接口异常");
                    });
                    YucunkuangState = true;
                }
            };
                // Cancel fires when the request itself fails; it releases the guard so the button
                // works again.
                hh.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付接口异常");
                });
                YucunkuangState = true;
            };
                NetHelper.GetStringByUrl(ur3, hh);
            }
            else
            {
                // The guard was already cleared above, so it must be restored here before
                // returning.
                YucunkuangState = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付密码不能为空。");
                });
                return;
            }
        }

        /// <summary>
        /// 获取收货地址
        /// </summary>
        private void LoadAddress()
        {
            // Fetches the member's saved addresses for the picker panel opened from Tgr_Tapped.
            AsyncMsg ho = new AsyncMsg();
            string memberID = LoginClass.Login_MemLoginID.ToString();
            string Url = Common.appDomain + "address/" + memberID;
            if (Url == null)
            {
                Url = "";
            }
            ho.Completion += (senders, ee) =>
            {
                try
                {
                    // Parsing runs inside the main-thread block, so QueryData and the list's
                    // ItemsSource are set together on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var _QueryData = NetHelper.LoadTry<MemberAddress>(senders, "AddressList");
                        QueryData = _QueryData;
                        listView.ItemsSource = _QueryData;
                    });
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(Url, ho);
        }

        /// <summary>
        /// 加载默认地址
        /// </summary>
        private void LoadDefaultAddress()
        {
            AsyncMsg hh = new AsyncMsg();
            // Asks for the member's default address to prefill the delivery block when the page
            // loads.
            string Url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            hh.Completion += (senders, ee) =>
            {
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());

                    MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(jobj["Data"].ToString());
                    // A null "Data" payload means no default address. isHasAddress then stays
                    // false, and the user is prompted to set a delivery address.
                    if (model != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isHasAddress = true;
                            lbl_UserName.Text = model.NAME;
                            lbl_UserPhone.Text = model.Mobile;
                            lbl_UserAddress.Text = model.AddressValue;
                            // Swaps the "no address" placeholder for the filled address strip,
                            // which is the strip Tgr_Tapped uses to open the picker.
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
            NetHelper.GetStringByUrl(Url, hh);
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops straight to the root page and returns true, which consumes the hardware Back
            // press so the default single-page pop does not also run.
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        /// <summary>
        /// 获取优惠券
        /// </summary>
        private void GetVoucher()
        {
            // Two request paths: one when shopp has entries, which prices with camounta and the
            // cAmount fields, and one otherwise, which uses oamounta and the oAmount fields.
            if (shopp.Count > 0)
            {
                AsyncMsg hh = new AsyncMsg();
                string VucherUrl = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + camounta;

                hh.Completion += (result, ee) =>
                {
                    try
                    {

                        // The whole reply is parsed on the main thread here, so a parse failure is
                        // caught by the inner try, and 优惠券是否加载 stays unset.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                            JObject JobjTwo = NetHelper.LoadTryTwo(result.ToString());
                            //Json字符串
                            string PageOne = JobjTwo["DATA"].ToString();
                            List<ShopVoucher> ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(PageOne);
                            if (ShopVoucher != null && ShopVoucher.Count > 0)
                            {
                                lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;
                                // The first voucher is applied by default. Example: camounta 100,
                                // ParValue 10, totalDownMoney 5, SuiFei 3, 免运费 0 gives 88 with
                                // SinceFlag set; without it totalExpress 8 is added, giving 96.
                                if (SinceFlag)
                                {
                                    cAmount = (camounta - ShopVoucher[0].ParValue - totalDownMoney) + SuiFei - 免运费;
                                    lbl_sum.Text = cAmount.ToString();
                                }
                                else
                                {
                                    cAmount = camounta - ShopVoucher[0].ParValue + totalExpress - totalDownMoney + SuiFei - 免运费;
                                    lbl_sum.Text = cAmount.ToString();
                                }

                                // Vouchermoeny and VoucherGuid hold the voucher currently applied;
                                // they start as the first list entry.
                                Vouchermoeny = ShopVoucher[0].ParValue;
                                VoucherGuid = ShopVoucher[0].Guid.ToString();
                                foreach (var items in ShopVoucher)
                                {
                                    items.ShopurlVoucher = "满" + items.ConditionsMoney + "减" + items.ParValue;
                                }
                                // Each voucher gets a "spend X, save Y" label, and a final "don't
                                // use a voucher" entry with ParValue 0 is appended, so choosing it
                                // removes the discount.
                                ShopVoucher.Add(new Models.ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });
                                list_Voucher.ItemsSource = ShopVoucher;
                                lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;

                            }
                            else
                            {
                                // With no vouchers only the label changes here; cAmount and the
                                // applied-voucher fields keep their earlier values.
                                lbl_Favorable.Text = "暂无优惠券";
                            }


                            优惠券是否加载 = true;
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch
                    {
                    }
                };
                NetHelper.GetStringByUrl(VucherUrl, hh);
            }
            else
            {
                AsyncMsg hh = new AsyncMsg();
                string VucherUrl = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + oamounta;
                hh.Completion += (senders, ee) =>
                {
                    try
                    {

                        JObject JobjTwo = NetHelper.LoadTryTwo(senders.ToString());
                        //Json字符串
                        string PageOne = JobjTwo["DATA"].ToString();
                        List<ShopVoucher> ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(PageOne);
                        if (ShopVoucher != null && ShopVoucher.Count > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;
                                // Example: oamounta 50, oExpress 6, oDownMoney 2, first ParValue
                                // 5, SuiFei 0, 免运费 6 gives (50 + 6 - 2) - 5 + 0 - 6 = 43.
                                oAmount = (oamounta + oExpress - oDownMoney) - ShopVoucher[0].ParValue + SuiFei - 免运费;
                                lbl_sum.Text = oAmount.ToString();
                                Vouchermoeny = ShopVoucher[0].ParValue;
                                VoucherGuid = ShopVoucher[0].Guid.ToString();
                                foreach (var items in ShopVoucher)
                                {
                                    items.ShopurlVoucher = "满" + items.ConditionsMoney + "减" + items.ParValue;
                                }
                                ShopVoucher.Add(new Models.ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });
                                list_Voucher.ItemsSource = ShopVoucher;
                            });
                        }
                        else
                        {
                            // With no vouchers, the applied voucher is cleared and the total is
                            // recomputed with Vouchermoeny 0, so an earlier discount does not
                            // remain in oAmount.
                            Vouchermoeny = 0;
                            VoucherGuid = string.Empty;
                            oAmount = (oamounta + oExpress - oDownMoney) - Vouchermoeny + SuiFei - 免运费;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                lbl_sum.Text = oAmount.ToString();
                                lbl_Favorable.Text = "暂无优惠券";
                            });
                        }
                        // Set from the callback thread once the reply has been handled, without
                        // waiting for the queued UI updates to run.
                        优惠券是否加载 = true;
                    }
                    catch
                    {
                    }
                };
                NetHelper.GetStringByUrl(VucherUrl, hh);

            }
        }
        #endregion


    }
}
