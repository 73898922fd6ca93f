/*
 * Shows a calculator page summing five amounts fetched for the logged-in member. Each time the
 * page appears, it fills in the user's greeting and photo, switches which panels are visible by
 * store status, and starts LoadCalData. That request finishes asynchronously: its completion
 * handler checks the response, then writes each amount and their total to the labels on the main
 * thread. One tap recognizer serves both the close image and the shop grid.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CalPage : ContentPage
	{
		/// <summary>
		/// Added to both img_close and Grid_shop, so Tap_Tapped tells them apart by sender.
		/// </summary>
		TapGestureRecognizer tap = new TapGestureRecognizer();
		iHUD ihud = DependencyService.Get<iHUD>();
		public CalPage ()
		{
			InitializeComponent();
 
			// The extra 35 top and 15 bottom padding applies only when Common.IsIphoneX is true;
			// the navigation bar is hidden on every device.
			if (Common.IsIphoneX()) { Padding = new Thickness(0, 35, 0, 15); }
			NavigationPage.SetHasNavigationBar(this, false);

			tap.Tapped += Tap_Tapped;
			img_close.GestureRecognizers.Add(tap);
			Grid_shop.GestureRecognizers.Add(tap);
		}
		private void Tap_Tapped(object sender, EventArgs e)
		{
			if (sender.Equals(img_close))
			{
				ViewHelper.ClosePage();
				return;
			}
			if (sender.Equals(Grid_shop))
			{
				if (LoginClass.IsLogin)
				{
					ViewHelper.OpenPage(new AgentOrderPage(), false, false);
				}
				else
				{
					// Without a login, LoginPage opens with this page as JumpPage instead of going
					// straight to AgentOrderPage.
					ViewHelper.OpenPage(new LoginPage{ JumpPage = this}, false,false);
				}
				return;
			}
		}
		protected override void OnAppearing()
		{
			// Runs on every appearance, so the greeting, photo and amounts are refreshed each time
			// the page is shown.
			Device.BeginInvokeOnMainThread(() => {

				String Login_Photo = LoginClass.Login_Photo;

				// "Hi" is joined to the ID with no space, so ID "abc" shows "Hiabc".
				lbl_username.Text = "Hi" + LoginClass.Login_MemLoginID; 
				img_Headimg.Source = Login_Photo;
				LoadCalData();
				// Both branches show Stack_vipcal and lbl_viptext. A value of 1 also hides
				// Grid_shop, grid_kaitong and lbl_novip; any other value shows lbl_novip and
				// leaves the first two unchanged.
				if (LoginClass.Login_isWDStore.Equals(1))
				{
					Stack_Novipcal.IsVisible = false;
					Stack_vipcal.IsVisible = true;
					lbl_Noviptext.IsVisible = false;
					lbl_viptext.IsVisible = true;

					Grid_shop.IsVisible = false;
					grid_kaitong.IsVisible = false;
					lbl_novip.IsVisible = false;

				}
				else
				{
					lbl_novip.IsVisible = true;
					Stack_Novipcal.IsVisible = false;
					Stack_vipcal.IsVisible = true;
					lbl_Noviptext.IsVisible = false;
					lbl_viptext.IsVisible = true;
				}
			
			});

		}
		void LoadCalData()
		{
			string url = Common.appDomain + "member/MemberCalculator/?" + "memloginid=" + LoginClass.Login_MemLoginID;

			AsyncMsg asyncMsg = new AsyncMsg();
			asyncMsg.Completion += (object JsonData, string Jsonee) =>
			{
				JObject jsonToken = NetHelper.LoadTryTwo(JsonData.ToString());

				if (String.IsNullOrEmpty(jsonToken.ToString()) && jsonToken.ToString().Length < 0)
				{
					ihud.Show_Toast("数据错误"); 
				}
				if (jsonToken.ToString().Length > 0)
				{
					// The five fields under Data are checked in turn, and the first empty one
					// stops the update with an error toast.
					if (!(jsonToken["Data"] is JObject) || String.IsNullOrEmpty(jsonToken["Data"]["gouwu"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误");
						});
						return;
					}
					if (String.IsNullOrEmpty(jsonToken["Data"]["tuijianCount"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误");
						});
						return;
					}
					if (String.IsNullOrEmpty(jsonToken["Data"]["tuijian"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误");
						});
						return;
					}
					if (String.IsNullOrEmpty(jsonToken["Data"]["youhui"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误");
						});
						return;
					}
					if (String.IsNullOrEmpty(jsonToken["Data"]["yunfei"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误");
						});
						return;
					}
					if (String.IsNullOrEmpty(jsonToken["Data"]["dingzhi"].ToString()))
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Toast("数据错误"); 
						});
						return;
					}
					// Labels can only be changed on the UI thread, so results go back to it from
					// the network callback.
					Device.BeginInvokeOnMainThread(() => {
						try
						{
							lbl_gouwu.Text = "¥"+jsonToken["Data"]["gouwu"].ToString();
							// Example: values 10.5, 2, 0, 3 and 1 give a total of 16.5, which is
							// shown as "¥16.5" in both lbl_Sum and lbl_sumd.
							decimal sum= Convert.ToDecimal(jsonToken["Data"]["gouwu"].ToString());
							lbl_tuijian.Text = "¥" + jsonToken["Data"]["tuijian"].ToString();
							sum += Convert.ToDecimal(jsonToken["Data"]["tuijian"].ToString());
							lbl_youhui.Text = "¥" + jsonToken["Data"]["youhui"].ToString();
							sum += Convert.ToDecimal(jsonToken["Data"]["youhui"].ToString());
							lbl_yunfei.Text = "¥" + jsonToken["Data"]["yunfei"].ToString();
							sum += Convert.ToDecimal(jsonToken["Data"]["yunfei"].ToString());
							lbl_dingzhi.Text = "¥" + jsonToken["Data"]["dingzhi"].ToString();
							sum += Convert.ToDecimal(jsonToken["Data"]["dingzhi"].ToString());
							lbl_Sum.Text = "¥" + sum.ToString();
							lbl_sumd.Text = "¥" + sum.ToString();
						}
						catch
						{
							// A value that does not convert to decimal ends up here, but labels
							// set before that value keep their new text.
							ihud.Show_Toast("价格错误");
						}
					});

				}

			};

			asyncMsg.Cancel += (object errorData, string error) =>
			{
			};
			NetHelper.GetStringByUrl(url, asyncMsg);
		}
	}

}
