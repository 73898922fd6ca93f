/*
 * Loads the user's joined group-buy teams ("我参加的团") one page of ten at a time from the server. It
 * builds a card for each team in code and appends it to the Stack_CanjiaData panel. Event handlers
 * swap the large image for a tapped thumbnail or open a detail page. Scrolling near the bottom of
 * Scro_Data asks whichever of the three list panels is visible for its next page. The 防止多次加载 flag
 * allows only one joined-teams request in flight, and canyudetuan holds the next page number to
 * fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Newtonsoft.Json.Linq;

using Newtonsoft.Json;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using AsNum.XFControls;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanListPage : ContentPage
    {
        /// <summary>
        /// Fetches the page numbered canyudetuan and renders it. The 防止多次加载 flag is cleared before
        /// the request and set again in every completion path, so calls made while a request is
        /// pending do nothing. An empty or failed page leaves canyudetuan unchanged, so the next
        /// scroll asks for the same page again.
        /// </summary>
        private void 我参加的团()
        {
            if (防止多次加载 == true)
            {
                // The flag is cleared here on the calling thread, but every path sets it back on
                // the main thread, so the next load can only start after that UI update has been
                // queued.
                防止多次加载 = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    img_Noshop.IsVisible = false;
                    Stack_Loading.IsVisible = true;
                });
                // The page size of 10 here must match the data.Count < 10 end-of-list test below
                // and the count > 9 test in ScrollView_Scrolled.
                string url = Common.appDomain + "pintuan/GetOtherPinTuanTeam/?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + this.canyudetuan + "&pageCount=10";
                AsyncMsg am = new AsyncMsg();
                am.Completion += (object JsonData, string jsonee) =>
                {
                    // Reads the "Data" array of the response as PinTuanTeam models. The emptiness
                    // check below relies on the returned list not being null.
                    List<Models.PinTuanTeam> data = NetHelper.LoadTry<Models.PinTuanTeam>(JsonData, "Data");
                    if (data.Count == 0)
                    {
                        // An empty first page means the user joined no teams, so the full
                        // empty-state panel is shown. An empty later page only shows the
                        // end-of-list image beneath the cards already loaded.
                        if (this.canyudetuan == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                Stack_Noshop.IsVisible = true;
                                防止多次加载 = true;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = true;
                                Stack_Noshop.IsVisible = false;
                                防止多次加载 = true;
                            });
                        }
                        return;
                    }
                    foreach (var item in data)
                    {
                        // Each team is wrapped on its own, so a team that throws is skipped
                        // silently and the rest still render. If the throw comes after
                        // Canjiapintuan.Add, the team stays in that list but has no card.
                        try
                        {
                            // MultiImages is a comma-separated list; the first three non-empty
                            // entries get a 300x300 suffix. For example, "a,,c" sets img1 to
                            // "a_300x300.jpg", leaves img2 unset and sets img3 to "c_300x300.jpg".
                            if (!string.IsNullOrEmpty(item.MultiImages))
                            {
                                string[] Imgsplit = item.MultiImages.Split(new char[] { ',' });
                                if (Imgsplit[0].Length > 0)
                                {
                                    item.img1 = Imgsplit[0] + "_300x300.jpg";
                                }
                                if (Imgsplit.Length > 1 && Imgsplit[1].Length > 0)
                                {
                                    item.img2 = Imgsplit[1] + "_300x300.jpg";
                                }
                                if (Imgsplit.Length > 2 && Imgsplit[2].Length > 0)
                                {
                                    item.img3 = Imgsplit[2] + "_300x300.jpg";
                                }
                            }
                            // Sizes are derived from the screen width, with 55 taken off for
                            // padding and spacing. For a width of 375, img2Size is (375 - 55) / 2
                            // / 2 = 80 and Radius is 80 - 45 = 35. img1Size is half the screen
                            // width.
                            item.Radius = (App.ScreenWidth - 55) / 2 / 2 - 45;
                            item.img1Size = App.ScreenWidth / 2;
                            item.img2Size = (App.ScreenWidth - 55) / 2 / 2;
                            item.ShopPricemoneny = "¥" + item.ShouldPayPrice.ToString("0.00");
                            // Only the states 0, 1 and 2 are mapped to a label and colour. Any
                            // other value leaves Stateing and color at whatever the model already
                            // held.
                            if (item.State.Equals(0))
                            {
                                item.Stateing = "进行中";
                                item.color = Color.FromHex("#363636");
                            }
                            else if (item.State.Equals(1))
                            {
                                item.Stateing = "拼团成功";
                                item.color = Color.FromHex("#0ab10c");
                            }
                            else if (item.State.Equals(2))
                            {
                                item.Stateing = "拼团失败";
                                item.color = Color.FromHex("#9f9e9d");
                            }
                            // Canjiapintuan is the list searched by
                            // TapGestureRecognizer_Tapped_1/_2 and counted by ScrollView_Scrolled
                            // to decide whether paging may continue.
                            Canjiapintuan.Add(item);
                            Image img1 = new Image() { HeightRequest = item.img1Size, WidthRequest = item.img1Size, Aspect = Aspect.AspectFit };
                            img1.SetBinding(Image.SourceProperty, "img1");
                            img1.Source = item.img1;
                            // One recognizer is shared by both circle thumbnails. The handler
                            // tells them apart through sender, whose ClassId carries that
                            // thumbnail's image path and whose AutomationId carries the product
                            // guid.
                            TapGestureRecognizer tapge = new TapGestureRecognizer();
                            CircleBox img2rl = new CircleBox()
                            {
                                AutomationId = item.Productguid,
                                BackgroundColor = Color.Transparent,
                                Content = new Image() { Source = item.img2 },
                                ClassId = item.img2,
                                Radius = 35,
                                GestureRecognizers = { tapge }
                            };
                            img2rl.Content.HeightRequest = item.img2Size;
                            img2rl.Content.WidthRequest = item.img2Size;
                            CircleBox img3rl = new CircleBox()
                            {
                                AutomationId = item.Productguid,
                                BackgroundColor = Color.Transparent,
                                Content = new Image() { Source = item.img3 },
                                ClassId = item.img3,
                                Radius = 35,
                                GestureRecognizers = { tapge }
                            };
                            img3rl.Content.HeightRequest = item.img2Size;
                            img3rl.Content.WidthRequest = item.img2Size;
                            // Tapping a thumbnail copies its path into img1 of every likeData
                            // entry with the same product guid. A thumbnail whose path is null or
                            // empty does nothing, and any exception is swallowed.
                            tapge.Tapped += (sender, e) =>
                            {
                                try
                                {
                                    CircleBox ss = (CircleBox)sender;
                                    if (!string.IsNullOrEmpty(ss.ClassId))
                                    {
                                        foreach (var item2 in likeData)
                                        {
                                            if (item2.Productguid.Equals(ss.AutomationId))
                                            {
                                                item2.img1 = ss.ClassId;
                                            }
                                        }

                                    }
                                }
                                catch { }
                            };

                            StackLayout imgSl = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                BackgroundColor = Color.GreenYellow,
                                Spacing = 10,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                    {
                                       img1,
                                       new StackLayout()
                                       {
                                           Orientation=StackOrientation.Vertical,
                                           HorizontalOptions = LayoutOptions.CenterAndExpand,
                                           Spacing=10,
                                           Padding=new Thickness(0,15,0,15),
                                           Children={img2rl,img3rl,}
                                       }
                                    }
                            };
                            // This recognizer goes on the "查看" image in the status row. That
                            // image's BindingContext is set to the team, so the handler can read
                            // the team back from sender.
                            TapGestureRecognizer glicl2ic = new TapGestureRecognizer();
                            //行拼团状态部分
                            StackLayout hindSl = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HeightRequest = 50,
                                VerticalOptions = LayoutOptions.Fill,
                                Spacing = 0,
                                Children =
                                    {
                                        new Label()
                                        {
                                            Text=item.ShopPricemoneny,
                                            FontSize=13,
                                            TextColor=Color.FromHex("#c83015"),
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            VerticalTextAlignment=TextAlignment.Center
                                        },
                                        new Label()
                                        {
                                            Text=item.Stateing,
                                            FontSize=13,
                                            TextColor=Color.FromHex("#9e9e9e"),
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            VerticalTextAlignment=TextAlignment.Center,
                                            HorizontalTextAlignment=TextAlignment.Center,
                                        },
                                        new Image()
                                        {
                                            Source="icon_chakan.png",
                                            HeightRequest = 60,
                                            WidthRequest = 70,
                                            HorizontalOptions=LayoutOptions.Fill,
                                            VerticalOptions=LayoutOptions.Fill,
                                            BindingContext=item,
                                            GestureRecognizers={glicl2ic}
                                        }
                                    }
                            };
                            // Opens PinTuanLiji for the tapped team. The team id is passed as a
                            // string, and any failure, such as a cast error, is ignored.
                            glicl2ic.Tapped += (sender, e) =>
                            {
                                try
                                {
                                    Models.PinTuanTeam model = (Models.PinTuanTeam)((Image)sender).BindingContext;
                                    ViewHelper.OpenPage(new PinTuanLiji() { ProductGuid = model.Productguid, State = model.State, JoinNumber = model.joincount, tid = model.Tid.ToString() }, false, false);
                                }
                                catch { }
                            };

                            // The card stacks the image row, the product name and the price/status
                            // row vertically. It is built off the main thread and only attached to
                            // the visible panel inside BeginInvokeOnMainThread.
                            StackLayout stackLayout1 = new StackLayout()
                            {
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                BackgroundColor = Color.White,
                                Padding = new Thickness(10, 10, 5, 10),
                                Children =
                                    {
                                        imgSl,
                                        new Label()
                                        {
                                            Text=item.Name,
                                            TextColor=Color.FromHex("#363636"),
                                            FontSize=14,
                                            LineBreakMode=LineBreakMode.WordWrap
                                        },
                                        hindSl
                                    }
                            };
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_CanjiaData.Children.Add(stackLayout1);
                            });
                        }
                        catch { }
                    }
                    // A short page, with fewer than 10 teams, is taken as the last one, so the
                    // end-of-list image is shown. Clearing the loading indicator and re-arming the
                    // flag happen together on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (data.Count < 10)
                        {
                            img_Noshop.IsVisible = true;
                        }
                        防止多次加载 = true;
                        Stack_Loading.IsVisible = false;
                    });
                    // The page number advances only after a non-empty page, and it is incremented
                    // on the callback thread, not inside the main-thread block.
                    this.canyudetuan++;
                };
                // On a failed request, the empty-state panel is shown with an error message and
                // the flag is re-armed. canyudetuan is not advanced, so a retry requests the same
                // page.
                am.Cancel += (object ErrorData, string Error) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Noshop.IsVisible = true;
                        Stack_Loading.IsVisible = false;
                        lbl_Canjiaerror.Text = "抱歉，商品不见了";
                        防止多次加载 = true;
                    });
                };
                NetHelper.GetStringByUrl(url, am);
            }
        }

        /// <summary>
        /// The sender must be a StackLayout whose BindingContext is a PinTuan; otherwise the casts
        /// throw. Opens the product detail page for that product's guid.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Models.PinTuan model = (Models.PinTuan)((StackLayout)sender).BindingContext;
            ViewHelper.OpenPage(new PinTuanDetailPage() { ProductGuid = model.Productguid }, false, false);
        }

        /// <summary>
        /// Makes the joined team's second image its main image. The team is matched by Tid across
        /// Canjiapintuan, and the sender's BindingContext must be a PinTuanTeam.
        /// </summary>
        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            Models.PinTuanTeam model = (Models.PinTuanTeam)((Image)sender).BindingContext;
            foreach (var item in Canjiapintuan)
            {
                if (model.Tid.Equals(item.Tid))
                {
                    item.img1 = item.img2;
                }
            }
        }

        /// <summary>
        /// Same as TapGestureRecognizer_Tapped_2, but promotes the third image, img3, in
        /// Canjiapintuan.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Models.PinTuanTeam model = (Models.PinTuanTeam)((Image)sender).BindingContext;
            foreach (var item in Canjiapintuan)
            {
                if (model.Tid.Equals(item.Tid))
                {
                    item.img1 = item.img3;
                }
            }
        }

        /// <summary>
        /// Product-list version: it matches likeData entries by Productguid instead of Tid and
        /// promotes img2. The sender's BindingContext must be a PinTuan.
        /// </summary>
        private void TapGestureRecognizer_Tapped_3(object sender, EventArgs e)
        {
            Models.PinTuan model = (Models.PinTuan)((Image)sender).BindingContext;
            foreach (var item in likeData)
            {
                if (model.Productguid.Equals(item.Productguid))
                {
                    item.img1 = item.img2;
                }
            }
        }

        /// <summary>
        /// Same as TapGestureRecognizer_Tapped_3, but promotes img3 in likeData.
        /// </summary>
        private void TapGestureRecognizer_Tapped_4(object sender, EventArgs e)
        {
            Models.PinTuan model = (Models.PinTuan)((Image)sender).BindingContext;
            foreach (var item in likeData)
            {
                if (model.Productguid.Equals(item.Productguid))
                {
                    item.img1 = item.img3;
                }
            }
        }

        /// <summary>
        /// Team-list version for MypintuanData, matched by Tid, promoting img2.
        /// </summary>
        private void TapGestureRecognizer_Tapped_5(object sender, EventArgs e)
        {
            Models.PinTuanTeam model = (Models.PinTuanTeam)((Image)sender).BindingContext;
            foreach (var item in MypintuanData)
            {
                if (model.Tid.Equals(item.Tid))
                {
                    item.img1 = item.img2;
                }
            }
        }

        /// <summary>
        /// Same as TapGestureRecognizer_Tapped_5, but promotes img3 in MypintuanData.
        /// </summary>
        private void TapGestureRecognizer_Tapped_6(object sender, EventArgs e)
        {
            Models.PinTuanTeam model = (Models.PinTuanTeam)((Image)sender).BindingContext;
            foreach (var item in MypintuanData)
            {
                if (model.Tid.Equals(item.Tid))
                {
                    item.img1 = item.img3;
                }
            }
        }

        /// <summary>
        /// Infinite-scroll trigger for the three list panels that share Scro_Data. Here a is the
        /// total content height and b is the visible viewport height.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            double a = Scro_Data.ContentSize.Height;
            double b = Scro_Data.Height;

            // Paging starts only once any one of the three lists holds at least a full first page
            // of 10. The check does not look at which panel is visible, so a full list in one
            // panel also enables paging in the others.
            if (likeData.Count > 9 || MypintuanData.Count > 9 || Canjiapintuan.Count > 9)
            {
                // The trigger is any offset within 20 units of the maximum scroll offset. For
                // example, with content 2000 and viewport 800, ScrollY must be greater than 1180.
                if (e.ScrollY - 20 > a - b - 40)
                {
                    // Panels are checked in a fixed order, and only the first visible one is asked
                    // to load. Repeated scroll events while a load is pending are absorbed by each
                    // loader's own guard; for the joined-teams loader, that guard is 防止多次加载.
                    if (Stack_PintaunlistData.IsVisible)
                    {
                        拼团列表();
                        return;
                    }
                    if (Stack_MypintaunData.IsVisible)
                    {
                        我开的团();
                        return;
                    }
                    if (Stack_CanjiaData.IsVisible)
                    {
                        我参加的团();
                    }
                }
            }
        }
    }
}
