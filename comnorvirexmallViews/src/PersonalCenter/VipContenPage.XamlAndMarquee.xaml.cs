/*
 * Builds the page's view tree from its XAML and stores each named element in a field so the rest
 * of the partial class can reach it. `__InitComponentRuntime` must run before any of those fields
 * are read, because each lookup only succeeds once the XAML has been loaded and its names
 * registered on the page. The lookups can run in any order among themselves, since each depends
 * only on the loaded tree. `CreateMarqueeItemTemplate` is a separate static factory that needs no
 * page state and produces a template whose generated label shows the bound item itself.
 */
using com.norvirex.mall.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    public partial class VipContenPage : ContentPage
    {
        /// <summary>
        /// Loads the page's XAML and then resolves every `x:Name` into its field. If the load is
        /// skipped or fails, the fields assigned below stay unset.
        /// </summary>
        void __InitComponentRuntime()
        {
            // Must come first, because it creates the child elements and the name scope that every
            // `FindByName` call below searches.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(VipContenPage));
            // Each lookup is keyed by the exact string in the markup, and the type argument sets
            // what the field holds. A name that is renamed in XAML but not here leaves the
            // matching field without its element.
            img_Close = this.FindByName<com.norvirex.mall.Controls.FontIcon>("img_Close");
            lbl_Title = this.FindByName<global::Xamarin.Forms.Label>("lbl_Title");
            lbl_fengxian = this.FindByName<com.norvirex.mall.Controls.FontIcon>("lbl_fengxian");
            Scro_vip = this.FindByName<global::Xamarin.Forms.ScrollView>("Scro_vip");
            Stack_islogin = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_islogin");
            lbl_username = this.FindByName<global::Xamarin.Forms.Label>("lbl_username");
            lbl_usertext = this.FindByName<global::Xamarin.Forms.Label>("lbl_usertext");
            lbl_momeny = this.FindByName<global::Xamarin.Forms.Label>("lbl_momeny");
            img_cal = this.FindByName<com.norvirex.mall.Controls.FontIcon>("img_cal");
            Stack_IsNologin = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_IsNologin");
            // The type argument here is a `StackLayout` despite the `lbl_` prefix. The element is
            // declared in markup as a layout container, and code using this field gets layout
            // members, not label members.
            lbl_login = this.FindByName<global::Xamarin.Forms.StackLayout>("lbl_login");
            // Elements from the `AsNum.XFControls` library are resolved the same way as built-in
            // ones. Their markup namespace has to map to this assembly type for the lookup to
            // return the right control.
            xf_Bro = this.FindByName<global::AsNum.XFControls.Border>("xf_Bro");
            xf_touxiang = this.FindByName<global::AsNum.XFControls.CircleBox>("xf_touxiang");
            img_touxiang = this.FindByName<global::Xamarin.Forms.Image>("img_touxiang");
            lbl_Name = this.FindByName<global::Xamarin.Forms.Label>("lbl_Name");
            lbl_QZQ = this.FindByName<global::Xamarin.Forms.Label>("lbl_QZQ");
            Stack_gouwuicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_gouwuicon");
            Stack_tuijianicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_tuijianicon");
            Stack_yunfeiicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_yunfeiicon");
            Stack_youhuiicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_youhuiicon");
            Stack_youhuitong = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_youhuitong");
            Stack_dingzhiicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_dingzhiicon");
            Stack_guoneiyouicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_guoneiyouicon");
            Stack_guojiyouicon = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_guojiyouicon");
            img_500 = this.FindByName<global::Xamarin.Forms.Image>("img_500");
            Frame_gouwu = this.FindByName<global::Xamarin.Forms.Frame>("Frame_gouwu");
            // Resolves the marquee control declared in XAML. Its item presentation is not set
            // here; a template such as the one built by `CreateMarqueeItemTemplate` has to be
            // assigned separately to affect it.
            marquee = this.FindByName<global::AsNum.XFControls.Marquee>("marquee");
            lbl_1 = this.FindByName<global::Xamarin.Forms.Label>("lbl_1");
            lbl_shop1 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop1");
            Frame_tuijian = this.FindByName<global::Xamarin.Forms.Frame>("Frame_tuijian");
            lbl_2 = this.FindByName<global::Xamarin.Forms.Label>("lbl_2");
            lbl_shop2 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop2");
            lbl_tuijianshu = this.FindByName<global::Xamarin.Forms.Label>("lbl_tuijianshu");
            Frame_yunfei = this.FindByName<global::Xamarin.Forms.Frame>("Frame_yunfei");
            lbl_3 = this.FindByName<global::Xamarin.Forms.Label>("lbl_3");
            lbl_shop3 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop3");
            lbl_yunfeishu = this.FindByName<global::Xamarin.Forms.Label>("lbl_yunfeishu");
            Frame_youhuijuan = this.FindByName<global::Xamarin.Forms.Frame>("Frame_youhuijuan");
            lbl_novipyouhui = this.FindByName<global::Xamarin.Forms.Label>("lbl_novipyouhui");
            lbl_4 = this.FindByName<global::Xamarin.Forms.Label>("lbl_4");
            lbl_shop4 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop4");
            lbl_youhuishu = this.FindByName<global::Xamarin.Forms.Label>("lbl_youhuishu");
            Frame_youhuitong = this.FindByName<global::Xamarin.Forms.Frame>("Frame_youhuitong");
            lbl_5 = this.FindByName<global::Xamarin.Forms.Label>("lbl_5");
            lbl_shop5 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop5");
            Frame_dingzhi = this.FindByName<global::Xamarin.Forms.Frame>("Frame_dingzhi");
            lbl_6 = this.FindByName<global::Xamarin.Forms.Label>("lbl_6");
            lbl_shop6 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop6");
            Frame_guoneiyou = this.FindByName<global::Xamarin.Forms.Frame>("Frame_guoneiyou");
            lbl_7 = this.FindByName<global::Xamarin.Forms.Label>("lbl_7");
            lbl_shop7 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop7");
            Frame_guojiyou = this.FindByName<global::Xamarin.Forms.Frame>("Frame_guojiyou");
            lbl_8 = this.FindByName<global::Xamarin.Forms.Label>("lbl_8");
            lbl_shop8 = this.FindByName<global::Xamarin.Forms.Label>("lbl_shop8");
            // Resolves the grid and stack containers that group the membership data and shop
            // sections. Any code that shows or hides these sections relies on these fields being
            // set first.
            grid_vipData = this.FindByName<global::Xamarin.Forms.Grid>("grid_vipData");
            Stack_ShopData = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_ShopData");
            lbl_genduo = this.FindByName<global::Xamarin.Forms.Label>("lbl_genduo");
            Stack_shop = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_shop");
            Stack_shop1 = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_shop1");
            lbl_shopname = this.FindByName<global::Xamarin.Forms.Label>("lbl_shopname");
            lbl_shoptext = this.FindByName<global::Xamarin.Forms.Label>("lbl_shoptext");
            Stack_500 = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_500");
            lbl_banmoneny = this.FindByName<global::Xamarin.Forms.Label>("lbl_banmoneny");
            Stack_VIPShop = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_VIPShop");
            Stack_NoSpShop = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_NoSpShop");
            Grid_SpShop = this.FindByName<global::Xamarin.Forms.StackLayout>("Grid_SpShop");
            Fr_500 = this.FindByName<global::AsNum.XFControls.Border>("Fr_500");
            lbl_banmoneny1 = this.FindByName<global::Xamarin.Forms.Label>("lbl_banmoneny1");
            Stack_NoNetwork = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_NoNetwork");
            Stack_close = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_close");
            Stack_caldata = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_caldata");
            img_Headimg = this.FindByName<global::Xamarin.Forms.Image>("img_Headimg");
            lbl_calusername = this.FindByName<global::Xamarin.Forms.Label>("lbl_calusername");
            img_calclose = this.FindByName<global::Xamarin.Forms.Image>("img_calclose");
            Stack_Novipcal = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_Novipcal");
            Stack_vipcal = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_vipcal");
            lbl_Sum = this.FindByName<global::Xamarin.Forms.Label>("lbl_Sum");
            lbl_novip = this.FindByName<global::Xamarin.Forms.Label>("lbl_novip");
            lbl_gouwu = this.FindByName<global::Xamarin.Forms.Label>("lbl_gouwu");
            lbl_tuijian = this.FindByName<global::Xamarin.Forms.Label>("lbl_tuijian");
            lbl_youhui = this.FindByName<global::Xamarin.Forms.Label>("lbl_youhui");
            lbl_yunfei = this.FindByName<global::Xamarin.Forms.Label>("lbl_yunfei");
            lbl_dingzhi = this.FindByName<global::Xamarin.Forms.Label>("lbl_dingzhi");
            lbl_Noviptext = this.FindByName<global::Xamarin.Forms.Label>("lbl_Noviptext");
            lbl_viptext = this.FindByName<global::Xamarin.Forms.Label>("lbl_viptext");
            lbl_sumd = this.FindByName<global::Xamarin.Forms.Label>("lbl_sumd");
            grid_kaitong = this.FindByName<global::Xamarin.Forms.Grid>("grid_kaitong");
            // Although the name suggests a grid, the field is typed as a `Label`. Its members are
            // those of a text element, matching what the markup declares under that name.
            grid_goumai = this.FindByName<global::Xamarin.Forms.Label>("grid_goumai");
            Stack_Blank = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_Blank");
            st_black = this.FindByName<global::Xamarin.Forms.StackLayout>("st_black");
            st_fenxiang = this.FindByName<global::Xamarin.Forms.StackLayout>("st_fenxiang");
            Stack_WXF = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_WXF");
            Stack_WXQ = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_WXQ");
            Stack_HY = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_HY");
            lbl_HY = this.FindByName<com.norvirex.mall.Controls.FontIcon>("lbl_HY");
            Stack_KJ = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_KJ");
            lbl_KJ = this.FindByName<com.norvirex.mall.Controls.FontIcon>("lbl_KJ");
            // The share close control is resolved as a `Label`, not an image. It is a text element
            // in the markup despite the `img_` prefix.
            img_Share_Close = this.FindByName<global::Xamarin.Forms.Label>("img_Share_Close");
            // Resolved as a `Frame` even though its name starts with `Stack_`. Code using it gets
            // `Frame` members such as its border and corner properties.
            Stack_UpData = this.FindByName<global::Xamarin.Forms.Frame>("Stack_UpData");
            lbl_text = this.FindByName<global::Xamarin.Forms.Label>("lbl_text");
            Stack_Ido = this.FindByName<global::Xamarin.Forms.StackLayout>("Stack_Ido");
            // Last of the named elements. Adding a new `x:Name` to the XAML needs a matching line
            // here and a field declaration, or that element stays unreachable from code.
            lbl_ok = this.FindByName<global::Xamarin.Forms.Label>("lbl_ok");
        }

        /// <summary>
        /// Static, so it can be called before the page is constructed and shares nothing between
        /// calls. Each call returns a new, independent `DataTemplate`.
        /// </summary>
        private static DataTemplate CreateMarqueeItemTemplate()
        {
            // The factory overload of `DataTemplate` runs this lambda every time content is
            // created from the template. Each item therefore gets its own `Label`, not one label
            // shared across items.
            return new DataTemplate(() =>
            {
                // The label properties are fixed at creation time and are not bound. Changing the
                // font size or margin means editing this initializer, not the data.
                var label = new global::Xamarin.Forms.Label
                {
                    // Centres the text vertically in whatever row height the host control gives
                    // each item. `TailTruncation` keeps each entry on one line and ends overlong
                    // text with an ellipsis. The margin adds 2 units on all four sides, so
                    // adjacent items are separated by 4 units in total.
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(2)
                };
                // The path `"."` binds `Text` to the item object itself, not to one of its
                // properties. The template therefore suits a plain list of strings: an item `"Free
                // shipping"` is shown exactly as that text.
                label.SetBinding(global::Xamarin.Forms.Label.TextProperty, ".");
                // The label is returned without a `BindingContext`. The host control sets the
                // context to the current item when it applies the template, and that is what makes
                // the `"."` binding resolve.
                return label;
            });
        }
    }
}
