/*
 * Shows a share poster for a free-take item and lets the user share a link to it through WeChat or
 * QQ. The caller fills the public fields before the page appears. OnAppearing then builds the
 * shared link and the poster image address from GuidData and the logged-in member ID. One tap
 * recognizer is attached to every tappable view, and its handler dispatches on the sender to open
 * or close the share panel or call the platform share services.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.ImagePage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeimagePage : ContentPage
    {

        #region 属性

        /// <summary>
        /// 获取单个Guid的值
        /// </summary>
        public string GuidData = string.Empty;

        /// <summary>
        /// 区分券是否自己领取（success）
        /// </summary>
        public string type = string.Empty;
        /// <summary>
        /// 分享文案中使用的名称
        /// </summary>
        public string imgData = string.Empty;

        /// <summary>
        /// 图片路径
        /// </summary>
        public string imgurl = string.Empty;


        /// <summary>
        /// Link sent by every share call; it is empty until OnAppearing has run.
        /// </summary>
        private string url = string.Empty;

        /// <summary>
        /// Cleared on iOS in OnAppearing so that both QQ targets show a toast instead of sharing.
        /// </summary>
        private bool ShowQQ = true;

        /// <summary>
        /// 单击事件
        /// </summary>
        private TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// Platform services are resolved once, when the page is constructed, through
        /// DependencyService.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        iWX iwx = DependencyService.Get<iWX>();

        iQQ iqq = DependencyService.Get<iQQ>();

        iStatistical iStatistical = DependencyService.Get<iStatistical>();

        #endregion




        #region 构造方法

        /// <summary>
        /// The caller still has to set GuidData, type, imgData and imgurl after construction,
        /// because they are read only when the page appears or is tapped.
        /// </summary>
        public FreeimagePage()
        {
            InitializeComponent();

            // Insets content by 35 at the top and 15 at the bottom on an iPhone X.
            if (Common.IsIphoneX()) { 
                this.Padding = new Thickness(0,35,0,15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            // One recognizer serves every tappable view, so Tgr_Tapped must tell the views apart
            // by sender.
            tgr.Tapped += Tgr_Tapped;

            img_Close.GestureRecognizers.Add(tgr);

            img_fengxian.GestureRecognizers.Add(tgr);

            img_Share_Close.GestureRecognizers.Add(tgr);

            Stack_HY.GestureRecognizers.Add(tgr);

            Stack_KJ.GestureRecognizers.Add(tgr);

            Stack_WXF.GestureRecognizers.Add(tgr);

            Stack_WXQ.GestureRecognizers.Add(tgr);

            st_black.GestureRecognizers.Add(tgr);

            img_Share_Close.GestureRecognizers.Add(tgr);
        }
        #endregion



        protected  override void OnAppearing()
        {
            base.OnAppearing();

            Stack_Loading.IsVisible = true;

            // type must not be null, since Equals is called on it; any value other than "success"
            // selects the freeTakeCode link and the haibao poster.
            if (type.Equals("success"))
            {
                url = Common.wfxDomain + "Active/freeTake/success.aspx?pguid=" + GuidData + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                // The loading overlay is hidden in the same queued action that assigns the poster
                // source.
                Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Data.Source = Common.wfxDomain + "Active/freeTake/successhaibao.aspx?pguid=" + GuidData + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                        Stack_Loading.IsVisible = false;
                    });
            }
            else
            {
                url = Common.wfxDomain + "Active/freeTake/freeTakeCode.aspx?pguid=" + GuidData + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Data.Source = Common.wfxDomain + "Active/freeTake/haibao.aspx?pguid=" + GuidData + "&CommendPeople=" + LoginClass.Login_MemLoginID;
                        Stack_Loading.IsVisible = false;
                    });
            }

            // On iOS both QQ labels are greyed out to match the disabled QQ sharing.
            if ((string.Empty + Device.RuntimePlatform).ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() => {
                    ShowQQ = false;
                    lbl_HY.TextColor = Color.FromHex("#e4e4e4");
                    lbl_KJ.TextColor = Color.FromHex("#e4e4e4");
                });
            }
        }


        /// <summary>
        /// Each branch is a separate if rather than else-if, so a sender that matches several
        /// branches, such as img_Share_Close, runs all of them in order.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            if (sender.Equals(img_fengxian))
            {
                // Resets the offset left by the close animation, which slides the panel 200 units
                // down.
                st_fenxiang.TranslationY = 0;
                st_black.IsVisible = true;
                st_fenxiang.IsVisible = true;
            }
            if (sender.Equals(st_black))
            {
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
            }
            if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
            }
            if (sender.Equals(Stack_WXQ))
            {
                // WeChat gets a smaller thumbnail. For example, ".../160x160.jpg" becomes
                // ".../100x100.jpg", while QQ receives imgurl unchanged.
                iwx.shareWebPage(url, "【正品惠集 免费拿】", "终于等到你！种草好久的....." + imgData + "，这次可以免费领取了！", "Friends", imgurl.Replace("160x160", "100x100"));
            }
            if (sender.Equals(Stack_WXF))
            {
                iwx.shareWebPage(url, "终于等到你！种草好久的....." + imgData + "，这次可以免费领取了！", "", "Chat", imgurl.Replace("160x160", "100x100"));
            }
            if (sender.Equals(Stack_HY))
            {
                // Returns before the QQ call when QQ is disabled, so nothing is shared.
                if (ShowQQ == false) { ihud.Show_Toast("正在开通敬请期待"); return; };
                iqq.QQShare(url, "【正品惠集 免费拿】", "终于等到你！种草好久的....." + imgData + "，这次可以免费领取了！", imgurl, "hy");
            }
            if (sender.Equals(Stack_KJ))
            {
                if (ShowQQ == false) { ihud.Show_Toast("正在开通敬请期待"); return; };
                iqq.QQShare(url, "【正品惠集 免费拿】", "终于等到你！种草好久的....." + imgData + "，这次可以免费领取了！", imgurl, "kj");
            }

            if (sender.Equals(img_Share_Close))
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        st_black.IsVisible = false;
                        // Slides the panel down 200 units over 250 ms, then hides it.
                        await st_fenxiang.TranslateTo(0, 200, 250);
                        st_fenxiang.IsVisible = false;
                    });
            }
        }
    }
}
