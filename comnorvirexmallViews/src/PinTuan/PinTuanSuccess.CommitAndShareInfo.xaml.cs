/*
 * Fills a group-buy result page in one of two ways. The id constructor loads the success summary
 * for that id through MallService.GetPintuanCommit, and the other constructor loads the failure
 * summary through MallService.GetpintuanShareInfo. Both fetch methods copy the same PinTuanCommit
 * fields into the XAML labels. They then read a JSON list of PersonalShare items from
 * App.Setting_Storage and, on the main thread, build one tappable product card per item inside
 * productGrid; tapping a card opens the details page for that item's id. On a successful response
 * each method ends by hiding the loading stack.
 */
using Newtonsoft.Json;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PinTuan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinTuanSuccess : ContentPage
    {
        /// <summary>
        /// Statistics service from DependencyService; each constructor logs a load event named
        /// after this type.
        /// </summary>
        iStatistical iStatistical = DependencyService.Get<iStatistical>();

        #region 拼团成功
        public PinTuanSuccess(string id)
        {
            InitializeComponent();
            // The event name is the type name plus a suffix, so the success and failure
            // constructors log under different names.
            iStatistical.Event(GetType().Name + "_加载", GetType().Name, "加载");
            // Pushes the loader down by a fifth of screen width, which is 75 units on a 375-wide
            // screen.
            Stack_Loading.PaddingTop = App.ScreenWidth * 0.2f;
            GetPintuanCommit(id);
        }
        #endregion
        #region 拼团开团失败

        /// <summary>
        /// Failure-case constructor: it shows the loader and the spinner, then queues the fetch.
        /// </summary>
        public PinTuanSuccess(bool kt = false)
        {
            InitializeComponent();
            iStatistical.Event(GetType().Name + "_拼团失败_加载", GetType().Name, "加载");
            // Loader height is 0.24 of screen width with a minimum of 0.12, for example 90 and 45
            // at width 375.
            Stack_Loading.HeightRequest = App.ScreenWidth * 0.24;
            Stack_Loading.MinimumHeightRequest = App.ScreenWidth * 0.12;
            Stack_Loading.IsLoading = true;
            Stack_Loading.IsVisible = true;
            // Shown here and hidden at the end of GetpintuanShareInfo, which calls Hide whether or
            // not the request succeeds.
            SpinnerHelper.Show();
            // Queues the fetch on the main thread, so it starts after the constructor returns;
            // because it is an async void call, its errors do not reach this constructor.
            Device.BeginInvokeOnMainThread(() => {
                GetpintuanShareInfo();
            });
        }
        #endregion 
        #region  成功拼团时 展示的信息
        private async void GetPintuanCommit(string id)
        {
            // While the request runs, bindings in the XAML resolve against an empty Label.
            BindingContext = new Label();

            var result = await MallService.GetPintuanCommit(id);
            // On failure, control skips to the end of the method, where the loader is hidden and
            // the spinner closed without touching any label.
            if (result.success)
            {
                PinTuanCommit pintuanCommit = result.result;
                lbl_Title.Text = pintuanCommit.pintuanCommitTitle;
                // The server text is passed as the format string with no arguments, so any braces
                // in it are read as format items; the three span texts below are set the same way.
                lbl_pingtuanyu.Text = string.Format(pintuanCommit.pintuanSurplusMessage);
                lbl_pintuanh.Text = string.Format("{0}商品", pintuanCommit.pintuanOrderMessage);
                // pintuanSurplusTheGroup decides which of two elements shows: a value of 1 shows
                // img_fengxian, and any other value shows lbl_pintaunzt, so exactly one of them is
                // visible.
                img_fengxian.IsVisible = pintuanCommit.pintuanSurplusTheGroup == 1;
                lbl_pintaunzt.IsVisible = pintuanCommit.pintuanSurplusTheGroup != 1;
                lbl_Number.Text = pintuanCommit.pintuanNumberWrien;
                lbl_time.Text = pintuanCommit.pintuanOrderTime;
                lbl_text.Text = string.Format("{0}", pintuanCommit.pintuanSuccessfulBecause);
                lbl_weipincheng.Text = string.Format("您已{0}", pintuanCommit.pintuanFailureFigure);
                span_kaituan.Text = string.Format(pintuanCommit.pintuanKtMessages);
                span_chenggong.Text = string.Format(pintuanCommit.pintuanCjClMessages);
                span_shibai.Text = string.Format(pintuanCommit.pintuanShibaiMessages);
                // Image height is 0.398 of screen width, about 149 units at 375; only the success
                // path sets it.
                img_zt.HeightRequest = App.ScreenWidth * 0.398f;
                // The card list comes from local settings under this key, not from the response,
                // so the cards show whatever list was last stored there. TryGetValue leaves
                // _shareInfo null when the key is absent.
                App.Setting_Storage.TryGetValue("pintuanCommitShareInfoList", out string _shareInfo);
                List<PersonalShare> shareInfo = JsonConvert.DeserializeObject<List<PersonalShare>>(_shareInfo);
                // Old cards are cleared first, so calling this method again does not stack
                // duplicate cards.
                productGrid.Children.Clear();
                if (shareInfo != null && shareInfo.Count > 0)
                {
                    #region 动态生成 商品展示
                    // Card building is queued to the main thread as one action that builds every
                    // card in list order.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        for (int i = 0; i < shareInfo.Count; i++)
                        {
                            // Each item gets its own one-row Grid with four star columns sized
                            // 1:3:1:2 and 10 units between them. At 700 wide, 30 goes to spacing
                            // and the remaining 670 splits into about 96, 287, 96 and 191.
                            Grid grid_Goods = new Grid
                            {
                                Padding = new Thickness(0, 0, 0, 10),

                                VerticalOptions = LayoutOptions.Fill,
                                ColumnSpacing = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            grid_Goods.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                            // Image has no Padding, so Padding in this initializer is the page's
                            // own. The image therefore asks for 2.2 times the page's left inset,
                            // for example 22 for a left inset of 10.
                            Image img_Goods = new Image
                            {
                                Aspect = Aspect.Fill,
                                WidthRequest = Padding.Left * 2.2

                            };
                            img_Goods.Source = shareInfo[i].shareInfoImage;

                            grid_Goods.Children.Add(img_Goods, 0, 0);
                            //商品名称
                            Label _label = new Label
                            {
                                Text = shareInfo[i].shareInfoTitle,
                                TextColor = Color.FromHex("#333333"),
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            // The name and the price-reference caption share column 1: the name
                            // sits at the top with StartAndExpand, and the caption sits at the
                            // bottom with EndAndExpand.
                            grid_Goods.Children.Add(_label, 1, 0);
                            //价格参考
                            Label _label2 = new Label
                            {
                                Text = "价格参考",
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.FromHex("#666666"),
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            grid_Goods.Children.Add(_label2, 1, 0);
                            //价格
                            Label _label3 = new Label
                            {
                                Text = "¥" + shareInfo[i].shareInfoPrice,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                FontSize = 13,
                                TextColor = Color.FromHex("#fa5840"),
                                HorizontalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            // Column 2 stacks the same way: the price, prefixed with ¥, at the top
                            // and the item's noteString at the bottom.
                            grid_Goods.Children.Add(_label3, 2, 0);
                            //拼团价格
                            Label _label4 = new Label
                            {
                                Text = shareInfo[i].noteString,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.FromHex("#666666"),
                                HorizontalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.NoWrap
                            };

                            grid_Goods.Children.Add(_label4, 2, 0);
                            Frame frame_Details = new Frame
                            {
                                OutlineColor = Color.FromHex("#F3303C"),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(8, 6)
                            };
                            // Only the first card's details frame gets a shadow; every later frame
                            // is flat.
                            if (i == 0)
                            {
                                frame_Details.HasShadow = true;
                            }
                            else
                            {
                                frame_Details.HasShadow = false;
                            }
                            Label _label5 = new Label
                            {
                                Text = "查看详情",
                                TextColor = Color.FromHex("#F3303C")
                            };
                            frame_Details.Content = _label5;
                            grid_Goods.Children.Add(frame_Details, 3, 0);

                            #region 转场手势
                            // All iterations share the single for variable i, so the handler needs
                            // this per-iteration copy. Capturing i directly would read
                            // shareInfo.Count after the loop and index past the end of the list.
                            int index = i;
                            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

                            // The recognizer sits on the whole card grid rather than on the
                            // details frame, and opens PintuanDetailsPage for that item's id.
                            tapGestureRecognizer.Tapped += (s, e) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.OpenPage(new PintuanDetailsPage(shareInfo[index].id), false, false);
                                });

                            };
                            grid_Goods.GestureRecognizers.Add(tapGestureRecognizer);
                            #endregion
                            productGrid.Children.Add(grid_Goods);

                        }


                    });

                    #endregion
                }
                // After a successful response the vipData grid is hidden whatever the list held;
                // the failure path hides it only when the list is empty.
                grid_vipData.IsVisible = false;
                Stack_Loading.IsLoading = false;
                Stack_Loading.IsVisible = false;
                // Because the method returns here, the trailing SpinnerHelper.Hide runs only when
                // the request fails.
                return;
            }
            Stack_Loading.IsLoading = false;
            Stack_Loading.IsVisible = false;
            SpinnerHelper.Hide();
        }
        #endregion
        #region 拼团失败（开团拼团失败）
        /// <summary>
        /// Uses the same field mapping and card building as GetPintuanCommit, but does not reset
        /// BindingContext, set the image height or clear productGrid first.
        /// </summary>
        public async void GetpintuanShareInfo()
        {
            var result = await MallService.GetpintuanShareInfo();
            if (result.success)
            {
                PinTuanCommit pintuanCommit = result.result;
                lbl_Title.Text = pintuanCommit.pintuanCommitTitle;
                lbl_pingtuanyu.Text = string.Format(pintuanCommit.pintuanSurplusMessage);
                lbl_pintuanh.Text = string.Format("{0}商品", pintuanCommit.pintuanOrderMessage);
                img_fengxian.IsVisible = pintuanCommit.pintuanSurplusTheGroup == 1;
                lbl_pintaunzt.IsVisible = pintuanCommit.pintuanSurplusTheGroup != 1;
                lbl_Number.Text = pintuanCommit.pintuanNumberWrien;
                lbl_time.Text = pintuanCommit.pintuanOrderTime;
                lbl_text.Text = string.Format("{0}", pintuanCommit.pintuanSuccessfulBecause);
                lbl_weipincheng.Text = string.Format("您已{0}", pintuanCommit.pintuanFailureFigure);
                span_kaituan.Text = string.Format(pintuanCommit.pintuanKtMessages);
                span_chenggong.Text = string.Format(pintuanCommit.pintuanCjClMessages);
                span_shibai.Text = string.Format(pintuanCommit.pintuanShibaiMessages);

                App.Setting_Storage.TryGetValue("pintuanCommitShareInfoList", out string _shareInfo);
                List<PersonalShare> shareInfo = JsonConvert.DeserializeObject<List<PersonalShare>>(_shareInfo);

                // An empty or missing list hides grid_vipData; a non-empty list leaves it visible
                // and fills productGrid.
                if (shareInfo != null && shareInfo.Count > 0)
                {
                    #region 动态生成 商品展示
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        for (int i = 0; i < shareInfo.Count; i++)
                        {
                            // Same four-column 1:3:1:2 card layout as in GetPintuanCommit.
                            Grid grid_Goods = new Grid
                            {
                                Padding = new Thickness(0, 0, 0, 10),

                                VerticalOptions = LayoutOptions.Fill,
                                ColumnSpacing = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            grid_Goods.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                            grid_Goods.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                            Image img_Goods = new Image
                            {
                                Aspect = Aspect.Fill,
                                WidthRequest = Padding.Left * 2.2

                            };
                            img_Goods.Source = shareInfo[i].shareInfoImage;

                            grid_Goods.Children.Add(img_Goods, 0, 0);
                            //商品名称
                            Label _label = new Label
                            {
                                Text = shareInfo[i].shareInfoTitle,
                                TextColor = Color.FromHex("#333333"),
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            grid_Goods.Children.Add(_label, 1, 0);
                            //价格参考
                            Label _label2 = new Label
                            {
                                Text = "价格参考",
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.FromHex("#666666"),
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            grid_Goods.Children.Add(_label2, 1, 0);
                            //价格
                            Label _label3 = new Label
                            {
                                Text = "¥" + shareInfo[i].shareInfoPrice,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                FontSize = 13,
                                TextColor = Color.FromHex("#fa5840"),
                                HorizontalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.NoWrap
                            };
                            grid_Goods.Children.Add(_label3, 2, 0);
                            //拼团价格
                            Label _label4 = new Label
                            {
                                Text = shareInfo[i].noteString,
                                VerticalOptions = LayoutOptions.EndAndExpand,
                                TextColor = Color.FromHex("#666666"),
                                HorizontalOptions = LayoutOptions.Start,
                                LineBreakMode = LineBreakMode.NoWrap
                            };

                            grid_Goods.Children.Add(_label4, 2, 0);
                            Frame frame_Details = new Frame
                            {
                                OutlineColor = Color.FromHex("#F3303C"),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(8, 6)
                            };
                            if (i == 0)
                            {
                                frame_Details.HasShadow = true;
                            }
                            else
                            {
                                frame_Details.HasShadow = false;
                            }
                            Label _label5 = new Label
                            {
                                Text = "查看详情",
                                TextColor = Color.FromHex("#F3303C")
                            };
                            frame_Details.Content = _label5;
                            grid_Goods.Children.Add(frame_Details, 3, 0);

                            #region 转场手势
                            // Per-iteration copy of i, needed for the tap handler for the same
                            // reason as in GetPintuanCommit.
                            int index = i;
                            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

                            tapGestureRecognizer.Tapped += (s, e) =>
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ViewHelper.OpenPage(new PintuanDetailsPage(shareInfo[index].id), false, false);
                                });

                            };
                            grid_Goods.GestureRecognizers.Add(tapGestureRecognizer);
                            #endregion
                            productGrid.Children.Add(grid_Goods);

                        }


                    });

                    #endregion
                }
                else
                {
                    grid_vipData.IsVisible = false;
                }
                // The loader is hidden only on success; on failure it stays visible, and only the
                // spinner below is closed.
                Stack_Loading.IsLoading = false;
                Stack_Loading.IsVisible = false;


            }
            // Runs on both outcomes, closing the spinner that the failure constructor opened.
            SpinnerHelper.Hide();
        }
        #endregion
    }
}
