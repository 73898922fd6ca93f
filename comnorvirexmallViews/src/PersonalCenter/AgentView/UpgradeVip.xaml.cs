/*
 * Page shell with no logic of its own; its XAML is compiled ahead of time through XamlCompilation.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter.AgentView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeVip : ContentPage
    {
        public UpgradeVip()
        {
            InitializeComponent();
        }
    }
}
