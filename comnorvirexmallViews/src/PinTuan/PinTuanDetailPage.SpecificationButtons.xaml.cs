/*
 * Builds the product's specification picker from server data, or sets the final price and submit
 * button directly when the product has no specifications. Each group gets a title label and rows
 * of tappable option labels that wrap to new rows by estimated width. Tapping an option toggles it
 * and rewrites three shared strings in step: the label text lbl_Style, specname and Specvalueid.
 * Each group's topTap and topSpcid record its current choice so a later tap can find and replace
 * it. After a change the handlers call 查询库存及价格 and 产品规格点击规则 with the current selection.
 */
using AsNum.XFControls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanDetailPage : ContentPage
    {
        public void createSpec(object JsonData)
        {
            // The parsed groups are kept in QueryData so the tap handlers below can walk every
            // group and option long after this method returns.
            List<SpecificationProudct> specList = NetHelper.LoadTry<SpecificationProudct>(JsonData, "SpecificationProudct");

            if (specList.Count > 0)
            {
                // An empty list skips all picker building and goes to the no-specification branch
                // at the end.
                QueryData = specList;

                #region 规格事件

                //重置购买数量
                LoginClass.Product_Qty = "1";
                if (QueryData.Count > 0)
                {
                    // Each group adds a "请选择"+name slot to lbl_Style and specname, and a bare name
                    // slot to Specvalueid. For groups Color and Size, Specvalueid becomes
                    // "Color,Size,"; the tap handler later swaps each name for the chosen option's
                    // id.
                    foreach (var specGroup in QueryData)
                    {
                        //显示规格请选择**,  
                        lbl_Style.Text += "请选择" + specGroup.SpecValueName + ",";                       
                        Specvalueid += specGroup.SpecValueName + ",";
                        specname += "请选择" + specGroup.SpecValueName + ",";                        

                        //规格名称label 
                        Label SpecLabel = new Label
                        {
                            Text = specGroup.SpecValueName,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.NoWrap,
                            TextColor = Color.Black,
                            FontSize = 14
                        };

                        //规格list
                        StackLayout SpecListStack = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Transparent,
                            Spacing = 10
                        };

                        // The title and its first option row are added in order, so options appear
                        // directly under their group's title.
                        Stack_Spec.Children.Add(SpecLabel);
                        Stack_Spec.Children.Add(SpecListStack);

                        // Option widths are measured in units of a 26th of the screen less 20. On
                        // a 360-wide screen a unit is 340/26 ≈ 13.08.
                        double Width_Screenwidth = (App.ScreenWidth - 20) / 26;//屏幕平均分26份

                        double mwidth = App.ScreenWidth;//规格字体剩余长度
                        // sywidth is the room left on the current row; it starts at the full
                        // screen width and is reset to it on each new row.
                        double sywidth = mwidth;
                        foreach (var value in specGroup.Specification)
                        {
                            // Only options whose SpecName equals this group's name are drawn in
                            // this group.
                            if (value.SpecName == specGroup.SpecValueName)
                            {
                                //规格按钮背景
                                Border spec_border = new Border
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    VerticalOptions = LayoutOptions.Fill,
                                    CornerRadius = 30
                                };

                                // iOS gets a smaller corner radius than other platforms.
                                if (Device.RuntimePlatform.ToString() == "iOS")
                                {
                                    spec_border.CornerRadius = 15;
                                }

                                string newSpecValueName = value.SpecValueName;  //规格名称
                                // Names longer than 24 characters are cut to 20 plus "..". With
                                // the two padding spaces, a label's text is therefore at most 26
                                // characters.
                                if (newSpecValueName.Length > 24) {
                                    newSpecValueName = newSpecValueName.Substring(0, 20) + "..";
                                }
                                //规格名称
                                Label SpecName = new Label
                                {
                                    Text = " " + newSpecValueName + " ",
                                    FontSize = 13,
                                    BackgroundColor = Color.White,
                                    LineBreakMode = LineBreakMode.NoWrap,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    BindingContext = value,
                                    HeightRequest = (App.ScreenWidth) / 13
                                };
                                // Zero-stock options get grey text and index 1. They stay
                                // tappable, but the tap handler returns early for the grey colour.
                                if (value.GoodsStock.Equals(0))//根据后端库存为0，置灰
                                {
                                    value.tColor = Color.FromHex("#ccc");
                                    value.index = 1;
                                }

                                // Colours come from bindings to the option object, so the handler
                                // changes an option's look by setting its bColor and tColor.
                                SpecName.SetBinding(BackgroundColorProperty, "bColor");
                                SpecName.SetBinding(Label.TextColorProperty, "tColor");

                                spec_border.Content = SpecName;
                                double tempWidth = 0;
                                // Labels of up to 5 characters (padding included) get a fixed
                                // 5-unit width. Longer ones get one unit per character. Each also
                                // reserves 10 extra for spacing, e.g. " Red " → 5 units ≈ 65.4
                                // wide, 75.4 reserved.
                                if (SpecName.Text.Length <= 5)
                                {
                                    SpecName.WidthRequest = Width_Screenwidth * 5;
                                    tempWidth = Width_Screenwidth * 5 + 10;
                                }
                                else
                                {
                                    SpecName.WidthRequest = SpecName.Text.Length * Width_Screenwidth;
                                    tempWidth = SpecName.Text.Length * Width_Screenwidth + 10;
                                }
                                //判断此行是否能放下，如果能就在此行添加规格，如果放不下则新建一行
                                while (true)
                                {
                                    if (tempWidth <= sywidth)
                                    {
                                        // Placing the option shrinks the room left on this row by
                                        // its reserved width.
                                        SpecListStack.Children.Add(spec_border);
                                        sywidth = sywidth - tempWidth;
                                        break;
                                    }
                                    else
                                    {
                                        //新建一行
                                        StackLayout newSpecStackLayout = new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            BackgroundColor = Color.Transparent,
                                            Spacing = 5
                                        };
                                        Stack_Spec.Children.Add(newSpecStackLayout);
                                        // Later options of this group continue on the new row;
                                        // rows added here use spacing 5, not the first row's 10.
                                        SpecListStack = newSpecStackLayout;
                                        sywidth = mwidth;
                                    }
                                }

                                var TapSpecification = new TapGestureRecognizer();
                                // The recognizer is attached to the label, so the sender in Tapped
                                // is that label and its BindingContext is the option.
                                SpecName.GestureRecognizers.Add(TapSpecification);
                                //点击规格切换
                                TapSpecification.Tapped += (sender, e) =>
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Any tap resets the purchase quantity to 1, including
                                        // taps on greyed options.
                                        LoginClass.Product_Qty = "1";
                                    });
                                    var label_tapped = sender as Label;
                                    Specification item1 = label_tapped.BindingContext as Specification;
                                    // Grey text marks an out-of-stock option, and tapping it
                                    // changes nothing.
                                    if (item1.tColor == Color.FromHex("#ccc"))
                                    {
                                        return;
                                    }
                                    string SpecValueid = string.Empty;
                                    string Specid = string.Empty;
                                    // Only the tapped option's group is searched. Its sibling
                                    // options are reset to unselected colours, so at most one
                                    // option per group is selected.
                                    foreach (var item in QueryData)
                                    {
                                        if (item.SpecValueName.Equals(item1.SpecName))
                                        {
                                            foreach (var item2 in item.Specification)
                                            {
                                                // foreach variables are fresh on each iteration, so
                                                // each queued lambda sees its own item and item2.
                                                if (item2.SpecValueid.Equals(item1.SpecValueid))
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        // Orange background means already selected. Tapping
                                                        // a selected option deselects it; tapping anything
                                                        // else selects it.
                                                        if (item2.bColor.ToString() != Color.FromHex("#f60").ToString())
                                                        {
                                                            item2.tColor = Color.FromHex("#fff");
                                                            item2.bColor = Color.FromHex("#f60");
                                                           
                                                                // If the group's placeholder is still shown, nothing
                                                                // in this group was chosen yet. The placeholder is
                                                                // replaced by the value name, and the group-name
                                                                // slot in Specvalueid by the id. Example:
                                                                // "Color,Size," with Red id 12 becomes "12,Size,".
                                                                if (lbl_Style.Text.Contains("请选择" + item2.SpecName))
                                                                {
                                                                    lbl_Style.Text = lbl_Style.Text.Replace("请选择" + item2.SpecName, item2.SpecValueName);
                                                                    specname = specname.Replace("请选择" + item2.SpecName, item2.SpecValueName);
                                                                    Specvalueid = Specvalueid.Replace(item2.SpecName, item2.SpecValueid.ToString());
                                                                }
                                                                else
                                                                {
                                                                    // Otherwise the previously chosen option is swapped
                                                                    // out: its name in topTap becomes the new name.
                                                                    // Common.ReplaceListItem is given the old id from
                                                                    // topSpcid and the new id.
                                                                    lbl_Style.Text = lbl_Style.Text.Replace(item.topTap, item2.SpecValueName);
                                                                    Specvalueid = Common.ReplaceListItem(Specvalueid, item.topSpcid, item2.SpecValueid.ToString());
                                                                    specname = specname.Replace(item.topTap, item2.SpecValueName);
                                                                }

                                                            
                                                            // With an empty Specvalueid or specname the handler
                                                            // stops before querying, and topTap and topSpcid
                                                            // keep their old values.
                                                            if (string.IsNullOrEmpty(Specvalueid))
                                                            {
                                                                return;
                                                            }
                                                            if (string.IsNullOrEmpty(specname))
                                                            {
                                                                return;
                                                            }

                                                            //获取金额
                                                            查询库存及价格(specname, Specvalueid);

                                                            // Recording the choice here is what lets the next
                                                            // tap in this group find the text to replace, or
                                                            // restore the placeholder on deselect.
                                                            item.topTap = item2.SpecValueName;
                                                            item.topSpcid = item2.SpecValueid.ToString();

                                                            // The empty fourth argument is used when selecting;
                                                            // the deselect path passes "disabled".
                                                            产品规格点击规则(item2.SpecValueid.ToString(), item2.Specid.ToString(), item2.SpecValueName, "", item2.SpecName);
                                                            // Only options with an image path change the main
                                                            // product image and LoginClass.Product_img.
                                                            if (!string.IsNullOrEmpty(item2.Imagepath))
                                                            {
                                                                img_ProductImg.Source = item2.Imagepath;
                                                                LoginClass.Product_img = item2.Imagepath;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            item2.tColor = Color.FromHex("#363636");
                                                            item2.bColor = Color.FromHex("#f7f7f7");

                                                            //遍历已选规格
                                                            foreach (var item3 in QueryData)
                                                            {
                                                                foreach (var items in item3.Specification)
                                                                {
                                                                    if (items.bColor == Color.FromHex("#f60"))
                                                                    {
                                                                        SpecValueid += items.SpecValueid.ToString() + ",";
                                                                        Specid += items.Specid.ToString() + ",";
                                                                    }
                                                                }
                                                            }

                                                            //去掉末尾的逗号
                                                            if (!string.IsNullOrEmpty(SpecValueid))
                                                            {
                                                                // Trims the trailing comma: "12,30," becomes
                                                                // "12,30". Empty lists stay empty.
                                                                SpecValueid = SpecValueid.Substring(0, SpecValueid.Length - 1);
                                                            }
                                                            if (!string.IsNullOrEmpty(Specid))
                                                            {
                                                                Specid = Specid.Substring(0, Specid.Length - 1);
                                                            }

                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                // Any deselection disables the submit button,
                                                                // because a group is now unchosen again.
                                                                btn_Submit.IsEnabled = false;

                                                                btn_Submit.TextColor = Color.Black;

                                                            });

                                                            // The deselected value's text is turned back into
                                                            // the "请选择" placeholder, and its id back into the
                                                            // group-name slot. This restores the state a fresh
                                                            // group starts in, so a later pick takes the
                                                            // placeholder path at 177.
                                                            lbl_Style.Text = lbl_Style.Text.Replace(item.topTap, "请选择" + item2.SpecName);
                                                            Specvalueid = Common.ReplaceListItem(Specvalueid, item.topSpcid, item2.SpecName);
                                                            specname = specname.Replace(item.topTap, "请选择" + item2.SpecName);
                                                            产品规格点击规则(SpecValueid, Specid, "", "disabled", item2.SpecName);
                                                        }
                                                    });
                                                }
                                                else
                                                {
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        // Greyed options keep their grey look; other
                                                        // siblings return to the unselected colours.
                                                        if (item2.tColor != Color.FromHex("#ccc"))
                                                        {
                                                            item2.tColor = Color.FromHex("#363636");
                                                            item2.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    });
                                                }
                                            }
                                        }
                                        // This runs for every group in QueryData, not only the
                                        // tapped one, and sets Proint to 0 on all of its options.
                                        foreach (var itembrand in item.Specification)
                                        {
                                            itembrand.Proint = 0;
                                        }
                                    }
                                };
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                // With no specifications, the price and submit button are set only when count
                // converts to a positive decimal.
                if (Convert.ToDecimal(count) > 0)
                {
                    if (Ispintuan)//判断是否拼团商品
                    {
                        decimal yongjin = Convert.ToDecimal(LoginClass.Product_Price);
                        // For group-buy products the price is reduced by tuanzhangWd percent of
                        // Product_Price: price − price × tuanzhangWd/100.
                        decimal tdzf = tuanzhangWd / 100;//拼团抵扣
                        orderMoneny = (yongjin - (yongjin * tdzf)).ToString();
                        lbl_Price.Text = "¥" + orderMoneny;
                    }
                    else
                    {
                        // Non-group-buy products show and order at Product_Price unchanged.
                        lbl_Price.Text = "¥" + LoginClass.Product_Price;
                        orderMoneny = LoginClass.Product_Price;
                    }
                    // With no specifications to choose, the submit button is enabled and styled as
                    // active right away.
                    btn_Submit.IsEnabled = true;
                    btn_Submit.Text = "确定";
                    btn_Submit.BackgroundColor = Color.FromHex("#af2828");
                    btn_Submit.TextColor = Color.White;
                }
            }
        }

        //图片列表项模板
        private DataTemplate CreateImageItemTemplate()
        {
            // The factory runs once for each displayed item, so each item gets its own grid and
            // image.
            return new DataTemplate(() =>
            {
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // A single star row fills the grid's height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                Image image = new Image
                {
                    Aspect = Aspect.AspectFit
                };
                Grid.SetRowSpan(image, 2);
                // The image source comes from the item's ImageUrl, and AspectFit keeps the whole
                // image visible inside the cell.
                image.SetBinding(Image.SourceProperty, "ImageUrl");
                image.SetBinding(BindingContextProperty, ".");

                grid.Children.Add(image);
                return grid;
            });
        }
    }
}
