/*
 * Shows a cart of VipCartModel items together with a delivery address, talking to the server
 * through NetHelper.GetStringByUrl and AsyncMsg callbacks. Each time the page appears, OnAppearing
 * resets the view and starts 默认地址 and LoadData, which fill the address block and the Shopping
 * collection behind listView. Taps on an item toggle its CheckBoxFlag or change its quantity
 * through 修改商品数量. MomenySum then rebuilds the total and count labels from the selected items.
 * Network callbacks do not run on the UI thread, so view changes go through
 * Device.BeginInvokeOnMainThread.
 */
using Xamarin.Forms;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using System.Collections.ObjectModel;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using com.norvirex.mall.Controls;
using System;
using Xamarin.Forms.Xaml;

 namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyCartPage : ContentPage
    {
        /// <summary>
        /// Puts the page back into an empty state on every appearance and then starts two
        /// independent requests, the address and the cart list. Neither request waits for the
        /// other, so their callbacks can arrive in either order.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Replaces the binding context with a Label holding four numbers scaled from the
            // screen size. With ScreenWidth 360, RotationX and TranslationX both become 249.84.
            BindingContext = new Label
            {
                RotationX = App.ScreenWidth * 0.694,
                RotationY = App.ScreenHeight * 0.444,
                TranslationX = App.ScreenWidth * 0.694,
                TranslationY = App.ScreenHeight * 0.344
            };
            // The guard is cleared first so that a request still pending from an earlier visit
            // cannot make the LoadData call below return at once.
            isLoad = false;
            lbl_Total.Text = "合计：¥0";
            btn_Settlement.Text = "去结算(0)";
            img_CheckAll.TextColor = Color.FromHex("#acacac");

            // The list is detached and Shopping is recreated so that LoadData adds into a fresh
            // collection and items from an earlier visit are not shown twice.
            listView.ItemsSource = null;
            Shopping = new ObservableCollection<VipCartModel>();
            PageIndex = 1;
            默认地址();
            LoadData();
        }
        /// <summary>
        /// Fetches the whole cart in one request, turns it into VipCartModel items, adds them to
        /// Shopping and binds the list. isLoad acts as a re-entry guard: a call made while a
        /// request is pending returns immediately, and each completion and cancel branch clears the
        /// flag again.
        /// </summary>
        public void LoadData()
        {

            if (isLoad)
            {
                return;
            }
            isLoad = true;
            Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = true; });
            string memloginid = LoginClass.Login_MemLoginID;
            string url = Common.appDomain + "GetVIPCart0503/?memloginid=" + memloginid;
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object Json, string ee)
            {
                string Jsondata = Json.ToString();
                // Any response text containing "error" anywhere counts as a failure, and this
                // check runs before any JSON parsing.
                if (Jsondata.Contains("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Error("赠品袋异常,请稍候再试。。。");
                    });
                    isLoad = false;
                }
                else
                {
                    // A response without a "Data" entry leaves Shopp null, which takes the error
                    // branch below.
                    var jobj = Helpers.NetHelper.LoadTryTwo(Jsondata);
                    ObservableCollection<VipCartModel> Shopp = jobj["Data"] == null ? null : JsonConvert.DeserializeObject<ObservableCollection<VipCartModel>>(jobj["Data"].ToString());
                    if (Shopp == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            ihud.Show_Error("赠品袋异常,请稍候再试。。。");
                        });
                        isLoad = false;
                        return;
                    }
                    // The empty-cart placeholder replaces the list and the pay bar only when the
                    // first page comes back empty. PageIndex is reset to 1 in OnAppearing.
                    if (Shopp.Count.Equals(0) && PageIndex.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            stackNoResult.IsVisible = true;
                            Stack_List.IsVisible = false;
                            Stack_Pay.IsVisible = false;
                            isLoad = false;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Only items with IsMust "1" add to these running totals. For example,
                            // required items with BuyPrice 10 and 15 show a total of 25 and a
                            // count of 2. The next MomenySum call recounts everything from
                            // CheckBoxFlag and BuySum.
                            decimal MomenySum = 0;
                            int MomenyCount = 0;
                            Stack_List.IsVisible = true;
                            Stack_Pay.IsVisible = true;
                            stackNoResult.IsVisible = false;
                            foreach (var Item in Shopp)
                            {
                                // The line total that MomenySum adds up later is computed here,
                                // for example ShopPrice 12.5 × BuyNumber 3 = 37.5.
                                Item.BuySum = Item.ShopPrice * Item.BuyNumber;
                                // Both sizes are a quarter of the screen width, so with a width of
                                // 360 each thumbnail is 90 by 90.
                                Item.width = Convert.ToDouble(App.ScreenWidth * 0.25);
                                Item.height = Convert.ToDouble(App.ScreenWidth / 4);
                                // The order of these two blocks matters. Sold-out and issellshop
                                // items are unchecked first, but an item with IsMust "1" is then
                                // forced back to checked even if it fell into the first case.
                                if (Item.RepertoryCount.Equals(0) || Item.issellshop)
                                {
                                    Item.CheckBoxImg = Color.FromHex("#acacac");
                                    Item.CheckBoxFlag = false;
                                }
                                if (Item.IsMust.Equals("1"))
                                {
                                    Item.CheckBoxImg = Color.FromHex("#e94e46");
                                    Item.CheckBoxFlag = true;
                                    Item.Must = "必选品";
                                    MomenySum = MomenySum + Item.BuyPrice;
                                    MomenyCount = MomenyCount + 1;
                                }
                                // Each issellshop item's Guid is appended with a trailing comma,
                                // so two such items give "g1,g2,". Fra_shixiao_Clicked later
                                // passes this list on.
                                if (Item.issellshop)
                                {
                                    delData += Item.Guid + ",";
                                }
                                Item.ShopMonenyCount += Item.BuyPrice;
                                 
                                // The labels are rewritten on every pass, and the values left
                                // after the last item are the ones that stay on screen.
                                lbl_Total.Text = "合计 ¥" + MomenySum;
                                btn_Settlement.Text = "结算(" + MomenyCount + ")";
                                Shopping.Add(Item);
                            }
                            // The frame for removing issellshop items is shown only when at least
                            // one such Guid was collected into delData.
                            if (string.IsNullOrEmpty(delData))
                            {
                                Fra_shixiao.IsVisible = false;
                            }
                            else
                            {
                                Fra_shixiao.IsVisible = true;
                            }
                            // The collection is bound only after every item has been added, so the
                            // list renders the complete set in one go.
                            listView.ItemsSource = Shopping;
                            Stack_Loading.IsVisible = false;
                        });
                        isLoad = false;
                    }
                }
            };
            // A cancelled request hides the spinner and releases the guard without showing any
            // message.
            am.Cancel += delegate (object tagers, string ee)
            {
                Device.BeginInvokeOnMainThread(() => { Stack_Loading.IsVisible = false; });
                isLoad = false;
            };
            NetHelper.GetStringByUrl(url, am);
        }
        /// <summary>
        /// Flips the tapped item's selection, then re-derives the select-all icon from all items
        /// and refreshes the totals. Items with RepertoryCount 0 cannot be toggled. A selected or
        /// issellshop item becomes unselected unless IsMust is "1", so required items stay selected
        /// and an issellshop item is never checked from here.
        /// </summary>
        private void tap_Check(object senders, EventArgs e)
        {
            var Frm = (VipCartModel)((FontIcon)senders).BindingContext;
            Guid guid = Frm.Guid;
            var RepertoryCount = Frm.RepertoryCount;
            if (RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                });
                return;
            }
            // flag becomes 1 as soon as any item in Shopping is still unselected after the toggle.
            // The select-all icon turns red only when every item's CheckBoxFlag is true.
            var flag = 0;
            foreach (var cart in Shopping)
            {
                if (cart.Guid == guid)
                {
                    // 如果这个property已经被选中了, 我们就把它设为false

                    if (cart.CheckBoxFlag || cart.issellshop)
                    {
                        if (!cart.IsMust.Equals("1"))
                        {
                            cart.CheckBoxImg = Color.FromHex("#acacac");
                            cart.CheckBoxFlag = false;
                            img_CheckAll.TextColor = Color.FromHex("#acacac");
                        }
                    }
                    else
                    {
                        cart.CheckBoxImg = Color.FromHex("#e94e46");
                        cart.CheckBoxFlag = true;
                    }
                }

                // 储存商品没有被选的标志
                if (!cart.CheckBoxFlag)
                {
                    flag = 1;
                }
            }
            if (flag == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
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
            // Totals are recomputed from the updated flags rather than adjusted by the one item
            // that changed.
            MomenySum();
        }
        /// <summary>
        /// Lowers the quantity by one, for example from 3 to 2, and never goes below 1. The item's
        /// BuyNumber changes only after 修改商品数量 gets a usable server reply.
        /// </summary>
        private void Tap_Reduce(object senders, EventArgs e)
        {
            var User = (VipCartModel)((FontIcon)senders).BindingContext;
            Guid guid = User.Guid;
            int BuyNumber = User.BuyNumber;
            if (User.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
                });
                return;
            }
            if (BuyNumber > 1)
            {
                修改商品数量(guid.ToString(), BuyNumber - 1);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,不能再减了。");
                });
                return;
            }

        }
        /// <summary>
        /// Sends the new quantity for one cart line. On success it writes that quantity and the
        /// server's SumPrice into the matching item and recomputes the totals. If the reply cannot
        /// be parsed, or SumPrice is empty or "error", the item is left unchanged and a toast is
        /// shown.
        /// </summary>
        private void 修改商品数量(string guid, int Number)
        {
            string Urld = Common.appDomain + "UpdateVipCartCount/?guid=" + guid + "&BuyNum=" + Number + "";
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object Jsondata, string Json)
            {
                JObject jobj = Helpers.NetHelper.LoadTryTwo(Jsondata.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起,修改接口错误");
                    });
                    return;
                }
                // SumPrice becomes the item's BuySum through Convert.ToDecimal. These checks come
                // first because converting an empty string or "error" would throw a
                // FormatException.
                if (string.IsNullOrEmpty(jobj["SumPrice"].ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起,修改失败");
                    });
                    return;
                }
                if (jobj["SumPrice"].ToString().ToLower().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起,修改接口异常");
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The item is matched by comparing Guid strings. The guid argument itself
                    // comes from Guid.ToString(), so both sides use the same format.
                    foreach (var cart in Shopping)
                    {
                        if (cart.Guid.ToString() == guid)
                        {
                            cart.BuyNumber = Number;
                            cart.BuySum = Convert.ToDecimal(jobj["SumPrice"].ToString());
                        }
                    }
                    MomenySum();
                });
            };
            am.Cancel += delegate (object ErrorData, string Erroor)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("接口错误");
                });
            };
            NetHelper.GetStringByUrl(Urld, am);
        }

        /// <summary>
        /// Opens the product detail page for a tapped image, except for issellshop items, which do
        /// nothing. tap_2 below does the same for a tapped StackLayout.
        /// </summary>
        private void tap_Product(object senders, EventArgs e)
        {
            var User = (VipCartModel)((Image)senders).BindingContext;

            if (User.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new CompanyShopDetil() { ProductGuid= User.ProductGuId.ToString() }, false, false);
        }
        private void tap_2(object senders, EventArgs e)
        {
            var User = (VipCartModel)((StackLayout)senders).BindingContext;

            if (User.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new CompanyShopDetil() { ProductGuid = User.ProductGuId.ToString() }, false, false);
        }
        /// <summary>
        /// Works like Tap_Reduce: the displayed quantity changes only after 修改商品数量 receives a valid
        /// reply.
        /// </summary>
        private void Tap_add(object senders, EventArgs e)
        {
            var User = (VipCartModel)((FontIcon)senders).BindingContext;
            Guid guid = User.Guid;
            int BuyNumber = User.BuyNumber;
            int RepertoryCount = User.RepertoryCount;
            if (User.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
                });
                return;
            }
            // The new quantity may reach RepertoryCount but not pass it. With a stock of 5 and 4 in
            // the cart, 5 is sent; with 5 in the cart the toast is shown instead.
            if (BuyNumber + 1 <= RepertoryCount)
            {
                修改商品数量(guid.ToString(), BuyNumber + 1);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,不能在加满咯。");
                });
                return;
            }
        }
        /// <summary>
        /// 合计金额
        /// </summary>
        private void MomenySum()
        {
            // Only items with CheckBoxFlag set are counted, using their BuySum. For example,
            // selected items of 37.5 and 20 give 57.5 with a count of 2, and unselected items are
            // ignored.
            decimal Sum = 0;
            int Number = 0;
            foreach (var cart in Shopping)
            {
                if (cart.CheckBoxFlag)
                {
                    Sum += cart.BuySum;
                    Number++;
                }
            }
            // The label updates are posted to the main thread, so MomenySum can be called both
            // from tap handlers and from inside network callbacks.
            Device.BeginInvokeOnMainThread(() =>
            {
                lbl_Total.Text = "合计 ¥" + Sum;
                btn_Settlement.Text = "结算(" + Number + ")";
            });
        }
        /// <summary>
        /// One handler serves many tap targets and picks its action by comparing sender with each
        /// named element. Tapping the cart footer button does nothing here.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(btn_Footer_home))
            {
                Helpers.ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
            }
            else if (sender.Equals(btn_Footer_tip))
            {
                if (LoginClass.IsLogin)
                {
                    Helpers.ViewHelper.OpenPage(Helpers.ViewHelper.AgentListPage, false, false);
                }
                else
                {
                    Helpers.ViewHelper.OpenPage(Helpers.ViewHelper.LoginPage, false, false);
                }
            }
            else if (sender.Equals(btn_Footer_cate))
            {
                Helpers.ViewHelper.OpenPage(Helpers.ViewHelper.CatePage, false, false);
            }
            else if (sender.Equals(btn_Footer_cart))
            {
            }
            else if (sender.Equals(btn_Footer_center))
            {
                Helpers.ViewHelper.OpenPage(Helpers.ViewHelper.CenterPage, false, false);
            }
            else if (sender.Equals(ico_Search))
            {
                ViewHelper.OpenPage(new Views.SearchPage(), false, false);
            }
            else if (sender.Equals(img_CheckAll))
            {
                Btn_CheckAll_Clicked(sender, e);
            }
            else if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(Stack_NoAddress))
            {
                // With no saved address the edit form opens with whatever the entry fields already
                // hold.
                st_black.IsVisible = true;
                Stack_UpAddress.IsVisible = true;
            }
            else if (sender.Equals(Stack_Address))
            {
                st_black.IsVisible = true;
                Stack_UpAddress.IsVisible = true;
                // Tapping an existing address pre-fills the form with the values currently shown.
                ety_Name.Text = lbl_UserName.Text;
                ety_Iphone.Text = lbl_UserPhone.Text;
                ety_Address.Text = lbl_UserAddress.Text;
            }
        }
        /// <summary>
        /// Saves the address form after checking that all three fields are filled and that
        /// Common.IsTelphone accepts the phone number. Each value is escaped with
        /// Uri.EscapeDataString before it goes into the query string.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Address.Text) || string.IsNullOrWhiteSpace(ety_Iphone.Text) || string.IsNullOrWhiteSpace(ety_Name.Text))
            {
                ihud.Show_Toast("姓名、电话、地址不能为空");
                return;
            }
            if (!Common.IsTelphone(ety_Iphone.Text))
            {
                ihud.Show_Toast("手机号码格式错误");
                return;
            }
            string Url = Common.appDomain + "UpdateVipAddress/?memloginid=" + LoginClass.Login_MemLoginID + "&name=" + Uri.EscapeDataString(ety_Name.Text) + "&mobile=" + Uri.EscapeDataString(ety_Iphone.Text) + "&address=" + Uri.EscapeDataString(ety_Address.Text);
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object JsonData, string JsonDataee)
            {
                JObject jobj = Helpers.NetHelper.LoadTryTwo(JsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,查询失败");
                    });
                    return;
                }
                // On "200" the form closes and the shown address is copied from the entry fields
                // instead of being fetched again. A result other than "200", "400" or "error"
                // gives no feedback at all.
                if (jobj["result"].ToString().ToLower().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_UpAddress.IsVisible = false;
                        st_black.IsVisible = false;
                        Stack_NoAddress.IsVisible = false;
                        Stack_Address.IsVisible = true;
                        lbl_UserName.Text = ety_Name.Text;
                        lbl_UserPhone.Text = ety_Iphone.Text;
                        lbl_UserAddress.Text = ety_Address.Text;
                    });
                }
                else if (jobj["result"].ToString().ToLower().Equals("400"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,地址失败");
                    });
                }
                else if (jobj["result"].ToString().ToLower().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,地址添加异常");
                    });
                }
            };
            am.Cancel += delegate (object ErrorData, string Error)
            {
                ihud.Show_Toast("添加地址错误");
            };

            NetHelper.GetStringByUrl(Url, am);
        }

        private void btn_closebtn_Clicked(object sender, EventArgs e)
        {
            st_black.IsVisible = false;
            Stack_UpAddress.IsVisible = false;
        }
        /// <summary>
        /// Loads the saved address. An empty "name" leaves the no-address block as it is, and a
        /// "name" of "error" shows a toast and stops there.
        /// </summary>
        private void 默认地址()
        {
            string Url = Common.appDomain + "GetVIPAddress/?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg am = new AsyncMsg();
            am.Completion += delegate (object JsonData, string JsonDataee)
            {
                JObject jobj = Helpers.NetHelper.LoadTryTwo(JsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,查询失败");
                    });
                    return;
                }
                if (jobj["name"].ToString().ToLower().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,地址获取错误");
                    });
                    return;
                }
                // Phone and address are shown only when a non-empty name came back.
                if (jobj["name"].ToString() != "")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_NoAddress.IsVisible = false;
                        Stack_Address.IsVisible = true;
                        lbl_UserName.Text = jobj["name"].ToString();
                        lbl_UserPhone.Text = jobj["mobile"].ToString();
                        lbl_UserAddress.Text = jobj["address"].ToString();
                    });
                }
            };
            am.Cancel += delegate (object ErrorData, string Error)
            {
                ihud.Show_Toast("默认地址错误");
            };

            NetHelper.GetStringByUrl(Url, am);
        }
        /// <summary>
        /// Confirm button of the Stack_UpData dialog: it closes the dialog and then calls 删除商品.
        /// Button_Clicked_2 below only closes the dialog.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Stack_UpDataBlank.IsVisible = false;
            Stack_UpData.IsVisible = false;
            删除商品();
        }
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            Stack_UpDataBlank.IsVisible = false;
            Stack_UpData.IsVisible = false;
        }
        /// <summary>
        /// Data is set to the comma-separated Guid list that LoadData collected for issellshop
        /// items just before 删除商品 runs.
        /// </summary>
        private void Fra_shixiao_Clicked(object sender, EventArgs e)
        {
            Data = delData;
            删除商品();
        }
    }
}
