using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.OrderDetail
{
    /// <summary>
    /// The page's state: the one product being bought (shopData), the running amounts, the load
    /// flags and the chosen payment and discount mode.
    /// </summary>
    public partial class OrderNewDetilPage : ContentPage
    {
        public Models.ShoppingCart shopData { get; set; }
        public string ShopID { get; set; }
        public string oAddressCode { get; set; }
        public string VoucherGuid { get; set; }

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

        public System.Nullable<decimal> oAmount = 0;
        public System.Nullable<decimal> oamounta = 0;
        public System.Nullable<decimal> oExpress = 0;
        public System.Nullable<decimal> oDownMoney = 0;
        public System.Nullable<decimal> SuiFei = 0;
        public System.Nullable<decimal> Vouchermoeny = 0;
        // 免运费 邮费
        public System.Nullable<decimal> 免运费 = 0;
        // 红包抵扣金额
        private decimal Hongbao;
        public bool isHasAddress = false;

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
            LoadEms();//计算邮费
            LoadDefaultAddress();//加载默认地址
            if (LoadLocker)
            {
                // The overlay panels bind their size to RotationX and RotationY.
                this.BindingContext = new Label
                {
                    RotationX = com.norvirex.mall.App.ScreenWidth * 0.694,
                    RotationY = com.norvirex.mall.App.ScreenHeight * 0.344,
                };
                LoData();
                LoDataIdCard();
                LoadLocker = false;
            }
        }

        /// <summary>
        /// Prices the product for the chosen discount mode (member price in mode 2, red packet in
        /// mode 1), then reloads shipping, which in turn reloads the total and the vouchers.
        /// </summary>
        private void LoData()
        {
            ShopID = shopData.ShopID;
            // The product page hands over the chosen price as BuyPrice; it is the shop price the
            // other modes go back to.
            if (shopData.ShopPrice == 0)
            {
                shopData.ShopPrice = shopData.BuyPrice;
            }
            if (isuehongbao.Equals(2))
            {
                shopData.BuyPrice = shopData.VipProduct;
            }
            else
            {
                shopData.BuyPrice = shopData.ShopPrice;
            }
            //红包数额
            Hongbao = 0;
            if (isuehongbao.Equals(1))
            {
                decimal quan_money = shopData.FavourableHongBao * shopData.BuyNumber;
                Hongbao = LoginClass.myhaobao > quan_money ? quan_money : LoginClass.myhaobao;
            }
            if (string.IsNullOrEmpty(shopData.SuiFei))
            {
                shopData.SuiFei = "0";
            }
            oamounta = shopData.BuyPrice * shopData.BuyNumber;
            SuiFei = Convert.ToDecimal(shopData.SuiFei) * shopData.BuyNumber;
            lbl_ShopNumber.Text = shopData.BuyNumber.ToString();
            lbl_suifei.Text = "¥" + SuiFei;
            oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - Hongbao;
            lbl_sum.Text = oAmount.ToString();
            DeilEmsMoneny();
        }
    }
}
