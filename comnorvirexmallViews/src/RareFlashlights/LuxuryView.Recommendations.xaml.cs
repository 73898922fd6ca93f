/*
 * Fills parts of the luxury page from the server: one routine requests up to six products for a
 * code name and appends a tappable card for each to a given StackLayout, and the other requests
 * one page of up to four brands and places their logos into a Grid four columns wide. Both build a
 * query URL on Common.appDomain and attach a Completion handler to an AsyncMsg. They then pass
 * both to NetHelper.GetStringByUrl, so the handler runs only once the response arrives, and it
 * parses the "Data" array with NetHelper.LoadTry. Every view change inside the handlers is posted
 * with Device.BeginInvokeOnMainThread. Taps open ProductDetailsPage for a product or
 * LuxuryListPage for a brand.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.RareFlashlights
{
    public partial class LuxuryView : ContentPage
    {
        /// <summary>
        /// 获取推荐商品
        /// </summary>
        private void 获取推荐商品(StackLayout element, string CodeName)
        {
            // The request is always for the first page of six items, with CodeName inserted into
            // the query as given.
            string url = Common.appDomain + "GetluxuryProductListByCode/?" + "CodeName=" + CodeName + "&pageid=1&pagesize=6";
            AsyncMsg Acquisition = new AsyncMsg();
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // One recognizer is shared by every card, and the handler identifies the tapped
            // product from the sender's BindingContext.
            tap.Tapped += delegate (object sender, System.EventArgs e)
            {
                // The cast holds because this recognizer is added only to the v1 StackLayouts,
                // whose BindingContext is set to a Product.
                Product cls = (Product)((StackLayout)sender).BindingContext;
                ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = cls.Guid.ToString(), }, false, false);
            };
            Acquisition.Completion += delegate (object JsonData, string jsonData)
            {
                System.Collections.Generic.List<Product> likeData = NetHelper.LoadTry<Product>(JsonData, "Data");
                // An empty result shows a toast, and the loop below then runs over no items and
                // adds nothing.
                if (likeData.Count < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       ihud.Show_Toast("抱歉数据有误");
                   });
                }
                Device.BeginInvokeOnMainThread(() => //在主线程中执行
                {
                    foreach (Product linke in likeData)
                    {
                        // Member price is ShopPrice reduced by WdgradeCashbackP1 percent and
                        // truncated to an integer. For example, 199 with 15 gives 199 × 0.85 =
                        // 169.15, shown as 169.
                        string DesPrice = ((int)(System.Convert.ToDouble(linke.ShopPrice) * (1 - System.Convert.ToDouble(linke.WdgradeCashbackP1) / 100))).ToString();

                        //创建容器
                        StackLayout stacks = new StackLayout
                        {
                            Spacing = 0,
                            Orientation = StackOrientation.Vertical,
                            Children =
                            {
                                new Label(){Text = "¥"+((int)linke.ShopPrice).ToString(),FontSize = com.norvirex.mall.Controls.Style.TwoFontSize,TextColor = Color.FromHex("#c83015"),VerticalTextAlignment = TextAlignment.Center,HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions = LayoutOptions.StartAndExpand},
                                new StackLayout
                                {
                                    Spacing = 0,
                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Image
                                        {
                                            Source="VIP.png",
                                            HeightRequest=20,
                                            WidthRequest=20,
                                            HorizontalOptions = LayoutOptions.EndAndExpand
                                        },
                                        new Label(){Text = "¥"+DesPrice,FontSize = com.norvirex.mall.Controls.Style.TwoFontSize,TextColor = Color.FromHex("#c83015"),VerticalTextAlignment = TextAlignment.Center,HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions = LayoutOptions.StartAndExpand},
                                    }
                                }
                            },
                        };

                        // Card width and image side are both 36% of the screen width, so every
                        // card is the same size, and BindingContext carries the product to the
                        // shared tap handler.
                        StackLayout v1 = new StackLayout
                        {
                            BindingContext = linke,
                            WidthRequest = App.ScreenWidth * 0.36,
                            Padding = new Thickness(0, 0, 0, 10),
                            Spacing = 0,
                            Children =
                            {
                                new Image
                                {
                                    HeightRequest=App.ScreenWidth*0.36,
                                    WidthRequest=App.ScreenWidth*0.36,
                                    Source=linke.OriginalImage,
                                },
                                new MultiLineLabel(){ Text=linke.Name,LineBreakMode=LineBreakMode.TailTruncation,Lines=1,FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,TextColor=Color.FromHex("#666666"),VerticalTextAlignment = TextAlignment.Center,HorizontalOptions = LayoutOptions.StartAndExpand,VerticalOptions = LayoutOptions.StartAndExpand},
                                stacks
                            },

                        };
                        v1.GestureRecognizers.Add(tap);
                        // Cards are appended after any children that element already holds, and
                        // nothing is cleared first.
                        element.Children.Add(v1);
                    }
                });


            };
            // Starts the request and returns at once, so cards appear only when Completion fires.
            NetHelper.GetStringByUrl(url, Acquisition);
        }

        /// <summary>
        /// 推荐品牌
        /// </summary>
        private void 获取推荐品牌(Grid element, string CodeName, int index, int x, int y, StackLayout stack)
        {
            //跳转页面
            TapGestureRecognizer tap = new TapGestureRecognizer();
            // Reads the code name and brand keywords stored on the tapped logo's ClassId and
            // AutomationId, which lets one handler serve all logos.
            tap.Tapped += delegate (object senders, System.EventArgs e)
            {
                Image image = senders as Image;
                LuxuryListPage lp = new LuxuryListPage
                {
                    bewrite = image.ClassId,
                    BrandName = image.AutomationId,
                };
                ViewHelper.OpenPage(lp, false, false);
            };
            // index selects the page, and each page holds at most four brands, which is one grid
            // row when x starts at 0.
            string url = Common.appDomain + "getLuxuryBrand/?" + "CodeName=" + CodeName + "&pageid=" + index + "&pagesize=4";
            AsyncMsg Acquisition = new AsyncMsg();
            Acquisition.Completion += delegate (object JsonData, string Json)
            {
                System.Collections.Generic.List<LuxuryBrand> likeData = NetHelper.LoadTry<LuxuryBrand>(JsonData, "Data");
                if (likeData.Count > 0)
                {
                    // With fewer than four brands, stack is hidden, but the logos that were
                    // received are still placed below.
                    if (likeData.Count < 4)
                    {
                        Device.BeginInvokeOnMainThread(() => //在主线程中执行
                        {
                            stack.IsVisible = false;
                        });
                    }

                    Device.BeginInvokeOnMainThread(() => //在主线程中执行
                    {
                        foreach (LuxuryBrand add in likeData)
                        {
                            Image gq = new Image
                            {
                                Source = add.Logo,
                                HeightRequest = App.ScreenWidth * 0.2,
                                WidthRequest = App.ScreenWidth * 0.2,
                                Aspect = Aspect.AspectFit,
                                ClassId = CodeName,
                                AutomationId = add.Keywords,
                            };
                            // x and y are this call's own copies of the starting cell. They
                            // advance column by column and wrap to the next row after column 3, so
                            // starting at x=2, y=0, four logos land in (2,0), (3,0), (0,1), (1,1).
                            element.Children.Add(gq, x, y);
                            gq.GestureRecognizers.Add(tap);
                            x++;
                            if (x > 3)
                            {
                                x = 0;
                                y++;
                            }
                        }
                    });

                }
                else
                {
                    // An empty page also hides stack and leaves the grid unchanged.
                    Device.BeginInvokeOnMainThread(() => //在主线程中执行
                    {
                        stack.IsVisible = false;
                    });
                }


            };
            // The call returns immediately, and logo placement happens later in the Completion
            // handler.
            NetHelper.GetStringByUrl(url, Acquisition);
        }
    }
}
