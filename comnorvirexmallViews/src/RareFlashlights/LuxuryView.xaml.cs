/*
 * Builds a luxury-category page that, on first appearance, requests an image list from the app
 * domain's ShopGGlist/50 endpoint and turns it into a four-column grid of icons plus up to eight
 * content sections. Each of the first eight list entries fills section N: its bewrite text goes
 * into lbl_N, 获取推荐商品 and 获取推荐品牌 are called for that section, and Stack_N is made visible. One
 * shared TapGestureRecognizer serves the close icon and every section's brand and list controls,
 * and Tap_Tapped tells them apart by sender. Tapping an icon scrolls Scro_Data to its section, and
 * per-section counters persist between calls so repeated brand taps pass advancing values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.RareFlashlights
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LuxuryView : ContentPage
    {
        /// <summary>
        /// Single recognizer attached to all seventeen tappable views in the constructor, so
        /// Tap_Tapped must branch on sender to know which one fired.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        Services.iHUD ihud = DependencyService.Get<Services.iHUD>();
        /// <summary>
        /// Guards OnAppearing so the network load and grid construction happen once. OnAppearing
        /// runs again whenever this page is shown anew, such as after returning from a
        /// LuxuryListPage, and without the flag a second icon grid would be appended to
        /// Grid_Navigation.
        /// </summary>
        bool 是否第一次加载 = true;
        /// <summary>
        /// Per-section counters handed to 获取推荐品牌 for sections 1 to 8. They are passed by value and
        /// incremented by the caller after each call, so section 1 first receives i1 = 1, y1 = 0,
        /// and its next brand tap receives 2 and 1.
        /// </summary>
        int i1 = 1, i2 = 1, i3 = 1, i4 = 1, i5 = 1, i6 = 1, i7 = 1, i8 = 1;
        int x1, x2, x3, x4, x5, x6, x7, x8;
        /// <summary>
        /// The y counters start at the default 0 and rise in step with the i counters, so each y
        /// stays exactly one less than its matching i.
        /// </summary>
        int y1, y2, y3, y4, y5, y6, y7, y8;
        public LuxuryView()
        {
            InitializeComponent();
            // iPhone X style screens get 35 units of top and 15 of bottom padding, since the page
            // also hides its navigation bar below.
            if (Helpers.Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            Stack_Brand1.GestureRecognizers.Add(tap);
            Stack_Brand2.GestureRecognizers.Add(tap);
            Stack_Brand3.GestureRecognizers.Add(tap);
            Stack_Brand4.GestureRecognizers.Add(tap);
            Stack_Brand5.GestureRecognizers.Add(tap);
            Stack_Brand6.GestureRecognizers.Add(tap);
            Stack_Brand7.GestureRecognizers.Add(tap);
            Stack_Brand8.GestureRecognizers.Add(tap);


            // The St_N views open the list page for section N, while the Stack_Brand views above
            // request more brands for the same section.
            St_1.GestureRecognizers.Add(tap);
            St_2.GestureRecognizers.Add(tap);
            St_3.GestureRecognizers.Add(tap);
            St_4.GestureRecognizers.Add(tap);
            St_5.GestureRecognizers.Add(tap);
            St_6.GestureRecognizers.Add(tap);
            St_7.GestureRecognizers.Add(tap);
            St_8.GestureRecognizers.Add(tap);
        }
        /// <summary>
        /// Dispatches taps by comparing sender against each known view in turn, and a sender
        /// matching none of them does nothing. Brand and list taps read lbl_N.Text, which 获取导航
        /// fills from the server, so before that data arrives they use whatever text the labels
        /// already hold.
        /// </summary>
        void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                Helpers.ViewHelper.ClosePage();
            }
            else if (sender.Equals(Stack_Brand1))
            {
                // Counters are incremented here because they are passed by value. The call sees
                // the pre-increment values, and the next tap sees the advanced ones.
                获取推荐品牌(Grid_Brand1, lbl_1.Text, i1, x1, y1, Stack_Brand1);
                i1++; y1++;
            }
            else if (sender.Equals(Stack_Brand2))
            {
                获取推荐品牌(Grid_Brand2, lbl_2.Text, i2, x2, y2, Stack_Brand2);
                i2++; y2++;
            }
            else if (sender.Equals(Stack_Brand3))
            {
                获取推荐品牌(Grid_Brand3, lbl_3.Text, i3, x3, y3, Stack_Brand3);
                i3++; y3++;
            }
            else if (sender.Equals(Stack_Brand4))
            {
                获取推荐品牌(Grid_Brand4, lbl_4.Text, i4, x4, y4, Stack_Brand4);
                i4++; y4++;
            }
            else if (sender.Equals(Stack_Brand5))
            {
                获取推荐品牌(Grid_Brand5, lbl_5.Text, i5, x5, y5, Stack_Brand5);
                i5++; y5++;
            }
            else if (sender.Equals(Stack_Brand6))
            {
                获取推荐品牌(Grid_Brand6, lbl_6.Text, i6, x6, y6, Stack_Brand6);
                i6++; y6++;
            }
            else if (sender.Equals(Stack_Brand7))
            {
                获取推荐品牌(Grid_Brand7, lbl_7.Text, i7, x7, y7, Stack_Brand7);
                i7++; y7++;
            }
            else if (sender.Equals(Stack_Brand8))
            {
                获取推荐品牌(Grid_Brand8, lbl_8.Text, i8, x8, y8, Stack_Brand8);
                i8++; y8++;
            }

            else if (sender.Equals(St_1))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_1.Text }, false, false);
            else if (sender.Equals(St_2))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_2.Text }, false, false);
            else if (sender.Equals(St_3))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_3.Text }, false, false);
            else if (sender.Equals(St_4))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_4.Text }, false, false);
            else if (sender.Equals(St_5))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_5.Text }, false, false);
            else if (sender.Equals(St_6))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_6.Text }, false, false);
            else if (sender.Equals(St_7))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_7.Text }, false, false);
            else if (sender.Equals(St_8))
                Helpers.ViewHelper.OpenPage(new LuxuryListPage { bewrite = lbl_8.Text }, false, false);
        }

        /// <summary>
        /// Runs the one-time setup only on the first appearance; later appearances just call the
        /// base implementation.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (是否第一次加载)
            {
                是否第一次加载 = false;
                // The label is never added to a layout and only carries screen-width-derived sizes
                // as the page's BindingContext. With ScreenWidth 375, HeightRequest is 266.25,
                // WidthRequest 285 and FontSize 355.
                Label lbl = new Label();
                lbl.HeightRequest = App.ScreenWidth * 0.71;
                lbl.WidthRequest = App.ScreenWidth * 0.76;
                lbl.MinimumHeightRequest = App.ScreenWidth * 0.2;
                lbl.MinimumWidthRequest = App.ScreenWidth * 0.21;
                lbl.FontSize = App.ScreenWidth - 20;
                BindingContext = lbl;

                获取导航();
            }
        }

        /// <summary>
        /// Starts an asynchronous GET for the navigation list and builds the page inside the
        /// Completion callback, so the method returns before any data arrives.
        /// </summary>
        void 获取导航()
        {
            var Url = Helpers.Common.appDomain + "ShopGGlist/50";
            var msg = new Helpers.AsyncMsg();
            msg.Completion += (JsonData, Json) =>
            {
                // Parses the ImageList member of the response into ADimg items. An empty result
                // shows an error toast and leaves the page without an icon grid or filled
                // sections.
                var List = Helpers.NetHelper.LoadTry<Models.ADimg>(JsonData, "ImageList");
                if (List.Count < 1)
                {
                    // The toast and all view changes are posted through BeginInvokeOnMainThread,
                    // because Xamarin.Forms views must be touched on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起，数据错误");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // One recognizer is shared by every icon. The handler recovers the icon's
                        // list index from AnchorX, which the loop below sets to that index, and
                        // scrolls to the matching Stack_N; indexes above 7 match no branch.
                        TapGestureRecognizer t = new TapGestureRecognizer();
                        t.Tapped += (sender, e) =>
                        {
                            Image im = sender as Image;
                            if (im.AnchorX.Equals(0))
                                Scro_Data.ScrollToAsync(Stack_1, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(1))
                                Scro_Data.ScrollToAsync(Stack_2, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(2))
                                Scro_Data.ScrollToAsync(Stack_3, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(3))
                                Scro_Data.ScrollToAsync(Stack_4, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(4))
                                Scro_Data.ScrollToAsync(Stack_5, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(5))
                                Scro_Data.ScrollToAsync(Stack_6, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(6))
                                Scro_Data.ScrollToAsync(Stack_7, ScrollToPosition.Start, true);
                            else if (im.AnchorX.Equals(7))
                                Scro_Data.ScrollToAsync(Stack_8, ScrollToPosition.Start, true);
                        };
                        // q is the grid column and w the grid row, and q wraps to 0 after column
                        // 3, giving four icons per row. For example, the entry at index 5 lands in
                        // column 1, row 1.
                        int q = 0;
                        int w = 0;
                        Grid grid = new Grid { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.FillAndExpand };
                        for (int i = 0; i < List.Count; i++)
                        {
                            Image img = new Image { Source = List[i].Value, Aspect = Aspect.AspectFit };
                            img.HeightRequest = App.ScreenWidth * 0.2;
                            img.WidthRequest = App.ScreenWidth * 0.2;
                            img.AnchorX = i;
                            img.HorizontalOptions = LayoutOptions.Fill;
                            img.GestureRecognizers.Add(t);
                            grid.Children.Add(img, q, w);
                            q++;
                            if (q > 3)
                            {
                                q = 0;
                                w++;
                            }
                            // Only the first eight entries fill a content section; later entries
                            // still get an icon, but tapping it scrolls nowhere.
                            if (i == 0)
                            {
                                lbl_1.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop1, List[i].bewrite);
                                获取推荐品牌(Grid_Brand1, List[i].bewrite, i1, x1, y1, Stack_Brand1);
                                i1++; y1++;
                                // Each section is made visible only after its label is set and its
                                // content has been requested.
                                Stack_1.IsVisible = true;
                            }
                            else if (i == 1)
                            {
                                lbl_2.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop2, List[i].bewrite);
                                获取推荐品牌(Grid_Brand2, List[i].bewrite, i2, x2, y2, Stack_Brand2);
                                i2++; y2++;
                                Stack_2.IsVisible = true;
                            }
                            else if (i == 2)
                            {
                                lbl_3.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop3, List[i].bewrite);
                                获取推荐品牌(Grid_Brand3, List[i].bewrite, i3, x3, y3, Stack_Brand3);
                                i3++; y3++;
                                Stack_3.IsVisible = true;
                            }
                            else if (i == 3)
                            {
                                lbl_4.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop4, List[i].bewrite);
                                获取推荐品牌(Grid_Brand4, List[i].bewrite, i4, x4, y4, Stack_Brand4);
                                i4++; y4++;
                                Stack_4.IsVisible = true;
                            }
                            else if (i == 4)
                            {
                                lbl_5.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop5, List[i].bewrite);
                                获取推荐品牌(Grid_Brand5, List[i].bewrite, i5, x5, y5, Stack_Brand5);
                                i5++; y5++;
                                Stack_5.IsVisible = true;
                            }
                            else if (i == 5)
                            {
                                lbl_6.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop6, List[i].bewrite);
                                获取推荐品牌(Grid_Brand6, List[i].bewrite, i6, x6, y6, Stack_Brand6);
                                i6++; y6++;
                                Stack_6.IsVisible = true;
                            }
                            else if (i == 6)
                            {
                                lbl_7.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop7, List[i].bewrite);
                                获取推荐品牌(Grid_Brand7, List[i].bewrite, i7, x7, y7, Stack_Brand7);
                                i7++; y7++;
                                Stack_7.IsVisible = true;
                            }
                            else if (i == 7)
                            {
                                lbl_8.Text = List[i].bewrite;
                                获取推荐商品(Stack_Shop8, List[i].bewrite);
                                获取推荐品牌(Grid_Brand8, List[i].bewrite, i8, x8, y8, Stack_Brand8);
                                i8++; y8++;
                                Stack_8.IsVisible = true;
                            }
                        }
                        // The finished icon grid is attached in one step, after every entry has
                        // been placed.
                        Grid_Navigation.Children.Add(grid);
                    });
                }
            };
            // Completion is subscribed first, so the handler is in place before the request
            // starts.
            Helpers.NetHelper.GetStringByUrl(Url, msg);
        }
    }
}
