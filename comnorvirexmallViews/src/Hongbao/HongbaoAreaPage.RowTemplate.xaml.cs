/*
 * Builds the cell for one row of a two-column product list on the red-packet area page, with a
 * left tile and a right tile. Each call to LoadDataTemplate creates a fresh ViewCell and control
 * tree. Every control is bound by name to the row's binding context. The left tile reads
 * unsuffixed properties such as Name and OriginalImage, and the right tile reads the same names
 * ending in 1. Taps on either tile are passed to event handlers on the owning page, held in root,
 * which must be set before the template is loaded.
 */
namespace com.norvirex.mall.Views.Hongbao {
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using com.norvirex.mall.Controls;
public partial class HongbaoAreaPage : ContentPage {
private sealed partial class ProductRowTemplate {
public HongbaoAreaPage root;
/// <summary>
/// Builds one complete cell per call, so no controls are shared between rows; all data comes from
/// bindings resolved against the cell's BindingContext.
/// </summary>
internal object LoadDataTemplate() {
var cell = new Xamarin.Forms.ViewCell();
// The 20-unit bottom padding is the only vertical gap between consecutive rows, because Spacing is
// zero.
var container = new Xamarin.Forms.StackLayout {Spacing=0d,Padding=new Xamarin.Forms.Thickness(0d, 0d, 0d,20d)};

// Two Star columns split the row width equally, so a 360-wide row gives each tile 180 before
// padding.
var grid = new Xamarin.Forms.Grid {HorizontalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand,VerticalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand,Padding=new Xamarin.Forms.Thickness(0d, 0d, 0d,0d),ColumnDefinitions= {
new Xamarin.Forms.ColumnDefinition {Width=Xamarin.Forms.GridLength.Star},new Xamarin.Forms.ColumnDefinition {Width=Xamarin.Forms.GridLength.Star}}};
Xamarin.Forms.Grid.SetColumn(grid, 5);

// Left tile; the white background stands out against whatever the list shows behind the gaps
// between tiles and rows.
var leftItem = new Xamarin.Forms.StackLayout {BackgroundColor=Xamarin.Forms.Color.White};
Xamarin.Forms.Grid.SetRow(leftItem, 0);
Xamarin.Forms.Grid.SetColumn(leftItem, 0);
// State must be a bool (or convertible to one); a row holding only one product can set it to false
// to hide this tile while the right column keeps its width.
leftItem.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "State");
// Binding BindingContext to "." gives the tile the row object itself, so the tap handler can reach
// the product through the tapped element.
leftItem.SetBinding(Xamarin.Forms.BindableObject.BindingContextProperty, ".");
var leftTap = new Xamarin.Forms.TapGestureRecognizer {NumberOfTapsRequired=1};
// The left tile's tap goes to TapGestureRecognizer_r on the page; keep this pairing when changing
// handlers.
leftTap.Tapped += root.TapGestureRecognizer_r;
leftItem.GestureRecognizers.Add(leftTap);

// Padding of 10 on the outer side and 5 on the inner side, mirrored by the right tile, gives 10
// between the two tiles' contents and 10 at each screen edge.
var leftContent = new Xamarin.Forms.StackLayout {Spacing=5d,Padding=new Xamarin.Forms.Thickness(10d, 0d, 5d,0d)};

var leftImageGrid = new Xamarin.Forms.Grid();
// imageH drives both height and width, so the image area is always square; changing imageH resizes
// every tile in the row.
leftImageGrid.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty, "imageH");
leftImageGrid.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty, "imageH");
// Aspect.Fill stretches the picture to the square and can distort images that are not square.
var leftImage = new Xamarin.Forms.Image {Aspect=Xamarin.Forms.Aspect.Fill};
leftImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "OriginalImage");
leftImage.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty, "imageH");
leftImage.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty, "imageH");
Xamarin.Forms.Grid.SetRow(leftImage, 0);
Xamarin.Forms.Grid.SetColumn(leftImage, 0);
leftImageGrid.Children.Add(leftImage);
// The badge shares row and column 0 with the product image and is added after it, so it is drawn
// on top, 50x50 in the top-right corner.
var leftBadge = new Xamarin.Forms.Image {Source="icon_taobao1.png",HeightRequest=50d,WidthRequest=50d,Aspect=Xamarin.Forms.Aspect.Fill,HorizontalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,VerticalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand};
Xamarin.Forms.Grid.SetRow(leftBadge, 0);
Xamarin.Forms.Grid.SetColumn(leftBadge, 0);
leftImageGrid.Children.Add(leftBadge);
leftContent.Children.Add(leftImageGrid);

