// The row builders that CenterFreeNaPage.Layout calls: CreateVipItemCell is LoadItemTemplate of CenterFreeNaPage.MenuAndMemberRow.xaml.cs (lines 130-211), a part left out
// of the build; CreateDataItemCell builds in code the row of CenterFreeNaPage.xaml, which is not compiled.
using com.norvirex.mall.Controls;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter
{
    /// <summary>
    /// The two row templates that InitializeComponent (in CenterFreeNaPage.2) gives its lists.
    /// </summary>
    public partial class CenterFreeNaPage : ContentPage
    {
        /// <summary>
        /// A free-trial product row (FreeNaProduct): the time left, picture, name, the helper
        /// progress bar, the struck-through price and the button handled by Button_Clicked. This is
        /// the row laid out in CenterFreeNaPage.xaml.
        /// </summary>
        private ViewCell CreateDataItemCell()
        {
            // The views are built fresh on each call, so every row gets its own set. All bindings
            // resolve against the row item that the cell receives as its BindingContext.
            var grayText = Color.FromHex("#969696");

            var timeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0,
                Padding = new Thickness(10, 0, 10, 0)
            };
            // The leading label takes EndAndExpand, and the stack itself is EndAndExpand, so the
            // whole countdown sits against the right edge.
            timeStack.Children.Add(new Label { Text = "剩余时间:", TextColor = grayText, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalTextAlignment = TextAlignment.Center });
            // Each pair is a binding path and the text shown after it. Times has no suffix, so the
            // row reads 剩余时间: then Timed 天 Timeh ： Timem ： Times, eight labels in all. With values
            // 2, 05, 30 and 09 it shows 剩余时间:2天05：30：09.
            foreach (var part in new[] { new[] { "Timed", "天" }, new[] { "Timeh", "：" }, new[] { "Timem", "：" }, new[] { "Times", null } })
            {
                var value = new Label { TextColor = grayText, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center };
                value.SetBinding(Label.TextProperty, part[0]);
                timeStack.Children.Add(value);
                if (part[1] != null)
                {
                    timeStack.Children.Add(new Label { Text = part[1], TextColor = grayText, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center });
                }
            }

            var photo = new Image { HeightRequest = 100, WidthRequest = 100 };
            photo.SetBinding(Image.SourceProperty, "ProductImg");

            // TailTruncation keeps the name to one line ending in an ellipsis, so a long name does
            // not push the progress row down.
            var nameLabel = new Label { TextColor = Color.FromHex("#363636"), LineBreakMode = LineBreakMode.TailTruncation };
            nameLabel.SetBinding(Label.TextProperty, "ProductName");

            // The progress bar: a pale full-width bar, the orange share of it (width) and the
            // helper count over both.
            var progress = new Grid { HeightRequest = 18, HorizontalOptions = LayoutOptions.StartAndExpand };
            // No rows or columns are defined, so all three children share the grid's single cell.
            // They stack in the order added: pale track first, then the orange fill, then the
            // count text on top.
            progress.Children.Add(new Button { HeightRequest = 5, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#ffd4a8"), CornerRadius = 10, FontSize = 12, WidthRequest = 100 });
            var done = new Button { HeightRequest = 5, TextColor = Color.White, CornerRadius = 10, FontSize = 12, BackgroundColor = Color.FromHex("#ff8a00"), HorizontalOptions = LayoutOptions.Start };
            // The orange fill starts at the left edge, and its width is the item's width value.
            // Against the 100-wide track, a width of 40 fills the left two fifths. Its own text is
            // unset, so the count comes only from the label laid over it.
            done.SetBinding(VisualElement.WidthRequestProperty, "width");
            progress.Children.Add(done);
            var count = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 10, TextColor = Color.White };
            count.SetBinding(Label.TextProperty, "FreeNumber");
            progress.Children.Add(count);

            // 天猫: hidden; its ClassId carries the product's Tmall page for StackTapGestureRecognizerTapped.
            var tmall = new Label { Text = "", IsVisible = false, TextColor = grayText, FontSize = 14, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center };
            // Tapped passes this label as sender, so its ClassId, the Tmall address, is reachable
            // from the handler without the item.
            tmall.SetBinding(Element.ClassIdProperty, "TmallUrl");
            var tmallTap = new TapGestureRecognizer();
            tmallTap.Tapped += StackTapGestureRecognizerTapped;
            tmall.GestureRecognizers.Add(tmallTap);

            var progressRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            progressRow.Children.Add(progress);
            progressRow.Children.Add(tmall);

            // The CustomLabel with IsStrikeThrough shows ShopPriceData struck through.
            var price = new CustomLabel { FontSize = 12, IsStrikeThrough = true, TextColor = Color.FromHex("#b63930"), VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start };
            price.SetBinding(Label.TextProperty, "ShopPriceData");
            var button = new Button { TextColor = Color.White, HeightRequest = 35, WidthRequest = 80, FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.EndAndExpand, BackgroundColor = Color.FromHex("#a4271d") };
            button.SetBinding(Button.TextProperty, "BtnName");
            // Every row's button shares Button_Clicked. The sender's BindingContext is that row's
            // item.
            button.Clicked += Button_Clicked;

            var buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            buttonRow.Children.Add(price);
            buttonRow.Children.Add(button);

            var details = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            details.Children.Add(nameLabel);
            details.Children.Add(progressRow);
            details.Children.Add(buttonRow);

            var productRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10, 0, 10, 0) };
            productRow.Children.Add(photo);
            productRow.Children.Add(details);

            var container = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand };
            // These empty 2-high labels with a grey background serve as divider lines above and
            // below the row's content.
            container.Children.Add(new Label { Text = "", HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#e4e4e4") });
            container.Children.Add(timeStack);
            container.Children.Add(productRow);
            container.Children.Add(new Label { Text = "", HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#e4e4e4") });

            // The ViewCell's View is the whole stack. Nothing keeps a reference to the inner
            // views, so changes reach them only through bindings.
            return new ViewCell { View = container };
        }

        /// <summary>
        /// A helper row (FreeNaProductMember): photo, login id, the help state in its own colour,
        /// and the date. The same row as LoadItemTemplate in CenterFreeNaPage.4.
        /// </summary>
        private ViewCell CreateVipItemCell()
        {
            // FromRgb(150, 150, 150) is the same grey as #969696 in CreateDataItemCell.
            var grayText = Color.FromRgb(150, 150, 150);

            // AspectFill fills the 50 by 50 box and crops the overflow instead of letterboxing the
            // picture.
            var photo = new Image
            {
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 50,
                WidthRequest = 50
            };
            photo.SetBinding(Image.SourceProperty, "Photo");

            var photoCircle = new AsNum.XFControls.CircleBox
            {
                BackgroundColor = Color.Transparent,
                Content = photo
            };
            // The radius is set through its bindable property with SetValue rather than in the
            // initializer. The 60d suffix makes the literal a double.
            photoCircle.SetValue(AsNum.XFControls.CircleBox.RadiusProperty, 60d);

            var photoPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            photoPanel.Children.Add(photoCircle);

            var loginIdLabel = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = grayText
            };
            // StartAndExpand lets the login id take the width left over after the two 100-wide
            // labels, and TailTruncation cuts it to one line.
            loginIdLabel.SetBinding(Label.TextProperty, "Memloginid");

            var userTypeLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Text and colour both come from the item, so each help state shows in whatever colour
            // its item carries in color.
            userTypeLabel.SetBinding(Label.TextProperty, "UserType");
            userTypeLabel.SetBinding(Label.TextColorProperty, "color");

            var timeLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = grayText
            };
            timeLabel.SetBinding(Label.TextProperty, "TimeString");

            // Photo, login id, state and time sit in one horizontal line on white, with 10 left
            // and right padding and 8 top and bottom.
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 8, 10, 8)
            };
            row.Children.Add(photoPanel);
            row.Children.Add(loginIdLabel);
            row.Children.Add(userTypeLabel);
            row.Children.Add(timeLabel);

            // Spacing 0 leaves no gap around the single row, and the outer stack only wraps it for
            // the cell.
            var container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            container.Children.Add(row);

            return new ViewCell { View = container };
        }
    }
}
