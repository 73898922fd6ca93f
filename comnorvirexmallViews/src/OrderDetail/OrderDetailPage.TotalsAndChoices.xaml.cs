/*
 * Computes the order total from the cart lines, switches delivery and payment choices, and submits
 * the order. ShopSum adds each line's BuySum into camounta and its per-unit SuiFei times BuyNumber
 * into SuiFei. It then derives cAmount from those values plus totalExpress, minus totalDownMoney,
 * Vouchermoeny and 免运费. Tap_Tapped recomputes the shown total when delivery changes, using
 * camounta and totalExpress when shopp has lines, and oamounta and oExpress otherwise.
 * Btn_Submit_Clicked binds an ID number first when St_IDCard is visible and calls SubmitOrder only
 * on a "200" result.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
	public partial class OrderDetailPage : ContentPage
	{
		//总商品价格
		void ShopSum()
		{
			// Both accumulators start at zero, so an empty shopp gives a tax of 0 and camounta 0.
			decimal? _suiFei = 0, _Aamount = decimal.Zero;
			foreach (var item in shopp)
			{
				_Aamount += item.BuySum;

				if (string.IsNullOrEmpty(item.SuiFei))
				{
					// Blank tax text is set to "0" on the item itself, so it adds nothing; a
					// SuiFei of "5" with BuyNumber 3 adds 15.
					item.SuiFei = "0";
				}
				if (!string.IsNullOrEmpty(item.SuiFei))
				{
					try
					{
						// Non-numeric tax text throws here; the catch shows a toast, skips that
						// line's tax and the loop goes on.
						_suiFei += Convert.ToDecimal(item.SuiFei) * item.BuyNumber;
					}
					catch 
					{
                        //避免税费计算错误时app崩溃
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("税费错误");
                        });
                    }
				}
			}
			SuiFei = _suiFei;

			camounta= _Aamount;
			// Example: 100 + 10 express - 5 discount - 20 voucher + 15 tax - 10 免运费 = 90.
			cAmount = camounta
					+ totalExpress - totalDownMoney - Vouchermoeny + SuiFei
					- 免运费;

			// The tax row is only ever shown here, never hidden.
			if (SuiFei > 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					stack_suifei.IsVisible = true;
					lbl_suifei.Text = "¥" + SuiFei.ToString();
				});
			}
			Device.BeginInvokeOnMainThread(() =>
			{
				lbl_sum.Text = cAmount.ToString();
			});
		}

		void Tap_Tapped(object sender, EventArgs e)
		{
			// The delivery and payment checks are separate chains, so both run on every tap.
			if (sender.Equals(Stack_Ems))
			{

				if (!ExpressFlag)
				{

					Device.BeginInvokeOnMainThread(() =>
					{
						ExpressFlag = true; SinceFlag = false;
						img_Ems.TextColor = Color.FromHex("#e94e46"); img_zt.TextColor = Color.FromHex("#e4e4e4");

						lbl_EmsMomoney.IsVisible = true;
						if (shopp.Count > 0)
						{
							GetEmsMoneny();
							// Same formula as cAmount, but the result is only shown, not stored
							// back.
							lbl_sum.Text = (camounta + totalExpress - totalDownMoney - Vouchermoeny + SuiFei
							   - 免运费).ToString();
						}

						else
						{
							DeilEmsMoneny();
							oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei
					- 免运费;
							lbl_sum.Text = oAmount.ToString();
						}

					});
				}
			}

			else if (sender.Equals(Stack_zt))
			{

				if (!SinceFlag)
				{

					img_Ems.TextColor = Color.FromHex("#e4e4e4"); img_zt.TextColor = Color.FromHex("#e94e46");
					ExpressFlag = false; SinceFlag = true;
					lbl_EmsMomoney.IsVisible = false;
					if (shopp.Count > 0)
					{
						// Pickup zeroes shipping and leaves 免运费 out of the sum.
						totalExpress = 0;
						lbl_sum.Text = (camounta - totalDownMoney - Vouchermoeny + SuiFei).ToString();
					}

					else
					{
						oExpress = decimal.Zero;
						oAmount = oamounta - oDownMoney - Vouchermoeny + SuiFei;
						lbl_sum.Text = oAmount.ToString();
					}
				}
			}

			if (sender.Equals(Stack_ye))
			{
				img_ye.TextColor = Color.FromHex("#e94e46");
				img_wx.TextColor = Color.FromHex("#e4e4e4");
				img_zfb.TextColor = Color.FromHex("#e4e4e4");
				BalanceFlag = true; WeChatFlag = false;
			}
			else if (sender.Equals(Stack_wx))
			{
				img_ye.TextColor = Color.FromHex("#e4e4e4");
				img_wx.TextColor = Color.FromHex("#e94e46");
				img_zfb.TextColor = Color.FromHex("#e4e4e4");
				BalanceFlag = false; WeChatFlag = true;
			}
			else if (sender.Equals(Stack_zfb))
			{
				img_ye.TextColor = Color.FromHex("#e4e4e4");
				img_wx.TextColor = Color.FromHex("#e4e4e4");
				img_zfb.TextColor = Color.FromHex("#e94e46");
				// Both flags false marks this third payment choice.
				BalanceFlag = false; WeChatFlag = false;
			}

			if (sender.Equals(stack_Favorable))
			{
				// The voucher popup opens only when the label does not show the no-voucher text.
				if (!lbl_Favorable.Text.Equals("暂无优惠券"))
				{
					st_black.IsVisible = true; st_Voucher.IsVisible = true; list_Voucher.IsVisible = true;
				}
			}
		}
		private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection keeps no row highlighted.
			listView.SelectedItem = null;
		}
		/// <summary>
		/// 点击提交链接连接类
		/// </summary>
		void Btn_Submit_Clicked(object sender, EventArgs e)
		{
			// Disabled first so repeat taps can't submit twice while the request runs; each
			// failure path below re-enables it.
			btn_Submit.IsEnabled = false;
			if (St_IDCard.IsVisible)
			{
				if(string.IsNullOrWhiteSpace(lbl_IDCard.Text.ToString()))
                {
                    //避免提交订单日本地址时检查身份证号为空异常
				    Device.BeginInvokeOnMainThread(() => 
                    {
                        ihud.Show_Toast("请先输入身份证号和地址，才能提交订单");
                        btn_Submit.IsEnabled = true;
                    });
                    return;
                }
              
				AsyncMsg _p = new AsyncMsg();
				// Only the ID number is escaped; the login id is appended as is.
				string _url = Common.appDomain + "IDCardBind/?" + "memloginid=" + LoginClass.Login_MemLoginID + "&" +
				"IDCard=" + Uri.EscapeDataString(lbl_IDCard.Text);
				_p.Completion += (senders, ee) =>
				{
					try
					{
						JObject json = NetHelper.LoadTryTwo(senders.ToString());
						// Only "200" goes on to SubmitOrder; "400", any other result or a parse
						// error shows an error instead.
						if (json["result"].ToString() == "200")
						{
							SubmitOrder();
						}
						else if (json["result"].ToString() == "400")
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								ihud.Show_Error("绑定失败");
								btn_Submit.IsEnabled = true;
							});
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								ihud.Show_Error("绑定异常");
								btn_Submit.IsEnabled = true;
							});

						}
					}
					catch
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ihud.Show_Error("绑定异常");
							btn_Submit.IsEnabled = true;
						});
					}
				};
				NetHelper.GetStringByUrl(_url, _p);
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Without the ID row, leftover ID text is cleared before submitting.
					lbl_IDCard.Text = string.Empty;
				});
				SubmitOrder();
			}
		}
	}

}
