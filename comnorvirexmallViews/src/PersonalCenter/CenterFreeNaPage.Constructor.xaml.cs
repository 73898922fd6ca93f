/*
 * Constructs a Xamarin.Forms page whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CenterFreeNaPage : ContentPage
	{
		public CenterFreeNaPage ()
		{
			InitializeComponent ();
		}
	}
}
