/*
 * Page that only builds its XAML-defined content and adds no behaviour of its own.
 */
using Xamarin.Forms;
using com.norvirex.mall.Views;
using com.norvirex.mall.Services;
using com.norvirex.mall.Models;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Helpers;

namespace com.norvirex.mall
{
    public partial class SuperiorPage : ContentPage
    {
        public SuperiorPage()
        {
            InitializeComponent();
        }
    }
}
