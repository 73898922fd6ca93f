/*
 * Builds the rows of the page's list in code instead of XAML. Each row shows a bound photo in a
 * circle, a bound name and number, a time line made of fixed text and the item's Timed, Timeh,
 * Timem and Times values, and a tappable image on the right, with a thin divider below. The
 * constructor installs the template once, and the list calls LoadGroupItemTemplate again for each
 * cell it creates, so no views are shared between rows.
 */
using Xamarin.Forms;
using AsNum.XFControls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanDetailPage : ContentPage
    {
        public PinTuanDetailPage ()
		{
			InitializeComponent ();
			// This must come after InitializeComponent, because listView_pintuan is only assigned
			// there and would be null before it.
			listView_pintuan.ItemTemplate = new DataTemplate(LoadGroupItemTemplate);
		}

        /// <summary>
        /// Every binding here uses a relative path. Each cell therefore reads its values from
        /// whatever item the list assigns to it as binding context.
        /// </summary>
        private ViewCell LoadGroupItemTemplate()
        {
            // One color serves both as the number text color and as the background of the divider
            // line below.
            var divider = Color.FromHex("#E4E4E4");

            var photo = new Image
            {
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.Fill
            };
            photo.SetBinding(Image.SourceProperty, "Photo");

            // The 50x50 photo goes inside the CircleBox, which occupies the row's left edge.
            var avatar = new CircleBox
            {
                Radius = 20,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                Content = photo
            };

            var nameLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Tail truncation keeps a long Tmemlogid value to one line, so the number label beside
            // it is not pushed onto a new line.
            nameLabel.SetBinding(Label.TextProperty, "Tmemlogid");

            var numberLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = divider,
                FontSize = 12
            };
            numberLabel.SetBinding(Label.TextProperty, "Number");

            var nameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };
            nameStack.Children.Add(nameLabel);
            nameStack.Children.Add(numberLabel);

            var timeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The labels are added in reading order, so static and bound parts alternate. For
            // example, with Timeh 3, Timem 05 and Times 09, the tail reads "3:05:09".
            timeStack.Children.Add(CreateTimeLabel("剩余", null));
            timeStack.Children.Add(CreateTimeLabel(null, "Timed"));
            timeStack.Children.Add(CreateTimeLabel("天", null));
            timeStack.Children.Add(CreateTimeLabel(null, "Timeh"));
            timeStack.Children.Add(CreateTimeLabel(":", null));
            timeStack.Children.Add(CreateTimeLabel(null, "Timem"));
            timeStack.Children.Add(CreateTimeLabel(":", null));
            timeStack.Children.Add(CreateTimeLabel(null, "Times"));

            var infoStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            infoStack.Children.Add(nameStack);
            infoStack.Children.Add(timeStack);

            var joinImage = new Image
            {
                Source = ImageSource.FromFile("icon_mashangpintuan.png"),
                HeightRequest = 60,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // The image's context is bound to the row item itself. When the tap handler receives
            // this image as sender, it can reach the item through the image's binding context.
            joinImage.SetBinding(BindableObject.BindingContextProperty, ".");
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += TapGestureRecognizer_Tapped_1;
            joinImage.GestureRecognizers.Add(tap);

            // EndAndExpand pushes this stack, and with it the tappable image, to the right end of
            // the row.
            var joinStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            joinStack.Children.Add(joinImage);

            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10
            };
            row.Children.Add(avatar);
            row.Children.Add(infoStack);
            row.Children.Add(joinStack);

            // This empty label draws the divider. Its height of 1 and background color do the
            // drawing, not its text.
            var line = new Label
            {
                Text = "",
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = divider
            };

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            root.Children.Add(row);
            root.Children.Add(line);

            return new ViewCell { View = root };
        }

        /// <summary>
        /// A bound label ignores text. For example, CreateTimeLabel(null, "Timed") binds to the
        /// item's Timed value, while CreateTimeLabel(":", null) shows a fixed colon.
        /// </summary>
        private static Label CreateTimeLabel(string text, string bindingPath)
        {
            var label = new Label
            {
                TextColor = Color.FromHex("#9E9E9E"),
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Start
            };
            if (bindingPath != null)
                label.SetBinding(Label.TextProperty, bindingPath);
            else
                label.Text = text;
            return label;
        }
    }
}
