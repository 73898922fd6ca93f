/*
 * Shows the member's referral QR code and a share panel. One tap recognizer is attached to four
 * views, and Tgr_Tapped branches on the sender to decide what happens. The close image closes the
 * page, and the panel's close image hides the overlay. The two share targets send a referral link
 * carrying the member ID through the iWX service. Btn_Request_clicked reveals the overlay, and
 * Btn_HandRequest_clicked opens AddDistributionPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
	public partial class QRCodePage : ContentPage
	{
        /// <summary>
        /// Shared by img_Close, img_Share_Close, Stack_WXF and Stack_WXQ; the handler tells them
        /// apart with sender.Equals.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();//关闭界面
        iWX iwx = DependencyService.Get<iWX>();//微信分享
        /// <summary>
        /// 加载状态
        /// </summary>
        private bool State = true;

		public QRCodePage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this,false);//取消顶部导航栏
            img_Close.GestureRecognizers.Add(tgr);//返回
            img_Share_Close.GestureRecognizers.Add(tgr);//分享关闭
            Stack_WXF.GestureRecognizers.Add(tgr);//分享好友
            Stack_WXQ.GestureRecognizers.Add(tgr);//分享朋友圈
            tgr.Tapped += Tgr_Tapped;//手势事件
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (State) {
                //绑定二维码
                Img_QR.Source = Common.wfxDomain+"QrCode.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
                // Square QR sized to the screen width; the button is 40 units narrower, leaving 20
                // on each side.
                Img_QR.HeightRequest = App.ScreenWidth;
                Img_QR.WidthRequest = App.ScreenWidth;
                Btn_Request.WidthRequest=App.ScreenWidth-40;
                State = false;
            }
        }


        ///<summary>手势事件</summary>
        private void Tgr_Tapped(Object sender, EventArgs e) {
            if (sender.Equals(img_Close)) {
                 ViewHelper.ClosePage();
            }else if (sender.Equals(img_Share_Close)) {
                st_black.IsVisible = false;
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(Stack_WXF)) {
                // Both share targets build the same link; they differ only in the scene argument,
                // "Chat" for a friend and "Friends" for the moments feed.
                string link = Common.wfxDomain + "/wxpay/GoWeiXin.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(link, "示例商城•环球好物共享系统", "", "Chat", "");
            }
            else if (sender.Equals(Stack_WXQ)) {
                string link = Common.wfxDomain + "/wxpay/GoWeiXin.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
                iwx.shareWebPage(link,  "示例商城•环球好物共享系统",  "", "Friends", "");
            }
        }

        // 单击事件
        private void Btn_Request_clicked(Object senders, EventArgs e) {
            // The dim background and the share panel are shown together and hidden together by the
            // img_Share_Close branch.
            st_black.IsVisible = true;
            st_fenxiang.IsVisible = true;
        }

        // 单击事件
        private void Btn_HandRequest_clicked(Object senders, EventArgs e) {
            ViewHelper.OpenPage(new AddDistributionPage(),false,false);
        }
   
	}
}
