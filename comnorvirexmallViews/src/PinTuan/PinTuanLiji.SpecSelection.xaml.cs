/*
 * Handles taps on specification values in the group-buy page's spec picker, toggling a value
 * between selected (white on orange) and unselected (dark on light grey). Each tap object holds
 * one value and its group, and the group links to a selection object that points back to the page.
 * Selecting rewrites the page's summary label, name string and id string, then asks the page for
 * stock and price and applies its click rule. Deselecting puts the placeholder back, disables the
 * submit button and passes the ids that stay selected to the same rule.
 */
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanLiji : ContentPage
    {
        private sealed partial class SpecValueTap
        {
            public SpecGroup Group;
            public Specification item1;

            internal void SelectSpecValue()
            {
                SpecSelection selection = Group.Selection;
                PinTuanLiji page = selection.Page;
                SpecificationProudct product = Group.Product;
                // The prompt text joined with the group name; if the label still contains it, this
                // group has no value chosen yet.
                string placeholder = "请选择" + item1.SpecName;

                // An orange background marks the value as selected, so this branch selects it and
                // the else branch deselects it.
                if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                {
                    item1.tColor = Color.FromHex("#fff");
                    item1.bColor = Color.FromHex("#f60");

                    if (page.lbl_Style.Text.Contains(placeholder))
                    {
                        page.lbl_Style.Text = page.lbl_Style.Text.Replace(placeholder, item1.SpecValueName);
                        page.specname = page.specname.Replace(placeholder, item1.SpecValueName);
                        // The id string still holds the group name where an id belongs, so the
                        // name is swapped for this value's id.
                        page.Specvalueid = page.Specvalueid.Replace(item1.SpecName, item1.SpecValueid.ToString());
                    }
                    else
                    {
                        // The group already had a value: topTap and topSpcid hold that earlier
                        // choice, which is swapped for this one.
                        page.lbl_Style.Text = page.lbl_Style.Text.Replace(product.topTap, item1.SpecValueName);
                        page.Specvalueid = ReplaceId(page.Specvalueid, product.topSpcid, item1.SpecValueid.ToString());
                        page.specname = page.specname.Replace(product.topTap, item1.SpecValueName);
                    }

                    // Returning here skips the stock query and leaves topTap and topSpcid on the
                    // earlier value.
                    if (string.IsNullOrEmpty(page.Specvalueid) || string.IsNullOrEmpty(page.specname))
                    {
                        return;
                    }

                    page.查询库存及价格(page.specname, page.Specvalueid);
                    // Recorded so the next change or deselect in this group can find and replace
                    // this value.
                    product.topTap = item1.SpecValueName;
                    product.topSpcid = item1.SpecValueid.ToString();
                    page.产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);

                    if (!string.IsNullOrEmpty(item1.Imagepath))
                    {
                        string imagePath = item1.Imagepath + "_100x100.jpg";
                        page.img_ProductImg.Source = imagePath;
                        LoginClass.Product_img = imagePath;
                    }
                }
                else
                {
                    item1.tColor = Color.FromHex("#363636");
                    item1.bColor = Color.FromHex("#f7f7f7");

                    // The tapped value was turned grey just above, so it is left out of these
                    // lists, which append onto whatever SpecValueid and Specid already hold.
                    foreach (SpecificationProudct specProduct in page.QueryData)
                    {
                        foreach (Specification spec in specProduct.Specification)
                        {
                            if (spec.bColor == Color.FromHex("#f60"))
                            {
                                selection.SpecValueid = selection.SpecValueid + spec.SpecValueid.ToString() + ",";
                                selection.Specid = selection.Specid + spec.Specid.ToString() + ",";
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(selection.SpecValueid))
                    {
                        // Drops the trailing comma, e.g. "5,9," becomes "5,9".
                        selection.SpecValueid = selection.SpecValueid.Substring(0, selection.SpecValueid.Length - 1);
                    }
                    if (!string.IsNullOrEmpty(selection.Specid))
                    {
                        selection.Specid = selection.Specid.Substring(0, selection.Specid.Length - 1);
                    }

                    // The button is changed on the UI thread, so submitting stays blocked while
                    // this group has no value.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.btn_Submit.IsEnabled = false;
                        page.btn_Submit.TextColor = Color.Black;
                    });

                    page.lbl_Style.Text = page.lbl_Style.Text.Replace(product.topTap, placeholder);
                    // Puts the group name back where its id was, the form the placeholder branch
                    // expects on the next select.
                    page.Specvalueid = ReplaceId(page.Specvalueid, product.topSpcid, item1.SpecName);
                    page.specname = page.specname.Replace(product.topTap, placeholder);
                    page.产品规格点击规则(selection.SpecValueid, selection.Specid, "", "disabled", item1.SpecName);
                }
            }

            private static string ReplaceId(string source, string oldId, string newValue)
            {
                // Lookarounds match only whole numbers: source "3,12,112", oldId "12", newValue
                // "7" gives "3,7,112". The evaluator inserts newValue literally, so a "$" in it is
                // not read as a group reference.
                return Regex.Replace(source, @"(?<!\d)" + Regex.Escape(oldId) + @"(?!\d)", m => newValue);
            }

            internal void ResetSpecValue()
            {
                // Values with #ccc text keep their colours; every other value goes back to the
                // unselected look.
                if (item1.tColor != Color.FromHex("#ccc"))
                {
                    item1.tColor = Color.FromHex("#363636");
                    item1.bColor = Color.FromHex("#f7f7f7");
                }
            }
        }

        private sealed class SpecGroup
        {
            public SpecificationProudct Product;
            public SpecSelection Selection;
        }

        /// <summary>
        /// Shared by all groups of one picker; SpecValueid and Specid collect comma-joined ids on
        /// deselect.
        /// </summary>
        private sealed class SpecSelection
        {
            public string SpecValueid;
            public string Specid;
            public PinTuanLiji Page;
        }
    }
}
