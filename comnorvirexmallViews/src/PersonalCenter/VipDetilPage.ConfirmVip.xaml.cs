/*
 * After a login, shows the free-gift notice only for a logged-in member whose Login_isWDStore is
 * nonzero and whose IsPayVip and IsComfirmVip are not "0"; in every other case this method leaves
 * the page unchanged.
 */
using com.norvirex.mall.Models;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class VipDetilPage : ContentPage
    {
        /// <summary>
        /// 确认会员身份：登录（微信登录回到本页）之后，按刚登录会员的VIP状态显示免费送商品的提示。
        /// OnAppearing 只在第一次出现时做这一步，那时还没有登录。
        /// </summary>
        public void 确认Vip()
        {
            if (LoginClass.IsLogin && LoginClass.Login_isWDStore != 0 && LoginClass.IsPayVip != "0" && LoginClass.IsComfirmVip != "0")
            {
                this.Stack_Shop.IsVisible = true;
                // IsLine "0" wins over IsComfirmMoney; for example, IsLine "1" with IsComfirmMoney
                // 0 falls through to the no-festival-benefit text.
                if (LoginClass.IsLine.Equals("0"))
                {
                    this.lbl_NoShopText.Text = "您免费送商品额度已用完，点击查看";
                }
                else if (LoginClass.IsComfirmMoney > 0)
                {
                    this.lbl_NoShopText.Text = "您当前节日福利已用完，点击查看";
                }
                else
                {
                    this.lbl_NoShopText.Text = "您当前暂无节日福利,敬请期待下个节日福利";
                }
            }
        }
    }
}