// Tail truncation with Lines set to 1 keeps long product names to a single line, which keeps both
// tiles the same height.
var leftName = new com.norvirex.mall.Controls.MultiLineLabel {TextColor=new Xamarin.Forms.Color(0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1d),LineBreakMode=Xamarin.Forms.LineBreakMode.TailTruncation,FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,VerticalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand};
leftName.SetBinding(Xamarin.Forms.Label.TextProperty, "Name");
leftName.SetValue(com.norvirex.mall.Controls.MultiLineLabel.LinesProperty, 1);
leftContent.Children.Add(leftName);

var leftPriceRow = new Xamarin.Forms.StackLayout {Orientation=Xamarin.Forms.StackOrientation.Horizontal,HorizontalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand};
var leftPrice = new Xamarin.Forms.Label {HorizontalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,HorizontalTextAlignment=Xamarin.Forms.TextAlignment.End,FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize,TextColor=new Xamarin.Forms.Color(0.7843137383460999, 0.1882352977991104, 0.08235294371843338, 1d)};
leftPrice.SetBinding(Xamarin.Forms.Label.TextProperty, "ShopPricemoneny");
leftPriceRow.Children.Add(leftPrice);

var leftHongbaoRow = new Xamarin.Forms.StackLayout {Orientation=Xamarin.Forms.StackOrientation.Horizontal,Padding=new Xamarin.Forms.Thickness(0d, 0d, 0d,0d),HorizontalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,Spacing=0d};
// Fixed caption shown directly before the bound Honbao amount; zero spacing keeps the two labels
// touching.
leftHongbaoRow.Children.Add(new Xamarin.Forms.Label {Text="红包抵",TextColor=new Xamarin.Forms.Color(0.9098039269447327, 0.14901961386203766, 0.30980393290519714, 1d),FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center});
var leftHongbao = new Xamarin.Forms.Label {TextColor=new Xamarin.Forms.Color(0.21176470816135406, 0.21176470816135406, 0.21176470816135406, 1d),VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize};
leftHongbao.SetBinding(Xamarin.Forms.Label.TextProperty, "Honbao");
leftHongbaoRow.Children.Add(leftHongbao);
leftPriceRow.Children.Add(leftHongbaoRow);
leftContent.Children.Add(leftPriceRow);
leftItem.Children.Add(leftContent);
grid.Children.Add(leftItem);

// Right tile, built the same way as the left one but bound to the 1-suffixed properties; edits to
// one tile usually need mirroring here.
var rightItem = new Xamarin.Forms.StackLayout {BackgroundColor=Xamarin.Forms.Color.White};
Xamarin.Forms.Grid.SetRow(rightItem, 0);
Xamarin.Forms.Grid.SetColumn(rightItem, 1);
// Controls the right tile's visibility, typically false on a final row with an odd item count, by
// the same rule as State.
rightItem.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "State1");
rightItem.SetBinding(Xamarin.Forms.BindableObject.BindingContextProperty, ".");
var rightTap = new Xamarin.Forms.TapGestureRecognizer {NumberOfTapsRequired=1};
// The right tile's tap goes to TapGestureRecognizer_l, the opposite pairing from the left tile.
rightTap.Tapped += root.TapGestureRecognizer_l;
rightItem.GestureRecognizers.Add(rightTap);

// Padding mirrors the left tile: 5 on the inner side and 10 on the outer side.
var rightContent = new Xamarin.Forms.StackLayout {Spacing=5d,Padding=new Xamarin.Forms.Thickness(5d, 0d, 10d,0d)};

