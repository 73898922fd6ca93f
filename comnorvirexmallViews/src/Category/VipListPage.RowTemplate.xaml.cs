/*
 * Shows VIP products in a list where each row holds two products side by side. The constructor
 * builds a DataTemplate in code for a two-column Grid cell and binds each child by its position in
 * the nested layouts. It then hooks the list's refresh command to GetDate and calls GetDate once.
 * GetDate fetches the product list on a worker thread through ApiHelper, pairs the products into
 * myGoodsObj rows and hands the rows to the list on the main thread. The template's binding paths
 * are plain strings, so they must keep matching the property names that GetDate fills.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using AsNum.XFControls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Controls;
using com.norvirex.mall.AliOss;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Controls.GridViewCell;
using com.norvirex.mall.Views.Category;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VipListPage : ContentPage
    {
        /// <summary>
        /// Order matters here: InitializeComponent creates listView from the XAML, so it must run
        /// before the template, the refresh command and the first load touch listView.
        /// </summary>
        public VipListPage ()
		{
			InitializeComponent ();		

            //模板
            var CategoryAItemTemplate = new DataTemplate(new Func<object>(delegate {
                #region 模板
                // The factory delegate runs for each cell the ListView creates, so every cell gets
                // its own view tree, its own bindings and its own pair of tap recognizers. The
                // Grid has no row definitions, so both halves sit in the implicit row 0, and each
                // takes one star column, which is half the width.
                Grid root = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 15),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    Children =
                    {

#region  左边
                        new StackLayout
                        {
                            // The white background covers each whole half, so the root Grid's 15
                            // bottom padding shows as a gap between rows.
                            BackgroundColor = Color.White,
                            Children =
                            {
                                    new StackLayout
                                    {
                                    // Left padding 10 and right padding 5 here, mirrored as 5 and
                                    // 10 on the right half, add up to the 30 that GetDate takes
                                    // off the screen width when it computes imageH.
                                    Spacing = 0,
                                    Padding = new Thickness(10, 0, 5, 0),
                                        Children = {
                                            new Image {
                                                // Fill stretches the picture to its requested box.
                                                // Width and height are both bound to imageH, so the
                                                // box is square and pictures of other shapes are
                                                // stretched rather than cropped.
                                                Aspect =  Aspect.Fill
                                            },
                                            new MultiLineLabel {
                                                TextColor = Color.FromRgb (102, 102, 102),
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                                FontSize = Controls.Style.TwoFontSize,
                                                VerticalTextAlignment = TextAlignment.Center,
                                                VerticalOptions = LayoutOptions.StartAndExpand,
                                                Lines = 1
                                            },
                                            new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                Children =
                                                {
                                                    new StackLayout
                                                    {
                                                        // This stack and its sibling both expand:
                                                        // StartAndExpand pushes the shop price to the left
                                                        // edge, and EndAndExpand pushes the VIP badge and
                                                        // price to the right.
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                                        Spacing = 0,
                                                        Children =
                                                        {
                                                            new Label
                                                            {
                                                                // Shows the shop price text that GetDate has already
                                                                // formatted, in red.
                                                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                                                VerticalTextAlignment = TextAlignment.Center,
                                                                HorizontalTextAlignment = TextAlignment.End,
                                                                FontSize = Controls.Style.DistributionFontSize,
                                                                TextColor = Color.FromRgb (200, 48, 21)
                                                            }
                                                        }
                                                    },
                                                    new StackLayout
                                                    {
                                                        Orientation = StackOrientation.Horizontal,
                                                        Padding = new Thickness(0,0,0,0),
                                                        Spacing = 0,
                                                        HorizontalOptions = LayoutOptions.EndAndExpand,
                                                        Children =
                                                        {
                                                            new Image
                                                            {
                                                                // The badge is a bundled file with a fixed 25 by 25
                                                                // size. It has no binding, so it shows whenever its
                                                                // half is visible, even when the VIP price text is
                                                                // null.
                                                                Source = ImageSource.FromFile("VIP.png"),
                                                                HeightRequest = 25,
                                   WidthRequest =25,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                                                HorizontalOptions = LayoutOptions.EndAndExpand
                                                            },
                                                            new Label
                                                            {
                                                                TextColor = Color.FromRgb (54, 54, 54),
                                                                VerticalTextAlignment = TextAlignment.Center,
                                                                FontSize = Controls.Style.DistributionFontSize,
                                                                HorizontalOptions = LayoutOptions.End
                                                            }
                                                        }
                                                    },
                                                }
                                            }
                                        }
                                    }
                            }
                        },
#endregion

#region 右边
                        new StackLayout
                        {
                            BackgroundColor = Color.White,
                            Children =
                            {
                                    new StackLayout
                                    {
                                    // Mirrors the left half with the padding swapped. The child
                                    // order here must match the left half's, because the bindings
                                    // further down reach both halves through the same index paths.
                                    Spacing = 0,
                                    Padding = new Thickness(5, 0, 10, 0),
                                        Children = {
                                            new Image {
                                                Aspect =  Aspect.Fill
                                            },
                                            new MultiLineLabel {
                                                TextColor = Color.FromRgb (102, 102, 102),
                                                LineBreakMode = LineBreakMode.TailTruncation,
                                                FontSize = Controls.Style.TwoFontSize,
                                                VerticalTextAlignment = TextAlignment.Center,
                                                VerticalOptions = LayoutOptions.StartAndExpand,
                                                Lines = 1,
                                            },
                                            new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,

                                                Children =
                                                {
                                                    new StackLayout
                                                    {
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                                        Spacing = 0,
                                                        Children =
                                                        {
                                                            new Label
                                                            {
                                                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                                                VerticalTextAlignment = TextAlignment.Center,
                                                                HorizontalTextAlignment = TextAlignment.End,
                                                                FontSize = Controls.Style.DistributionFontSize,
                                                                TextColor = Color.FromRgb (200, 48, 21)
                                                            }
                                                        }
                                                    },
                                                    new StackLayout
                                                    {
                                                        Orientation = StackOrientation.Horizontal,
                                                        Padding = new Thickness(0,0,0,0),
                                                        Spacing = 0,
                                                        HorizontalOptions = LayoutOptions.EndAndExpand,
                                                        Children =
                                                        {
                                                            new Image
                                                            {
                                                                // Same fixed badge as on the left half.
                                                                Source = ImageSource.FromFile("VIP.png"),
                                                                HeightRequest = 25,
                                   WidthRequest =25,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                                                HorizontalOptions = LayoutOptions.EndAndExpand
                                                            },
                                                            new Label
                                                            {
                                                                TextColor = Color.FromRgb (54, 54, 54),
                                                                VerticalTextAlignment = TextAlignment.Center,
                                                                FontSize = Controls.Style.DistributionFontSize,
                                                                HorizontalOptions = LayoutOptions.End
                                                            }
                                                        }
                                                    },
                                                }
                                            }
                                        }
                                    }
                            }
                        },
#endregion


                    }
                };
                Grid.SetColumn(root, 5);

                #region 绑定左边赋值
                // The bindings below find each control by index. The path runs from the root child
                // to the outer StackLayout, then to the inner StackLayout, whose child 0 is the
                // picture, 1 the name label and 2 the price row. In the price row, child 0 holds
                // the shop price label, and child 1 holds the badge (0) and the VIP price label
                // (1). Inserting or reordering a child shifts these indexes, and an "as
                // StackLayout" that no longer matches yields null and throws when the cell is
                // built.
                Grid.SetRow(root.Children[0], 0);
                Grid.SetColumn(root.Children[0], 0);
                // State holds the string copied from the product's proStates and is bound straight
                // to the bool IsVisible with no converter. The right half of an odd last row gets
                // bool.FalseString through State1.
                root.Children[0].SetBinding(VisualElement.IsVisibleProperty, "State");

                // A single tap anywhere on the left half raises TapGestureRecognizer_r. The sender
                // is the tapped StackLayout, whose binding context is the whole row's myGoodsObj,
                // so myproduct is the entry for this half.
                var tapLeft = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapLeft.Tapped += TapGestureRecognizer_r;
                root.Children[0].GestureRecognizers.Add(tapLeft);

                ((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(Image.SourceProperty, "OriginalImage");

                ((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(VisualElement.HeightRequestProperty, "imageH");
                ((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(VisualElement.WidthRequestProperty, "imageH");

                ((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[1]
                    .SetBinding(Label.TextProperty, "Name");

                //门店价格
                  ((((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[2] as StackLayout).Children[0] as StackLayout).Children[0]
                     .SetBinding(Label.TextProperty, "ShopPricemoneny");

#region  会员价格
                
 ((((root.Children[0] as StackLayout).Children[0] as StackLayout).Children[2] as StackLayout).Children[1] as StackLayout).Children[1]
                .SetBinding(Label.TextProperty, "vipMoneny");
#endregion

#endregion
#region 绑定右边赋值
                // Same wiring as the left half, but in column 1 and with the "1" properties, which
                // GetDate fills from the second product of each pair.
                Grid.SetRow(root.Children[1], 0);
                Grid.SetColumn(root.Children[1], 1);
                root.Children[1].SetBinding(VisualElement.IsVisibleProperty, "State1");

                // Taps on the right half raise TapGestureRecognizer_l, where myproduct1 is the
                // entry for this half.
                var tapRight = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tapRight.Tapped += TapGestureRecognizer_l;
                root.Children[1].GestureRecognizers.Add(tapRight);

                ((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(Image.SourceProperty, "OriginalImage1");

                ((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(VisualElement.HeightRequestProperty, "imageH");
                ((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[0]
                    .SetBinding(VisualElement.WidthRequestProperty, "imageH");

                ((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[1]
                    .SetBinding(Label.TextProperty, "Name1");

                //门店价格
                ((((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[2] as StackLayout).Children[0] as StackLayout).Children[0]
                   .SetBinding(Label.TextProperty, "ShopPricemoneny1");

                //会员价格
                ((((root.Children[1] as StackLayout).Children[0] as StackLayout).Children[2] as StackLayout).Children[1] as StackLayout).Children[1]
                .SetBinding(Label.TextProperty, "vipMoneny1");

#endregion
#endregion
                // Each row's binding context is one myGoodsObj, and the string paths above resolve
                // against it.
                return new ViewCell { View = root };
            }));
            // Pull-to-refresh reruns the same load as the first call below, and each run replaces
            // the whole ItemsSource.
            this.listView.RefreshCommand = new Command(GetDate);
            //设置模板
            this.listView.ItemTemplate = CategoryAItemTemplate;
            // GetDate is async void, so the constructor returns at once and the list fills in
            // later on the main thread.
            this.GetDate();
        }

        /// <summary>
        /// Shape of the ProductList reply as ApiHelper maps it. The stuts field is compared with
        /// the string "true", not parsed as a bool.
        /// </summary>
        public class dataOjb
        {
            public string stuts { get; set; }
            public DataInfoOjb data { get; set; }

        }

        /// <summary>
        /// totalcount is not read by the shown code; the number of rows comes from List.Length
        /// instead.
        /// </summary>
        public class DataInfoOjb
        {
            //总共多少条数据
            public int totalcount { get; set; }
            /// <summary>
            /// GetDate reads proStates, ProductName, ProductImg, ShopPrice and VipPrice from each
            /// entry.
            /// </summary>
            public Modes.GoodsInfo[] List { get; set; }

        }

        void onClickHandler(object send,EventArgs e)
        {
        
        }

        /// <summary>
        /// 获取商品数据
        /// </summary>
        async void GetDate()
        {
            // The try wraps the await, so an exception thrown inside the worker task surfaces here
            // and ends in the alert below. Examples are a failed request, or a null data or List
            // in a reply whose stuts is "true".
            try
            {
                // The request runs on a thread-pool thread. Every change to listView is sent back
                // through Device.BeginInvokeOnMainThread because views must be changed on the UI
                // thread.
                await Task.Run(() =>
                {
                    // IsBusy is set at the start of each load and cleared in both branches below,
                    // right after ItemsSource is set.
                    base.IsBusy = true;
                    ApiHelper api = new ApiHelper();
                    // Sends type 3 and the cached user info value, turned into a string by
                    // Convert.ToString, as UserId.
                    var r = api.GetEntity<dataOjb>("Apibusiness/ProductList", new
                    {
                        type = 3,
                        UserId = System.Convert.ToString(Models.CELL.Instence.Extend.GetValue(Setting.SettingCacheKeys.UserInfo))
                    });
                    
                    // Each row shows two products; with an odd count the last row has only a left
                    // product. A null response or a status other than "true" clears the list in
                    // the else branch.
                    if (r != null && r.stuts == "true")
                    {
                        // Holds one entry per row, not per product. Each load builds a new list
                        // that replaces ItemsSource whole.
                        List<myGoodsObj> MyShopCar = new List<myGoodsObj>();

                        // Steps by two and reads List[i] and List[i + 1] when it exists: with 5
                        // products, i takes 0, 2 and 4, giving 3 rows, and the last row's right
                        // cell is hidden.
                        for (int i = 0; i < r.data.List.Length; i = i + 2)
                        {
                            // right is null only on the last row of an odd count. Every "1" field
                            // below then gets null, and State1 gets bool.FalseString.
                            var right = i + 1 < r.data.List.Length ? r.data.List[i + 1] : null;
                            // Example for imageH: with App.ScreenWidth 360, (360 - 30) / 2 = 165,
                            // so each picture is requested at 165 by 165. Prices are put into the
                            // fixed texts through {0}, and myproduct and myproduct1 keep the
                            // source GoodsInfo entries beside the formatted strings.
                            MyShopCar.Add(new myGoodsObj
                            {
                                State = r.data.List[i].proStates,
                                Name = r.data.List[i].ProductName,
                                OriginalImage = r.data.List[i].ProductImg,
                                ShopPricemoneny = String.Format("门店价  {0}元", r.data.List[i].ShopPrice),
                                vipMoneny = String.Format("会员价  {0}元",r.data.List[i].VipPrice),
                                myproduct = r.data.List[i],
                                // Both pictures of the row are squares half the screen wide, less the margins.
                                imageH = (App.ScreenWidth - 30) / 2,

                                State1 = right != null ? right.proStates : bool.FalseString,
                                Name1 = right != null ? right.ProductName : null,
                                OriginalImage1 = right != null ? right.ProductImg : null,
                                ShopPricemoneny1 = right != null ? String.Format("门店价  {0}元", right.ShopPrice) : null,
                                vipMoneny1 = right != null ? String.Format("会员价  {0}元", right.VipPrice) : null,
                                myproduct1 = right
                            });
                        }

                        // The list is handed over only after the whole loop has finished, so the
                        // UI never receives a partly filled list.
                        Device.BeginInvokeOnMainThread(delegate
                        {
                            listView.ItemsSource = MyShopCar;
                            base.IsBusy = false;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(delegate
                        {
                            // For a null reply or any stuts other than "true", the list is emptied
                            // rather than left showing the previous rows.
                            listView.ItemsSource = null;
                            base.IsBusy = false;

                        });
                    }
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    // The alert text is fixed; the exception itself only goes to the debug output
                    // on the next line.
                    DisplayAlert("温馨提示", "网络请求错误,请重新尝试", "确定");
                });
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

#region 购物车
        /// <summary>
        /// One ListView row: the properties without a suffix describe the left product and the "1"
        /// properties the right one. GetDate sets State, Name, OriginalImage, ShopPricemoneny,
        /// vipMoneny, imageH, myproduct and their "1" counterparts. The template binds to these
        /// names by string, so renaming one breaks its binding without a compile error.
        /// </summary>
        public class myGoodsObj
        {
            public int DealerProductID { get; set; }
            public int DealerId { get; set; }
            /// <summary>
            /// Bound to the left half's IsVisible and copied from proStates.
            /// </summary>
            public string State { get; set; }
            public string State1 { get; set; }
            public string Name { get; set; }
            public string Name1 { get; set; }
            public string OriginalImage { get; set; }
            public string OriginalImage1 { get; set; }
            public string ShopPricemoneny { get; set; }
            public string ShopPricemoneny1 { get; set; }
            public string vipMoneny { get; set; }
            public string vipMoneny1 { get; set; }
            public int DealerProductCount { get; set; }
            /// <summary>
            /// Shared by both pictures of a row, as both width and height.
            /// </summary>
            public double imageH { get; set; }
            public double imageW { get; set; }
            public int BrandId { get; set; }

            public string ShopPricemoneny2 { get; set; }
            public string ProductID { get; set; }
            public string ProductName { get; set; }
            public string ProductImg { get; set; }
            public string ShopPrice { get; set; }
            public int ProductNum { get; set; }
            public bool Yn_Show { get; set; }
            public bool Yn_Market { get; set; }
            public int ProductType { get; set; }



            public double ShopPricemoney { get; set; }
			public int ProductCount { get; set; }
			public object OneProduct { get; set; }

            /// <summary>
            /// Source entries for the two halves; myproduct1 is null when the row has no right
            /// product.
            /// </summary>
            public Modes.GoodsInfo myproduct { get; set; }
            public Modes.GoodsInfo myproduct1 { get; set; }
        }
#endregion

        /// <summary>
        /// Attached by the template to the right half of every cell.
        /// </summary>
        private void TapGestureRecognizer_l(object sender, EventArgs e)
        {
          
        }
        /// <summary>
        /// Attached by the template to the left half of every cell.
        /// </summary>
        private void TapGestureRecognizer_r(object sender, EventArgs e)
        {

        }
    }
}
