/*
 * Shows the signed-in member's shopping cart as a paged list. The user can tick items, change
 * quantities, delete items, move them to favourites and go to checkout; when the cart is empty the
 * page shows a grid of recommended products instead. OnAppearing resets all page state and starts
 * LoadData, which fetches five cart items per page and appends them to the Shopping collection.
 * ListView_ItemAppearing requests the next page as rows scroll into view. The selection and
 * quantity handlers finish in MomenySum, which totals the checked items into the footer. Network
 * results arrive through AsyncMsg Completion and Cancel callbacks and touch the UI through
 * Device.BeginInvokeOnMainThread, while the isLoad flag stops LoadData from starting a second
 * request before the first one finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Views.OrderDetail;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace com.norvirex.mall.Views.ShoppingCart
{
    /// <summary>
    /// 购物车页面
    /// </summary>
    public partial class CartPage : ContentPage
    {
        /// <summary>
        /// True after Btn_CheckAll_Clicked has selected everything; the next press then clears
        /// everything. Only Btn_CheckAll_Clicked changes it, so ticking rows one by one leaves it
        /// as it was.
        /// </summary>
        private bool hasData = false;
        /// <summary>
        /// Backing field for Shopping. Reset handlers set it to null to empty the cart list before
        /// a reload.
        /// </summary>
        private ObservableCollection<com.norvirex.mall.Models.ShoppingCart> _Shopping;
        /// <summary>
        /// The getter creates an empty collection on demand, so "Shopping = null" works as a reset:
        /// the next read, normally LoadData's append loop, starts from a fresh collection.
        /// listView.ItemsSource has to be cleared separately because the list keeps its own
        /// reference to the old collection.
        /// </summary>
        private ObservableCollection<com.norvirex.mall.Models.ShoppingCart> Shopping
        {
            get
            {
                if (_Shopping == null)
                {
                    _Shopping = new ObservableCollection<com.norvirex.mall.Models.ShoppingCart>();
                }
                return _Shopping;
            }
            set
            {
                _Shopping = value;
            }
        }

        /// <summary>
        /// Resolved once per page instance from DependencyService and used for every toast, success
        /// or error popup and Dismiss on this page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        public CartPage()
        {
            InitializeComponent();
            // Adds extra top and bottom padding when Common.IsIphoneX reports such a device.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // Clears the selection straight away, so rows never stay highlighted. Taps on a row
            // are handled by the gesture handlers on its image, label and stack controls, not by
            // list selection.
            listView.ItemSelected += (sender, e) =>
            {
                //fade - 取消 ios 索引变蓝色
                listView.SelectedItem = null;

            };
            // isShow is true the first time because field initializers run before the constructor
            // body. The repeating timer is therefore started once per page instance. OnAppearing
            // sets isShow back to true, but only this constructor reads it.
            if (isShow)
            {
                // Returning true keeps the timer firing every 0.5 s for as long as the app runs.
                // Each tick alternates the footer tip button between scale 1.1 and 1 with a 200 ms
                // animation, which gives a pulsing effect.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    if (Isanimation)
                    {
                        btn_Footer_tip.ScaleTo(1.1, 200);
                        Isanimation = false;
                    }
                    else
                    {
                        btn_Footer_tip.ScaleTo(1, 200);
                        Isanimation = true;
                    }

                    return true;
                });
                isShow = false;
            }

        }
        /// <summary>
        /// Guards the one-time start of the pulse timer in the constructor.
        /// </summary>
        bool isShow = true;
        /// <summary>
        /// Tells the next timer tick which direction to scale: true means grow to 1.1, false means
        /// shrink back to 1.
        /// </summary>
        bool Isanimation = true;
        /// <summary>
        /// Comma-terminated Guids of loaded items whose IsSell is 0, for example "g1,g2,". LoadData
        /// appends to it and Fra_shixiao_Clicked sends it. OnAppearing and a successful bulk delete
        /// clear it.
        /// </summary>
        string deldata = string.Empty;
        /// <summary>
        /// One-based number of the next page LoadData will request. It resets to 1 before every
        /// full reload.
        /// </summary>
        private int PageIndex = 1;
        /// <summary>
        /// listview滑动到底端
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Loads the next page when the third-from-last loaded item appears, and only once more
            // than three items are loaded. Example: after page 1 there are 5 items, so when the
            // item at index 2 appears page 2 is requested. Several rows appearing together cannot
            // start parallel requests, because LoadData returns early while isLoad is set.
            if (Shopping.Count > 3 && e.Item == Shopping[Shopping.Count - 3])
            {
                LoadData();
            }
        }
        /// <summary>
        /// 全选按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_CheckAll_Clicked(object sender, EventArgs e)
        {
            // When hasData is true, every item is unchecked, sold-out ones included. Otherwise
            // every item except issellshop ones is checked. Items with zero stock are not skipped
            // here; Btn_Settlement_Clicked filters them out later.
            if (hasData)
            {
                foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
                {
                    item.CheckBoxImg = Color.FromHex("#acacac");
                    item.CheckBoxFlag = false;
                }
                img_CheckAll.TextColor = Color.FromHex("#acacac");
                // Refreshes the total and the checkout count after the bulk change.
                MomenySum();
                hasData = false;
            }
            else
            {
                foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
                {
                    if (!item.issellshop)
                    {
                        item.CheckBoxImg = Color.FromHex("#e94e46");
                        item.CheckBoxFlag = true;

                    }

                }
                img_CheckAll.TextColor = Color.FromHex("#e94e46");
                MomenySum();
                hasData = true;
            }
        }
        /// <summary>
        /// 结算按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Settlement_Clicked(object sender, EventArgs e)
        {
            // The button is disabled while the list is built and re-enabled at the end, whether or
            // not a page was opened.
            btn_Settlement.IsEnabled = false;
            List<com.norvirex.mall.Models.ShoppingCart> shopp = new List<com.norvirex.mall.Models.ShoppingCart>();

            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    // An item is passed on only if it is checked, not issellshop, and its stock is
                    // not 0. RepertoryCount is int?, and Equals(0) on a null value is false, so an
                    // item with unknown stock is still included.
                    if (!item.RepertoryCount.Equals(0) && !item.issellshop)
                    {
                        shopp.Add(item);
                    }

                }
            }

            if (shopp.Count > 0)
            {
                // The order page receives the chosen items through its shopp property. Quantities
                // go with the item objects as they were last changed on this page.
                ViewHelper.OpenPage(new OrderCarDetailPage
                {
                    shopp = shopp
                }, false);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请您先勾选商品，再结算！");
                });
            }
            btn_Settlement.IsEnabled = true;
        }
        /// <summary>
        /// 删除按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Delete_Clicked(object sender, EventArgs e)
        {
            // Collects the checked items' Guids, comma-joined, for the bulk delete request.
            string Guids = string.Empty;
            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    Guids += item.Guid + ",";
                }

            }
            if (string.IsNullOrEmpty(Guids))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请先勾选商品");
                });
                return;
            }
            // Drops the trailing comma; the empty case has already returned. Example: "g1,g2,"
            // becomes "g1,g2" and the body becomes "loginId=<id>&carId=g1,g2".
            Guids = Guids.Remove(Guids.Length - 1, 1);
            Guids = "loginId=" + LoginClass.Login_MemLoginID + "&carId=" + Guids;
            string url = Common.appDomain + "shoppingcart/deleteAll/";
            string strResult = string.Empty;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                strResult = obj.ToString();
                // The result is chosen by substring search of the raw response. "200" is tested
                // first, so a response containing both "200" and "400" counts as success. Anything
                // else shows the generic failure message.
                if (strResult.Contains("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除成功");
                        lbl_Total.Text = "合计：¥0";
                        // Clears the total, the list and the check-all state on the main thread
                        // before the list is rebuilt from page 1.
                        Shopping = null; listView.ItemsSource = null;
                        img_CheckAll.TextColor = Color.FromHex("#acacac");
                    });
                    // These run on the callback thread. LoadData posts its append block after the
                    // reset block above. If a load is still in progress, isLoad makes this reload
                    // return without fetching.
                    PageIndex = 1;
                    LoadData();
                }
                else if (strResult.Contains("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("删除失败");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("购物车删除商品接口访问失败");
                    });
                }
            };
            // Network failure: shows the error together with the text of the cancel event args.
            asyncMsg.Cancel += (obj, ee) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());

                });
            };
            // The body is sent as a form-encoded string.
            NetHelper.Post_FormData(url, Guids, asyncMsg);
        }

        /// <summary>
        /// 收藏按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Collect_Clicked(object sender, EventArgs e)
        {

            // Builds one JSON object per checked item by concatenating strings. ShopPrice is
            // written unquoted from BuyPrice, so it arrives as a number.
            string Guids = string.Empty;
            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    Guids += "{\"productGuid\":\"" + item.ProductGuid + "\",\"cardguid\":\"" + item.Guid + "\",\"sellLoginid\":\"" + item.ShopID + "\",\"shopname\":\"" + item.ShopName + "\",\"MemLoginID\":\"" + item.MemLoginID + "\",\"ShopPrice\":" + item.BuyPrice + "},";
                }
            }
            if (string.IsNullOrEmpty(Guids))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请先勾选商品");
                });
                return;
            }
            // Removes the trailing comma and wraps the objects in brackets. Example: "{a},{b},"
            // becomes "Data=[{a},{b}]".
            Guids = "[" + Guids.Remove(Guids.Length - 1, 1) + "]";
            Guids = "Data=" + Guids;
            string url = Common.appDomain + "newcollectAll";
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                // "202" marks success. The local favourite counter rises by one per request,
                // whatever the number of items sent, and the cart is reloaded from page 1 inside
                // the posted block.
                if (obj.ToString().Contains("202"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("收藏成功");
                        // An empty cached count is treated as "0" so Convert.ToInt32 has a number
                        // to parse.
                        if (string.IsNullOrEmpty(LoginClass.Login_CollectProductCount))
                        {
                            LoginClass.Login_CollectProductCount = "0";
                        }
                        LoginClass.Login_CollectProductCount = (Convert.ToInt32(LoginClass.Login_CollectProductCount) + 1).ToString();
                        lbl_Total.Text = "合计：¥0";
                        Shopping = null; listView.ItemsSource = null;
                        PageIndex = 1;
                        LoadData();
                    });
                    ihud.Dismiss();
                }
                else if (obj.ToString().Contains("300"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("收藏成功，该商品已加入收藏");

                        lbl_Total.Text = "合计：¥0";
                        Shopping = null; listView.ItemsSource = null;
                        PageIndex = 1;
                        LoadData();
                    });
                }
            };
            asyncMsg.Cancel += (obj, ee) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());

                });
            };
            NetHelper.Post_FormData(url, Guids, asyncMsg);
        }

        /// <summary>
        /// Fetches the member's balance into LoginClass.myhaobao. The response's "Data" field is
        /// itself a JSON string, so it is parsed a second time before "Surplus" is read as a
        /// decimal. An unparseable response or a result other than "200" sets the value to 0. Only
        /// Completion is handled.
        /// </summary>
        public void loadHongbao()
        {
            string url = Common.appDomain + "GetHongBaoByMemloginID//?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (jsonData, jsonEve) =>
            {
                JObject json = NetHelper.LoadTryTwo(jsonData.ToString());
                if (json == null)
                {
                    LoginClass.myhaobao = 0;
                    return;
                }
                if (json["result"].ToString().Equals("200"))
                {
                    LoginClass.myhaobao = Convert.ToDecimal(NetHelper.LoadTryTwo(json["Data"].ToString())["Surplus"].ToString());
                }
                else
                {

                    LoginClass.myhaobao = 0;

                }

            };

            NetHelper.GetStringByUrl(url, asyncMsg);
        }
        /// <summary>
        /// 编辑按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Edit_Clicked(object sender, EventArgs e)
        {

            // The button's own text holds the mode. Edit mode hides the total and checkout and
            // shows collect and delete; "完成" switches back. LoadData also writes this text ("编辑",
            // or empty when the cart is empty), which determines the mode the next tap enters.
            if (btn_Edit.Text.Equals("编辑"))
            {
                btn_Edit.Text = "完成";
                lbl_Total.IsVisible = false;
                btn_Settlement.IsVisible = false;
                btn_Collect.IsVisible = true;
                btn_Delete.IsVisible = true;
            }
            else
            {
                btn_Edit.Text = "编辑";
                lbl_Total.IsVisible = true;
                btn_Settlement.IsVisible = true;
                btn_Collect.IsVisible = false;
                btn_Delete.IsVisible = false;

            }
        }
        /// <summary>
        /// Runs on every visit. It resets totals, selection, the invalid-item list and paging, then
        /// reloads page 1 and the balance, so nothing from a previous visit survives.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Common.isNetwork())
            {
                Stack_Content.IsVisible = true;
                Stack_NoNetwork.IsVisible = false;
                isShow = true;
                // Forced to false so that a request left unfinished on an earlier visit cannot
                // block this reload.
                isLoad = false;
                lbl_Total.Text = "合计：¥0";
                btn_Settlement.Text = "去结算(0)";
                img_CheckAll.TextColor = Color.FromHex("#acacac");
                // Cleared before reloading because LoadData only appends to it.
                deldata = string.Empty;
                listView.ItemsSource = null;
                Shopping = null;
                PageIndex = 1;
                LoadData();
                loadHongbao();
            }
            else
            {
                // Offline: hides the list and pay bar and shows the no-network panel, whose button
                // calls OnAppearing again through Button_Clicked_1.
                Stack_Content.IsVisible = false;
                Stack_Pay.IsVisible = false;
                Stack_NoNetwork.IsVisible = true;
            }

        }

        /// <summary>
        /// Set when LoadData starts a request. Every completion and cancel path clears it, and
        /// while it is set further LoadData calls return at once.
        /// </summary>
        bool isLoad = false;
        /// <summary>
        /// 加载购物车页面数据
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
            string memloginId = LoginClass.Login_MemLoginID;
            // Requests a fixed page size of 5 for the current PageIndex, keyed by the signed-in
            // member id.
            string url = Common.appDomain + "shoppingcart20180626/" + memloginId + "?&pageIndex=" + PageIndex + "&pageCount=5";
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                string str = obj.ToString();
                // Any response containing "error" is a failure: the edit button is blanked and
                // disabled and an error is shown, with nothing appended.
                if (str.Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Edit.Text = "";
                        btn_Edit.IsEnabled = false;
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Error("购物车异常,请稍候再试。。。");
                    });
                    isLoad = false;
                    return;
                }
                JObject json = NetHelper.LoadTryTwo(str);
                // Expects the parsed response to hold the page's items under "shoppingCart".
                List<com.norvirex.mall.Models.ShoppingCart> Shopp = JsonConvert.DeserializeObject<List<com.norvirex.mall.Models.ShoppingCart>>(json["shoppingCart"].ToString());
                // An empty first page means an empty cart. The list and pay bar are hidden, the
                // empty panel is shown, and recommendations are loaded; GuessLikeData's callbacks
                // hide the loading spinner. The return skips the append block, and isLoad is
                // cleared inside the posted block.
                if (Shopp.Count.Equals(0))
                {
                    //加载商品为第一次
                    if (PageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_Edit.Text = "";
                            btn_Edit.IsEnabled = false;
                            lbl_Total.IsVisible = true;
                            btn_Settlement.IsVisible = true;
                            btn_Collect.IsVisible = false;
                            btn_Delete.IsVisible = false;
                            Stack_NoResult.IsVisible = true;
                            Stack_List.IsVisible = false;
                            Stack_Pay.IsVisible = false;
                            isLoad = false;
                        });
                        GuessLikeData();
                        return;
                    }
                    //加载不是第一次，并且全部加载完成了
                    else
                    {
                        // An empty later page restores the list panels and then falls through to
                        // the append block below. That block adds nothing but still increments
                        // PageIndex. Example: a cart of 7 items gives pages 1 and 2, PageIndex 3;
                        // an empty page 3 leaves PageIndex at 4.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            Stack_List.IsVisible = true;
                            Stack_Pay.IsVisible = true;
                            Stack_NoResult.IsVisible = false;
                            isLoad = false;
                        });
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Edit.Text = "编辑";
                    btn_Edit.IsEnabled = true;
                    Stack_List.IsVisible = true;
                    Stack_Pay.IsVisible = true;
                    Stack_NoResult.IsVisible = false;
                    foreach (com.norvirex.mall.Models.ShoppingCart item in Shopp)
                    {
                        // Derived display values. BuySum is price times quantity. Width and height
                        // both equal a quarter of the screen width, so 400 gives 100 by 100.
                        item.BuySum = item.BuyPrice * item.BuyNumber;
                        item.width = App.ScreenWidth * 0.25;
                        item.height = App.ScreenWidth / 4;
                        // Sold-out items are always shown unchecked.
                        if (item.RepertoryCount.Equals(0))
                        {
                            item.CheckBoxImg = Color.FromHex("#acacac");
                            item.CheckBoxFlag = false;
                        }
                        // Items with IsSell 0 are queued for the bulk removal of invalid items,
                        // and Fra_shixiao is shown whenever the queue is non-empty.
                        if (item.IsSell.Equals(0))
                        {
                            deldata += item.Guid + ",";
                        }
                        Shopping.Add(item);

                    }
                    if (string.IsNullOrEmpty(deldata))
                    {
                        Fra_shixiao.IsVisible = false;
                    }
                    else
                    {
                        Fra_shixiao.IsVisible = true;
                    }
                    // The same collection instance is assigned again on later pages; items added
                    // to it after this show up through ObservableCollection change notifications.
                    listView.ItemsSource = Shopping;

                    PageIndex++;
                    Stack_Loading.IsVisible = false;
                });
                // Cleared on the callback thread right after posting, before the posted UI block
                // has necessarily run.
                isLoad = false;
            };
            asyncMsg.Cancel += (tagers, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
                isLoad = false;
            };
            NetHelper.GetStringByUrl(url, asyncMsg);

        }

        private void tap_Check(object senders, EventArgs e)
        {
            // The tapped label's BindingContext is the row's cart item. Its Guid is used to find
            // the same item in Shopping.
            com.norvirex.mall.Models.ShoppingCart Model = (com.norvirex.mall.Models.ShoppingCart)(senders as Label).BindingContext;
            Guid Guids = Model.Guid;
            int? RepertoryCount = Model.RepertoryCount;
            // A sold-out item cannot be toggled; the user gets a toast and the total is not
            // recalculated.
            if (RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                });
                return;
            }
            else
            {
                int NumCount = 0;
                foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
                {
                    // Toggles only the tapped item. Unchecking also clears the check-all color at
                    // once. Checking is refused for issellshop items.
                    if (item.Guid == Guids)
                    {
                        if (item.CheckBoxFlag)
                        {
                            item.CheckBoxImg = Color.FromHex("#acacac");
                            item.CheckBoxFlag = false;
                            img_CheckAll.TextColor = Color.FromHex("#acacac");
                        }
                        else
                        {
                            if (!item.issellshop)
                            {
                                item.CheckBoxImg = Color.FromHex("#e94e46");
                                item.CheckBoxFlag = true;
                            }

                        }
                    }
                    // The check runs after the toggle in the same pass, so NumCount is 1 if any
                    // item, tapped or not, is still unchecked.
                    if (!item.CheckBoxFlag)
                    {
                        NumCount = 1;
                    }

                }
                // Check-all turns on only when every item is checked. A sold-out or issellshop
                // item in the list keeps it off.
                if (NumCount == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //已经全部选中了   ，控制台设置为全选状态
                        img_CheckAll.TextColor = Color.FromHex("#e94e46");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_CheckAll.TextColor = Color.FromHex("#acacac");
                    });
                }
                MomenySum();
            }
        }

        /// <summary>
        /// Lowers the tapped row's quantity by one, never below 1, and recomputes BuySum. Example:
        /// BuyPrice 12.5 and BuyNumber 3 become 2 and 25. The change stays on this page; no request
        /// is sent here.
        /// </summary>
        private void Tap_Reduce(object senders, EventArgs e)
        {
            StackLayout stk = (StackLayout)senders;
            com.norvirex.mall.Models.ShoppingCart Model = (stk.BindingContext as com.norvirex.mall.Models.ShoppingCart);
            Guid Guids = Model.Guid;
            //库存
            int? RepertoryCount = Model.RepertoryCount;
            if (RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                });
                return;
            }
            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.Guid == Guids)
                {
                    if (item.BuyNumber > 1)
                    {
                        item.BuyNumber = item.BuyNumber - 1;
                        item.BuySum = item.BuyPrice * item.BuyNumber;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("亲，不能在减咯。");
                        });
                    }
                }
            }
            MomenySum();
        }
        /// <summary>
        /// Opens the product detail page for the tapped image's item, except for issellshop items.
        /// </summary>
        private void tap_Product(object senders, EventArgs e)
        {
            Image img = (Image)senders;
            com.norvirex.mall.Models.ShoppingCart Model = (com.norvirex.mall.Models.ShoppingCart)(img as Image).BindingContext;
            if (Model.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new ProductDetailsPage
            {
                ProductGuid = Model.ProductGuid.ToString()
            }, false);
        }
        /// <summary>
        /// Same navigation as tap_Product, wired to another image in the row.
        /// </summary>
        private void tap_1(object senders, EventArgs e)
        {
            Image img = (Image)senders;
            com.norvirex.mall.Models.ShoppingCart Model = (com.norvirex.mall.Models.ShoppingCart)(img as Image).BindingContext;
            if (Model.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new ProductDetailsPage
            {
                ProductGuid = Model.ProductGuid.ToString()
            }, false);
        }
        /// <summary>
        /// Same navigation again, for a StackLayout sender instead of an image.
        /// </summary>
        private void tap_2(object senders, EventArgs e)
        {
            StackLayout img = (StackLayout)senders;
            com.norvirex.mall.Models.ShoppingCart Model = (com.norvirex.mall.Models.ShoppingCart)(img as StackLayout).BindingContext;
            if (Model.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new ProductDetailsPage
            {
                ProductGuid = Model.ProductGuid.ToString()
            }, false);
        }
        /// <summary>
        /// Raises the tapped row's quantity by one, up to its stock, and recomputes BuySum.
        /// Example: stock 3 and quantity 3 gives the "full" toast.
        /// </summary>
        private void Tap_add(object senders, EventArgs e)
        {
            StackLayout stk = (StackLayout)senders;
            com.norvirex.mall.Models.ShoppingCart Model = (stk.BindingContext as com.norvirex.mall.Models.ShoppingCart);
            Guid Guids = Model.Guid;
            //库存
            int? RepertoryCount = Model.RepertoryCount;
            if (RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                });
                return;
            }
            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.Guid == Guids)
                {
                    // The lifted comparison is false when RepertoryCount is null, so an item with
                    // unknown stock cannot be increased.
                    if (item.BuyNumber < item.RepertoryCount)
                    {
                        item.BuyNumber = item.BuyNumber + 1;
                        item.BuySum = item.BuyPrice * item.BuyNumber;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("亲，不能在加满咯。");
                        });
                    }
                }
            }
            MomenySum();
        }

        /// <summary>
        /// Sums BuySum and counts items over the checked items only, then writes both to the footer
        /// on the main thread. Example: checked BuySums of 25 and 10 show "¥35" and "(2)". Sum is
        /// decimal?, so one null BuySum makes the total null and the label shows no number.
        /// </summary>
        private void MomenySum()
        {
            decimal? Sum = 0;
            int Number = 0;
            foreach (com.norvirex.mall.Models.ShoppingCart item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    Sum += item.BuySum;
                    Number++;
                }
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_Total.Text = "合计 ¥" + Sum;
                btn_Settlement.Text = "结算(" + Number + ")";
            });
        }

        /// <summary>
        /// One handler serves several footer controls and tells them apart by comparing the sender.
        /// The tip button opens the agent list when logged in, otherwise the login page. A tap on
        /// img_CheckAll is routed to Btn_CheckAll_Clicked.
        /// </summary>
        private void Tgr_Tapped(object sender, System.EventArgs e)
        {
            if (sender.Equals(btn_Footer_home))
            {
                ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            if (sender.Equals(btn_Footer_tip))
            {
                if (LoginClass.IsLogin)
                {
                    ViewHelper.OpenPage(ViewHelper.AgentListPage, false);
                }
                else
                {
                    ViewHelper.OpenPage(ViewHelper.LoginPage, false);
                }

            }
            if (sender.Equals(btn_Footer_cate))
            {
                ViewHelper.OpenPage(ViewHelper.CatePage, false);
            }
            if (sender.Equals(btn_Footer_center))
            {
                ViewHelper.OpenPage(ViewHelper.CenterPage, false);
            }
            if (sender.Equals(img_CheckAll))
            {
                Btn_CheckAll_Clicked(sender, e);
            }
        }

        /// <summary>
        /// Fetches recommended products and lays them out as a two-column grid of tiles in
        /// productGrid. It is called only when the cart's first page is empty.
        /// </summary>
        private void GuessLikeData()
        {

            string url = Common.appDomain + "product/LikeProduct";
            // One recognizer is shared by all tiles; it reads the tapped tile's BindingContext
            // Product to choose which detail page to open.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, e) =>
            {
                Product data = (Product)(sender as StackLayout).BindingContext;
                ViewHelper.OpenPage(new ProductDetailsPage
                {
                    ProductGuid = data.Guid.ToString()
                }, false);
            };
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                List<Product> indexData = NetHelper.LoadTry<Product>(obj, "Data");
                // An empty recommendation list hides the spinner and shows a toast instead of a
                // grid.
                if (indexData.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Toast("暂时还没有数据哦");

                    });
                }
                else
                {
                    Grid grid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        RowSpacing = 5,
                    };
                    int Columns = 0;
                    int Rows = 0;
                    foreach (Product item in indexData)
                    {
                        // A missing cashback percentage is treated as 0, which makes the member
                        // price equal to ShopPrice.
                        if (!item.WdgradeCashbackP1.HasValue)
                        {
                            item.WdgradeCashbackP1 = 0;
                        }
                        // Member price is ShopPrice × (1 − cashback/100), formatted to two
                        // decimals. Example: 100 with 15 gives "85.00".
                        string price = (Convert.ToDouble(item.ShopPrice) * (1.0 - Convert.ToDouble(item.WdgradeCashbackP1) / 100.0)).ToString("0.00");
                        StackLayout stk_two = new StackLayout
                        {
                            Spacing = 0,
                            Orientation = StackOrientation.Horizontal,
                            Children = {
                                new Label {
                                    Text = "¥"+item.ShopPrice, FontSize = Controls.Style.TwoFontSize, TextColor= Color.FromHex("#c83015"),
                                    VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.StartAndExpand},
                                    new Image{
                                        Source="VIP.png",HeightRequest=20,WidthRequest=20,HorizontalOptions=LayoutOptions.EndAndExpand
                                            },
                                new Label
                                    {

                                    Text = "¥"+price, FontSize = Controls.Style.TwoFontSize, TextColor= Color.FromHex("#c83015"),
                                    VerticalTextAlignment = TextAlignment.Center,
                                HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.StartAndExpand},
                            }
                        };



                        StackLayout stk = new StackLayout
                        {
                            BindingContext = item,

                            Padding = new Thickness(0, 0, 0, 10),
                            Spacing = 0,
                            Children = { new Image {Source = item.OriginalImage,
                                    HeightRequest=(App.ScreenWidth-25)/2,
                                }, new Label { Text = item.Name,LineBreakMode=LineBreakMode.TailTruncation,
                                    FontSize = Controls.Style.TwoFontSize,
                                    TextColor= Color.FromHex("#666666"),
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions=LayoutOptions.StartAndExpand,VerticalOptions=LayoutOptions.StartAndExpand
                                }
                            ,stk_two
                            },
                            GestureRecognizers = { tgr },

                        };



                        // Tiles fill column 0 then column 1, then wrap to the next row. Item i
                        // lands at column i%2, row i/2, so 5 items take 3 rows with one tile on
                        // the last row.
                        grid.Children.Add(stk, Columns, Rows);
                        Columns++;
                        if (Columns > 1)
                        {
                            Columns = 0;
                            Rows++;
                        }

                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        // The grid is added on the main thread. OnDisappearing clears productGrid
                        // so that a later visit does not stack a second grid.
                        productGrid.Children.Add(grid);
                    });

                }
            };
            asyncMsg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);

                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);

            // Posted right after the request is started, not when its response arrives.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Back always returns to the root page. Returning true stops the default back
            // navigation.
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removes the recommendation grid so it is built fresh the next time the cart is found
            // empty.
            productGrid.Children.Clear();
        }

        /// <summary>
        /// Sends every queued invalid item from deldata to the same bulk delete endpoint and in the
        /// same format as Btn_Delete_Clicked. An empty queue only shows a toast.
        /// </summary>
        private void Fra_shixiao_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(deldata))
            {
                ihud.Show_Toast("暂无失效宝贝");
                return;
            }
            string Guids = string.Empty;
            Guids = deldata.Remove(deldata.Length - 1, 1);
            Guids = "loginId=" + LoginClass.Login_MemLoginID + "&carId=" + Guids ;
            string url = Common.appDomain + "shoppingcart/deleteAll/";
            string strResult = string.Empty;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                strResult = obj.ToString();
                if (strResult.Contains("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除成功");
                        Shopping = null; listView.ItemsSource = null;
                    });
                    // Cleared before the reload because LoadData appends the invalid Guids again
                    // for the items that remain.
                    deldata = string.Empty;
                    PageIndex = 1;
                    LoadData();
                }
                else if (strResult.Contains("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("删除失败");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("购物车删除商品接口访问失败");
                    });
                }
            };
            asyncMsg.Cancel += (obj, ee) =>
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());

                });
            };
            NetHelper.Post_FormData(url, Guids, asyncMsg);
        }

        /// <summary>
        /// Retry button on the no-network panel: runs the full OnAppearing reset and reload again.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            OnAppearing();

        }
    }
}
