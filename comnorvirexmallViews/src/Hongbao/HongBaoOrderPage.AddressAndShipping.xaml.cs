/*
 * Runs the address, payment and freight steps of an order page. Taps are routed through one
 * handler that shows or hides the backdrop and the address and payment panels, or opens other
 * pages. Each server request is built as a URL or form string and sent through NetHelper, and the
 * reply comes back later in an AsyncMsg Completion or Cancel callback. Controls are changed inside
 * Device.BeginInvokeOnMainThread. The callbacks write shared fields (YucunkuangState,
 * oAddressCode, oExpress, totalExpress, cAmount, 是否加载邮费), which later taps and totals read.
 */
using com.norvirex.mall.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using com.norvirex.mall.Models;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Views.PersonalCenter.Order;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Views.PersonalCenter;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongBaoOrderPage : ContentPage
    {
        //红包订单页面
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Device.BeginInvokeOnMainThread(() =>
            {
            }
            );
        }
        /// <summary>
        /// Several tap targets share this handler; each branch compares the sender with one
        /// control, so only the branch for the tapped control does anything.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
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
            if (sender.Equals(img_Close))  //关闭页面
            {
                Helpers.ViewHelper.ClosePage();
            }
            if (sender.Equals(Stack_NoAddress))
            {
                Helpers.ViewHelper.OpenPage(new OperationPage() { OperationType = "add", order = "add" });
            }
            // Tapping the backdrop closes the address panel. The backdrop stays visible while the
            // payment panel Stack_YcAlipay is open, so that panel is still masked.
            if (sender.Equals(st_black))
            {
                if (Stack_YcAlipay.IsVisible == true)
                {
                    st_black.IsVisible = true;
                }
                else
                {
                    st_black.IsVisible = false;
                }

                st_Address.IsVisible = false;
            }
            if (sender.Equals(lbl_gotPassword))
            {
                // Which page opens for changing the payment password depends on whether a mobile
                // number is bound: with none, the page to bind one opens; otherwise the page to
                // change the bound number opens.
                if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
                {
                    ViewHelper.OpenPage(new BindingMobilePage() { Type = "修改支付密码" });
                }
                else
                {
                    ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = "修改支付密码" });
                }
            }
            // Leaving the payment panel goes to the order list and removes this page, so going
            // back does not return to it.
            if (sender.Equals(lbl_colse))
            {
                st_black.IsVisible = false;
                Stack_YcAlipay.IsVisible = false;
                Helpers.ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID });
                Helpers.ViewHelper.RemovePage(this);
            }
        }
        /// <summary>
        /// YucunkuangState guards against double submission. It is set false before the request and
        /// set back to true in the empty-password, error, success, wrong-password, low-balance,
        /// failure, exception and cancel paths. A tap while it is false only shows a toast.
        /// </summary>
        void Btn_True_clicked(object sender, EventArgs e)
        {
            if (!YucunkuangState)
            {
                ihud.Show_Toast("，正在支付，请稍后");
                return;
            }
            YucunkuangState = false;
            // The order number is read from the password entry's ClassId, not from a field.
            string oCode = ety_Pwd.ClassId;
            string pwd = ety_Pwd.Text?.ToString();
            if(string.IsNullOrWhiteSpace(pwd))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付密码不能为空。");
                });
                YucunkuangState = true;
                return;
            }
            AsyncMsg asyncMsg1 = new AsyncMsg();
            // Only the password is escaped, so characters such as & or + in it cannot split the
            // query string. The member ID and order number are appended as they are.
            string payurl = Common.appDomain + "order/BuyAdvancePayment/" + LoginClass.Login_MemLoginID + "?OrderNumber=" + oCode + "&PayPwd=" + Uri.EscapeDataString(pwd);
            asyncMsg1.Completion += new AsyncMsg.AsyncMsgEventHandler((tage, ee) =>
            {
                try
                {
                    JObject jo = NetHelper.LoadTryTwo(tage.ToString());
                    // "error" is tested before the numeric parse because Convert.ToInt32("error")
                    // would throw and the catch would show a different message.
                    if (jo["result"].ToString().Equals("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付异常");
                        });
                        YucunkuangState = true;
                        return;
                    }
                    // Any integer of 1 or more counts as success: "3" passes here, while "-2",
                    // "-1" and "0" fall through to their own messages below.
                    if (Convert.ToInt32(jo["result"].ToString()) >= 1)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("支付成功");
                            Helpers.ViewHelper.OpenPage(new AllOrderPage() { memLoginID = LoginClass.Login_MemLoginID });
                            // The guard is reset inside the main-thread block, after the page has
                            // been replaced.
                            Helpers.ViewHelper.RemovePage(this);
                            YucunkuangState = true;
                        });
                    }
                    else if (jo["result"].ToString().Equals("-2"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("密码错误");
                        });
                        YucunkuangState = true;
                    }
                    else if (jo["result"].ToString().Equals("-1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("账户余额不足");
                        });
                        YucunkuangState = true;
                    }
                    else if (jo["result"].ToString().Equals("0"))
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
            });
            // Cancel covers a request that failed before any reply could be parsed. It shows the
            // same message as the catch above.
            asyncMsg1.Cancel += new AsyncMsg.AsyncMsgEventHandler((ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("支付接口异常");
                });
                YucunkuangState = true;
            });
            NetHelper.GetStringByUrl(payurl, asyncMsg1);
        }
        /// <summary>
        /// 装载配送地址
        /// </summary>
        void LoadAddress()
        {
            // Fetches every address of the logged-in member to fill the picker list shown by the
            // Stack_Address tap.
            var Msg1 = new Helpers.AsyncMsg();
            string strMemLoginID = LoginClass.Login_MemLoginID.ToString();
            string Urlder = Common.appDomain + "address/" + strMemLoginID + "";
            Msg1.Completion += new Helpers.AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The reply is parsed on the main thread, and the same list becomes both
                        // QueryData and the list view's items.
                        List<MemberAddress> AddressList = NetHelper.LoadTry<MemberAddress>(senders, "AddressList");
                        QueryData = AddressList;
                        listView.ItemsSource = AddressList;
                    });

                }
                catch { }
            });
            NetHelper.GetStringByUrl(Urlder, Msg1);
        }
        /// <summary>
        /// 装载默认地址
        /// </summary>
        void LoadDefaultAddress()
        {
            var Msg1 = new Helpers.AsyncMsg();
            // Asks for the member's default address. The reply's Data object fills the header
            // labels, and when Data is null a toast asks the user to set an address.
            string Url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID + "";
            Msg1.Completion += new Helpers.AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                try
                {
                    JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                    // A reply without a Data key throws here, and the empty catch below swallows
                    // it, so nothing changes on screen.
                    MemberAddress jsonData = JsonConvert.DeserializeObject<MemberAddress>(jo["Data"].ToString());
                    if (jsonData != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // isHasAddress records whether a default address was found; the else
                            // branch sets it false.
                            isHasAddress = true;
                            lbl_UserName.Text = jsonData.NAME;
                            lbl_UserPhone.Text = jsonData.Mobile;
                            lbl_UserAddress.Text = jsonData.AddressValue;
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
                { }
            });
            NetHelper.GetStringByUrl(Url, Msg1);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the platform's own back handling, so only the jump to the root
            // page happens.
            Helpers.ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        //装载运费
        void DeilEmsMoneny()
        {
            //获取默认地址
            string Url1 = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID + "";
            // Two requests run in sequence. First the default address is fetched, then its
            // AddressCode is sent to the shop fee template inside the first callback, so the fee
            // request always runs after the address reply.
            var Msg1 = new Helpers.AsyncMsg();
            Msg1.Completion += new Helpers.AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                try
                {
                    JObject jo1 = NetHelper.LoadTryTwo(senders.ToString());
                    MemberAddress jsonData1 = JsonConvert.DeserializeObject<MemberAddress>(jo1["Data"].ToString());
                    if (jsonData1 != null)
                    {
                        // oAddressCode is only set when a default address exists. Otherwise the
                        // fee request below uses whatever value the field already held.
                        oAddressCode = jsonData1.AddressCode;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_UserName.Text = jsonData1.NAME;
                            lbl_UserPhone.Text = jsonData1.Mobile;
                            lbl_UserAddress.Text = jsonData1.AddressDesc;
                        }
                            );
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请设置默认地址！");
                        });
                    }
                    AsyncMsg asy = new AsyncMsg();
                    // The query sends the shop, the goods amount oamounta, the product guid and
                    // quantity from LoginClass, and the address code.
                    string ur = Common.appDomain + "product/shopfeetemplate/" + ShopID + "?totalMoney=" + oamounta + "&productguid=" + LoginClass.Product_Guid + "&buynumber=" + LoginClass.Product_Qty + "&code=" + oAddressCode + "";
                    asy.Completion += new AsyncMsg.AsyncMsgEventHandler((senderss, ees) =>
                    {
                        JObject jo = NetHelper.LoadTryTwo(senderss.ToString());
                        oExpress = Convert.ToDecimal(jo["Express"].ToString());
                        oDownMoney = Convert.ToDecimal(jo["DownMoney"].ToString());
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_EmsMomoney.Text = "+" + oExpress + "元";
                            // Example total: oamounta 100, Express 10, DownMoney 5, Vouchermoeny
                            // 20, SuiFei 3, 免运费 0, 立即购买红包 8 gives 100 + 10 − 5 − 20 + 3 − 0 − 8 =
                            // 80.
                            oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - 立即购买红包;
                            lbl_sum.Text = oAmount.ToString();
                        });
                        // This flag is set on the callback thread, right after the label update is
                        // queued.
                        是否加载邮费 = true;
                    });
                    NetHelper.GetStringByUrl(ur, asy);
                }
                catch
                { }
            });
            NetHelper.GetStringByUrl(Url1, Msg1);
        }
        //进入页面即加载运费
        void GetEmsMoneny()
        {
            //切换地址重新请求获取运费
            List<string> strList = shopp.OrderBy(t => t.ShopMemloginid).Select(t => t.ShopMemloginid).Distinct().ToList();
            StringBuilder builder = new StringBuilder();
            decimal tAmount = default(decimal); //店铺商品总价
            for (int i = 0; i < strList.Count; ++i)
            {
                // tAmount is overwritten by each call with that shop's subtotal, so each segment
                // carries only its own shop's amount.
                string carmas = PlicingExpress(strList[i], shopp, ref tAmount);
                List<HongBaoCart> temp = shopp.Where(t => t.ShopMemloginid == strList[i]).ToList();
                builder.Append(temp[0].ShopMemloginid);
                builder.Append("," + tAmount + ",");
                // The segments have the form shopId,subtotal,items and are joined by "|". Example:
                // shop A with g1 ×2 at 5 and g2 ×1 at 10 gives "A,20,g1￥2^g2￥1".
                builder.Append(carmas + "|");
            }
            // This needs at least one cart item. With an empty shopp no "|" is present,
            // LastIndexOf returns -1 and Remove throws.
            builder.Remove(builder.ToString().LastIndexOf("|"), 1);   //清除最后一个添加的“|”分隔符
            cParams = builder.ToString();
            var msg = new AsyncMsg();
            string Url = Common.appDomain + "product/feetemplate/";
            // The whole shop string is posted as carguid, together with the current cAddressCode.
            string postData = "carguid=" + cParams + "&code=" + cAddressCode + "";
            msg.Completion += new AsyncMsg.AsyncMsgEventHandler((senders, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                        JObject jo = NetHelper.LoadTryTwo(senders.ToString());
                        cList = JsonConvert.DeserializeObject<List<cSet>>(jo["Data"].ToString());
                        decimal totalDown = 0;
                        // Express and DownMoney are summed over the shops in the reply. An empty
                        // Data list leaves the totals alone and hides stack_active.
                        if (cList.Count > 0)
                        {
                            totalExpress = 0;
                            foreach (cSet item in cList)
                            {
                                totalExpress += item.Express;
                                totalDown += item.DownMoney;
                            }
                            lbl_EmsMomoney.Text = "+" + totalExpress + "元";
                            // Example: 红包袋商品总价 200, totalExpress 12, totalDown 2, Vouchermoeny 30,
                            // SuiFei 0, 免运费 12 gives 200 + 12 − 2 − 30 + 0 − 12 = 168. Unlike
                            // DeilEmsMoneny, this total does not subtract 立即购买红包.
                            cAmount = 红包袋商品总价 + totalExpress - totalDown - Vouchermoeny + SuiFei - 免运费;
                            lbl_sum.Text = cAmount.ToString();
                        }
                        else
                        {
                            stack_active.IsVisible = false;
                        }
                        是否加载邮费 = true;
                        }
                        catch
                        { }
                    });
                }
                catch
                { }
            });
            NetHelper.Post_FormData(Url, postData, msg);
        }
        /// <summary>
        /// 设置配送地址参数
        /// </summary>
        public string PlicingExpress(string ShopID1, List<HongBaoCart> cart, ref decimal tAmount)
        {
            var sb = new StringBuilder();
            // When ShopID1 comes from GetEmsMoneny's list of shops, it was taken from this same
            // cart, so temp has at least one item and the "^" removal below finds a separator.
            List<HongBaoCart> temp = cart.Where(t => t.ShopMemloginid == ShopID1).ToList();
            string pr = string.Empty;
            decimal tempAmount = default(decimal);
            for (int i = 0; i < temp.Count(); ++i)
            {
                // The subtotal is the sum of BuyPrice × BuyNumber over the shop's items; for
                // example 5 × 2 + 10 × 1 = 20.
                tempAmount += temp[i].BuyPrice * temp[i].BuyNumber;
                // Each item is written as guid￥quantity^, and the trailing ^ is removed below.
                pr = pr + temp[i].ProductGuid + "￥" + temp[i].BuyNumber + "^";
            }
            sb.Append(pr);
            sb.Remove(sb.ToString().LastIndexOf("^"), 1);   //清除最后一个添加的“^”分隔符
            tAmount = tempAmount;
            return sb.ToString();
        }
    }
}
