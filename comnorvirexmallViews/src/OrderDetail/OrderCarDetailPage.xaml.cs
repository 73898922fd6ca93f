/*
 * Works out the checkout totals for the cart in `shopp` and keeps the page labels in step with
 * them. SumshopData prices each item, spreads the member's hongbao balance over the items and sums
 * the tax into SuiFei. It also builds the comma list in Shopmemloginid, which LoDataIdCard later
 * trims and sends. GetEmsMoneny posts the cart, grouped by shop, to the fee template endpoint to
 * get express fees and shop discounts. GetVoucher fetches the coupons available for the order
 * amount, and LoadAddress fills the address list. Each step recomputes the total from shared
 * fields such as totalExpress, totalDownMoney, Vouchermoeny, SuiFei, 免运费 and Hongbao, and sets its
 * own loaded flag when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Xamarin.Forms;
using Newtonsoft.Json;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;



using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Plugin.Media;
using com.norvirex.mall.Views.OrderDetail;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderCarDetailPage : ContentPage
    {
        //优惠券
        void GetVoucher()
        {
     
                // When the cart has items, the coupon request uses camounta, the goods sum set by
                // SumshopData; otherwise the else branch uses oamounta and the o-prefixed fields.
                if (shopp.Count > 0)
                {
                    AsyncMsg logincompletion = new AsyncMsg();
                    // The money query parameter lets the server return only coupons for this
                    // amount.
                    var url =
               Common.appDomain
              + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + camounta;
                    logincompletion.Completion += (result, ee) =>
                    {
                    try
                    {
                        // The parsing runs inside the main-thread lambda, so it has its own
                        // try/catch there.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        try
                        {

                            // The response is read under the upper-case key DATA, while the fee
                            // template response below is read under Data.
                            var dataval = NetHelper.LoadTryTwo(result.ToString());
                            List<ShopVoucher> data = JsonConvert.DeserializeObject<List<ShopVoucher>>(dataval["DATA"].ToString());

                            if (data != null && data.Count > 0)
                            {

                                // The first returned coupon becomes the default choice, and its
                                // threshold and face value form the label text.
                                lbl_Favorable.Text = "满" + data[0].ConditionsMoney + "减" + (data[0].ParValue).ToString();
                                // This is the same total formula used in GetEmsMoneny and
                                // SumshopData, with data[0].ParValue in place of Vouchermoeny, so
                                // the total is correct before Vouchermoeny is updated on the next
                                // lines. Example: goods 100, express 10, shop discount 5, tax 3,
                                // 免运费 0, Hongbao 2, coupon 20 gives 100-20+10-5+3-0-2 = 86.
                                cAmount = camounta - data[0].ParValue + totalExpress - totalDownMoney + SuiFei - 免运费 - Hongbao;
                                lbl_sum.Text = cAmount.ToString();
                                Vouchermoeny = data[0].ParValue;

                                // VoucherGuid records which coupon is applied; the extra "no
                                // coupon" row added below has no Guid set.
                                VoucherGuid = data[0].Guid.ToString();
                                // Each coupon gets a display string in ShopurlVoucher so the
                                // picker list can show its threshold and discount.
                                for (int i = 0; i < data.Count; i++)
                                {
                                    data[i].ShopurlVoucher = "满" + data[i].ConditionsMoney + "减" + (data[i].ParValue).ToString();
                                }
                                // A zero-value row is appended last, so picking it takes nothing
                                // off the total.
                                data.Add(new ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });

                            list_Voucher.ItemsSource = data;
                                lbl_Favorable.Text = "满" + data[0].ConditionsMoney + "减" + (data[0].ParValue).ToString();
                            }
                            else
                            {

                                // With no coupons, Vouchermoeny and the total are left as they
                                // were in this branch.
                                lbl_Favorable.Text = "暂无优惠券";

                            }
                            // The flag is set only when parsing succeeds; if an exception is
                            // caught it stays unset.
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

                    NetHelper.GetStringByUrl(url, logincompletion);
                }
                else
                {

                AsyncMsg logincompletion = new AsyncMsg();
                var url =
                  Common.appDomain
                 + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID + "?money=" + oamounta;
                logincompletion.Completion += (sender, ee) =>
                {
                    try
                    {

                        // Unlike the branch above, this branch parses on the callback thread and
                        // moves to the main thread only for the UI updates.
                        var logindataval = NetHelper.LoadTryTwo(sender.ToString());

                        List<ShopVoucher> ShopVoucher = JsonConvert.DeserializeObject<List<ShopVoucher>>(logindataval["DATA"].ToString());
                        if (ShopVoucher != null && ShopVoucher.Count > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {


                                lbl_Favorable.Text = "满" + ShopVoucher[0].ConditionsMoney + "减" + (ShopVoucher[0].ParValue).ToString();
                                // This total is built from oamounta, oExpress and oDownMoney and
                                // does not subtract Hongbao.
                                oAmount = oamounta + oExpress - oDownMoney - ShopVoucher[0].ParValue + SuiFei - 免运费;

                                lbl_sum.Text = oAmount.ToString();
                                Vouchermoeny = ShopVoucher[0].ParValue;
                                VoucherGuid = ShopVoucher[0].Guid.ToString();

                                for (int i = 0; i < ShopVoucher.Count; i++)
                                {
                                    ShopVoucher[i].ShopurlVoucher = "满" + ShopVoucher[i].ConditionsMoney + "减" + (ShopVoucher[i].ParValue).ToString();
                                }

                                ShopVoucher.Add(new ShopVoucher { ShopurlVoucher = "不使用优惠券", ParValue = 0 });

                                list_Voucher.ItemsSource = ShopVoucher;

                            });
                        }
                        else
                        {
                            // With no coupon, the voucher fields are cleared before the total is
                            // recomputed, so an earlier coupon no longer reduces oAmount.
                            Vouchermoeny = 0;
                            VoucherGuid = string.Empty;
                            oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;

                            Device.BeginInvokeOnMainThread(() =>
                            {

                                lbl_sum.Text = oAmount.ToString();
                                lbl_Favorable.Text = "暂无优惠券";

                            });
                        }

                        优惠券是否加载 = true;
                    }
                    catch
                    {

                    }
                };
                NetHelper.GetStringByUrl(url, logincompletion);
            }
        }
        /// <summary>
        /// Needs `shopp` to be priced first, since the per-shop amounts come from BuyPrice.
        /// </summary>
        void GetEmsMoneny()
        {

            // Gives one entry per shop, sorted by ShopID, so the parameter string lists each shop
            // once.
            List<string> strList = shopp.OrderBy(t => t.ShopID).Select(t => t.ShopID).Distinct().ToList();


            StringBuilder strBuilder = new StringBuilder();
            decimal tAmount = 0;
            for (int i = 0; i < strList.Count; i++)
            {
                // tAmount is overwritten on each pass with that shop's goods sum.
                string p = PlicingExpress(strList[i], shopp, out tAmount);

                List<Models.ShoppingCart> cart = shopp.Where(t => t.ShopID == strList[i]).ToList();
                // Each shop segment is "ShopID,amount,items|". Example: shop S1 with items A×2 at
                // 10 and B×1 at 5 gives "S1,25,A￥2^B￥1|".
                strBuilder.Append(cart[0].ShopID + "," + tAmount + ",");
                strBuilder.Append(p + "|");
            }
            // Removes the trailing "|" so segments are only separated, not terminated.
            strBuilder.Remove(strBuilder.ToString().LastIndexOf("|"), 1);
            cParams = strBuilder.ToString();
            AsyncMsg logincompletion = new AsyncMsg();
            string post = Common.appDomain + "product/feetemplate/";
            // cAddressCode is sent with the cart, so the fees returned depend on the chosen
            // address.
            string p1 = "carguid=" + cParams + "&code=" + cAddressCode;

            logincompletion.Completion += (senders, ee) =>
            {
            try {
          

                    Device.BeginInvokeOnMainThread(() =>
                    {
                    try
                    {
                        var dataval = NetHelper.LoadTryTwo(senders.ToString());
                        // cList holds one cSet per shop, with its Express fee, DownMoney discount
                        // and Shop.
                        cList = JsonConvert.DeserializeObject<List<cSet>>(dataval["Data"].ToString());
                        decimal totalExpss = 0, totalD = 0;

                        if (cList.Count > 0)
                        {
                            foreach (var item in cList)
                            {
                                // A shop's fee is waived only if it is nonzero and at most 8,
                                // isuehongbao is 2, and free-shipping uses remain in EmsNumber.
                                // Each waiver uses up one. Example: fees 6, 12, 5 with EmsNumber 1
                                // waive only the 6.
                                if (item.Express <= 8 && item.Express != 0 && isuehongbao.Equals(2)&& EmsNumber>0)
                                {

                                    // 免运费 adds to its current value rather than starting from
                                    // zero, and the shops that used a waiver are collected in a
                                    // comma-ended list.
                                    免运费 += item.Express;
                                    使用免运费的店铺 += item.Shop + ",";
                                    EmsNumber--;

                                }
                              
                                // Waived fees are still added to totalExpss; they are taken off
                                // the total through 免运费.
                                totalExpss += item.Express;
                                totalD += item.DownMoney;




                            }
                            // The free-shipping row is shown only when something was waived.
                            if (免运费 > 0)
                            {

                                Stack_Yunfei.IsVisible = true;

                                lbl_Yunfei.Text = "免运费券减" + (免运费).ToString() + 
                                    
                                    
                                    
                                    "元";
                            }
                            totalExpress = totalExpss;
                            totalDownMoney = totalD;

                            lbl_EmsMomoney.Text = "+" + totalExpress + "元";
                            lbl_active.Text = "-" + totalDownMoney + "元";

                        // This is the shared total formula: goods + express − shop discount −
                        // coupon + tax − waived express − hongbao.
                        cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                        lbl_sum.Text = cAmount.ToString();
                    }

                    else
                        {
                            // An empty fee list hides the discount row and leaves the total as it
                            // was.
                            stack_active.IsVisible = false;
                        }
                  
                        // Set after the UI update and skipped if parsing throws.
                        邮费是否加载 = true;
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

            NetHelper.Post_FormData(post, p1, logincompletion);
        }
        /// <summary>
        /// 拼成参数并计算店铺总金额
        /// </summary>
        /// <param name="ShopID1"></param>
        /// <param name="cart"></param>
        /// <param name="tAmount"></param>
        /// <returns></returns>
        public string PlicingExpress(string ShopID1, List<Models.ShoppingCart> cart, out decimal tAmount)
        {
            StringBuilder strBuilder = new StringBuilder();
            // Only the cart lines for the given shop are priced.
            List<Models.ShoppingCart> strn = cart.Where(t => t.ShopID == ShopID1).ToList();
            string strbd = string.Empty;
            decimal sumtm = 0;
            for (int i = 0; i < strn.Count; i++)
            {
                // The sum uses BuyPrice, which SumshopData sets to the VIP or shop price.
                sumtm += strn[i].BuyPrice * strn[i].BuyNumber;

                // Each line is "ProductGuid￥BuyNumber^", and the last "^" is stripped below.
                // Example: "A￥2^B￥1".
                strbd = strbd + strn[i].ProductGuid + "￥" + strn[i].BuyNumber + "^";
            }
            strBuilder.Append(strbd);
            strBuilder.Remove(strBuilder.ToString().LastIndexOf("^"), 1);
            tAmount = sumtm;
            return strBuilder.ToString();
        }
        //加载身份证
        private void LoDataIdCard()
        {
            // Runs only when SumshopData has added at least one shop ID.
            if (Shopmemloginid.Length > 0 && !string.IsNullOrEmpty(Shopmemloginid))
            {
                AsyncMsg logincompletion = new AsyncMsg();
                // Drops the trailing comma left by the SumshopData loop, giving "S1,S2".
                Shopmemloginid = Shopmemloginid.Remove(Shopmemloginid.Length - 1, 1);
                string url = Common.appDomain + "IsKJGShop/?memloginid=" + LoginClass.Login_MemLoginID + "&shopmemloginid=" + Shopmemloginid;

                logincompletion.Completion += (senders, ee) =>
                {
                    var logindataval = NetHelper.LoadTryTwo(senders.ToString());

                    // A KJGShopCount of "0" means no shop in the order needs an ID card, so the
                    // whole ID card section is hidden.
                    if (logindataval["KJGShopCount"].ToString() == "0")
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            St_IDCard.IsVisible = false;


                        });

                    }
                    else
                    {


                        // With no stored IDCard, the entry panel is shown and the update panel
                        // hidden; with one, the update panel shows the stored value.
                        if (string.IsNullOrWhiteSpace(logindataval["IDCard"].ToString()))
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
                                lbl_IDCard.Text = logindataval["IDCard"].ToString();


                            });

                        }
                    }
                    // The 税费是否加载 flag is set here, once the ID card check has returned.
                    税费是否加载 = true;
                };

                NetHelper.GetStringByUrl(url, logincompletion);
            }
        }
        //读取地址
        void LoadAddress()
        {
            AsyncMsg logincompletion = new AsyncMsg();

            // The address list is fetched for the logged-in member ID.
            string memleginid = LoginClass.Login_MemLoginID.ToString();
            string url = Common.appDomain + "address/" + memleginid;
            if (url == null)
            {
                url = "";
            }

            logincompletion.Completion += (senders, ee) =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        // Reads the AddressList entry of the response as MemberAddress items; the
                        // list is kept in QueryData and shown in listView.
                        var data = NetHelper.LoadTry<MemberAddress>(senders, "AddressList");

                        QueryData = data;


                        listView.ItemsSource = data;
                    });
                }
                catch
                {

                }
            };

            NetHelper.GetStringByUrl(url, logincompletion);
        }
        //计算数据
        private void SumshopData()
        {
            // Does nothing for an empty cart, so camounta and the labels keep their previous
            // values.
            if (shopp.Count > 0)
            {
                // Nullable decimals, so money and suifei pass through to camounta and SuiFei with
                // the same types.
                decimal? money = 0;
                decimal? suifei = decimal.Zero;
                //红包数额
                decimal hbAmount = LoginClass.myhaobao;
                decimal total = 0;
                foreach (var item in shopp)
                {
                    // The hongbao balance is used up in cart order. Each item can take at most
                    // FavourableHongBao × BuyNumber. Example: balance 30, item 1 cap 10 leaves 20,
                    // item 2 cap 25 takes the remaining 20, total 30. Later items get nothing.
                    if (hbAmount > 0)
                    {
                        decimal quan_money = item.FavourableHongBao * item.BuyNumber;
                        // When the balance exactly equals the cap, the else branch takes the whole
                        // balance, which gives the same amount and sets the balance to zero.
                        if (hbAmount > quan_money)
                        {

                            hbAmount = hbAmount - quan_money;

                            total = total + quan_money;
                            // The hongbao is recorded on the item only when isuehongbao is 1, but
                            // total is always added to, so the label below shows the available
                            // amount either way.
                            if (isuehongbao.Equals(1))
                            {
                                item.useHongbao = quan_money;
                            }


                        }
                        else
                        {
                            if (isuehongbao.Equals(1))
                            {
                                item.useHongbao = hbAmount;
                            }
                            total = total + hbAmount;
                            hbAmount = 0;

                        }

                    }

                    // isuehongbao 2 switches the whole cart to VipProduct prices; any other value
                    // uses ShopPrice.
                    if (isuehongbao.Equals(2))
                    {
                        item.BuyPrice = item.VipProduct;
                    }
                    else
                    {
                        item.BuyPrice = item.ShopPrice;
                    }
                        item.BuySum = item.BuyPrice * item.BuyNumber;
                    // Adds every item's ShopID, so a shop with several items appears more than
                    // once; the list ends with a comma.
                    Shopmemloginid = Shopmemloginid + item.ShopID + ",";
                    item.height = App.ScreenWidth / 4;


                    money += item.BuySum;

                    // An empty SuiFei becomes "0", so the conversion below only fails on text that
                    // is not a number.
                    if (string.IsNullOrEmpty(item.SuiFei))
                    {
                        item.SuiFei = "0";
                    }
                    if (!string.IsNullOrEmpty(item.SuiFei))
                    {
                        try
                        {
                            // Tax is per unit, so it is multiplied by BuyNumber. If the conversion
                            // fails, the item adds no tax and a toast is shown.
                            suifei += Convert.ToDecimal(item.SuiFei) * item.BuyNumber;
                        }

                        catch
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                ihud.Show_Toast("税费错误");

                            });
                        }
                    }


                }
                // Hongbao takes part in the total only when isuehongbao is 1; otherwise it is
                // zeroed so it does not reduce cAmount.
                if (isuehongbao.Equals(1))
                {
                    Hongbao = total;
                }
                else
                {
                    Hongbao = 0;
                }
                span_hongbao.Text = "¥" + total;
                lbl_HonongBao.Text = "¥" + total;

                list_Data.ItemsSource = shopp;
                SuiFei = suifei;
                camounta = money;

                // totalExpress, totalDownMoney, Vouchermoeny and 免运费 keep whatever the fee and
                // coupon loads last stored.
                cAmount = camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
                // The tax row is only made visible here, never hidden, so it stays up once shown.
                if (SuiFei > 0)
                {

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        stack_suifei.IsVisible = true;
                        lbl_suifei.Text = "¥" + SuiFei;
                    });
                }


                Device.BeginInvokeOnMainThread(() =>
                {

                    lbl_sum.Text = cAmount.ToString();

                });

                // The default address is loaded only after the cart has been priced, and only for
                // a non-empty cart.
                LoadDefaultAddress();

            }
        }


    }
}
