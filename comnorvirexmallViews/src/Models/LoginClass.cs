/*
 * Holds app-wide static state that every page reads and writes: the logged-in member's fields, the
 * steps of the login flow, the product being bought, and group-buy and red-packet flags. Nothing
 * here is reset as a whole; each field keeps its value until some page assigns it again.
 */
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// The logged-in member and the purchase in progress, shared by every page. Common.SaveUserInfo
    /// fills the Login_* fields from the server's AccoutInfo; a member is logged in while
    /// Login_Guid holds a value (log-out clears it).
    /// </summary>
    public static class LoginClass
    {
        /// <summary>
        /// Derived only from Login_Guid: null or empty means logged out, and any other value means
        /// logged in, whatever the other Login_* fields hold.
        /// </summary>
        public static bool IsLogin
        {
            get { return !string.IsNullOrEmpty(Login_Guid); }
        }

        #region 会员信息
        /// <summary>
        /// Starts empty, so IsLogin is false at start-up until a login fills it.
        /// </summary>
        public static string Login_Guid = string.Empty;
        public static string Login_MemLoginID = string.Empty;
        public static string Login_Pwd = string.Empty;
        public static string Login_PayPwd = string.Empty;
        /// <summary>
        /// Money and count texts start at "0", while the other text fields start empty.
        /// </summary>
        public static string Login_AdvancePayment = "0";
        public static string Login_Mobile = string.Empty;
        public static string Login_RealName = string.Empty;
        public static string Login_Name = string.Empty;
        public static string Login_Photo = string.Empty;
        public static string Login_CartCount = "0";
        public static string Login_CollectProductCount = "0";
        /// <summary>
        /// Fields without an initializer start at the C# defaults: 0 for numbers, false for bools
        /// and null for references.
        /// </summary>
        public static int Login_isWDStore;
        public static bool Login_State;
        public static int Login_GetCommendPeopleCount;
        public static string IsLine = string.Empty;
        public static decimal IsComfirmMoney;
        public static decimal NoComfirmMoney;
        public static string IsComfirmVip = string.Empty;
        public static string Ispartner = string.Empty;
        public static string IsRecieve = string.Empty;
        public static string RecieveMoney = "0";
        public static int IsHideVipSend;
        public static int IsHideTrip;
        public static string HideVipSendMsg = string.Empty;
        public static string LoginImg = string.Empty;
        public static decimal VipSendMoney;
        public static string BackGround = string.Empty;
        public static string IsPayVip = string.Empty;
        public static string IsSendProduct = string.Empty;
        public static int IsShowHoliDayImage;
        public static decimal Money1;
        /// <summary>
        /// Null until some page assigns it, so reading it before that gives null.
        /// </summary>
        public static string[] text;
        #endregion

        #region 登录流程
        public static string type = string.Empty;
        public static string loginid = string.Empty;
        public static string loginpwd = string.Empty;
        public static string melogid = string.Empty;
        /// <summary>
        /// A static Page reference keeps that page reachable until it is overwritten or set to
        /// null.
        /// </summary>
        public static Page JumpPage;
        public static Page JumpRemvPage;
        public static string JumpType = string.Empty;
        #endregion

        #region 购买中的商品
        public static string Product_Guid = string.Empty;
        public static string Product_Name = string.Empty;
        public static string Product_Price = string.Empty;
        /// <summary>
        /// The quantity defaults to "1" as text, not as a number.
        /// </summary>
        public static string Product_Qty = "1";
        public static string Product_Spec = string.Empty;
        public static string Product_img = string.Empty;
        public static string SpecificationName = string.Empty;
        public static string WdgradeCashbackP1 = "0";
        public static string ShopName = string.Empty;
        public static string ShopMemLoginID = string.Empty;
        public static string StoreID = string.Empty;
        public static string ProductNum = string.Empty;
        public static int ShopNumber;
        /// <summary>
        /// The decimal amounts start at 0 and keep the last purchase's values until they are set
        /// again.
        /// </summary>
        public static decimal BuyPrice;
        public static decimal ShouldPayPrice;
        public static decimal VoucherMoney;
        public static decimal FavourHongBao;
        public static string FavourableHongBao = string.Empty;
        public static decimal HongBaobili;
        public static string Fximg = string.Empty;
        public static string payOrderNo = string.Empty;
        public static string payOrderPrice = string.Empty;
        public static string OrderNumber = string.Empty;
        #endregion

        #region 拼团与红包
        public static string tid = string.Empty;
        public static int Number;
        /// <summary>
        /// Defaults to DateTime.MinValue until it is assigned.
        /// </summary>
        public static DateTime EndTime;
        public static decimal myhaobao;
        public static bool ishongbao;
        public static bool isShare;
        public static bool isShowImage;
        public static bool isTX;
        #endregion
    }
}
