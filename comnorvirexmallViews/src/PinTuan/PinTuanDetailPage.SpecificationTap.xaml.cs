/*
 * Handles taps on product option labels on the group-buy detail page. A tap either selects or
 * clears an option, and the choice is written into three parallel strings: the visible lbl_Style
 * text, specname and Specvalueid. Selecting an option then calls 查询库存及价格 and 产品规格点击规则. Clearing an
 * option disables the submit button and passes the ids of the options still selected to 产品规格点击规则.
 * Each group in QueryData keeps its current choice in topTap and topSpcid, so the next tap can
 * swap that choice out.
 */
using AsNum.XFControls;
using CarouselView.FormsPlugin.Abstractions;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanDetailPage : ContentPage
    {
        private void Specification(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(new Action(delegate ()
            {
                LoginClass.Product_Qty = "1";
            }));
            Specification topSpec = ((sender as Label).BindingContext as Specification);
            // Options with grey #ccc text are unavailable, so tapping one does nothing.
            if (topSpec.tColor == Color.FromHex("#ccc")) return;
            string SpecValueid = string.Empty;
            string Specid = string.Empty;

            // QueryData holds one entry per option group. The group whose SpecValueName equals the
            // tapped option's SpecName is the tapped group.
            foreach (SpecificationProudct ls in QueryData)
            {
                if (ls.SpecValueName.Equals(topSpec.SpecName))
                {
                    foreach (Specification li in ls.Specification)
                    {
                        // The tapped option toggles, and an orange #f60 background marks it as
                        // selected.
                        if (li.SpecValueid.Equals(topSpec.SpecValueid))
                        {
                            Device.BeginInvokeOnMainThread(new Action(delegate ()
                            {
                                if (li.bColor.ToString() != Color.FromHex("#f60").ToString())
                                {
                                    li.tColor = Color.FromHex("#fff");
                                    li.bColor = Color.FromHex("#f60");
                                    // While nothing is chosen in the group, the label and specname
                                    // hold 请选择 plus the group name, and Specvalueid holds the bare
                                    // group name. The first choice replaces these with the
                                    // option's name and id.
                                    if (lbl_Style.Text.Contains("请选择" + li.SpecName))
                                    {
                                        lbl_Style.Text = lbl_Style.Text.Replace("请选择" + li.SpecName, li.SpecValueName);
                                        specname = specname.Replace("请选择" + li.SpecName, li.SpecValueName);
                                        Specvalueid = Specvalueid.Replace(li.SpecName, li.SpecValueid.ToString());
                                    }
                                    else
                                    {
                                        // Otherwise the group already has a choice, held in topTap
                                        // and topSpcid, and that earlier value is swapped for the
                                        // new one.
                                        lbl_Style.Text = lbl_Style.Text.Replace(ls.topTap, li.SpecValueName);
                                        // Whole-id replacement stops an old id such as 1 from
                                        // matching inside 12 elsewhere in the string.
                                        Specvalueid = ReplaceWholeId(Specvalueid, ls.topSpcid, li.SpecValueid.ToString());
                                        specname = specname.Replace(ls.topTap, li.SpecValueName);
                                    }
                                    // An empty string ends the update before the query runs and
                                    // before topTap and topSpcid are recorded.
                                    if (string.IsNullOrEmpty(Specvalueid)) return;
                                    if (string.IsNullOrEmpty(specname)) return;
                                    查询库存及价格(specname, Specvalueid);
                                    // These are recorded only after the swaps above, because those
                                    // swaps read the previous choice from these fields.
                                    ls.topTap = li.SpecValueName;
                                    ls.topSpcid = li.SpecValueid.ToString();
                                    产品规格点击规则(li.SpecValueid.ToString(), li.Specid.ToString(), li.SpecValueName, "", li.SpecName);
                                    // An option with its own image replaces both the product
                                    // picture and the stored product image.
                                    if (!string.IsNullOrEmpty(li.Imagepath))
                                    {
                                        img_ProductImg.Source = li.Imagepath;
                                        Models.LoginClass.Product_img = li.Imagepath;
                                    }
                                }
                                else
                                {
                                    li.tColor = Color.FromHex("#363636");
                                    li.bColor = Color.FromHex("#f7f7f7");

                                    // After this option is cleared, every option still marked
                                    // orange in any group is collected into comma-separated
                                    // value-id and spec-id lists.
                                    foreach (SpecificationProudct lk in QueryData)
                                    {
                                        foreach (Specification lj in lk.Specification)
                                        {
                                            if (lj.bColor == Color.FromHex("#f60"))
                                            {
                                                SpecValueid += lj.SpecValueid.ToString() + ",";
                                                Specid += lj.Specid.ToString() + ",";
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(SpecValueid))
                                    {
                                        // This drops the trailing comma. With no selection left,
                                        // both lists stay empty.
                                        SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                    }
                                    if (!string.IsNullOrEmpty(Specid))
                                    {
                                        Specid = Specid.Substring(0, Specid.Length - 1);
                                    }
                                    Device.BeginInvokeOnMainThread(new Action(delegate ()
                                    {
                                        // Clearing an option leaves the choice incomplete, so
                                        // submitting is blocked.
                                        btn_Submit.IsEnabled = false;
                                        btn_Submit.TextColor = Color.Black;
                                    }));

                                    // The cleared choice is turned back into its placeholder
                                    // forms.
                                    lbl_Style.Text = lbl_Style.Text.Replace(ls.topTap, "请选择" + li.SpecName);
                                    Specvalueid = ReplaceWholeId(Specvalueid, ls.topSpcid, li.SpecName);
                                    specname = specname.Replace(ls.topTap, "请选择" + li.SpecName);
                                    产品规格点击规则(SpecValueid, Specid, "", "disabled", li.SpecName);
                                }
                            }));
                        }
                        else
                        {
                            // Every other option in the tapped group loses its highlight, except
                            // greyed-out ones, which keep their unavailable look.
                            Device.BeginInvokeOnMainThread(new Action(delegate ()
                            {
                                if (li.tColor != Color.FromHex("#ccc"))
                                {
                                    li.tColor = Color.FromHex("#363636");
                                    li.bColor = Color.FromHex("#f7f7f7");
                                }
                            }));
                        }
                    }
                }
                // This runs for every group, not only the tapped one, and sets Proint to zero on
                // all options.
                foreach (Specification lo in ls.Specification)
                {
                    lo.Proint = 0;
                }
            }
        }

        /// <summary>
        /// Replaces an option id only where it stands as a whole number, not inside a longer id.
        /// </summary>
        private static string ReplaceWholeId(string source, string oldId, string newValue)
        {
            if (string.IsNullOrEmpty(oldId)) return source.Replace(oldId, newValue);
            // The lookarounds reject a digit directly before or after the match. For example,
            // replacing 12 with 45 in 12,3,123 gives 45,3,123. The evaluator returns newValue
            // literally, so a $ in it is not read as a group reference.
            return Regex.Replace(source, "(?<!\\d)" + Regex.Escape(oldId) + "(?!\\d)", m => newValue);
        }

        private void Btn_NoShop_Clicked()
        {
            // Blocks submitting and shows the button text in black.
            btn_Submit.IsEnabled = false;
            btn_Submit.TextColor = Color.Black;
        }

        private void ErrSp(object ErrorData, string Error)
        {
            // Ignores both arguments and shows, on the main thread, a toast saying the product
            // options could not be loaded.
            Device.BeginInvokeOnMainThread(new Action(delegate ()
            {
                ihud.Show_Toast("产品规格获取失败");
            }));
        }
    }
}
