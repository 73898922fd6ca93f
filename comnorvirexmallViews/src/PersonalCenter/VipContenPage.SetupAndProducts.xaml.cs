using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter
{
    /// <summary>
    /// The VIP centre's constructor and the fields the other two parts use.
    /// </summary>
    public partial class VipContenPage : ContentPage
    {
        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();

        /// <summary>
        /// False on iOS (set in OnAppearing), where the QQ share buttons only show a toast.
        /// </summary>
        bool QQState = true;
        /// <summary>
        /// True until the first online appearance has done the one-time sizing.
        /// </summary>
        bool isfrist = true;
        /// <summary>
        /// True until the product list and the 4-second timer have been started.
        /// </summary>
        bool isload = true;

        /// <summary>
        /// The items of the scrolling notice line; each one is shown as its text.
        /// </summary>
        ObservableCollection<string> MarqueeSource = new ObservableCollection<string>();

        /// <summary>
        /// The VIP centre page, shared with the current member as the recommender.
        /// </summary>
        string Shareurl
        {
            get { return Common.wfxDomain + "vipCenter.aspx?CommendPeople=" + LoginClass.Login_MemLoginID; }
        }
        string title = "优选商城vip会员";
        string content = "加入优选商城VIP，送任选500元商品，港澳游VIP抽奖送、合伙人免费送……";
        string 分享图片 = "https://wfx.mall.example/images/vip/VipCenter.png";

        public VipContenPage()
        {
            InitializeComponent();
            if (Common.IsIphoneX())
            {
                Padding = new Thickness(0, 35, 0, 15);
            }
            NavigationPage.SetHasNavigationBar(this, false);
            marquee.ItemTemplate = CreateMarqueeItemTemplate();
        }

        /// <summary>
        /// 会员专享的商品列表: the first page of the VIP product list (the list VipListPage pages
        /// through), added under the header of Stack_ShopData; tapping a row opens the product.
        /// </summary>
        private void 会员中心商品()
        {
            string url = Common.appDomain + "member/ProductList/?name=&pageIndex=1&pageCount=6&sorts=ModifyTime&isASC=false";
            AsyncMsg asy = new AsyncMsg();
            asy.Completion += (JsonData, Jsonee) =>
            {
                List<Product> products = NetHelper.LoadTry<Product>(JsonData, "Data");
                if (products == null || products.Count == 0)
                {
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (Product item in products)
                    {
                        StackLayout row = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            BindingContext = item,
                        };
                        row.Children.Add(new Image { Source = item.OriginalImage, WidthRequest = 60, HeightRequest = 60, Aspect = Aspect.AspectFill });
                        row.Children.Add(new Label { Text = item.Name, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation });
                        row.Children.Add(new Label { Text = "¥" + item.ShopPrice, VerticalOptions = LayoutOptions.Center });
                        TapGestureRecognizer tap = new TapGestureRecognizer();
                        tap.Tapped += (sender, e) =>
                        {
                            Product model = (Product)((StackLayout)sender).BindingContext;
                            ViewHelper.OpenPage(new ProductDetailsPage() { ProductGuid = model.Guid.ToString() });
                        };
                        row.GestureRecognizers.Add(tap);
                        Stack_ShopData.Children.Add(row);
                    }
                });
            };
            asy.Cancel += (ErrorData, Error) =>
            {
                return;
            };
            NetHelper.GetStringByUrl(url, asy);
        }
    }
}
