/*
 * After a login returns to this page, points the activity web view at a lottery page with the new
 * member's ID in the query string, choosing the page by partner status.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class TourchPage : ContentPage
    {
        /// <summary>
        /// 登录（网页要求登录 "?norvirex=nologin"，微信登录回到本页）之后不退回：
        /// 按刚登录的会员重新打开活动网页（合伙人或合伙人成员另有网页）。
        /// </summary>
        public void 取消退货()
        {
            // A member goes to appindex1 when Ispartner is anything but "0" or IsLine is "1"; only
            // Ispartner "0" with IsLine not "1" keeps appindex.
            if (!Models.LoginClass.Ispartner.Equals("0") || Models.LoginClass.IsLine.Equals("1"))
            {
                this.Web_HKMH.Source = Helpers.Common.wfxDomain + "Active/lottery/appindex1.aspx?MemLoginID=" + Models.LoginClass.Login_MemLoginID;
                return;
            }
            this.Web_HKMH.Source = Helpers.Common.wfxDomain + "Active/lottery/appindex.aspx?MemLoginID=" + Models.LoginClass.Login_MemLoginID;
        }
    }
}
