/*
 * Sets up, in code, the row templates for three list views on the order detail page after the XAML
 * is loaded. Address rows show a name and mobile number side by side, an address under them and a
 * thin silver divider. Voucher rows show one centred label. Each template builds a new cell for
 * every item and binds its labels by property name to that item.
 */
using com.norvirex.mall.Controls;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderCarDetailPage : ContentPage
    {
        public OrderCarDetailPage()
        {
            // The named list views are only assigned by InitializeComponent, so the templates must
            // be set after this call.
            InitializeComponent();
            // The factory runs once per realised cell, so each row gets its own Grid and labels.
            this.listView.ItemTemplate = new DataTemplate(() =>
            {

                // Two 25-unit text rows and a 1-unit divider row. The two star columns split the
                // width equally: in a 300-wide cell, (300 - 10 padding - 1 spacing) / 2 gives
                // 144.5 for each column.
                var dName = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("25") };
                var sIMEI = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("25") };
                var line1 = new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") };
                var col1 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
                var col2 = new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") };
                Grid view = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 1,
                    RowSpacing = 5,
                    Padding = new Thickness(10, 0, 0, 0),

                };
                view.RowDefinitions.Add(dName);
                view.RowDefinitions.Add(sIMEI);
                view.RowDefinitions.Add(line1);
                view.ColumnDefinitions.Add(col1);
                view.ColumnDefinitions.Add(col2);

                var name = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                };
                // Binding paths are matched by name, case included, against the item's properties.
                // A mismatched name leaves the label empty instead of throwing.
                name.SetBinding(Label.TextProperty, "NAME");
                Grid.SetRow(name, 0);
                Grid.SetColumn(name, 0);
                view.Children.Add(name);

                var mobile = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.End,
                };
                mobile.SetBinding(Label.TextProperty, "Mobile");
                Grid.SetRow(mobile, 0);
                Grid.SetColumn(mobile, 1);
                view.Children.Add(mobile);

                var address = new Label
                {
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                };
                address.SetBinding(Label.TextProperty, "AddressDesc");
                Grid.SetRow(address, 1);
                Grid.SetColumn(address, 0);
                // Spanning both columns lets the address use the full width under the name and
                // mobile labels.
                Grid.SetColumnSpan(address, 2);
                view.Children.Add(address);

                // This label has no text. Its silver background stretched across the 1-unit row
                // draws the divider line.
                var line = new Label
                {
                    BackgroundColor = Color.Silver,
                    FontSize = com.norvirex.mall.Controls.Style.FontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                Grid.SetRow(line, 2);
                Grid.SetColumn(line, 0);
                Grid.SetColumnSpan(line, 2);
                view.Children.Add(line);

                return new ViewCell { View = view };
            });
            // The LoadDataTemplate method group is the factory, invoked for each cell of
            // list_Data.
            this.list_Data.ItemTemplate = new DataTemplate(LoadDataTemplate);
            this.list_Voucher.ItemTemplate = VoucherTemplate;
        }

        /// <summary>
        /// Being an expression-bodied property, every read creates a fresh DataTemplate. The
        /// constructor reads it once.
        /// </summary>
        private static DataTemplate VoucherTemplate => new DataTemplate(() =>
        {
            var voucher = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.FromRgb(54, 54, 54),
            };
            voucher.SetBinding(Label.TextProperty, "ShopurlVoucher");

            // The fixed 50-unit height, plus the label's CenterAndExpand, keeps each voucher
            // centred in a row of uniform size.
            StackLayout view = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
            };
            view.Children.Add(voucher);

            return new ViewCell { View = view };
        });
    }
}
