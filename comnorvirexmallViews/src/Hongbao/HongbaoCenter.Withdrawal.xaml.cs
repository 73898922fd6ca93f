/*
 * Handles the withdrawal side of the red-envelope page. The withdraw button checks the remaining
 * envelope count, today's stored date, the shared member ID and LoginClass.JumpType, then either
 * calls one of two server endpoints or shows a prompt overlay. Both request methods share the
 * tixiang flag as a busy lock and disable Btn_tixiang while a request is pending. Their callbacks
 * parse the reply with NetHelper.LoadTryTwo and pass the result code and message to showHb on the
 * UI thread. The remaining handlers scroll the product list to the top, run the share panel
 * animation and open the VIP page, and isZQ records which button was pressed last.
 */
using System;
using Xamarin.Forms;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json.Linq;


namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongbaoCenter : ContentPage
    {
        /// <summary>
        /// The checks run in order: no envelopes left stops with a toast; a same-day share by the
        /// current member sends the request chosen by JumpType; anything else shows the prompt
        /// overlay.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            // Both flags are cleared first so a withdraw attempt does not carry over share-flow
            // state from Button_Clicked_1; the share branch below may set isTX again.
            isZQ = false;
            LoginClass.isTX = false;
            if (LoginClass.myhaobao.Equals(0))
            {
                this.ihud.Show_Toast("对不起，您的红包已用完");
                return;
            }
            else if (Settings.HongbaoTime.Equals(nowtime.ToString("yyyy/MM/dd")) && Settings.shareID.Equals(LoginClass.Login_MemLoginID))
            {
                // Reached only when Settings.HongbaoTime equals today formatted as yyyy/MM/dd and
                // Settings.shareID is the logged-in member. In that format '/' is the current
                // culture's date separator, so the stored value must be written the same way to
                // match.
                if (LoginClass.JumpType.Equals("tixiang"))
                {
                    loadtixina();
                    return;
                }
                if (LoginClass.JumpType.Equals("202"))
                {
                    loadistixian();
                    return;
                }
                // JumpType matched neither request, so only the prompt overlay is shown.
                Stack_back1.IsVisible = true;
                Stack_prompt.IsVisible = true;
            }
            else 
            {
                // Unless isshare is "否", the prompt becomes a share request: the flow panel hides,
                // the share button and its texts appear, and LoginClass.isTX is set to true.
                if (!Settings.isshare.Equals("否")) 
                {
                    stack_kanliucheng.IsVisible = false;
                    stack_qufengxiang.IsVisible = true;
                    lbl_Message.Text = "请分享到朋友圈后再提现";
                    lbl_qufengxiangtext.Text = "去分享";
                    LoginClass.isTX = true;
                }
                Stack_back1.IsVisible = true;
                Stack_prompt.IsVisible = true;
            }
        }


        /// <summary>
        /// Sends the AddHongBaoShare request for the logged-in member and reports the reply through
        /// showHb.
        /// </summary>
        void loadistixian()
        {
            // tixiang works as a busy lock. While a request is pending, further calls return at
            // once, so repeated taps send only one request.
            if (!tixiang)
            {
                return;
            }
            tixiang = false;
            Btn_tixiang.IsEnabled = false;
            LoginClass.isShare = false;
            string jsonUrl = "{0}AddHongBaoShare/?memloginid={1}";
            // Common.appDomain is placed directly before the path, so it must end with a
            // separator. For member ID 1001, the query ends in memloginid=1001.
            jsonUrl = string.Format(jsonUrl, Common.appDomain, LoginClass.Login_MemLoginID);

            AsyncMsg wc = new AsyncMsg();
            // UI changes and the lock release go through BeginInvokeOnMainThread because
            // Xamarin.Forms views must be updated on the main thread.
            wc.Completion += (object jsonData, string jsonEve) =>
            {
                // A null from LoadTryTwo takes the else path, which shows a failure toast and
                // re-enables the button.
                JObject o = NetHelper.LoadTryTwo(jsonData.ToString());
                if (o != null)
                {
                    // Results 200, 202, 400 and 500 are handled identically: showHb gets the code
                    // and message and the lock is released, but Btn_tixiang stays disabled.
                    if (o["result"].ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("202"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("400"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("500"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("提现失败");
                        tixiang = true;
                        Btn_tixiang.IsEnabled = true;
                    });
                }
            };
            // On cancellation the lock is released and the button is re-enabled so the user can
            // try again.
            wc.Cancel += (jsonError, jsonMessage) =>
            {
                tixiang = true;
                Btn_tixiang.IsEnabled = true;
            };
            NetHelper.GetStringByUrl(jsonUrl, wc);
        }
 
        /// <summary>
        /// Follows the same flow as loadistixian but calls AddHongBaoCash, and its Cancel handler
        /// also moves to the main thread before touching the button.
        /// </summary>
        void loadtixina()
        {
            if (!tixiang)
            {
                return;
            }
            tixiang = false;
            Btn_tixiang.IsEnabled = false;
            LoginClass.isShare = false;
            string jsonUrl = "{0}AddHongBaoCash/?memloginid={1}";
            jsonUrl = string.Format(jsonUrl, Common.appDomain, LoginClass.Login_MemLoginID);

            AsyncMsg wc = new AsyncMsg();
            wc.Completion += (object jsonData, string jsonEve) =>
            {
                JObject o = NetHelper.LoadTryTwo(jsonData.ToString());
                if (o != null)
                {
                    if (o["result"].ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("202"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("400"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                    else if (o["result"].ToString().Equals("500"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            showHb(o["result"].ToString(), o["Message"].ToString());
                            tixiang = true;
                        });
                    }
                }  
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ihud.Show_Toast("提现失败");
                        tixiang = true;
                        Btn_tixiang.IsEnabled = true;
                    });
                }
            };
            wc.Cancel += (jsonError, jsonMessage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    tixiang = true;
                    Btn_tixiang.IsEnabled = true;
                });
            };
            NetHelper.GetStringByUrl(jsonUrl, wc);
        }


        void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            // The list scrolls only when it has more than six items. With seven, it scrolls with
            // animation to ShopData[0]. With six or fewer nothing happens, which also avoids
            // indexing an empty list.
            if (ShopData.Count > 6)
            {
                list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
            }
        }



        async void Button_Clicked_1(object sender, EventArgs e)
        {
            // isZQ is set to true here and to false in Button_Clicked, so it records which of the
            // two buttons was pressed last.
            isZQ = true;
            LoginClass.isTX = false;
            // Each TranslateTo is awaited so the steps run in order: the panel slides down 200
            // units over 250 ms, the dark backdrop appears, the panel slides back to its layout
            // position, and then it is made visible.
            await st_fenxiang.TranslateTo(0, 200, 250, null);
            st_black.IsVisible = true;
            await st_fenxiang.TranslateTo(0, 0, 250, null);
            st_fenxiang.IsVisible = true;
        }


        void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new PersonalCenter.VipContenPage(), false, false);
        }
    }
}
