// CreateAddressTemplate, which the main part's constructor calls: lines 27-89 of PinTuanOrderPaage.AddressAndPayment.xaml.cs, a part left out of the build.
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanOrderPaage : ContentPage
    {
        /// <summary>
        /// 列表的默认模板
        /// </summary>
        private DataTemplate CreateAddressTemplate()
        {
            // The factory runs for every cell the list builds, so each address row gets its own
            // grid and labels bound to that row's item.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 5,
                    ColumnSpacing = 1
                };
                // Two 25-unit text rows and a 1-unit divider row; the two equal star columns split
                // the width in half.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                //收货人
                Label label1 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                // The path must match the item's property name exactly, NAME in capitals, or the
                // label stays empty.
                label1.SetBinding(Label.TextProperty, new Binding("NAME"));
                Grid.SetRow(label1, 0);
                Grid.SetColumn(label1, 0);
                label1.HorizontalTextAlignment = TextAlignment.Start;
                // End alignment sets the name and phone at the bottom of their 25-unit row, right
                // above the address.
                label1.VerticalTextAlignment = TextAlignment.End;
                grid.Children.Add(label1);

                //联系电话
                Label label2 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                label2.SetBinding(Label.TextProperty, new Binding("Mobile"));
                Grid.SetRow(label2, 0);
                Grid.SetColumn(label2, 1);
                label2.HorizontalTextAlignment = TextAlignment.Start;
                label2.VerticalTextAlignment = TextAlignment.End;
                grid.Children.Add(label2);

                //收货地址
                Label label3 = new Label { FontSize = Controls.Style.FontSize, TextColor = Color.Black };
                label3.SetBinding(Label.TextProperty, new Binding("AddressDesc"));
                Grid.SetRow(label3, 1);
                Grid.SetColumn(label3, 0);
                // Spanning both columns gives the address the full width, but its row stays 25
                // units tall whatever the address length.
                Grid.SetColumnSpan(label3, 2);
                label3.HorizontalOptions = LayoutOptions.FillAndExpand;
                label3.VerticalOptions = LayoutOptions.StartAndExpand;
                label3.HorizontalTextAlignment = TextAlignment.Start;
                label3.VerticalTextAlignment = TextAlignment.Start;
                grid.Children.Add(label3);

                //分割线
                Label label4 = new Label { BackgroundColor = Color.Silver, FontSize = Controls.Style.FontSize };
                label4.HorizontalOptions = LayoutOptions.FillAndExpand;
                label4.VerticalOptions = LayoutOptions.FillAndExpand;
                Grid.SetRow(label4, 2);
                Grid.SetColumn(label4, 0);
                Grid.SetColumnSpan(label4, 2);
                grid.Children.Add(label4);
                // Wrapping the grid in a ViewCell lets a ListView use the template.
                return new ViewCell { View = grid };
            });
        }
    }
}
