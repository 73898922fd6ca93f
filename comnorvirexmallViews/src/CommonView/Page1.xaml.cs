/*
 * Shows a web view whose size and source are both set whenever urls is assigned.
 */
using com.norvirex.mall.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.CommonView
{
    public partial class Page1 : ContentView
    {
        public string _urls;
        public int index = 0;
        public string urls
        {
            get
            {
                // The getter returns an empty string instead of null.
                if (string.IsNullOrEmpty(_urls))
                {
                    _urls = string.Empty;
                }
                return _urls;
            }
            set
            {
                _urls = value;
                // Set index before urls: for example, ScreenWidth 360 and index 2 give a height of
                // 599.76, while index 0 gives height 0.
                Web_Detils.WidthRequest = App.ScreenWidth;
                Web_Detils.HeightRequest = App.ScreenWidth * 0.833 * index;

                Web_Detils.Source = _urls;
            }
        }
        public Page1()
        {
            InitializeComponent();
        }
    }
}
