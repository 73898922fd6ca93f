/*
 * Builds, in code, the list cell for the hongbao product page, with two product cards side by side
 * in one row. LoadDataTemplate creates a ViewCell whose single grid holds a left card and a right
 * card with the same layout. The left card binds to unsuffixed row properties such as Name and
 * OriginalImage, and the right card binds to the same names ending in "1". Each card's visibility
 * comes from its own flag, so a row can show just one card. Taps on either card are sent to
 * handlers on the owning HongbaoCenter page, which is held in the root field and must be set
 * before the template is loaded.
 */
using Xamarin.Forms;

using com.norvirex.mall.Controls;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongbaoCenter : ContentPage
    {
        private sealed partial class ProductRowTemplate
        {
            /// <summary>
            /// Page that receives the card taps. It has to be assigned before LoadDataTemplate
            /// runs, because building a delegate from a method group on a null instance throws
            /// NullReferenceException.
            /// </summary>
            public HongbaoCenter root;

            /// <summary>
            /// Creates a new cell tree each time it is called. Every control inside reads its
            /// values through bindings on the row object, so one template can serve every row of
            /// the list.
            /// </summary>
            internal object LoadDataTemplate ()
            {
                var cell = new ViewCell ();

                var rootLayout = new StackLayout ();
                // Zero spacing and a 20-unit bottom padding put a fixed gap under each row, so
                // consecutive rows are separated by 20 units.
                rootLayout.SetValue (StackLayout.SpacingProperty, 0.0);
                rootLayout.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0, 0, 0, 20));

                var grid = new Grid ();
                grid.SetValue (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                grid.SetValue (View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                grid.SetValue (Grid.ColumnProperty, 5);
                grid.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0, 0, 0, 0));

                var leftColumn = new ColumnDefinition ();
                // Both columns use "*" and so get equal star shares: each card takes half of the
                // row's width whatever its contents.
                leftColumn.SetValue (ColumnDefinition.WidthProperty, new GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
                grid.ColumnDefinitions.Add (leftColumn);
                var rightColumn = new ColumnDefinition ();
                rightColumn.SetValue (ColumnDefinition.WidthProperty, new GridLengthTypeConverter ().ConvertFromInvariantString ("*"));
                grid.ColumnDefinitions.Add (rightColumn);

                // left item
                var leftItem = new StackLayout ();
                // The white card background stands out against the page behind it, including the
                // 20-unit gap under each row.
                leftItem.SetValue (VisualElement.BackgroundColorProperty, Color.White);
                leftItem.SetValue (Grid.RowProperty, 0);
                leftItem.SetValue (Grid.ColumnProperty, 0);
                // The card is hidden when the row's State flag is false, which lets a row show
                // only the right card.
                leftItem.SetBinding (VisualElement.IsVisibleProperty, new Binding ("State"));
                // Binds the card's BindingContext to the row object itself, so the tap handler can
                // read the tapped row from the sender's BindingContext.
                leftItem.SetBinding (BindableObject.BindingContextProperty, new Binding ("."));

                var leftTap = new TapGestureRecognizer ();
                // A tap on the left card calls TapGestureRecognizer_r, while the right card uses
                // TapGestureRecognizer_l. Keep this pairing if either handler changes.
                leftTap.Tapped += root.TapGestureRecognizer_r;
                leftTap.SetValue (TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
                leftItem.GestureRecognizers.Add (leftTap);

                var leftContent = new StackLayout ();
                leftContent.SetValue (StackLayout.SpacingProperty, 5.0);
                // The left card has 10 units of padding on the left and 5 on the right, and the
                // right card mirrors this. Both outer edges get 10, and the middle gap totals 5 +
                // 5 = 10.
                leftContent.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (10, 0, 5, 0));

                var leftImageGrid = new Grid ();
                // Height and width both bind to imageH, which keeps the image area square. An
                // imageH of 160, for example, gives a 160 × 160 cell.
                leftImageGrid.SetBinding (VisualElement.HeightRequestProperty, new Binding ("imageH"));
                leftImageGrid.SetBinding (VisualElement.WidthRequestProperty, new Binding ("imageH"));

                var leftImage = new Image ();
                leftImage.SetBinding (Image.SourceProperty, new Binding ("OriginalImage"));
                leftImage.SetBinding (VisualElement.HeightRequestProperty, new Binding ("imageH"));
                leftImage.SetBinding (VisualElement.WidthRequestProperty, new Binding ("imageH"));
                // Aspect.Fill stretches the picture to the square exactly, without cropping or
                // letterboxing.
                leftImage.SetValue (Image.AspectProperty, Aspect.Fill);
                leftImage.SetValue (Grid.RowProperty, 0);
                leftImage.SetValue (Grid.ColumnProperty, 0);
                leftImageGrid.Children.Add (leftImage);

                // The 50 × 50 badge sits in the same grid cell as the product image, so it is
                // drawn on top of it. The End and Start options pin it to the image's top-right
                // corner.
                var leftBadge = new Image ();
                leftBadge.SetValue (Image.SourceProperty, new ImageSourceConverter ().ConvertFromInvariantString ("icon_taobao1.png"));
                leftBadge.SetValue (VisualElement.HeightRequestProperty, 50.0);
                leftBadge.SetValue (VisualElement.WidthRequestProperty, 50.0);
                leftBadge.SetValue (Image.AspectProperty, Aspect.Fill);
                leftBadge.SetValue (View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                leftBadge.SetValue (View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                leftBadge.SetValue (Grid.RowProperty, 0);
                leftBadge.SetValue (Grid.ColumnProperty, 0);
                leftImageGrid.Children.Add (leftBadge);
                leftContent.Children.Add (leftImageGrid);

                // The product name comes from Name and is shown on one line, with TailTruncation
                // cutting off text that does not fit.
                var leftName = new MultiLineLabel ();
                leftName.SetBinding (Label.TextProperty, new Binding ("Name"));
                leftName.SetValue (Label.TextColorProperty, new Color (0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1.0));
                leftName.SetValue (Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                leftName.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.TwoFontSize);
                leftName.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                leftName.SetValue (View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                // LinesProperty is set to 1 on the MultiLineLabel together with the tail
                // truncation above.
                leftName.SetValue (MultiLineLabel.LinesProperty, 1);
                leftContent.Children.Add (leftName);

                // Horizontal row: the price is placed at the start and the hongbao group at the
                // end. Because of the two expand options, the space between them grows with the
                // card's width.
                var leftPriceRow = new StackLayout ();
                leftPriceRow.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
                leftPriceRow.SetValue (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);

                var leftPrice = new Label ();
                // Shows the bound ShopPricemoneny value as given. No formatting or converter is
                // applied here.
                leftPrice.SetBinding (Label.TextProperty, new Binding ("ShopPricemoneny"));
                leftPrice.SetValue (View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                leftPrice.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                leftPrice.SetValue (Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                leftPrice.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                leftPrice.SetValue (Label.TextColorProperty, new Color (0.7843137383460999, 0.1882352977991104, 0.08235294371843338, 1.0));
                leftPriceRow.Children.Add (leftPrice);

                var leftHongbaoRow = new StackLayout ();
                leftHongbaoRow.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
                leftHongbaoRow.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0, 0, 0, 0));
                // EndAndExpand pushes the caption and amount to the right edge of the price row.
                leftHongbaoRow.SetValue (View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                // Zero spacing joins the fixed caption and the bound amount into one run of text.
                leftHongbaoRow.SetValue (StackLayout.SpacingProperty, 0.0);

                var leftHongbaoCaption = new Label ();
                // Fixed caption in a highlight colour, placed before the bound Honbao value.
                leftHongbaoCaption.SetValue (Label.TextProperty, "红包抵");
                leftHongbaoCaption.SetValue (Label.TextColorProperty, new Color (0.9098039269447327, 0.14901961386203766, 0.30980393290519714, 1.0));
                leftHongbaoCaption.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                leftHongbaoCaption.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                leftHongbaoRow.Children.Add (leftHongbaoCaption);

                var leftHongbao = new Label ();
                // The amount shown after the caption is bound to Honbao.
                leftHongbao.SetBinding (Label.TextProperty, new Binding ("Honbao"));
                leftHongbao.SetValue (Label.TextColorProperty, new Color (0.21176470816135406, 0.21176470816135406, 0.21176470816135406, 1.0));
                leftHongbao.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                leftHongbao.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                leftHongbaoRow.Children.Add (leftHongbao);

                leftPriceRow.Children.Add (leftHongbaoRow);
                leftContent.Children.Add (leftPriceRow);
                leftItem.Children.Add (leftContent);
                // The left card carries no column setting of its own beyond Grid.ColumnProperty 0
                // set earlier, which keeps it in the first column.
                grid.Children.Add (leftItem);

                // right item
                var rightItem = new StackLayout ();
                rightItem.SetValue (VisualElement.BackgroundColorProperty, Color.White);
                rightItem.SetValue (Grid.RowProperty, 0);
                // Column 1 places this card in the second star column, the right half of the row.
                rightItem.SetValue (Grid.ColumnProperty, 1);
                // State1 controls this card's visibility, independently of State for the left
                // card.
                rightItem.SetBinding (VisualElement.IsVisibleProperty, new Binding ("State1"));
                // Gives the card the same row object as its BindingContext, so the handler reads
                // the same object for either card.
                rightItem.SetBinding (BindableObject.BindingContextProperty, new Binding ("."));

                var rightTap = new TapGestureRecognizer ();
                // A tap on the right card calls TapGestureRecognizer_l.
                rightTap.Tapped += root.TapGestureRecognizer_l;
                rightTap.SetValue (TapGestureRecognizer.NumberOfTapsRequiredProperty, 1);
                rightItem.GestureRecognizers.Add (rightTap);

                var rightContent = new StackLayout ();
                rightContent.SetValue (StackLayout.SpacingProperty, 5.0);
                // Padding mirrors the left card: 5 on the inner edge and 10 on the outer edge.
                rightContent.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (5, 0, 10, 0));

                var rightImageGrid = new Grid ();
                rightImageGrid.SetBinding (VisualElement.HeightRequestProperty, new Binding ("imageH"));
                rightImageGrid.SetBinding (VisualElement.WidthRequestProperty, new Binding ("imageH"));

                var rightImage = new Image ();
                // OriginalImage1 supplies the right product's picture. The size binding stays the
                // shared imageH, so both cards' images are the same size.
                rightImage.SetBinding (Image.SourceProperty, new Binding ("OriginalImage1"));
                rightImage.SetBinding (VisualElement.HeightRequestProperty, new Binding ("imageH"));
                rightImage.SetBinding (VisualElement.WidthRequestProperty, new Binding ("imageH"));
                rightImage.SetValue (Image.AspectProperty, Aspect.Fill);
                rightImage.SetValue (Grid.RowProperty, 0);
                rightImage.SetValue (Grid.ColumnProperty, 0);
                rightImageGrid.Children.Add (rightImage);

                // The right card gets the same corner badge overlay as the left one.
                var rightBadge = new Image ();
                rightBadge.SetValue (Image.SourceProperty, new ImageSourceConverter ().ConvertFromInvariantString ("icon_taobao1.png"));
                rightBadge.SetValue (VisualElement.HeightRequestProperty, 50.0);
                rightBadge.SetValue (VisualElement.WidthRequestProperty, 50.0);
                rightBadge.SetValue (Image.AspectProperty, Aspect.Fill);
                rightBadge.SetValue (View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                rightBadge.SetValue (View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                rightBadge.SetValue (Grid.RowProperty, 0);
                rightBadge.SetValue (Grid.ColumnProperty, 0);
                rightImageGrid.Children.Add (rightBadge);
                rightContent.Children.Add (rightImageGrid);

                var rightName = new MultiLineLabel ();
                // Name1 gives the right product's name, cut to one line in the same way as the
                // left card.
                rightName.SetBinding (Label.TextProperty, new Binding ("Name1"));
                rightName.SetValue (Label.TextColorProperty, new Color (0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1.0));
                rightName.SetValue (Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                rightName.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.TwoFontSize);
                rightName.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                rightName.SetValue (View.VerticalOptionsProperty, LayoutOptions.StartAndExpand);
                rightName.SetValue (MultiLineLabel.LinesProperty, 1);
                rightContent.Children.Add (rightName);

                var rightPriceRow = new StackLayout ();
                rightPriceRow.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
                rightPriceRow.SetValue (View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);

                var rightPrice = new Label ();
                // ShopPricemoneny1 supplies the right product's price text.
                rightPrice.SetBinding (Label.TextProperty, new Binding ("ShopPricemoneny1"));
                rightPrice.SetValue (View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
                rightPrice.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                rightPrice.SetValue (Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                rightPrice.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                rightPrice.SetValue (Label.TextColorProperty, new Color (0.7843137383460999, 0.1882352977991104, 0.08235294371843338, 1.0));
                rightPriceRow.Children.Add (rightPrice);

                var rightHongbaoRow = new StackLayout ();
                rightHongbaoRow.SetValue (StackLayout.OrientationProperty, StackOrientation.Horizontal);
                rightHongbaoRow.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0, 0, 0, 0));
                rightHongbaoRow.SetValue (View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
                rightHongbaoRow.SetValue (StackLayout.SpacingProperty, 0.0);

                var rightHongbaoCaption = new Label ();
                rightHongbaoCaption.SetValue (Label.TextProperty, "红包抵");
                rightHongbaoCaption.SetValue (Label.TextColorProperty, new Color (0.9098039269447327, 0.14901961386203766, 0.30980393290519714, 1.0));
                rightHongbaoCaption.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                rightHongbaoCaption.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                rightHongbaoRow.Children.Add (rightHongbaoCaption);

                var rightHongbao = new Label ();
                // Honbao1 supplies the right card's hongbao amount.
                rightHongbao.SetBinding (Label.TextProperty, new Binding ("Honbao1"));
                rightHongbao.SetValue (Label.TextColorProperty, new Color (0.21176470816135406, 0.21176470816135406, 0.21176470816135406, 1.0));
                rightHongbao.SetValue (Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                rightHongbao.SetValue (Label.FontSizeProperty, com.norvirex.mall.Controls.Style.DistributionFontSize);
                rightHongbaoRow.Children.Add (rightHongbao);

                rightPriceRow.Children.Add (rightHongbaoRow);
                rightContent.Children.Add (rightPriceRow);
                rightItem.Children.Add (rightContent);
                grid.Children.Add (rightItem);

                rootLayout.Children.Add (grid);
                // The StackLayout wrapper is the cell's only view. It holds the row's bottom
                // padding, while the grid inside holds the two cards.
                cell.View = rootLayout;
                return cell;
            }
        }
    }
}
