/*
 * Drives a company-customer shopping cart screen. The constructor attaches one shared tap
 * recognizer to five footer icons and to the select-all, search and address areas, hooks up the
 * edit, done, delete, settle and select-all buttons, and starts a repeating pulse on the tip icon.
 * Cart rows live in the lazily created Shopping collection. Select-all, settlement and deletion
 * each walk that collection and read each row's CheckBoxFlag, IsMust and stock fields. Settlement
 * and deletion post comma-joined row Guids through NetHelper with an AsyncMsg, whose Completion or
 * Cancel handler reports back through BeginInvokeOnMainThread. Deletion happens in two steps:
 * Btn_Delete_Clicked fills the Data field and shows a confirmation panel, and 删除商品 later reads
 * that field to send the request.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.ViewModels;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Services;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompanyCartPage : ContentPage
    {
        /// <summary>
        /// Holds the select-all toggle state, not whether rows exist. It is true after
        /// Btn_CheckAll_Clicked has checked rows and false after it has cleared them.
        /// </summary>
        bool hasData = false;
        /// <summary>
        /// Makes the constructor start the pulse timer at most once; it is cleared right after the
        /// timer is started.
        /// </summary>
        bool isShow = true;
        /// <summary>
        /// Flips on each pulse tick to choose between growing the tip icon to 1.1 and shrinking it
        /// back to 1.
        /// </summary>
        bool Isanimation = true;
        /// <summary>
        /// Comma-terminated list of row Guids queued for deletion. Btn_Delete_Clicked fills it, and
        /// 删除商品 rewrites it into a form body. The settlement handler declares its own local of the
        /// same name instead.
        /// </summary>
        string Data = string.Empty;
        string delData = string.Empty;
        /// <summary>
        /// One recognizer is shared by many views, so its Tapped handler receives taps from all of
        /// them and can tell them apart only by the sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Resolved once through DependencyService and used for every toast, success popup and
        /// error popup on this page.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        bool isLoad = false;
        private int PageIndex = 1;
        ObservableCollection<VipCartModel> _Shopping;
        /// <summary>
        /// Set to 1 during settlement when a mandatory row (IsMust "1") has a RepertoryCount of 0.
        /// It is read only when no row qualifies for checkout, to choose which toast to show.
        /// </summary>
        int intdex;
        /// <summary>
        /// The getter creates an empty collection on demand, so after Shopping is set to null (as
        /// after a delete) the next read returns a fresh empty list rather than null.
        /// </summary>
        ObservableCollection<VipCartModel> Shopping
        {
            get
            {
                if (_Shopping == null)
                {
                    _Shopping = new ObservableCollection<VipCartModel>();
                }
                return _Shopping;
            }
            set
            {
                _Shopping = value;
            }
        }
        public CompanyCartPage()
        {
            InitializeComponent();
            // Each row is built by CreateCartItemCell instead of a XAML template.
            listView.ItemTemplate = new DataTemplate(CreateCartItemCell);
            // When Common.IsIphoneX is true, the page is inset 35 at the top and 15 at the bottom;
            // the navigation bar is hidden on the next line, so this padding is the only spacing
            // applied.
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            tgr.Tapped += Tgr_Tapped;

            btn_Footer_home.GestureRecognizers.Add(tgr);
            btn_Footer_tip.GestureRecognizers.Add(tgr);
            btn_Footer_cate.GestureRecognizers.Add(tgr);
            btn_Footer_cart.GestureRecognizers.Add(tgr);
            btn_Footer_center.GestureRecognizers.Add(tgr);

            btn_true.Clicked += Button_Clicked;
            btn_flase.Clicked += btn_closebtn_Clicked;

            img_CheckAll.GestureRecognizers.Add(tgr);
            ico_Search.GestureRecognizers.Add(tgr);
            Stack_NoAddress.GestureRecognizers.Add(tgr);
            Stack_Address.GestureRecognizers.Add(tgr);

            // Clears the selection at once, so a tapped row never stays highlighted and the same
            // row can raise ItemSelected again.
            listView.ItemSelected += (sender, e) =>
            {
                listView.SelectedItem = null;
            };

            btn_Edit.Clicked += Btn_Edit_Clicked;
            btn_Complate.Clicked += Btn_Complate_Clicked;
            btn_Delete.Clicked += Btn_Delete_Clicked;
            btn_Settlement.Clicked += Btn_Settlement_ClickedAsync;
            btn_CheckAll.Clicked += Btn_CheckAll_Clicked;
            img_Close.GestureRecognizers.Add(tgr);

            if (isShow)
            {
                // The callback always returns true, so it repeats every 0.5 s. Each tick starts a
                // 200 ms scale toward 1.1 or 1 in turn, which gives one full grow-and-shrink pulse
                // per second.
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
        /// 全选按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Btn_CheckAll_Clicked(object sender, EventArgs e)
        {

            // hasData picks the direction. When it is set, this press unchecks rows; otherwise it
            // checks them.
            if (hasData)
            {
                foreach (var item in Shopping)
                {
                    // Only optional rows (IsMust "0") are unchecked, so mandatory rows keep
                    // whatever state they had.
                    if (item.IsMust.Equals("0"))
                    {
                        item.CheckBoxImg = Color.FromHex("#acacac");
                        item.CheckBoxFlag = false;
                    }

                }
                img_CheckAll.TextColor = Color.FromHex("#acacac");
                // MomenySum recomputes the total after the flags change, so it must run after the
                // loop.
                MomenySum();
                hasData = false;
            }
            else
            {
                foreach (var item in Shopping)
                {
                    // Checking skips rows whose issellshop is true, so select-all can leave some
                    // rows unchecked even though the header icon turns red.
                    if (item.issellshop == false)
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

        #region 结算
        async void Btn_Settlement_ClickedAsync(object sender, EventArgs e)
        {
            // Disabled first so a second tap cannot start another submission. The validation,
            // decline, cancel and listed failure-code branches below turn it back on, while a
            // result of "1" removes the page.
            btn_Settlement.IsEnabled = false;

            List<VipCartModel> ProList = new List<VipCartModel>();
            decimal Shomonenycount = 0;

            // This local shadows the Data field, so settlement never touches a pending delete
            // list.
            string Data = string.Empty;
            foreach (var item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    // A row counts toward checkout only if it is checked and its RepertoryCount is
                    // not 0. For example, checked rows with BuySum 30 and 20 and stock 5 and 0
                    // give a ProList of one row, Data "guidA," and a total of 30.
                    if (!item.RepertoryCount.Equals(0))
                    {
                        ProList.Add(item);
                        Data = Data + item.Guid + ",";
                        Shomonenycount += item.BuySum;
                    }


                }
                // Runs whether or not the row is checked, recording a mandatory row with no stock
                // so the empty-selection message can name that cause.
                if (item.IsMust.Equals("1"))
                {
                    if (item.RepertoryCount.Equals(0))
                    {
                        intdex = 1;
                    }
                }
            }

            if (ProList.Count > 0)
            {
                // The address checks run only when something is submittable, and a visible
                // no-address panel blocks submission outright.
                if (Stack_NoAddress.IsVisible)
                {
                    ihud.Show_Toast("亲，请填写您的收货地址哦！");
                    btn_Settlement.IsEnabled = true;
                    return;
                }
                // Blocks only when name, phone and address are all blank; if any one of them is
                // filled, the check passes.
                if (string.IsNullOrWhiteSpace(lbl_UserName.Text) && string.IsNullOrWhiteSpace(lbl_UserPhone.Text) && string.IsNullOrWhiteSpace(lbl_UserAddress.Text))
                {
                    ihud.Show_Toast("亲，请填写完整您的收货地址哦！");
                    btn_Settlement.IsEnabled = true;
                    return;
                }

                // Compares the selected total with LoginClass.NoComfirmMoney. Above it, the dialog
                // shows the difference as the amount to pay; for example, a total of 150 against
                // 100 shows 50.
                if (Shomonenycount > LoginClass.NoComfirmMoney)
                {
                    var aa = Shomonenycount - LoginClass.NoComfirmMoney;

                    bool shifou = await DisplayAlert("提示", "当前选择的商品金额为" + Shomonenycount + "元，需要支付" + aa + "元，是否确认提交？", "是", "否");
                    if (shifou)
                    {
                        // Drops the trailing comma before wrapping the list as the memloginid and
                        // guids form fields. ProList is non-empty here, so Data holds at least one
                        // Guid followed by a comma.
                        Data = Data.Remove(Data.Length - 1, 1);
                        Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
                        string url = Common.appDomain + "YuComfirmVipProduct0329/";
                        AsyncMsg msg = new AsyncMsg();
                        msg.Completion += (obj, ee) =>
                        {
                            // A null from LoadTryTwo is reported as an interface error before any
                            // key is read. After that, result, Message, OrderNumber and price are
                            // read without further checks.
                            var jobj = NetHelper.LoadTryTwo(obj.ToString());

                            if (jobj == null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("提交接口错误");
                                    btn_Settlement.IsEnabled = true;
                                });
                                return;
                            }
                            // Result "1" leads away from the page. A non-empty OrderNumber opens
                            // VipPay with that number and the parsed price; otherwise
                            // CompanyReceiveList opens. In both cases this page is removed.
                            if (jobj["result"].ToString().Equals("1"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                             {
                                 ihud.Show_Success(jobj["Message"].ToString());
                                 if (jobj["OrderNumber"].ToString() != "")
                                 {
                                     ViewHelper.OpenPage(new VipPay() { TradeID = jobj["OrderNumber"].ToString(), ProductPrice = Convert.ToDouble(jobj["price"].ToString()) }, false, false);
                                     ViewHelper.RemovePage(this);
                                 }
                                 else
                                 {
                                     ViewHelper.OpenPage(new CompanyReceiveList(), false, false);
                                     ViewHelper.RemovePage(this);
                                 }
                             });
                            }
                            else if (jobj["result"].ToString().Equals("-3"))
                            {
                                // Codes -3, -2, 0 and error are all handled the same way: the
                                // server's Message is shown through Show_Success and the button is
                                // re-enabled.
                                Device.BeginInvokeOnMainThread(() =>
                               {
                                   ihud.Show_Success(jobj["Message"].ToString());
                                   btn_Settlement.IsEnabled = true;
                               });
                            }
                            else if (jobj["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }
                            else if (jobj["result"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                 {
                                     ihud.Show_Success(jobj["Message"].ToString());
                                     btn_Settlement.IsEnabled = true;
                                 });
                            }
                            else if (jobj["result"].ToString().ToLower().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }

                        };
                        // On cancel the button is turned back on here, after the error is shown.
                        msg.Cancel += (obj, ee) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                                btn_Settlement.IsEnabled = true;

                            });
                        };

                        NetHelper.Post_FormData(url, Data, msg);
                    }
                    else
                    {
                        btn_Settlement.IsEnabled = true;
                    }
                }
                else
                {
                    // At or below the allowance, the dialog shows what remains instead; for
                    // example, a total of 80 against 100 shows 20.
                    var bb = LoginClass.NoComfirmMoney - Shomonenycount;
                    bool shifou = await DisplayAlert("提示", "当前选择的商品金额为" + Shomonenycount + "元，还可以选择" + bb + "元，是否确认提交？", "是", "否");
                    if (shifou)
                    {
                        Data = Data.Remove(Data.Length - 1, 1);
                        Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
                        string url = Common.appDomain + "YuComfirmVipProduct0329/";
                        AsyncMsg msg = new AsyncMsg();
                        // This handler is async because, unlike the over-allowance path, it awaits
                        // Common.SaveUserInfo before navigating.
                        msg.Completion += async (obj, ee) =>
                        {
                            var jobj = NetHelper.LoadTryTwo(obj.ToString());

                            if (jobj == null)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Toast("提交接口错误");
                                    btn_Settlement.IsEnabled = true;
                                });
                                return;
                            }

                            if (jobj["result"].ToString().Equals("1"))
                            {
                                // Saves user info for the logged-in member before the UI switches
                                // pages, and only on a result of "1".
                                await Common.SaveUserInfo(LoginClass.Login_MemLoginID);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    if (jobj["OrderNumber"].ToString() != "")
                                    {
                                        ViewHelper.OpenPage(new VipPay() { TradeID = jobj["OrderNumber"].ToString(), ProductPrice = Convert.ToDouble(jobj["price"].ToString()) }, false, false);
                                        ViewHelper.RemovePage(this);
                                    }
                                    else
                                    {
                                        ViewHelper.OpenPage(new CompanyReceiveList(), false, false);
                                        ViewHelper.RemovePage(this);
                                    }
                                });
                            }
                            else if (jobj["result"].ToString().Equals("-3"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }
                            else if (jobj["result"].ToString().Equals("-2"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }
                            else if (jobj["result"].ToString().Equals("0"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }
                            else if (jobj["result"].ToString().ToLower().Equals("error"))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ihud.Show_Success(jobj["Message"].ToString());
                                    btn_Settlement.IsEnabled = true;
                                });
                            }



                        };
                        msg.Cancel += (obj, ee) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                                btn_Settlement.IsEnabled = true;
                            });
                        };

                        NetHelper.Post_FormData(url, Data, msg);
                    }
                    else
                    {
                        btn_Settlement.IsEnabled = true;
                    }
                }
            }
            else
            {
                btn_Settlement.IsEnabled = true;
                // When no row qualifies, intdex chooses the toast: 1 reports a mandatory row with
                // no stock, and any other value asks the user to check items first.
                if (intdex.Equals(1))
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉，必选品库存为0");
                        });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请勾选商品，在提交");
                        });
                }


            }

        }
        #endregion
        #region 删除
        void Btn_Delete_Clicked(object sender, EventArgs e)
        {
            // Resets the field, so Guids left from an earlier, unconfirmed press are discarded.
            Data = string.Empty;
            bool ss = false;
            var selectedList = new ObservableCollection<VipCartModel>();
            foreach (var item in Shopping)
            {
                // Only checked optional rows are queued, so mandatory rows are never sent for
                // deletion.
                if (item.CheckBoxFlag && item.IsMust.Equals("0"))
                {
                    Data = Data + item.Guid + ",";
                    selectedList.Add(item);
                }
                // ss records whether the cart holds any mandatory row, checked or not. It only
                // changes the prompt wording to say that only non-mandatory items will be deleted.
                if (item.IsMust.Equals("1"))
                {
                    ss = true;
                }
            }
            if (selectedList == null)
            {
                ihud.Show_Toast("您选中商品为必选品不能删除。");
                return;
            }
            else
            {
                // An empty queue means either nothing was checked or only mandatory rows were
                // checked; both cases get the mandatory-item toast and no prompt.
                if (selectedList.Count < 1)
                {
                    ihud.Show_Toast("您选中商品为必选品不能删除。");
                    return;
                }
            }
            if (ss)
            {
                lbl_delShop.Text = "确认删除选中的非必选商品";
            }
            else
            {
                lbl_delShop.Text = "确认删除选中商品";
            }
            // Shows the confirmation overlay. The request itself is sent by 删除商品, which reads the
            // Data field built above.
            Stack_UpDataBlank.IsVisible = true;
            Stack_UpData.IsVisible = true;

        }
        void 删除商品()
        {

            // Stops if Data is empty, which is the state after the field is reset or after a
            // successful delete.
            if (string.IsNullOrEmpty(Data))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请先勾选商品");
                });
                return;
            }
            // Drops the trailing comma and builds the same memloginid and guids form body that
            // settlement uses.
            Data = Data.Remove(Data.Length - 1, 1);
            Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
            string url = Common.appDomain + "DeleteVIPCartGoos/";
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (obj, ee) =>
            {
                var jobj = NetHelper.LoadTryTwo(obj.ToString());

                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("删除接口错误");
                    });
                    return;
                }

                // This endpoint reports its status under a return key, with "200" meaning success,
                // whereas settlement reads a result key.
                if (jobj["return"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除成功");
                        lbl_Total.Text = "合计：¥0";
                        // Setting Shopping to null makes the next read produce a fresh empty
                        // collection, and the list is detached, so no old rows remain before the
                        // reload.
                        Shopping = null;
                        listView.ItemsSource = null;
                        img_CheckAll.TextColor = Color.FromHex("#acacac");
                    });

                    // These lines run on the callback's thread rather than inside the main-thread
                    // block. PageIndex goes back to 1 before LoadData is called.
                    Data = string.Empty;
                    delData = string.Empty;
                    PageIndex = 1;
                    LoadData();
                }
                else if (jobj["return"].ToString().Equals("400"))
                {
                    // A return of "400" or "error" shows a failure popup and leaves the cart and
                    // Data unchanged.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("删除失败");
                    });
                }
                else if (jobj["return"].ToString().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("删除失败");
                });
                }



            };
            msg.Cancel += (obj, ee) =>
            {
                // On a network failure, only the error is shown; Data keeps its form-body form.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());

                });
            };

            NetHelper.Post_FormData(url, Data, msg);

        }
        #endregion
        #region 完成按钮
        /// <summary>
        /// Leaves edit mode by showing the total, edit and settle controls again and hiding done
        /// and delete. It is the exact inverse of Btn_Edit_Clicked.
        /// </summary>
        void Btn_Complate_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = true;
            lbl_Total.IsVisible = true;
            btn_Settlement.IsVisible = true;
            btn_Complate.IsVisible = false;
            btn_Delete.IsVisible = false;
        }
        #endregion
        #region 编辑按钮
        /// <summary>
        /// Enters edit mode by swapping the footer: the total and settle button are hidden, so only
        /// delete acts on the current checks.
        /// </summary>
        void Btn_Edit_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = false;
            lbl_Total.IsVisible = false;
            btn_Settlement.IsVisible = false;
            btn_Complate.IsVisible = true;
            btn_Delete.IsVisible = true;
        }
        #endregion
    }
}
