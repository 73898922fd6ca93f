/*
 * Shows a paged list of bill records for the logged-in member, filtered by type (all, income or
 * pay) and by a year-month. A change of type, a confirmed month and each OnAppearing reset
 * pageIndex to 1, drop the collection and call LoadBill. LoadBill requests 20 rows per page and
 * appends them on the main thread. Scrolling near the end of a full list calls LoadBill again for
 * the next page. The 防止多次加载 flag and the identity of the current collection keep requests from
 * overlapping and discard responses for a list that has since been reset.
 */
namespace com.norvirex.mall.Views.Profit
{
    using com.norvirex.mall.Controls;
    using com.norvirex.mall.Helpers;
    using com.norvirex.mall.Models;
    using com.norvirex.mall.Services;
    using com.norvirex.mall.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillDetailedPage : ContentPage
    {
        private ObservableCollection<BillClass> _Bill;
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        private iHUD ihud = DependencyService.Get<iHUD>();
        /// <summary>
        /// Filter sent as the type query parameter; Tap_Tapped switches it between "all", "income"
        /// and "pay".
        /// </summary>
        private string type = "all";
        /// <summary>
        /// Next page to request. At 1 the response binds a fresh collection as ItemsSource; it only
        /// advances after a page that returned rows.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// True when no request is pending. LoadBill clears it, and every response path sets it
        /// back.
        /// </summary>
        bool 防止多次加载 = true;
        /// <summary>
        /// Year-month such as "2018-03", sent as the Date query parameter and shown in lbl_Date.
        /// </summary>
        string Date = string.Empty;
        /// <summary>
        /// Year choices for picker d1; btn_Confirm_Clicked joins one with a month from d2.
        /// </summary>
        private List<年> yester = new List<年>() { new 年() { Yers = "2016" }, new 年() { Yers = "2017" }, new 年() {Yers="2018"} };
        private List<月> monther = new List<月>() { new 月(){ Montherk="01"},new 月() { Montherk = "02" }, new 月() { Montherk = "03" }, new 月() { Montherk = "04" }, new 月() { Montherk = "05" }, new 月() { Montherk = "06" }, new 月() { Montherk = "07" }, new 月() { Montherk = "08" }, new 月() { Montherk = "09" }, new 月() { Montherk = "10" }, new 月() { Montherk = "11" }, new 月() { Montherk = "12" } };
        private class 年
        {
            public string Yers { get; set; }
        }
        private class 月
        {
            public string Montherk { get; set; }
        }
        /// <summary>
        /// Created on first read, so assigning null and reading again yields a new, empty
        /// collection. LoadBill relies on that new instance to tell stale responses apart.
        /// </summary>
        private ObservableCollection<BillClass> Bill {
            get
            {
                if (_Bill == null) _Bill = new ObservableCollection<BillClass>();
                return _Bill;
            }
            set => _Bill = value;
        }

        public BillDetailedPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            tap.Tapped += Tap_Tapped;
            Date = DateTime.Now.ToString("yyyy-mm");
            img_Close.GestureRecognizers.Add(tap);
            this.list_Data.ItemSelected += (sender, e) => { this.list_Data.SelectedItem = null; };
            NavigationPage.SetHasNavigationBar(this, false);
            list_Data.ItemAppearing += List_Data_ItemAppearing;

        }

