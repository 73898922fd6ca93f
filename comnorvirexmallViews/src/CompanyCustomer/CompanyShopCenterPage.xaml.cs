/*
 * Shows a paged, two-column list of free VIP products, a bar with the gift bag's item count and
 * total price, and a slide-up share sheet. OnAppearing sizes the header, asks for the next product
 * page, greys out the QQ targets on iOS, and picks either the list button or the gift-bag bar from
 * login and VIP state. When it picks the bar, it also fetches the bag count and price. Product
 * pages arrive through 获取免费送商品, which is guarded by the loading flag and advances the index page
 * counter. Scrolling near the end of ShopData calls it again. Taps on nine views share one
 * recognizer and are told apart by sender in Tap_Tapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using com.norvirex.mall.Views.PersonalCenter;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyShopCenterPage : ContentPage
    {
        //赠品袋集合
        public ObservableCollection<Product> ShopData
        {
            // Creates the collection on first read, so Add calls and Count checks never see null.
            // Each entry is one display row that holds up to two products.
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }

        private ObservableCollection<Product> _ShopData;

        /// <summary>
        /// This single recognizer is attached to all nine tappable views in the constructor, so
        /// Tap_Tapped must tell them apart by comparing sender.
        /// </summary>
        TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Set while a product page request is in flight. Every exit path of the request clears it,
        /// so a failed or empty page does not block later requests.
        /// </summary>
        private bool loading;
        private iHUD ihud = DependencyService.Get<iHUD>();
        private iWX iwx = DependencyService.Get<iWX>();
        private iQQ iqq = DependencyService.Get<iQQ>();

        /// <summary>
        /// Cleared on iOS in OnAppearing. While false, both QQ targets show a toast instead of
        /// sharing.
        /// </summary>
        private bool QQState = true;

        /// <summary>
        /// Page number for the next product request, starting at 1. It advances only after a
        /// non-empty page has been split into rows.
        /// </summary>
        private int index = 1;
        public CompanyShopCenterPage()
        {
           
            InitializeComponent();
            // On iPhone X devices, adds 35 units at the top and 15 at the bottom around the whole
            // page.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
          

            NavigationPage.SetHasNavigationBar(this, false);
            // The handler is subscribed before the recognizer is attached to the views, and one
            // subscription serves all of them.
            tap.Tapped += Tap_Tapped;




            img_Close.GestureRecognizers.Add(tap);
            Stack_list.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);

            // Infinite scroll: the handler loads more rows as rows near the end of the list come
            // into view.
            List_vip.ItemAppearing += List_vip_ItemAppearing;



        }




        private void List_vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // With more than three rows, the third row from the end starts the next page. For
            // example, after one page of 10 products there are 5 rows, so row 2 appearing triggers
            // the load. The loading flag absorbs repeated triggers.
            if (ShopData.Count > 3)
            {
                if (e.Item as Product == ShopData[ShopData.Count - 3])
                {
                    获取免费送商品();
                }
            }

            // Once there are more than six rows and row 4 has been shown, lbl_top becomes visible.
            // The same threshold gates the scroll-to-top in TapGestureRecognizer_Tapped_2.
            if (ShopData.Count > 6)
            {
                if ((Product)e.Item == ShopData[4])
                {
                    lbl_top.IsVisible = true;
                }
            }

        }

        /// <summary>
        /// The share link, title, text and image are built before dispatch and are used by all four
        /// share targets. The link carries the current member login ID as the recommender.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {   //添加点击事件
            var Shareurl = Common.wfxDomain + "VipProductListTake.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
            string title = "好物vip会员说明";
            string content = "加入好物vip会员，享8大特权，轻轻松松月入万元 免费商品领不完！";
            string 分享图片 = "https://wfx.example/images/vip/free.jpg";
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(Stack_list))
            {
                ViewHelper.OpenPage(new VIPShopList(),false,false);
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Opening: the sheet slides 200 units down, the dimming overlay is shown, then the
                // sheet slides back into place. Each step waits for its 250 ms animation to
                // finish.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 0, 250);
                st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the overlay or the close image hides the overlay first, then slides the
                // sheet down before hiding it.
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(img_Share_Close))
            {
                st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_fenxiang.IsVisible = false;

            }
            else if (sender.Equals(Stack_WXF))
            {

                // The fourth argument picks the WeChat destination, "Chat" here and "Friends" for
                // the next target.
                iwx.shareWebPage(Shareurl,
                      title,
                      content,
                      "Chat",
                      分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl,
                       title,
                       content,
                       "Friends",
                       分享图片);

            }
            else if (sender.Equals(Stack_HY))
            {

               
                // QQState is false only after OnAppearing has run on iOS. Until then both QQ
                // targets call iqq, passing "hy" or "kj" as the last argument.
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");

                    });
                }
                else
                {
                    iqq.QQShare(Shareurl,
                      title,
                      content,
                      分享图片,
                      "hy");
                }
            }
            else if (sender.Equals(Stack_KJ))
            {
                if (QQState == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("正在开通敬请期待");

                    });
                }
                else
                {

                    iqq.QQShare(Shareurl,
                           title,
                           content,
                           分享图片,
                           "kj");
                }

            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();


            // Both heights scale with screen width. For a width of 375 they are 75 and 176.25.
            grid_vip.HeightRequest = App.ScreenWidth * 0.2;
            img_top.HeightRequest = App.ScreenWidth * 0.47;

            // This runs on every appearance and uses the current index, so returning to the page
            // appends the following page to the rows already shown.
            获取免费送商品();


            // The iOS branch only changes QQState and the two label colours, so the QQ share
            // targets stay tappable but answer with a toast.
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    QQState = false;
                    lbl_HY.TextColor = Color.FromHex("#9a999a");
                    lbl_KJ.TextColor = Color.FromHex("#9a999a");


                });
            }
            if (LoginClass.IsLogin)
            {
               
                // Members who are unconfirmed or have unconfirmed money above zero see the
                // gift-bag bar and get a fresh count and price.
                if (LoginClass.IsComfirmVip.Equals("0") || LoginClass.NoComfirmMoney > 0)
                {
                    获取赠品袋数量和总价();
                    Stack_list.IsVisible = false;
                    Stack_Shopcar.IsVisible = true;
                }
                else
				{
                    // In this branch NoComfirmMoney is not above zero. A value equal to 0 shows
                    // the list button, and any other value shows the gift-bag bar.
                    if(LoginClass.NoComfirmMoney.Equals(0))
                    {
                        Stack_list.IsVisible = true;
                        Stack_Shopcar.IsVisible = false;
                    }
                    else
                    {
                        获取赠品袋数量和总价();
                        Stack_list.IsVisible = false;
                        Stack_Shopcar.IsVisible = true;
                    }

                  
				}
                
            }
            else
            {
                // Logged-out users get a zero summary, and no server request is made.
                lbl_Number.Text = "已选:0件";
                lbl_ShopPrice.Text = "¥0";
            }
        }

        /// <summary>
        /// Loads one page of ten products and folds them into two-product rows appended to
        /// ShopData. Completion and Cancel must both clear loading.
        /// </summary>
        void 获取免费送商品()
        {   //显示加载滚动条
            if (loading)
            {
                return;
            }
            loading = true;



            AsyncMsg getdatas = new AsyncMsg();
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });



            // The page size is fixed at 10 here, so a full page becomes five rows.
            string url = Common.appDomain + "VipProductListTake/?pageid=" + index + "&pagesize=10";
            getdatas.Completion += (senders, ee) =>
            {
                try
                {
                    List<Product> GetDatas = new List<Product>();
                    // The raw response is checked for the text "error" before any parsing. If
                    // found, the page counter is not advanced.
                    if (senders.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            ihud.Show_Toast("服务端数据错误~");
                        });
                        loading = false;
                        return;
                    }
                    GetDatas = NetHelper.LoadTry<Product>(senders, "Data");
                    // An empty page stops paging for now without incrementing index, so the next
                    // trigger requests the same page again.
                    if (GetDatas.Count == 0)
                    {
                        if (ViewHelper.mainview.IsVisible)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = false;
                            });
                        }
                        loading = false;
                        return;
                    }

                    var list1 = new List<Product>();
                    // Even indexes start a new row, and odd indexes fill the right half of row i /
                    // 2. With 5 products, rows 0 and 1 are full, and the loop sets no right-half
                    // fields on row 2.
                    for (int i = 0; i < GetDatas.Count; i++)
                    {
                        GetDatas[i].ShopPricemoneny = "¥" + GetDatas[i].ShopPrice.ToString();

                        // Each image is half of the screen width less 30. A width of 375 gives
                        // 172.5.
                        GetDatas[i].imageH = (App.ScreenWidth - 30) / 2;
                        GetDatas[i].State = true;
                        if (i % 2 == 0)
                        {
                            list1.Add(GetDatas[i]);
                        }
                        else if (!string.IsNullOrEmpty(GetDatas[i].Name.ToString()))
                        {
                            list1[i / 2].Name1 = GetDatas[i].Name;
                            list1[i / 2].Guid1 = GetDatas[i].Guid;
                            list1[i / 2].OriginalImage1 = GetDatas[i].OriginalImage;
                            list1[i / 2].State1 = true;
                            list1[i / 2].ShopPricemoneny1 = GetDatas[i].ShopPricemoneny;
                        }
                        else
                        {
                            list1[i / 2].State1 = false;
                        }
                    }

                    // Each row is added through its own main-thread call, and ItemsSource is
                    // reassigned to the same collection each time.
                    foreach (Product item in new ObservableCollection<Product>(list1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData.Add(item);
                            List_vip.ItemsSource = ShopData;
                        });
                    }
                    // Advanced only after a page has been added, so a failed page is retried under
                    // the same number.
                    index++;
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                }
                catch
                {
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Toast("数据获取失败");
                    });
                }

            };
            // Network failure hides the spinner, shows a toast, dismisses the HUD, and clears
            // loading so a later scroll or appearance can retry.
            getdatas.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Toast("网络访问失败。请稍候重试");
                    ihud.Dismiss();
                });
                loading = false;
            };
            NetHelper.GetStringByUrl(url, getdatas);


        }

        /// <summary>
        /// The left half of a row: BindingContext is the row Product, and its own Guid names the
        /// product to open.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            //响应点击事件
            Product product = (Product)((StackLayout)sender).BindingContext;

            ViewHelper.OpenPage(new VipDetilPage { ProductGuid = product.Guid.ToString() },false,false);
        }

        /// <summary>
        /// The right half of a row opens the product whose fields were copied into Guid1 when the
        /// rows were built.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Product product = (Product)((StackLayout)sender).BindingContext;
            ViewHelper.OpenPage(new VipDetilPage { ProductGuid = product.Guid1.ToString() },false,false);
        }


        /// <summary>
        /// Fetches the member's gift-bag count and total, updates the summary labels and Btn_Car,
        /// and stores the total in LoginClass.BuyPrice for Btn_Car_ClickedAsync to check.
        /// Exceptions in the completion handler are swallowed, which leaves the labels as they
        /// were.
        /// </summary>
        void 获取赠品袋数量和总价()
        {
            var url = Common.appDomain + "sumVIPCartNumber/" + "?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg l = new AsyncMsg();
            l.Completion += (JsonData, Jsonee) =>
            {
                try
                {
                  JObject Jsonobj= NetHelper.LoadTryTwo(JsonData.ToString());
                    // A response that does not parse to an object is shown as an empty bag with
                    // the button disabled.
                    if(Jsonobj== null)
					{
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:0件";
                            lbl_ShopPrice.Text = "¥0";
                            Btn_Car.IsEnabled = false;
                            Btn_Car.TextColor = Color.Black;
                        });
                        return;
                    }

                    // "0" shows the count and price and enables checkout. LoginClass is updated
                    // only when both values parse.
                    if (Jsonobj["IsComfirm"].ToString().Equals("0"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:" + Jsonobj["BuyNumber"]?.ToString() + "件";
                            lbl_ShopPrice.Text = "¥" + Jsonobj["BuyPrice"]?.ToString();
                            decimal price;
                            int number;
                            // If either value fails to parse, BuyPrice and ShopNumber keep their
                            // previous values while the labels still show the raw text.
                            if(decimal.TryParse(Jsonobj["BuyPrice"]?.ToString(), out price) && int.TryParse(Jsonobj["BuyNumber"]?.ToString(), out number))
                            {
                                LoginClass.BuyPrice = price;
                                LoginClass.ShopNumber = number;
                            }
                           
                            Btn_Car.IsEnabled = true;
                            Btn_Car.TextColor = Color.White;
                        });
                    }
                    else if (Jsonobj["IsComfirm"].ToString().Equals("error"))
                    {
                        // "error" shows an empty bag and disables the button, but still records
                        // the server price when it parses.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:0 件";
                            lbl_ShopPrice.Text = "¥0";
                            decimal price;
                            if (decimal.TryParse(Jsonobj["BuyPrice"]?.ToString(), out price))
                            {
                                LoginClass.BuyPrice = price;
                            }

                            Btn_Car.IsEnabled = false;
                            Btn_Car.TextColor = Color.Black;
                        });
                    }
                    else if (Jsonobj["IsComfirm"].ToString().Equals("1"))
                    {
                        // "1" also shows zero, and changes the button text to "您已提交" as it
                        // disables the button.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:0 件";
                            lbl_ShopPrice.Text = "¥0";
                            Btn_Car.Text = "您已提交";
                            decimal price;
                            if (decimal.TryParse(Jsonobj["BuyPrice"]?.ToString(), out price))
                            {
                                LoginClass.BuyPrice = price;
                            }
                            
                            Btn_Car.IsEnabled = false;
                            Btn_Car.TextColor = Color.Black;
                        });
                    }
                }
                catch
                {
                }
            };

            // On request failure the summary is reset to zero and the button is disabled. BuyPrice
            // is set to 10000, not 0.
            l.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，获取数量错误");
                    lbl_Number.Text = "已选:0 件";
                    lbl_ShopPrice.Text = "¥0";
                    LoginClass.BuyPrice = 10000;
                    Btn_Car.IsEnabled = false;
                    Btn_Car.TextColor = Color.Black;
                });
            };
            NetHelper.GetStringByUrl(url, l);
        }
        /// <summary>
        /// Checkout gate: not logged in leads to login, which is told to come back here.
        /// Non-members are offered membership. Members go either to the gift bag or to the product
        /// list.
        /// </summary>
        private async void Btn_Car_ClickedAsync(object sender, EventArgs e)
        {
            //赠品袋去结算
            if (LoginClass.IsLogin == true)
            {
               
                // Members need Login_isWDStore not equal to 0 and IsPayVip not equal to "0".
                // Otherwise the alert below is shown.
                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {
                    if (LoginClass.IsComfirmVip.Equals("0") || LoginClass.NoComfirmMoney > 0)
                    {
                        // This uses BuyPrice as recorded by 获取赠品袋数量和总价, so its result depends on
                        // that request having completed.
                        if(LoginClass.BuyPrice == 0)
                        {
                            ihud.Show_Toast("亲，您的赠品袋还没有商品哦");
                        }
                        else
                        {
                            ViewHelper.OpenPage(new VipGiftBag(),false,false);
                        }
                       
                    }
                    else
                    {
                        ViewHelper.OpenPage(new VIPShopList(),false,false);
                    }
                }
                else
                {
                    // Only a "是" answer opens AgentOrderPage. Answering "否" does nothing.
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new AgentOrderPage(),false,false);
                        });
                    }
                }
            }
            else
            {
                
                // JumpType "vipshop" and JumpPage this are handed to LoginPage along with a
                // reference to this page.
                ViewHelper.OpenPage(new LoginPage { JumpType = "vipshop", JumpPage = this },false,false);
            }
            
        }

        /// <summary>
        /// Scrolls back to the first row under the same more-than-six-rows threshold that makes
        /// lbl_top visible. With fewer rows the tap does nothing.
        /// </summary>
        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            if (ShopData.Count > 6)
            {
                List_vip.ScrollTo(ShopData[0], ScrollToPosition.MakeVisible, true);
            }
        }

        /// <summary>
        /// Uses the same login and membership gate as Btn_Car_ClickedAsync, but qualifying members
        /// always go to VIPShopList without a gift-bag check.
        /// </summary>
        private async void Btn_LQ_Clicked(object sender, EventArgs e)
        {
            //VIP领取按钮
            if (LoginClass.IsLogin == true)
            {

                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {
                    ViewHelper.OpenPage(new VIPShopList(),false,false);
                }
                else
                {
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new AgentOrderPage(),false,false);
                        });
                    }
                }
            }
            else
            {
                ViewHelper.OpenPage(new LoginPage { JumpType = "vipshop", JumpPage = this },false,false);
            }


        }
    }
}
