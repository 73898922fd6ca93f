/*
 * Shows a rebate product list whose loading and data are handled by NewRebateViewModel, which gets
 * this page, the navigation, the XAML-defined loadingBar, listView and shopView, plus the type and
 * id. Tap handlers open GoodDetailPage for the shopcard bound to the tapped BoxView.
 */
using com.norvirex.mall.Common;
using com.norvirex.mall.Model;
using com.norvirex.mall.ViewModels;
using com.norvirex.mall.Views.GoodDetail;
using Plugin.Settings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.GrabbuyAndRebate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("com.norvirex.mall\\com.norvirex.mall\\Views\\GrabbuyAndRebate\\NewRebatePage.xaml")]
    public partial class NewRebatePage : ContentPage
    {
        string type;
        int id;
        public NewRebatePage(string _type, int id)
        {
            this.type = _type;
            this.id = id;
            InitializeComponent();
            BindingContext = new NewRebateViewModel(this, Navigation, loadingBar, listView, type, shopView, id);
        }
        /// <summary>
        /// Without InitializeComponent, this constructor leaves the named controls unloaded and
        /// sets no view model.
        /// </summary>
        public NewRebatePage() 
        {
            
        }
        /// <summary>
        /// The sender must be a BoxView whose BindingContext is a shopcard; the two handlers are
        /// identical.
        /// </summary>
        async void TapGestureRecognizer_Tapped(Object sender, EventArgs e)
        {
            var view = sender as BoxView;
            shopcard pa = view.BindingContext as shopcard;
            await Navigation.PushAsync(new GoodDetailPage(pa));
        }
        async void TapGestureRecognizer_Tapped_1(Object sender, EventArgs e)
        {
            var view = sender as BoxView;
            shopcard pa = view.BindingContext as shopcard;
            await Navigation.PushAsync(new GoodDetailPage(pa));
        }
    }
}
