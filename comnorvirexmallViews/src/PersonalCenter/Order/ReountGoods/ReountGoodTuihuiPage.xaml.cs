/*
 * Page for requesting a refund or a goods return on one ordered product. OnAppearing sets the page
 * up once: when Type is "tuihuo" it shows the goods-status row and forces State to -1 until a
 * status is picked, and otherwise it shows the refund-data row; it then draws the product from
 * Order. One tap recognizer routes the tappable views through Tap_Tapped, which opens the status
 * or reason popups and the picture pickers. Tapping a reason computes the highest refundable
 * amount into Sum, and each picked picture is resized, uploaded by Postimg and its returned path
 * kept per slot. Btn_Submit_clicked checks State, the reason and the amount, then sends everything
 * in one GET request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using norvirex.CommonControls;

namespace com.norvirex.mall.Views.PersonalCenter.Order.ReountGoods
{
    public partial class ReountGoodTuihuiPage : ContentPage
    {
        /// <summary>
        /// Highest amount that may be refunded. It is set from the computed paid price each time a
        /// reason row is tapped and stays 0 until then.
        /// </summary>
        decimal Sum = 0;

        List<RefundReason> _MemberAddressList;
        /// <summary>
        /// Refund reasons shown in listView_Reason. The getter lazily creates an empty list that is
        /// not bound to the view, and only the setter rebinds ItemsSource, so new data must be
        /// assigned rather than added in place.
        /// </summary>
        List<RefundReason> MemberAddressList
        {
            get
            {
                if (_MemberAddressList == null)
                {
                    _MemberAddressList = new List<RefundReason>();
                }
                return _MemberAddressList;
            }
            set
            {
                _MemberAddressList = value;
                listView_Reason.ItemsSource = _MemberAddressList;
            }
        }

        public string Ems = string.Empty;
        /// <summary>
        /// One recognizer is shared by every tappable view, and Tap_Tapped tells them apart by
        /// sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        iReduceImage ReduceImage = DependencyService.Get<iReduceImage>();
        /// <summary>
        /// Set by the caller before the page appears: "tuihuo" selects the goods-return layout, and
        /// any other value selects the refund layout.
        /// </summary>
        public string Type = string.Empty;
        /// <summary>
        /// Sent both as the reason-list state and as RefundType. It is -1 while the goods status is
        /// unchosen, 1 after lbl_sdh and 0 after lbl_wsdh; it stays 2 when Type is not "tuihuo".
        /// </summary>
        int State = 2;
        /// <summary>
        /// Lets the setup in OnAppearing run only on the first appearance, so later appearances
        /// neither add a second product row nor reset State.
        /// </summary>
        bool isLoad = true;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (isLoad)
            {
                // A return needs the goods status picked first, so State starts at -1 and
                // Stack_tkyy refuses to open the reasons until it changes.
                if (Type.Equals("tuihuo"))
                {
                    Stack_TuikuanData.IsVisible = false;
                    Stack_huowuzt.IsVisible = true;
                    State = -1;
                }
                else
                {

                    Stack_TuikuanData.IsVisible = true;
                    Stack_huowuzt.IsVisible = false;
                }
                // LoadShopData reads Order, which must be set before the page first appears.
                LoadShopData();
                SetSize();
                isLoad = false;
            }
        }
        private void SetSize()
        {
            // A Label serves only as a size holder: set as BindingContext, it exposes
            // HeightRequest (13% of screen width) and WidthRequest (15%) to the page's bindings.
            Label lblpic = new Label();
            lblpic.HeightRequest = App.ScreenWidth * 0.13;
            lblpic.WidthRequest = App.ScreenWidth * 0.15;
            this.BindingContext = lblpic;//绑定背景图

        }
        /// <summary>
        /// Ordered product being refunded. It supplies the price, image, name and attributes shown
        /// on the page and the ids sent on submit.
        /// </summary>
        public OrderProduct Order { get; set; }

        public ReountGoodTuihuiPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);

            tap.Tapped += Tap_Tapped;
            img_black.GestureRecognizers.Add(tap);
            Stack_huowuzt.GestureRecognizers.Add(tap);
            st_top.GestureRecognizers.Add(tap);
            Stack_tkyy.GestureRecognizers.Add(tap);
            lbl_sdh.GestureRecognizers.Add(tap);
            lbl_wsdh.GestureRecognizers.Add(tap);
            img_Camera1.GestureRecognizers.Add(tap);
            img_Camera2.GestureRecognizers.Add(tap);
            img_Camera3.GestureRecognizers.Add(tap);

            // Clearing the selection at once leaves no row highlighted, and the choice itself is
            // handled in ItemTapped.
            listView_Reason.ItemSelected += (sender, e) =>
             {
                 listView_Reason.SelectedItem = null;
             };
            listView_Reason.ItemTapped += ListView_Reason_ItemTapped;
        }

        private void ListView_Reason_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Marks only the tapped reason as checked, comparing rows by reference.
                RefundReason re = (RefundReason)e.Item;
                foreach (RefundReason item in MemberAddressList)
                {
                    if (re == item)
                    {
                        item.img = "icon_Check.png";
                    }
                    else
                    {
                        item.img = "icon_CarNoCheck.png";
                    }
                }

                // FavourHongBao share of this product: BuyPrice scaled by FavourHongBao over
                // (FavourHongBao + ShouldPayPrice). Example: BuyPrice 100, FavourHongBao 10 and
                // ShouldPayPrice 90 give 100 / 100 * 10 = 10.
                decimal density = this.Order.BuyPrice / (LoginClass.FavourHongBao + LoginClass.ShouldPayPrice) * LoginClass.FavourHongBao;
                // Takes off the VoucherMoney share the same way, rounds to two decimals, then
                // subtracts the FavourHongBao share; with VoucherMoney 0 the example gives 100.00
                // - 10 = 90.00. If either denominator is 0 the division throws, the empty catch
                // swallows it, and only the check marks have changed.
                string j = (this.Order.BuyPrice - (this.Order.BuyPrice / (LoginClass.VoucherMoney + LoginClass.ShouldPayPrice) * LoginClass.VoucherMoney)).ToString("0.00");
                j = ((Convert.ToDecimal(j)) - density).ToString("0.00");

                // The summary names the voucher and the FavourHongBao share only when each one is
                // above zero.
                if (LoginClass.VoucherMoney > 0)
                {
                    lbl_tksm.Text = "商品价格¥" + this.Order.BuyPrice + ",使用优惠券¥" + LoginClass.VoucherMoney + ",实际支付¥" + j;
                    if (density > 0)
                    {
                        lbl_tksm.Text = "商品价格¥" + this.Order.BuyPrice + ",使用优惠券¥" + LoginClass.VoucherMoney + "使用红包¥" + density.ToString("0.00") + ",实际支付¥" + j;
                    }
                }
                else
                {
                    lbl_tksm.Text = "商品价格¥" + this.Order.BuyPrice + ",实际支付¥" + j;
                    if (density > 0)
                    {
                        lbl_tksm.Text = "商品价格¥" + this.Order.BuyPrice + ",使用红包¥" + density.ToString("0.00") + ",实际支付¥" + j;
                    }
                }
                // The computed amount pre-fills the amount field and becomes the cap that
                // Btn_Submit_clicked checks against.
                ety_number.Text = j.ToString();
                Sum = Convert.ToDecimal(j);
                lbl_tkyy.Text = re.Reason;
                // Storing the reason text is what lets submit pass its reason check, and the popup
                // closes afterward.
                RefundReason = re.Reason;
                st_fenxiang.IsVisible = false;
                st_top.IsVisible = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stays empty until a reason row is tapped and the amount computation succeeds.
        /// </summary>
        string RefundReason = string.Empty;
        /// <summary>
        /// Every tappable view lands here. The sender checks are independent, and each sender
        /// matches one branch.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_black))
            {
                ViewHelper.ClosePage();
            }
            // Opens the popup with the goods-status choice in place of the reason list.
            if (sender.Equals(Stack_huowuzt))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    st_top.IsVisible = true;
                    st_fenxiang.IsVisible = true;
                    listView_Reason.IsVisible = false;
                    Stack_HWZT.IsVisible = true;
                });
            }
            if (sender.Equals(lbl_sdh))
            {
                // Picking a status sets State and closes the popup, and a reason chosen earlier is
                // kept.
                lbl_huowuzt.Text = "已收到货";
                st_fenxiang.IsVisible = false;
                st_top.IsVisible = false;
                State = 1;
            }
            if (sender.Equals(lbl_wsdh))
            {
                lbl_huowuzt.Text = "未收到货";
                st_fenxiang.IsVisible = false;
                st_top.IsVisible = false;
                State = 0;
            }
            // st_top acts as the backdrop: tapping it hides the popup and both of its lists.
            if (sender.Equals(st_top))
            {
                st_top.IsVisible = false;
                st_fenxiang.IsVisible = false;
                listView_Reason.IsVisible = false;
                Stack_HWZT.IsVisible = false;
            }

            if (sender.Equals(Stack_tkyy))
            {
                // Reasons depend on State, so they are fetched only once the goods status is
                // known, and fetched again on each opening.
                if (State.Equals(-1))
                {
                    ihud.Show_Toast("请选择货物状态");
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadReuntState();
                        listView_Reason.IsVisible = true;
                        st_top.IsVisible = true;
                        st_fenxiang.IsVisible = true;
                        Stack_HWZT.IsVisible = false;
                    });
                }
            }
            if (sender.Equals(img_Camera1))
            {
                // DisplayAlert returns true for the camera button and false for the album button;
                // either way the picture goes into the tapped slot.
                if (await DisplayAlert("提示", "选取图片", "相机", "相册"))
                {
                    CrameData(img_Camera1);
                }
                else
                {
                    photoData(img_Camera1);
                }
            }
            if (sender.Equals(img_Camera2))
            {
                if (await DisplayAlert("提示", "选取图片", "相机", "相册"))
                {
                    CrameData(img_Camera2);
                }
                else
                {
                    photoData(img_Camera2);
                }
            }
            if (sender.Equals(img_Camera3))
            {
                if (await DisplayAlert("提示", "选取图片", "相机", "相册"))
                {
                    CrameData(img_Camera3);
                }
                else
                {
                    photoData(img_Camera3);
                }
            }
        }

        private void LoadReuntState()
        {
            // Asks for the reason list that matches the current State. The callback parses the
            // "Data" array and assigns it on the main thread, because the setter touches
            // listView_Reason.
            AsyncMsg Am = new AsyncMsg();
            string Url = Common.appDomain + "getrefundreason/?state=" + State;
            Am.Completion += (Object Result, String ee) => {
                var list = NetHelper.LoadTry<RefundReason>(Result, "Data");
                Device.BeginInvokeOnMainThread(() =>
                {
                    MemberAddressList = list;
                });
            };
            NetHelper.GetStringByUrl(Url, Am);
        }
        /// <summary>
        /// 绑定商家下商品数据
        /// </summary>
        private void LoadShopData()
        {
            // Builds one horizontal row with the product image at a third of the screen width and
            // the name and attributes stacked beside it, then appends it to Stack_Content; each
            // call appends another row.
            StackLayout Goodscheck = new StackLayout() { Orientation = StackOrientation.Horizontal };
            Goodscheck.Children.Add(new Image { Source = Order.ProductImg, WidthRequest = App.ScreenWidth / 3 });
            StackLayout Goodsstack7 = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand };
            Goodsstack7.Children.Add(new Label()
            {
                Text = Order.ProductName,
                HeightRequest = 60,
                TextColor = Color.FromHex("#979797")
            });
            Goodsstack7.Children.Add(new StackLayout()
            {
                Children =
                {
                    new Label()
                    {
                        Text=Order.Attributes,
                        TextColor = Color.FromHex("#979797"),
                        HorizontalOptions=LayoutOptions.Start,
                        FontSize=com.norvirex.mall.Controls.Style.FontSize
                    }
                },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            Goodscheck.Children.Add(Goodsstack7);
            var view_Goodscheck = Goodscheck;
            Stack_Content.Children.Add(view_Goodscheck);
        }
        private void Btn_Submit_clicked(object senders, EventArgs e)
        {
            // Needs both a chosen goods status (for returns) and a tapped reason; otherwise the
            // reason toast is shown.
            if (!State.Equals(-1) && !string.IsNullOrEmpty(RefundReason))
            {
                // Empty or non-numeric text in the amount field is treated like an amount above
                // the maximum.
                decimal amount;
                if (decimal.TryParse(ety_number.Text, out amount) && amount <= Sum)
                {
                    // Joins the uploaded paths in slot order, prefixing each path after img1 with
                    // a comma whether or not img1 is set.
                    string img = string.Empty;
                    if (!string.IsNullOrEmpty(img1))
                    {
                        img = img1;
                    }
                    if (!string.IsNullOrEmpty(img21))
                    {
                        img = img + "," + img21;
                    }
                    if (!string.IsNullOrEmpty(img31))
                    {
                        img = img + "," + img31;
                    }

                    AsyncMsg Am = new AsyncMsg();
                    string Url = Common.appDomain + "newreturnofgoods0522/?";
                    // State goes out as RefundType. The amount, reason and description are
                    // URL-escaped, and the other values are appended as they are.
                    Url = Url + "OrderID=" + Order.OrderInfoGuid + "&Productguid=" + Order.ProductGuid + "&RefundType=" + State + "&RefundMoney=" + Uri.EscapeDataString(ety_number.Text) + "&RefundReason=" + Uri.EscapeDataString(RefundReason) + "&RefundContent=" + Uri.EscapeDataString(ety_counet.Text ?? string.Empty) + "&RefundImg=" + img + "&MemloginId=" + LoginClass.Login_MemLoginID + "&shopid=" + Order.ShopID + "&OrderProductGuid=" + Order.Guid;
                    Am.Completion += (Object Result, String ee) =>
                   {
                       // "true" is tested before "false" and "error", so a reply containing
                       // several of these counts as success, and a reply with none of them shows
                       // nothing.
                       if (Result.ToString().Contains("true"))
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               ihud.Show_Toast("申请成功，等待商家退款");
                               ViewHelper.ClosePage();
                           });
                       }
                       else if (Result.ToString().Contains("false"))
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               ihud.Show_Toast("申请失败");
                           });
                       }
                       else if (Result.ToString().Contains("error"))
                       {
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               ihud.Show_Toast("申请异常");
                           });
                       }
                   };
                    NetHelper.GetStringByUrl(Url, Am);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("退款金额不能大于最高可退款金额");
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请填写退款原因");
                });
            }
        }
        /// <summary>
        /// Takes a medium-size photo and shows it in stact, stopping when no camera is available or
        /// no file comes back. The media file is disposed when the image source first asks for the
        /// stream.
        /// </summary>
        private async void Crame(Image stact)
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                return;
            }
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                Directory = "Sample",
                Name = "test.jpg"
            });
            if (file == null)
            {
                return;
            }
            var stream = file.GetStream();
            stact.Source = ImageSource.FromStream(() =>
            {
                file.Dispose();
                return stream;
            });
        }
        /// <summary>
        /// Camera path used by Tap_Tapped. On the main thread it checks for a camera and takes a
        /// photo named by a millisecond timestamp. The continuation then shows the photo in stact
        /// via the main thread, and separately reads it, resizes it to 400 by 600 and uploads it
        /// through Postimg for that slot.
        /// </summary>
        private void CrameData(Image stact)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    ViewHelper.AppNavigationPage.DisplayAlert("无法打开摄像头", "当前没有可用的摄像头设备!", "知道了");
                    return;
                }
                string fileName = DateTime.Now.ToString("yyMMddHHmmssfff") + ".jpg";
                CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Dalrenor", Name = fileName }).ContinueWith(t =>
                  {
                      // A null result ends the flow with nothing shown or uploaded.
                      MediaFile PhotoFile = t.Result;
                      if (PhotoFile == null)
                          return;
                      Device.BeginInvokeOnMainThread(() =>
                      {
                          Image img = stact;
                          img.Source = ImageSource.FromStream(() =>
                          {
                              var stream2 = PhotoFile.GetStream();
                              PhotoFile.Dispose();
                              return stream2;
                          });
                      });

                      // A second stream feeds the upload, apart from the one the image source
                      // opens.
                      var stream = PhotoFile.GetStream();

                      var bArray1 = StreamToBytes(stream);
                      var newBArray = ReduceImage.ResizeImage(bArray1, 400, 600);
                      var b64 = ByteToBase64String(newBArray);
                      Postimg(b64, stact);
                  });
            });

        }
        /// <summary>
        /// Picks a medium-size gallery picture, resizes it to 400 by 600 and encodes it like
        /// photoData, then shows the picked stream in img.
        /// </summary>
        private async void photo(Image img)
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert("Photos Not Supported", ":( Permission not granted to photos.", "OK");
                return;
            }
            MediaFile file = await CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
            });

            if (file == null)
                return;
            var stream = file.GetStream();

            var bArray1 = StreamToBytes(stream);
            var newBArray = ReduceImage.ResizeImage(bArray1, 400, 600);
            var b64 = ByteToBase64String(newBArray);

            img.Source = ImageSource.FromStream(() =>
            {
                file.Dispose();
                return stream;
            });
        }
        /// <summary>
        /// Gallery path used by Tap_Tapped, working like CrameData: it checks pick support on the
        /// main thread, shows the picked picture in img, and uploads a 400 by 600 resized copy
        /// through Postimg for that slot.
        /// </summary>
        private void photoData(Image img)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    ViewHelper.AppNavigationPage.DisplayAlert("无法打开相册", "本APP未有权限进行此操作!", "知道了");
                    return;
                }
                CrossMedia.Current.PickPhotoAsync(null).ContinueWith(t =>
                {
                    MediaFile file = t.Result;
                    if (file == null)
                        return;
                    Stream stream = null;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img.Source = ImageSource.FromStream(() =>
                        {
                            stream = file.GetStream();
                            file.Dispose();
                            return stream;
                        });
                    });

                    var stream2 = file.GetStream();

                    var bArray1 = StreamToBytes(stream2);
                    var newBArray = ReduceImage.ResizeImage(bArray1, 400, 600);
                    var b64 = ByteToBase64String(newBArray);
                    Postimg(b64, img);
                });
            });
        }
        /// <summary>
        /// Needs a stream that reports Length and can seek. It reads up to Length bytes in one Read
        /// call, then rewinds to the start so the same stream can be read again.
        /// </summary>
        public byte[] StreamToBytes(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            // 设置当前流的位置为流的开始 
            stream.Seek(0, SeekOrigin.Begin);
            return bytes;
        }
        /// <summary>
        /// Standard Base64 with only '+' turned into %2B; '/' and '=' are left unchanged.
        /// </summary>
        public string ByteToBase64String(byte[] Array)
        {
            return Convert.ToBase64String(Array).Replace("+", "%2B");
        }

        /// <summary>
        /// Server paths of the uploaded pictures for slots 1 to 3, each empty until its upload
        /// succeeds. Submit joins them into RefundImg.
        /// </summary>
        string img1 = string.Empty;
        string img21 = string.Empty;
        string img31 = string.Empty;
        /// <summary>
        /// The uploaded path goes to the slot whose picture it is: img1, img21 or img31 for
        /// img_Camera1, 2 or 3.
        /// </summary>
        private void Postimg(string img, Image slot)
        {
            AsyncMsg Am = new AsyncMsg();
            string Url = Common.appDomain + "ProductComment/RefundImgSave/";
            // A reply containing "error" shows a toast and leaves the slot's path unchanged, and
            // any other reply must parse and hold ImgPath.
            Am.Completion += (Object Result, String ee) =>
            {
                if (Result.ToString().Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("上传失败");
                    });
                }
                else
                {
                    var ii = NetHelper.LoadTryTwo(Result.ToString());
                    var imgspath = ii["ImgPath"].ToString();
                    // A new picture in a slot replaces that slot's path.
                    if (slot == img_Camera1)
                    {
                        img1 = imgspath;
                    }
                    else
                    {
                        // Any Image other than img_Camera1 and img_Camera2 fills img31.
                        if (slot == img_Camera2)
                        {
                            img21 = imgspath;
                        }
                        else
                        {
                            img31 = imgspath;
                        }
                    }
                }
            };
            // The Base64 text is placed into the JSON body without further escaping.
            NetHelper.Post_Data(Url, "{\"content\":\"" + img + "\"}", Am);
        }
    }
}
