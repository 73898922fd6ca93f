/*
 * Shows the result of a scan: with network available, a result matching an http or https URL
 * pattern is loaded into a WebView and anything else is shown as text, while without network a
 * no-network panel replaces the content. The caller sets Result before the page appears, because
 * OnAppearing reads it on every appearance.
 */
using com.norvirex.mall.Helpers;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    /// <summary>
    /// 扫描结果页面
    /// </summary>
    public partial class ScanResultPage : ContentPage
    {
        /// <summary>
        /// 扫描的结果
        /// </summary>
        public string Result = string.Empty;

        /// <summary>
        /// 关闭按钮的点击事件
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// 扫描结果页面
        /// </summary>
        public ScanResultPage()
        {
            InitializeComponent();
            // When Common.IsIphoneX is true, 35 units of top padding and 15 of bottom padding are
            // added.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            //关闭按钮
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            //网址加载
            Web_ScanUrl.Navigated += Web_ScanUrl_Navigated;
        }

        /// <summary>
        /// 网页加载
        /// </summary>
        void Web_ScanUrl_Navigated(object sender, WebNavigatedEventArgs e)
        {
            var url = e.Url;

        }

        /// <summary>
        /// 关闭按钮的点击事件
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            // Close just pops this page.
            ViewHelper.ClosePage();
        }

        /// <summary>
        /// Runs on each appearance, so visibility is recomputed from Result and the network state
        /// every time.
        /// </summary>
        protected override void OnAppearing()
        {
            lbl_Title.Text = "扫描结果";

            //判断网络是否可用
            if (Common.isNetwork())
            {
                try
                {
                    // The scan panel and the no-network panel are mutually exclusive; each branch
                    // sets both.
                    Stack_Scan.IsVisible = true;
                    Stack_NoNetwork.IsVisible = false;
                    //字符串表达式
                    string pat = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";

                    //判断扫描结果
                    if (Regex.IsMatch(Result, pat))
                    {
                        // The pattern needs http or https, a host of word or hyphen labels with at
                        // least one dot, and optionally a path made of word characters and a few
                        // punctuation marks; a host without a dot fails and is shown as text.
                        Stack_ScannResult.IsVisible = false;
                        // Assigning the string to Source makes the WebView load it.
                        Web_ScanUrl.Source = Result;

                    }
                    else
                    {
                        // Not a URL: hide the WebView and show the raw scanned text.
                        Web_ScanUrl.IsVisible = false;
                        Stack_ScannResult.IsVisible = true;
                        lbl_ScannResult.Text = "已扫描的内容是：" + Result;
                    }
                }
                catch (Exception e)
                {

                }
            }
            else
            {
                // No network: only the no-network panel is shown.
                Stack_Scan.IsVisible = false;
                Stack_NoNetwork.IsVisible = true;
            }
        }
    }
}
