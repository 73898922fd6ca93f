/*
 * Sets up the order detail page and gives its XAML-declared listView a code-built item template
 * for addresses. Each entry shows as a two-column grid: name and mobile number on the top row, the
 * address description across both columns below, and a thin silver line under them. The text comes
 * from data bindings, so the template only defines layout and which item properties fill each
 * label.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Services;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderNewDetilPage : ContentPage
    {
        public OrderNewDetilPage()
        {
            // InitializeComponent must run first because it assigns the listView field from the
            // XAML; touching listView before it would hit a null field.
            InitializeComponent();
            // The factory lambda runs once for each cell the list builds, so every cell gets its
            // own labels; a view can have only one parent, so label instances cannot be shared
            // between cells.
            listView.ItemTemplate= new DataTemplate(() =>
            {
                var descLabel = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End
                };
                // Binding paths are matched to item property names case-sensitively; if the item
                // has no "NAME" property, the label stays blank and no exception is thrown.
                descLabel.SetBinding(Label.TextProperty, "NAME");

                var numLabel = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End
                };

                numLabel.SetBinding(Label.TextProperty, "Mobile");
                var totalLabel = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start
                };

                totalLabel.SetBinding(Label.TextProperty, "AddressDesc");

                // This label never gets text; its silver background filling the 1-unit-high third
                // row draws the separator line.
                var lineLabel = new Label();
                lineLabel.BackgroundColor = Color.Silver;
                lineLabel.FontSize = com.norvirex.mall.Controls.Style.FontSize;
                lineLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                lineLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                // Four-number children entries are left, right, top, bottom: totalLabel spans
                // columns 0–1 in row 1, and lineLabel spans the same columns in row 2, while the
                // name and mobile labels sit in columns 0 and 1 of row 0.
                return new ViewCell
                {

                    View = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ColumnSpacing = 1,
                        RowSpacing = 5,
                        Padding=new Thickness(10,0,0,0),
                        RowDefinitions = {
                            new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition{Width=new GridLength(1, GridUnitType.Star)},
                        },
                        Children = {
                            { descLabel,0,0 },
                            { numLabel,1,0 },
                            { totalLabel,0,2,1,2 },
                            { lineLabel,0,2,2,3 },
                        }
                    }
                };

            });
        }
    }
}
