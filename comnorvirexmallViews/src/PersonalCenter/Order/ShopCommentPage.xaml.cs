/*
 * Lets a buyer rate and review each product of one or more orders, then posts all the reviews in
 * one request. OnAppearing flattens OrderList into the orderproduct list shown by listView.
 * Per-row taps set each product's good, medium or poor type, its editor text and up to five
 * photos. Three shared star rows set shop-level scores that are used for every product.
 * TapGestureRecognizer_Camera must run before either photo button, because AddImage targets the
 * product whose Guid it stored. Btn_Issued_clicked first uploads the queued photos through
 * PostImg, maps the returned paths back to products, builds a JSON array by hand and posts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public partial class ShopCommentPage : ContentPage
    {
        /// <summary>
        /// Backing list. Assigning it directly skips the property setter, so listView is not
        /// rebound.
        /// </summary>
        public List<OrderProduct> _orderproduct;
        /// <summary>
        /// Guid of the row whose photo area was last tapped. AddImage attaches new photos only to
        /// the product with this Guid.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// The getter creates an empty list on first use, so callers never see null. The setter
        /// also rebinds listView to the new list.
        /// </summary>
        public List<OrderProduct> orderproduct
        {
            get
            {
                if (_orderproduct == null)
                {
                    _orderproduct = new List<OrderProduct>();
                }
                return _orderproduct;
            }
            set
            {
                _orderproduct = value;
                listView.ItemsSource = orderproduct;
            }
        }

        /// <summary>
        /// Orders whose products are reviewed. The list must be filled before the page first
        /// appears, because OnAppearing reads it only once.
        /// </summary>
        public List<Models.Order> OrderList = new List<Models.Order>();

        iHUD ihud = DependencyService.Get<iHUD>();
        iReduceImage ReduceImage = DependencyService.Get<iReduceImage>();
        /// <summary>
        /// Pending uploads: each key is a product's Guid text plus j, and each value is the
        /// resized, Base64-encoded image. PostImg sends every entry when the review is posted.
        /// </summary>
        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        /// <summary>
        /// Running key suffix shared across all products, so every key stays distinct and
        /// Dictionary.Add never meets a duplicate. For example, the first photo on product A gives
        /// key A-guid + "1", and the next photo on product B gives B-guid + "2".
        /// </summary>
        int j = 1;
        /// <summary>
        /// True until OnAppearing has loaded OrderList once.
        /// </summary>
        bool State = true;
        public ShopCommentPage()
        {
            InitializeComponent();
            // Adds 35 units of top padding and 15 of bottom padding when Common.IsIphoneX reports
            // true.
            if (Common.IsIphoneX()==true)
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            // One recognizer serves the close icon, the backdrop and all fifteen star images.
            // Tap_Tapped tells them apart by comparing sender with each control.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);

            listView.SelectedItem = null;
            img_miaoshu_1.GestureRecognizers.Add(tap);
            img_miaoshu_2.GestureRecognizers.Add(tap);
            img_miaoshu_3.GestureRecognizers.Add(tap);
            img_miaoshu_4.GestureRecognizers.Add(tap);
            img_miaoshu_5.GestureRecognizers.Add(tap);

            img_taidu_1.GestureRecognizers.Add(tap);
            img_taidu_2.GestureRecognizers.Add(tap);
            img_taidu_3.GestureRecognizers.Add(tap);
            img_taidu_4.GestureRecognizers.Add(tap);
            img_taidu_5.GestureRecognizers.Add(tap);

            img_wuliu_1.GestureRecognizers.Add(tap);
            img_wuliu_2.GestureRecognizers.Add(tap);
            img_wuliu_3.GestureRecognizers.Add(tap);
            img_wuliu_4.GestureRecognizers.Add(tap);
            img_wuliu_5.GestureRecognizers.Add(tap);

            Stack_black.GestureRecognizers.Add(tap);
            // Clearing the selection at once keeps rows from staying highlighted. Row actions come
            // from their own tap handlers instead.
            listView.ItemSelected += (sender, e) =>
            {
                listView.SelectedItem = null;
            };

            // Camera button: takes a new photo and hands it to AddImage for the row chosen in
            // TapGestureRecognizer_Camera.
            Btn_TaskPhoto.Clicked += async (object sender, EventArgs args) =>
            {
                // Shows an alert and stops when the device has no camera or can't take photos.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,
                    Directory = "Sample",
                    Name = "test.jpg"
                });

                // Plugin.Media returns null when the user cancels, so nothing is added.
                if (file == null)
                    return;
                // The stream is read twice. StreamToBytes copies it for upload and rewinds it,
                // then the ImageSource factory returns it when the image loads. The file is
                // disposed only inside that factory, so the stream stays open until display.
                var stream = file.GetStream();
                await DisplayAlert("File Location", file.Path, "OK");
                ImageSource imageSource = ImageSource.FromStream(() =>
                {
                    file.Dispose();
                    return stream;
                });
                AddImage(imageSource, stream);
            };

            // Same flow as the camera button, but picks an existing photo and shows no path alert.
            Btn_PickPhoto.Clicked += async (object sender, EventArgs args) =>
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                    return;
                }
                var file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                });


                if (file == null)
                    return;
                var stream = file.GetStream();
                ImageSource imageSource = ImageSource.FromStream(() =>
                {
                    file.Dispose();
                    return stream;
                });
                AddImage(imageSource, stream);
            };
        }
        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Stream"></param>
        void AddImage(ImageSource Source, Stream Stream)
        {
            // Only the row whose Guid matches the last tapped photo area is changed.
            for (int i = 0; i < orderproduct.Count; i++)
            {
                if (Guid == orderproduct[i].Guid)
                {
                    // When all five slots are full, the photo is dropped and nothing is queued for
                    // upload.
                    if (orderproduct[i].Img5 != null)
                    {
                        return;
                    }

                    // The bytes are resized to 400 by 600 through the platform service and
                    // Base64-encoded before queuing. The unresized stream is what is displayed.
                    var b = StreamToBytes(Stream);
                    var X = ReduceImage.ResizeImage(b, 400, 600);
                    var Source1 = ByteToBase64String(X);
                    dic1.Add(orderproduct[i].Guid.ToString() + j, Source1);
                    j++;

                    // Fills the first empty slot in the order Img1 to Img5 and closes the
                    // photo-source overlay. For example, with Img1 and Img2 set, the photo goes to
                    // Img3.
                    if (orderproduct[i].Img1 == null)
                    {
                        orderproduct[i].Img1 = Source;
                        Stack_black.IsVisible = false;
                        Stack_PickType.IsVisible = false;
                    }
                    else if (orderproduct[i].Img2 == null)
                    {
                        orderproduct[i].Img2 = Source;
                        Stack_black.IsVisible = false;
                        Stack_PickType.IsVisible = false;
                    }
                    else if (orderproduct[i].Img3 == null)
                    {
                        orderproduct[i].Img3 = Source;
                        Stack_black.IsVisible = false;
                        Stack_PickType.IsVisible = false;
                    }
                    else if (orderproduct[i].Img4 == null)
                    {
                        orderproduct[i].Img4 = Source;
                        Stack_black.IsVisible = false;
                        Stack_PickType.IsVisible = false;
                    }
                    else if (orderproduct[i].Img5 == null)
                    {
                        orderproduct[i].Img5 = Source;
                        Stack_black.IsVisible = false;
                        Stack_PickType.IsVisible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Marks the tapped row as a good review (CommentType 2) and clears the other two flags, so
        /// only one of the three options is set.
        /// </summary>
        void TapGestureRecognizer_good(object sender, EventArgs args)
        {
            var MyOrders = ((StackLayout)sender).BindingContext as OrderProduct;
            for (int i = 0; i < orderproduct.Count; i++)
            {
                if (MyOrders.Guid == orderproduct[i].Guid)
                {
                    orderproduct[i].GoodState = true;
                    orderproduct[i].InState = false;
                    orderproduct[i].PoorState = false;
                    orderproduct[i].CommentType = 2;
                }
            }
            listView.ItemsSource = orderproduct;
        }
        /// <summary>
        /// Medium review: CommentType 1, with only InState set.
        /// </summary>
        void TapGestureRecognizer_in(object sender, EventArgs args)
        {
            var MyOrders = ((StackLayout)sender).BindingContext as OrderProduct;
            for (int i = 0; i < orderproduct.Count; i++)
            {
                if (MyOrders.Guid == orderproduct[i].Guid)
                {
                    orderproduct[i].GoodState = false;
                    orderproduct[i].InState = true;
                    orderproduct[i].PoorState = false;
                    orderproduct[i].CommentType = 1;
                }
            }
            listView.ItemsSource = orderproduct;
        }
        /// <summary>
        /// Poor review: CommentType 0, with only PoorState set. Across the three handlers the types
        /// are good = 2, medium = 1 and poor = 0.
        /// </summary>
        void TapGestureRecognizer_poor(object sender, EventArgs args)
        {
            var MyOrders = ((StackLayout)sender).BindingContext as OrderProduct;
            for (int i = 0; i < orderproduct.Count; i++)
            {
                if (MyOrders.Guid == orderproduct[i].Guid)
                {
                    orderproduct[i].GoodState = false;
                    orderproduct[i].InState = false;
                    orderproduct[i].PoorState = true;
                    orderproduct[i].CommentType = 0;
                }
            }
            listView.ItemsSource = orderproduct;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing can run again each time the page reappears. The State flag keeps the
            // products from being added a second time.
            if (State == true)
            {
                // Flattens every product of every order into orderproduct. Each product gets a
                // display time line, a quantity line and a default good review (CommentType 2).
                foreach (Models.Order item in OrderList)
                {
                    foreach (OrderProduct Product in item.ProductList)
                    {
                        orderproduct.Add(Product);
                        for (int i = 0; i < orderproduct.Count; i++)
                        {
                            orderproduct[i].Time = "时间:" + item.CreateTime.ToString("yyyy/MM/dd HH:mm:ss");
                            orderproduct[i].Number = "数量:" + orderproduct[i].BuyNumber;
                            orderproduct[i].GoodState = true;
                            orderproduct[i].InState = false;
                            orderproduct[i].PoorState = false;
                            orderproduct[i].CommentType = 2;
                        }
                    }
                }
                listView.ItemsSource = orderproduct;
                State = false;
            }
        }
        /// <summary>
        /// Handles a shared tap by checking which control sent it. A star tap in any of the three
        /// rows fills stars 1 to n, empties the rest and stores n as that row's score. For example,
        /// tapping img_taidu_3 shows three filled stars and sets Taidu to 3.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            // Tapping the dimmed backdrop closes the photo-source overlay without adding a photo.
            if (sender.Equals(Stack_black)) //黑色区域
            {
                Stack_black.IsVisible = false;
                Stack_PickType.IsVisible = false;
            }
            if (sender.Equals(img_miaoshu_1))
            {
                img_miaoshu_1.Source = "icon_Star.png";
                img_miaoshu_2.Source = "NullStar.png";
                img_miaoshu_3.Source = "NullStar.png";
                img_miaoshu_4.Source = "NullStar.png";
                img_miaoshu_5.Source = "NullStar.png";
                Miaoshu = 1;
            }
            if (sender.Equals(img_miaoshu_2))
            {
                img_miaoshu_1.Source = "icon_Star.png";
                img_miaoshu_2.Source = "icon_Star.png";
                img_miaoshu_3.Source = "NullStar.png";
                img_miaoshu_4.Source = "NullStar.png";
                img_miaoshu_5.Source = "NullStar.png";
                Miaoshu = 2;
            }
            if (sender.Equals(img_miaoshu_3))
            {
                img_miaoshu_1.Source = "icon_Star.png";
                img_miaoshu_2.Source = "icon_Star.png";
                img_miaoshu_3.Source = "icon_Star.png";
                img_miaoshu_4.Source = "NullStar.png";
                img_miaoshu_5.Source = "NullStar.png";
                Miaoshu = 3;
            }
            if (sender.Equals(img_miaoshu_4))
            {
                img_miaoshu_1.Source = "icon_Star.png";
                img_miaoshu_2.Source = "icon_Star.png";
                img_miaoshu_3.Source = "icon_Star.png";
                img_miaoshu_4.Source = "icon_Star.png";
                img_miaoshu_5.Source = "NullStar.png";
                Miaoshu = 4;
            }
            if (sender.Equals(img_miaoshu_5))
            {
                img_miaoshu_1.Source = "icon_Star.png";
                img_miaoshu_2.Source = "icon_Star.png";
                img_miaoshu_3.Source = "icon_Star.png";
                img_miaoshu_4.Source = "icon_Star.png";
                img_miaoshu_5.Source = "icon_Star.png";
                Miaoshu = 5;
            }
            // Second star row, which sets Taidu.
            if (sender.Equals(img_taidu_1)) 
            {
                img_taidu_1.Source = "icon_Star.png";
                img_taidu_2.Source = "NullStar.png";
                img_taidu_3.Source = "NullStar.png";
                img_taidu_4.Source = "NullStar.png";
                img_taidu_5.Source = "NullStar.png";
                Taidu = 1;
            }
            if (sender.Equals(img_taidu_2))
            {
                img_taidu_1.Source = "icon_Star.png";
                img_taidu_2.Source = "icon_Star.png";
                img_taidu_3.Source = "NullStar.png";
                img_taidu_4.Source = "NullStar.png";
                img_taidu_5.Source = "NullStar.png";
                Taidu = 2;
            }
            if (sender.Equals(img_taidu_3))
            {
                img_taidu_1.Source = "icon_Star.png";
                img_taidu_2.Source = "icon_Star.png";
                img_taidu_3.Source = "icon_Star.png";
                img_taidu_4.Source = "NullStar.png";
                img_taidu_5.Source = "NullStar.png";
                Taidu = 3;
            }
            if (sender.Equals(img_taidu_4))
            {
                img_taidu_1.Source = "icon_Star.png";
                img_taidu_2.Source = "icon_Star.png";
                img_taidu_3.Source = "icon_Star.png";
                img_taidu_4.Source = "icon_Star.png";
                img_taidu_5.Source = "NullStar.png";
                Taidu = 4;
            }
            if (sender.Equals(img_taidu_5))
            {
                img_taidu_1.Source = "icon_Star.png";
                img_taidu_2.Source = "icon_Star.png";
                img_taidu_3.Source = "icon_Star.png";
                img_taidu_4.Source = "icon_Star.png";
                img_taidu_5.Source = "icon_Star.png";
                Taidu = 5;
            }
            // Third star row, which sets Wuliu.
            if (sender.Equals(img_wuliu_1))
            {
                img_wuliu_1.Source = "icon_Star.png";
                img_wuliu_2.Source = "NullStar.png";
                img_wuliu_3.Source = "NullStar.png";
                img_wuliu_4.Source = "NullStar.png";
                img_wuliu_5.Source = "NullStar.png";
                Wuliu = 1;
            }
            if (sender.Equals(img_wuliu_2))
            {
                img_wuliu_1.Source = "icon_Star.png";
                img_wuliu_2.Source = "icon_Star.png";
                img_wuliu_3.Source = "NullStar.png";
                img_wuliu_4.Source = "NullStar.png";
                img_wuliu_5.Source = "NullStar.png";
                Wuliu = 2;
            }
            if (sender.Equals(img_wuliu_3))
            {
                img_wuliu_1.Source = "icon_Star.png";
                img_wuliu_2.Source = "icon_Star.png";
                img_wuliu_3.Source = "icon_Star.png";
                img_wuliu_4.Source = "NullStar.png";
                img_wuliu_5.Source = "NullStar.png";
                Wuliu = 3;
            }
            if (sender.Equals(img_wuliu_4))
            {
                img_wuliu_1.Source = "icon_Star.png";
                img_wuliu_2.Source = "icon_Star.png";
                img_wuliu_3.Source = "icon_Star.png";
                img_wuliu_4.Source = "icon_Star.png";
                img_wuliu_5.Source = "NullStar.png";
                Wuliu = 4;
            }
            if (sender.Equals(img_wuliu_5))
            {
                img_wuliu_1.Source = "icon_Star.png";
                img_wuliu_2.Source = "icon_Star.png";
                img_wuliu_3.Source = "icon_Star.png";
                img_wuliu_4.Source = "icon_Star.png";
                img_wuliu_5.Source = "icon_Star.png";
                Wuliu = 5;
            }
        }
        /// <summary>
        /// 物品描述
        /// </summary>
        int Miaoshu =5;
        /// <summary>
        /// Star scores for the three rows, each from 1 to 5 and starting at 5. They are shop-wide,
        /// so every product in a submission gets the same Speed, Attitude and Character values.
        /// </summary>
        int Wuliu = 5;
        int Taidu = 5;
        /// <summary>
        /// 文本框编辑事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Text_Changed(object sender, TextChangedEventArgs e)
        {
            // Copies the editor's new text into the bound product's CommentCenxt, which is the
            // text that gets posted.
            var MyOrders = ((Editor)sender).BindingContext as OrderProduct;
            string oldText = e.OldTextValue;
            string newText = e.NewTextValue;
            for (int i = 0; i < orderproduct.Count; i++)
            {
                if (MyOrders.Guid == orderproduct[i].Guid)
                {
                    orderproduct[i].CommentCenxt = newText;
                }
            }
        }
        /// <summary>
        /// 发布按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void Btn_Issued_clicked(object sender, EventArgs e)
        {
            // One Guid and one timestamp per submission, shared by every product's entry. This
            // local Guid hides the page's Guid property inside the method.
            Guid Guid = System.Guid.NewGuid();
            DateTime DT = System.DateTime.Now;
            string TempData = string.Empty;
            string Login = string.Empty;
            // The button's text decides the identity sent. The publish button sends the member
            // login ID, and any other button sends a fixed anonymous-buyer label as MemLoginID.
            if (((Button)sender).Text == "发表评论")
            {
                Login = Models.LoginClass.Login_MemLoginID;
            }
            else
            {
                Login = "匿名买家";
            }
            // All three shop scores must be nonzero. Otherwise only a toast asks the user to rate
            // the service.
            if (Miaoshu != 0 && Taidu != 0 && Wuliu != 0)
            {
                // All queued photos are uploaded before any review is built. The result maps the
                // same keys to server image paths.
                Dictionary<string, string> PicDicList = await PostImg(dic1);
                string PicList = string.Empty;
                for (int i = 0; i < orderproduct.Count; i++)
                {
                    foreach (var item2 in PicDicList)
                    {
                        // A key belongs to a product if it contains that product's Guid text,
                        // since each key is the Guid plus a counter. The paths are joined with
                        // commas and the last comma is trimmed; for example, paths p1 and p2 give
                        // "p1,p2".
                        if (item2.Key.Contains(orderproduct[i].Guid.ToString()))
                        {
                            PicList += item2.Value + ",";
                        }
                    }
                    if (PicList.Length > 0)
                    {
                        PicList = PicList.Substring(0, PicList.Length - 1);
                    }
                    string imgJson = Convert.ToBase64String(orderproduct[i].Img1Byte ?? new byte[0]).Replace("+", "%2B");
                    // Each product becomes one JSON object built by concatenation. Text fields go
                    // through JsonText so quotes and backslashes are escaped, numbers are inserted
                    // raw, and CommentTime uses DateTime's culture-dependent ToString. Each object
                    // ends with a comma that the final step removes.
                    string eachData = "{\"CommentType\":" + orderproduct[i].CommentType +
                                                      ",\"Guid\":\"" + Guid.ToString().Trim() +
                                                         "\",\"Speed\":" + Wuliu +
                                                      ",\"Attitude\":" + Taidu +
                                                     ",\"Character\":" + Miaoshu +
                                                       ",\"Comment\":\"" + JsonText(orderproduct[i].CommentCenxt) +
                                                 "\",\"ProductGuid\":\"" + JsonText(orderproduct[i].ProductGuid) +
                                                     "\",\"MemLoginID\":\"" + JsonText(Login) +
                                                 "\",\"ShopLoginId\":\"" + JsonText(orderproduct[i].ShopID) +
                                                    "\",\"CommentTime\":\"" + DT +
                                                   "\",\"OrderGuid\":\"" + JsonText(orderproduct[i].OrderInfoGuid) +
                                                   "\",\"ProductName\":\"" + JsonText(orderproduct[i].ProductName) +
                                                  "\",\"ProductPrice\":" + orderproduct[i].ShopPrice +
                                                      ",\"ShopName\":\"" + JsonText(orderproduct[i].ShopID) +
                                                       "\",\"imgjson\":\"" + JsonText(PicList) +
                                                            "\"},";
                    // Reset so the next product's paths don't pile onto this one's.
                    PicList = "";
                    TempData += eachData;
                }
                AsyncMsg Post = new AsyncMsg();
                // Drops the last trailing comma and wraps the objects in an array; for example,
                // two products give json=[{...},{...}]. With no products TempData is empty and
                // Remove throws ArgumentOutOfRangeException, so at least one product is required.
                string PostData = "json=[" + TempData.Remove(TempData.Length - 1, 1) + "]";//拼接传输的json
                string Url = Common.appDomain + "ProductComment/Add/";
                // The handler is attached before the post is sent.
                Post.Completion += (senders, ee) =>
                {
                    JObject OK = NetHelper.LoadTryTwo(senders.ToString());
                    // Success requires the parsed response's "return" field to equal "200". The
                    // HUD and navigation are posted to the main thread whichever thread raises
                    // Completion. On success, the all-orders page opens and this page is removed
                    // from navigation.
                    if (!string.IsNullOrEmpty(OK.ToString()) && OK["return"].ToString().Equals("200"))//传输完成
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success("评论成功");
                            ViewHelper.OpenPage(new AllOrderPage(), false, false);
                            ViewHelper.RemovePage(this);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Dismiss();
                            ihud.Show_Error("评论失败");
                        });
                    }
                };
                NetHelper.Post_FormData(Url,PostData,Post);
            }
            else
            {
                ihud.Show_Toast("请为店铺的服务评分");
            }

        }


        void Btn_NoIssued_clicked(object sender, EventArgs e)
        {
            ViewHelper.ClosePage();
        }

        /// <summary>
        /// Escapes a value for use inside a JSON string that is already quoted.
        /// JsonConvert.ToString gives a quoted, escaped literal, and its outer quotes are cut off.
        /// For example, a"b becomes "a\"b" and then a\"b; null becomes empty text.
        /// </summary>
        private static string JsonText(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string quoted = JsonConvert.ToString(value.ToString());
            return quoted.Substring(1, quoted.Length - 2);
        }
        /// <summary>
        /// 调用相机
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void TapGestureRecognizer_Camera(object sender, EventArgs args)
        {
            // Remembers which row's photo area was tapped, so AddImage targets that row. It opens
            // the photo-source overlay if any of the five slots is free; with all five filled, an
            // alert is shown and the overlay stays closed.
            var MyOrders = ((StackLayout)sender).BindingContext as OrderProduct;
            Guid = MyOrders.Guid;
            if (MyOrders.Img1 == null || MyOrders.Img2 == null || MyOrders.Img3 == null || MyOrders.Img4 == null || MyOrders.Img5 == null)
            {
                Stack_black.IsVisible = true;
                Stack_PickType.IsVisible = true;
            }
            else
            {
                DisplayAlert("温馨提示", "您上传的图片已达上限", "确定", "取消");
            }
        }

        /// <summary>
        /// 流文件转byte[]
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            // Reads the whole stream into a buffer sized by Length, so the stream must be
            // seekable. Rewinding it afterwards lets the same stream feed the displayed
            // ImageSource.
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }

        /// <summary>
        /// byte[]转Base64String
        /// </summary>
        public string ByteToBase64String(byte[] Array)
        {
            // Standard Base64 with each + replaced by %2B. For example, the bytes FB EF encode to
            // ++8= and become %2B%2B8=.
            string json = Convert.ToBase64String(Array).Replace("+", "%2B");
            return json;
        }
        public string ImgRelease = string.Empty; 

        /// <summary>
        /// 上传图片的方法
        /// </summary>
        private async Task<Dictionary<string, string>> PostImg(Dictionary<string, string> openWith)
        {
            // Uploads run one after another, because each await finishes before the next image is
            // sent. Each request body is a one-field JSON object holding the encoded image. The
            // reply's ImgPath is stored under the original key, so Btn_Issued_clicked can match
            // paths to products by Guid.
            Dictionary<string, string> resultDic = new Dictionary<string, string>();
            string Url = Common.appDomain + "ProductComment/ImgSave/";
            foreach (var item in openWith)
            {
                //POST传输图片
                string Postdata = "";
                string imgJson = "{\"content\":\"" + item.Value + "\"}";
                Postdata += imgJson;
                // If a reply has no ImgPath, ToString throws here, and the whole submission stops
                // before any review is posted.
                JObject Datass = NetHelper.LoadTryTwo(await NetHelper.PostData(Url, Postdata));
                resultDic.Add(item.Key, Datass["ImgPath"].ToString());
            }
            return resultDic;
        }
    }
}
