/*
 * Xamarin.Forms content page with compiled XAML; its constructor only loads the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Category
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VipTaskPage : ContentPage
	{
		public VipTaskPage()
		{
			// Named XAML elements are assigned here, so they're null before this call.
			InitializeComponent ();
		}
	}
}
