/*
 * Runs an order confirmation page for a cart of HongBaoCart lines. ShopSum spreads the user's
 * LoginClass.myhaobao balance over those lines and shows the amount used and the net total. A list
 * of MemberAddress entries lets the user pick the address shown on the page. Three tap targets set
 * BalanceFlag and WeChatFlag to record the payment choice, and the submit button hands off to
 * SubmitOrder. State is kept in page fields, so ShopSum gives a useful total only after shopp has
 * been filled.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;

namespace com.norvirex.mall.Views.Hongbao
{
    /// <summary>
    /// 订单确认页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongBaoOrderPage : ContentPage
    {
        /// <summary>
        /// Never assigned in this class; ShopSum fills 红包袋红包 and 红包袋商品总价 instead.
        /// </summary>
        private decimal 立即购买红包 { get; set; }

        private decimal 红包袋红包 { get; set; }

        private decimal 红包袋商品总价 { get; set; }

        public string State { get; set; }

        public string oAddressCode { get; set; }

        //是否加载邮费
        private bool 是否加载邮费 = false;

        //邮费
        private decimal totalExpress = 0;

        //是否会员价
        private int IsMemberPrice = 0;

        //是否使用免邮
        private int IsFreefreightVoucher = 0;

        //市场价格
        public string MarketPrice { get; set; }

        //购物车数据

        private List<HongBaoCart> _shopp;

        //专柜号码
        public string ShopID { get; set; }

        public string ShopName { get; set; }

        public string OriginalImge { get; set; }

        public string ProductName { get; set; }

        //couponlist
        public string VoucherGuid { get; set; }

        /// <summary>
        /// Never returns null: if the getter finds no list, including after null was assigned, it
        /// creates and stores an empty one.
        /// </summary>
        public List<HongBaoCart> shopp
        {
            get
            {
                if (_shopp == null)
                {
                    _shopp = new List<HongBaoCart>();
                }
                return _shopp;
            }
            set { _shopp = value; }
        }

        //购物车地址
        public string cAddressCode { get; set; }

        public string cParams { get; set; }

        public bool isHasAddress = false;

        //会员地址
        private List<MemberAddress> _QueryData;

        /// <summary>
        /// Holds the addresses that ListView_ItemTapped searches by Guid; like shopp, it creates an
        /// empty list when none is set.
        /// </summary>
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
            set { _QueryData = value; }
        }

        public string Shopmemloginid = string.Empty;

        public string Source = string.Empty;

        public string leirong = string.Empty;

        private bool YucunkuangState = true;

        public decimal? oAmount = 0;
        public decimal? oamounta = 0;
        public decimal? oExpress = 0;
        public decimal? oDownMoney = 0;
        public decimal? SuiFei = 0;
        public decimal? Vouchermoeny = 0;
        public string 使用免运费的店铺 = string.Empty;
        public decimal? 免运费 = 0;

        public decimal? cAmount = 0;
        public decimal? camounta = 0;

        private List<cSet> cList = new List<cSet>();
        private string pUrl = string.Empty;
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        //支付方式
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        private bool LoadLocker = true;
        private bool BalanceFlag;

        private iHUD ihud = DependencyService.Get<iHUD>();
        private iStatistical iStatistical = DependencyService.Get<iStatistical>();

        /// <summary>
        /// Starts true with BalanceFlag false, so with no tap the first option selected is
        /// Stack_wx's.
        /// </summary>
        private bool WeChatFlag = true;

        public string strResult = string.Empty;

        /// <summary>
        /// Stack_ye, Stack_wx and Stack_zfb share one recognizer, tap, so Tap_Tapped tells them
        /// apart by sender.
        /// </summary>
        public HongBaoOrderPage()
        {
            InitializeComponent();

            // On iPhone X sized screens, adds top and bottom padding so content clears the screen
            // edges.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            // All seven views share one recognizer, so Tgr_Tapped must tell them apart by sender.
            tgr.Tapped += Tgr_Tapped;
            img_Buy_Close.GestureRecognizers.Add(tgr);
            Stack_Address.GestureRecognizers.Add(tgr);
            img_Close.GestureRecognizers.Add(tgr);
            Stack_NoAddress.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);
            lbl_gotPassword.GestureRecognizers.Add(tgr);
            lbl_colse.GestureRecognizers.Add(tgr);

            btn_Submit.Clicked += Btn_Submit_Clicked;
            listView.ItemSelected += ListView_ItemSelected;
            btnAdd.Clicked += BtnAdd_Clicked;
            listView.ItemTapped += ListView_ItemTapped;

            tap.Tapped += Tap_Tapped;
            Stack_ye.GestureRecognizers.Add(tap);
            Stack_wx.GestureRecognizers.Add(tap);
            Stack_zfb.GestureRecognizers.Add(tap);
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null && e.Item is MemberAddress)
            {
                MemberAddress memberAddress = (MemberAddress)e.Item;
                Guid id = memberAddress.Guid;
                // Copies the fields of the entry whose Guid matches. If several entries match, the
                // last one wins. If none match, the labels stay as they were, but the panels below
                // still close.
                foreach (MemberAddress item in QueryData)
                {
                    if (item.Guid == id)
                    {
                        lbl_UserName.Text = item.NAME;
                        lbl_UserPhone.Text = item.Mobile;
                        lbl_UserAddress.Text = item.AddressDesc;
                    }
                }
                // Hides the overlay and the address list after the choice is made.
                st_black.IsVisible = false;
                st_Address.IsVisible = false;
            }
        }

        void BtnAdd_Clicked(object sender, EventArgs e)
        {
            OperationPage opage = new OperationPage { OperationType = "add" };
            // Reloads the addresses through LoadAddress when the new page raises pushData, so a
            // just-added address can appear in the list.
            opage.pushData += () =>
            {
                LoadAddress();
            };
            ViewHelper.OpenPage(opage, false, false);
        }

        /// <summary>
        /// Spends the balance greedily in cart order, so earlier lines are served first. Example
        /// with a balance of 10: a line with FavourableHongBao 3 and BuyNumber 2 wants 6 and gets
        /// 6, leaving 4. A next line wanting 5 × 1 gets only the remaining 4, and any later line
        /// gets 0.
        /// </summary>
        private void ShopSum()
        {
            decimal Maxhongbao = LoginClass.myhaobao;
            decimal usehongbaoSum = decimal.Zero;
            decimal 商品总价 = decimal.Zero;
            foreach (HongBaoCart scart in this.shopp)
            {
                //使用的红包大于用户拥有总数 那么取完
                if (scart.FavourableHongBao * scart.BuyNumber > Maxhongbao)
                {
                    // The line wants more than remains, so it takes all that is left.
                    scart.useHongbao = Maxhongbao;
                    Maxhongbao = decimal.Zero;
                }
                //小于用户拥有的总数 那么相当
                else
                {
                    scart.useHongbao = scart.FavourableHongBao * scart.BuyNumber;
                    Maxhongbao -= scart.useHongbao;
                }
                usehongbaoSum += scart.useHongbao;

                // The net total is price times quantity, minus what this line used. Lines that
                // used nothing add their full price.
                商品总价 = 商品总价 + scart.ShopPrice * scart.BuyNumber - scart.useHongbao;
            }

            // Keeps the amount used and the net total in fields, then updates the labels on the UI
            // thread.
            红包袋红包 = usehongbaoSum;
            红包袋商品总价 = 商品总价;
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_Hongbao.Text = "¥" + usehongbaoSum;
                lbl_sum.Text = 商品总价.ToString();
            });
        }

        /// <summary>
        /// Highlights the tapped option with one color and greys out the other two. The flags
        /// record which of the three was chosen.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(Stack_ye))
            {
                img_ye.TextColor = Color.FromHex("#e94e46");
                img_wx.TextColor = Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Color.FromHex("#e4e4e4");
                BalanceFlag = true;
                WeChatFlag = false;
            }
            else if (sender.Equals(Stack_wx))
            {
                img_ye.TextColor = Color.FromHex("#e4e4e4");
                img_wx.TextColor = Color.FromHex("#e94e46");
                img_zfb.TextColor = Color.FromHex("#e4e4e4");
                BalanceFlag = false;
                WeChatFlag = true;
            }
            else if (sender.Equals(Stack_zfb))
            {
                img_ye.TextColor = Color.FromHex("#e4e4e4");
                img_wx.TextColor = Color.FromHex("#e4e4e4");
                img_zfb.TextColor = Color.FromHex("#e94e46");
                // The Stack_zfb choice is the only state with both flags false.
                BalanceFlag = WeChatFlag = false;
            }
        }


        /// <summary>
        /// Setting SelectedItem to null clears the row highlight. Row choice is handled by
        /// ListView_ItemTapped, which keeps firing for rows tapped again.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Disables the button before submitting, so a second tap cannot start a second submission.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            SubmitOrder();
        }
    }
}
