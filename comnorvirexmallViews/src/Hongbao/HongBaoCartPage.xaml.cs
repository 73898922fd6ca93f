/*
 * Shows the member's red-packet shopping cart. It loads cart items from the server a page at a
 * time, lets the user tick items, change quantities and delete ticked items, and hands the ticked,
 * in-stock items to the order page. Every server call goes through NetHelper.GetStringByUrl with
 * an AsyncMsg, whose Completion and Cancel handlers parse the reply and push UI changes onto the
 * main thread. Shopping is the shared state: tap handlers flip CheckBoxFlag on its items,
 * MomenySum totals the ticked ones, and both OnAppearing and a successful delete clear it and
 * reload from page 1. The isLoad flag stops LoadData from starting a second request while one is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AsNum.XFControls;

using com.norvirex.mall.Helpers;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;
using com.norvirex.mall.ViewModels;


namespace com.norvirex.mall.Views.Hongbao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongBaoCartPage : ContentPage
    {
        bool isShow = true;
        /// <summary>
        /// Only Btn_CheckAll_Clicked changes this flag, so it decides whether the next check-all
        /// press clears every tick or sets them.
        /// </summary>
        private bool hasData; //是否选中全选
        bool Isanimation = true;
        /// <summary>
        /// Btn_Delete_Clicked builds this as comma-terminated Guids, and 删除商品 strips the last comma
        /// before sending it.
        /// </summary>
        String Data = string.Empty; //获取删除的商品
        /// <summary>
        /// True while a LoadData request is running; each LoadData exit path resets it.
        /// </summary>
        bool isLoad = false;
        /// <summary>
        /// The one recognizer is shared by img_CheckAll, ico_Search and img_Close, and Tgr_Tapped
        /// tells them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// The next page to request, in pages of 10 items. LoadData advances it after a page
        /// arrives, and it is reset to 1 before any full reload.
        /// </summary>
        int PageIndex = 1;

        private ObservableCollection<HongBaoCart> _Shopping;
        /// <summary>
        /// The getter creates an empty collection on demand, so assigning null is how the cart is
        /// reset and the next read starts fresh.
        /// </summary>
        private ObservableCollection<HongBaoCart> Shopping
        {
            get
            {
                if (_Shopping == null)
                {
                    _Shopping = new ObservableCollection<HongBaoCart>();
                }
                return _Shopping;
            }
            set { _Shopping = value; }
        }

        public HongBaoCartPage()
        {
            InitializeComponent();

            // Extra top and bottom padding is added on iPhone X only.
            if (Common.IsIphoneX() == true)
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_CheckAll.GestureRecognizers.Add(tgr);

            ico_Search.GestureRecognizers.Add(tgr);

            // Clearing the selection keeps a row from staying highlighted, so the same row can be
            // selected again.
            listView.ItemSelected += (sender, e) => {
                listView.SelectedItem = null;
            };
            btn_Edit.Clicked += Btn_Edit_Clicked;
            btn_Complate.Clicked += Btn_Complate_Clicked;
            btn_Delete.Clicked += Btn_Delete_Clicked;
            btn_Settlement.Clicked += Btn_Settlement_ClickedAsync;

            btn_CheckAll.Clicked += Btn_CheckAll_Clicked;

            img_Close.GestureRecognizers.Add(tgr);
        }

        /// <summary>
        /// 全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_CheckAll_Clicked(object sender, EventArgs e)
        {
            // Clearing unticks every item. Setting skips items whose RepertoryCount is 0, so
            // sold-out items are never ticked here.
            if (hasData == true) //如果已经全部勾选
            {
                //设置全部未选状态
                foreach (var model in Shopping)
                {
                    model.CheckBoxImg = Color.FromHex("#e4e4e4");
                    model.CheckBoxFlag = false;
                }
                img_CheckAll.Source = "icon_NoCheck.png";
                MomenySum();
                hasData = false;
            }
            else
            {
                //设置全部选中
                foreach (var model in Shopping)
                {
                    if (model.RepertoryCount.Equals(0)) continue;
                    model.CheckBoxImg = Color.FromHex("#e94e46");
                    model.CheckBoxFlag = true;
                }
                //全选状态
                img_CheckAll.Source = "icon_Check.png";

                MomenySum();
                hasData = true;
            }
        }

        private void Btn_Settlement_ClickedAsync(object sender, EventArgs e)
        {
            // The button stays disabled while the list is built and the order page is opened, then
            // is enabled again.
            btn_Settlement.IsEnabled = false;
            List<HongBaoCart> shopp = new List<HongBaoCart>();
            foreach (var item in Shopping)
            {
                // Only items that are ticked and still in stock go to the order page. An empty
                // list is still passed if none qualify.
                if (item.CheckBoxFlag == true)
                {
                    if (!item.RepertoryCount.Equals(0))
                    {
                        shopp.Add(item);
                    }
                }
            }
            ViewHelper.OpenPage(new HongBaoOrderPage() { shopp = shopp });
            btn_Settlement.IsEnabled = true;
        }

        private void Btn_Delete_Clicked(object sender, EventArgs e)
        {
            Data = string.Empty;
            ObservableCollection<HongBaoCart> data = new ObservableCollection<HongBaoCart>();

            foreach (var item in Shopping)
            {
                if (item.CheckBoxFlag == true)
                {
                    // With two ticked items this gives "g1,g2,".
                    Data += item.Guid + ",";
                    data.Add(item);
                }
            }

            if (data == null)
            {
                ihud.Show_Toast("您还未选中删除的商品");
                return;
            }

            // The empty check is made on the collected items, not on the Data string.
            if (data.Count < 1)
            {
                ihud.Show_Toast("您还未选中删除的商品。");
                return;
            }

            // 删除商品 takes no argument and reads Data, so Data must already be built before it runs.
            删除商品();


        }

        private void 删除商品()
        {
            if (string.IsNullOrEmpty(Data))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请先勾选商品");
                    return;
                });
                return;
            }

            // Drops the trailing comma, for example "g1,g2," becomes "g1,g2".
            Data = Data.Remove(Data.Length - 1, 1);
            string Url = Common.appDomain + "DeleteHongBaoCartCount/?guid=" + Data;

            var count = new AsyncMsg();
            count.Completion += (obj, ee) =>
            {
                // A null parse result is reported as an interface error and nothing is changed.
                JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("删除接口错误");
                        return;
                    });
                    return;
                }
                // 200 means success. 202 and 500 show the server's Message, and any other code
                // shows nothing.
                if (jobj["result"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除成功");
                        lbl_Total.Text = "合计：¥0";
                        // Shopping and the list source are cleared before the reload, so LoadData
                        // rebuilds the cart from an empty collection.
                        Shopping = null;
                        listView.ItemsSource = null;
                        img_CheckAll.Source = "icon_NoCheck.png";

                    });

                    // LoadData is called from the network callback. It sends its own UI work to
                    // the main thread.
                    PageIndex = 1;

                    LoadData();

                    return;
                }
                else if (jobj["result"].ToString().Equals("202"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error(jobj["Message"].ToString());
                        return;
                    });
                    return;
                }
                else if (jobj["result"].ToString().Equals("500"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error(jobj["Message"].ToString());
                        return;
                    });
                }


            };
            // Cancel reports a failed request and includes the error text in the message.
            count.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                    return;
                });
            };
            NetHelper.GetStringByUrl(Url, count);
        }

        /// <summary>
        /// This and Btn_Edit_Clicked switch the footer between settlement mode and delete mode.
        /// Ticks are left as they are.
        /// </summary>
        private void Btn_Complate_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = true; //编辑
            lbl_Total.IsVisible = true;  //合计  
            btn_Settlement.IsVisible = true; //结算

            btn_Complate.IsVisible = false;             //完成
            btn_Delete.IsVisible = false;   //删除
        }

        private void Btn_Edit_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = false; //编辑
            lbl_Total.IsVisible = false;  //合计  
            btn_Settlement.IsVisible = false; //结算

            btn_Complate.IsVisible = true;             //完成
            btn_Delete.IsVisible = true;   //删除
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A bare Label becomes the BindingContext, so page bindings resolve against its
            // screen-scaled values. For example, a width of 400 gives RotationX and TranslationX
            // of 277.6.
            Label label = new Label();
            label.RotationX = App.ScreenWidth * 0.694;
            label.RotationY = App.ScreenHeight * 0.444;
            label.TranslationX = App.ScreenWidth * 0.694;
            label.TranslationY = App.ScreenHeight * 0.344;
            BindingContext = label;

            // isLoad is reset so each appearance always starts a fresh reload from page 1 with
            // zero totals.
            isLoad = false;
            lbl_Total.Text = "合计：¥0";
            btn_Settlement.Text = "去结算(0)";
            img_CheckAll.Source = "icon_NoCheck.png";
            listView.ItemsSource = null;
            Shopping = null;
            PageIndex = 1;

            LoadData();
        }

        /// <summary>
        /// Requests page PageIndex of the member's cart, 10 items per page, and appends the results
        /// to Shopping.
        /// </summary>
        public void LoadData()
        {
            if (isLoad)
            {
                return;
            }

            isLoad = true;

            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });

            string memLoginID = LoginClass.Login_MemLoginID;

            string pathInfo = "GetHongBaoCartByMember/?memloginid=" + memLoginID + "&pageIndex=" + PageIndex + "&pageCount=10";

            string Url = Common.appDomain + pathInfo + "";

            AsyncMsg async = new AsyncMsg();
            async.Completion += (obj, ee) =>
            {
                string json = obj.ToString();
                // Any reply text containing "error" counts as a failure before it is parsed.
                if (json.Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Error("红包袋异常,请稍候再试。。。");
                    });

                    isLoad = false;
                    return;
                }

                JObject jobj = NetHelper.LoadTryTwo(json);
                // If the reply has no HongBaoCart array, loading stops silently and only the
                // spinner is hidden.
                if (!(jobj["HongBaoCart"] is JArray))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    isLoad = false;
                    return;
                }

                ObservableCollection<HongBaoCart> Shopp = JsonConvert.DeserializeObject<ObservableCollection<HongBaoCart>>(jobj["HongBaoCart"].ToString());
                // An empty first page shows the empty state. An empty later page adds nothing but
                // still advances PageIndex.
                if (Shopp.Count.Equals(0) && PageIndex.Equals(1))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        stackNoResult.IsVisible = true; //空白
                        Stack_List.IsVisible = false;  //列表
                        Stack_Pay.IsVisible = false;    //结算
                        Stack_Loading.IsVisible = false;

                        // On this path the flag is cleared inside the main-thread callback.
                        isLoad = false;
                    });
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    decimal Monerys = 0;
                    int Count = 0;
                    Stack_List.IsVisible = true;  //列表
                    Stack_Pay.IsVisible = true;

                    stackNoResult.IsVisible = false; //空白
                    foreach (var item in Shopp)
                    {
                        // Line total from the price the order is made at, e.g. BuyPrice 12.5 ×
                        // BuyNumber 2 = 25.
                        item.BuySum = item.BuyPrice * item.BuyNumber;

                        // The item image box is a square a quarter of the screen wide.
                        item.width = (App.ScreenWidth) * 0.25; //宽
                        item.height = App.ScreenWidth / 4;     //高
                        // The most red-packet value usable scales with quantity, for example
                        // FavourableHongBao 3 × BuyNumber 2 = 6.
                        item.maxUseHonghao = item.FavourableHongBao * item.BuyNumber; //最多红包

                        // Sold-out items are forced unticked and grey, matching the checks in the
                        // tap handlers.
                        if (item.RepertoryCount.Equals(0))
                        {
                            item.CheckBoxImg = Color.FromHex("#e4e4e4");
                            item.CheckBoxFlag = false;
                        }
                        Monerys += Monerys + item.BuyPrice;
                        Count += Count + 1;
                        item.ShopMonenyCount += item.BuyPrice;
                        Shopping.Add(item);
                    }

                    PageIndex++;
                    listView.ItemsSource = Shopping;
                    Stack_Loading.IsVisible = false;
                });
                // The flag is cleared on the callback thread, so the queued main-thread update may
                // still be pending at this point.
                isLoad = false;
            };
            async.Cancel += (object tagers, string ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
                isLoad = false;
            };


            NetHelper.GetStringByUrl(Url, async);

        }


        //点击单个框
        private void tap_Check(Object senders, EventArgs e)
        {
            // The tapped FontIcon's BindingContext is the row's HongBaoCart. Only its Guid is used
            // to find the item in Shopping.
            HongBaoCart nCart = ((HongBaoCart)((FontIcon)senders).BindingContext);
            Guid GUID = nCart.Guid;

            Int32 Count = nCart.RepertoryCount;

            if (Count.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                    return;
                });
                return;
            }


            // Set to 1 if any item is unticked after the toggle, so 0 means every item is ticked.
            // A sold-out item is never ticked, so its presence keeps the icon at NoCheck.
            Int32 ListSum = 0;
            foreach (HongBaoCart model in Shopping)
            {
                if (model.Guid == GUID)
                {
                    if (model.CheckBoxFlag)
                    {
                        model.CheckBoxImg = Color.FromHex("#e4e4e4");
                        model.CheckBoxFlag = false;
                    }
                    else
                    {
                        model.CheckBoxImg = Color.FromHex("#e94e46");
                        model.CheckBoxFlag = true;
                    }
                }
                if (!model.CheckBoxFlag)
                {
                    ListSum = 1;
                }
            }
            if (ListSum == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    img_CheckAll.Source = "icon_Check.png";
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    img_CheckAll.Source = "icon_NoCheck.png";
                });
            }

            MomenySum(); //计算价格总和
        }

        //单个商品  减 1
        private void Tap_Reduce(object senders, EventArgs e)
        {
            HongBaoCart nCart = ((HongBaoCart)((FontIcon)senders).BindingContext);
            Guid GUID = nCart.Guid;
            Int32 Number = nCart.BuyNumber; //商品数量
            if (nCart.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
                    return;
                });
                return;
            }


            // The quantity never drops below 1. At 1 the user gets a toast and no request is sent.
            if (Number > 1)
            {
                修改商品数量(GUID.ToString(), Number - 1);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,不能再减了。");
                });

            }
        }

        /// <summary>
        /// Sends the new quantity to the server. The local BuyNumber, BuySum, maxUseHonghao and
        /// totals change only after a 200 reply, so the screen follows what the server accepted.
        /// </summary>
        private void 修改商品数量(string guid, int Number)
        {
            string Url = Common.appDomain + "UpdateHongBaoCartCount/?guid=" + guid + "&BuyNum=" + Number;

            AsyncMsg count = new AsyncMsg();
            count.Completion += (Object Jsondata, string Json) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(Jsondata.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起,修改接口错误");
                        return;
                    });
                    return;
                }

                // A 500 reply shows a toast and leaves the local item unchanged.
                if (jobj["result"].ToString().ToLower().Equals("500"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起,修改接口异常");
                    });

                    return;
                }

                if (jobj["result"].ToString().ToLower().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Matches by the Guid string passed in, since the callback has no
                        // reference to the tapped item.
                        foreach (HongBaoCart model in Shopping)
                        {
                            if (model.Guid.ToString() == guid)
                            {
                                model.BuyNumber = Number; //商品数量
                                // BuyPrice, as at the initial load and on the order page.
                                model.BuySum = model.BuyPrice * Number;

                                model.maxUseHonghao = model.FavourableHongBao * Number;
                            }
                        }
                        MomenySum(); //计算价格总和
                    });
                }
            };
            // On a failed request the quantity shown on screen stays as it was.
            count.Cancel += (Object ErrorData, string Erroor) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("接口错误");
                    return;
                });
            };
            NetHelper.GetStringByUrl(Url, count);
        }

        //图片事件
        private void tap_Product(Object senders, EventArgs e)
        {//去详情
            // Opens the product detail page from the item image. tap_2 does the same when the
            // surrounding StackLayout is tapped.
            HongBaoCart nCart = ((HongBaoCart)((Image)senders).BindingContext);

            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = nCart.ProductGuid.ToString() });
        }


        //StackLayOut事件
        private void tap_2(Object senders, EventArgs e)
        {//去详情
            HongBaoCart nCart = ((HongBaoCart)((StackLayout)senders).BindingContext);

            ViewHelper.OpenPage(new HongBaoDetilPage() { ProductGuid = nCart.ProductGuid.ToString() });
        }

        private void Tap_add(Object senders, EventArgs e)
        {

            HongBaoCart nCart = ((HongBaoCart)((FontIcon)senders).BindingContext);
            Guid GUID = nCart.Guid;
            Int32 Number = nCart.BuyNumber; //商品数量
            // Stock level, used as the upper bound on quantity.
            Int32 SiteNumber = nCart.RepertoryCount;


            if (nCart.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
                    return;
                });
                return;
            }

            // The request is sent only when the new quantity does not exceed RepertoryCount.
            // With stock 5, the largest quantity reachable is 5.
            if ((Number + 1) <= SiteNumber)
            {
                修改商品数量(GUID.ToString(), Number + 1);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,不能在加满咯。");
                });
            }
        }

        /// <summary>
        /// 计算合计钱
        /// </summary>
        void MomenySum()
        {
            // Sums BuySum over ticked items and counts items, not units. For example, ticked items
            // of 25 and 10 show "合计 ¥35" and "结算(2)".
            Decimal? Sum = 0;
            Int32 Number = 0;
            foreach (HongBaoCart model in Shopping)
            {
                if (model.CheckBoxFlag)
                {
                    Sum += model.BuySum;
                    Number += 1;
                }
            }

            // The labels are updated on the main thread because this is also called from network
            // callbacks.
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_Total.Text = "合计 ¥" + Sum;
                btn_Settlement.Text = "结算(" + Number + ")";
            });
        }

        //tgr 后面事件
        void Tgr_Tapped(object sender, EventArgs e)
        {
            // The shared recognizer's sender decides the action: search opens SearchPage, the
            // check-all image forwards to Btn_CheckAll_Clicked, and close shuts the page.
            if (sender.Equals(ico_Search))
            {
                ViewHelper.OpenPage(new SearchPage());
                return;
            }

            if (sender.Equals(img_CheckAll))
            {
                this.Btn_CheckAll_Clicked(sender, e);
                return;
            }

            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
                return;
            }
        }
    }
}
