/*
 * Builds the row template for a list of members. Each row shows a round photo with a grade badge
 * on its top-right corner, then the login ID and a time string, all bound to the item's Photo,
 * Grade, MemLoginID and TimeString properties.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Profit
{
	public partial class ProfitPage : ContentPage
	{
		private DataTemplate CreateVipItemTemplate()
		{
			// The factory runs once for each cell the list creates, so no view instance is shared
			// between rows.
			return new DataTemplate(() =>
			{
				var photo = new Image
				{
					Aspect = Aspect.AspectFill,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					HeightRequest = 50d,
					WidthRequest = 50d
				};
				photo.SetBinding(Image.SourceProperty, new Binding("Photo"));

				// A radius of 25 is half of the 50-unit photo size.
				var photoBox = new CircleBox
				{
					Radius = 25d,
					BackgroundColor = Color.Transparent,
					Content = photo
				};
				Grid.SetRow(photoBox, 0);
				Grid.SetColumn(photoBox, 0);

				var grade = new Image
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					HeightRequest = 20d,
					WidthRequest = 30d
				};
				grade.SetBinding(Image.SourceProperty, new Binding("Grade"));
				// Both images sit in the same single grid cell, so the badge overlays the photo.
				// End and Start options push it to the top-right.
				Grid.SetRow(grade, 0);
				Grid.SetColumn(grade, 0);

				var photoGrid = new Grid
				{
					HeightRequest = 50d,
					WidthRequest = 50d
				};
				photoGrid.Children.Add(photoBox);
				// Added after the photo, so it draws on top of it.
				photoGrid.Children.Add(grade);

				// This label takes the leftover width. Tail truncation shortens a long ID instead
				// of squeezing the fixed 100-unit time label.
				var loginId = new Label
				{
					FontSize = 12d,
					LineBreakMode = LineBreakMode.TailTruncation,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromRgb(150, 150, 150)
				};
				loginId.SetBinding(Label.TextProperty, new Binding("MemLoginID"));

				var time = new Label
				{
					FontSize = 12d,
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 100d,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.FromRgb(150, 150, 150)
				};
				time.SetBinding(Label.TextProperty, new Binding("TimeString"));

				var row = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 10d,
					Padding = new Thickness(0d, 5d, 0d, 5d)
				};
				row.Children.Add(photoGrid);
				row.Children.Add(loginId);
				row.Children.Add(time);

				return new ViewCell { View = row };
			});
		}
	}
}
