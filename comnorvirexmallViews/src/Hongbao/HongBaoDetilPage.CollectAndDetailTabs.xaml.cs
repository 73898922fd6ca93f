/*
 * Handles three parts of the red-packet product detail page: the favourite button, turning a
 * comma-separated image list into carousel items, and switching between the native detail scroll
 * view and the rich-text web view. The iscCollect field works as a ready flag: it is false while a
 * favourite request is in flight and is set back to true on every completion or cancel path. The
 * IsShowWeb field is a one-shot latch. Reaching the bottom of the scroll view may open the web
 * view once, and a tab tap or a web navigation whose URL contains "#" arms it again.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zoo = com.norvirex.mall.Views.PinTuan.Zoo;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongBaoDetilPage : ContentPage
    {

        public void JoinCollected()
        {
            // A false flag means an earlier favourite request has not returned yet, so the user
            // only gets a toast and no second request is sent.
            if (iscCollect == false)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络较慢请稍后");
                });
                return;
            }
            iscCollect = false;
            AsyncMsg am = new AsyncMsg();
            // Query values are concatenated as they stand. The seller and shop come from the shop
            // fields of LoginClass, and the member comes from the logged-in member ID.
            string mUrl = Common.appDomain + "collect/?productGuid=" + ProductGuid + "&sellLoginid=" + LoginClass.ShopMemLoginID
                + "&shopname=" + LoginClass.ShopName + "&MemLoginID=" + LoginClass.Login_MemLoginID;
            am.Completion += delegate (object senders, string ee)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        JObject mJson = NetHelper.LoadTryTwo(senders.ToString());
                        // Return code "202" is treated as success. The icon and label turn red,
                        // and the flag is released.
                        if (mJson["return"].ToString().Equals("202"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Success("收藏成功");
                                img_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.TextColor = Color.FromHex("#c83015");
                                lbl_Collect.Text = "已收藏";
                                iscCollect = true;
                                // The favourite count is kept as a string. An empty or null value
                                // counts as 0, so the first favourite stores "1".
                                if (string.IsNullOrEmpty(LoginClass.Login_CollectProductCount))
                                {
                                    LoginClass.Login_CollectProductCount = "0";
                                }
                                LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) + 1).ToString();
                            });
                            ihud.Dismiss();
                        }

                        // Code "300" shows an error. Any other code falls through and only
                        // dismisses the HUD.
                        if (mJson["return"].ToString().Equals("300"))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("收藏失败");
                            });
                            iscCollect = true;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();
                        });
                        // Reached for every parsed response, so the button is always usable again.
                        // A parse exception is swallowed before this line and leaves the flag
                        // false.
                        iscCollect = true;
                    }
                    catch { }
                });
            };

            // The cancel path also releases the flag, so a failed request does not lock the
            // button.
            am.Cancel += delegate (object errordata, string error)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("取消失败");
                });
                iscCollect = true;
            };
            NetHelper.GetStringByUrl(mUrl, am);

        }
        /// <summary>
        /// Splits topImage on commas into Zoo items with empty names. It hands both the list and
        /// the original string to am.OnCompletion. For example, "a.jpg,b.jpg" yields two items. An
        /// empty value shows a toast and never calls back.
        /// </summary>
        public void LoadFilpData(AsyncMsg am, string topImage)
        {
            List<Zoo> model = new List<Zoo>();
            if (string.IsNullOrEmpty(topImage))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("商品无主图");
                });
                return;

            }
            string[] mdd = topImage.Split(new char[] { ',' });
            for (int i = 0; i < mdd.Count(); i++)
            {
                var x = mdd[i];
                model.Add(new Zoo { ImageUrl = x, Name = "" });
            }
            if (am != null)
            {
                am.OnCompletion(model, topImage);
            }

        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Moves the share panel 200 units down and back while showing the dark overlay
                // behind it.
                await st_fenxiang.TranslateTo(0, 200);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_ShopDetil))
            {
                // Slides the tab underline to x=60 to mark the image-text tab, then swaps the
                // scroll view for the web view.
                await lbl_ShopLine.TranslateTo(60, 0, 300);
                Scroll_Details.IsVisible = false;
                Web_Detil.IsVisible = true;
                // When img is empty, there is no detail content, so placeholder HTML is loaded
                // instead.
                if (img.Length < 1)
                {
                    HtmlWebViewSource s = new HtmlWebViewSource();
                    s.Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>";
                    Web_Detil.Source = s;
                }
            }
            else if (sender.Equals(Stack_ShopName))
            {
                // Going back to the first tab arms the latch again, so scrolling to the bottom can
                // open the web view later.
                IsShowWeb = true;
                await lbl_ShopLine.TranslateTo(0, 0, 300);
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
        void Scroll_Details_Scrolled(object sender, ScrolledEventArgs e)
        {
            double s = Scroll_Details.ContentSize.Height;
            double h = Scroll_Details.Height;
            if (img.Length != 0)
            {
                // Fires only inside a 20-unit band just above the end of the scroll range. For
                // example, with content 2000 and viewport 800 the maximum offset is 1200, so the
                // band is ScrollY strictly between 1180 and 1200.
                if (e.ScrollY - 20 > s - h - 40 && e.ScrollY - 20 < s - h - 20)
                {
                    if (!IsShowWeb)
                    {
                        return;
                    }
                    // Clearing the latch before the animated switch stops repeated scroll events
                    // in the band from starting it again.
                    IsShowWeb = false;
                    try
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Web_Detil.WidthRequest = App.ScreenWidth;
                            Web_Detil.HeightRequest = App.ScreenHeight;
                            await Scroll_Details.ScrollToAsync(Stack_topShopDetil, ScrollToPosition.MakeVisible, true);
                            // WhenAny continues once the shortest animation ends, which is the 300
                            // ms underline move. The visibility swap therefore happens while the
                            // longer translations are still running.
                            await Task.WhenAny(
                            Scroll_Details.TranslateTo(0, 0, 500),
                            Web_Detil.TranslateTo(0, 0, 600),
                            lbl_ShopLine.TranslateTo(60, 0, 300));
                            Web_Detil.IsVisible = true;
                            Scroll_Details.IsVisible = false;

                        });

                    }
                    catch (Exception ee)
                    {
                        NetHelper.SetLog("* 显示商品详情失败！ ErrMsg:", ee.Message);
                        // Arms the latch again when scheduling the switch throws, so a later
                        // scroll can retry.
                        IsShowWeb = true;
                    }

                }
            }
        }

        async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // A URL containing "#" is taken as the signal to go back. The page re-arms the latch,
            // moves the underline back to x=0 and shows the native scroll view again.
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(
                Scroll_Details.TranslateTo(0, 0, 500),
                Web_Detil.TranslateTo(0, 0, 600),
                lbl_ShopLine.TranslateTo(0, 0, 300));
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }

        /// <summary>
        /// Uses the same "#" check and the same switch back as the Navigated handler, so a URL seen
        /// by both events runs the switch twice.
        /// </summary>
        async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny(
                Scroll_Details.TranslateTo(0, 0, 500),
                Web_Detil.TranslateTo(0, 0, 600),
                lbl_ShopLine.TranslateTo(0, 0, 300));
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
    }
}
