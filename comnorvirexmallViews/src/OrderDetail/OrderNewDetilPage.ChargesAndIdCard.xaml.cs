/*
 * Works out the order's charges and submission flow for the order detail page. It loads the
 * member's default address, then the shop's freight template, which gives the express fee and a
 * discount. Depending on isuehongbao, it either loads vouchers or clears them, and on each path it
 * recomputes the total as oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 -
 * Hongbao. A separate request decides whether an ID-card entry is shown. On submit, a shown card
 * is bound before SubmitOrder runs. The charge fields are shared page state, written from request
 * callbacks and from main-thread blocks.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderNewDetilPage : ContentPage
    {
        #region 加载邮费
        /// <summary>
        /// Chains two requests: the freight request is built inside the address callback, so
        /// oAddressCode is already assigned when it goes into the freight URL. A failure at either
        /// stage falls through to the same voucher-or-clear branch.
        /// </summary>
        private void DeilEmsMoneny()
        {
            AsyncMsg async = new AsyncMsg();
            string getUrl = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            async.Completion += (senders, ee) =>
            {
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());

                    var data = JsonConvert.DeserializeObject<MemberAddress>(jobj["Data"].ToString());

                    if (data != null)
                    {
                        // Stored for the freight URL below; when Data is null this field keeps
                        // whatever value it held before.
                        oAddressCode = data.AddressCode;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.lbl_UserName.Text = data.NAME;
                            this.lbl_UserPhone.Text = data.Mobile;
                            this.lbl_UserAddress.Text = data.AddressDesc;
                        });
                    }
                    else
                    {
                        // A missing default address only shows a toast; the freight request is
                        // still sent below.
                        Device.BeginInvokeOnMainThread(() => { ihud.Show_Toast("请设置默认地址！"); });
                    }

                    AsyncMsg async2 = new AsyncMsg();

                    // The freight template is keyed by shop, base amount, product, quantity and
                    // the address code, so the fee depends on the destination.
                    var url = Common.appDomain + "product/shopfeetemplate/" + this.ShopID + "?totalMoney=" + oamounta + "&productguid=" + LoginClass.Product_Guid + "&buynumber=" + LoginClass.Product_Qty + "&code=" + this.oAddressCode;

                    url = url ?? "";

                    async2.Completion += (senderss, ees) =>
                    {
                        try
                        {
                            JObject jobjs = NetHelper.LoadTryTwo(senderss.ToString());
                            // A missing key or non-numeric value makes Convert throw and jumps to
                            // the catch. If Express parsed but DownMoney did not, oExpress is
                            // updated while oDownMoney keeps its earlier value.
                            oExpress = Convert.ToDecimal(jobjs["Express"].ToString());

                            oDownMoney = Convert.ToDecimal(jobjs["DownMoney"].ToString());
                        }
                        catch
                        {
                            // Same branch as the outer catch: the voucher path when isuehongbao is
                            // 2, otherwise the voucher is cleared and the total is recomputed with
                            // the current fee fields.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (isuehongbao == 2)
                                {
                                    this.stack_Favorable.IsVisible = true;

                                    GetVoucher();
                                }
                                else
                                {
                                    this.Vouchermoeny = 0;
                                    this.VoucherGuid = String.Empty;
                                    this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                                    this.lbl_sum.Text = oAmount.ToString();
                                    this.stack_Favorable.IsVisible = false;
                                }
                            });
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The fee is fully offset when it is above 0 and at most 8 and
                            // EmsNumber is positive. For example, oExpress 6 with EmsNumber 1 sets
                            // 免运费 to 6, and the two cancel in the total. A fee of 10 leaves 免运费
                            // unchanged.
                            if (oExpress <= 8 && oExpress != 0 && EmsNumber > 0)
                            {
                                this.免运费 = oExpress;
                                this.Stack_Yunfei.IsVisible = true;
                                this.lbl_Yunfei.Text = "免运费券减" + this.免运费.ToString() + "元";
                                IsFreefreightVoucher = 1;
                            }

                            this.lbl_EmsMomoney.Text = "+" + oExpress + "元";

                            this.lbl_active.Text = "-" + oDownMoney + "元";

                            // Example: oamounta 100, oExpress 6, oDownMoney 10, Vouchermoeny 5,
                            // SuiFei 3, 免运费 6, Hongbao 0 gives 100 + 6 - 10 - 5 + 3 - 6 - 0 = 88.
                            this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                            this.lbl_sum.Text = oAmount.ToString();

                            // This block already runs on the main thread, so the nested
                            // BeginInvokeOnMainThread queues the voucher step to run after this
                            // block's label updates.
                            if (isuehongbao == 2)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.stack_Favorable.IsVisible = true;

                                    GetVoucher();
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.Vouchermoeny = 0;
                                    this.VoucherGuid = String.Empty;
                                    this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                                    this.lbl_sum.Text = oAmount.ToString();
                                    this.stack_Favorable.IsVisible = false;
                                });
                            }

                        });

                        // Only reached when both values parsed, since the catch returns. It is set
                        // on the callback thread and may come before the queued UI block has run.
                        邮费是否加载 = true;
                    };

                    NetHelper.GetStringByUrl(url, async2);
                }
                catch
                {
                    // Reached when the address response cannot be read. The freight request was
                    // never sent, so the total uses whatever fee values the fields already held.
                    if (isuehongbao == 2)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stack_Favorable.IsVisible = true;

                            GetVoucher(); 
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.Vouchermoeny = 0;
                            this.VoucherGuid = String.Empty;
                            this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                            this.lbl_sum.Text = oAmount.ToString();
                            this.stack_Favorable.IsVisible = false;
                        });
                    }
                }                
            };
            NetHelper.GetStringByUrl(getUrl, async);
        }
        #endregion


        #region 加载优惠券
        /// <summary>
        /// Preselects the first voucher the server returns and fills the picker list. The total is
        /// recomputed with its ParValue.
        /// </summary>
        private void GetVoucher()
        {
            AsyncMsg async = new AsyncMsg();
            string getUrl = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + oamounta;
            async.Completion += (senders, ee) => 
            {
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());

                    // This endpoint's payload sits under "DATA", not "Data" as in the address
                    // response; JObject's string indexer is case-sensitive.
                    var ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(jobj["DATA"].ToString());

                    if (ShopVoucher != null && ShopVoucher.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            // Index 0 is the default choice, so the server's ordering decides
                            // which voucher is applied first.
                            this.lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + ShopVoucher[0].ParValue;
                            this.Vouchermoeny = ShopVoucher[0].ParValue;
                            this.VoucherGuid = ShopVoucher[0].Guid.ToString();
                            this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                            this.lbl_sum.Text = oAmount.ToString();

                            foreach (var item in ShopVoucher)
                            {
                                item.ShopurlVoucher = "满" + item.ConditionsMoney + "减" + item.ParValue;
                            }

                            // Appended after the loop so its label is not overwritten. With
                            // ParValue 0, picking it removes any voucher discount.
                            ShopVoucher.Add(new ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });

                            this.list_Voucher.ItemsSource = ShopVoucher;
                        });
                    }
                    else
                    {
                        // These fields are assigned on the callback thread; only the label updates
                        // are dispatched to the main thread.
                        this.Vouchermoeny = 0;
                        this.VoucherGuid = String.Empty;
                        this.oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            this.lbl_sum.Text = oAmount.ToString();
                            this.lbl_Favorable.Text = "暂无优惠券";
                        });
                    }

                    // An exception anywhere above skips this flag, because the empty catch ends
                    // the callback.
                    优惠券是否加载 = true;
                }
                catch { }
            };
            NetHelper.GetStringByUrl(getUrl, async);
        }
        #endregion


        #region 加载税费，身份证绑定
        /// <summary>
        /// Sets up one of three ID-card states from the server reply: hidden, shown for entry, or
        /// shown with the stored card number. No request is made when the shop ID is empty.
        /// </summary>
        private void LoDataIdCard()
        {
            var shopid = shopData.ShopID;
            if (!String.IsNullOrEmpty(shopid) && shopid.Length>0)
            {
                AsyncMsg async = new AsyncMsg();
                string getUrl = Common.appDomain + "IsKJGShop/?memloginid=" + LoginClass.Login_MemLoginID + "&shopmemloginid=" + shopid;
                async.Completion += (senders, ee) =>
                {
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                    // The count is compared as text, so only the exact string "0" hides the
                    // ID-card section.
                    if (jobj["KJGShopCount"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.St_IDCard.IsVisible = false;
                        });
                    }
                    else if (string.IsNullOrWhiteSpace(jobj["IDCard"].ToString()))
                    {
                        // The shop needs a card but none is on file, so the entry layout
                        // (St_IDCard_cannel) is shown instead of the update layout.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.St_IDCard.IsVisible = true;
                            this.St_IDCard_update.IsVisible = false;
                            this.St_IDCard_cannel.IsVisible = true;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.St_IDCard.IsVisible = true;
                            this.St_IDCard_update.IsVisible = true;
                            this.St_IDCard_cannel.IsVisible = false;
                            // The stored card number is prefilled; submit binds whatever text this
                            // label holds at that moment.
                            this.lbl_IDCard.Text = jobj["IDCard"].ToString();
                        });
                    }

                    税费是否加载 = true;
                };
                NetHelper.GetStringByUrl(getUrl, async);
            }
        }
        #endregion

        #region 提交订单
        /// <summary>
        /// When the ID-card section is visible, the card must be bound before the order is placed.
        /// Otherwise the label is cleared and the order is submitted directly.
        /// </summary>
        private void btn_Submit_Clicked(object sender, EventArgs e)
        {
            // Disabled first so repeated taps cannot start parallel submissions. Each failure path
            // below turns it back on.
            btn_Submit.IsEnabled = false;

            if (this.St_IDCard.IsVisible)
            {
                // A blank card number stops submission before any request is sent.
                if (string.IsNullOrWhiteSpace(this.lbl_IDCard.Text.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("请先输入身份证号和地址，才能提交订单");
                        btn_Submit.IsEnabled = true;
                    });
                }
                else
                {
                    #region 绑定身份证
                    AsyncMsg async = new AsyncMsg();
                    string getUrl = Common.appDomain + "IDCardBind/?memloginid=" + LoginClass.Login_MemLoginID + "&IDCard=" + this.lbl_IDCard.Text;
                    async.Completion += (senders, ee) =>
                    {
                        try
                        {
                            JObject jobj = NetHelper.LoadTryTwo(senders.ToString());

                            // The bind result is compared as text: "200" continues to the order,
                            // "400" is a bind failure, and any other value or a parse error counts
                            // as an exception.
                            if (jobj["result"].ToString() == "200")
                            {
                                // Called from the request's completion callback rather than
                                // through the main-thread dispatcher, and the button stays
                                // disabled on this path.
                                SubmitOrder();
                            }
                            else if (jobj["result"].ToString() == "400")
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
                    NetHelper.GetStringByUrl(getUrl, async);
                    #endregion
                }
            }
            else
            {
                // The card label is cleared when no card is required, so leftover text does not
                // carry into the order.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.lbl_IDCard.Text = string.Empty;
                });
                SubmitOrder();
            }
        }
        #endregion
    }
}
