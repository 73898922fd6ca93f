/*
 * Handles spec option taps on the red-packet detail page and builds the image template.
 * SelectSpecification treats an option's background colour "#f60" as its selected state and
 * toggles it. It keeps the label text, the specname field and the Specvalueid field in step, then
 * calls 查询库存及价格 and 产品规格点击规则. ResetSpecificationColor restores unselected colours, and
 * CreateImageItemTemplate builds an image item bound to ImageUrl.
 */
namespace com.norvirex.mall.Views.Hongbao
{
    using com.norvirex.mall.Helpers;
    using com.norvirex.mall.Models;
    using com.norvirex.mall.ViewModels;
    using CarouselView.FormsPlugin.Abstractions;
    using Newtonsoft.Json;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class HongBaoDetilPage : ContentPage
    {
        private void SelectSpecification(SpecificationProudct item, Specification item1, ref string SpecValueid, ref string Specid)
        {
            // The background colour is the only record of selection, so "#f60" means the option is
            // already chosen and this tap deselects it.
            if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
            {
                item1.tColor = Color.FromHex("#fff");
                item1.bColor = Color.FromHex("#f60");

                // While a spec is unchosen, its text still holds the "请选择" prefix plus its name,
                // and Specvalueid holds the spec name as a placeholder. Choosing a value swaps
                // both for the value.
                if (lbl_Style.Text.Contains("请选择" + item1.SpecName))
                {
                    lbl_Style.Text = lbl_Style.Text.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                    specname = specname.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                    Specvalueid = Specvalueid.Replace(item1.SpecName, item1.SpecValueid.ToString());
                }
                else
                {
                    // Otherwise another value of this spec was chosen before; item.topTap and
                    // item.topSpcid hold it, so that value is replaced.
                    lbl_Style.Text = lbl_Style.Text.Replace(item.topTap, item1.SpecValueName);
                    Specvalueid = Common.ReplaceListItem(Specvalueid, item.topSpcid, item1.SpecValueid.ToString());
                    specname = specname.Replace(item.topTap, item1.SpecValueName);
                }
                // If either string is empty, the method stops before the stock and price query.
                // topTap and topSpcid then keep their old values.
                if (string.IsNullOrEmpty(Specvalueid))
                {
                    return;
                }
                if (string.IsNullOrEmpty(specname))
                {
                    return;
                }
                查询库存及价格(specname, Specvalueid);
                item.topTap = item1.SpecValueName;
                item.topSpcid = item1.SpecValueid.ToString();

                产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                if (!string.IsNullOrEmpty(item1.Imagepath))
                {
                    this.img_ProductImg.Source = item1.Imagepath;
                    LoginClass.Product_img = item1.Imagepath;
                }
            }
            else
            {
                item1.tColor = Color.FromHex("#363636");
                item1.bColor = Color.FromHex("#f7f7f7");

                // Collects every option still marked "#f60" across QueryData. For example, chosen
                // values 3 and 7 under specs 1 and 2 append "3,7," and "1,2," to whatever the
                // caller passed in.
                foreach (SpecificationProudct product in QueryData)
                {
                    foreach (Specification spec in product.Specification)
                    {
                        if (spec.bColor == Color.FromHex("#f60"))
                        {
                            SpecValueid = SpecValueid + spec.SpecValueid.ToString() + ",";
                            Specid = Specid + spec.Specid.ToString() + ",";
                        }
                    }
                }
                // Trims the one trailing comma, giving "3,7" and "1,2"; empty strings are left as
                // they are.
                if (!string.IsNullOrEmpty(SpecValueid))
                {
                    SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                }
                if (!string.IsNullOrEmpty(Specid))
                {
                    Specid = Specid.Substring(0, Specid.Length - 1);
                }
                // With a spec now unchosen, the submit button is turned off on the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Submit.IsEnabled = false;
                    btn_Submit.TextColor = Color.Black;
                });
                // Puts the "请选择" placeholder back in the label and specname, and the spec name
                // back into the id list.
                lbl_Style.Text = lbl_Style.Text.Replace(item.topTap, "请选择" + item1.SpecName);
                Specvalueid = Common.ReplaceListItem(Specvalueid, item.topSpcid, item1.SpecName);
                specname = specname.Replace(item.topTap, "请选择" + item1.SpecName);
                产品规格点击规则(SpecValueid, Specid, "", "disabled", item1.SpecName);
            }
        }

        private void ResetSpecificationColor(Specification item1)
        {
            // Options whose text colour is "#ccc" are skipped and keep their colours.
            if (item1.tColor != Color.FromHex("#ccc"))
            {
                item1.tColor = Color.FromHex("#363636");
                item1.bColor = Color.FromHex("#f7f7f7");
            }
        }

        private DataTemplate CreateImageItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                var image = new Image { Aspect = Aspect.AspectFit };
                // The image is bound to the item's ImageUrl. Its BindingContext is bound to the
                // item itself through ".".
                Grid.SetRowSpan(image, 2);
                image.SetBinding(Image.SourceProperty, "ImageUrl");
                image.SetBinding(BindableObject.BindingContextProperty, ".");

                grid.Children.Add(image);
                return grid;
            });
        }
    }
}