        /// <summary>
        /// Loads the next page when the third-from-last row appears and the list holds more than 19
        /// rows, meaning at least one full page. With 20 rows, showing the row at index 17 triggers
        /// it. LoadBill drops the call if a request is still pending.
        /// </summary>
        private void List_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = (BillClass)e.Item ;
            if (this.Bill.Count > 19 && item == this.Bill[this.Bill.Count - 3])
            {
                LoadBill();
            }
        }
        #region 页面处理

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears it returns to the current month and restarts from page 1
            // with the current type filter.
            Date = DateTime.Now.ToString("yyyy-MM");
            this.lbl_Date.Text = Date;
            pageIndex = 1;
            Bill = null;
            list_Data.ItemsSource = null;
            LoadBill();
            d1.ItemsSource = this.yester;
            d2.ItemsSource = this.monther;
        }

        #region 事件处理

        /// <summary>
        /// Close leaves the page. A tab label returns at once if its filter is already active.
        /// Otherwise it turns itself #ff7204, greys the other two, shows its own marker view and
        /// restarts paging with the new type.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (sender.Equals(img_Close))
            {
                ViewHelper.ClosePage();
            }
            else if (sender.Equals(lbl_all))
            {
                if (type.Equals("all")) return;
                lbl_all.TextColor = Color.FromHex("#ff7204"); 
                lbl_income.TextColor = Color.FromHex("#3c3c3c");
                lbl_pay.TextColor = Color.FromHex("#3c3c3c");
                st_1.IsVisible = true;
                st_2.IsVisible = false;
                st_3.IsVisible = false;
                type = "all";
                pageIndex = 1;
                Bill = null;
                list_Data.ItemsSource = null;
                LoadBill();
            }
            else if (sender.Equals(lbl_income))
            {
                if (type.Equals("income")) return;
                lbl_all.TextColor = Color.FromHex("#3c3c3c");
                lbl_income.TextColor = Color.FromHex("#ff7204");
                lbl_pay.TextColor = Color.FromHex("#3c3c3c");
                st_1.IsVisible = false;
                st_2.IsVisible = true;
                st_3.IsVisible = false;
                type = "income";
                pageIndex = 1;
                Bill = null;
                list_Data.ItemsSource = null;
                LoadBill();
            }
            else if (sender.Equals(lbl_pay))
            {
                if (type.Equals("pay")) return;
                lbl_all.TextColor = Color.FromHex("#3c3c3c");
                lbl_income.TextColor = Color.FromHex("#3c3c3c");
                lbl_pay.TextColor = Color.FromHex("#ff7204");
                st_1.IsVisible = false;
                st_2.IsVisible = false;
                st_3.IsVisible = true;
                type = "pay";
                pageIndex = 1;
                Bill = null;
                list_Data.ItemsSource = null;
                LoadBill();
            }
        }

        #endregion 事件处理

        #region 调用接口处理

        void LoadBill()
        {
            // A second call while a request is pending is dropped rather than queued, unless the
            // list was reset; the reset makes the pending response stale.
            if (!防止多次加载 && _Bill != null) return;
            // Captures the collection this request fills; if a reset set it to null, the getter
            // creates a new one here.
            var 当前列表 = Bill;
            this.Stack_Loading.IsVisible = true;
            防止多次加载 = false;
            // The page size of 20 matches the more-than-19 check in List_Data_ItemAppearing.
            var url = $"{Common.appDomain}GetBillDetail/?memloginid={LoginClass.Login_MemLoginID}&type={type}&pageIndex={pageIndex}&pageSize=20&Date="+this.Date;
            var AsyncMsg = new AsyncMsg();

            AsyncMsg.Completion += (sender, e) =>
            {
                if (当前列表 != _Bill) return;
                var list = NetHelper.LoadTry<BillClass>(sender, "Data");
                // A null or empty result on page 1 shows the no-result panel in place of the list.
                // On later pages the list stays and img_Noshop is shown.
                if (list == null)
                {
                    if (pageIndex == 1)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stackNoResult.IsVisible = true;
                            this.list_Data.IsVisible = false;
                            防止多次加载 = true;
                            this.Stack_Loading.IsVisible = false;
                        });


                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stackNoResult.IsVisible = false;
                            this.list_Data.IsVisible = true;
                            this.img_Noshop.IsVisible = true;
                            防止多次加载 = true;
                            this.Stack_Loading.IsVisible = false;
                        });
                    }
                    return;
                }
                if (list.Count < 1)
                {
                    if (pageIndex == 1)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stackNoResult.IsVisible = true;
                            this.list_Data.IsVisible = false;
                            防止多次加载 = true;
                            this.Stack_Loading.IsVisible = false;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.stackNoResult.IsVisible = false;
                            this.list_Data.IsVisible = true;
                            this.img_Noshop.IsVisible = true;
                            防止多次加载 = true;
                            this.Stack_Loading.IsVisible = false;
                        });
                    }
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.stackNoResult.IsVisible = false;
                    this.list_Data.IsVisible = true;
                });
                // Rows are appended on the main thread because the collection is bound to the list
                // view. moneny becomes OperateMoney followed by 元.
                Device.BeginInvokeOnMainThread(() =>
                {
                foreach (var item in list)
                {
                    item.moneny = item.OperateMoney + "元";
                    当前列表.Add(item);
                }
                });
                // The first page binds the new collection as ItemsSource; later pages only append
                // to the collection that is already bound.
                if (pageIndex == 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.list_Data.ItemsSource = Bill;
                        防止多次加载 = true;
                        this.Stack_Loading.IsVisible = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        防止多次加载 = true;
                        this.Stack_Loading.IsVisible = false;
                    });
                }
                // Incremented only when rows arrived, so after a null or empty page the same page
                // number is requested again next time.
                pageIndex++;
            };
            // On failure pageIndex stays unchanged, the loader hides and a toast reports it.
            // Resetting the flag lets a later scroll retry.
            AsyncMsg.Cancel += (ErrorData, Error) =>
            {
                if (当前列表 != _Bill) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Stack_Loading.IsVisible = false;
                    ihud.Show_Toast("获取数据失败");
                });
                防止多次加载 = true;


            };
            NetHelper.GetStringByUrl(url, AsyncMsg);
        }
        #endregion 调用接口处理
        #endregion 页面处理


        #region 点击打开的月份
        /// <summary>
        /// Opens the month-picker overlay; the cancel and confirm buttons close it.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            this.st_top.IsVisible = true;
            this.st_fenxiang.IsVisible = true;
          
        }

        private void btn_Cancel_Clicked(object sender, EventArgs e)
        {
            this.st_top.IsVisible = false;
            this.st_fenxiang.IsVisible = false;
        }

        /// <summary>
        /// Builds the year-month from both pickers, so 2017 and 03 give "2017-03". Nothing reloads
        /// if either picker has no selection or the result equals the month already shown.
        /// Otherwise paging restarts for that month.
        /// </summary>
        private void btn_Confirm_Clicked(object sender, EventArgs e)
        {
            this.st_top.IsVisible = false;
            this.st_fenxiang.IsVisible = false;
            var t1= this.d1.SelectedItem as 年;
            var t2 = this.d2.SelectedItem as 月;
            if (t1 == null || t2 == null) return;
            if ((t1.Yers+"-"+t2.Montherk).Equals(this.lbl_Date.Text))
            {
                return;
            }
            pageIndex = 1;
            Bill = null;
            list_Data.ItemsSource = null;
            this.Date = t1.Yers + "-" + t2.Montherk;
            this.lbl_Date.Text =this.Date;
            LoadBill();
        }
        #endregion

    }
}
