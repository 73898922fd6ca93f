/*
 * Drives a product search page. On first appearance it lays out saved search terms as tappable
 * chips that wrap across rows. Typing asks a suggestion endpoint for matches, while submitting the
 * box or tapping a chip loads the first page of matching products through LoadData, which pairs
 * products two per row and either replaces the list (page one) or appends to it. The sort buttons
 * pick a sort field, flip its direction, reset to page one and reload. Shared fields carry the
 * state: SearchName, conditions and sort feed every request, pageIndex counts the next page, and
 * loading with loadVersion keep stale replies off the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.SQLData;

namespace com.norvirex.mall.Views
{
    public partial class SeaRelustPage : ContentPage
    {
        /// <summary>
        /// Applies the platform look once: extra top and bottom padding on iPhone X, a smaller
        /// corner radius for the search frame on iOS, and no navigation bar.
        /// </summary>
        public SeaRelustPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                this.Padding = new Thickness(0, 35, 0, 15);
            }
            if (Device.RuntimePlatform.ToString() == "iOS")
            {
                xf_sear.CornerRadius = 18;
            }
            else
            {
                xf_sear.CornerRadius = 50;
            }
            NavigationPage.SetHasNavigationBar(this, false);
        }
        /// <summary>
        /// loading is true while a product request is pending. loadVersion is bumped by every
        /// request that passes the guard in LoadData, and each reply compares it with the number it
        /// captured, so only the newest reply updates the page.
        /// </summary>
        bool loading = false;
        int loadVersion;
        /// <summary>
        /// The term sent with product requests. It is set from the box on submit or from a history
        /// chip, and kept apart from sear.Text, so later typing does not change what further pages
        /// fetch.
        /// </summary>
        public string SearchName { get; set; }
        /// <summary>
        /// Saved search records read from the local database on first appearance; list is assigned
        /// only in OnAppearing.
        /// </summary>
        List<HistoryClass> list { get; set; }
        /// <summary>
        /// 判断是否点击搜索记录
        /// </summary>
        bool isTapHistory = false;
        /// <summary>
        /// 价格排序状态
        /// </summary>
        bool sort = false;
        /// <summary>
        /// 商品数据
        /// </summary>
        ObservableCollection<Product> _ShopData;
        /// <summary>
        /// 商品数据
        /// </summary>
        ObservableCollection<Product> ShopData
        {
            // Setting ShopData to null, as the reset paths do, makes the next read create a fresh
            // empty collection, so readers never get null.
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
        /// <summary>
        /// Number of the next product page to request; reset to 1 for each new search or sort, and
        /// advanced only after a reply that held products.
        /// </summary>
        int pageIndex = 1;
        /// <summary>
        /// 搜索类型
        /// </summary>
        public string SearType = string.Empty;
        /// <summary>
        /// 搜索来自的页面
        /// </summary>
        string type = string.Empty;
        /// <summary>
        /// 进来此页面刷新数据
        /// </summary>
        bool loadLocker = true;
        /// <summary>
        /// 判断当前页面是否继续接受数据
        /// </summary>
        bool isinpurt = true;
        /// <summary>
        /// 搜索条件
        /// </summary>
        string conditions = "modifytime";

        /// <summary>
        /// isModify and isPrice hold the direction for the next click of their sort button. While a
        /// flag is true, a click sends sort=false and clears it; the following click sends
        /// sort=true and sets it again.
        /// </summary>
        bool isModify = true;
        bool isPrice = true;
        bool isSale = true;

        /// <summary>
        /// Cleared on iOS during first appearance, together with greying lbl_HY and lbl_KJ.
        /// </summary>
        bool QQState = true;
        string 分享图片 = "http://app.shop.example/ImgUpload/applogo.png";
        string Shareurl = string.Empty;//分享的链接
        string title = string.Empty;//分享的标题
        string content = string.Empty;//分享的内容
        /// <summary>
        /// These services are looked up once, when the page is constructed, through
        /// DependencyService.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        /// <summary>
        /// Work inside the loadLocker check runs only on the first appearance, because the flag is
        /// cleared at the end; later returns to the page keep the chips already built.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (loadLocker)
            {
                sear.Focus();
                if (Device.RuntimePlatform.ToString() == "iOS")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        QQState = false;
                        lbl_HY.TextColor = Color.FromHex("#9a999a");
                        lbl_KJ.TextColor = Color.FromHex("#9a999a");
                    });
                }
                (App.Current as App).ResumeAtTodoId = -1;
                // Awaited, so the chips are built only after the database read finishes.
                list = await App.Database.GetItemsAsync();
                if (list.Count > 0)
                {
                    Stack_History.IsVisible = true;
                    // Item_W estimates one character plus margin as 1/26 of the width less 20: on
                    // a 360-wide screen it is 340/26 ≈ 13.08. Last_Width tracks the space left in
                    // the current row and starts at the full width.
                    double Item_W = (App.ScreenWidth - 20) / 26;//1个字的宽度+margin
                    double Item_Width = App.ScreenWidth;
                    double Last_Width = Item_Width;
                    // The first row uses spacing 10 and wrapped rows use 5; the width bookkeeping
                    // adds 10 per chip either way.
                    StackLayout Line_s = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.Transparent,
                        Spacing = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    Stack_History.Children.Add(Line_s);
                    foreach (var vi in list)
                    {
                        Border iii = new Border()
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalOptions = LayoutOptions.Fill,
                            CornerRadius = 30
                        };
                        if(Device.RuntimePlatform.ToString() == "iOS")
                        {
                            iii.CornerRadius = 15;
                        }
                        string names = vi.SeaName;
                        // Terms longer than 24 characters become their first 20 plus "..", so the
                        // padded label text is at most 26 characters.
                        if (names.Length > 24)
                        {
                            names = names.Substring(0, 20) + "..";
                        }
                        Label Labels_I = new Label()
                        {
                            Text = " " + names + " ",
                            FontSize = 13,
                            TextColor = Color.FromHex("#363636"),
                            BackgroundColor = Color.FromHex("#eeeeee"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.NoWrap,
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalTextAlignment = TextAlignment.Center,
                            BindingContext = vi,
                            HeightRequest = App.ScreenWidth / 13,//一排13个字
                        };
                        iii.Content = Labels_I;
                        double Item_Need = 0;
                        // Short labels get a floor of five character widths. On a 360-wide screen
                        // a one-character term has text length 3, width 5 × 13.08 ≈ 65.4 and a
                        // need of 75.4; a 10-character term has length 12, width ≈ 157 and need ≈
                        // 167.
                        if (Labels_I.Text.Length <= 5)
                        {
                            Labels_I.WidthRequest = Item_W * 5;
                            Item_Need = Item_W * 5 + 10;
                        }
                        else
                        {
                            Labels_I.WidthRequest = Labels_I.Text.Length * Item_W;//ui的宽度
                            Item_Need = Labels_I.Text.Length * Item_W + 10;//ui需要的宽度
                        }
                        // Puts the chip in the current row if the space left covers its need;
                        // otherwise it opens a new row with the full width and retries. The
                        // longest label, 26 characters, needs 26 × (ScreenWidth − 20)/26 + 10 =
                        // ScreenWidth − 10, so a fresh row always fits it and the loop runs at
                        // most twice.
                        while (true)
                        {
                            if (Item_Need > Last_Width)//该行不够用
                            {
                                Last_Width = Item_Width;
                                StackLayout Line_d = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    BackgroundColor = Color.Transparent,
                                    Spacing = 5,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                };
                                Stack_History.Children.Add(Line_d);
                                Line_s = Line_d;
                            }
                            else
                            {
                                //够放
                                Line_s.Children.Add(iii);
                                Last_Width -= Item_Need;
                                break;
                            }

                        }
                        // The tap sets isTapHistory first, so the TextChanged raised by writing
                        // sear.Text skips the suggestion request and leaves the panels alone.
                        // pageIndex returns to 1 so the reply replaces the list instead of
                        // appending.
                        TapGestureRecognizer Click_item = new TapGestureRecognizer();
                        Labels_I.GestureRecognizers.Add(Click_item);
                        Click_item.Tapped += delegate (object sender, EventArgs e)
                        {
                            isTapHistory = true;
                            // The stored term is searched, not the label text with its padding
                            // spaces and any ".." cut.
                            SearchName = ((HistoryClass)(sender as Label).BindingContext).SeaName;
                            sear.Text = SearchName;
                            sear.BatchCommit();
                            ShopData = null;
                            pageIndex = 1;
                            LoadData(pageIndex, conditions, sort, true);
                        };
                    }//循环finish
                }//数据大于0
            }//第一次加载
            // Cleared after the await, so chips are built once per page instance.
            loadLocker = false;
        }//加载完成

        /// <summary>
        /// Ignores blank input. Otherwise it starts a fresh search from page 1 with the current
        /// sort, then records the term in history unless a saved term equals it after trimming
        /// both. The comparison is case-sensitive, so "Shoe" and "shoe" are both kept.
        /// </summary>
        private void Sear_Completed(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(sear.Text))
            {
                pageIndex = 1;
                // The request uses the text untrimmed, while the history record stores the trimmed
                // form.
                SearchName = sear.Text;
                // Swaps which of lbl_closed and lbl_fengxian is shown; any typed edit swaps them
                // back in sear_TextChanged.
                lbl_closed.IsVisible = false;
                lbl_fengxian.IsVisible = true;
                LoadData(pageIndex, conditions, sort, true);
                bool _isExit = false;
                if (list.Count > 0)
                {
                    foreach (var va in list)
                    {
                        if (va.SeaName.Trim().Equals(sear.Text.Trim()))
                        {
                            _isExit = true;
                            break;
                        }

                    }
                }
                if (!_isExit)
                {
                    HistoryClass item = new HistoryClass()
                    {
                        SeaName = sear.Text.Trim(),
                        RecordTime = DateTime.Now
                    };
                    // The save is not awaited; the record joins list, so this check and 清除 know it.
                    App.Database.SaveItemAsync(item);//添加此次搜索记录
                    list.Add(item);
                }
            }
        }
        /// <summary>
        /// Each edit either consumes the one-shot isTapHistory flag set by a chip tap or requests
        /// suggestions for the new text. Clearing the box instead hides results and suggestions,
        /// shows the history chips and drops the loaded products.
        /// </summary>
        private void sear_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isTapHistory)
            {
                isTapHistory = false;
            }
            else
            {
                lbl_closed.IsVisible = true;
                lbl_fengxian.IsVisible = false;
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    Stack_SarRecord.IsVisible = false;//搜索结果消失
                    Stack_Content.IsVisible = false;
                    Stack_History.IsVisible = true;
                    listView.IsVisible = false;
                    listView.IsVisible = false;
                    Stack_Content.IsVisible = false;
                    list_Data.IsVisible = false;
                    ShopData = null;
                    list_Data.ItemsSource = null;
                    isinpurt = true;
                }
                else
                {
                    var url = Common.appDomain + "QueryHistory/GetList?Text=" + e.NewTextValue;//搜索结果地址

                    #region 网络获取搜索数据
                    AsyncMsg msg = new AsyncMsg();
                    msg.Completion += delegate (object jsonData, string jsonEve)
                    {
                        if (isinpurt)
                        {
                            if (jsonData != null)
                            {
                                // An empty Result list hides the suggestion panel; a non-empty one
                                // replaces the panel's items and hides the history chips.
                                List<SeaRulst> resultList = NetHelper.LoadTry<SeaRulst>(jsonData, "Result");
                                if (resultList.Count < 1)
                                {
                                    Stack_SarRecord.IsVisible = false;
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Stack_SarRecord.IsVisible = true;
                                        listView.ItemsSource = resultList;
                                        Stack_History.IsVisible = false;
                                        listView.IsVisible = true;
                                        Stack_SarRecord.IsVisible = true;
                                    });
                                }
                            }
                            else
                            {
                                Stack_SarRecord.IsVisible = false;
                                listView.IsVisible = false;
                            }
                        }
                    };
                    // A failed suggestion request is ignored, leaving whatever suggestions were
                    // already shown.
                    msg.Cancel += delegate (object jsonError, string ErrorMessage)
                    {
                    };
                    NetHelper.GetStringByUrl(url, msg);
                    #endregion
                }
            }
        }
        /// <summary>
        /// Requests one page of 20 products for SearchName, sorted by conditions, with sort sent as
        /// the isASC query value, and builds the share text and link for the same search. The isASC
        /// parameter is not a direction: it lets the call start while a request is still pending,
        /// and each call in this file passes true.
        /// </summary>
        private void LoadData(int pIndex, string conditions, bool sort, bool isASC)
        {
            // The panels switch to the result list before the guard, so they change even when the
            // call returns early.
            Stack_SarRecord.IsVisible = false;//搜索结果消失
            listView.IsVisible = false;
            Stack_History.IsVisible = false;
            Stack_Content.IsVisible = true;
            // Only one paging request runs at a time; a new first-page load supersedes a pending
            // one. Loading is cleared in each reply path.
            if (loading && !isASC)
                return;
            loading = true;
            // A reply whose captured version is no longer current returns at once, so an older
            // search finishing late cannot overwrite a newer one.
            var version = ++loadVersion;
            AsyncMsg msg = new AsyncMsg();
            string url = string.Empty;
            title = "乐购会员制电商创导者";
            content = "宝宝在乐购会员制商城发现了这么多好东西，比宝猫便宜25%以上，太划算了，你猜多少钱？吓死宝宝了！";
            list_Data.IsVisible = true;
            stack_isASC.IsVisible = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                Stack_Loading.IsVisible = true;
            });
            // With conditions "shopprice", sort false and page 1 this gives
            // sorts=shopprice&isASC=False&pageIndex=1&pageCount=20&name= followed by SearchName,
            // since bool.ToString yields "True" or "False".
            url = Common.appDomain + "Productsearch/?sorts=" + conditions + "&isASC=" + sort.ToString() + "&pageIndex=" + pIndex + "&pageCount=20&name=" + SearchName;
            // The share link carries the search term and the logged-in member id.
            Shareurl = Common.wfxDomain + "ProductListBig.aspx?name=" + SearchName + "&CommendPeople="+LoginClass.Login_MemLoginID;
            msg.Completion += new AsyncMsg.AsyncMsgEventHandler(delegate (object obj, string ee)
            {
                if (version != loadVersion)
                    return;
                try
                {
                    List<Product> oData = new List<Product>();
                    // A reply containing "error" anywhere counts as no results. oData stays empty,
                    // so the empty-page branch below also runs.
                    if (obj.ToString().Contains("error"))//没数据
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Loading.IsVisible = false;
                            list_Data.IsVisible = false;
                            lbl_NoShopData.IsVisible = true;
                        });
                    }
                    else
                    {
                        NetHelper.LoadTryTwo(obj.ToString());
                        oData = NetHelper.LoadTry<Product>(obj, "Data");
                    }
                    List<Product> stuData = new List<Product>();
                    if (oData.Count > 0)
                    {
                        for (int i = 0; i < oData.Count; i++)
                        {
                            if (!(oData[i].WdgradeCashbackP1.HasValue))
                            {
                                oData[i].WdgradeCashbackP1 = 0;//无返利
                            }
                            // Member price = ShopPrice × (1 − cashback percent / 100). ShopPrice
                            // 100 with WdgradeCashbackP1 15 gives 85, shown as "¥85.00"; a missing
                            // cashback counts as 0 and gives the plain price.
                            oData[i].vipMoneny = "¥" + (Convert.ToDouble(oData[i].ShopPrice) * (1 - Convert.ToDouble(oData[i].WdgradeCashbackP1) / 100)).ToString("0.00");
                            oData[i].ShopPricemoneny = "¥" + oData[i].ShopPrice.ToString();
                            // Half the screen width less 30 of margin: 165 on a 360-wide screen.
                            oData[i].imageH = (App.ScreenWidth - 30) / 2;
                            oData[i].State = true;
                            // Image paths without "http" are treated as relative and get the site
                            // host prefixed.
                            if (!(oData[i].OriginalImage.ToLower()).Contains("http"))
                            {
                                oData[i].OriginalImage = "http://www.shop.example" + oData[i].OriginalImage;
                            }
                            // Pairs products into rows. Even indexes start a row and odd indexes
                            // fill the second-column fields of row i/2, so i = 2 and 3 share
                            // stuData[1]. Twenty products give ten rows; with an odd count, this
                            // loop sets no second-column fields on the last row.
                            if (i % 2 == 0)
                            {
                                stuData.Add(oData[i]);
                            }
                            else
                            {
                                // An odd item with an empty name only marks the second column off
                                // and leaves its other fields unset.
                                if (!string.IsNullOrEmpty(oData[i].Name.ToString()))
                                {
                                    stuData[i / 2].vipMoneny1 = oData[i].vipMoneny;
                                    stuData[i / 2].Name1 = oData[i].Name;
                                    stuData[i / 2].Guid1 = oData[i].Guid;
                                    stuData[i / 2].OriginalImage1 = oData[i].OriginalImage;
                                    stuData[i / 2].State1 = true;
                                    stuData[i / 2].ShopPricemoneny1 = oData[i].ShopPricemoneny;
                                }
                                else
                                {
                                    stuData[i / 2].State1 = false;
                                }

                            }
                        }
                        // pageIndex is read when the reply arrives. Page 1 replaces the collection
                        // and rebinds the list; later pages add rows to the bound collection, so
                        // the list grows in place.
                        if (pageIndex == 1)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Loading.IsVisible = false;
                                list_Data.IsVisible = true;
                                lbl_NoShopData.IsVisible = false;
                                ShopData = new ObservableCollection<Product>(stuData);
                                list_Data.ItemsSource = ShopData;
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    foreach (var item in stuData)
                                    {
                                        ShopData.Add(item);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Stack_Loading.IsVisible = false;
                                    NetHelper.SetLog("* 获取数据失败 GetStringByUrl", "," + ex.Message);
                                }
                            });
                        }

                        // Advances only when the page had products, so an empty page leaves
                        // pageIndex on the same number.
                        pageIndex++;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // An empty first page shows the no-data label; an empty later page
                            // keeps the list and shows img_Noshop.
                            if (pageIndex == 1)
                            {
                                Stack_Loading.IsVisible = false;
                                list_Data.IsVisible = false;
                                lbl_NoShopData.IsVisible = true;
                            }
                            else
                            {
                                img_Noshop.IsVisible = true;
                            }
                        });
                        loading = false;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    // Each path through the reply, including the catch below, clears loading so
                    // the next request can run.
                    loading = false;
                }
                catch
                {
                    // An exception while parsing or building rows leaves the list as it was and
                    // only hides the spinner.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                    });
                    loading = false;
                }
            });
            msg.Cancel += new AsyncMsg.AsyncMsgEventHandler(delegate (object obj, string ee)
            {
                // A failed request for the current version hides the list and shows the no-data
                // label with an error text.
                if (version != loadVersion)
                    return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    list_Data.IsVisible = false;
                    Stack_Loading.IsVisible = false;
                    lbl_NoShopData.IsVisible = true;
                    lbl_error.Text = "数据出错";
                });
                loading = false;
            });
            NetHelper.GetStringByUrl(url, msg);
        }
        /// <summary>
        /// Sorts by modification time and flips direction on each click. From the start state, the
        /// first click sends sort false and shows lbl_modifytimeend; the next sends true and shows
        /// lbl_modifytimetop. The other two buttons lose their highlight, their end labels are
        /// hidden, and the list restarts from page 1.
        /// </summary>
        private void Btn_modifytime_Clicked(object sender, EventArgs e)
        {

            lbl_shoppricetop.IsVisible = true;
            lbl_shoppriceend.IsVisible = false;
            lbl_SaleNumbertop.IsVisible = true;
            lbl_SaleNumberend.IsVisible = false;
            if (isModify)
            {
                conditions = "modifytime";
                sort = false;
                isModify = false;
                lbl_modifytimetop.IsVisible = false;
                lbl_modifytimeend.IsVisible = true;
            }
            else
            {
                conditions = "modifytime";
                sort = true;
                isModify = true;
                lbl_modifytimetop.IsVisible = true;
                lbl_modifytimeend.IsVisible = false;
            }
            img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#9e9e9e");
            btn_shopprice.TextColor = Color.FromHex("#9e9e9e");
            btn_modifytime.TextColor = Color.FromHex("#fa694c");
            // The list is emptied and unbound before the reload, so old rows do not show under the
            // new order while it loads.
            pageIndex = 1;
            ShopData = null;
            list_Data.ItemsSource = null;
            LoadData(pageIndex, conditions, sort, true);
        }
        /// <summary>
        /// 按价格筛选
        /// </summary>
        private void Btn_shopprice_Clicked(object sender, EventArgs e)
        {
            lbl_modifytimetop.IsVisible = true;
            lbl_modifytimeend.IsVisible = false;
            lbl_SaleNumbertop.IsVisible = true;
            lbl_SaleNumberend.IsVisible = false;
            // Uses the same toggle as the time button, on shopprice with isPrice. The other
            // buttons never reset isPrice, so coming back to price continues its own alternation.
            if (isPrice)
            {
                conditions = "shopprice";
                sort = false;
                isPrice = false;
                lbl_shoppricetop.IsVisible = false;
                lbl_shoppriceend.IsVisible = true;
            }
            else
            {
                conditions = "shopprice";
                sort = true;
                isPrice = true;
                lbl_shoppricetop.IsVisible = true;
                lbl_shoppriceend.IsVisible = false;
            }
            img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#9e9e9e");
            btn_shopprice.TextColor = Color.FromHex("#fa694c");
            btn_modifytime.TextColor = Color.FromHex("#9e9e9e");
            // Resets the list the same way as the time button, then fetches page 1.
            ShopData = null;
            list_Data.ItemsSource = null;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);
        }
    }
}
