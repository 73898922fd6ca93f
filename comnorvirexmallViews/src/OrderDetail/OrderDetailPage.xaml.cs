/*
 * Runs a checkout page that shows a chosen delivery address, lets the user apply a voucher and
 * shows the resulting total. The constructor routes taps from many views to two shared handlers
 * and hooks up the address and voucher lists. Tapping an address copies its fields into the header
 * labels, and tapping a voucher recalculates the total from the shared amount fields. The shopp
 * count decides whether the cart amounts (c prefix) or the direct-purchase amounts (o prefix) are
 * used, and SinceFlag decides whether shipping is added. VoucherData asks the server for vouchers,
 * passing camounta as the order amount.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPage : ContentPage
    {
        public string State { get; set; }
        public string oAddressCode { get; set; }
        public string MarketPrice { get; set; }
        public string ShopID { get; set; }
        public string ShopName { get; set; }
        public string OriginalImge { get; set; }
        public string ProductName { get; set; }
        public string VoucherGuid { get; set; }

        /// <summary>
        /// The getter creates an empty list on demand, so even after null is assigned it never
        /// returns null; its Count picks the cart or direct-purchase branch when a voucher is
        /// tapped.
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
                this._shopp = value;
            }
        }

        public string cAddressCode { get; set; }
        public string cParams { get; set; }

        private List<MemberAddress> _QueryData;
        /// <summary>
        /// Created on demand like shopp, so ListView_ItemTapped can loop over it before any
        /// addresses are loaded.
        /// </summary>
        public List<MemberAddress> QueryData
        {
            get
            {
                if (_QueryData == null)
                {
                    this._QueryData = new List<MemberAddress>();
                }
                return this._QueryData;
            }
            set
            {
                _QueryData = value;
            }
        }

        private int EmsNumber;
        public string Shopmemloginid = string.Empty;
        public string Source = string.Empty;
        public string leirong = string.Empty;
        private bool 优惠券是否加载;
        private bool 邮费是否加载;
        private bool 税费是否加载;
        private int IsMemberPrice;
        private int IsFreefreightVoucher;
        private bool YucunkuangState = true;

        private decimal totalExpress;
        private decimal totalDownMoney;

        /// <summary>
        /// These are nullable decimals, so in the total formulas any null operand makes the result
        /// null, and lbl_sum then shows an empty string.
        /// </summary>
        public System.Nullable<decimal> oAmount = 0;
        public System.Nullable<decimal> oamounta = 0;
        public System.Nullable<decimal> oExpress = 0;
        public System.Nullable<decimal> oDownMoney = 0;
        public System.Nullable<decimal> SuiFei = 0;
        public System.Nullable<decimal> Vouchermoeny = 0;
        public bool isHasAddress = false;
        public string 使用免运费的店铺 = string.Empty;
        // 免运费 邮费
        public System.Nullable<decimal> 免运费 = 0;
        public System.Nullable<decimal> cAmount = 0;
        public System.Nullable<decimal> camounta = 0;

        List<cSet> cList = new List<cSet>();
        private string pUrl = string.Empty;
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        TapGestureRecognizer tap = new TapGestureRecognizer();

        bool LoadLocker = true;

        iHUD ihud = DependencyService.Get<iHUD>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();

        bool BalanceFlag;
        // 判断跨境快递是否支持该地区
        bool ExpressFlag = true;
        // 判断微信支付是否跳入第三方浏览器
        bool WeChatFlag = true;

        public string strResult = string.Empty;
        /// <summary>
        /// When true, the voucher recalculation leaves out the shipping charge (totalExpress or
        /// oExpress).
        /// </summary>
        bool SinceFlag;


        public OrderDetailPage()
        {
            InitializeComponent();

            // Adds 35 units of top padding and 15 of bottom padding on devices that
            // Common.IsIphoneX reports.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            #region 手势
            // One recognizer instance is attached to all ten views below, so Tgr_Tapped receives
            // every one of their taps and gets the tapped view as sender.
            tgr.Tapped += Tgr_Tapped;

            this.img_Buy_Close.GestureRecognizers.Add(tgr);
            this.lbl_cannel.GestureRecognizers.Add(tgr);
            this.lbl_Update.GestureRecognizers.Add(tgr);
            this.Stack_Address.GestureRecognizers.Add(tgr);
            this.img_Close.GestureRecognizers.Add(tgr);
            this.Stack_NoAddress.GestureRecognizers.Add(tgr);
            this.img_balk.GestureRecognizers.Add(tgr);
            this.st_black.GestureRecognizers.Add(tgr);
            this.lbl_gotPassword.GestureRecognizers.Add(tgr);
            this.lbl_colse.GestureRecognizers.Add(tgr);

            btn_Submit.Clicked += Btn_Submit_Clicked;
            listView.ItemSelected += ListView_ItemSelected;

            this.list_Voucher.ItemSelected += List_Voucher_ItemSelected;
            this.list_Voucher.ItemTapped += List_Voucher_ItemTapped;

            btnAdd.Clicked += BtnAdd_Clicked;
            listView.ItemTapped += ListView_ItemTapped;

            // A second shared recognizer sends taps from these six stacks to Tap_Tapped.
            tap.Tapped += Tap_Tapped;

            this.Stack_Ems.GestureRecognizers.Add(tap);
            this.Stack_zt.GestureRecognizers.Add(tap);
            this.stack_Favorable.GestureRecognizers.Add(tap);
            this.Stack_ye.GestureRecognizers.Add(tap);
            this.Stack_wx.GestureRecognizers.Add(tap);
            this.Stack_zfb.GestureRecognizers.Add(tap);
            #endregion
        }
        #region 地址列表选中
        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The type test also rejects a null item, so taps on anything other than an address
            // are ignored.
            if (e.Item != null && e.Item is MemberAddress)
            {
                var data = (MemberAddress)e.Item;
                var selectGuid = data.Guid;

                // Matches by Guid; if several entries share it, the last one ends up in the
                // labels. If none match, the labels keep their old values but the overlays still
                // close.
                foreach (MemberAddress item in QueryData)
                {
                    if (item.Guid == selectGuid)
                    {
                        lbl_UserName.Text = item.NAME;
                        lbl_UserPhone.Text = item.Mobile;
                        lbl_UserAddress.Text = item.AddressDesc;
                    }
                }

                this.st_black.IsVisible = false;
                this.st_Address.IsVisible = false;
            }
        }
        #endregion

        private void BtnAdd_Clicked(object sender, EventArgs e)
        {
            OperationPage pger = new OperationPage { OperationType = "add" };
            // After the add page reports back, the address list is reloaded so the new entry
            // appears.
            pger.pushData += () =>
            {
                LoadAddress();
            };
            ViewHelper.OpenPage(pger, false, false);
        }

        #region  优惠券列表选中
        private void List_Voucher_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Expects a ShopVoucher item; a null or different item throws here.
            var Data = (ShopVoucher)e.Item;
            VoucherGuid = Data.Guid.ToString();

            Device.BeginInvokeOnMainThread(() =>
            {
                #region 算账

                // The voucher value replaces the previous one instead of adding to it, so choosing
                // another voucher recomputes from the base amounts without stacking discounts.
                Vouchermoeny = Data.ParValue;

                #region 享受优惠卷

                // 存在购物车列表
                if (shopp.Count > 0)
                {
                    // Example: camounta 100, voucher 10, totalExpress 8, totalDownMoney 5, SuiFei
                    // 2, 免运费 8 gives 100-10-5+2-8 = 79 with SinceFlag set, and 100-10+8-5+2-8 = 87
                    // without it.
                    if (SinceFlag)
                    {
                        cAmount = camounta - Vouchermoeny - totalDownMoney + SuiFei - 免运费;
                        lbl_sum.Text = cAmount.ToString();
                    }
                    else
                    {
                        cAmount = camounta - Vouchermoeny + totalExpress - totalDownMoney + SuiFei - 免运费;
                        lbl_sum.Text = cAmount.ToString();
                    }
                }
                //直接购买
                else
                {
                    // Direct purchase uses the o fields; oExpress is nullable as well, so a null
                    // there blanks the total.
                    if (SinceFlag)
                    {
                        oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                        lbl_sum.Text = oAmount.ToString();
                    }
                    else
                    {
                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费;
                        lbl_sum.Text = oAmount.ToString();
                    }
                }
                #endregion

                #endregion

                //优惠券说明
                lbl_Favorable.Text = Data.ShopurlVoucher;
                // Closes the dimmed backdrop and the voucher panel once the total is updated.
                st_black.IsVisible = false;
                st_Voucher.IsVisible = false;
                list_Voucher.IsVisible = false;
            });
        }

        private void List_Voucher_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection removes the highlight, so the same voucher can be tapped
            // again and still fire ItemTapped.
            list_Voucher.SelectedItem = null;
        }
        #endregion

        private void VoucherData()
        {
            AsyncMsg amg = new AsyncMsg();
            // A null camounta becomes an empty string in the concatenation, which leaves the money
            // parameter empty.
            var reqUrl = Common.appDomain + "account/GetMemberVoucher/" + LoginClass.Login_MemLoginID+ "?money="+ camounta;
            // The handler is attached before the request is sent so the completion cannot be
            // missed; the response goes to NetHelper.LoadTry under the key "shopvoucher".
            amg.Completion += (senders, ee) =>
            {
                NetHelper.LoadTry<ShopVoucher>(senders, "shopvoucher");
            };
            NetHelper.GetStringByUrl(reqUrl, amg);
        }
    }
}
