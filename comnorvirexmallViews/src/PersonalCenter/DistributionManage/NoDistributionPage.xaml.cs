/*
 * Lets the logged-in member apply to become a distributor. The constructor wires the submit button
 * and a close-image tap. Submit checks that name and phone are filled in, then posts them
 * form-encoded with the member ID. The reply's "return" field is then read on the UI thread. Code
 * "200" opens DistributionPage and drops this form; every other code shows an error through the
 * HUD service.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Views.PersonalCenter.DistributionManage
{
	public partial class NoDistributionPage : ContentPage
	{   
        /// <summary>
        /// One recognizer instance, attached only to img_Close in the constructor, so Tgr_Tapped
        /// sees just that sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();//定义关闭界面手势
		public NoDistributionPage ()
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);//取消顶部导航栏
            btn_Submit.Clicked += Btn_Submit_Clicked;//提交申请信息
            tgr.Tapped += Tgr_Tapped;//关闭该界面
            img_Close.GestureRecognizers.Add(tgr);
		}

        /// <summary>
        /// Completion is raised by NetHelper when the post finishes, so each HUD or navigation call
        /// inside it goes through Device.BeginInvokeOnMainThread regardless of which thread raises
        /// it.
        /// </summary>
        private void Btn_Submit_Clicked(Object sender, EventArgs e) {
            //获取本地显示框
            iHUD HUD = DependencyService.Get<iHUD>();
            //获取缓存
            string mid = LoginClass.Login_MemLoginID;
            //验证格式
            if (!string.IsNullOrWhiteSpace(ety_Name.Text) && !string.IsNullOrWhiteSpace(ety_Phone.Text)) {
                //获取本地录入信息
                AsyncMsg msg = new AsyncMsg();
                // Trimming happens after the whitespace check, so an input like "  Li  " is sent
                // as "Li" and a blank-only entry never gets here.
                string sname = ety_Name.Text.Trim();
                string stel = ety_Phone.Text.Trim();
                //请求地址
                string url = Common.appDomain + "account/addWDStore";
                //获取返回数据
                msg.Completion += (senders, ee) =>
                {
                    // The response arrives as the callback's sender and is turned into a JObject
                    // before its "return" field is compared as a string.
                    JObject j = NetHelper.LoadTryTwo(senders.ToString());
                    if (!string.IsNullOrEmpty(j.ToString()) && j["return"].ToString() == "200")
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            HUD.Show_Success("申请分销商成功！");
                            // The distributor page is opened first, then this form is removed
                            // through ViewHelper.RemovePage.
                            ViewHelper.OpenPage(new DistributionPage(),false,false);
                            ViewHelper.RemovePage(this);
                        });
                    }
                    else if (j["return"].ToString() == "404")
                    {
                      
                        Device.BeginInvokeOnMainThread(() => {
                            HUD.Show_Error("申请分销商失败！");
                        });
                    }
                    else if (j["return"].ToString() == "404") {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            HUD.Show_Error("已申请分销，请刷新重试！");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            HUD.Show_Error("申请分销商接口异常！");
                        });
                    }
                };
                // Every value goes through FormValue, so an "&" or "=" typed into a field cannot
                // split or add form fields; the phone is sent under the key "Modile".
                NetHelper.Post_FormData(url,"memloginid="+FormValue(mid)+"&name="+FormValue(sname)+"&Modile="+FormValue(stel)??"",msg);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HUD.Show_Toast("请输入联系人、手机号码！");
                });
            }
        }

        /// <summary>
        /// Null becomes an empty string before escaping; for example "a b&amp;c" is sent as
        /// "a%20b%26c".
        /// </summary>
        private static string FormValue(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        ///<summary>显示时设置标题</summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            lbl_Title.Text="申请分销商";
        }

        ///<summary>手势</summary>
        private void Tgr_Tapped(Object sender, EventArgs e) {
            if (sender.Equals(img_Close)) {
                ViewHelper.ClosePage();
            }
        }
	}
}
