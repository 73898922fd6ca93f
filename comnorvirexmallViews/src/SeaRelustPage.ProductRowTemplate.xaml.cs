/*
 * Builds, in code, the list cell for one search result row that shows two products side by side.
 * LoadResultItemTemplate places a two-column grid inside a padded StackLayout and wraps it in a
 * ViewCell. CreateResultColumn builds each column's tile and binds it to the row item's
 * properties, using an empty suffix for the first column and "1" for the second. A single bound
 * item therefore carries both products (Name and Name1, for example), and each column gets its own
 * tap handler.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeaRelustPage : ContentPage
    {
        /// <summary>
        /// Each call creates a new, unshared control tree, so every cell gets its own views and
        /// bindings. All bindings below resolve against the row item that the ViewCell receives as
        /// its BindingContext.
        /// </summary>
        private object LoadResultItemTemplate()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(grid, 5);
            // Two equal star columns split the row width in half, one product per half.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Outer padding of 10 and inner padding of 5 on each tile make a 10-unit gap between
            // the two products (5 + 5), matching the 10-unit outer margins. Column 0 reads
            // unsuffixed properties and is wired to TapGestureRecognizer_r.
            grid.Children.Add(CreateResultColumn(0, "", new Thickness(10, 0, 5, 0), TapGestureRecognizer_r));
            // Column 1 reads the "1"-suffixed properties and is wired to TapGestureRecognizer_l.
            grid.Children.Add(CreateResultColumn(1, "1", new Thickness(5, 0, 10, 0), TapGestureRecognizer_l));

            var layout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 20)
            };
            layout.Children.Add(grid);

            return new ViewCell { View = layout };
        }

        private StackLayout CreateResultColumn(int column, string suffix, Thickness padding, EventHandler tapped)
        {
            var tile = new StackLayout { BackgroundColor = Color.White };
            Grid.SetRow(tile, 0);
            Grid.SetColumn(tile, column);
            // Binding visibility to State or State1 lets the item hide either tile on its own, for
            // example when a row holds only one product.
            tile.SetBinding(VisualElement.IsVisibleProperty, "State" + suffix);
            // The tile's BindingContext is the whole row item, so whatever reads it from the
            // tapped tile sees both products, not just this column's.
            tile.SetBinding(BindableObject.BindingContextProperty, ".");

            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // Every tile built for a given column shares this same handler.
            tap.Tapped += tapped;
            tile.GestureRecognizers.Add(tap);

            var content = new StackLayout
            {
                Spacing = 5,
                Padding = padding
            };

            var image = new Image { Aspect = Aspect.Fill };
            image.SetBinding(Image.SourceProperty, "OriginalImage" + suffix);
            // Height and width both come from imageH, so the image is square, and Aspect.Fill
            // stretches the picture to that square.
            image.SetBinding(VisualElement.HeightRequestProperty, "imageH");
            image.SetBinding(VisualElement.WidthRequestProperty, "imageH");
            content.Children.Add(image);

            var name = new MultiLineLabel
            {
                TextColor = Color.FromRgb(102, 102, 102),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Controls.Style.TwoFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            name.SetBinding(Label.TextProperty, "Name" + suffix);
            // Limited to one line with tail truncation, so long names end with an ellipsis instead
            // of wrapping.
            name.SetValue(MultiLineLabel.LinesProperty, 1);
            content.Children.Add(name);

            var prices = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var pricePanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };
            var price = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = Controls.Style.DistributionFontSize,
                TextColor = Color.FromRgb(200, 48, 21)
            };
            price.SetBinding(Label.TextProperty, "ShopPricemoneny" + suffix);
            pricePanel.Children.Add(price);
            prices.Children.Add(pricePanel);

            // StartAndExpand on the price panel and EndAndExpand here push the regular price and
            // the VIP price to opposite ends of the row.
            var vipPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The VIP icon is a fixed 25 by 25 image, not bound, and sits just before the bound
            // VIP price.
            var vipIcon = new Image
            {
                Source = "VIP.png",
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            vipPanel.Children.Add(vipIcon);
            var vipPrice = new Label
            {
                TextColor = Color.FromRgb(54, 54, 54),
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Controls.Style.DistributionFontSize,
                HorizontalOptions = LayoutOptions.End
            };
            vipPrice.SetBinding(Label.TextProperty, "vipMoneny" + suffix);
            vipPanel.Children.Add(vipPrice);
            prices.Children.Add(vipPanel);

            content.Children.Add(prices);
            tile.Children.Add(content);
            return tile;
        }
    }
}
