/*
 * Shows the app's local version and checks a remote revision service for a newer build for the
 * current platform. OnAppearing stores the local version in a field, and the update check later
 * parses that field. The button works in two stages. While it reads "检查更新", a click queries the
 * service; if a newer revision comes back, the page lists its release notes and changes the button
 * to "立即更新". The next click then opens the download page. Tapping the close image closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionPage : ContentPage
    {
		TapGestureRecognizer tgr = new TapGestureRecognizer();
		string version = string.Empty;//app本地版本
		iGetVersion versiond = DependencyService.Get<iGetVersion>();
		iHUD ihud = DependencyService.Get<iHUD>();
		iOpenUrl OpenUrl = DependencyService.Get<iOpenUrl>();
		public VersionPage()
        {
            InitializeComponent();
			if (Common.IsIphoneX())
			{
				Padding = new Thickness(0, 35, 0, 15);
			}
			NavigationPage.SetHasNavigationBar(this, false);
			// The handler only acts when the tapped view is img_Close.
			tgr.Tapped += Tgr_Tapped;
			img_Close.GestureRecognizers.Add(tgr);
			btn_Version.Clicked += Btn_Version_Clicked;
		}

		private void Btn_Version_Clicked(object sender, EventArgs e)
		{
			if (btn_Version.Text.Equals("检查更新"))//去更新
			{
				string _type = string.Empty;
				if (Device.RuntimePlatform.ToString() == "iOS")
				{
					 _type = "IOS";
				}
				else
				{
					_type = "Android";
				}
				AsyncMsg am = new AsyncMsg();
				string url = Helpers.Common.appDomain + "GetAPPRevision20171108/?type=" + _type;
				am.Completion += delegate (object sendersss, string age)
				{
					// The response text arrives as the sender, and its Data field is itself JSON,
					// so it is parsed a second time.
					JObject jo = NetHelper.LoadTryTwo(sendersss.ToString());
					JObject str = NetHelper.LoadTryTwo(jo["Data"].ToString());
					System.Version ver1;
					if (!System.Version.TryParse(str["Revision"].ToString(), out ver1))
					{
						Device.BeginInvokeOnMainThread(delegate
						{
							ihud.Show_Toast("对不起，查询有误，请稍后重试");
						});
						return;
					}
					System.Version versionData = new System.Version(version);
					// System.Version compares each component as a number, so "1.2.10" is newer
					// than a local "1.2.9", which a plain string comparison would not show.
					if (ver1 <= versionData && !string.IsNullOrEmpty(str["Revision"].ToString()))
					{
						//已经是最新版
						Device.BeginInvokeOnMainThread(delegate
						{
							ihud.Show_Toast("当前版本是最新版");
						});
					}
					else if (ver1 > versionData)
					{
						Device.BeginInvokeOnMainThread(delegate
						{
							if (str["Detail"].ToString().Contains("】"))
							{
								// The detail text is split at '】', so "x】y" becomes the labels "x"
								// and "y", listed under the latest-version label.
								string[] arrStr = str["Detail"].ToString().Split(new char[] { '】' });
								{
										Label lbl_Detail = new Label()
										{
											Text = "最新版本：" + ver1.ToString(),
											TextColor = Color.FromHex("#363636"),
											FontSize = 13,
											LineBreakMode = LineBreakMode.WordWrap
										};
										stack_versionData.Children.Add(lbl_Detail); 
									for (int i = 0; i < arrStr.Length; i++)
									{
										Label lbl_DetailItem = new Label()
										{
											Text = arrStr[i],
											TextColor = Color.FromHex("#363636"),
											FontSize = 13,
											LineBreakMode = LineBreakMode.WordWrap
										};
										stack_versionData.Children.Add(lbl_DetailItem);
									}
								}
							}
							else
							{
								Label lbl_Detail = new Label()
								{
									Text = str["Detail"].ToString(),
									TextColor = Color.FromHex("#363636"),
									FontSize = 12,
									LineBreakMode = LineBreakMode.WordWrap
								};
								stack_versionData.Children.Add(lbl_Detail);
							}
							// Once the text is "立即更新", later clicks take the download branch
							// instead of repeating the check.
							btn_Version.Text = "立即更新";
							btn_Version.BackgroundColor = Color.FromHex("#ea4c50");
						});
					}
				};
				am.Cancel += delegate (object tages, string eee)
				{
							ihud.Show_Toast("对不起，查询有误，请稍后重试");
				};

				NetHelper.GetStringByUrl(url, am);
			}
			else
			{
				try
				{
					Device.OpenUri(new Uri(Common.wfxDomain+ "APPDownloadNew.aspx"));
				}
				catch (Exception ex)
				{
					Device.BeginInvokeOnMainThread(delegate
					{
						ihud.Show_Toast("升级错误" + ex.Message);
					});
				}
			}
		}

		private void Tgr_Tapped(object sender, EventArgs e)
		{
			if (sender.Equals(img_Close))
			{
				ViewHelper.ClosePage();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			try
			{
				// Any failure here is swallowed, so the page still shows even without a version.
				this.SetHeight();
				lbl_Version.Text = "版本号：" + versiond.GetVersionData();
				version = versiond.GetVersionData();
			}
			catch
			{
			}
		}

		private void SetHeight()
		{
			Label lbl = new Label();
			// The page's binding context carries a height derived from the screen width.
			lbl.HeightRequest = App.ScreenWidth * 3.04;
			this.BindingContext = lbl;
		}
	}
}
