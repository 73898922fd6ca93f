/*
 * Shows a free-take campaign page with two lists: products whose button label and progress bar
 * depend on how many helpers the user has, and a paged list of those helpers. OnAppearing resets
 * both page counters and calls FreeNumber, which fetches the helper count into number and only
 * then calls LoadFreeData, because each product's progress width and button label are computed
 * from that count. LoadFreeData and LoadFreeNumber each request ten rows per page through
 * NetHelper callbacks, change the bound collections on the main thread, and advance their own page
 * counter after a non-empty page. The ItemAppearing handlers ask for the next page near the end of
 * a full list, and every product load restarts CountDown, whose one-second timers stop on the
 * State flag or a newer generation.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.ImagePage;
using com.norvirex.mall.Views.PersonalCenter.AddressManage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CenterFreeNaPage : ContentPage
    {
        /// <summary>
        /// A single recognizer is shared by six views; Tgr_Tapped tells them apart by comparing
        /// sender against each view.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();

        /// <summary>
        /// One-based index of the next product page to request; LoadFreeData increments it after
        /// each non-empty page.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// One-based index of the next helper page for LoadFreeNumber, kept separately so the two
        /// lists page independently.
        /// </summary>
        int freeNumberd = 1;
        /// <summary>
        /// Set by FreeNumber before any product page is loaded, and read by LoadFreeData when it
        /// computes progress widths and button labels.
        /// </summary>
        double number = 0;  //助力人数
        ObservableCollection<FreeNaProduct> _ShopData;
        /// <summary>
        /// The setter only swaps the reference, so a list bound to the old collection keeps showing
        /// it until its ItemsSource is assigned again.
        /// </summary>
        public ObservableCollection<FreeNaProduct> ShopData
        {
            get
            {
                if (_ShopData == null)
                {
                    _ShopData = new ObservableCollection<FreeNaProduct>();
                }
                return _ShopData;
            }
            set
            {
                _ShopData = value;
            }
        }

        ObservableCollection<FreeNaProductMember> _NaProductMember;
        public ObservableCollection<FreeNaProductMember> NaProductMember
        {
            get
            {
                if (_NaProductMember == null)
                {
                    _NaProductMember = new ObservableCollection<FreeNaProductMember>();
                }
                return _NaProductMember;
            }
            set
            {
                _NaProductMember = value;
            }
        }

        bool State = true;//倒计時
        /// <summary>
        /// Each CountDown call takes a new value, and timers holding an older value stop on their
        /// next tick.
        /// </summary>
        int countDownGeneration = 0;
        DateTime start_time = DateTime.Now;//开始时间

        /// <summary>
        /// Platform HUD service from DependencyService, used here only for toasts.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        public CenterFreeNaPage()
        {
            InitializeComponent();

            if (Helpers.Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            tgr.Tapped += Tgr_Tapped;
            NavigationPage.SetHasNavigationBar(this, false);
            this.img_Close.GestureRecognizers.Add(tgr);
            this.img_closeimg.GestureRecognizers.Add(tgr);
            this.img_TopImg.GestureRecognizers.Add(tgr);
            this.lbl_FreeNumber.GestureRecognizers.Add(tgr);
            this.lbl_shoplist.GestureRecognizers.Add(tgr);
            this.lbl_jiang.GestureRecognizers.Add(tgr);
            // Both lists load more rows as they scroll, through these ItemAppearing handlers.
            listView_Vip.ItemAppearing += ListView_Vip_ItemAppearing;
            list_Data.ItemAppearing += List_Data_ItemAppearing;
        }


        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            //如果数据个数小于10就没必要加载
            if (ShopData.Count >= 10 && ShopData.Count % 10 == 0 && e.Item as FreeNaProduct == ShopData[ShopData.Count - 2])
            {
                LoadFreeData();
            }
        }

        private void ListView_Vip_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            //如果数据个数小于10就没必要加载
            if (NaProductMember.Count >= 10 && NaProductMember.Count % 10 == 0 && e.Item as FreeNaProductMember == NaProductMember[NaProductMember.Count - 2])
            {
                LoadFreeNumber();
            }
        }

        /// <summary>
        /// Runs each time the page comes back into view, for example after returning from
        /// LoginPage, so paging restarts at 1 and the helper count is fetched again before products
        /// reload.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            pageIndex = 1;
            freeNumberd = 1;
            //说明
            Web_name.Source = Common.wfxDomain + "Active/freeTake/appFreeTakeRule.html";
            //活动广告图
            img_TopImg.Source = Common.wfxDomain + "Active/freeTake/images/freeTakeBanner.png";
            State = true;
            // The banner height follows the screen width; with a 375-wide screen it is about 176.
            img_TopImg.HeightRequest = App.ScreenWidth * 0.47;
            // Product loading starts from FreeNumber's callback rather than here, so that number
            // is set first.
            FreeNumber();//判断用户 第一次加载数据 调取助力数据
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
                // Clearing State makes every running countdown timer return false on its next
                // tick.
                State = false;
            }
            else if (sender.Equals(this.img_TopImg))
            {
                // The banner tap shows the overlay made of st_black, st_Daili and img_closeimg,
                // and tapping img_closeimg hides the same three views.
                this.st_black.IsVisible = true;
                this.st_Daili.IsVisible = true;
                this.img_closeimg.IsVisible = true;
            }
            else if (sender.Equals(this.img_closeimg))
            {
                this.st_black.IsVisible = false;
                this.st_Daili.IsVisible = false;
                this.img_closeimg.IsVisible = false;
            }
            else if (sender.Equals(this.lbl_shoplist))
            {
                Device.BeginInvokeOnMainThread(() => {
                    pageIndex = 1;
                    listView_Vip.IsVisible = false;
                    list_Data.IsVisible = true;
                });
            }
            else if (sender.Equals(this.lbl_FreeNumber))
            {
                Device.BeginInvokeOnMainThread(() => {
                    freeNumberd = 1;
                    // The helper list is cleared and restarted at page 1 so that tapping the tab
                    // again does not append duplicate rows.
                    NaProductMember.Clear();
                    listView_Vip.IsVisible = true;
                    list_Data.IsVisible = false;
                    LoadFreeNumber();
                });
            }
            else if (sender.Equals(this.lbl_jiang))
            {
                Device.BeginInvokeOnMainThread(() => {
                    ViewHelper.OpenPage(new FreeActivivtyShopPage(), false); //以框的方式打开页面
                    // The new page is opened before this one is removed from the navigation stack.
                    ViewHelper.RemovePage(this);
                });
            }
        }

        /// <summary>
        /// 免费拿的商品信息
        /// </summary>
        void LoadFreeData()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                list_Data.IsVisible = true;
                listView_Vip.IsVisible = false;
            });

            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain + "FreenaProduct/FreenaProduct20171018?pageIndex=" + pageIndex + "&pageCount=10";
            msg.Completion += (object senders, String e) => {
                // The response's Data field is parsed into a list of products.
                List<FreeNaProduct> data = senders.ToString().LoadTry<FreeNaProduct>("Data");

                if (data.Equals(""))
                {
                    Label label_Content = new Label() { Text = "抱歉，没有相关商品", TextColor = Color.Red, HorizontalOptions = LayoutOptions.CenterAndExpand };
                    Stack_list.Children.Add(label_Content);
                    return;
                }
                else if (data.Count.Equals(0))
                {
                    ihud.Show_Toast("抱歉，没有更过商品了");
                    return;
                }
                //json数据映射到ObservableCollection<FreeNaProduct>后进行处理
                ObservableCollection<FreeNaProduct> Shop = new ObservableCollection<FreeNaProduct>(data);
                foreach (var item in Shop)
                {
                    item.FreeNumber = item.Number + "人助力可拿";
                    // Progress is the helper count as a percentage of the product's target, capped
                    // at 100. Example: 3 helpers for a target of 10 gives 30, while 12 helpers
                    // gives 120, which is stored as 100.
                    if (number /item.Number*100>100)
                    {
                        item.width=100;
                    }
                    else
                    {
                        item.width = number /item.Number*100;
                    }
                    
                    item.ShopPriceData = "¥"+item.ShopPrice.ToString();

                    // The label set here also drives Button_Clicked, which chooses the page to
                    // open by comparing BtnName with the free-take text.
                    if (this.number < item.Number)
                    {
                        item.BtnName = "免费拿";
                    }
                    else
                    {
                        item.BtnName = "立即领取";
                    }
                   
                }
                // The first page replaces the collection and rebinds the list; later pages append
                // to the same collection. Either way CountDown restarts over all of ShopData.
                if (pageIndex.Equals(1))
                {
                    Device.BeginInvokeOnMainThread(() => {
                        ShopData = Shop;
                        list_Data.ItemsSource = ShopData;
                        CountDown();
                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => {
                        foreach (FreeNaProduct item in Shop)
                        {
                            ShopData.Add(item);
                        }
                        CountDown();
                    });

                }

                // This runs on the callback's thread, immediately after the UI work is queued, so
                // the counter already points at the next page when the rows are added.
                pageIndex++;

            };
            NetHelper.GetStringByUrl(url, msg);
        }


        /// <summary>
        /// 助力人数
        /// </summary>
        void FreeNumber()
        {
            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain + "FreenaProduct/MyTeamCount20171018?memloginid=" + LoginClass.Login_MemLoginID ;
            msg.Completion += (object senders, String e) => {
                JObject FreeNumber= senders.ToString().LoadTryTwo();
                // An empty Data field or the text "error" leaves the helper count at 0. Any other
                // value goes through Convert.ToInt32, so it must be a whole number.
                if (string.IsNullOrEmpty(FreeNumber.ToString()) || string.IsNullOrEmpty(FreeNumber["Data"].ToString()) || FreeNumber["Data"].ToString().Equals("error"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       number = 0;
                   });
                }
                else
                {
                    number = Convert.ToInt32(FreeNumber["Data"].ToString());
                }
               
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The label shows the count as "(number/Sum)", with Sum read from the same
                    // response.
                    lbl_FreeNumber.Text = "助力人数(" + number + "/" + FreeNumber["Sum"].ToString() + ")";

                });
                   
                // Products are requested only after the count is known, because LoadFreeData uses
                // number for every row.
                LoadFreeData();

            };
            NetHelper.GetStringByUrl(url, msg);
        }
        /// <summary>
        /// 助力人数
        /// </summary>
        void LoadFreeNumber()
        {

            AsyncMsg msg = new AsyncMsg();
            string url = Common.appDomain + "FreenaProduct/MyTeam20171018?memloginid=" + LoginClass.Login_MemLoginID + "&pageIndex=" + freeNumberd + "&pageCount=10";
            msg.Completion += (object senders, String ee) =>
            {
                List<FreeNaProductMember> data = senders.ToString().LoadTry<FreeNaProductMember>("Data");
                // An empty result on page 1 hides both lists and shows the no-data label, while on
                // later pages only a toast appears. In both cases freeNumberd is not advanced.
                if (string.IsNullOrEmpty(data.ToString()) || data.Count < 1)
                {
                    if (freeNumberd.Equals(1))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            listView_Vip.IsVisible = false;
                            list_Data.IsVisible = false;
                            lbl_NoData.IsVisible = true;
                            lbl_NoData.Text = "亲，您还没有助力人数哦 ~";
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉，没有更多人数了");
                        });
                    }
                    return;
                }

                ObservableCollection<FreeNaProductMember> NaProductMembers = new ObservableCollection<FreeNaProductMember>(data);
                foreach (FreeNaProductMember item in NaProductMembers)
                {
                    item.TimeString = item.DownLoadDate.ToString("yyyy/MM/dd");
                    // IsUser is compared as a string. "0" gives a red "等待助力" row, and any other
                    // value gives a green "成功助力" row.
                    if (item.IsUser.Equals("0"))
                    {
                        item.color = Color.Red;
                        item.UserType = "等待助力";
                    }
                    else
                    {
                        item.color = Color.FromHex("#018004");
                        item.UserType = "成功助力";
                    }
                    // Items are added to the bound collection inside the main thread block below.

                }
                Device.BeginInvokeOnMainThread(() => {
                    foreach (FreeNaProductMember item in NaProductMembers)
                    {
                        NaProductMember.Add(item);
                    }
                    listView_Vip.IsVisible = true;
                    list_Data.IsVisible = false;
                    lbl_NoData.IsVisible = false;
                    // The same collection is assigned again on each page. The helper list needs
                    // this the first time, and later assignments point it at the collection it
                    // already shows.
                    listView_Vip.ItemsSource = NaProductMember;
                });
                freeNumberd++;
            };
            NetHelper.GetStringByUrl(url, msg);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>  
        /// 倒计时控件  
        /// </summary>  
        void CountDown()
        {
            // Increments the generation and sets the new time base before any timer is created, so
            // timers left over from the previous call stop.
            int generation = ++countDownGeneration;
            start_time = DateTime.Now;
            try
            {
                foreach (FreeNaProduct item in ShopData)
                {
                    // start_time is set each time CountDown runs, so the remaining time is
                    // measured from the current load. Example: EndTime two hours after that
                    // gives totalseconds 7200.
                    var betweenTime = (item.EndTime.Subtract(this.start_time));
                    int totalseconds = Convert.ToInt32(betweenTime.TotalSeconds);
                    // One timer is started per product on every call, and CountDown runs after
                    // each page load over all of ShopData; timers from an earlier call stop on
                    // their next tick because the generation has moved on.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        // State and the generation are the stop signals; State is set true in
                        // OnAppearing and false only when the close image is tapped, so timers
                        // keep running while the page is covered by other screens.
                        if (!State || generation != countDownGeneration)
                        {
                            return false;
                        }
                        int day, hour, minute, second;
                        // Decrementing before display means the first tick, one second after
                        // start, already shows one second less.
                        var d = --totalseconds;
                        // Splits the remaining seconds into days, hours, minutes and seconds.
                        // Example: d = 90061 gives 1 day, 1 hour, 1 minute and 1 second.
                        day = d / (24 * 3600);
                        int leave1 = d % (24 * 3600);
                        hour = leave1 / 3600;
                        int leave2 = leave1 % 3600;
                        minute = leave2 / 60;
                        second = leave2 % 60;
                        // Values under 10 get a leading zero, so 5 becomes "05"; larger values
                        // such as 123 are kept as they are.
                        item.Timed = day < 10 ? "0" + day.ToString() : day.ToString();
                        item.Timeh = hour < 10 ? "0" + hour.ToString() : hour.ToString();
                        item.Timem = minute < 10 ? "0" + minute.ToString() : minute.ToString();
                        item.Times = second < 10 ? "0" + second.ToString() : second.ToString();
                        // The timer repeats while time is left. It stops after showing zero, or on
                        // its first tick if EndTime had already passed when CountDown ran.
                        if (d > 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                }

            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// 我要拿的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Clicked(object sender, EventArgs e)
        {

            // Without a login, LoginPage opens with this page as JumpPage instead of acting on the
            // product.
            if (LoginClass.IsLogin)
            {
                var Bindingdata = (FreeNaProduct)((Button)sender).BindingContext;
                // "免费拿" means the helper count was below the product's target when the row was
                // built, so the image page opens with type "Free"; otherwise OperationPage opens
                // with the same product fields.
                if (Bindingdata.BtnName.Equals("免费拿"))
                {
                    ViewHelper.OpenPage(new FreeimagePage()
                    {
                        GuidData = Bindingdata.ProductGuid,
                        imgData = Bindingdata.ProductName,
                        imgurl = Bindingdata.ProductImg,
                        type = "Free"
                    }, false);//以框的方式打开页面
                }
                else
                {
                    ViewHelper.OpenPage(new OperationPage()
                    {
                        OperationType = "Free",
                        GuidData = Bindingdata.ProductGuid,
                        imgData = Bindingdata.ProductName,
                        imgurl = Bindingdata.ProductImg
                    }, false);
                }

            }
            else
            {
                ViewHelper.OpenPage(new LoginPage() { JumpPage = this }, false);

            }

        }
        /// <summary>
        /// 代理协议点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void StackTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            // The tapped Label's ClassId is used directly as the web address loaded by
            // ActivityPage.
            Label stackLayout = (Label)sender;
            ViewHelper.OpenPage(new ActivityPage()
            {
                WebSource = stackLayout.ClassId
            }, false);
        }
    }
}
