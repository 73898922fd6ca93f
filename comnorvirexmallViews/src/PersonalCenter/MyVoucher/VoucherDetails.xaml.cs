/*
 * Shows the details of one member voucher on a full-screen page. Callers must assign VocherDate
 * before the page appears. OnAppearing copies the voucher's face value, its
 * spend-threshold-and-discount text, Shopmelogin, and validity time into labels. It also hides the
 * shop row when ShopMemLoginID is "admin". Tapping the close image pops the page, and the shop
 * button opens the voucher's shop.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Shop;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.MyVoucher
{
    /// <summary>
    /// 优惠券详情
    /// </summary>
	public partial class VoucherDetails : ContentPage
	{
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Starts as an empty MemberVoucher, so unless a caller replaces it, the labels show that
        /// object's default values.
        /// </summary>
        public MemberVoucher VocherDate = new MemberVoucher();
		public VoucherDetails ()
		{
			InitializeComponent ();
            if (Common.IsIphoneX())
            {
                // The navigation bar is hidden, so the page itself needs padding to clear the
                // notch and home indicator on iPhone X-style screens.
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
        }
        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }


        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_VouchMoney.Text = VocherDate.ParValue.ToString() + "元优惠券";
            lbl_VouchmoneyCondition.Text = "满" + VocherDate.ConditionsMoney +"减"+ VocherDate.ParValue.ToString()+ "元优惠券";
            lbl_VouchmoneyProduct.Text = VocherDate.Shopmelogin;
            lbl_VouchmoneyTime.Text = VocherDate.Validity.ToString("yyyy/MM/dd HH:mm:ss");
            // This is a case-sensitive comparison, so only an exact "admin" hides the shop link.
            if (VocherDate.ShopMemLoginID.Equals("admin"))
            {
                Stack_shopid.IsVisible = false;
            }
        }

        private void btn_Shopid(object sender, EventArgs e)//进入商铺详情
        {
            // The ShopDetailsPage receives VocherDate.ShopID through its StoreID initializer.
            ViewHelper.OpenPage(new ShopDetailsPage() {
                StoreID = VocherDate.ShopID
            },false, false);

        }
	}
}
