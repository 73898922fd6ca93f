/*
 * Shows the signed-in member's saved products and saved shops in two lists on one page, with only
 * one list visible at a time. OnAppearing and the two tab handlers reset the shared PageIndex,
 * switch which list is visible, and start either LoadData for products or Collcory for shops. Each
 * request fetches five items and appends them on the main thread. When a list's last row appears,
 * the next page is requested, which gives endless scrolling. Row taps open product or shop
 * details, and the label tap handlers delete an entry on the server and then reload the list from
 * page one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Services;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.Shop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.norvirex.mall.Views.PersonalCenter
{
    /// <summary>
    /// 我的收藏
    /// </summary>
    public partial class MyCollectionPage : ContentPage
    {

        #region ■ < Variable Property DepthClass > ■

        /// <summary>
        /// Set to true by either loader once any page returns items, and never cleared in this
        /// class; Collcory shows its empty message only while it is still false.
        /// </summary>
        bool HasData;
        ObservableCollection<Collect> _QueryData;
        /// <summary>
        /// The getter creates an empty collection on demand without touching listView.ItemsSource;
        /// only the setter binds the list, so assigning null unbinds listView until a later
        /// assignment.
        /// </summary>
        public ObservableCollection<Collect> QueryData
        {
            get
            {
                if (null == _QueryData)
                {
                    _QueryData = new ObservableCollection<Collect>();
                }
                return _QueryData;
            }
            set
            {
                _QueryData = value;
                listView.ItemsSource = _QueryData;
            }
        }
        ObservableCollection<ShopCollect> _shopcollect;
        /// <summary>
        /// Works like QueryData: the getter lazily creates a collection, and only the setter binds
        /// it to listView_shop.
        /// </summary>
        public ObservableCollection<ShopCollect> shopcollect
        {
            get
            {
                if (null == _shopcollect)
                {
                    _shopcollect = new ObservableCollection<ShopCollect>();
                }
                return _shopcollect;
            }
            set
            {
                _shopcollect = value;
                listView_shop.ItemsSource = _shopcollect;
            }
        }
        public string memLoginID { get; set; }
        /// <summary>
        /// Next page to request, shared by both lists; reset to 1 whenever the visible list is
        /// rebuilt and raised by one after each non-empty page.
        /// </summary>
        int PageIndex = 1;
        bool loadLocker = true;

        /// <summary>
        /// Chooses the initial list in OnAppearing: "Shop" loads the product list through LoadData,
        /// and any other value loads the shop list through Collcory.
        /// </summary>
        public string Type = string.Empty;
        #endregion

        #region ■ < Instance of Class Property > ■

        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// HUD service resolved through DependencyService, used for the loading message and for
        /// toasts.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();

        #endregion

        public MyCollectionPage()
        {
            InitializeComponent();

            // iPhoneX 適應
            if (Common.IsIphoneX())
            {
                // Adds 35 units at the top and 15 at the bottom so content clears the iPhone X
                // notch and home indicator.
                this.Padding = new Thickness(0, 35, 0, 15);
            }

            NavigationPage.SetHasNavigationBar(this, false);


            lbl_Title.Text = "我的收藏";

            tgr.Tapped += Tgr_Tapped;
            img_Close.GestureRecognizers.Add(tgr);

            btn_Stroll.Clicked += Btn_Stroll_Clicked;

            // Clears the selection so a row does not stay highlighted; navigation is handled in
            // ItemTapped instead.
            listView.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            listView_shop.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
            listView.ItemAppearing += ListView_ItemAppearing;
            listView_shop.ItemAppearing += ListView_shop_ItemAppearing;

            listView_shop.ItemTapped += (sender, e) =>
            {
                // The pattern check skips a null or non-ShopCollect item before its ShopID is
                // read.
                if (e.Item != null && e.Item is ShopCollect item)
                {
                    string StoreID = item.ShopID;
                    ViewHelper.OpenPage(new ShopDetailsPage() { StoreID = StoreID }, IsCreateCurrentThreadNavigation: false);
                }
            };

            listView.ItemTapped += (sender, e) =>
            {
                if (e.Item != null && e.Item is Collect item)
                {
                    Guid ProductGuid = item.ProductGuid;
                    ViewHelper.OpenPage(new Category.ProductDetailsPage() { ProductGuid = ProductGuid.ToString() }, IsCreateCurrentThreadNavigation: false);
                }
            };

        }

        private void ListView_shop_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Compares the appearing item with the last element of the bound collection; with 5
            // shops bound, showing the item at index 4 requests the next page.
            if (e.Item == ((ObservableCollection<ShopCollect>)listView_shop.ItemsSource)[((ObservableCollection<ShopCollect>)listView_shop.ItemsSource).Count - 1])
            {
                Collcory();
            }
        }

        private void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item == ((ObservableCollection<Collect>)listView.ItemsSource)[((ObservableCollection<Collect>)listView.ItemsSource).Count - 1])
            {
                LoadData();
            }
        }

        void Tgr_Tapped(object sender, EventArgs e)
        {
            // Closes only when the tap came from img_Close, the image this recognizer was added
            // to.
            if (sender.Equals(img_Close))
                ViewHelper.ClosePage();
        }



        void Btn_Stroll_Clicked(object sender, EventArgs e)
        {
            // Returns the app's navigation stack to its root page.
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
        }



        protected override void OnAppearing()
        {

            base.OnAppearing();
            // Resets paging and unbinds both lists, so each return to the page reloads from page
            // one instead of appending to the old rows.
            PageIndex = 1;
            QueryData = null;
            shopcollect = null;
            if (loadLocker == true)
            {
                if (Type.Equals("Shop"))
                {
                    listView.IsVisible = true;
                    listView_shop.IsVisible = false;
                    LoadData();
                }
                else{
                    listView.IsVisible = false;
                    listView_shop.IsVisible = true;
                    Collcory();
                }
            }


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Dismisses any loading HUD still shown by a pending request so it does not stay over
            // the next page.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        void OnTap_Close_Tapped(object sender, EventArgs args)
        {

            ViewHelper.ClosePage();
        }
        void LoadData()
        {

            // Requests page PageIndex with five items for the current login; the callback runs
            // later, so PageIndex is read here and advanced only after a reply.
            string url = $"{Common.appDomain}CollectList/?pageIndex={PageIndex}&pageCount={5}&MemLoginID={LoginClass.Login_MemLoginID}";
            if (url == null) url = "";

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("载入中...");
            });
            AsyncMsg msg = new AsyncMsg();

            msg.Completion += (objectData, ee) =>
             {
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     // Example: page 1 returns 5 items, so they are appended and PageIndex becomes
                     // 2; scrolling to the fifth row then requests page 2.
                     var jtkopb = NetHelper.LoadTry<Collect>(objectData, "Data");
                     if (jtkopb.Count > 0)
                     {
                         HasData = true;
                         no_stack_Layout.IsVisible = false;
                         yes_stack_Layout.IsVisible = true;
                         foreach (Collect item in jtkopb)
                         {
                             QueryData.Add(item);
                         }
                         // Reassigning through the setter rebinds listView; after OnAppearing set
                         // QueryData to null, the getter built a fresh collection that listView
                         // had not been given yet.
                         QueryData = QueryData;
                         PageIndex++;
                     }
                     else
                     if (PageIndex.Equals(1))
                     {
                         // Reached only when the first page is empty; an empty later page, such as
                         // page 3 after two full pages, leaves the loaded rows in place.
                         no_stack_Layout.IsVisible = true;

                         yes_stack_Layout.IsVisible = false;
                     }
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         ihud.Dismiss();
                     });
                 });


             };

            NetHelper.GetStringByUrl(url, msg);
        }


        //评论开始
        void btn_ToEvaluate_clicked(object senders, EventArgs e)
        {
            // Tab switch to the product list: this tab turns red, the other turns black, a new
            // empty collection is bound and page 1 is loaded.
            btn_ToEvaluate.TextColor = Color.Red;
            lab_ToEvaluate.BackgroundColor = Color.Red;

            btn_HaveEvaluation.TextColor = Color.Black;
            lab_HaveEvaluation.BackgroundColor = Color.Black;

            QueryData = new ObservableCollection<Collect>();
            PageIndex = 1;
            listView.IsVisible = true;
            listView_shop.IsVisible = false;
            LoadData();
        }

        void btn_HaveEvaluation_clicked(object senders, EventArgs e)
        {
            btn_ToEvaluate.TextColor = Color.Black;
            lab_ToEvaluate.BackgroundColor = Color.Black;

            btn_HaveEvaluation.TextColor = Color.Red;
            lab_HaveEvaluation.BackgroundColor = Color.Red;

            // Tab switch to the shop list, mirroring the product tab with shopcollect and
            // Collcory.
            PageIndex = 1;
            shopcollect = new ObservableCollection<ShopCollect>();
            listView.IsVisible = false;
            listView_shop.IsVisible = true;
            Collcory();

        }
        /// <summary>
        /// 收藏请求
        /// </summary>
        void Collcory()
        {
            // Uses the same paging parameters as LoadData, but against the shop collection
            // endpoint.
            string GetUrl = $"{Common.appDomain}ShopCollectList?MemLoginID={LoginClass.Login_MemLoginID}&pageIndex={PageIndex}&pageCount={5}";

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_StatusMessage("载入中...");

            });
            AsyncMsg msg = new AsyncMsg();
            msg.Completion += (objectData, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Parses the response and deserialises its Data token into ShopCollect items.
                    var jtkopb = JsonConvert.DeserializeObject<List<ShopCollect>>(NetHelper.LoadTryTwo(objectData.ToString())["Data"].ToString());
                    if (jtkopb.Count > 0)
                    {
                        this.HasData = true;
                        no_stack_Layout.IsVisible = false;
                        yes_stack_Layout.IsVisible = true;
                        foreach (ShopCollect item in jtkopb)
                        {
                            shopcollect.Add(item);
                        }
                        // Rebinds listView_shop, which was unbound if OnAppearing set shopcollect
                        // to null.
                        shopcollect = shopcollect;
                        PageIndex++;
                    }
                    else if (!this.HasData)
                    {
                        // Shown only while HasData is false, so an empty shop page after any
                        // earlier non-empty load on this page keeps the current layout.
                        no_stack_Layout.IsVisible = true;
                        no_lbl_layout.Text = "没有收藏的店铺";
                        yes_stack_Layout.IsVisible = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Dismiss();
                    });
                });

            };
            NetHelper.GetStringByUrl(GetUrl, msg);
        }




        /// <summary>
        /// 删除店铺收藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tapped Label's BindingContext is the row's ShopCollect, which supplies the shop
            // id to delete.
            string guid = ((ShopCollect)((Label)sender).BindingContext).ShopID;

            AsyncMsg msg = new AsyncMsg();
            string URL = Common.appDomain + $"Shopcollect/delete?shopid={guid}&MemLoginID={LoginClass.Login_MemLoginID}";
            msg.Completion += (objectData, ee) =>
            {

                var result = NetHelper.LoadTryTwo(objectData.ToString());
                // An empty parsed result counts as a failed request and shows the retry toast.
                if (string.IsNullOrEmpty(result.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起取消有误，请稍后重试");
                    });
                    return;
                }
                // The server reports success with a return value of 200; any other value falls
                // through to the failure toast.
                if (result["return"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("取消收藏成功");
                    });
                    // After a successful removal, paging is reset to 1, the shop list is cleared
                    // and Collcory is called again.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PageIndex = 1;
                        shopcollect = new ObservableCollection<ShopCollect>();
                        Collcory();
                    });
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("取消收藏失败");
                });
            };
            // Runs when the request does not complete, and shows a busy message instead of a
            // result.
            msg.Cancel += (erroeData, error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("抱歉系统繁忙，请稍后重试");
                });
            };

            NetHelper.GetStringByUrl(URL, msg);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            // The tapped Label's BindingContext is the row's Collect, whose ProductGuid identifies
            // the product to remove.
            string proguid = ((Collect)((Label)sender).BindingContext).ProductGuid.ToString();

            AsyncMsg msg = new AsyncMsg();
            string URL = Common.appDomain + $"mycollect/delete?Guid={proguid}&MemLoginID={LoginClass.Login_MemLoginID}";
            msg.Completion += (objectData, ee) =>
            {
                var result = NetHelper.LoadTryTwo(objectData.ToString());
                if (string.IsNullOrEmpty(result.ToString()))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("对不起取消有误，请稍后重试");
                    });
                    return;
                }
                if (result["return"].ToString().Equals("200"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                     {
                         ihud.Show_Toast("取消收藏成功");

                         // Reloads through OnAppearing, which resets paging, unbinds both lists
                         // and reloads the one chosen by Type.
                         OnAppearing();
                     });
                    return;
                }
                ihud.Show_Toast("取消收藏失败");
            };
            msg.Cancel += (errorData, error) =>
            {
            };
            NetHelper.GetStringByUrl(URL, msg);
        }
    }
}
