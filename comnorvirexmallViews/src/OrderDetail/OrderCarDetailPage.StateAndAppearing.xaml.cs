/*
 * Prepares the order page for the lines handed in from the cart. The first appearance sets the
 * binding context that the overlay panels size from, then starts LoadEms, SumshopData and
 * LoDataIdCard. LoadLocker then turns false, so later appearances only rerun LoadDefaultAddress.
 * Both loaders here send a GET through NetHelper.GetStringByUrl and handle the reply in an
 * AsyncMsg Completion callback. That callback writes page fields directly and moves label and
 * panel changes onto the main thread. Failures in either reply are swallowed, leaving earlier
 * values in place.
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
    /// <summary>
    /// The page's state: the cart lines handed in by the cart page, the running amounts, the
    /// load flags and the chosen payment and discount mode.
    /// </summary>
    public partial class OrderCarDetailPage : ContentPage
    {
        /// <summary>
        /// The getter replaces a null backing list with an empty one, so reads never see null.
        /// Assigning null only defers that until the next read.
        /// </summary>
        private List<Models.ShoppingCart> _shopp;
        public List<Models.ShoppingCart> shopp
        {
            get
            {
                if (_shopp == null)
                {
                    _shopp = new List<Models.ShoppingCart>();
                }
                return _shopp;
            }
            set
            {
                _shopp = value;
            }
        }

        /// <summary>
        /// Follows the same lazy rule as shopp: reading this property always yields a list.
        /// </summary>
        private List<MemberAddress> _QueryData;
        public List<MemberAddress> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    _QueryData = new List<MemberAddress>();
                }
                return _QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        public string cAddressCode { get; set; }
        public string cParams { get; set; }
        public string VoucherGuid { get; set; }

        public string Shopmemloginid = string.Empty;
        public string 使用免运费的店铺 = string.Empty;

        /// <summary>
        /// These start at 0 rather than null. C# lifted arithmetic makes any sum with a null
        /// operand null, so setting one of these to null would blank every total computed from it.
        /// </summary>
        public System.Nullable<decimal> cAmount = 0;
        public System.Nullable<decimal> camounta = 0;
        public System.Nullable<decimal> oAmount = 0;
        public System.Nullable<decimal> oamounta = 0;
        public System.Nullable<decimal> oExpress = 0;
        public System.Nullable<decimal> oDownMoney = 0;
        public System.Nullable<decimal> SuiFei = 0;
        public System.Nullable<decimal> Vouchermoeny = 0;
        // 免运费 邮费
        public System.Nullable<decimal> 免运费 = 0;

        private decimal totalExpress;
        private decimal totalDownMoney;
        // 红包抵扣金额
        private decimal Hongbao;

        List<cSet> cList = new List<cSet>();

        // 0 不使用优惠, 1 使用红包, 2 使用会员价
        private int isuehongbao;
        private int EmsNumber;
        private int IsMemberPrice;
        private int IsFreefreightVoucher;

        private bool 优惠券是否加载;
        private bool 邮费是否加载;
        private bool 税费是否加载;

        bool BalanceFlag;
        // 默认微信支付
        bool WeChatFlag = true;
        private bool YucunkuangState = true;
        bool LoadLocker = true;

        iHUD ihud = DependencyService.Get<iHUD>();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This branch runs once per page instance. On a 360 by 640 screen the context label
            // carries RotationX 249.84 and RotationY 220.16.
            if (LoadLocker)
            {
                // The overlay panels bind their size to RotationX and RotationY.
                this.BindingContext = new Label
                {
                    RotationX = com.norvirex.mall.App.ScreenWidth * 0.694,
                    RotationY = com.norvirex.mall.App.ScreenHeight * 0.344,
                };
                LoadEms();
                SumshopData();
                LoDataIdCard();
                // Cleared once the three loads are started, not once they finish, so their replies
                // can still arrive after a later appearance.
                LoadLocker = false;
            }
            else
            {
                // Back from the address pages: the default address may have changed.
                LoadDefaultAddress();
            }
        }

        //加载默认地址
        private void LoadDefaultAddress()
        {
            AsyncMsg hh = new AsyncMsg();
            string Url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
            hh.Completion += (senders, ee) =>
            {
                try
                {
                    // Parse or deserialization errors fall to the empty catch and leave the
                    // address panels as they were. Errors inside the main-thread blocks happen
                    // later and are outside this try.
                    JObject jobj = NetHelper.LoadTryTwo(senders.ToString());
                    MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(jobj["Data"].ToString());
                    if (model != null)
                    {
                        // Stored before the main-thread block is queued, so GetEmsMoneny and
                        // GetVoucher already see the new code when they run there.
                        cAddressCode = model.AddressCode;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Address.IsVisible = true;
                            Stack_NoAddress.IsVisible = false;
                            lbl_UserName.Text = model.NAME;
                            lbl_UserPhone.Text = model.Mobile;
                            lbl_UserAddress.Text = model.AddressDesc;
                            // Shipping and vouchers reload only after the labels are filled. The
                            // no-address branch reloads vouchers alone and keeps the old
                            // cAddressCode.
                            GetEmsMoneny();
                            GetVoucher();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请设置默认地址！");
                            Stack_Address.IsVisible = false;
                            Stack_NoAddress.IsVisible = true;
                            GetVoucher();
                        });
                    }
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(Url, hh);
        }

        //加载包邮券数量
        private void LoadEms()
        {
            string url = Common.appDomain + "GetFreefreightVoucher/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (JsonData, JsonDataee) =>
            {
                try
                {
                    JObject jsondata = NetHelper.LoadTryTwo(JsonData.ToString());
                    // EmsNumber keeps its previous value (0 at first) when the reply is empty,
                    // lacks return, or return is not an integer. In those cases Convert throws and
                    // the catch ignores it.
                    if (!string.IsNullOrEmpty(jsondata.ToString()))
                    {
                        EmsNumber = Convert.ToInt32(jsondata["return"].ToString());
                    }
                }
                catch
                {
                }
            };
            NetHelper.GetStringByUrl(url, msg);
        }
    }
}
