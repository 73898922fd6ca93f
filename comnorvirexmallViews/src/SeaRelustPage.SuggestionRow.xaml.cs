/*
 * Builds one search-suggestion row as a ViewCell: a fixed-height vertical stack with a label bound
 * to the row item's Text, then a thin grey divider; SeaRulst is the item shape that binding reads.
 */
using Xamarin.Forms;

namespace com.norvirex.mall.Views
{
    public partial class SeaRelustPage : ContentPage
    {
        private static object CreateResultCell()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            // Passes the cell's binding context through to the stack, so the label's "Text" path
            // resolves against the row item.
            layout.SetBinding(BindableObject.BindingContextProperty, ".");

            var textLabel = new Label();
            textLabel.SetBinding(Label.TextProperty, "Text");
            textLabel.VerticalTextAlignment = TextAlignment.Center;
            textLabel.HorizontalTextAlignment = TextAlignment.Start;
            textLabel.TextColor = Color.FromRgb(54, 54, 54);
            textLabel.Margin = new Thickness(0, 8, 0, 8);
            layout.Children.Add(textLabel);

            // An empty label one unit tall with a background colour draws the full-width divider
            // under the text.
            var dividerLabel = new Label
            {
                Text = "",
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(234, 235, 237)
            };
            layout.Children.Add(dividerLabel);

            return new ViewCell { View = layout };
        }
    }

    public class SeaRulst
    {
        /// <summary>
        /// Read by the row label's binding.
        /// </summary>
        public string Text { get; set; }
    }
}
