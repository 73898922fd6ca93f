/*
 * Builds in code the row template of the page's address list. Each item becomes a grid with name
 * and mobile side by side, the address across both columns below, and a thin silver divider line
 * at the bottom. Items must expose NAME, Mobile and AddressDesc for the labels to show text. cSet
 * is a plain data holder with no logic of its own.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using Xamarin.Forms;


namespace com.norvirex.mall.Views.Hongbao
{
    /// <summary>
    /// 结算
    /// </summary>
    public partial class HongBaoOrderPage : ContentPage
    {
        #region init

        /// <summary>
        /// Has only auto-properties and no logic, and nothing in this file reads or writes it.
        /// </summary>
        public class cSet
        {
            /// <summary>
            /// 店码
            /// </summary>
            public string ShopID { get; set; }
            /// <summary>
            /// 快递费
            /// </summary>
            public decimal Express { get; set; }
            /// <summary>
            /// 消减金额
            /// </summary>
            public decimal DownMoney { get; set; }
        }

        #region  ListView条目绑定数据

        private void SetListViewTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own grid
            // and labels, and each cell's binding context is its item.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                // The rows are 25, 25 and 1 units high; with RowSpacing 5 between them, each cell
                // is 25+25+1+2×5 = 61 units tall. The two star columns split the width evenly
                // after the 10-unit left padding.
                Grid grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                       new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("25")},
                       new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("25")},

                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") },
                    },
                    ColumnDefinitions = {
                         new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                         new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    },
                    RowSpacing = 5,
                    ColumnSpacing = 1,
                    Padding = new Thickness(10, 0, 0, 0)
                };

                Label nameLabel = new Label
                {
                    FontSize = Controls.Style.FontSize,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                };
                // Binding paths are matched to item property names exactly, including case, so
                // "NAME" needs a property named NAME.
                nameLabel.SetBinding(Label.TextProperty, "NAME");
                // The arguments are column then row, so this goes in column 0, row 0.
                grid.Children.Add(nameLabel, 0, 0);

                Label mobileLabel = new Label
                {
                    FontSize = Controls.Style.FontSize,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black
                };
                mobileLabel.SetBinding(Label.TextProperty, "Mobile");
                grid.Children.Add(mobileLabel, 1, 0);

                Label addressLabel = new Label
                {
                    FontSize = Controls.Style.FontSize,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand

                };
                addressLabel.SetBinding(Label.TextProperty, "AddressDesc");
                // Arguments are left, right, top, bottom with exclusive ends: columns 0 up to 2
                // cover both columns, and rows 1 up to 2 cover row 1 only.
                grid.Children.Add(addressLabel, 0, 2, 1, 2);

                // This label has no text. Only its silver background shows, filling the 1-unit row
                // as a divider across both columns.
                grid.Children.Add(new Label
                {
                    BackgroundColor = Color.Silver,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    FontSize = Controls.Style.FontSize,
                }, 0, 2, 2, 3);
                return new ViewCell { View = grid };

            });
        }

        #endregion

        #endregion 
    }
}
