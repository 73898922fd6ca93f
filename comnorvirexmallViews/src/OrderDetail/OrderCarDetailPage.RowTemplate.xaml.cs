/*
 * Builds, in code, the visual tree for one cart line on the order detail page and returns it for
 * use as a list item template. Each row nests a white frame around an image beside the name,
 * specification, price and a quantity stepper, with a remark entry underneath and a one-unit grey
 * rule at the bottom. Text, image and size come from bindings on the row's item. Taps on minus or
 * plus and edits to the remark go to the page's Tap_Reduce, Tap_add and MyEntry_TextChanged
 * handlers.
 */
namespace com.norvirex.mall.Views.OrderDetail {
	using Xamarin.Forms;
	using com.norvirex.mall.Controls;
	
	
	public partial class OrderCarDetailPage : ContentPage {
		
		/// <summary>
		/// Returns object rather than ViewCell so it can serve as the factory of a DataTemplate.
		/// That way each row gets its own freshly built tree and its own handler subscriptions.
		/// </summary>
		private object LoadDataTemplate() {
			var viewCell = new ViewCell();
			var frame = new Frame {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(10, 10, 10, 10),
				BackgroundColor = Color.White,
				HasShadow = false,
				CornerRadius = 3f
			};
			var layout = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Vertical,
				Spacing = 3,
				Padding = new Thickness(0, 5, 0, 5)
			};
			var cellStack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.White
			};
			var imageStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var detailImage = new Image {
				Aspect = Aspect.AspectFit
			};
			// Both width and height are bound to "height", so the image area is always square.
			// AspectFit letterboxes a non-square picture inside it rather than cropping it.
			detailImage.SetBinding(Image.SourceProperty, "OriginalImge");
			detailImage.SetBinding(VisualElement.HeightRequestProperty, "height");
			detailImage.SetBinding(VisualElement.WidthRequestProperty, "height");
			imageStack.Children.Add(detailImage);

			var textStack = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var nameLabel = new Label {
				FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
				TextColor = Color.FromHex("#363636"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap
			};
			nameLabel.SetBinding(Label.TextProperty, "Name");
			textStack.Children.Add(nameLabel);

			var modelLabel = new Label {
				FontSize = 13,
				TextColor = Color.FromHex("#9E9E9E")
			};
			modelLabel.SetBinding(Label.TextProperty, "SpecificationName");
			textStack.Children.Add(modelLabel);

			var namePriceStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			var priceStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 1
			};

			// The currency sign is a fixed label and BuyPrice is bound beside it with Spacing 1.
			// The price is shown as the bound value's text, with no formatting applied here.
			var prefixLabel = new Label {
				Text = "¥",
				FontSize = 13,
				TextColor = Color.FromHex("#C83015")
			};
			priceStack.Children.Add(prefixLabel);

			var priceLabel = new Label {
				FontSize = 13,
				TextColor = Color.FromHex("#C83015")
			};
			priceLabel.SetBinding(Label.TextProperty, "BuyPrice");
			priceStack.Children.Add(priceLabel);
			namePriceStack.Children.Add(priceStack);

			// EndAndExpand pushes the stepper to the right end of the price row. With width 100
			// and 3 padding on each side, the three equal star columns get about 31 units each, as
			// (100 - 6) / 3 ≈ 31.3.
			var buyGrid = new Grid {
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				WidthRequest = 100,
				HeightRequest = 30,
				Padding = new Thickness(3, 0, 3, 0)
			};
			buyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var numberBox = new Frame {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				OutlineColor = Color.Silver,
				HasShadow = false,
				CornerRadius = 3f,
				Padding = new Thickness(3)
			};
			// The outline frame spans all three columns and is added to the grid first. Grid draws
			// later children on top, so the minus, count and plus sit inside this one border, and
			// their taps reach their own stacks.
			Grid.SetRow(numberBox, 0);
			Grid.SetColumn(numberBox, 0);
			Grid.SetColumnSpan(numberBox, 3);
			buyGrid.Children.Add(numberBox);

			var reduceStack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(reduceStack, 0);
			Grid.SetColumn(reduceStack, 0);
			// The stack's BindingContext is bound to the row item itself. This makes the tapped
			// stack carry the item that the handler receives as sender.
			reduceStack.SetBinding(BindableObject.BindingContextProperty, ".");
			var reduceTap = new TapGestureRecognizer {
				NumberOfTapsRequired = 1
			};
			reduceTap.Tapped += Tap_Reduce;
			reduceStack.GestureRecognizers.Add(reduceTap);

			// The minus text is right-aligned and the plus text is left-aligned, so both hug the
			// centred count.
			var minusLabel = new Label {
				Text = "-",
				Font = Font.SystemFontOfSize(18),
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			reduceStack.Children.Add(minusLabel);
			buyGrid.Children.Add(reduceStack);

			var buyNumberLabel = new Label {
				TextColor = Color.Black,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The count is shown only through the BuyNumber binding. The tap handlers are not
			// wired to this label, so the display changes when the bound value does.
			buyNumberLabel.SetBinding(Label.TextProperty, "BuyNumber");
			Grid.SetColumn(buyNumberLabel, 1);
			Grid.SetRow(buyNumberLabel, 0);
			buyGrid.Children.Add(buyNumberLabel);

			var addStack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(addStack, 0);
			// This is set the same way as reduceStack, so Tap_add can reach the row item through
			// its sender.
			addStack.SetBinding(BindableObject.BindingContextProperty, ".");
			Grid.SetColumn(addStack, 2);
			var addTap = new TapGestureRecognizer {
				NumberOfTapsRequired = 1
			};
			addTap.Tapped += Tap_add;
			addStack.GestureRecognizers.Add(addTap);

			var plusLabel = new Label {
				Text = "+",
				FontSize = 18,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			addStack.Children.Add(plusLabel);
			buyGrid.Children.Add(addStack);

			namePriceStack.Children.Add(buyGrid);
			textStack.Children.Add(namePriceStack);
			imageStack.Children.Add(textStack);
			cellStack.Children.Add(imageStack);

			var remarkStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50
			};

			var remarkLabel = new Label {
				Text = "备注",
				TextColor = Color.FromHex("#363636"),
				FontSize = 12,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			remarkStack.Children.Add(remarkLabel);

			var remarkEntry = new MyEntry {
				Placeholder = "有什么话想对卖家说的呢？",
				TextColor = Color.FromHex("#363636"),
				PlaceholderColor = Color.FromHex("#E4E4E4"),
				FontSize = 12,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			// The remark text is bound to "leirong" with the default Entry binding mode.
			// TextChanged is also subscribed, so MyEntry_TextChanged runs on every keystroke in
			// every row's entry.
			remarkEntry.SetBinding(Entry.TextProperty, "leirong");
			remarkEntry.TextChanged += MyEntry_TextChanged;
			remarkStack.Children.Add(remarkEntry);

			cellStack.Children.Add(remarkStack);
			layout.Children.Add(cellStack);

			// An empty label with a background colour and HeightRequest 1 draws the thin divider
			// beneath the remark.
			var remarkLine = new Label {
				Text = "",
				BackgroundColor = Color.FromHex("#F0F0F0"),
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			layout.Children.Add(remarkLine);

			// The ViewCell is assembled outermost last, once all inner children have been added,
			// and then returned.
			frame.Content = layout;
			viewCell.View = frame;
			return viewCell;
		}
	}
}
