/*
 * Builds and drives the product-option picker. A success callback parses option groups from JSON
 * into QueryData, renders each group as a title plus wrapped rows of tappable chips in Stack_Spec,
 * and seeds lbl_Style.Text, specname and Specvalueid with one comma-terminated placeholder per
 * group. A tap toggles a chip's bound colors between selected and unselected, swaps that group's
 * placeholder or previous choice in all three strings, then calls 查询库存及价格 and 产品规格点击规则.
 * Out-of-stock chips are greyed and ignore taps. Each group's topTap and topSpcid remember its
 * current choice for the next replacement, and a failure callback only shows a toast.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongBaoDetilPage : ContentPage
    {
     
        /// <summary>
        /// 读取产品规格列表
        /// </summary>
        private void 单选产品规格默认广播(object JsonData, string Jsonee)
        {
            // The whole build runs in one main-thread callback because it creates and adds
            // controls. The catch at the end discards any exception, so the build stops where it
            // failed and keeps whatever controls were already added.
            Device.BeginInvokeOnMainThread(() =>
            {

                try
                {
                    // LoadTry gets the raw JSON object and a type name. The returned list decides
                    // between building the picker and the no-options branch further down.
                    List<SpecificationProudct> JsText = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");
                    if (JsText.Count > 0)
                    {
                        // QueryData must be set before any chip is tapped, because every tap
                        // handler walks it to find the tapped chip's group and its siblings.
                        QueryData = JsText;
                        //产品规格拼接结果                              

                        LoginClass.Product_Qty = "1";
                        if (QueryData.Count > 0)
                        {
                            foreach (var item in QueryData)
                            {
                                // Each group appends one comma-terminated entry, in group order,
                                // to each of the three selection strings. With groups 颜色 and 尺码,
                                // lbl_Style.Text gains "请选择颜色,请选择尺码,", specname gets the same
                                // text, and Specvalueid gets "颜色,尺码,". Later taps replace a
                                // group's entry with the chosen value name, or with its id in
                                // Specvalueid.
                                lbl_Style.Text += "请选择" + item.SpecValueName + ",";
                                Specvalueid = Specvalueid + item.SpecValueName + ",";
                                specname = specname + "请选择" + item.SpecValueName + ",";
                                //规格标题
                                Label title = new Label { Text = item.SpecValueName, HorizontalOptions = LayoutOptions.StartAndExpand, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.NoWrap, TextColor = Color.Black, FontSize = 14 };
                                // This is the first chip row for the group. Rows created later
                                // during wrapping use Spacing 5 instead of 10.
                                StackLayout stack = new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    BackgroundColor = Color.Transparent,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Spacing = 10
                                };
                                // The title and then the row are appended to Stack_Spec. Groups
                                // therefore appear in QueryData order, each title directly above
                                // its chip rows.
                                Stack_Spec.Children.Add(title);
                                Stack_Spec.Children.Add(stack);
                                // fontwidth is a per-character width estimate: the screen width
                                // minus 20, split into 26 columns. With ScreenWidth 380 it is 360
                                // / 26 ≈ 13.85. surplusWidth is the room left in the current row,
                                // and it starts at the full screen width rather than the reduced
                                // one.
                                double fontwidth = (App.ScreenWidth - 20) / 26;
                                double allWidth = App.ScreenWidth;
                                double surplusWidth = allWidth;
                                foreach (var item1 in item.Specification)
                                {
                                    // Only options whose SpecName matches the group's name become
                                    // chips here. Any other entries in the group's Specification
                                    // list are skipped.
                                    if (item1.SpecName == item.SpecValueName)
                                    {
                                        AsNum.XFControls.Border border = new AsNum.XFControls.Border { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, CornerRadius = 30 };
                                        // iOS gets a corner radius of 15, and every other platform
                                        // keeps 30.
                                        if (Device.RuntimePlatform.ToString() == "iOS")
                                        {
                                            border.CornerRadius = 15;
                                        }
                                        var item1SpecValueName = item1.SpecValueName;
                                        // Names longer than 24 characters are cut to their first
                                        // 20 plus "..". A 30-character name becomes 22 characters,
                                        // and 24 once the padding spaces are added next.
                                        if (item1SpecValueName.Length > 24)
                                        {
                                            item1SpecValueName = item1SpecValueName.Substring(0, 20) + "..";
                                        }
                                        // The label's BindingContext is the Specification itself,
                                        // so the tap handler can recover the option from the
                                        // sender. The two bindings tie the chip's colors to bColor
                                        // and tColor, which the tap handlers change instead of
                                        // touching the label.
                                        Label label = new Label { Text = " " + item1SpecValueName + " ", FontSize = 13, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.NoWrap, BackgroundColor = Color.White, HeightRequest = App.ScreenWidth / 13, HorizontalOptions = LayoutOptions.FillAndExpand, BindingContext = item1 };
                                        label.SetBinding(Label.BackgroundColorProperty, "bColor");
                                        label.SetBinding(Label.TextColorProperty, "tColor");


                                        border.Content = label;
                                        double width = 0;
                                        // Width is measured on the padded text, so names of up to
                                        // 3 characters (5 with spaces) get the minimum of five
                                        // character widths, and each chip reserves 10 extra for
                                        // spacing. At fontwidth 13.85, " 红色 " (4 characters) gets
                                        // a WidthRequest of 69.2 and uses 79.2 of the row. A
                                        // padded 10-character text gets 138.5 and uses 148.5.
                                        if (label.Text.Length <= 5)
                                        {
                                            label.WidthRequest = fontwidth * 5;
                                            width = fontwidth * 5 + 10;
                                        }
                                        else
                                        {
                                            label.WidthRequest = label.Text.Length * fontwidth;
                                            width = (label.Text.Length * fontwidth) + 10;
                                        }
                                        // When GoodsStock equals the integer 0, the text is greyed
                                        // with #ccc and index is set to 1. That exact color is
                                        // what the tap handlers test to ignore a tap.
                                        if (item1.GoodsStock.Equals(0))
                                        {
                                            item1.tColor = Color.FromHex("#ccc");
                                            item1.index = 1;
                                        }
                                        // If the chip does not fit in what is left of the row, a
                                        // new row is started and the remaining width resets to the
                                        // full width minus this chip. With a width of 380, three
                                        // chips of 148.5 leave 231.5, then 83; the third chip then
                                        // opens a second row, leaving 231.5.
                                        if (width > surplusWidth)
                                        {
                                            stack = new StackLayout
                                            {
                                                Orientation = StackOrientation.Horizontal,
                                                BackgroundColor = Color.Transparent,
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                Spacing = 5
                                            };
                                            Stack_Spec.Children.Add(stack);
                                            stack.Children.Add(border);
                                            surplusWidth = allWidth;
                                            surplusWidth = surplusWidth - width;
                                        }
                                        else
                                        {
                                            stack.Children.Add(border);
                                            surplusWidth = surplusWidth - width;
                                        }
                                        //TapGestureRecognizer
                                        var tapGestureRecognizer = new TapGestureRecognizer();
                                        // Each chip gets its own recognizer, whose handler closes
                                        // over QueryData and the per-iteration loop variables. The
                                        // same toggling logic also exists as dyq.
                                        label.GestureRecognizers.Add(tapGestureRecognizer);
                                        tapGestureRecognizer.Tapped += (s, es) =>
                                        {
                                            // Every tap queues a reset of the quantity entry and
                                            // LoginClass.Product_Qty to 1, even a tap on a greyed
                                            // chip, because this comes before the greyed check.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ety_number.Text = "1";
                                                LoginClass.Product_Qty = "1";
                                            });
                                            // The tapped option is read back from the label's
                                            // BindingContext, not from the loop variable item1.
                                            var item2 = (s as Label).BindingContext as Specification;                                           
                                            // Chips greyed for zero stock end the handler here.
                                            // Unselected chips use #363636, so they pass this
                                            // check.
                                            if (item2.tColor == Color.FromHex("#ccc"))
                                            {
                                                return;
                                            }
                                            string SpecValueid = string.Empty;
                                            string Specid = string.Empty;
                                            string Imagepath = string.Empty;
                                            // Only the group named by the tapped option's SpecName
                                            // is processed. Within it, the tapped option is
                                            // toggled and every sibling is reset.
                                            foreach (var item3 in QueryData)
                                            {
                                                if (item3.SpecValueName.Equals(item2.SpecName))
                                                {
                                                    foreach (var item4 in item3.Specification)
                                                    {
                                                        if (item4.SpecValueid.Equals(item2.SpecValueid))
                                                        {
                                                            // The toggle is queued on the main thread and
                                                            // decided by the option's current background.
                                                            // Anything other than #f60 means the option is not
                                                            // selected, so the tap selects it.
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                if (item4.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                                {

                                                                    item4.tColor = Color.FromHex("#fff");
                                                                    item4.bColor = Color.FromHex("#f60");
                                                                    // If the group's placeholder is still present, this
                                                                    // is the group's first choice. The placeholder
                                                                    // becomes the value name in lbl_Style.Text and
                                                                    // specname, and the group name in Specvalueid
                                                                    // becomes the value id. For example, choosing 红 (id
                                                                    // 12) in 颜色 turns Specvalueid "颜色,尺码," into
                                                                    // "12,尺码,".
                                                                    if (lbl_Style.Text.Contains("请选择" + item4.SpecName))
                                                                    {
                                                                        lbl_Style.Text = lbl_Style.Text.Replace("请选择" + item4.SpecName, item4.SpecValueName);
                                                                        specname = specname.Replace("请选择" + item4.SpecName, item4.SpecValueName);
                                                                        Specvalueid = Specvalueid.Replace(item4.SpecName, item4.SpecValueid.ToString());
                                                                    }
                                                                    else
                                                                    {
                                                                        // Otherwise the group already has a choice. The
                                                                        // previous value name in topTap is swapped for the
                                                                        // new name in the two text strings, and topSpcid is
                                                                        // swapped for the new id in Specvalueid through
                                                                        // Common.ReplaceListItem.
                                                                        lbl_Style.Text = lbl_Style.Text.Replace(item3.topTap, item4.SpecValueName);

                                                                        Specvalueid = Common.ReplaceListItem(Specvalueid, item3.topSpcid, item4.SpecValueid.ToString());
                                                                        specname = specname.Replace(item3.topTap, item4.SpecValueName);
                                                                    }
                                                                    // If either string has become empty, the handler
                                                                    // stops before the lookup. The chip stays colored as
                                                                    // selected, but topTap and topSpcid are not updated.
                                                                    if (string.IsNullOrEmpty(Specvalueid))
                                                                    {

                                                                        return;
                                                                    }
                                                                    if (string.IsNullOrEmpty(specname))
                                                                    {

                                                                        return;
                                                                    }
                                                                    //查询库存在价格
                                                                    查询库存及价格(specname, Specvalueid);
                                                                    // topTap and topSpcid are recorded only after the
                                                                    // lookup, which already receives the strings holding
                                                                    // the new choice. The next tap in this group depends
                                                                    // on these two values to replace or restore the
                                                                    // group's entry.
                                                                    item3.topTap = item4.SpecValueName;
                                                                    item3.topSpcid = item4.SpecValueid.ToString();
                                                                    //产品规格点击规则 选中与非选中
                                                                    产品规格点击规则(item4.SpecValueid.ToString(), item4.Specid.ToString(), item4.SpecValueName, "",item4.SpecName);
                                                                    // An option that has its own image replaces the
                                                                    // product picture and is stored in
                                                                    // LoginClass.Product_img. Options without an image
                                                                    // keep the current picture.
                                                                    if (!string.IsNullOrEmpty(item4.Imagepath))
                                                                    {
                                                                        img_ProductImg.Source = item4.Imagepath;
                                                                        LoginClass.Product_img = item4.Imagepath;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Deselecting returns the chip to the unselected
                                                                    // colors before the scan below. The collected lists
                                                                    // therefore hold only the options still selected in
                                                                    // any group.
                                                                    item4.tColor = Color.FromHex("#363636");
                                                                    item4.bColor = Color.FromHex("#f7f7f7");
                                                                    foreach (var item5 in QueryData)
                                                                    {
                                                                        foreach (var item6 in item5.Specification)
                                                                        {
                                                                            if (item6.bColor == Color.FromHex("#f60"))
                                                                            {
                                                                                // Ids are joined with a trailing comma, and the last
                                                                                // comma is cut below. With 12 and 30 still selected,
                                                                                // SpecValueid becomes "12,30". If nothing remains
                                                                                // selected, both lists stay empty strings.
                                                                                SpecValueid = SpecValueid + item6.SpecValueid.ToString() + ",";
                                                                                Specid = Specid + item6.Specid.ToString() + ",";
                                                                            }
                                                                        }
                                                                    }
                                                                    if (!string.IsNullOrEmpty(SpecValueid))
                                                                    {
                                                                        SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                                                    }
                                                                    if (!string.IsNullOrEmpty(Specid))
                                                                    {
                                                                        Specid = Specid.Substring(0, Specid.Length - 1);
                                                                    }
                                                                    //产品规格点击规则 选中与非选中
                                                                    Device.BeginInvokeOnMainThread(() =>
                                                                    {
                                                                        // Once a group loses its choice, the submit button
                                                                        // is disabled and its text turned black; dys
                                                                        // performs the same two steps.
                                                                        btn_Submit.IsEnabled = false;
                                                                        btn_Submit.TextColor = Color.Black;
                                                                    });
                                                                    // The group's entry goes back to its build-time
                                                                    // form: topTap becomes "请选择" plus the group name in
                                                                    // the two text strings, and topSpcid becomes the
                                                                    // group name in Specvalueid. topTap and topSpcid
                                                                    // themselves keep their old values.
                                                                    lbl_Style.Text = lbl_Style.Text.Replace(item3.topTap, "请选择" + item4.SpecName);
                                                                    Specvalueid = Common.ReplaceListItem(Specvalueid, item3.topSpcid, item4.SpecName);
                                                                    specname = specname.Replace(item3.topTap, "请选择"+ item4.SpecName);
                                                                    // For a deselect, the rules call gets the remaining
                                                                    // selection lists, an empty value name and the
                                                                    // "disabled" flag.
                                                                    产品规格点击规则(SpecValueid, Specid, "", "disabled", item4.SpecName);
                                                                }

                                                            });                                                            
                                                        }
                                                        else
                                                        {
                                                            // Every other option in the tapped group is reset to
                                                            // the unselected colors. Greyed options are
                                                            // excluded, so they keep #ccc and stay untappable.
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                if (item4.tColor != Color.FromHex("#ccc"))
                                                                {
                                                                    item4.tColor = Color.FromHex("#363636");
                                                                    item4.bColor = Color.FromHex("#f7f7f7");
                                                                }
                                                            });
                                                        }

                                                    }

                                                }
                                                // This reset runs for every group in QueryData, not
                                                // only the tapped one, and sets Proint to 0 on each
                                                // option.
                                                foreach (var item5 in item3.Specification)
                                                {
                                                    item5.Proint = 0;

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
                        // With no option groups returned, the submit button is enabled only when
                        // the count field converts to an integer greater than 1. A value that
                        // Convert.ToInt32 cannot convert throws into the catch.
                        if (Convert.ToInt32(count) > 1)
                        {
                            btn_Submit.IsEnabled = true;
                            LoginClass.Product_Qty = "1";
                            // The 立即购买 flag picks which of the two captions the button shows.
                            if (立即购买)
                            {
                                btn_Submit.Text = "立即购买";
                            }
                            else
                            {
                                btn_Submit.Text = "加入红包袋";
                            }

                        }
                    }
                }
                catch
                {

                }
            });
        }
        /// <summary>
        /// Tap handler for an option chip: toggles the chip, rewrites the selection summary, then
        /// runs the price/stock lookup and the selection rules. It has the same logic as the inline
        /// handler in 单选产品规格默认广播.
        /// </summary>
        private void dyq(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ety_number.Text = "1";
                LoginClass.Product_Qty = "1";
            });
            // dyq must be attached to a Label whose BindingContext is a Specification. Any other
            // sender makes the cast yield null before the colors are read.
            var item2 = (sender as Label).BindingContext as Specification;
            if (item2.tColor == Color.FromHex("#ccc"))
            {
                return;
            }
            string SpecValueid = string.Empty;
            string Specid = string.Empty;
            string Imagepath = string.Empty;
            // QueryData must already be filled by 单选产品规格默认广播. The toggle for the tapped option and
            // the resets of its siblings are each queued separately on the main thread.
            foreach (var item3 in QueryData)
            {
                if (item3.SpecValueName.Equals(item2.SpecName))
                {
                    foreach (var item4 in item3.Specification)
                    {
                        if (item4.SpecValueid.Equals(item2.SpecValueid))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Selection is detected here by comparing the string forms of
                                // bColor and #f60. The deselect scan below compares the Color
                                // values directly.
                                if (item4.bColor.ToString() != Color.FromHex("#f60").ToString())
                                {
                                    item4.tColor = Color.FromHex("#fff");
                                    item4.bColor = Color.FromHex("#f60");
                                    if (lbl_Style.Text.Contains("请选择" + item4.SpecName))
                                    {
                                        lbl_Style.Text = lbl_Style.Text.Replace("请选择" + item4.SpecName, item4.SpecValueName);
                                        specname = specname.Replace("请选择" + item4.SpecName, item4.SpecValueName);
                                        Specvalueid = Specvalueid.Replace(item4.SpecName, item4.SpecValueid.ToString());
                                    }
                                    else
                                    {
                                        lbl_Style.Text = lbl_Style.Text.Replace(item3.topTap, item4.SpecValueName);

                                        // On a repeat choice, Specvalueid is edited with
                                        // ReplaceListItem and the stored topSpcid. On a first
                                        // choice, plain string.Replace on the group name is used
                                        // instead.
                                        Specvalueid = Common.ReplaceListItem(Specvalueid, item3.topSpcid, item4.SpecValueid.ToString());
                                        specname = specname.Replace(item3.topTap, item4.SpecValueName);
                                    }
                                    if (string.IsNullOrEmpty(Specvalueid))
                                    {

                                        return;
                                    }
                                    if (string.IsNullOrEmpty(specname))
                                    {

                                        return;
                                    }
                                    //查询库存在价格
                                    查询库存及价格(specname, Specvalueid);
                                    // Recording the new choice here lets a later tap in the same
                                    // group find the exact text and id to swap out.
                                    item3.topTap = item4.SpecValueName;
                                    item3.topSpcid = item4.SpecValueid.ToString();
                                    //产品规格点击规则 选中与非选中
                                    产品规格点击规则(item4.SpecValueid.ToString(), item4.Specid.ToString(), item4.SpecValueName, "", item4.SpecName);

                                    if (!string.IsNullOrEmpty(item4.Imagepath))
                                    {
                                        img_ProductImg.Source = item4.Imagepath;
                                        LoginClass.Product_img = item4.Imagepath;
                                    }
                                }
                                else
                                {
                                    item4.tColor = Color.FromHex("#363636");
                                    item4.bColor = Color.FromHex("#f7f7f7");
                                    foreach (var item5 in QueryData)
                                    {
                                        foreach (var item6 in item5.Specification)
                                        {
                                            // An option counts as still selected only if its
                                            // background equals #f60 exactly.
                                            if (item6.bColor == Color.FromHex("#f60"))
                                            {
                                                SpecValueid = SpecValueid + item6.SpecValueid.ToString() + ",";
                                                Specid = Specid + item6.Specid.ToString() + ",";
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(SpecValueid))
                                    {
                                        SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                    }
                                    if (!string.IsNullOrEmpty(Specid))
                                    {
                                        Specid = Specid.Substring(0, Specid.Length - 1);
                                    }
                                    //产品规格点击规则 选中与非选中
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        btn_Submit.IsEnabled = false;
                                        btn_Submit.TextColor = Color.Black;
                                    });
                                    // The group's entry is restored to its placeholder form,
                                    // matching what the picker build wrote for it.
                                    lbl_Style.Text = lbl_Style.Text.Replace(item3.topTap, "请选择" + item4.SpecName);
                                    Specvalueid = Common.ReplaceListItem(Specvalueid, item3.topSpcid, item4.SpecName);
                                    specname = specname.Replace(item3.topTap, "请选择" + item4.SpecName);
                                    产品规格点击规则(SpecValueid, Specid, "", "disabled", item4.SpecName);
                                }

                            });

                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Siblings that are greyed for zero stock keep #ccc. All others
                                // return to the unselected colors.
                                if (item4.tColor != Color.FromHex("#ccc"))
                                {
                                    item4.tColor = Color.FromHex("#363636");
                                    item4.bColor = Color.FromHex("#f7f7f7");
                                }
                            });
                        }

                    }

                }
                foreach (var item5 in item3.Specification)
                {
                    // Proint is cleared on every option of every group on each tap, whatever the
                    // tapped group.
                    item5.Proint = 0;

                }

            }
        }
       /// <summary>
       /// 初始化数量
       /// </summary>
        private void dyr()
        {
            // The visible quantity entry and the shared LoginClass.Product_Qty are set together so
            // they agree. The tap handlers do the same inline.
            ety_number.Text = "1";
            LoginClass.Product_Qty = "1";
        }
        private void dys()
        {
            // These are the same two steps the deselect branch performs inline when a group's
            // choice is removed.
            btn_Submit.IsEnabled = false;
            btn_Submit.TextColor = Color.Black;
        }
        /// <summary>
        /// 产品规格获取失败
        /// </summary>
        private void 单选产品默认规格(object ErrorData, string Error)
        {
            // Only a toast is shown. The picker is not built, and QueryData and the selection
            // strings keep whatever they held.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Show_Toast("产品规格获取失败");
            });
        }
    }
}