var rightImageGrid = new Xamarin.Forms.Grid();
rightImageGrid.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty, "imageH");
rightImageGrid.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty, "imageH");
var rightImage = new Xamarin.Forms.Image {Aspect=Xamarin.Forms.Aspect.Fill};
rightImage.SetBinding(Xamarin.Forms.Image.SourceProperty, "OriginalImage1");
rightImage.SetBinding(Xamarin.Forms.VisualElement.HeightRequestProperty, "imageH");
rightImage.SetBinding(Xamarin.Forms.VisualElement.WidthRequestProperty, "imageH");
Xamarin.Forms.Grid.SetRow(rightImage, 0);
Xamarin.Forms.Grid.SetColumn(rightImage, 0);
rightImageGrid.Children.Add(rightImage);
var rightBadge = new Xamarin.Forms.Image {Source="icon_taobao1.png",HeightRequest=50d,WidthRequest=50d,Aspect=Xamarin.Forms.Aspect.Fill,HorizontalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,VerticalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand};
Xamarin.Forms.Grid.SetRow(rightBadge, 0);
Xamarin.Forms.Grid.SetColumn(rightBadge, 0);
rightImageGrid.Children.Add(rightBadge);
rightContent.Children.Add(rightImageGrid);

var rightName = new com.norvirex.mall.Controls.MultiLineLabel {TextColor=new Xamarin.Forms.Color(0.4000000059604645, 0.4000000059604645, 0.4000000059604645, 1d),LineBreakMode=Xamarin.Forms.LineBreakMode.TailTruncation,FontSize=com.norvirex.mall.Controls.Style.TwoFontSize,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,VerticalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand};
rightName.SetBinding(Xamarin.Forms.Label.TextProperty, "Name1");
rightName.SetValue(com.norvirex.mall.Controls.MultiLineLabel.LinesProperty, 1);
rightContent.Children.Add(rightName);

var rightPriceRow = new Xamarin.Forms.StackLayout {Orientation=Xamarin.Forms.StackOrientation.Horizontal,HorizontalOptions=Xamarin.Forms.LayoutOptions.FillAndExpand};
var rightPrice = new Xamarin.Forms.Label {HorizontalOptions=Xamarin.Forms.LayoutOptions.StartAndExpand,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,HorizontalTextAlignment=Xamarin.Forms.TextAlignment.End,FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize,TextColor=new Xamarin.Forms.Color(0.7843137383460999, 0.1882352977991104, 0.08235294371843338, 1d)};
rightPrice.SetBinding(Xamarin.Forms.Label.TextProperty, "ShopPricemoneny1");
rightPriceRow.Children.Add(rightPrice);

var rightHongbaoRow = new Xamarin.Forms.StackLayout {Orientation=Xamarin.Forms.StackOrientation.Horizontal,Padding=new Xamarin.Forms.Thickness(0d, 0d, 0d,0d),HorizontalOptions=Xamarin.Forms.LayoutOptions.EndAndExpand,Spacing=0d};
rightHongbaoRow.Children.Add(new Xamarin.Forms.Label {Text="红包抵",TextColor=new Xamarin.Forms.Color(0.9098039269447327, 0.14901961386203766, 0.30980393290519714, 1d),FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize,VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center});
var rightHongbao = new Xamarin.Forms.Label {TextColor=new Xamarin.Forms.Color(0.21176470816135406, 0.21176470816135406, 0.21176470816135406, 1d),VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,FontSize=com.norvirex.mall.Controls.Style.DistributionFontSize};
rightHongbao.SetBinding(Xamarin.Forms.Label.TextProperty, "Honbao1");
rightHongbaoRow.Children.Add(rightHongbao);
rightPriceRow.Children.Add(rightHongbaoRow);
rightContent.Children.Add(rightPriceRow);
rightItem.Children.Add(rightContent);
grid.Children.Add(rightItem);

container.Children.Add(grid);
// The stack with its bottom padding becomes the cell's root view, so the padding counts toward the
// row height the list measures.
cell.View = container;
return cell;
}
}
}
}
