/*
 * Builds a category panel: for each second-level category assigned to Level2Data, it requests that
 * category's children from the server. It then appends a title label and a three-column grid of
 * tappable labels to Stack_Level. The Level2Data setter drives everything, issuing one request per
 * item through GetLevlel3. Each request's completion callback parses the reply on the main thread,
 * lays out the grid and calls ihud.Dismiss whether or not anything was added.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.Category;
using com.norvirex.mall.Views.CommonView;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CommonView
{
    public partial class CategoryView : ContentView
    {
        /// <summary>
        /// Backing list for Level2Data; it stays null until the getter or setter first touches it.
        /// </summary>
        List<ProductCatagory> _Level2Data;
        public List<ProductCatagory> Level2Data
        {
            get
            {
                // Lazy creation means reading Level2Data never yields null, even before anything
                // was assigned.
                if (_Level2Data == null)
                {
                    _Level2Data = new List<ProductCatagory>();
                }
                return _Level2Data;
            }
            set
            {
                _Level2Data = value;
                // Assigning is what loads data: each item triggers a separate request, so a
                // three-item list can add up to three sections. Nothing here clears Stack_Level
                // first, so a later assignment appends beneath the existing sections.
                if (_Level2Data.Count > 0)
                {
                    foreach (var item in _Level2Data)
                    {
                        GetLevlel3(item.ID, item.Name);
                        
                    }
                }

            }
        }
        /// <summary>
        /// Both services are resolved through DependencyService when the view is constructed; ihud
        /// is only used to call Dismiss after a response is handled.
        /// </summary>
        iHUD ihud = DependencyService.Get<iHUD>();
        iStatistical iStatistical = DependencyService.Get<iStatistical>();
        public CategoryView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Fetches the child categories of cateID and, when any come back, appends a section titled
        /// Name. Each returned record fills one grid row with up to three entries (Name1 to Name3
        /// with their codes). The result appears as UI rather than as a return value.
        /// </summary>
        void GetLevlel3(int cateID,string Name) {
            AsyncMsg am = new AsyncMsg();
            string url = Common.appDomain + "productcatagorynew/" + cateID;
            am.Completion += (senders, ee) =>
            {
                // The handler creates views and changes Stack_Level, so its whole body is
                // marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        
                        // Parses the response under the productcatagory key into CatagoryNew
                        // records; any exception here lands in the catch below.
                        List<CatagoryNew> dd = NetHelper.LoadTry<CatagoryNew>(senders, "productcatagory");
                        // An empty reply adds no section but still dismisses ihud.
                        if (dd.Count == 0)
                        {
                            ihud.Dismiss();
                        }
                        if (dd.Count > 0)
                        {
                            Label lb = new Label { Text = Name, TextColor=Color.FromHex("#555555"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.FillAndExpand,VerticalTextAlignment=TextAlignment.Center,HorizontalTextAlignment=TextAlignment.Center, FontSize = Controls.Style.TitleFontSize};
                            Grid gg = new Grid { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Fill, RowSpacing = 2, ColumnSpacing = 2 };
                            // column never changes, so each record occupies columns 0, 1 and 2 of
                            // its own row, and row advances once per record. For example, five
                            // records give rows 0 to 4 and fifteen labels.
                            int row = 0;
                            int column = 0;
                            for (int i = 0; i < dd.Count; i++)
                            {
                                // A null name still adds an invisible label in that cell, so every
                                // row keeps its three cells filled.
                                if (dd[i].Name1 !=null)
                                {
                                    // ClassId carries the category code so the tap handler can
                                    // read it back from the tapped label.
                                    Label lb1 = new Label { Text = dd[i].Name1, BackgroundColor = Color.FromHex("#f2f2f2"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code1, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center,TextColor=Color.FromHex("#555555"),FontSize=Controls.Style.ThreeFontSize };
                                    gg.Children.Add(lb1, column, row);
                                    TapGestureRecognizer tap = new TapGestureRecognizer();
                                    tap.Tapped += (sender, e) =>
                                    {
                                        // The handler reads code and text from the sender, not
                                        // from the loop, so it opens the list page for the label
                                        // actually tapped.
                                        var label = sender as Label;
                                        var id = label.ClassId;
                                        ViewHelper.OpenPage(new CategoryListPage { LevelCode = id, LevelName = label.Text, PageSource = "L" }, false);
                                    };
                                    lb1.GestureRecognizers.Add(tap);
                                }
                                else
                                {
                                    Label lb1 = new Label { Text = dd[i].Name1, BackgroundColor = Color.FromHex("#9e9e9e"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code1, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#555555"), FontSize = Controls.Style.FontSize,IsVisible=false };
                                    gg.Children.Add(lb1, column, row);
                                }
                                if (dd[i].Name2 != null)
                                {
                                    Label lb2 = new Label { Text = dd[i].Name2, BackgroundColor = Color.FromHex("#9e9e9e"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code2, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#555555"), FontSize = Controls.Style.ThreeFontSize };
                                    gg.Children.Add(lb2, column+1, row);
                                    TapGestureRecognizer tap = new TapGestureRecognizer();
                                    tap.Tapped += (sender, e) =>
                                    {
                                        var label = sender as Label;
                                        var id = label.ClassId;
                                        ViewHelper.OpenPage(new CategoryListPage { LevelCode =id, LevelName = label.Text, PageSource = "L" }, false);
                                    };
                                    lb2.GestureRecognizers.Add(tap);
                                }
                                else
                                {
                                    Label lb2 = new Label { Text = dd[i].Name2, BackgroundColor = Color.FromHex("#9e9e9e"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code2, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#555555"), FontSize = Controls.Style.FontSize, IsVisible = false };
                                    gg.Children.Add(lb2, column+1, row);
                                }
                                if (dd[i].Name3 != null)
                                {
                                    Label lb3 = new Label { Text = dd[i].Name3, BackgroundColor = Color.FromHex("#9e9e9e"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code3, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#555555"), FontSize = Controls.Style.ThreeFontSize };
                                    gg.Children.Add(lb3, column + 2, row);
                                    TapGestureRecognizer tap = new TapGestureRecognizer();
                                    tap.Tapped += (sender, e) =>
                                    {
                                        var label = sender as Label;
                                        var id = label.ClassId;
                                        ViewHelper.OpenPage(new CategoryListPage { LevelCode = id, LevelName = label.Text, PageSource = "L" }, false);
                                    };
                                    lb3.GestureRecognizers.Add(tap);
                                }
                                else
                                {
                                    Label lb3 = new Label { Text = dd[i].Name3, BackgroundColor = Color.FromHex("#9e9e9e"), VerticalOptions = LayoutOptions.Fill, HeightRequest = 30, ClassId = dd[i].code3, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.FromHex("#555555"), FontSize = Controls.Style.ThreeFontSize, IsVisible = false };
                                    gg.Children.Add(lb3, column + 2, row);
                                }
                                row++;
                                
                            }
                            // The title is added before its grid, so each section reads name
                            // first, then entries.
                            Stack_Level.Children.Add(lb);
                            Stack_Level.Children.Add(gg);
                            ihud.Dismiss();
                            
                        }
                        
                    }
                    catch
                    {
                        // Any exception while parsing or building is swallowed; dismissing ihud
                        // here gives the same end state as the success paths.
                        ihud.Dismiss();

                    }

                });
            };
            // Starts the request; everything above runs later, when am raises Completion.
            NetHelper.GetStringByUrl(url, am);
        }
    }
}
