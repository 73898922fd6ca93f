/*
 * Fetches paged JSON lists from Common.appDomain endpoints and turns each returned record into a
 * hand-built row of images, labels and a tap icon, which is appended to a StackLayout on the page.
 * 拼团列表 pages through products using pageindex and keeps them in likeData. 我开的团 pages through the
 * logged-in member's teams using kaituanindex and keeps them in MypintuanData. Both methods share
 * the 防止多次加载 flag: it is set false before a request and set back to true on the main thread in the
 * empty, filled and cancelled paths, so a call made while a request is running returns at once.
 * Results arrive through AsyncMsg's Completion or Cancel event, and every view change goes through
 * Device.BeginInvokeOnMainThread.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanListPage : ContentPage
    {
        /// <summary>
        /// Requests page pageindex of products, ten at a time, and builds one row per product in
        /// Stack_PintaunlistData. pageindex moves on only after a page that has at least one
        /// record.
        /// </summary>
        private void 拼团列表()
        {
            // A false flag means an earlier request has not finished, so this call does nothing
            // rather than fetch the same page twice.
            if (防止多次加载 == false)
            {
                return;
            }

            // The flag is cleared here, before the request starts, and set back to true only
            // inside the main-thread blocks of the empty, filled and cancelled paths below.
            防止多次加载 = false;
            // pageCount=10 pairs with the data.Count < 10 check near the end, which treats a short
            // page as the last one.
            String searchUrl = Common.appDomain + "pintuan/Getpintuanproduct/?pageIndex="+ pageindex+ "&pageCount=10";

            // Hides the end-of-list marker and shows the loading spinner while the request runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                img_Noshop.IsVisible = false;
                Stack_Loading.IsVisible = true;
            });

            AsyncMsg msg = new AsyncMsg();
            // Runs when the request succeeds; NetHelper.LoadTry reads the "Data" member of
            // JsonData into a list of Models.PinTuan.
            msg.Completion += (object JsonData, string jsonee) =>
            {
                List<Models.PinTuan> data = NetHelper.LoadTry<Models.PinTuan>(JsonData, "Data");


                // An empty page ends loading here without changing pageindex.
                if(data.Count == 0)
                {
                    // On the first page nothing has been shown yet, so the empty-list panel
                    // Stack_Noshop appears. On a later page the rows already shown stay, and only
                    // the end marker img_Noshop appears.
                    if (pageindex == 1)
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

                // Each record is handled inside its own try block, so a record that throws is
                // skipped and the rest of the page is still shown.
                foreach (var item in data)
                {
                    try
                    {
                        if(!string.IsNullOrEmpty(item.MultiImages))
                        {
                          
                            // MultiImages is a comma-separated list; only its first three entries
                            // are used, each with "_300x300.jpg" appended.
                            var imgsstr = item.MultiImages.Split(',');

                            // Pads a short list to exactly three slots so that indexes 1 and 2
                            // below exist. For "a,b" the array becomes ["a","b",null], the null
                            // becomes string.Empty, and only img1 and img2 are set while img3
                            // keeps its previous value.
                            if (imgsstr.Length < 3)
                            {
                                Array.Resize(ref imgsstr, 3);
                                for (int i = 0; i < 3; i++)
                                {
                                    if (string.IsNullOrEmpty(imgsstr[i]))
                                        imgsstr[i] = string.Empty;
                                }
                            }

                            // Empty entries, such as the middle one in "a,,c", are skipped and
                            // leave that image property unchanged.
                            if (!string.IsNullOrEmpty(imgsstr[0]))
                            {
                                item.img1 = imgsstr[0] + "_300x300.jpg";
                            }
                            if (!string.IsNullOrEmpty(imgsstr[1]))
                            {
                                item.img2 = imgsstr[1] + "_300x300.jpg";
                            }
                            if (!string.IsNullOrEmpty(imgsstr[2]))
                            {
                                item.img3 = imgsstr[2] + "_300x300.jpg";
                            }
                        }
                        
                        // Sizes are derived from App.ScreenWidth. For a width of 375, Radius and
                        // img2Size are both (375 - 55) / 2 / 2 = 80, and img1Size is half the
                        // screen width.
                        item.Radius = ((App.ScreenWidth - 55) / 2/2);
                        item.img1Size = (App.ScreenWidth / 2);
                        item.img2Size = ((App.ScreenWidth - 55) / 2 / 2);
                        // The shown price is ShopPrice reduced by tuanyuanWD hundredths of itself,
                        // formatted with two decimals after a "¥" sign.
                        item.ShopPricemoneny = "¥" +  ( item.ShopPrice -(item.ShopPrice*((item.tuanyuanWD)/100))).ToString("0.00");
                        // The state text is a fixed prefix followed by tadayNum.
                        item.Stateing = "今日已拼"+item.tadayNum;

                        // Every item shown is kept in likeData, and the thumbnail tap handler
                        // searches that list. Items from earlier pages stay in it too.
                        likeData.Add(item);

                        Image img1 = new Image
                        {
                            HeightRequest = item.img1Size,
                            WidthRequest = item.img1Size,
                            Aspect = Aspect.Fill
                        };
                        // The binding names img1 on the item, so a tapped thumbnail that becomes
                        // the item's img1 shows in the large slot.
                        img1.SetBinding(Image.SourceProperty, "img1");
                        img1.BindingContext = item;
                        // Both thumbnails share one recognizer, and the handler tells them apart
                        // through sender.
                        var tapGestureRecognizerImg = new TapGestureRecognizer();

                        // Each thumbnail holds the product's Productguid in AutomationId and its
                        // own image path in ClassId; the tap handler reads both back.
                        var img2 = new AsNum.XFControls.CircleBox
                        {
                            AutomationId = item.Productguid,
                            BackgroundColor = Color.Transparent,
                            Radius = 35,
                            ClassId = item.img2,
                            Content = new Image
                            {
                                Source = item.img2,
                                HeightRequest = item.img2Size,
                                WidthRequest = item.img2Size,
                            }
                        };

                        img2.GestureRecognizers.Add(tapGestureRecognizerImg);

                        var img3 = new AsNum.XFControls.CircleBox
                        {
                            BackgroundColor = Color.Transparent,
                            AutomationId = item.Productguid,
                            Radius = 35,
                            ClassId = item.img3,
                            Content = new Image
                            {
                                Source = item.img3,
                                HeightRequest = item.img2Size,
                                WidthRequest = item.img2Size,

                            }
                        };

                        img3.GestureRecognizers.Add(tapGestureRecognizerImg);

                        // Copies the tapped thumbnail's path into img1 of every likeData item with
                        // the same Productguid, so matching products from other pages change as
                        // well. A thumbnail with an empty ClassId (no image set) is ignored, and
                        // any exception is swallowed.
                        tapGestureRecognizerImg.Tapped += (sender, e) =>
                        {
                            try
                            {
                                var images = (AsNum.XFControls.CircleBox)sender;
                                if (!string.IsNullOrEmpty(images.ClassId))
                                {
                                    foreach (var liked in likeData)
                                    {
                                        if (liked.Productguid.Equals((images.AutomationId)))
                                        {
                                            liked.img1 = images.ClassId;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                return;
                            }
                        };

                        // The left column has the large image on top and the two round thumbnails
                        // centred in a row below it.
                        var stack1 = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Children = { img1 },
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.FillAndExpand

                        };

                        stack1.Children.Add(new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Padding = new Thickness(0, 15, 0, 15),
                            Spacing = 10,
                            Children = { img2, img3 }
                        });

                        var stack = stack1;

                        var tapGestureRecognizer = new TapGestureRecognizer();

                        // The action icon carries the item as its BindingContext, which the tap
                        // handler reads back to find the product.
                        Image imgpl = new Image { Source = "icon_ping.png",  HeightRequest = 60,
                            WidthRequest = 70,
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            BindingContext = item
                        };

                        imgpl.GestureRecognizers.Add(tapGestureRecognizer);

                        // Opens PinTuanDetailPage for the tapped product's Productguid; a failed
                        // cast or open is swallowed.
                        tapGestureRecognizer.Tapped += (sender, e) =>
                        {
                            try
                            {
                                var ss = (Models.PinTuan)((Image)sender).BindingContext;

                                var detail = new PinTuanDetailPage() { ProductGuid = ss.Productguid };

                                ViewHelper.OpenPage(detail, false, false);
                            }
                            catch
                            {
                                return;
                            }
                        };

                        // The right column stacks the price, the state text and the action icon
                        // vertically.
                        var strk = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HeightRequest = 50,
                            VerticalOptions = LayoutOptions.Fill,
                            Spacing = 0
                        };
                        strk.Children.Add(new Label {
                            Text = item.ShopPricemoneny,
                            FontSize = 13,
                            TextColor = Color.FromHex("#c83015"),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalTextAlignment = TextAlignment.Center
                        });
                        strk.Children.Add(new Label
                        {
                            Text = item.Stateing,

                            FontSize = 13,
                            TextColor = Color.FromHex("#9e9e9e"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                        });
                        strk.Children.Add(imgpl);
                        var pl = strk;

                        // Each product gets one row: the left image column, then the name
                        // truncated at its tail, then the right column.
                        var stackLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Padding=new Thickness(10,10,5,10),
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children = {
                            stack,
                            new Label { Text = item.name,TextColor=Color.FromHex("#363636"), FontSize = 14,LineBreakMode=LineBreakMode.TailTruncation},
                            pl
                            }

                        };

                        // Rows are added on the main thread one at a time, and the spinner is
                        // hidden as soon as the first row is added.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            Stack_PintaunlistData.Children.Add(stackLayout);

                        });
                    }
                    catch
                    {

                    }
                }
                // Fewer than the 10 requested records means the list has ended, so the end marker
                // is shown. Resetting the flag lets the next call load the following page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (data.Count < 10)
                        img_Noshop.IsVisible = true;

                    Stack_Loading.IsVisible = false;

                    防止多次加载 = true;
                });

                // Once page 1 has loaded, pageindex becomes 2, so the next call asks for
                // pageIndex=2.
                pageindex += 1;

            };
            // When the request fails, the empty-list panel is shown and the flag is reset so the
            // call can run again. pageindex is unchanged, so a retry asks for the same page.
            msg.Cancel += (object ErrorData, string Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Noshop.IsVisible = true;
                    防止多次加载 = true;
                });
            };
            // Starts the request once both handlers are attached, so either outcome finds its
            // handler in place.
            NetHelper.GetStringByUrl(searchUrl, msg);
        }

        /// <summary>
        /// Follows the same flow as 拼团列表 for the logged-in member's teams. It requests page
        /// kaituanindex, builds rows into Stack_MypintaunData and keeps the items in MypintuanData.
        /// </summary>
        private void 我开的团()
        {
            // The flag is shared with 拼团列表, so while a request from either method is running, a
            // call to either method returns without loading.
            if (防止多次加载 == false)
            {
                return;
            }

            防止多次加载 = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                img_Noshop.IsVisible = false;
                Stack_Loading.IsVisible = true;
            });

            // The member id comes from the static Models.LoginClass.Login_MemLoginID and is
            // concatenated into the query string as it stands.
            String searchUrl = Common.appDomain + "pintuan/GetMyPinTuanTeam/?memloginid="+Models.LoginClass.Login_MemLoginID+"&pageIndex="+kaituanindex+"&pageCount=10";

            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (object JsonData, string jsonee) =>
            {
                // Records here are read as PinTuanTeam rather than Models.PinTuan.
                List<PinTuanTeam> data = NetHelper.LoadTry<PinTuanTeam>(JsonData, "Data");

                // An empty page follows the same rules as above, using kaituanindex: the empty
                // panel on the first page, only the end marker on later pages, and no change to
                // the index.
                if (data.Count == 0)
                {
                    if (kaituanindex == 1)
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
                    try
                    {
                        if (!string.IsNullOrEmpty(item.MultiImages))
                        {
                            // Instead of padding the array, each index past the first is checked
                            // against imgsstr.Length. Split on a non-empty string returns at least
                            // one entry, so imgsstr[0] always exists. For "a" only img1 is set.
                            var imgsstr = item.MultiImages.Split(',');

                            if (imgsstr[0].Length > 0)
                            {
                                item.img1 = imgsstr[0] + "_300x300.jpg";
                            }
                            if (imgsstr.Length > 1 && imgsstr[1].Length > 0)
                            {
                                item.img2 = imgsstr[1] + "_300x300.jpg";
                            }
                            if (imgsstr.Length > 2 && imgsstr[2].Length > 0)
                            {
                                item.img3 = imgsstr[2] + "_300x300.jpg";
                            }
                        }

                        // Radius here is 45 less than in 拼团列表; for a width of 375 it is 80 - 45 =
                        // 35.
                        item.Radius = ((App.ScreenWidth - 55) / 2 / 2-45);
                        item.img1Size = (App.ScreenWidth / 2);
                        item.img2Size = ((App.ScreenWidth - 55) / 2 / 2);
                        // The price shown is ShouldPayPrice as it stands, with no reduction step.
                        item.ShopPricemoneny = "¥" + item.ShouldPayPrice.ToString("0.00");
                        // State values 0, 1 and 2 each get their own label text and colour. Any
                        // other value leaves Stateing and color as they were.
                        if (item.State.Equals(0))
                        {
                            item.Stateing = "进行中";
                            item.color = Color.FromHex("#363636");
                        }
                        else if(item.State.Equals(1))
                        {
                            item.Stateing = "拼团成功";
                            item.color = Color.FromHex("#0ab10c");
                        }
                        else if (item.State.Equals(2))
                        {
                            item.Stateing = "拼团失败";
                            item.color = Color.FromHex("#9f9e9d");
                        }

                        // MypintuanData is the list the thumbnail tap handler below searches by
                        // Productguid, including items kept from earlier pages.
                        MypintuanData.Add(item);

                        Image img1 = new Image
                        {
                            HeightRequest = item.img1Size,
                            WidthRequest = item.img1Size,
                            Aspect =  Aspect.Fill
                        };
                        img1.SetBinding(Image.SourceProperty, "img1");
                        img1.BindingContext = item;
                        var tapGestureRecognizerImg = new TapGestureRecognizer();

                        var img2 = new AsNum.XFControls.CircleBox
                        {
                            AutomationId = item.Productguid,
                            Radius = 35,
                            BackgroundColor = Color.Transparent,
                            ClassId = item.img2,
                            Content = new Image
                            {
                                Source = item.img2,
                                HeightRequest = item.img2Size,
                                WidthRequest = item.img2Size,
                            }
                        };

                        img2.GestureRecognizers.Add(tapGestureRecognizerImg);

                        var img3 = new AsNum.XFControls.CircleBox
                        {
                            AutomationId = item.Productguid,
                            Radius = 35,
                            BackgroundColor = Color.Transparent,
                            ClassId = item.img3,
                            Content = new Image
                            {
                                Source = item.img3,
                                HeightRequest = item.img2Size,
                                WidthRequest = item.img2Size,
                            }
                        };

                        img3.GestureRecognizers.Add(tapGestureRecognizerImg);

                        // Copies the tapped thumbnail's path into img1 of every MypintuanData item
                        // whose Productguid matches. Empty paths are ignored, and any exception is
                        // swallowed.
                        tapGestureRecognizerImg.Tapped += (sender, e) =>
                        {
                            try
                            {
                                var images = (AsNum.XFControls.CircleBox)sender;
                                if (!string.IsNullOrEmpty(images.ClassId))
                                {
                                    foreach (var liked in MypintuanData)
                                    {
                                        if (liked.Productguid.Equals((images.AutomationId)))
                                        {
                                            liked.img1 = images.ClassId;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                return;
                            }
                        };

                        var stack1 = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Children = { img1 },
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.FillAndExpand

                        };

                        stack1.Children.Add(new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Padding = new Thickness(0, 15, 0, 15),
                            Spacing = 10,
                            Children = { img2, img3 }
                        });

                        var stack = stack1;

                        var tapGestureRecognizer = new TapGestureRecognizer();

                        // This row uses icon_chakan.png as its action icon, and tapping it opens
                        // the team page instead of the product detail page.
                        Image imgpl = new Image
                        {
                            Source = "icon_chakan.png",
                            HeightRequest = 60,
                            WidthRequest = 70,
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            BindingContext = item
                        };

                        imgpl.GestureRecognizers.Add(tapGestureRecognizer);

                        // Opens PinTuanLiji for the tapped team, passing Productguid, State,
                        // joincount as JoinNumber and Tid converted to a string.
                        tapGestureRecognizer.Tapped += (sender, e) =>
                        {
                            try
                            {
                                var ss = (PinTuanTeam)((Image)sender).BindingContext;

                                var detail = new PinTuanLiji() {
                                    ProductGuid = ss.Productguid,
                                    State=ss.State,
                                    JoinNumber=ss.joincount,
                                    tid = ss.Tid.ToString()
                                };

                                ViewHelper.OpenPage(detail, false, false);
                            }
                            catch
                            {
                                return;
                            }
                        };

                        var strk = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HeightRequest = 50,
                            VerticalOptions = LayoutOptions.Fill,
                            Spacing=0
                        };
                        strk.Children.Add(new Label
                        {
                            Text = item.ShopPricemoneny,
                            FontSize = 13,
                            TextColor = Color.FromHex("#c83015"),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                        });
                        strk.Children.Add(new Label
                        {
                            Text = item.Stateing,
                            FontSize = 13,
                            TextColor = Color.FromHex("#9e9e9e"),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        });
                        strk.Children.Add(imgpl);

                        var pl = strk;

                        // Uses the same row shape as the product list: image column, name
                        // truncated at its tail, then price, state and icon.
                        var stackLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                            stack,
                            new Label { Text = item.Name,TextColor=Color.FromHex("#363636"),FontSize = 14,LineBreakMode=LineBreakMode.TailTruncation},
                            pl,
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.White,
                            Padding = new Thickness(10, 10, 5, 10)

                        };

                        // Rows are added on the main thread; the spinner stays visible until the
                        // final block below hides it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_MypintaunData.Children.Add(stackLayout);

                        });
                    }
                    catch
                    {

                    }
                }
                // A page shorter than 10 records shows the end marker, and the flag is reset so
                // the next page can load.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (data.Count < 10)
                        img_Noshop.IsVisible = true;

                    Stack_Loading.IsVisible = false;
                    防止多次加载 = true;

                });

                // kaituanindex advances only after a non-empty page, so the next call requests the
                // following page.
                kaituanindex += 1;

            };
            // When the request fails, the spinner is hidden, the empty-list panel is shown and the
            // flag is reset. kaituanindex stays unchanged, so a retry asks for the same page.
            msg.Cancel += (object ErrorData, string Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    Stack_Noshop.IsVisible = true;
                    防止多次加载 = true;
                });
            };
            // Starts the request after both handlers are attached.
            NetHelper.GetStringByUrl(searchUrl, msg);
        }
    }
}
