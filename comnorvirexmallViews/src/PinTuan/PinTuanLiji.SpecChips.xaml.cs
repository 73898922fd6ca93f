/*
 * Builds the product-spec picker for this page from a spec list loaded from JSON and keeps the
 * purchase selection in step with taps. OnSpecLoaded runs on the main thread and draws one header
 * label per spec group. Under each header it lays out the group's options as bordered chips that
 * wrap across rows by screen width. It also seeds three parallel comma-terminated strings with one
 * slot per group: the visible lbl_Style text, specname and Specvalueid. Each chip tap selects or
 * clears one option per group and rewrites that group's slot in all three strings. It then hands
 * the result to 查询库存及价格 and 产品规格点击规则, and OnSpecTapped repeats the same tap logic as a standalone
 * handler.
 */
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanLiji : ContentPage
    {
        /// <summary>
        /// Takes the loaded spec payload and builds the group headers and chips. It only appends to
        /// lbl_Style, Specvalueid, specname and Stack_Spec, so running it again on the same page
        /// adds a second set of slots and chips.
        /// </summary>
        private void OnSpecLoaded(object JsonData, string Jsonee)
        {
            // All of the work below creates and changes views, so the whole body is queued onto
            // the UI thread.
            Device.BeginInvokeOnMainThread(delegate
            {
                // QueryData must be set here before any tap arrives, because every tap handler
                // walks it to find the group and the options to update.
                var list = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");
                if (list.Count > 0)
                {
                    this.QueryData = list;
                    // Resets the shared quantity to one whenever a fresh spec list arrives.
                    LoginClass.Product_Qty = "1";
                    if (this.QueryData.Count > 0)
                    {
                        foreach (SpecificationProudct item in this.QueryData)
                        {
                            Label lbl_Style = this.lbl_Style;
                            // Seeds this group's slot in the three parallel strings. For groups
                            // Color and Size, lbl_Style gains "请选择Color,请选择Size,", specname gains
                            // the same text, and Specvalueid gains "Color,Size,". The group name
                            // stands in for the id until an option is picked.
                            lbl_Style.Text = lbl_Style.Text + "请选择" + item.SpecValueName + ",";
                            this.Specvalueid = this.Specvalueid + item.SpecValueName + ",";
                            this.specname = this.specname + "请选择" + item.SpecValueName + ",";
                            Label label = new Label
                            {
                                Text = item.SpecValueName,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                LineBreakMode = LineBreakMode.NoWrap,
                                TextColor = Color.Black,
                                FontSize = 14.0
                            };
                            StackLayout stackLayout = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            stackLayout.BackgroundColor = Color.Transparent;
                            stackLayout.Spacing = 10.0;
                            StackLayout ss = stackLayout;
                            // Each group gets its header label followed by its first chip row.
                            // Rows added later for wrapping go after it, so they also sit below
                            // this header.
                            this.Stack_Spec.Children.Add(label);
                            this.Stack_Spec.Children.Add(ss);
                            // The screen width, less 20, is split into 26 units, and chip widths
                            // are counted in these units per character. On a 360-wide screen one
                            // unit is 340/26, about 13.08.
                            double wwith = (App.ScreenWidth - 20.0) / 26.0;
                            double screen = App.ScreenWidth;
                            // cut holds the width left on the current row and starts at the full
                            // screen width for each group.
                            double cut = screen;
                            foreach (var speck in item.Specification)
                            {
                                // Only options whose SpecName equals this group's SpecValueName
                                // become chips here, so a shared option list is filtered per
                                // group.
                                if (speck.SpecName == item.SpecValueName)
                                {
                                    Border border = new Border
                                    {
                                        HorizontalOptions = LayoutOptions.Fill,
                                        VerticalOptions = LayoutOptions.Fill,
                                        CornerRadius = 30.0
                                    };
                                    // iOS gets half the corner radius (15 instead of 30).
                                    if (Device.RuntimePlatform.ToString() == "iOS")
                                    {
                                        border.CornerRadius = 15.0;
                                    }
                                    string str4 = speck.SpecValueName;
                                    // Names longer than 24 characters are cut to their first 20
                                    // characters plus "..". Names of 21 to 24 characters are kept
                                    // whole.
                                    if (str4.Length > 24)
                                    {
                                        str4 = str4.Substring(0, 20) + "..";
                                    }
                                    Label lab = new Label
                                    {
                                        Text = " " + str4 + " ",
                                        FontSize = 13.0,
                                        HorizontalTextAlignment = TextAlignment.Center,
                                        BackgroundColor = Color.White,
                                        LineBreakMode = LineBreakMode.NoWrap,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        BindingContext = speck,
                                        HeightRequest = App.ScreenWidth / 13.0
                                    };
                                    // An option with zero stock is drawn in grey text. The tap
                                    // handlers treat that grey colour as "not selectable" and
                                    // return early.
                                    if (speck.GoodsStock.Equals(0))
                                    {
                                        speck.tColor = Color.FromHex("#ccc");
                                        speck.index = 1;
                                    }
                                    // The chip's colours are bound to the option's bColor and
                                    // tColor, so the tap handlers restyle a chip just by setting
                                    // those properties on its Specification.
                                    lab.SetBinding(VisualElement.BackgroundColorProperty, "bColor");
                                    lab.SetBinding(Label.TextColorProperty, "tColor");
                                    border.Content = lab;
                                    double si = 0.0;
                                    // Width counts the padding spaces, so " Red " has length 5 and
                                    // gets the 5-unit minimum of about 65.4. It then takes about
                                    // 75.4 of row space including the 10 gap.
                                    if (lab.Text.Length <= 5)
                                    {
                                        lab.WidthRequest = wwith * 5.0;
                                        si = wwith * 5.0 + 10.0;
                                    }
                                    else
                                    {
                                        lab.WidthRequest = (double)lab.Text.Length * wwith;
                                        si = (double)lab.Text.Length * wwith + 10.0;
                                    }
                                    // When this chip's footprint exceeds the room left, a new row
                                    // is added with spacing 5 and the budget is reset. With
                                    // 75.4-wide chips on a 360 screen, the room goes 360, 284.6,
                                    // 209.2, 133.8, 58.4, so the fifth chip starts a new row.
                                    if (si > cut)
                                    {
                                        StackLayout stackLayout2 = new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.FillAndExpand
                                        };
                                        stackLayout2.BackgroundColor = Color.Transparent;
                                        stackLayout2.Spacing = 5.0;
                                        StackLayout hengS1 = stackLayout2;
                                        this.Stack_Spec.Children.Add(hengS1);
                                        ss = hengS1;
                                        cut = screen;
                                    }
                                    ss.Children.Add(border);
                                    // The budget is reduced after placement, so a chip wider than
                                    // the whole screen still goes onto a fresh row alone.
                                    cut -= si;
                                    TapGestureRecognizer selec = new TapGestureRecognizer();
                                    lab.GestureRecognizers.Add(selec);
                                    // The tap handler finds the tapped option through the label's
                                    // BindingContext. Its logic matches OnSpecTapped, which
                                    // documents the slot bookkeeping.
                                    selec.Tapped += delegate (object sender, EventArgs e)
                                    {
                                        Device.BeginInvokeOnMainThread(delegate
                                        {
                                            LoginClass.Product_Qty = "1";
                                        });
                                        // The sender is the chip label, and its BindingContext was
                                        // set to its Specification when the chip was built.
                                        var spec1 = (sender as Label).BindingContext as Specification;
                                        // Grey text marks an out-of-stock option, so the tap is
                                        // ignored and nothing else changes.
                                        if (spec1.tColor == Color.FromHex("#ccc"))
                                        {
                                            return;
                                        }
                                        string SpecValueid = string.Empty;
                                        string Specid = string.Empty;
                                        // Only the group whose SpecValueName matches the tapped
                                        // option's SpecName is restyled. The Proint reset further
                                        // down still runs for every group.
                                        foreach (SpecificationProudct lm in this.QueryData)
                                        {
                                            if (lm.SpecValueName.Equals(spec1.SpecName))
                                            {
                                                foreach (Specification item1 in lm.Specification)
                                                {
                                                    // Each branch is queued as its own UI-thread
                                                    // delegate, so these changes run after the loop and
                                                    // the Proint reset have finished.
                                                    if (item1.SpecValueid.Equals(spec1.SpecValueid))
                                                    {
                                                        Device.BeginInvokeOnMainThread(delegate
                                                        {
                                                            // This branch selects an option that is not already
                                                            // orange. The else branch below clears an orange
                                                            // option, so tapping a chip twice toggles it.
                                                            if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                            {
                                                                item1.tColor = Color.FromHex("#fff");
                                                                item1.bColor = Color.FromHex("#f60");
                                                                // The "请选择" prefix still being in the label means
                                                                // this group had no selection yet. In that case the
                                                                // placeholder is replaced directly, and the bare
                                                                // group name in Specvalueid is replaced with the
                                                                // option id.
                                                                if (this.lbl_Style.Text.Contains("请选择" + item1.SpecName))
                                                                {
                                                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                                                    this.specname = this.specname.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                                                    this.Specvalueid = this.Specvalueid.Replace(item1.SpecName, item1.SpecValueid.ToString());
                                                                }
                                                                else
                                                                {
                                                                    // The group already had a selection, so the previous
                                                                    // value, remembered in topTap and topSpcid, is
                                                                    // swapped for the new one. For example, "7,Size,"
                                                                    // becomes "8,Size," when id 8 replaces id 7.
                                                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace(lm.topTap, item1.SpecValueName);
                                                                    this.Specvalueid = ReplaceSlot(this.Specvalueid, lm.topSpcid, item1.SpecValueid.ToString());
                                                                    this.specname = this.specname.Replace(lm.topTap, item1.SpecValueName);
                                                                }
                                                                // Emptied slot strings stop processing before the
                                                                // stock query, and topTap and topSpcid then keep
                                                                // their old values.
                                                                if (string.IsNullOrEmpty(this.Specvalueid))
                                                                {
                                                                    return;
                                                                }
                                                                if (string.IsNullOrEmpty(this.specname))
                                                                {
                                                                    return;
                                                                }
                                                                // Queries with the full slot strings, which may
                                                                // still hold placeholders for groups that are not
                                                                // yet chosen.
                                                                this.查询库存及价格(this.specname, this.Specvalueid);
                                                                // Remembers this choice so the next change or clear
                                                                // in the group can find its text and id slot.
                                                                lm.topTap = item1.SpecValueName;
                                                                lm.topSpcid = item1.SpecValueid.ToString();
                                                                this.产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                                                                // A spec-specific image replaces the product
                                                                // thumbnail. The same "_100x100.jpg" path is shared
                                                                // through LoginClass.Product_img.
                                                                if (!string.IsNullOrEmpty(item1.Imagepath))
                                                                {
                                                                    this.img_ProductImg.Source = item1.Imagepath + "_100x100.jpg";
                                                                    LoginClass.Product_img = item1.Imagepath + "_100x100.jpg";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Clearing the selection restores the normal colours
                                                                // before the scan, so the cleared option is not
                                                                // counted as selected.
                                                                item1.tColor = Color.FromHex("#363636");
                                                                item1.bColor = Color.FromHex("#f7f7f7");
                                                                // Collects every option still shown orange across
                                                                // all groups. For two picks with ids 7 and 12 it
                                                                // builds "7,12," and the trim below turns that into
                                                                // "7,12".
                                                                foreach (SpecificationProudct TopNews in this.QueryData)
                                                                {
                                                                    foreach (Specification t in TopNews.Specification)
                                                                    {
                                                                        if (t.bColor == Color.FromHex("#f60"))
                                                                        {
                                                                            SpecValueid += t.SpecValueid.ToString() + ",";
                                                                            Specid += t.Specid.ToString() + ",";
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
                                                                // With a group cleared the selection is incomplete,
                                                                // so submit is disabled and its text turned black.
                                                                Device.BeginInvokeOnMainThread(delegate
                                                                {
                                                                    this.btn_Submit.IsEnabled = false;
                                                                    this.btn_Submit.TextColor = Color.Black;
                                                                });
                                                                // Puts the placeholder back into this group's slot.
                                                                // Specvalueid gets the bare group name again,
                                                                // restoring the form it had at load.
                                                                this.lbl_Style.Text = this.lbl_Style.Text.Replace(lm.topTap, "请选择" + item1.SpecName);
                                                                this.Specvalueid = ReplaceSlot(this.Specvalueid, lm.topSpcid, item1.SpecName);
                                                                this.specname = this.specname.Replace(lm.topTap, "请选择" + item1.SpecName);
                                                                this.产品规格点击规则(SpecValueid, Specid, "", "disabled", item1.SpecName);
                                                            }
                                                        });
                                                    }
                                                    else
                                                    {
                                                        // Other options in the tapped group lose their
                                                        // highlight so that only one stays selected per
                                                        // group. Grey out-of-stock options keep their grey
                                                        // text.
                                                        Device.BeginInvokeOnMainThread(delegate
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
                                            // Runs for every group, not just the tapped one, and
                                            // runs at once, before the queued colour changes.
                                            foreach (Specification on in lm.Specification)
                                            {
                                                on.Proint = 0;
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
                    // With no spec groups there is nothing to choose, so submit is enabled
                    // straight away, but only when KuCun converts to a value above zero.
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        if (Convert.ToDecimal(this.KuCun) > 0m)
                        {
                            this.btn_Submit.IsEnabled = true;
                            this.btn_Submit.Text = "确定";
                            this.btn_Submit.BackgroundColor = Color.FromHex("#af2828");
                            this.btn_Submit.TextColor = Color.White;
                        }
                    });
                }
            });
        }
        /// <summary>
        /// Handles a chip tap with the same select, switch and clear rules as the handler attached
        /// in OnSpecLoaded. It expects QueryData to be loaded and the sender to be a Label whose
        /// BindingContext is a Specification.
        /// </summary>
        private void OnSpecTapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(delegate
            {
                LoginClass.Product_Qty = "1";
            });
            // A sender that is not a Label, or a context that is not a Specification, gives null
            // here and fails on the next line.
            var spec1 = (sender as Label).BindingContext as Specification;
            if (spec1.tColor == Color.FromHex("#ccc"))
            {
                return;
            }
            string SpecValueid = string.Empty;
            string Specid = string.Empty;
            foreach (SpecificationProudct lm in this.QueryData)
            {
                if (lm.SpecValueName.Equals(spec1.SpecName))
                {
                    foreach (Specification item1 in lm.Specification)
                    {
                        // The tapped option is matched by SpecValueid within its group. Every
                        // other option in that group falls to the reset branch.
                        if (item1.SpecValueid.Equals(spec1.SpecValueid))
                        {
                            Device.BeginInvokeOnMainThread(delegate
                            {
                                // Colours are compared as strings here but with == in the scan
                                // below. Both compare against the orange set on selection.
                                if (item1.bColor.ToString() != Color.FromHex("#f60").ToString())
                                {
                                    item1.tColor = Color.FromHex("#fff");
                                    item1.bColor = Color.FromHex("#f60");
                                    if (this.lbl_Style.Text.Contains("请选择" + item1.SpecName))
                                    {
                                        this.lbl_Style.Text = this.lbl_Style.Text.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                        this.specname = this.specname.Replace("请选择" + item1.SpecName, item1.SpecValueName);
                                        this.Specvalueid = this.Specvalueid.Replace(item1.SpecName, item1.SpecValueid.ToString());
                                    }
                                    else
                                    {
                                        this.lbl_Style.Text = this.lbl_Style.Text.Replace(lm.topTap, item1.SpecValueName);
                                        this.Specvalueid = ReplaceSlot(this.Specvalueid, lm.topSpcid, item1.SpecValueid.ToString());
                                        this.specname = this.specname.Replace(lm.topTap, item1.SpecValueName);
                                    }
                                    // These checks sit after the slot rewrite, so an empty string
                                    // leaves the new colours in place but skips the query and
                                    // rules call.
                                    if (string.IsNullOrEmpty(this.Specvalueid))
                                    {
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(this.specname))
                                    {
                                        return;
                                    }
                                    this.查询库存及价格(this.specname, this.Specvalueid);
                                    lm.topTap = item1.SpecValueName;
                                    lm.topSpcid = item1.SpecValueid.ToString();
                                    this.产品规格点击规则(item1.SpecValueid.ToString(), item1.Specid.ToString(), item1.SpecValueName, "", item1.SpecName);
                                    if (!string.IsNullOrEmpty(item1.Imagepath))
                                    {
                                        this.img_ProductImg.Source = item1.Imagepath + "_100x100.jpg";
                                        LoginClass.Product_img = item1.Imagepath + "_100x100.jpg";
                                    }
                                }
                                else
                                {
                                    item1.tColor = Color.FromHex("#363636");
                                    item1.bColor = Color.FromHex("#f7f7f7");
                                    // The list of remaining selections passed to 产品规格点击规则 is built
                                    // from colour state across all groups, not from the slot
                                    // strings.
                                    foreach (SpecificationProudct TopNews in this.QueryData)
                                    {
                                        foreach (Specification t in TopNews.Specification)
                                        {
                                            if (t.bColor == Color.FromHex("#f60"))
                                            {
                                                SpecValueid += t.SpecValueid.ToString() + ",";
                                                Specid += t.Specid.ToString() + ",";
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
                                    Device.BeginInvokeOnMainThread(delegate
                                    {
                                        this.btn_Submit.IsEnabled = false;
                                        this.btn_Submit.TextColor = Color.Black;
                                    });
                                    // Example with Color slot "Blue" (id 8): lbl_Style
                                    // "Blue,请选择Size," becomes "请选择Color,请选择Size," and Specvalueid
                                    // "8,Size," becomes "Color,Size,".
                                    this.lbl_Style.Text = this.lbl_Style.Text.Replace(lm.topTap, "请选择" + item1.SpecName);
                                    this.Specvalueid = ReplaceSlot(this.Specvalueid, lm.topSpcid, item1.SpecName);
                                    this.specname = this.specname.Replace(lm.topTap, "请选择" + item1.SpecName);
                                    this.产品规格点击规则(SpecValueid, Specid, "", "disabled", item1.SpecName);
                                }
                            });
                        }
                        else
                        {
                            // Resets sibling options only if they are not greyed out, so stock-out
                            // styling survives each tap.
                            Device.BeginInvokeOnMainThread(delegate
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
                // Clears Proint on all options of every group on each tap, including taps that
                // pick the same group again.
                foreach (Specification on in lm.Specification)
                {
                    on.Proint = 0;
                }
            }
        }
        /// <summary>
        /// Replaces a whole comma-terminated slot in a comma-separated list, never part of one.
        /// </summary>
        private static string ReplaceSlot(string list, string oldValue, string newValue)
        {
            // A leading comma is added so that even the first slot is bounded by commas on both
            // sides. With list "13,3," and old value "3", plain Replace with "45" would give
            // "145,45,", while this gives "13,45,". The match relies on the target slot ending in
            // a comma, as the seeded strings do.
            string wrapped = ("," + list).Replace("," + oldValue + ",", "," + newValue + ",");
            // Drops the leading comma added above, so the result keeps the caller's original form.
            return wrapped.Substring(1);
        }
        /// <summary>
        /// Applies the same disabled look the clear branch sets, a disabled button with black text.
        /// </summary>
        private void DisableSubmit()
        {
            this.btn_Submit.IsEnabled = false;
            this.btn_Submit.TextColor = Color.Black;
        }
        /// <summary>
        /// KuCun is converted to decimal, and only a positive value enables submit with the "确定"
        /// label and the red background.
        /// </summary>
        private void EnableSubmitIfInStock()
        {
            if (Convert.ToDecimal(this.KuCun) > 0m)
            {
                this.btn_Submit.IsEnabled = true;
                this.btn_Submit.Text = "确定";
                this.btn_Submit.BackgroundColor = Color.FromHex("#af2828");
                this.btn_Submit.TextColor = Color.White;
            }
        }
        /// <summary>
        /// Any failure to load the spec list shows one fixed toast on the UI thread. It builds no
        /// chips and leaves QueryData unset.
        /// </summary>
        private void OnSpecLoadFailed(object ErrorData, string Error)
        {
            Device.BeginInvokeOnMainThread(delegate
            {
                this.ihud.Show_Toast("产品规格获取失败");
            });
        }
    }
}
