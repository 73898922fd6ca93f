/*
 * Switches a shop detail page between a native details scroll view and a web view of
 * picture-and-text details, and handles close and share taps. Tapping a tab header slides the
 * lbl_ShopLine underline and flips which of Scroll_Details and Web_Detil is visible. A web
 * navigation to a URL containing '#' returns to the native view the same way.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyShopDetil : ContentPage
    {
        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                // Task.WhenAny resumes after the first animation ends, normally the 300 ms
                // underline, so visibility flips while the other two may still be moving.
                await Task.WhenAny<bool>(
                     Scroll_Details.TranslateTo(0, 0, 500),
                       Web_Detil.TranslateTo(0, 0, 600),
                    lbl_ShopLine.TranslateTo(0, 0, 300)
                     );

                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Runs the same switch as WebView_Navigated, so a '#' URL is handled on whichever
            // event fires.
            if (e.Url.Contains("#"))
            {
                IsShowWeb = true;
                await Task.WhenAny<bool>(
                     Scroll_Details.TranslateTo(0, 0, 500),
                       Web_Detil.TranslateTo(0, 0, 600),
                    lbl_ShopLine.TranslateTo(0, 0, 300)
                     );

                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Every tappable view shares this handler, and the branch is chosen by comparing
            // sender with each view.
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // The share panel drops 200 units, the st_black overlay appears, then the panel
                // slides back to 0.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(Stack_ShopDetil))
            {
                // Moves the underline 60 units right, under the second tab, before the web view is
                // shown.
                await lbl_ShopLine.TranslateTo(60, 0, 300);
                Scroll_Details.IsVisible = false;
                Web_Detil.IsVisible = true;
                // When img is empty a placeholder page is loaded; otherwise Source is not changed
                // here.
                if (img.Length <1)
                {
                    Web_Detil.Source = new HtmlWebViewSource
                    {
                        Html = @"<html><body>
                                 <h1>暂无图文详情</h1>
                                   </body></html>"
                    };
                }
                
            }
            else if (sender.Equals(Stack_ShopName))
            {
                IsShowWeb = true;
                await lbl_ShopLine.TranslateTo(0, 0, 300);
                Scroll_Details.IsVisible = true;
                Web_Detil.IsVisible = false;
            }
        }
    }
}
