/*
 * Shows a two-column grid of shop products whose rows are built in code, with the work of loading
 * and holding the list given to CompanyShopViewModel. Each row item carries two products: the left
 * card binds the plain property names and the right card binds the same names ending in "1".
 * Tapping a card reads the row item from the card's BindingContext and pushes GoodDetailPage with
 * it.
 */
using com.norvirex.mall.Common;
using com.norvirex.mall.Model;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.GoodDetail;
using Plugin.Settings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CompanyCustomer {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("D:\\com.norvirex.mall\\com.norvirex.mall\\com.norvirex.mall\\Views\\CompanyCustomer\\CompanyShopCenterPage.xaml")]
    public partial class CompanyShopCenterPage : ContentPage {
        string type;
        public CompanyShopCenterPage(string _type) {
            this.type = _type;
            InitializeComponent();
            // The template is assigned before the view model is created and given listView, so
            // rows that the view model supplies are drawn with the two-card layout.
            listView.ItemTemplate = CreateShopItemTemplate();
            BindingContext = new CompanyShopViewModel(this, Navigation, loadingBar, listView, type, shopView);
        }
        /// <summary>
        /// This constructor skips InitializeComponent, so listView, loadingBar and shopView are not
        /// loaded and no view model is set.
        /// </summary>
        public CompanyShopCenterPage() {
           
        }

        /// <summary>
        /// The card inherits the row item as its BindingContext from the ViewCell, and the "as"
        /// cast yields null if that item is not a shopcard.
        /// </summary>
        async void TapGestureRecognizer_Tapped(Object sender, EventArgs e) {
            var view = sender as View;
            shopcard padc = view.BindingContext as shopcard;
            await Navigation.PushAsync(new GoodDetailPage(padc));
        }

        /// <summary>
        /// This does the same as the handler above; the right-hand card is wired to it.
        /// </summary>
        async void TapGestureRecognizer_Tapped_1(Object sender, EventArgs e) {
            var view = sender as View;
            shopcard padc1 = view.BindingContext as shopcard;
            await Navigation.PushAsync(new GoodDetailPage(padc1));
        }

        /// <summary>
        /// Each row is a grid with two equal star columns, so both cards get half the width, and 15
        /// units of bottom padding set the space between rows.
        /// </summary>
        DataTemplate CreateShopItemTemplate() {
            return new DataTemplate(() => {
                var grid = new Grid {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 15)
                };
                Grid.SetColumn(grid, 5);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // The left card has padding (10, 0, 5, 0) and the right card has (5, 0, 10, 0),
                // which gives 10 units at both outer edges and 10 units between the cards.
                grid.Children.Add(CreateShopItem("State", "OriginalImage", "Name", "ShopPricemoneny",
                    new Thickness(10, 0, 5, 0), TapGestureRecognizer_Tapped), 0, 0);
                grid.Children.Add(CreateShopItem("State1", "OriginalImage1", "Name1", "ShopPricemoneny1",
                    new Thickness(5, 0, 10, 0), TapGestureRecognizer_Tapped_1), 1, 0);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Builds one product card from the given binding paths and wires a single-tap gesture to
        /// the given handler.
        /// </summary>
        StackLayout CreateShopItem(string statePath, string imagePath, string namePath, string pricePath,
                                   Thickness padding, EventHandler tapped) {
            var item = new StackLayout { BackgroundColor = Color.White };
            // The card is shown or hidden by the state property, so a row can show one product or
            // two.
            item.SetBinding(VisualElement.IsVisibleProperty, statePath);
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            item.GestureRecognizers.Add(tap);

            var content = new StackLayout { Padding = padding, Spacing = 5 };

            var imageGrid = new Grid();
            // Both the image cell and the image bind height and width to imageH, which keeps the
            // picture square at a size set by the row item.
            imageGrid.SetBinding(VisualElement.HeightRequestProperty, "imageH");
            imageGrid.SetBinding(VisualElement.WidthRequestProperty, "imageH");

            var image = new Image { Aspect = Aspect.Fill };
            image.SetBinding(Image.SourceProperty, imagePath);
            image.SetBinding(VisualElement.HeightRequestProperty, "imageH");
            image.SetBinding(VisualElement.WidthRequestProperty, "imageH");
            imageGrid.Children.Add(image, 0, 0);

            // The badge shares cell (0, 0) with the product image and is placed by End and Start
            // options, so it sits 50 by 50 over the image's top-right corner.
            var badge = new Image {
                Source = ImageSource.FromFile("icon_taobao1.png"),
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.Fill,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            imageGrid.Children.Add(badge, 0, 0);
            content.Children.Add(imageGrid);

            var name = new Controls.MultiLineLabel {
                TextColor = new Color(0.4, 0.4, 0.4),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Controls.Style.TwoFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            name.SetBinding(Label.TextProperty, namePath);
            // Setting Lines to 1 together with tail truncation keeps long names to one line.
            name.SetValue(Controls.MultiLineLabel.LinesProperty, 1);
            content.Children.Add(name);

            var priceRow = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var price = new Label {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Controls.Style.DistributionFontSize,
                TextColor = Color.FromRgb(200, 48, 21),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // The price text is bound as it comes from the row item, with no format string.
            price.SetBinding(Label.TextProperty, pricePath);
            priceRow.Children.Add(price);
            content.Children.Add(priceRow);

            item.Children.Add(content);
            return item;
        }
    }
}
