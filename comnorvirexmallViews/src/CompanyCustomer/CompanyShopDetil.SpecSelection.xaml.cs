/*
 * Handles taps on product specification values on the company shop detail page, switching each
 * value between a selected and an unselected colour pair. SpecValueTap holds one tapped value and
 * its SpecGroup, which links that value's product spec group to a SpecSelection scope shared by
 * all groups and pointing back at the page. Selecting replaces the group's "请选择" prompt or
 * previous choice in the page's style label, spec name list and value id list, then queries stock
 * and price and applies the page's click rules. Deselecting restores the prompt and passes the ids
 * still selected to the same rule method. LoadDataTemplate builds an image cell bound to ImageUrl.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using AsNum.XFControls;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyShopDetil : ContentPage
    {
        private sealed partial class SpecValueTap
        {
            /// <summary>
            /// The tapped value; its bColor doubles as the selection state, with "#f60" meaning
            /// selected.
            /// </summary>
            public Specification item1;
            public SpecGroup Group;

            //点击产品规格
            internal void SelectSpecification()
            {
                // Selection is read from the background colour, so the colour pair must be set
                // before anything else reads it.
                if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                {
                    item1.tColor = Color.FromHex("#fff");
                    item1.bColor = Color.FromHex("#f60");
                    // The label still holds "请选择" plus this spec name when nothing in the group
                    // has been chosen yet; otherwise the group's previous choice, remembered in
                    // topTap and topSpcid, is swapped out.
                    if (Group.Scope.Page.lbl_Style.Text.Contains("请选择" + item1.SpecName))
                    {
                        Group.Scope.Page.lbl_Style.Text = Group.Scope.Page.lbl_Style.Text.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                        Group.Scope.Page.specname = Group.Scope.Page.specname.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                        Group.Scope.Page.Specvalueid = Common.ReplaceListItem(Group.Scope.Page.Specvalueid, item1.SpecName, item1.SpecValueid.ToString());
                    }
                    else
                    {
                        Group.Scope.Page.lbl_Style.Text = Group.Scope.Page.lbl_Style.Text.Replace(Group.item.topTap, item1.SpecValueName);
                        Group.Scope.Page.Specvalueid = Common.ReplaceListItem(Group.Scope.Page.Specvalueid, Group.item.topSpcid, item1.SpecValueid.ToString());
                        Group.Scope.Page.specname = Common.ReplaceListItem(Group.Scope.Page.specname, Group.item.topTap, item1.SpecValueName);
                    }
                    // An empty id or name list returns here, before the stock query and before
                    // topTap and topSpcid change, so the group keeps its earlier remembered
                    // choice.
                    if (string.IsNullOrEmpty(Group.Scope.Page.Specvalueid))
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(Group.Scope.Page.specname))
                    {
                        return;
                    }
                    Group.Scope.Page.查询库存及价格(Group.Scope.Page.specname, Group.Scope.Page.Specvalueid);
                    // Recorded after the query so the next tap in this group knows which text and
                    // id to replace.
                    Group.item.topTap = item1.SpecValueName;
                    Group.item.topSpcid = item1.SpecValueid.ToString();
                    Group.Scope.Page.产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                    // Only values that carry an image change the product picture, and the path is
                    // also stored in LoginClass.Product_img.
                    if (!string.IsNullOrEmpty(item1.Imagepath))
                    {
                        Group.Scope.Page.img_ProductImg.Source = item1.Imagepath;
                        LoginClass.Product_img = item1.Imagepath;
                    }
                }
                else
                {
                    item1.tColor = Color.FromHex("#363636");
                    item1.bColor = Color.FromHex("#f7f7f7");
                    // Walks every group in QueryData and appends each value still coloured as
                    // selected to the shared scope strings, each id followed by a comma.
                    foreach (SpecificationProudct product in Group.Scope.Page.QueryData)
                    {
                        foreach (Specification spec in product.Specification)
                        {
                            if (spec.bColor == Color.FromHex("#f60"))
                            {
                                Group.Scope.SpecValueid = Group.Scope.SpecValueid + spec.SpecValueid.ToString() + ",";
                                Group.Scope.Specid = Group.Scope.Specid + spec.Specid.ToString() + ",";
                            }
                        }
                    }
                    // Drops the trailing comma, e.g. "5,9," becomes "5,9".
                    if (!string.IsNullOrEmpty(Group.Scope.SpecValueid))
                    {
                        Group.Scope.SpecValueid = Group.Scope.SpecValueid.Substring(0, Group.Scope.SpecValueid.Length - 1);
                    }
                    if (!string.IsNullOrEmpty(Group.Scope.Specid))
                    {
                        Group.Scope.Specid = Group.Scope.Specid.Substring(0, Group.Scope.Specid.Length - 1);
                    }
                    // Any deselection disables the free gifts button, updated on the main thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Group.Scope.Page.btn_FreeGifts.IsEnabled = false;
                        Group.Scope.Page.btn_FreeGifts.TextColor = Color.Black;
                    });
                    Group.Scope.Page.lbl_Style.Text = Group.Scope.Page.lbl_Style.Text.Replace(Group.item.topTap, "请选择" + item1.SpecName);
                    // The removed id is replaced by the spec name, the same item the prompt branch
                    // replaces when a value is first selected.
                    Group.Scope.Page.Specvalueid = Common.ReplaceListItem(Group.Scope.Page.Specvalueid, Group.item.topSpcid, item1.SpecName);
                    Group.Scope.Page.specname = Common.ReplaceListItem(Group.Scope.Page.specname, Group.item.topTap, "请选择" + item1.SpecName);
                    // Unlike the selection branch, this passes the collected ids, an empty value
                    // name and "disabled".
                    Group.Scope.Page.产品规格点击规则(Group.Scope.SpecValueid, Group.Scope.Specid, "", "disabled", item1.SpecName);
                }
            }

            /// <summary>
            /// Resets to the unselected pair unless the text colour is "#ccc", so values shown in
            /// that colour keep their look.
            /// </summary>
            internal void ResetSpecificationColor()
            {
                if (item1.tColor != Color.FromHex("#ccc"))
                {
                    item1.tColor = Color.FromHex("#363636");
                    item1.bColor = Color.FromHex("#f7f7f7");
                }
            }
        }

        /// <summary>
        /// Pairs one product spec group with the shared scope; item.topTap and item.topSpcid hold
        /// the group's current choice.
        /// </summary>
        private sealed class SpecGroup
        {
            public SpecificationProudct item;
            public SpecSelection Scope;
        }

        /// <summary>
        /// State shared by all groups: the comma-joined ids gathered on deselection and the owning
        /// page.
        /// </summary>
        private sealed class SpecSelection
        {
            public string SpecValueid;
            public string Specid;
            public CompanyShopDetil Page;
        }

        /// <summary>
        /// Returns a grid with one star-height row and an aspect-fit image spanning two rows, its
        /// Source bound to ImageUrl.
        /// </summary>
        object LoadDataTemplate()
        {
            var RowDefinition = new RowDefinition();

            var image = new Image();

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The row and the image join the grid's name scope.
            NameScope.SetNameScope(grid, new NameScope());
            NameScope.SetNameScope(RowDefinition, NameScope.GetNameScope(grid));
            NameScope.SetNameScope(image, NameScope.GetNameScope(grid));

            RowDefinition.Height = new GridLength(1, GridUnitType.Star);
            grid.RowDefinitions.Add(RowDefinition);
            Grid.SetRowSpan(image, 2);
            image.Aspect = Aspect.AspectFit;
            image.SetBinding(Image.SourceProperty, new Binding("ImageUrl"));
            image.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
            grid.Children.Add(image);
            return grid;
        }
    }
}
