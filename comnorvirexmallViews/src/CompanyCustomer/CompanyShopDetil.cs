/*
 * Builds and drives the product-specification picker on a shop detail page. When the specification
 * request succeeds, the callback parses the reply into QueryData and, for each group, adds a
 * caption and rows of tappable value chips to Stack_Spec, with each chip's colors bound to its
 * Specification item. Tapping a chip selects or deselects it and rewrites three comma lists:
 * lbl_Style.Text, specname and Specvalueid. It also records the group's current choice in topTap
 * and topSpcid, then calls 查询库存及价格 and 产品规格点击规则. 规格标签点击 holds the same selection logic as the
 * inline tap handler, and the failure callback only shows a toast.
 */
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using CarouselView.FormsPlugin.Abstractions;
using System;
using System.Linq;
using Xamarin.Forms;
using Plugin.Media;
using AsNum.XFControls;
using Xamarin.Forms.Xaml;
using com.norvirex.mall.Views.CompanyCustomer;
namespace com.norvirex.mall.Views.CompanyCustomer
{
    public partial class CompanyShopDetil : ContentPage
    {
        /// <summary>
        /// All of the work is posted to the main thread because it creates and changes views. A
        /// non-empty parse result replaces QueryData and builds the picker; an empty one only looks
        /// at count to decide about the free-gifts button.
        /// </summary>
        void 产品规格成功回调(object JsonData, string Jsonee)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // The parsed groups become QueryData, and both tap paths later walk this same
                // list, so chips and data stay linked through the Specification objects.
                var Tolist = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");
                if (Tolist.Count > 0)
                {
                    QueryData = Tolist;
                    // The quantity goes back to 1 whenever a fresh set of specifications is
                    // loaded.
                    LoginClass.Product_Qty = "1";
                    if (this.QueryData.Count > 0)
                    {

                        foreach (var item in this.QueryData)
                        {
                            // Each group adds a "请选择<group>," placeholder to both lbl_Style and
                            // specname, and a bare "<group>," to Specvalueid. A tap later swaps
                            // whole items of Specvalueid and specname, and text of lbl_Style by plain
                            // string Replace. For groups 颜色 and 尺码, Specvalueid starts as
                            // "颜色,尺码,". Picking value id 12 under 颜色 turns it into "12,尺码,".
                            this.lbl_Style.Text += "请选择" + item.SpecValueName + ",";
                            this.Specvalueid += item.SpecValueName + ",";
                            this.specname += "请选择" + item.SpecValueName + ",";
                            // The group caption goes into Stack_Spec just before the group's first
                            // chip row, so each group's rows sit directly under its name.
                            Label lbl_SpecValueName = new Label
                            {
                                Text = item.SpecValueName,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                LineBreakMode = LineBreakMode.NoWrap,
                                TextColor = Color.Black,
                                FontSize = 14
                            };
                            // This is the group's first chip row. The reference is replaced when a
                            // chip no longer fits, so later chips go into the newest row.
                            StackLayout TapStackLayout = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                BackgroundColor = Color.Transparent,
                                Spacing = 10,
                            };
                            this.Stack_Spec.Children.Add(lbl_SpecValueName);
                            this.Stack_Spec.Children.Add(TapStackLayout);
                            // padding1 is the width allowed per character: the screen width minus
                            // 20, split into 26 slots. With ScreenWidth 360 this gives 340/26 ≈
                            // 13.08.
                            var padding1 = (App.ScreenWidth - 20) / 26d;
                            // alwidth1 is the full budget of one row, and widRew1 is what is left
                            // in the current row. It restarts at the full width for each group.
                            double alwidth1 = App.ScreenWidth;
                            double widRew1 = alwidth1;
                            foreach (var item1 in item.Specification)
                            {
                                // Only values whose SpecName equals this group's name become chips
                                // here; any other entry in item.Specification is skipped.
                                if (item1.SpecName == item.SpecValueName)
                                {
                                    AsNum.XFControls.Border border = new AsNum.XFControls.Border()
                                    {
                                        HorizontalOptions = LayoutOptions.Fill,
                                        VerticalOptions = LayoutOptions.Fill,
                                        CornerRadius = 30
                                    };
                                    // Chip corners are rounded with radius 30, or 15 when the
                                    // runtime platform is iOS.
                                    if (Xamarin.Forms.Device.RuntimePlatform.ToString() == "iOS")
                                    {
                                        border.CornerRadius = 15;

                                    }
                                    string Text = item1.SpecValueName;
                                    // Names up to 24 characters stay whole. Longer ones keep their
                                    // first 20 characters plus "..", so a 30-character name shows
                                    // as 22 characters.
                                    if (Text.Length > 24)
                                    {
                                        Text = Text.Substring(0, 20) + "..";

                                    }
                                    // The padding spaces count in the width rule below.
                                    // HeightRequest uses integer 26/2 = 13, so a 360 screen gives
                                    // 360/13 ≈ 27.7. BindingContext carries the Specification so
                                    // the tap handler can get back to it.
                                    Label label_Text = new Label
                                    {
                                        Text = " "+ Text + " ",
                                        FontSize =13,
                                        HorizontalTextAlignment=TextAlignment.Center,
                                        BackgroundColor = Color.White,
                                        LineBreakMode = LineBreakMode.NoWrap,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center,
                                         BindingContext=item1, HeightRequest= App.ScreenWidth/ (26/2)
                                    };
                                    // A value with zero stock gets grey text and index 1. The grey
                                    // text color is the marker that makes both tap paths ignore
                                    // the chip and the sibling reset leave it alone.
                                    if (item1.GoodsStock.Equals(0))
                                    {
                                        item1.tColor = Color.FromHex("#ccc");
                                        item1.index = 1;

                                    }
                                    // The chip's background and text colors follow the item's
                                    // bColor and tColor. The tap logic changes those properties
                                    // rather than touching the label.
                                    label_Text.SetBinding(Label.BackgroundColorProperty, "bColor", BindingMode.Default, null, null);
                                    label_Text.SetBinding(Label.TextColorProperty, "tColor", BindingMode.Default, null, null);

                                    border.Content = label_Text;
                                    // Label_WidRew is the room the chip takes from the row: the
                                    // label width plus 10.
                                    double Label_WidRew = 0;
                           
                                    // Texts of 5 characters or fewer, spaces included, get a fixed
                                    // 5-slot width. With padding1 13.08, " 红色 " has length 4, so
                                    // it gets 65.4 wide and costs 75.4. A 10-character name has
                                    // length 12, so it gets 156.9 and costs 166.9.
                                    if (label_Text.Text.Length <= 5)
                                    {
                                        label_Text.WidthRequest = padding1 * 5;
                                        Label_WidRew = padding1 * 5 + 10;
                                    }
                                    else
                                    {
                                        label_Text.WidthRequest = label_Text.Text.Length * padding1;
                                        Label_WidRew = label_Text.Text.Length * padding1 + 10;
                                    }
                                    // If the chip fits in the remaining width, it is added and its
                                    // cost is taken off. Otherwise a new row is appended with the
                                    // full budget and the chip is tested again.
                                    do
                                    {
                                        if (Label_WidRew <= widRew1)
                                        {
                                            TapStackLayout.Children.Add(border);
                                            widRew1 -= Label_WidRew;
                                            break;
                                        }
                                        else
                                        {

                                             // Wrapped rows use spacing 5, while the group's first
                                             // row uses 10. Reassigning TapStackLayout makes the
                                             // rest of this group's chips go to the new row.
                                             TapStackLayout = new StackLayout()
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                BackgroundColor = Color.Transparent,
                                                Spacing = 5,
                                            };
                                            this.Stack_Spec.Children.Add(TapStackLayout);
                                            widRew1 = alwidth1;
                                        }
                                    } while (true);



                                    // Each chip gets its own recognizer whose handler repeats the
                                    // logic of 规格标签点击, closing over this chip's label through
                                    // sender.
                                    var showtext = new TapGestureRecognizer();
                                    label_Text.GestureRecognizers.Add(showtext);
                                    showtext.Tapped += (object sender, EventArgs e) =>
                                    {
 
                                        // The quantity reset is posted before the grey check, so
                                        // even a tap on an out-of-stock chip puts the quantity
                                        // back to 1.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ety_number.Text = "1";
                                            LoginClass.Product_Qty = "1";
                                        

                                        });
                                        // This relies on the BindingContext set when the chip was
                                        // built.
                                        var clicked = (sender as Label).BindingContext as Specification;
                                        if (clicked.tColor == Color.FromHex("#ccc")) { return; }
                                        // These two locals are filled only on the deselect path,
                                        // with the ids of the chips that are still selected.
                                        var SpecValueid = String.Empty;
                                        var Specid = String.Empty;
 
                                        // Only the group whose name equals the tapped value's
                                        // SpecName changes colors. The Proint reset further down
                                        // still runs for every group.
                                        foreach (var product in QueryData)
                                        {
                                            if (product.SpecValueName.Equals(clicked.SpecName))
                                            {
                                                foreach (var item2 in product.Specification)
                                                {
                                                    if (item2.SpecValueid.Equals(clicked.SpecValueid))
                                                    {
                                                        // The select or deselect decision is posted and
                                                        // reads bColor when the action runs, after any
                                                        // sibling resets queued before it.
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            // Colors are compared by their string form. A chip
                                                            // that is not orange is being selected, and an
                                                            // orange one is being deselected.
                                                            if (item2.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                            {
                                                                item2.tColor = Color.FromHex("#fff");
                                                                item2.bColor = Color.FromHex("#f60");
                                                                // A remaining "请选择<group>" means this is the group's
                                                                // first choice, so the placeholder is filled.
                                                                // Otherwise the earlier choice stored in topTap and
                                                                // topSpcid is swapped. Picking 红色 and then 蓝色 under
                                                                // 颜色 turns "红色," into "蓝色,".
                                                                if (this.lbl_Style.Text.Contains("请选择" + item2.SpecName))
                                                                {
                                                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace("请选择" + item2.SpecName, item2.SpecValueName);
                                                                    this.specname = this.specname.Replace("请选择" + item2.SpecName, item2.SpecValueName);
                                                                    this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, item2.SpecName, item2.SpecValueid.ToString());
                                                                }
                                                                else
                                                                {
                                                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace(product.topTap, item2.SpecValueName);
                                                                    this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, product.topSpcid, item2.SpecValueid.ToString());
                                                                    this.specname = Common.ReplaceListItem(this.specname, product.topTap, item2.SpecValueName);
                                                                }

                                                                // An empty list stops the action before the stock
                                                                // query, before topTap and topSpcid are updated, and
                                                                // before the rule call.
                                                                if (String.IsNullOrEmpty(this.Specvalueid))
                                                                {
                                                                    return;
                                                                }
                                                                if (String.IsNullOrEmpty(this.specname))
                                                                {
                                                                    return;
                                                                }
                                                                // The query gets the full lists, which still hold
                                                                // placeholders for any groups not yet chosen.
                                                                this.查询库存及价格(this.specname, this.Specvalueid);
                                                                // Storing the chosen name and id lets the next swap
                                                                // or deselect in this group find the text to
                                                                // replace.
                                                                product.topTap = item2.SpecValueName;
                                                                product.topSpcid = item2.SpecValueid.ToString();
                                                                // The rule call gets this value's id, spec id and
                                                                // name, an empty flag and the group name.
                                                                this.产品规格点击规则(item2.SpecValueid.ToString(), item2.Specid.ToString(), item2.SpecValueName, "", item2.SpecName);
                                                                // The product image changes only when the value has
                                                                // its own image path, and the same path is kept in
                                                                // LoginClass.Product_img.
                                                                if (!String.IsNullOrEmpty(item2.Imagepath))
                                                                {
                                                                    this.img_ProductImg.Source = item2.Imagepath;
                                                                    LoginClass.Product_img = item2.Imagepath;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // On deselect, the chip gets its default colors back
                                                                // before the scan, so it is not counted as selected.
                                                                item2.tColor = Color.FromHex("#363636");
                                                                item2.bColor = Color.FromHex("#f7f7f7");
                                                                // The scan collects every chip still orange in all
                                                                // groups as comma lists. If values 12 and 30 stay
                                                                // selected, SpecValueid becomes "12,30," before
                                                                // trimming.
                                                                foreach (var item3 in QueryData)
                                                                {
                                                                    foreach (var item4 in item3.Specification)
                                                                    {
                                                                        if (item4.bColor == Color.FromHex("#f60"))
                                                                        {
                                                                            SpecValueid += item4.SpecValueid.ToString() + ",";
                                                                            Specid += item4.Specid.ToString() + ",";
                                                                        }
                                                                    }
                                                                }
                                                                // The trailing comma is cut off. With nothing
                                                                // selected, both strings stay empty.
                                                                if (!String.IsNullOrEmpty(SpecValueid))
                                                                {
                                                                    SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                                                }

                                                                if (!String.IsNullOrEmpty(Specid))
                                                                {
                                                                    Specid = Specid.Substring(0, Specid.Length - 1);
                                                                }
                                                                // Deselecting any value turns off the free-gifts
                                                                // button.
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    this.btn_FreeGifts.IsEnabled = false;
                                                                    this.btn_FreeGifts.TextColor = Color.Black;
                                                                });
                                                                // The group's previous choice is turned back into
                                                                // its placeholder in all three lists, found through
                                                                // topTap and topSpcid. Those two fields keep their
                                                                // old values.
                                                                this.lbl_Style.Text = this.lbl_Style.Text.Replace(product.topTap, "请选择" + item2.SpecName);
                                                                this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, product.topSpcid, item2.SpecName);
                                                                this.specname = Common.ReplaceListItem(this.specname, product.topTap, "请选择" + item2.SpecName);
                                                                // The rule call gets the remaining selected ids, an
                                                                // empty value name and the "disabled" flag.
                                                                this.产品规格点击规则(SpecValueid, Specid, "", "disabled", item2.SpecName);
                                                            }

                                                        });
                                                        // continue keeps the tapped chip out of the sibling
                                                        // reset below.
                                                        continue;
                                                    }
                                                    // Every other non-grey chip in the group gets its
                                                    // default colors back, so a group shows at most the
                                                    // newly picked chip as orange.
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        if (item2.tColor != Color.FromHex("#ccc"))
                                                        {
                                                            item2.tColor = Color.FromHex("#363636");
                                                            item2.bColor = Color.FromHex("#f7f7f7");
                                                        }


                                                    });
                                                }
                                            }
                                            // Proint is set to 0 for every value of every group on
                                            // each accepted tap.
                                            foreach (var spec in product.Specification)
                                            {
                                                spec.Proint = 0;
                                            }

                                        }

                                    };
                                }
                            }

                        }
                    }
                }
                else
                {
                    // With no specification groups, a count above 1 enables the free-gifts button
                    // and puts the quantity back to 1.
                    if (Convert.ToInt32(count) > 1)
                    {
                        btn_FreeGifts.IsEnabled = true;
                        LoginClass.Product_Qty = "1";

                    }

                }


            });


        }
        /// <summary>
        /// Has the signature of a Tapped handler and runs the same selection logic as the inline
        /// handler. Here an else branch does the sibling reset in place of continue.
        /// </summary>
        void 规格标签点击(object sender, EventArgs e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                ety_number.Text = "1";
                LoginClass.Product_Qty = "1";
            });
            // sender must be a Label whose BindingContext is a Specification, as with the chips
            // built in the success callback.
            var clicked = (sender as Label).BindingContext as Specification;
            if (clicked.tColor == Color.FromHex("#ccc")) { return; }
            var SpecValueid = String.Empty;
            var Specid = String.Empty;

            foreach (var item in QueryData)
            {
                if (item.SpecValueName.Equals(clicked.SpecName))
                {
                    foreach (var item1 in item.Specification)
                    {
                        // Values are matched by SpecValueid, so the tapped item is found even if
                        // it is a different object with the same id.
                        if (item1.SpecValueid.Equals(clicked.SpecValueid))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A non-orange chip is selected, filling its placeholder or
                                // swapping the earlier choice. An orange chip is deselected.
                                if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                                {
                                    item1.tColor = Color.FromHex("#fff");
                                    item1.bColor = Color.FromHex("#f60");
                                    if (this.lbl_Style.Text.Contains("请选择" + item1.SpecName))
                                    {
                                        this.lbl_Style.Text = this.lbl_Style.Text.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                        this.specname = this.specname.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                        this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, item1.SpecName, item1.SpecValueid.ToString());
                                    }
                                    else
                                    {
                                        this.lbl_Style.Text = this.lbl_Style.Text.Replace(item.topTap, item1.SpecValueName);
                                        this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, item.topSpcid, item1.SpecValueid.ToString());
                                        this.specname = Common.ReplaceListItem(this.specname, item.topTap, item1.SpecValueName);
                                    }

                                    // Either list coming out empty ends the action before the
                                    // query and before topTap and topSpcid are recorded.
                                    if (String.IsNullOrEmpty(this.Specvalueid))
                                    {
                                        return;
                                    }
                                    if (String.IsNullOrEmpty(this.specname))
                                    {
                                        return;
                                    }
                                    this.查询库存及价格(this.specname, this.Specvalueid);
                                    item.topTap = item1.SpecValueName;
                                    item.topSpcid = item1.SpecValueid.ToString();
                                    this.产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                                    if (!String.IsNullOrEmpty(item1.Imagepath))
                                    {
                                        this.img_ProductImg.Source = item1.Imagepath;
                                        LoginClass.Product_img = item1.Imagepath;
                                    }
                                }
                                else
                                {
                                    item1.tColor = Color.FromHex("#363636");
                                    item1.bColor = Color.FromHex("#f7f7f7");
                                    // Because item1 has just been reset, the collected ids cover
                                    // only the other selections still orange.
                                    foreach (var item3 in QueryData)
                                    {
                                        foreach (var item4 in item3.Specification)
                                        {
                                            if (item4.bColor == Color.FromHex("#f60"))
                                            {
                                                SpecValueid += item4.SpecValueid.ToString() + ",";
                                                Specid += item4.Specid.ToString() + ",";
                                            }
                                        }
                                    }
                                    if (!String.IsNullOrEmpty(SpecValueid))
                                    {
                                        SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                    }

                                    if (!String.IsNullOrEmpty(Specid))
                                    {
                                        Specid = Specid.Substring(0, Specid.Length - 1);
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        this.btn_FreeGifts.IsEnabled = false;
                                        this.btn_FreeGifts.TextColor = Color.Black;
                                    });
                                    // The previous choice returns to "请选择<group>" in the label,
                                    // the id list and the name list.
                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace(item.topTap, "请选择" + item1.SpecName);
                                    this.Specvalueid = Common.ReplaceListItem(this.Specvalueid, item.topSpcid, item1.SpecName);
                                    this.specname = Common.ReplaceListItem(this.specname, item.topTap, "请选择" + item1.SpecName);
                                    this.产品规格点击规则(SpecValueid, Specid, "", "disabled", item1.SpecName);
                                }
                            });
                        }
                        else
                        {
                            // The siblings' resets are queued one by one, in list order, around
                            // the tapped chip's own action.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (item1.tColor != Color.FromHex("#ccc"))
                                {
                                    item1.tColor = Color.FromHex("#363636");
                                    item1.bColor = Color.FromHex("#f7f7f7");
                                }
                            });
                        }
                    }
                }
                // Like the inline handler, this clears Proint for every group, not only the tapped
                // one.
                foreach (var spec in item.Specification)
                {
                    spec.Proint = 0;
                }
            }

        }
        /// <summary>
        /// Posts a toast with a fixed message to the main thread; neither argument is read.
        /// </summary>
        void 产品规格失败回调(object ErrorData, string Error)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("产品规格获取失败");


            });


        }


    }
}
