/*
 * Works out the payable total shown on the order detail page by fetching shipping fees from the
 * server, subtracting discounts and vouchers, and applying free-shipping vouchers. GetEmsMoneny
 * handles a cart of one or more shops with a form POST. DeilEmsMoneny handles a single product: it
 * first loads the member's default address, then requests that shop's fee with the address code.
 * LoadEms stores the voucher count in EmsNumber, and both fee callbacks read it when they run. All
 * three share 免运费 and EmsNumber, and the fee paths set 邮费是否加载 to true once a total has been
 * written.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderDetailPage : ContentPage
    {
        //获取总运费-Cart
        private void GetEmsMoneny()
        {
            // When SinceFlag is set, no fee request is made and the cart total leaves out shipping
            // and 免运费.
            if (SinceFlag)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cAmount = camounta - totalDownMoney - Vouchermoeny + SuiFei;
                    lbl_sum.Text = cAmount.ToString();
                    邮费是否加载 = true;
                });
            }
            else
            {
                // Shop IDs are sorted and de-duplicated, so each shop contributes exactly one
                // "ShopID,totalMoney,str|" segment to the request.
                List<string> strList = shopp.OrderBy(t => t.ShopID).Select(t => t.ShopID).Distinct().ToList();
                StringBuilder sb = new StringBuilder();
                decimal totalMoney = 0;
                for (int i = 0; i < strList.Count; i++)
                {
                    // totalMoney is passed by ref and is never reset between shops, so each
                    // segment records whatever value PlicingExpress leaves in it.
                    string str = PlicingExpress(strList[i], shopp, ref totalMoney);
                    List<Models.ShoppingCart> spp = shopp.Where(t => t.ShopID == strList[i]).ToList();
                    sb.Append(spp[0].ShopID + "," + totalMoney + ",");
                    sb.Append(str + "|");
                }
                // This assumes at least one shop: with none, LastIndexOf returns -1 and Remove
                // throws.
                sb.Remove(sb.ToString().LastIndexOf("|"), 1);
                cParams = sb.ToString();
                AsyncMsg am = new AsyncMsg();
                string url = Common.appDomain + "product/feetemplate/";
                // cParams holds the shop segments and is sent as carguid, together with the cart's
                // address code.
                string co = "carguid=" + cParams + "&code=" + cAddressCode;
                am.Completion += ((senders, ee) =>
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Parsing runs inside the main-thread callback, outside the surrounding
                            // try, so it has its own try/catch there.
                            try
                            {
                            var e = NetHelper.LoadTryTwo(senders.ToString());
                            // Each cSet gives one shop's Express fee and DownMoney reduction.
                            cList = JsonConvert.DeserializeObject<List<cSet>>(e["Data"].ToString());
                            decimal tm = 0, te = 0;
                            if (cList.Count > 0)
                            {
                                foreach (var s in cList)
                                {
                                    //判断是否小于等于8
                                    if (s.Express <= 8 && s.Express != 0 && EmsNumber > 0)
                                    {
                                        免运费 += s.Express;
                                        // The covered shop IDs are collected as a comma-terminated
                                        // list.
                                        使用免运费的店铺 = 使用免运费的店铺 + s.Shop.ToString() + ",";
                                        EmsNumber--;
                                    }
                                    te = te + s.Express;
                                    tm = tm + s.DownMoney;
                                }

                                if (免运费 > 0)
                                {
                                    Stack_Yunfei.IsVisible = true;
                                    lbl_Yunfei.Text = "免运费券减" + 免运费.ToString() + "元";
                                }
                                totalExpress = te;
                                totalDownMoney = tm;

                                lbl_EmsMomoney.Text = "+" + totalExpress + "元";
                                lbl_active.Text = "-" + totalDownMoney + "元";
                                // Example: fees 6 and 12 with EmsNumber 1 give te 18 and 免运费 6.
                                // The total is then camounta + 18 - tm - Vouchermoeny + SuiFei -
                                // 6.
                                cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei - 免运费;
                                lbl_sum.Text = cAmount.ToString();
                            }
                            else
                            {
                                // With an empty list the discount row is hidden and cAmount is not
                                // recomputed.
                                stack_active.IsVisible = false;
                            }
                            // The flag is set only when parsing succeeds. Any exception is
                            // swallowed and leaves it unchanged.
                            邮费是否加载 = true;
                            }
                            catch
                            {
                            }
                        });
                    }
                    catch { }
                });
                NetHelper.Post_FormData(url, co, am);
            }

        }


        //获取总运费-default
        private void DeilEmsMoneny()
        {
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            am.Completion += ((senders, ee) =>
            {
                try
                {
                    var e = NetHelper.LoadTryTwo(senders.ToString());
                    var model = JsonConvert.DeserializeObject<MemberAddress>(e["Data"].ToString());
                    //获取地址显示
                    if (model != null)
                    {
                        // oAddressCode is updated only when a default address exists. Otherwise
                        // the fee request below uses its earlier value.
                        oAddressCode = model.AddressCode;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_UserName.Text = model.NAME;
                            lbl_UserPhone.Text = model.Mobile;
                            lbl_UserAddress.Text = model.AddressDesc;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请设置默认地址！");
                        });
                    }

                    //判断是自提还是物流
                    if (SinceFlag)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // For SinceFlag the single-product total leaves out shipping but still
                            // subtracts 免运费.
                            oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                            lbl_sum.Text = oAmount.ToString();
                        });
                        邮费是否加载 = true;
                    }
                    else
                    {
                        AsyncMsg amm = new AsyncMsg();
                        // The fee for this shop is requested with the product subtotal, the
                        // product guid, the quantity and the address code.
                        string urll = Common.appDomain + "product/shopfeetemplate/" + ShopID + "?totalMoney=" + oamounta +
                            "&productguid=" + LoginClass.Product_Guid +
                            "&buynumber=" + LoginClass.Product_Qty +
                            "&code=" + oAddressCode;
                        if (urll == null)
                            urll = "";
                        amm.Completion += ((sendersa, eea) =>
                        {
                            var ex = NetHelper.LoadTryTwo(sendersa.ToString());
                            // Express and DownMoney are read from the top level of the response,
                            // not from a Data field.
                            oExpress = Convert.ToDecimal(ex["Express"].ToString());
                            oDownMoney = Convert.ToDecimal(ex["DownMoney"].ToString());
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (oExpress <= 8)
                                {
                                    if (oExpress != 0 && EmsNumber > 0)
                                    {
                                        // Only one shop is involved here, so 免运费 is assigned
                                        // rather than added and EmsNumber is not decremented.
                                        // IsFreefreightVoucher records that a voucher was applied.
                                        免运费 = oExpress;
                                        Stack_Yunfei.IsVisible = true;
                                        lbl_Yunfei.Text = "免运费券减" + 免运费.ToString() + "元";
                                        IsFreefreightVoucher = 1;
                                    }
                                }
                                lbl_EmsMomoney.Text = "+" + oExpress + "元";
                                lbl_active.Text = "-" + oDownMoney + "元";
                                // Example: oExpress 5 and EmsNumber 2 make 免运费 5, so the total is
                                // oamounta + 5 - oDownMoney - Vouchermoeny + SuiFei - 5, which
                                // means shipping cancels out.
                                oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                                lbl_sum.Text = oAmount.ToString();
                            });
                            // This flag is set outside the main-thread block, so it can become
                            // true before the labels and oAmount are updated.
                            邮费是否加载 = true;
                        });
                        NetHelper.GetStringByUrl(urll, amm);
                    }
                }
                catch { }
            });
            NetHelper.GetStringByUrl(url, am);
        }
        //加载包邮券数量
        private void LoadEms()
        {
            string GetFreefreightVoucherUrl = Common.appDomain + "GetFreefreightVoucher/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg am = new AsyncMsg();
            am.Completion += ((JsonData, JsonDataee) =>
            {
                try
                {
                    JObject jsondata = NetHelper.LoadTryTwo(JsonData.ToString());
                    if (string.IsNullOrEmpty(jsondata.ToString()))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("获取优惠券数量错误");
                        });
                        return;
                    }
                    if (!string.IsNullOrEmpty(jsondata.ToString()))
                    {
                        // The count is read from the "return" field. Both fee callbacks read
                        // EmsNumber when they run, so a count that arrives late is not applied to
                        // a total that has already been computed.
                        EmsNumber = Convert.ToInt32(jsondata["return"].ToString());
                    }
                }
                catch { }
            });
            // Request failures are ignored and EmsNumber keeps its previous value.
            am.Cancel += ((ErrorJson, error) =>
            {
            });
            NetHelper.GetStringByUrl(GetFreefreightVoucherUrl, am);
        }


    }
}
