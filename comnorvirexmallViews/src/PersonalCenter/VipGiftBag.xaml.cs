/*
 * Runs a VIP gift-bag cart page. OnAppearing resets the list and totals, then LoadData fetches the
 * cart from GetVIPCart0503, while 加载提示 fetches a holiday message and falls back to 默认地址 when that
 * message is empty or unreadable. Row taps toggle selection or change quantity through
 * UpdateVipCartCount, and MomenySum rebuilds the total and the checked count from each item's
 * CheckBoxFlag and BuySum. Deletion collects guids into the shared Data string, shows a confirm
 * panel, and then 删除商品 posts them and reloads. Settlement gathers checked, in-stock items into
 * Dataguid and compares their sum with LoginClass.NoComfirmMoney. It then posts through TextSettlt
 * at once, or shows MessageDate first and posts later with the stored ChoiceType.
 */
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using com.norvirex.mall.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using AsNum.XFControls;
using com.norvirex.mall.Views.Pay;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.PersonalCenter
{
	public partial class VipGiftBag : ContentPage
	{
		private bool isShow = true;
        private ObservableCollection<VipCartModel> _Shopping;
        /// <summary>
        /// The getter creates an empty collection on first read, so setting Shopping to null is how
        /// OnAppearing and a successful delete reset the cart: the next read hands out a fresh,
        /// empty collection that LoadData then fills.
        /// </summary>
        private ObservableCollection<VipCartModel> Shopping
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
		/// <summary>
		/// One recognizer is shared by img_CheckAll, ico_Search, img_Close and both address stacks;
		/// Tgr_Tapped tells them apart by comparing sender with each control.
		/// </summary>
		TapGestureRecognizer tgr = new TapGestureRecognizer();
		iHUD ihud = DependencyService.Get<iHUD>();
		/// <summary>
		/// LoadData shows the empty-cart panel only when the server returns no rows and PageIndex
		/// equals 1; every assignment in this class sets it back to 1.
		/// </summary>
		int PageIndex = 1;  //搜索的起始页码  
		/// <summary>
		/// Guards LoadData against overlapping requests. Every exit path of LoadData's response
		/// handlers must clear it, or later calls return at once and the cart never reloads.
		/// </summary>
		private bool isLoad = false;
		/// <summary>
		/// Select-all toggle state, written only by Btn_CheckAll_Clicked: true after it checked
		/// items, false after it unchecked them.
		/// </summary>
		bool hasData = false;
        /// <summary>
        /// Written only in Btn_Settlement_ClickedAsync, which sets it to 1 when a required item
        /// (IsMust "1") has zero stock; it picks the toast shown when nothing selectable was
        /// checked.
        /// </summary>
        private int intdex;
		private bool Isanimation = true;
		/// <summary>
		/// Comma-terminated guid list for deletion, e.g. "g1,g2,". 删除商品 strips the trailing comma
		/// and prefixes the member id before posting.
		/// </summary>
		string Data = string.Empty;
        /// <summary>
        /// Guids of items flagged issellshop, appended during LoadData; Fra_shixiao_Clicked copies
        /// it into Data so all of them are deleted in one request.
        /// </summary>
        string delData = string.Empty;
        /// <summary>
        /// Holiday message from 加载提示. When it is non-empty, settlement skips the address checks and
        /// shows this text in a panel before posting.
        /// </summary>
        private string MessageDate = string.Empty;
        /// <summary>
        /// Remembers which settlement branch the user confirmed, so TapGestureRecognizer_Tapped can
        /// call TextSettlt later with the same branch after the message panel is dismissed.
        /// </summary>
        private string ChoiceType = string.Empty;
        /// <summary>
        /// Comma-terminated guids of the checked, in-stock items, built by
        /// Btn_Settlement_ClickedAsync and consumed by TextSettlt.
        /// </summary>
        string Dataguid = string.Empty;
     
		public VipGiftBag ()
		{
			InitializeComponent ();
            // Extra top and bottom padding keeps the page's own header and footer clear of the
            // notch and home indicator.
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            // The system bar is hidden; the page closes itself through img_Close, which Tgr_Tapped
            // routes to ViewHelper.ClosePage.
            NavigationPage.SetHasNavigationBar(this, false);
            //购物袋
            tgr.Tapped += Tgr_Tapped;
            btn_true.Clicked += Button_Clicked;
            btn_flase.Clicked += btn_closebtn_Clicked;
            img_CheckAll.GestureRecognizers.Add(tgr);
            ico_Search.GestureRecognizers.Add(tgr);

            Stack_NoAddress.GestureRecognizers.Add(tgr);
            Stack_Address.GestureRecognizers.Add(tgr);

            // Selection is cleared at once so no row stays highlighted and the same row can be
            // chosen again; row actions go through the tap handlers below instead.
            listView.ItemSelected+= (sender, e) => {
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
        /// Toggles select-all. When hasData is true it unchecks only items with IsMust "0", so
        /// required items stay checked. Otherwise it checks every item not flagged issellshop. Red
        /// #e94e46 marks checked and grey #acacac marks unchecked, and MomenySum refreshes the
        /// total afterwards.
        /// </summary>
        private void Btn_CheckAll_Clicked(object sender, EventArgs e)
        {
            if (hasData)
            {
                foreach (var item in Shopping)
                {
                    if (item.IsMust.Equals("0"))
                    {
                        item.CheckBoxImg = Color.FromHex("#acacac");
                        item.CheckBoxFlag = false;
                    }
                }
                img_CheckAll.TextColor = Color.FromHex("#acacac");
                MomenySum();
                hasData = false;
            }
            else
            {
                // This branch does not look at RepertoryCount, so a zero-stock item can end up
                // checked here; settlement later leaves out items whose RepertoryCount is 0.
                foreach (var item in Shopping)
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
        /// Posts the selected guids to YuComfirmVipProduct0329. Both branches send the same
        /// request. Only the success path differs: the branch other than "超出" awaits
        /// Common.SaveUserInfo before navigating. The Data parameter hides the field of the same
        /// name, and it must be non-empty, because Remove(Length - 1) on an empty string throws.
        /// </summary>
        private void TextSettlt(string Data, string type)
        {
            if (type.Equals("超出"))
            {
                // Strips the trailing comma, then builds a form body: "g1,g2," becomes
                // "memloginid=<id>&guids=g1,g2".
                Data = Data.Remove(Data.Length - 1, 1);

                Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
                string path = Common.appDomain + "YuComfirmVipProduct0329/";

                AsyncMsg am = new AsyncMsg();
                am.Completion += (obj, ee) =>
                {
                    // A null from LoadTryTwo is handled as an unreadable reply: the user sees a
                    // toast and can press settlement again.
                    JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
                    if (jobj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("提交接口错误");
                            btn_Settlement.IsEnabled = true;
                        });
                        return;
                    }
                    // Result "1" is success. A non-empty OrderNumber opens VipPay with that order
                    // and the returned price; otherwise the page goes to VIPShopList. In both
                    // cases this page is removed from the stack.
                    if (jobj["result"].ToString().Equals("1"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            if (!jobj["OrderNumber"].ToString().Equals(""))
                            {
                                ViewHelper.OpenPage(new VipPay()
                                {
                                    TradeID = jobj["OrderNumber"].ToString(),
                                    ProductPrice = Convert.ToDouble(jobj["price"].ToString())
                                });
                                ViewHelper.RemovePage(this);
                                // This return only ends the main-thread action, which skips the
                                // VIPShopList navigation below.
                                return;
                            }
                            ViewHelper.OpenPage(new VIPShopList());
                            ViewHelper.RemovePage(this);
                        });
                    }
                    else if (jobj["result"].ToString().Equals("-3"))//库存不满足
                    {
                        // Codes -3, -2, 0 and "error" each show the server's Message and re-enable
                        // settlement; a result matching none of these shows nothing and leaves the
                        // button disabled.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });

                    }
                    else if (jobj["result"].ToString().Equals("-2"))//承载不满足
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;

                        });

                    }
                    else if (jobj["result"].ToString().Equals("0"))//信息不完善
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });

                    }
                    else if (jobj["result"].ToString().ToLower().Equals("error"))//异常
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });
                    }
                };
                // A transport failure shows the event details and re-enables the button so the
                // user can retry.
                am.Cancel += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                        btn_Settlement.IsEnabled = true;
                    });
                };

                // Post_FormData returns at once; the outcome arrives later through the Completion
                // or Cancel handler above.
                NetHelper.Post_FormData(path, Data, am);
            }
            else
            {
                Data = Data.Remove(Data.Length - 1, 1);
                Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
                string path = Common.appDomain + "YuComfirmVipProduct0329/";

     

                AsyncMsg am = new AsyncMsg();
                // The handler is async so Common.SaveUserInfo can be awaited before navigation
                // leaves the page.
                am.Completion += async (obj, ee) =>
                {
                    JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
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
                        //储存积分
                        await Common.SaveUserInfo(LoginClass.Login_MemLoginID);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            if(!jobj["OrderNumber"].ToString().Equals(""))
                            {
                                ViewHelper.OpenPage(new VipPay() { TradeID = jobj["OrderNumber"].ToString(), ProductPrice = Convert.ToDouble(jobj["price"].ToString()) });
                                ViewHelper.RemovePage(this);
                                return;
                            }
                            ViewHelper.OpenPage(new VIPShopList());
                            ViewHelper.RemovePage(this);
                        });
                    }
                    else if (jobj["result"].ToString().Equals("-3"))//库存不满足
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });

                    }
                    else if (jobj["result"].ToString().Equals("-2"))//承载不满足
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;

                        });

                    }
                    else if (jobj["result"].ToString().Equals("0"))//信息不完善
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });

                    }
                    else if (jobj["result"].ToString().ToLower().Equals("error"))//异常
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Success(jobj["Message"].ToString());
                            btn_Settlement.IsEnabled = true;
                        });
                    }
                };
                am.Cancel += (obj, ee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                        btn_Settlement.IsEnabled = true;
                    });
                };

                NetHelper.Post_FormData(path, Data, am);
            }
        }
        /// <summary>
        /// Disabling first blocks double submission. Each path that does not navigate away must
        /// turn the button back on.
        /// </summary>
        private async void Btn_Settlement_ClickedAsync(object sender, EventArgs e)
        {
            btn_Settlement.IsEnabled = false;


            List<VipCartModel> ProductMoney = new List<VipCartModel>();
            decimal Shomonenycount=0;

            string returnguid = string.Empty;
            // Only checked items with nonzero stock count. For example, checked A (BuySum 30,
            // stock 5) and checked B (BuySum 50, stock 0) give ProductMoney [A], Dataguid "A," and
            // Shomonenycount 30.
            foreach (var item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    if(!item.RepertoryCount.Equals(0))
                    {
                        ProductMoney.Add(item);
                        returnguid = returnguid + item.Guid + ",";
                        Shomonenycount += item.BuySum;
                    }
                    
                }
                // Runs whether or not the item is checked: any required item with zero stock sets
                // intdex, which matters only when ProductMoney ends up empty.
                if (item.IsMust.Equals("1"))
                {
                    if (item.RepertoryCount.Equals(0))
                    {
                        intdex = 1;
                    }
                }
            }

            Dataguid = returnguid;
            if (ProductMoney.Count > 0)
            {
                // The address checks run only when there is no holiday message; with a message,
                // submission goes ahead without them.
                if (string.IsNullOrWhiteSpace(MessageDate))
                {//本地地址填写完整


                    if (Stack_NoAddress.IsVisible)
                    {
                        ihud.Show_Toast("亲，请填写您的收货地址哦！");
                        btn_Settlement.IsEnabled = true;
                        return;
                    }
                    // The toast fires only when all three labels are blank; a single filled label
                    // lets submission continue.
                    if (string.IsNullOrWhiteSpace(lbl_UserName.Text) && string.IsNullOrWhiteSpace(lbl_UserPhone.Text) && string.IsNullOrWhiteSpace(lbl_UserAddress.Text))
                    {
                        ihud.Show_Toast("亲，请填写完整您的收货地址哦！");
                        btn_Settlement.IsEnabled = true;
                        return;
                    }
                }
                // With an allowance of 100, a selection of 130 takes the "超出" branch and asks the
                // user to pay 30. A selection of 80 takes the other branch and says 20 can still
                // be chosen.
                if (Shomonenycount > LoginClass.NoComfirmMoney)
                {


                   
                    decimal baifenmoney = Shomonenycount - LoginClass.NoComfirmMoney;

                    var re = await DisplayAlert("提示", "当前选择的商品金额为" + Shomonenycount + "元，需要支付" + baifenmoney.ToString() + "元，是否确认提交？", "是", "否");
                    if (re)
                    {
                        ChoiceType = "超出";
                        // With no message, the order is posted now. Otherwise the message panel
                        // opens, the button stays disabled, and TapGestureRecognizer_Tapped posts
                        // when the panel is tapped.
                        if (string.IsNullOrEmpty(MessageDate))
                        {
                           
                            TextSettlt(Dataguid, "超出");
                        }
                        else
                        {
                            
                            this.lbl_Message.Text = MessageDate;
                            this.Stack_MessageBlank.IsVisible = true;
                            this.Stack_MessageText.IsVisible = true;
                           
                        }
                    }
                    else
                    {
                        btn_Settlement.IsEnabled = true;
                    }

                }
                else
                {
                    decimal baifenmoney = LoginClass.NoComfirmMoney - Shomonenycount;
                   
                    var re = await DisplayAlert("提示", "当前选择的商品金额为" + Shomonenycount + "元，还可以选择" + baifenmoney.ToString() + "元，是否确认提交？", "是", "否");
                    if (re)
                    {
                        ChoiceType = "不超出";
                        if (string.IsNullOrEmpty(MessageDate))
                        {
                            
                            TextSettlt(Dataguid, "不超出");
                        }
                        else
                        {
                            
                            this.lbl_Message.Text = MessageDate;
                            this.Stack_MessageBlank.IsVisible = true;
                            this.Stack_MessageText.IsVisible = true;
                           
                        }

                    }
                    else
                    {
                        btn_Settlement.IsEnabled = true;
                    }

                }
            }
            else if (intdex.Equals(1))
            {
                // Reached only when no checked item had stock and some required item is out of
                // stock.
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
            // Re-enables only when nothing was selected; when items were selected, each branch
            // above has already set the button state or left it for the pending request.
            if (ProductMoney.Count == 0) btn_Settlement.IsEnabled = true;
        }

        /// <summary>
        /// Data is cleared first so no stale guids are sent. Only checked items with IsMust "0" are
        /// collected, so required items can never be deleted. IsShop becomes true if the cart holds
        /// any required item, checked or not, and it only changes the confirm text.
        /// </summary>
        private void Btn_Delete_Clicked(object sender, EventArgs e)
        {
            Data = string.Empty;
            bool IsShop = false;
            ObservableCollection<VipCartModel> parseobjArray = new ObservableCollection<VipCartModel>();
            foreach (var item in Shopping)
            {
                if (item.CheckBoxFlag)
                {
                    if (item.IsMust.Equals("0"))
                    {
                        Data = Data + item.Guid + ",";//商品guid
                        parseobjArray.Add(item);
                    }
                }
               
                if(item.IsMust.Equals("1"))
                {
                    IsShop = true;
                }
            }
            if (parseobjArray == null)
            {
                this.ihud.Show_Toast("您选中商品为必选品不能删除。");
                return;
            }
            // Nothing deletable was selected: either nothing was checked, or every checked item is
            // required.
            if (parseobjArray.Count < 1)
            {
                this.ihud.Show_Toast("您选中商品为必选品不能删除。");
                return;
            }
            if(IsShop)
            {
                lbl_delShop.Text = "确认删除选中的非必选商品";
            }
            else
            {
                lbl_delShop.Text = "确认删除选中商品";
            }
            // Deletion waits for the confirm panel: Button_Clicked_1 runs 删除商品 and
            // Button_Clicked_2 just closes the panel.
            Stack_UpDataBlank.IsVisible = true;
            Stack_UpData.IsVisible = true;
        }

        /// <summary>
        /// Sends the guids in Data to DeleteVIPCartGoos. It expects Data to end with a comma, as
        /// Btn_Delete_Clicked and delData both build it. The reply carries a "return" field of
        /// "200", "400" or "error".
        /// </summary>
        private void 删除商品()
        {
            if (string.IsNullOrEmpty(Data))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请先勾选商品");
                });
                return;
            }
            Data = Data.Remove(Data.Length - 1, 1);
            Data = "memloginid=" + LoginClass.Login_MemLoginID + "&guids=" + Data;
            var url1 = Common.appDomain + "DeleteVIPCartGoos/";

            AsyncMsg am = new AsyncMsg();
            am.Completion += (obj, ee) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(obj.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("删除接口错误");
                    });
                    return;
                }
                // On "200" the list and total are cleared on the main thread. Then Data, delData
                // and PageIndex are reset and the cart is reloaded. delData must be reset because
                // LoadData only appends to it.
                if (jobj["return"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Success("删除成功");
                        lbl_Total.Text = "合计：¥0";
                        Shopping = null;
                        listView.ItemsSource = null;
                        img_CheckAll.TextColor = Color.FromHex("#acacac");

                    });
                    Data = string.Empty;
                    delData = string.Empty;
                    PageIndex = 1;
                    LoadData();
                }
                else if (jobj["return"].ToString().Equals("400"))
                {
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
            am.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee.ToString());
                });
            };
            NetHelper.Post_FormData(url1, Data, am);
        }
        /// <summary>
        /// Leaves edit mode: brings back the total and settlement, and hides the delete button.
        /// </summary>
        private void Btn_Complate_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = true;
            lbl_Total.IsVisible = true;
            btn_Settlement.IsVisible = true;
            btn_Complate.IsVisible = false;
            btn_Delete.IsVisible = false;
        }

        /// <summary>
        /// Enters edit mode: the total and settlement give way to the delete button, so settling
        /// and deleting are never offered together.
        /// </summary>
        private void Btn_Edit_Clicked(object sender, EventArgs e)
        {
            btn_Edit.IsVisible = false;
            lbl_Total.IsVisible = false;
            btn_Settlement.IsVisible = false;
            btn_Complate.IsVisible = true;
            btn_Delete.IsVisible = true;
        }

        /// <summary>
        /// Runs each time the page is shown, so the cart and totals are rebuilt after returning
        /// from VipPay or a detail page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                xf_bro2.CornerRadius = 15;
                xf_bro2.WidthRequest = 60;
            }
            // The page BindingContext becomes a Label whose four properties hold screen-scaled
            // numbers; for example, on a 360-wide screen RotationX and TranslationX are about
            // 249.8.
            BindingContext = new Label()
            {
                RotationX = App.ScreenWidth * 0.694,
                RotationY = App.ScreenHeight * 0.444,
                TranslationX = App.ScreenWidth * 0.694,
                TranslationY = App.ScreenHeight * 0.344
            };


            // isLoad is forced false so the LoadData call below is not skipped because of a
            // request left over from an earlier visit.
            isLoad = false;
            lbl_Total.Text = "合计：¥0";
            btn_Settlement.Text = "去结算(0)";
            img_CheckAll.TextColor = Color.FromHex("#acacac");
            listView.ItemsSource = null;
			Shopping = null;
			PageIndex = 1;
			LoadData();
            // Runs alongside LoadData; the two requests can finish in either order.
            加载提示();
        }

        /// <summary>
        /// Fetches GetHoliDayMessage. An unreadable reply or a blank Message loads the saved
        /// address and shows Fra_Address. A non-empty Message goes into MessageDate. The empty
        /// Cancel handler means a network failure changes nothing, so no address is loaded.
        /// </summary>
        private void 加载提示()
        {
            string url = Common.appDomain + "GetHoliDayMessage?memloginid=" + LoginClass.Login_MemLoginID;
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (jsonData, jsonEve) =>
            {
                JObject Message = NetHelper.LoadTryTwo(jsonData.ToString());
                if (Message == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        默认地址();
                        Fra_Address.IsVisible = true;
                    });
                    return;
                }
                if (string.IsNullOrWhiteSpace(Message["Message"].ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        默认地址();
                        Fra_Address.IsVisible = true;
                    });
                    return;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Assigned on the main thread, where the settlement handler also reads it.
                        MessageDate = Message["Message"].ToString();
                    });
                }
            };
            asyncMsg.Cancel += (jsonMessage, Error) =>
            {

            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }

		/// <summary>
		/// Fills the cart. It returns at once while a load is running, shows the spinner, and then
		/// parses the "Data" array into VipCartModel items on the main thread. An error reply, a
		/// missing array or an empty first page each end the load early, and every one of those
		/// paths clears isLoad.
		/// </summary>
		public void LoadData()
		{
            if (isLoad)
            {
                return;
            }         
			isLoad = true;
			Device.BeginInvokeOnMainThread(() =>{
				Stack_Loading.IsVisible= true;
			});
			string MemLoginID = LoginClass.Login_MemLoginID;
			string url = Common.appDomain + "GetVIPCart0503/?memloginid=" + MemLoginID;

			AsyncMsg am = new AsyncMsg();
			am.Completion += (obj, ee) =>
			{
				string jsonRes = obj.ToString();
                NetHelper.LoadTryTwo(obj.ToString());
				// Any raw reply whose text contains "error" anywhere is treated as a failure
				// before it is parsed.
				if(jsonRes.Contains("error"))
				{
                    Device.BeginInvokeOnMainThread(() => {
                        Stack_Loading.IsVisible = false;

                        ihud.Show_Error("赠品袋异常,请稍候再试。。。");
                    });

					isLoad = false;
					return;
				}

				JObject jobj = NetHelper.LoadTryTwo(jsonRes);
				// When "Data" is not an array, only the spinner is hidden; the list keeps whatever
				// it showed before.
				if (!(jobj["Data"] is JArray))
				{
					Device.BeginInvokeOnMainThread(() => {
						Stack_Loading.IsVisible = false;
					});
					isLoad = false;
					return;
				}
                ObservableCollection<VipCartModel> Shopp = JsonConvert.DeserializeObject<ObservableCollection<VipCartModel>>(jobj["Data"].ToString());
				// Empty first page: btn_text takes the server's "Button" text, or xf_bro2 is
				// hidden when that text is blank. lblNoResult takes "Message" when present, and
				// the list and pay bar are swapped for the empty-state panel.
				if (Shopp.Count.Equals(0) && PageIndex.Equals(1))
				{
				    Device.BeginInvokeOnMainThread(() =>
					{
                        if (!string.IsNullOrWhiteSpace(jobj["Button"].ToString()))
                        {
                            this.btn_text.Text = jobj["Button"].ToString();
                        }
                        else
                        {
                            this.xf_bro2.IsVisible = false;
                        }

						if (!string.IsNullOrWhiteSpace(jobj["Message"].ToString()))
						{
							this.lblNoResult.Text = jobj["Message"].ToString();
						}
						this.stackNoResult.IsVisible = true;

						this.Stack_List.IsVisible = false;
						this.Stack_Pay.IsVisible = false;
                        // On this path isLoad is cleared inside the main-thread action, after the
                        // empty state is shown.
                        isLoad = false;
                    });
					return;
				}

				Device.BeginInvokeOnMainThread(() =>
				{
                    decimal TotalSum = 0;
                    int ChecBox = 0;

					Stack_List.IsVisible = true;
					Stack_Pay.IsVisible = true;
					stackNoResult.IsVisible = false;


				
                    // For each item, BuySum = ShopPrice × BuyNumber, so 12.5 × 3 gives 37.5, and
                    // each row gets a square image a quarter of the screen width. Zero-stock and
                    // issellshop items start unchecked. The required check runs afterwards, so a
                    // required item is forced checked even with zero stock.
                    foreach (var items in Shopp)
					{
						items.BuySum = items.ShopPrice * items.BuyNumber;
                     
                        items.width = App.ScreenWidth * 0.25;
                        items.height = App.ScreenWidth / 4;
                        if (items.RepertoryCount.Equals(0) || items.issellshop)
                        {
                            items.CheckBoxImg = Color.FromHex("#acacac");
                            items.CheckBoxFlag = false;
                        }
						if(items.IsMust.Equals("1"))
						{
                            items.CheckBoxImg = Color.FromHex("#e94e46");
                            items.CheckBoxFlag = true;
                            items.Must = "必选品";
                            // The first total adds BuyPrice of required items, not BuySum. With
                            // two required items priced 20 and 0, this shows "合计 ¥20" and "结算(2)"
                            // until the next MomenySum replaces it.
                            TotalSum = TotalSum + items.BuyPrice;   
                            ChecBox=ChecBox + 1;
						}
                        if (items.issellshop)
                        {//筛选失效商品
                            delData = delData + items.Guid + ",";
                        }
                        items.ShopMonenyCount += items.BuyPrice;
                        // Both labels are rewritten on every pass, so after the loop they show the
                        // totals over all items.
                        lbl_Total.Text = "合计 ¥" + TotalSum;
                        btn_Settlement.Text = "结算(" + ChecBox + ")";
                        Shopping.Add(items);
					}
					// The invalid-items button appears only when delData holds at least one guid.
					if (string.IsNullOrEmpty(delData))
					{
						Fra_shixiao.IsVisible = false;
					}
					else
					{
						Fra_shixiao.IsVisible = true;
					}
					// The source is assigned after the loop so the list binds to the filled
					// collection.
					listView.ItemsSource = Shopping;

					Stack_Loading.IsVisible = false;
				});
                // Cleared on the callback thread right after the fill is queued, so a new load may
                // start before the main-thread fill above has run.
                isLoad = false;
            };
			// A failed request hides the spinner and clears the guard so a later load can run; no
			// message is shown.
			am.Cancel += (tagers, ee) =>
			{
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                });
                isLoad = false;
			};

			NetHelper.GetStringByUrl(url, am);
		}
		/// <summary>
		/// The sender is the row's FontIcon, whose BindingContext is its VipCartModel. Zero-stock
		/// items only get a toast. The matching item is unchecked when it is checked or flagged
		/// issellshop, unless it is required; otherwise it is checked. Select-all turns red only
		/// when every item is checked afterwards: with three items and one unchecked, cheCount
		/// becomes 1 and it stays grey.
		/// </summary>
		private void tap_Check(object senders, EventArgs e)
		{
			FontIcon close = (FontIcon)senders;
			VipCartModel subModel = (VipCartModel)close.BindingContext;

			Guid guid = subModel.Guid;
            int Rep = subModel.RepertoryCount;

            if (Rep.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，此商品已经售完。");
                });
                return;
            }
			int cheCount = 0;
			foreach (var item in Shopping)
			{
				if (item.Guid == guid)
				{
					// An issellshop item always goes down this path, so tapping it can never check
					// it.
					if (item.CheckBoxFlag||item.issellshop)
					{
                        if (!item.IsMust.Equals("1"))
                        {
                            item.CheckBoxImg = Color.FromHex("#acacac");
                            item.CheckBoxFlag = false;
                            img_CheckAll.TextColor = Color.FromHex("#acacac");
                        }
					}
					else
					{
						item.CheckBoxImg = Color.FromHex("#e94e46");
						item.CheckBoxFlag = true;
					}
				}
				if (!item.CheckBoxFlag)
				{
				    cheCount = 1;
				}
			}
			if (cheCount == 0)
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
			MomenySum();
		}

		/// <summary>
		/// Lower bound is 1: a BuyNumber of 3 requests 2, and at 1 the user only gets a toast. The
		/// local quantity changes only after the server answers.
		/// </summary>
		private void Tap_Reduce(object senders, EventArgs e)
		{
			FontIcon close = (FontIcon)senders;
			VipCartModel subModel = (VipCartModel)close.BindingContext;

			Guid guid = subModel.Guid;
            int RepertoryCount = subModel.RepertoryCount;

            if (RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
               });
                return;
            }

            
            int BuyNumber = subModel.BuyNumber;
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
            }
		}

		/// <summary>
		/// Asks UpdateVipCartCount to set the quantity. The reply's SumPrice becomes the new
		/// BuySum, and a blank value or "error" counts as failure. On success every row with this
		/// guid takes the new BuyNumber and BuySum, then MomenySum refreshes the footer.
		/// </summary>
		private void 修改商品数量(string guid, int Number)
		{
			var urlString = Common.appDomain + "UpdateVipCartCount/?guid=" + guid + "&BuyNum=" + Number;
			AsyncMsg asyncMsg = new AsyncMsg();
			asyncMsg.Completion += (Jsondata, Json) =>
			{
				JObject jobj = NetHelper.LoadTryTwo(Jsondata.ToString());
				if (jobj == null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ihud.Show_Toast("对不起,修改接口错误");
					});
					return;
				}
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
					foreach (var item in Shopping)
					{
						if (item.Guid.ToString() == guid)
						{
							item.BuyNumber = Number;
							item.BuySum = Convert.ToDecimal(jobj["SumPrice"].ToString());
						}
					}
					MomenySum();
				});
			};
			asyncMsg.Cancel += (ErrorData, Erroor) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ihud.Show_Toast("接口错误");
				});
			};
			NetHelper.GetStringByUrl(urlString, asyncMsg);
		}
		/// <summary>
		/// Tapping a product image opens its detail page by ProductGuId, not by the cart row's
		/// Guid; items flagged issellshop do nothing.
		/// </summary>
		private void tap_Product(object senders, EventArgs e)
		{
			Image close = (Image)senders;
			VipCartModel subModel = (VipCartModel)close.BindingContext;
            if(subModel.issellshop)
            {
                return;
            }


            ViewHelper.OpenPage(new VipDetilPage() { ProductGuid = subModel.ProductGuId.ToString() });
		}
		/// <summary>
		/// Same navigation as tap_Product, for taps on the row's text area.
		/// </summary>
		private void tap_2(object senders, EventArgs e)
		{
			StackLayout close = (StackLayout)senders;
			VipCartModel subModel = (VipCartModel)close.BindingContext;
            if (subModel.issellshop)
            {
                return;
            }
            ViewHelper.OpenPage(new VipDetilPage() { ProductGuid = subModel.ProductGuId.ToString() });
		}
        
		/// <summary>
		/// Upper bound: the request is sent only when Number + 1 &lt; RepertoryCount. With stock 5,
		/// going from 3 to 4 is allowed, but at 4 the test 5 &lt; 5 fails and a toast is shown, so
		/// the quantity stops one below the stock count.
		/// </summary>
		private void Tap_add(object senders, EventArgs e)
		{
			FontIcon close = (FontIcon)senders;
			VipCartModel subModel = (VipCartModel)close.BindingContext;

			Guid guid = subModel.Guid; //商品Guid
			int Number = subModel.BuyNumber;//购物数量
			int count = subModel.RepertoryCount;//库存数量
            if (subModel.RepertoryCount.Equals(0))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲,此商品已经售完。");
                });
                return;
            }
            if ((Number + 1) < count)
            {
                修改商品数量(guid.ToString(), Number + 1);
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
		/// Adds BuySum over the checked items and counts them. Checked items with BuySum 37.5 and
		/// 20 give "合计 ¥57.5" and "结算(2)". Labels are set on the main thread because server
		/// callbacks also call this method.
		/// </summary>
		private void MomenySum()
		{
			decimal? Sum = 0;
            int Number = 0;
			foreach (var items in Shopping)
			{
                if (items.CheckBoxFlag)
                {
                    Sum += items.BuySum;//计算合计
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
        /// Dispatches on reference equality with each control that shares the tgr recognizer.
        /// </summary>
        private void Tgr_Tapped(object sender, EventArgs e)
		{
			if (sender == ico_Search)
			{
				ViewHelper.OpenPage(new Views.SearchPage());
			}
			else if (sender == img_CheckAll)
			{
				Btn_CheckAll_Clicked(sender, e);
			}
            else if (sender == img_Close)
            {
                ViewHelper.ClosePage();
            }

            else if(sender == Stack_NoAddress)
            {
                // With no saved address, the editor opens empty.
                st_black.IsVisible = true;
                Stack_UpAddress.IsVisible = true;
            }
            else if (sender == Stack_Address)
            {
                // With an existing address, the editor is pre-filled from the labels on display.
                st_black.IsVisible = true;
                Stack_UpAddress.IsVisible = true;
                ety_Name.Text = lbl_UserName.Text;
                ety_Iphone.Text = lbl_UserPhone.Text;
                ety_Address.Text = lbl_UserAddress.Text;
            }

		}

        /// <summary>
        /// Saves the address from the editor. The blank check fires only when all three fields are
        /// empty, and the phone must pass Common.IsTelphone. On result "200" the labels take the
        /// entry text and the filled address stack replaces the empty one.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ety_Address.Text) && string.IsNullOrWhiteSpace(ety_Iphone.Text) && string.IsNullOrWhiteSpace(ety_Name.Text))
            {
                ihud.Show_Toast("姓名、电话、地址不能为空");
                return;
            }
            if (!Common.IsTelphone(ety_Iphone.Text))
            {
                ihud.Show_Toast("手机号码格式错误");
                return;
            }

            // Each value is escaped with Uri.EscapeDataString so spaces or "&" in a name or
            // address cannot break the query; a null entry is sent as an empty string.
            var urlString = Common.appDomain + "UpdateVipAddress/?memloginid=" + LoginClass.Login_MemLoginID + "&name=" + Uri.EscapeDataString(this.ety_Name.Text ?? "") +
                "&mobile=" + Uri.EscapeDataString(this.ety_Iphone.Text ?? "") + "&address=" + Uri.EscapeDataString(this.ety_Address.Text ?? "");

            //异步，有返回结果处理
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (JsonData, JsonDataee) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(JsonData.ToString());
                if (jobj == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉,查询失败");
                    });
                    return;
                }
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
            asyncMsg.Cancel += (ErrorData, Error) =>
            {
                ihud.Show_Toast("添加地址错误");

            };
            NetHelper.GetStringByUrl(urlString, asyncMsg);
        }

        /// <summary>
        /// Closes the address editor without saving; the entries keep the text that was typed.
        /// </summary>
        private void btn_closebtn_Clicked(object sender, EventArgs e)
        {
            st_black.IsVisible = false;
            Stack_UpAddress.IsVisible = false;
        }

        /// <summary>
        /// Fetches the saved address from GetVIPAddress. A "name" of "error" shows a toast. A
        /// non-empty name fills the labels and shows Stack_Address, while an empty name leaves the
        /// visibility unchanged, so settlement's Stack_NoAddress check still asks for an address.
        /// </summary>
        private void 默认地址()
        {
            var urlString = Common.appDomain + "GetVIPAddress/?memloginid=" + LoginClass.Login_MemLoginID;

            //异步，有返回结果处理
            AsyncMsg asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (JsonData, JsonDataee) =>
            {
                JObject jobj = NetHelper.LoadTryTwo(JsonData.ToString());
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
             
                if (!jobj["name"].ToString().Equals(""))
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
            asyncMsg.Cancel += (ErrorData, Error) =>
            {
                ihud.Show_Toast("默认地址错误");

            };
            NetHelper.GetStringByUrl(urlString, asyncMsg);
        }

        /// <summary>
        /// Confirm in the delete panel: hides it, then deletes the guids Btn_Delete_Clicked left in
        /// Data.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            Stack_UpDataBlank.IsVisible = false;
            Stack_UpData.IsVisible = false;
            删除商品();
        }

        /// <summary>
        /// Cancel in the delete panel: Data keeps its guids, but the next Btn_Delete_Clicked clears
        /// it before collecting again.
        /// </summary>
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            Stack_UpDataBlank.IsVisible = false;
            Stack_UpData.IsVisible = false;
        }

        /// <summary>
        /// Deletes every invalid item without asking, and overwrites any selection already in Data.
        /// </summary>
        private void Fra_shixiao_Clicked(object sender, EventArgs e)
        {
            Data = delData;
            删除商品();
     
        }

        /// <summary>
        /// The empty-state button opens VIPShopList when btn_text reads "已领取", and VipTaskPage for
        /// any other text.
        /// </summary>
        private void Button_Clicked_3(object sender, EventArgs e)
        {
            if (btn_text.Text.Equals("已领取"))
            {
                ViewHelper.OpenPage(new VIPShopList());
            }
            else
            {
                ViewHelper.OpenPage(new VipTaskPage());
            }
        }

        /// <summary>
        /// Dismissing the holiday message posts the order with the Dataguid and ChoiceType stored
        /// by settlement, whose button stays disabled until TextSettlt's handlers turn it back on.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            TextSettlt(Dataguid,ChoiceType);
            this.Stack_MessageBlank.IsVisible = false;
            this.Stack_MessageText.IsVisible = false;
        }
    }
}
