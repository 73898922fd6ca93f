/*
 * Builds the personal-center page: the constructor colors the feedback button, keeps the global
 * navigation helper, requests area sale remark data for the logged-in member and area scheme code,
 * and shows an image depending on a global check. GoTo routes menu choices by index and sends
 * guests to a modal login first. The button and tap handlers push the feedback and settings pages
 * through the same helper. LoadItemTemplate builds a list row bound to an item's Photo,
 * Memloginid, UserType, color and TimeString.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Tools;
using com.norvirex.mall.Views.AttractShops;
using com.norvirex.mall.Views.Home;
using com.norvirex.mall.Views.MemberCoupon;
using com.norvirex.mall.Views.MyCoupon;
using com.norvirex.mall.Views.Mytreasure;
using com.norvirex.mall.Views.Personal;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CenterFreeNaPage : ContentPage

	{
		/// <summary>
		/// Shared helper from XFGloble.GetInstance; GoTo and both handlers push pages through it,
		/// so it must be set before any of them runs.
		/// </summary>
		XFGloble _gloable;

		GetAreaSaleRemarkService arearemark;

		public CenterFreeNaPage()
		{
			InitializeComponent();

            BtnSendSMS.BackgroundColor = Color.FromHex(Common.GlobalColor);

            _gloable = XFGloble.GetInstance();

            arearemark = new GetAreaSaleRemarkService();
			// A missing login entity or a failing remark request is caught here, so the page still
			// finishes constructing.
			try
			{
                string memloginid =XFGloble.memLoginEntity.Memloginid;
				 string schemeJN =Settings.GeneralSettings.AreaSchemeCode;
                arearemark.AreaSaleRemarkData(schemeJN,memloginid);
            }
			catch (Exception e)
			{
              new Exception("2" + e);
            }
            // The image shows only when IsMetaphysics returns false.
            ImgEjianjie.IsVisible = !XFGloble.IsMetaphysics();
        }



        private async void GoTo(int i)
		{


            // Guests get the login page with the "center" argument and return, so no menu case
            // runs until they log in.
            if (!XFGloble.IsLogin())
            {

                  await Navigation.PushModalAsync(new MainLogin("center"));
              return;
            }


            switch (i)
            {

                case 0:
                    _gloable.PushPageAsync(new MyTreasurePage { });

                    break;

                case 1:
                    // Unlike case 0, this push passes false as the second argument.
                    _gloable.PushPageAsync(new UserAttractShopPage(), false);
                    break;

                case 2:

                    break;

                // This page does not navigate here; whatever subscribes to "MoveToLocation" on the
                // App handles the move.
                case 3:

                    MessagingCenter.Send((App)App.Current, "MoveToLocation");
                    break;

                case 4:

                    var receiverAddress = new ReceiverAddressPage();
                    // This push goes straight to the detail navigation, which needs the main page
                    // to be a MasterDetailPage.
                    await (App.Current.MainPage as MasterDetailPage).Detail.Navigation.PushAsync(
                        receiverAddress, true);

                    // IsPush is set only after the push has completed.
                    receiverAddress.IsPush = true;

                    break;

                default:
                    break;
            }
        }




        private async void BtnSendSMS_Clicked(object sender, EventArgs e)
        {
            _gloable.PushPageAsync(new AdviceFeedbackPage());
        }

        private async void TapAdd_Tapped(object sender, EventArgs e)
        {
            _gloable.PushPageAsync(new AppSetPage());
        }

        /// <summary>
        /// Builds the cell in code; every visible field comes from a binding, so the item type must
        /// expose these property names.
        /// </summary>
        private ViewCell LoadItemTemplate()
        {
            var grayText = Color.FromRgb(150, 150, 150);

            var photo = new Image
            {
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 50,
                WidthRequest = 50
            };
            photo.SetBinding(Image.SourceProperty, "Photo");

            var photoCircle = new AsNum.XFControls.CircleBox
            {
                BackgroundColor = Color.Transparent,
                Content = photo
            };
            // Radius 60 on a 50 by 50 image.
            photoCircle.SetValue(AsNum.XFControls.CircleBox.RadiusProperty, 60d);

            var photoPanel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(photoPanel, 2);
            photoPanel.Children.Add(photoCircle);

            var loginIdLabel = new Label
            {
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = grayText
            };
            loginIdLabel.SetBinding(Label.TextProperty, "Memloginid");

            var userTypeLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center
            };
            userTypeLabel.SetBinding(Label.TextProperty, "UserType");
            // The text color binds to a property named "color" in lower case, so each item picks
            // the color of its own user type.
            userTypeLabel.SetBinding(Label.TextColorProperty, "color");

            var timeLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = grayText
            };
            timeLabel.SetBinding(Label.TextProperty, "TimeString");

            // Row order is photo, login id, user type, time; the login id expands and truncates at
            // the tail, while the last two labels keep a 100 wide slot at the end.
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 8, 10, 8)
            };
            row.Children.Add(photoPanel);
            row.Children.Add(loginIdLabel);
            row.Children.Add(userTypeLabel);
            row.Children.Add(timeLabel);

            var container = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            container.Children.Add(row);

            // The row sits in a container with zero spacing.
            return new ViewCell { View = container };
        }
    }
}
