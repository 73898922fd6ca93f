/*
 * Shows the tracking history of one shipment as a list. When the page appears, it fills the
 * shipment-number and carrier labels. It then either shows an error or carrier notice and stops,
 * or requests tracking data over HTTP using the carrier code and shipment number. The AsyncMsg
 * completion callback parses the reply, styles each entry and binds the list on the main thread.
 * Every outcome of that callback hides the loading indicator. The three properties must be set
 * before the page is shown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
	public partial class EmsDatePage : ContentPage
	{
		public string ShipmentNumber { set; get; }
		public string LogisticsCompanyCode { set; get; }
		public string PShipmentTypeName { set; get; }
		public EmsDatePage()
		{
			InitializeComponent();
			if (Common.IsIphoneX())
			{
				this.Padding = new Thickness(0, 35, 0, 15);
			}
			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This runs on every appearance, so returning to the page repeats the query.
			loadEmsDetil();
		}
		private void loadEmsDetil()
		{
			lbl_ShopEmsCode.Text = ShipmentNumber;
			lbl_ShopEmsName.Text = PShipmentTypeName;
			// Falls back to the raw carrier code when no display name was supplied.
			if (string.IsNullOrEmpty(PShipmentTypeName))
            {
				this.lbl_ShopEmsName.Text = LogisticsCompanyCode;
            }
			if(string.IsNullOrEmpty(ShipmentNumber))
            {
                this.listView.IsVisible = false;
                this.lbl_Error.IsVisible = true;
                this.lbl_Error.Text = "快递单号获取失败,请稍后重试" ;
                return;
            }
            // This carrier is not queried. A tappable label is shown instead, and
            // TapGestureRecognizer_Tapped opens the carrier's site from it.
            if(LogisticsCompanyCode.Equals("shunfeng"))
            {
                listView.IsVisible = false;
                lbl_Shunfeng.IsVisible = true;
                return;
            }
			Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = true;});
			var url = "http://www.kuaidi100.com/query?type=" + LogisticsCompanyCode + "&postid=" + ShipmentNumber;
			AsyncMsg am = new AsyncMsg();
			am.Completion += (jsonData, jsonEve) =>
			{
                try
                {
                    JObject jsonObject = NetHelper.LoadTryTwo(jsonData.ToString());
                    // A null parse result leaves the list as it was and only hides the loading
                    // indicator.
                    if(jsonObject == null)
                    {
                        Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; });
                        return;
                    }
					// Only the status "200" counts as success. Any other status, or an exception
					// while parsing, shows a single red not-found entry instead.
					if (!String.IsNullOrWhiteSpace(jsonObject["status"].ToString()) && jsonObject["status"].ToString().Equals("200"))
					{
                        List<Ems> EmsList = NetHelper.LoadTry<Ems>(jsonObject, "data");
						// The first entry is red at size 20 with icon_pl.png, and the rest are
						// grey at 16 with icon_pv.png. State is false only on the last entry, so
						// three entries give true, true, false.
						for (int i = 0; i < EmsList.Count; i++)
						{
							if (i == 0)
							{
								EmsList[i].color = Color.Red;
								EmsList[i].pl = "icon_pl.png";
								EmsList[i].Size = 20;
							}
							else
							{
								EmsList[i].color = Color.FromHex("#aaaaaa");
								EmsList[i].Size = 16;
								EmsList[i].pl = "icon_pv.png";
							}
							if (i == EmsList.Count - 1)
							{
								EmsList[i].State = false;
							}
							else
							{
								EmsList[i].State = true;
							}
						}
						Device.BeginInvokeOnMainThread(() => { 
							Stack_Loading.IsVisible = false;
							listView.ItemsSource = EmsList; 
						});
					}
					else {
						Device.BeginInvokeOnMainThread(() => { 
							Stack_Loading.IsVisible = false;
							List<Ems> EmsList = new List<Ems>() { new Ems() { context = "快递单号不存在或已过期", pl = "icon_pl.png", color = Color.Red, Size = 20 } };
							listView.ItemsSource = EmsList;
						});
					}
                }
                catch
                {
					Device.BeginInvokeOnMainThread(() => {
							Stack_Loading.IsVisible = false;
							List<Ems> EmsList = new List<Ems>() { new Ems() { context = "快递单号不存在或已过期", pl = "icon_pl.png", color = Color.Red, Size = 20 } };
							listView.ItemsSource = EmsList;
						});
				}
			};
			// A cancelled request hides the loader without showing any message.
			am.Cancel += (jsonError, jsonMessage) =>
			{
                Stack_Loading.IsVisible = false;
			};
			NetHelper.GetStringByUrl(url, am);

		}
		void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
		{
			// One handler serves both the close icon and the carrier label, which it tells apart
			// by sender.
			if (sender.Equals(img_Close))
			{
				ViewHelper.ClosePage();
			}
            else if (sender.Equals(lbl_Shunfeng))
            {
                try
                {
                    Device.OpenUri(new Uri("http://www.sf-express.com"));
                }
                catch { }
            }
		}


		/// <summary>
		/// Hands the shipment number to the platform's ISaveImage implementation.
		/// </summary>
		void Button_Clicked(object sender, System.EventArgs e)
		{
			DependencyService.Get<ISaveImage>().SaveTest(ShipmentNumber);
		}
	}
}
