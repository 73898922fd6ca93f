/*
 * Builds, entirely in code, the list cell for one company-cart item: a card with a check mark, a
 * product image, a name and specification block, a price, and a quantity stepper. All displayed
 * values come from bindings to properties of the cell's binding context, the cart item. Taps on
 * the check mark, image, title block and minus and plus glyphs go to tap handlers of this page
 * class. A sold-out overlay shares the bottom row with price and quantity and is shown by the
 * item's issellshop flag.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.CompanyCustomer;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyCartPage : ContentPage
    {

        /// <summary>
        /// Each call returns a new cell with its own views, bindings and gesture recognizers, so it
        /// can serve as a cell factory without sharing controls between rows.
        /// </summary>
        private ViewCell CreateCartItemCell()
        {
            var checkIcon = new FontIcon
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 25d,
                WidthRequest = 60d,
                HorizontalOptions = LayoutOptions.Fill
            };
            // The check glyph's text and colour both come from the item, so checked and unchecked
            // states are switched only by changing those two item properties.
            checkIcon.SetBinding(Label.TextProperty, "ckecktext");
            checkIcon.SetBinding(Label.TextColorProperty, "CheckBoxImg");
            // Binding BindingContext to "." sets the icon's context to the item explicitly, so the
            // tapped view handed to tap_Check carries the item it belongs to.
            checkIcon.SetBinding(BindableObject.BindingContextProperty, ".");
            var checkTap = new TapGestureRecognizer();
            checkTap.Tapped += tap_Check;
            checkIcon.GestureRecognizers.Add(checkTap);

            var productImage = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.Fill
            };
            productImage.SetBinding(Image.SourceProperty, "OriginalImge");
            // Height and width bind to the same "width" property, so the image is always square;
            // an item with width 80 gets an 80 by 80 image, stretched to fill because Aspect is
            // Fill.
            productImage.SetBinding(VisualElement.HeightRequestProperty, "width");
            productImage.SetBinding(VisualElement.WidthRequestProperty, "width");
            productImage.SetBinding(BindableObject.BindingContextProperty, ".");
            var productTap = new TapGestureRecognizer();
            productTap.Tapped += tap_Product;
            productImage.GestureRecognizers.Add(productTap);

            var nameLabel = new Label
            {
                FontSize = 14d,
                TextColor = Color.FromHex("#363636"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.WordWrap
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var specificationLabel = new Label
            {
                FontSize = 13d,
                TextColor = Color.FromHex("#919191"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            specificationLabel.SetBinding(Label.TextProperty, "SpecificationName");

            // The title block has its own tap recognizer, so a tap on either the name or the
            // specification text raises tap_2.
            var titleLayout = new StackLayout { Spacing = 0d };
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += tap_2;
            titleLayout.GestureRecognizers.Add(titleTap);
            titleLayout.Children.Add(nameLabel);
            titleLayout.Children.Add(specificationLabel);

            // The currency sign is fixed text; only the amount after it comes from the item.
            var currencyLabel = new Label
            {
                Text = "¥",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#C83015"),
                VerticalTextAlignment = TextAlignment.Center
            };

            var sumLabel = new Label
            {
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#C83015"),
                VerticalTextAlignment = TextAlignment.Center
            };
            // BuySum is shown as given, so any rounding or formatting has to be done on the item
            // before binding.
            sumLabel.SetBinding(Label.TextProperty, "BuySum");

            var priceLayout = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            priceLayout.Children.Add(currencyLabel);
            priceLayout.Children.Add(sumLabel);

            // The minus glyph is a fixed font code point; the tap, not the glyph, carries the
            // behaviour.
            var reduceIcon = new FontIcon
            {
                Text = "\uE650",
                FontSize = 30d,
                TextColor = Color.FromHex("#E4E4E4"),
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White
            };
            var reduceTap = new TapGestureRecognizer();
            // Tap_Reduce receives this icon as the sender; the displayed count changes only if the
            // item's BuyNumber changes and notifies the binding.
            reduceTap.Tapped += Tap_Reduce;
            reduceIcon.GestureRecognizers.Add(reduceTap);

            var numberLabel = new Label
            {
                TextColor = Color.Black,
                HeightRequest = 25d,
                WidthRequest = 40d,
                FontSize = 15d,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The count is read from BuyNumber, so the stepper handlers must update that property
            // for the number to change on screen.
            numberLabel.SetBinding(Label.TextProperty, "BuyNumber");
            Grid.SetRow(numberLabel, 0);

            var numberInner = new StackLayout
            {
                Spacing = 0d,
                BackgroundColor = Color.White
            };
            numberInner.Children.Add(numberLabel);

            // The grey background with 1 unit of padding around the white inner layout draws a
            // one-unit border around the count; with HeightRequest 30 the white area gets about
            // 28.
            var numberBorder = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(1d),
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#E4E4E4"),
                Spacing = 0d
            };
            numberBorder.Children.Add(numberInner);

            var addIcon = new FontIcon
            {
                FontSize = 30d,
                Text = "\uE6D9",
                TextColor = Color.FromHex("#9E9E9E"),
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White
            };
            var addTap = new TapGestureRecognizer();
            // Tap_add is raised from this glyph, mirroring Tap_Reduce on the minus glyph.
            addTap.Tapped += Tap_add;
            addIcon.GestureRecognizers.Add(addTap);

            // EndAndExpand pushes the stepper to the right edge of the bottom row, leaving the
            // price at the left.
            var quantityLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 50d
            };
            quantityLayout.Children.Add(reduceIcon);
            quantityLayout.Children.Add(numberBorder);
            quantityLayout.Children.Add(addIcon);

            var bottomLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Spacing = 0d
            };
            // The bottom row and the sold-out layout both sit in row 0 of bottomGrid, so the
            // sold-out panel is drawn over the price and stepper rather than below them.
            Grid.SetRow(bottomLayout, 0);
            bottomLayout.Children.Add(priceLayout);
            bottomLayout.Children.Add(quantityLayout);

            var soldOutLabel = new Label
            {
                Text = "抱歉，宝贝已经被领完咯",
                TextColor = Color.FromHex("#F75A00"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var soldOutLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // When issellshop is true the opaque white panel covers price and quantity, hiding the
            // stepper for that item; when false the panel is hidden and the stepper is reachable.
            soldOutLayout.SetBinding(VisualElement.IsVisibleProperty, "issellshop");
            Grid.SetRow(soldOutLayout, 0);
            soldOutLayout.Children.Add(soldOutLabel);

            var bottomGrid = new Grid();
            bottomGrid.Children.Add(bottomLayout);
            // Added after bottomLayout, the sold-out panel is later in the grid's children and so
            // is drawn on top of it.
            bottomGrid.Children.Add(soldOutLayout);

            var detailLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 5d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The detail column gets the item as its context explicitly, as the check icon and
            // image do, so its children bind to the item's properties.
            detailLayout.SetBinding(BindableObject.BindingContextProperty, ".");
            detailLayout.Children.Add(titleLayout);
            detailLayout.Children.Add(bottomGrid);

            // Children are added left to right: check mark, image, then the detail column, which
            // expands to take the remaining width.
            var rowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 4d
            };
            rowLayout.Children.Add(checkIcon);
            rowLayout.Children.Add(productImage);
            rowLayout.Children.Add(detailLayout);

            // The frame draws the white rounded card with 10 units of inner padding around the
            // row.
            var frame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = new Thickness(10d),
                CornerRadius = 3f,
                Content = rowLayout
            };

            // The outer 5-unit padding on every side leaves 10 units between the cards of adjacent
            // cells.
            var cellLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0d,
                Padding = new Thickness(5d, 5d, 5d, 5d)
            };
            cellLayout.Children.Add(frame);

            // The built view tree becomes the cell's View; the list supplies the binding context
            // that all the bindings above resolve against.
            return new ViewCell { View = cellLayout };
        }
    }
}
