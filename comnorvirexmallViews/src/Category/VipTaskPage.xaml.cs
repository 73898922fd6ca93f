/*
 * Shows a two-column product list that loads from the server one page at a time, plus a share
 * panel and a footer with the member's gift-bag count and remaining amount. Each time the page
 * appears, OnAppearing sizes the header, asks 获取免费送商品 for the next page and, for logged-in members
 * who pass the LoginClass checks, asks 获取赠品袋数量和总价 for the bag totals. Each response is folded into
 * rows of two products and appended to ShopData on the main thread. ItemAppearing requests more as
 * the end of the list shows, and the loading flag keeps requests from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VipTaskPage : ContentPage
    {
        /// <summary>
        /// Set while a page request is in flight, so 获取免费送商品 returns at once when it is true. The
        /// empty, error, exception and cancel paths each clear it, so the next request can go out.
        /// </summary>
        private bool loading;
        /// <summary>
        /// Each element is one list row that holds up to two products: the left one in the plain
        /// fields and the right one in the fields ending in 1.
        /// </summary>
        private ObservableCollection<Product> _ShopData;

        public ObservableCollection<Product> ShopData
        {
            // Created on first read, so handlers can use Count and the indexer before any page has
            // arrived.
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<Product>();
                }
                return _ShopData;
            }
            set { _ShopData = value; }
        }

        /// <summary>
        /// One recognizer is shared by every tappable view wired in the constructor, and Tap_Tapped
        /// tells the sources apart by comparing sender with each view.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        private iHUD ihud = DependencyService.Get<iHUD>();
        private iWX iwx = DependencyService.Get<iWX>();
        private iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Both QQ share targets check this flag. OnAppearing clears it on iOS, and after that they
        /// show a toast instead of sharing.
        /// </summary>
        private bool QQState = true;
        /// <summary>
        /// Public and read by the constructor, OnAppearing and the loader. The value "activity"
        /// switches the header images and the page title. The constructor only ever sees the empty
        /// default, so a value assigned after construction takes effect in OnAppearing and the
        /// loader.
        /// </summary>
        public string type = string.Empty;
        /// <summary>
        /// The 1-based page number sent as pageid. It goes up only after a non-empty page has been
        /// queued for display, so empty or failed responses retry the same page on the next
        /// request.
        /// </summary>
        int index = 1;

        public VipTaskPage()
        {
            InitializeComponent();
            // The page draws its own title stack instead of the navigation bar. On iPhone X that
            // stack is made taller and padding is added around the page.
            NavigationPage.SetHasNavigationBar(this, false);
            if (Common.IsIphoneX())
            {
                Stack_title.HeightRequest = 50;
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            
            tap.Tapped += Tap_Tapped;
            img_Close.GestureRecognizers.Add(tap);
            lbl_fengxian.GestureRecognizers.Add(tap);
            st_black.GestureRecognizers.Add(tap);
            img_Share_Close.GestureRecognizers.Add(tap);
            Stack_HY.GestureRecognizers.Add(tap);
            Stack_KJ.GestureRecognizers.Add(tap);
            Stack_WXF.GestureRecognizers.Add(tap);
            Stack_WXQ.GestureRecognizers.Add(tap);
            // Drives paging: new rows are requested from this handler as the user scrolls.
            List_vip.ItemAppearing += List_vip_ItemAppearing;
            // Reading LoginClass.IsLine can throw, for example when it is null. The catch then
            // sets the same header images the branches would.
            try
            {
                if (LoginClass.IsLine.Equals("1"))
                {
                    img_top.Source = "http://shop.example/images/vip/bigcustomer.jpg";
                    img_topvip.Source = "http://shop.example/images/vip/BigcustomersTitle.png";
                }
                else if (type.Equals("activity"))
                {
                    img_top.Source = "http://shop.example/images/vip/bigcustomer.jpg";
                    img_topvip.Source = "http://shop.example/images/vip/BigcustomersTitle.png";
                }
            }
            catch
            {
                img_top.Source = "http://shop.example/images/vip/bigcustomer.jpg";
                img_topvip.Source = "http://shop.example/images/vip/BigcustomersTitle.png";
            }
        }

        void List_vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            // Loads the next page when the third-to-last row appears. For example, with 10 rows,
            // the appearance of ShopData[7] starts a request. Lists of 3 rows or fewer never page
            // from here.
            if (ShopData.Count > 3 && e.Item as Product == ShopData[ShopData.Count - 3])
            {
                获取免费送商品();
            }

            // Once there are more than 6 rows, the appearance of row index 4 shows the back-to-top
            // label. The label is never hidden again in this code.
            if (ShopData.Count > 6)
            {
                if ((Product)e.Item == ShopData[4])
                {
                    lbl_top.IsVisible = true;
                }
            }
        }

        private async void Tap_Tapped(object sender, EventArgs e)
        {
            // The share link carries the member's login id as CommendPeople. It and the other
            // share values are built on every tap, even for taps that do not share.
            string Shareurl = Common.wfxDomain + "VipProductListTake.aspx?CommendPeople=" + LoginClass.Login_MemLoginID;
            string title = "好物坊vip会员说明";
            string content = "加入好物坊vip会员，享8大特权，轻轻松松月入万元 免费商品领不完！";
            string 分享图片 = "https://shop.example/images/vip/free.jpg";
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_fengxian))
            {
                // Moves the panel 200 units down first so it starts out of place, shows the
                // dimming overlay, then animates the panel back to 0 before marking it visible.
                await st_fenxiang.TranslateTo(0, 200, 250);
                st_black.IsVisible = true;
				await st_fenxiang.TranslateTo(0, 0, 250);
				st_fenxiang.IsVisible = true;
            }
            else if (sender.Equals(st_black))
            {
                // Tapping the overlay and tapping the close icon both hide the overlay first,
                // slide the panel down, and only then hide it.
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
                // Chat and Friends pick the WeChat target and are passed to the iWX implementation
                // unchanged. The QQ calls below pass hy and kj in the same way.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(Stack_HY))
            {
                // QQState is false only after OnAppearing has run on iOS. In that case the toast
                // is shown instead of calling iqq.
                if (!QQState)
                {
                    Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("正在开通敬请期待"));
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "hy");
                }
            }else if(sender.Equals(Stack_KJ))
			{
				if (!QQState)
				{
				    Device.BeginInvokeOnMainThread(() => ihud.Show_Toast("正在开通敬请期待"));
				}
				else
				{
				    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
				}
			}
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Heights scale with screen width. For example, a width of 375 gives a grid of 75 and
            // a header image of 176.25.
            grid_vip.HeightRequest = App.ScreenWidth * 0.2;
            img_top.HeightRequest = App.ScreenWidth * 0.47;
            // Runs on every appearance, so returning to the page also asks for the next page. The
            // loading guard drops the call if a request is still in flight.
            获取免费送商品();
			// On iOS the QQ options are turned off and their labels greyed, and Tap_Tapped checks
			// this through QQState.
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
                // The bag totals are fetched when either LoginClass condition holds. Otherwise the
                // footer is zeroed and the method returns early, which also skips the header image
                // check below.
                if (LoginClass.IsComfirmVip.Equals("0") || LoginClass.NoComfirmMoney > 0)
                {
                    获取赠品袋数量和总价();
                }
                else if (!LoginClass.NoComfirmMoney.Equals(0))
                {
                    获取赠品袋数量和总价();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lbl_Number.Text = "已选:" + 0 + "件";
                        lbl_ShopPrice.Text = "¥0";
                    });
                    return;
                }
                // Repeats the constructor's header choice now that type may have been assigned
                // after construction.
                if (LoginClass.IsLine.Equals("1"))
                {
                    img_top.Source = "http://shop.example/images/vip/bigcustomer.jpg";
                    img_topvip.Source = "http://shop.example/images/vip/BigcustomersTitle.png";
                }
                else if (type.Equals("activity"))
                {
                    img_top.Source = "http://shop.example/images/vip/bigcustomer.jpg";
                    img_topvip.Source = "http://shop.example/images/vip/BigcustomersTitle.png";
                }
            }
            else
            {
                // A visitor who is not logged in gets a zeroed footer and no totals request.
                lbl_Number.Text = "已选:" + 0 + "件";
                lbl_ShopPrice.Text = "¥0";
            }
        }

        private void 获取免费送商品()
        {
            if (loading)
            {
                return;
            }
            loading = true;
            AsyncMsg recvMsg = new AsyncMsg();
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            // Requests 10 products per page. Because pairs are folded into rows, that gives at
            // most 5 rows per page.
            string Url = Common.appDomain + "VipProductListTake/?pageid=" + index + "&pagesize=10";
            if (type.Equals("activity"))
            {
                lbl_Title.Text = "集团客户赠品中心";
            }
            recvMsg.Completion += (sender, ee) =>
            {
                try
                {
                    List<Product> List = new List<Product>();
                    // The raw response text is searched for the substring error anywhere. Any
                    // match is treated as a server error, with no parsing and no change to index.
                    if (sender.ToString().Contains("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            ihud.Show_Toast("服务端数据错误~");
                        });
                        loading = false;
                        return;
                    }
                    List = NetHelper.LoadTry<Product>(sender, "Data");
                    if (List.Count == 0)
                    {
                        // The no-product image is shown only while ViewHelper.mainview is visible.
                        // In either case index stays the same, so a later call asks for the same
                        // page again.
                        if (ViewHelper.mainview.IsVisible)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                img_Noshop.IsVisible = true;
                            });
                        }
                        loading = false;
                        return;
                    }
                    List<Product> ProductList = new List<Product>();
                    // Items at even indexes start a new row, and items at odd indexes fill the
                    // right slot of row i / 2. For example, 5 items give three rows: 0+1, 2+3, and
                    // 4 alone. This loop never sets State1 on the last, unpaired row. Each image
                    // height is half of the screen width minus 30, so a width of 375 gives 172.5.
                    for (int i = 0; i < List.Count; i++)
                    {
                        List[i].ShopPricemoneny = "¥" + List[i].ShopPrice.ToString();
                        List[i].imageH = (App.ScreenWidth - 30) / 2;
                        List[i].State = true;
                        if (i % 2 == 0)
                        {
                            ProductList.Add(List[i]);
                        }
                        else
                        {
                            // An odd item with an empty name leaves the right slot marked off with
                            // State1 false instead of copying its fields.
                            if (!string.IsNullOrEmpty(List[i].Name.ToString()))
                            {
                                ProductList[i / 2].Name1 = List[i].Name;
                                ProductList[i / 2].Guid1 = List[i].Guid;
                                ProductList[i / 2].OriginalImage1 = List[i].OriginalImage;
                                ProductList[i / 2].State1 = true;
                                ProductList[i / 2].ShopPricemoneny1 = List[i].ShopPricemoneny;
                            }
                            else
                            {
                                ProductList[i / 2].State1 = false;
                            }
                        }
                    }
                    // Each row is queued on the main thread separately, and ItemsSource is pointed
                    // at the same ShopData each time. The loading flag and index change right
                    // after the rows are queued, which can be before the rows are added.
                    foreach (var item in new ObservableCollection<Product>(ProductList))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShopData.Add(item);
                            List_vip.ItemsSource = ShopData;
                        });
                    }
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    index++;
                }
                catch 
                {
                    loading = false;
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("数据获取失败");
                        });
                }
            };
            // Cancel reports a network failure. It hides the spinner, shows a toast, dismisses the
            // HUD and clears the loading flag, and index stays the same.
            recvMsg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Toast("网络访问失败。请稍候重试");
                     ihud.Dismiss();
                });
                loading = false;
            };
            NetHelper.GetStringByUrl(Url, recvMsg);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped StackLayout's BindingContext is the row's Product. This handler opens the
            // left item by Guid, and the next handler opens the right item by Guid1.
            Product product = (Product)((StackLayout)sender).BindingContext;
            ViewHelper.OpenPage(new PersonalCenter.VipDetilPage { ProductGuid = product.Guid.ToString() }, false, false);
        }
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            Product product = (Product)((StackLayout)sender).BindingContext;
            ViewHelper.OpenPage(new PersonalCenter.VipDetilPage { ProductGuid = product.Guid1.ToString() }, false, false);
        }

        private void 获取赠品袋数量和总价()
        {
            // Asks for the member's bag summary by login id. The IsComfirm field of the reply
            // selects one of three display paths.
            string Url = Common.appDomain + "sumVIPCartNumber/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg recvKeyMsg = new AsyncMsg();
            recvKeyMsg.Completion += (JsonData, Jsonee) =>
            {
                try
                {
                    JObject JsonObj = NetHelper.LoadTryTwo(JsonData.ToString());
                    // A reply that cannot be parsed zeroes the footer and changes no LoginClass
                    // values.
                    if (JsonObj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:" + 0 + "件";
                            lbl_ShopPrice.Text = "¥0";
                        });
                        return;
                    }
                    // If IsComfirm is missing, the indexer returns null and ToString throws. The
                    // outer catch then swallows this, and nothing is updated.
                    if (JsonObj["IsComfirm"].ToString().Equals("0"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // This lambda runs later on the main thread, outside the outer try, so
                            // it needs its own catch.
                            try
                            {
                            lbl_Number.Text = "已选:" + JsonObj["BuyNumber"]?.ToString() + "件";
                            // BuyPrice and ShopNumber are stored only when both fields are
                            // present. The footer shows NoComfirmMoney minus BuyPrice to one
                            // decimal, floored at zero. For example, 500 minus 120.5 shows ¥379.5,
                            // while a BuyPrice of 600 shows ¥0.
                            if (JsonObj["BuyPrice"] != null && JsonObj["BuyNumber"] != null)
                            {
                                LoginClass.BuyPrice = Convert.ToDecimal(JsonObj["BuyPrice"].ToString());
                                LoginClass.ShopNumber = Convert.ToInt32(JsonObj["BuyNumber"].ToString());
                                decimal totalprice = LoginClass.NoComfirmMoney - LoginClass.BuyPrice;
                                if (totalprice > 0)
                                {
                                    lbl_ShopPrice.Text = "¥" + totalprice.ToString("0.0");
                                }
                                else
                                {
                                    lbl_ShopPrice.Text = "¥0";
                                }
                            }
                            }
                            catch { }
                        });
                        return;
                    }
                    // In the error and 1 cases, the count is always shown as 0. BuyPrice is
                    // updated and the remainder recomputed only when BuyPrice parses as a decimal.
                    if (JsonObj["IsComfirm"].ToString().Equals("error"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:0 件";
                            lbl_ShopPrice.Text = "¥0";
                            decimal price;
                            if (decimal.TryParse(JsonObj["BuyPrice"]?.ToString(), out price))
                            {
                                LoginClass.BuyPrice = price;
                                decimal totalprice = LoginClass.NoComfirmMoney - LoginClass.BuyPrice;
                                if (totalprice > 0)
                                {
                                    lbl_ShopPrice.Text = "¥" + totalprice.ToString("0.0");
                                }
                                else
                                {
                                    lbl_ShopPrice.Text = "¥0";
                                }
                            }
                        });
                        return;
                    }
                    if (JsonObj["IsComfirm"].ToString().Equals("1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbl_Number.Text = "已选:0 件";
                            lbl_ShopPrice.Text = "¥0";
                            decimal price;
                            if (decimal.TryParse(JsonObj["BuyPrice"]?.ToString(), out price))
                            {
                                LoginClass.BuyPrice = price;
                                decimal totalprice = LoginClass.NoComfirmMoney - LoginClass.BuyPrice;
                                if (totalprice > 0)
                                {
                                    lbl_ShopPrice.Text = "¥" + totalprice.ToString("0.0");
                                }
                                else
                                {
                                    lbl_ShopPrice.Text = "¥0";
                                }
                            }
                        });
                    }
                }
                catch { }
            };

            // A failed request zeroes the footer and sets LoginClass.BuyPrice to a fixed 10000, so
            // later readers of BuyPrice see that value rather than the previous one.
            recvKeyMsg.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉，获取数量错误");
                    lbl_Number.Text = "已选:0 件";
                    lbl_ShopPrice.Text = "¥0";
                    LoginClass.BuyPrice = new decimal(10000);
                });
            };

            NetHelper.GetStringByUrl(Url, recvKeyMsg);
        }

        private async void Btn_Car_ClickedAsync(object sender, EventArgs e)
        {

            // Opens the gift bag only for logged-in users whose Login_isWDStore is not 0 and whose
            // IsPayVip is not "0". Other logged-in users are asked to confirm and then sent to
            // AgentOrderPage. Users who are not logged in go to LoginPage with this page as the
            // jump target.
            if (LoginClass.IsLogin)
            {
                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {
                    ViewHelper.OpenPage(new PersonalCenter.VipGiftBag(), false, false);
                }
                else
                {
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ViewHelper.OpenPage(new OrderDetail.AgentOrderPage(), false, false);
                        });
                    }
                }


            }
            else
            {
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpType = "vipshop",
                    JumpPage = this
                }, false, false);
            }
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            // Scrolls back to the first row only when there are more than 6 rows, the same count
            // at which ItemAppearing shows the back-to-top label.
            if (ShopData.Count > 6)
            {
                List_vip.ScrollTo(ShopData[0], ScrollToPosition.MakeVisible, true);
            }
        }

        private async void Btn_LQ_Clicked(object sender, EventArgs e)
        {
            if (LoginClass.IsLogin)
            {
                // Applies the same login, store and paid-VIP checks as the gift bag button, but on
                // success opens VIPShopList instead.
                if (!LoginClass.Login_isWDStore.Equals(0) && !LoginClass.IsPayVip.Equals("0"))
                {
                    ViewHelper.OpenPage(new PersonalCenter.VIPShopList(), false, false);
                }
                else
                {
                    if (await DisplayAlert("温馨提示", "您不满足改活动的条件，是否现在去开通会员", "是", "否"))
                    {
                        
                        Device.BeginInvokeOnMainThread(() =>
                            {
                                ViewHelper.OpenPage(new OrderDetail.AgentOrderPage(), false, false);
                            });
                    }
                }

            }
            else
            {
                ViewHelper.OpenPage(new LoginPage
                {
                    JumpType = "vipshop",
                    JumpPage = this
                }, false, false);
            }
        }
    }
}
