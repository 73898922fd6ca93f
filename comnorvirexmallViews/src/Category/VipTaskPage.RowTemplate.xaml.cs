// The row builder that VipTaskPage.Layout calls: CreateItemCell builds in code the row of VipTaskPage.xaml, which is not compiled.
using Xamarin.Forms;
using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.Category
{
    public partial class VipTaskPage : ContentPage
    {
        /// <summary>
        /// One list row: two product halves side by side, as laid out in VipTaskPage.xaml. The left
        /// half binds the plain property names and opens through TapGestureRecognizer_Tapped; the
        /// right half binds the names ending in 1 and opens through TapGestureRecognizer_Tapped_1.
        /// </summary>
        private object CreateItemCell()
        {
            // Two equal star columns give each half exactly half the row width; the bottom padding
            // of 15 puts space between rows.
            Grid root = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 15),
                ColumnDefinitions = {
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star),},
                }
            };
            // The left half pads 10 at the outer edge and 5 toward the middle, and the right half
            // mirrors that, so there are 10 units at each screen edge and 5 + 5 = 10 between the
            // halves.
            root.Children.Add(CreateItemHalf("", new Thickness(10, 0, 5, 0), TapGestureRecognizer_Tapped), 0, 0);
            root.Children.Add(CreateItemHalf("1", new Thickness(5, 0, 10, 0), TapGestureRecognizer_Tapped_1), 1, 0);
            // The cell is returned as object although it is a ViewCell, so the caller receives it
            // as object.
            return new ViewCell { View = root };
        }

        /// <summary>
        /// The suffix is appended to every bound name except imageH, which both halves share, so a
        /// row object needs for example Name and Name1 but only one imageH.
        /// </summary>
        private StackLayout CreateItemHalf(string suffix, Thickness padding, System.EventHandler tapped)
        {
            Image image = new Image { Aspect = Aspect.Fill };
            image.SetBinding(Image.SourceProperty, "OriginalImage" + suffix);
            // Height and width both bind imageH, so the picture is a square and Aspect.Fill
            // stretches the image to fill that square whatever its own proportions.
            image.SetBinding(VisualElement.HeightRequestProperty, "imageH");
            image.SetBinding(VisualElement.WidthRequestProperty, "imageH");
            // Both images sit in the grid's single cell, so the 50 by 50 badge is drawn over the
            // product picture in its top-right corner.
            Grid imageGrid = new Grid
            {
                Children = {
                    image,
                    new Image{ Source="icon_taobao1.png",HeightRequest=50,WidthRequest=50,HorizontalOptions=LayoutOptions.EndAndExpand,VerticalOptions=LayoutOptions.StartAndExpand,Aspect=Aspect.Fill },
                }
            };
            // The grid is sized to the same imageH square as the picture, which keeps the badge on
            // the picture's corner and not at the edge of a wider half.
            imageGrid.SetBinding(VisualElement.HeightRequestProperty, "imageH");
            imageGrid.SetBinding(VisualElement.WidthRequestProperty, "imageH");

            // One line with TailTruncation cuts a long name to a single line that ends in an
            // ellipsis.
            MultiLineLabel name = new MultiLineLabel
            {
                TextColor = Color.FromHex("#666666"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = com.norvirex.mall.Controls.Style.TwoFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Lines = 1
            };
            name.SetBinding(Label.TextProperty, "Name" + suffix);

            Label price = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = com.norvirex.mall.Controls.Style.DistributionFontSize,
                TextColor = Color.FromHex("#C83015"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            // Red price text, kept in its own horizontal StackLayout and pushed toward the bottom
            // of the half by EndAndExpand.
            price.SetBinding(Label.TextProperty, "ShopPricemoneny" + suffix);

            StackLayout half = new StackLayout
            {
                BackgroundColor = Color.White,
                Children = {
                    new StackLayout{ Padding=padding,Spacing=5,
                        Children={
                            imageGrid,
                            name,
                            new StackLayout{ Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.FillAndExpand,Children={ price } },
                        }
                    },
                }
            };
            // When the bound State value is false the half is hidden, but its star column keeps
            // its width, so a row with State1 false shows only its left half.
            half.SetBinding(VisualElement.IsVisibleProperty, "State" + suffix);
            // Each half gets its own recognizer wired to the handler that was passed in, so the
            // left and right halves of one row open through different handlers.
            TapGestureRecognizer tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            half.GestureRecognizers.Add(tap);
            return half;
        }
    }
}
