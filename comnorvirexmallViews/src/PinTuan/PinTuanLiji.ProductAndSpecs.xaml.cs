/*
 * Code for a group-buy product page covering the "guess you like" grid, spec chips, stock and
 * price lookup, order hand-off and a countdown. Each network call follows the same pattern: build
 * a URL from Common.appDomain, attach Completion and Cancel handlers to a fresh AsyncMsg, call
 * NetHelper.GetStringByUrl, and post UI changes through Device.BeginInvokeOnMainThread. 加载商品信息
 * fills shared fields (tuanyuanWD, Endtime, orderMoneny) and LoginClass statics, then starts
 * CountDown. 查询库存及价格 reprices from the chosen specs and stores orderSpecvalueData and
 * orderSpecnam, which btn_Submit_Clicked passes to the order page. LoadSpecificationList fills
 * QueryData, and 产品规格点击规则 recolours its chips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PinTuan
{
    public partial class PinTuanLiji
    {
        /// <summary>
        /// Loads the first page of six group-buy products and replaces productGrid's content with a
        /// two-column grid of cards. On failure it shows an error, and on an empty reply it shows a
        /// toast.
        /// </summary>
        private void GuessLikeData()
        {
            // pageIndex=1 and pageCount=6 fix the grid at up to six cards in three rows of two.
            var url = Common.appDomain + "pintuan/Getpintuanproduct/?pageIndex=1&pageCount=6";
            // One recognizer is shared by every card; the tapped card is identified through its
            // BindingContext, not through the recognizer.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (sender, e) =>
            {
                // The cast relies on each card being the StackLayout whose BindingContext was set
                // to its Models.PinTuan item when the card was built.
                var item = (Models.PinTuan)((StackLayout)sender).BindingContext;
                ViewHelper.OpenPage(new PinTuanDetailPage() { ProductGuid = item.Productguid });
            };
            var asyncMsg = new AsyncMsg();
            asyncMsg.Completion += (obj, ee) =>
            {
                // Reads the "Data" array of the reply into a list. A count of zero is treated as
                // no data rather than as a failure.
                var list = NetHelper.LoadTry<Models.PinTuan>(obj, "Data");
                // The empty case hides the loading panel and returns without touching productGrid,
                // so any earlier content stays on screen.
                if (list.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Stack_Loading.IsVisible = false;
                        ihud.Show_Toast("暂时还没有数据哦");
                    });
                    return;
                }
                // The grid is built completely before being handed to the main thread, so
                // productGrid changes in one step.
                var grid = new Grid() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, RowSpacing = 5 };
                // index_X is the column (0 or 1) and index_Y is the row. Items fill left to right,
                // then wrap.
                int index_X = 0;
                int index_Y = 0;
                foreach (var m in list)
                {
                    // MultiImages is a comma-separated list. Up to three entries get the
                    // "_300x300.jpg" suffix, but only img1 is shown on the card.
                    if (!String.IsNullOrEmpty(m.MultiImages))
                    {
                        var arrayImg = m.MultiImages.Split(',');
                        if (arrayImg[0].Length > 0)
                        {
                            m.img1 = arrayImg[0]+ "_300x300.jpg";
                        }
                        if (arrayImg.Length > 1 && arrayImg[1].Length > 0)
                        {
                            m.img2 = arrayImg[1] + "_300x300.jpg";
                        }
                        if (arrayImg.Length > 2 && arrayImg[2].Length > 0)
                        {
                            m.img3 = arrayImg[2] + "_300x300.jpg";
                        }
                    }
                    // Group price equals shop price minus the tuanyuanWD percentage. For example,
                    // ShopPrice 100 with tuanyuanWD / 100 equal to 0.2 gives 100 - 20 = "80.00".
                    var pintuanesirie = (m.ShopPrice - m.ShopPrice * (m.tuanyuanWD / 100)).ToString("0.00");
                    StackLayout layout22 = new StackLayout { Spacing = 0 };
                    layout22.Padding = new Thickness(0, 5, 0, 5);
                    layout22.Orientation = StackOrientation.Horizontal;
                    layout22.Children.Add(new Label
                    {
                        Text = "¥" + pintuanesirie,
                        FontSize = Controls.Style.TwoFontSize,
                        TextColor = Color.FromHex("#c83015"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    });
                    layout22.Children.Add(new Label
                    {
                        Text = "已拼" + m.tadayNum + "件",
                        FontSize = Controls.Style.TwoFontSize,
                        TextColor = Color.FromHex("#e4e4e4"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    });

                    // BindingContext = m lets the shared tap handler recover the product and open
                    // its detail page by Productguid.
                    var layout2 = new StackLayout { BindingContext = m };
                    layout2.Padding = new Thickness(0, 0, 0, 10);
                    layout2.HorizontalOptions = LayoutOptions.Fill;
                    // Each card asks for half the screen width. The image height (ScreenWidth -
                    // 25) / 2 keeps the picture close to square within that width.
                    layout2.WidthRequest =App.ScreenWidth / 2;
                    layout2.Spacing = 5;
                    layout2.Children.Add(new Image { Source = m.img1, HeightRequest = (App.ScreenWidth - 25) / 2 });
                    layout2.Children.Add(new Label
                    {
                        Text = m.name,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        FontSize = Controls.Style.TwoFontSize,
                        TextColor = Color.FromHex("#666666"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand
                    });
                    layout2.Children.Add(layout22);

                    var result = layout2;
                    // Adding the same recognizer instance to every card means one handler serves
                    // all cards.
                    result.GestureRecognizers.Add(tgr);
                    // Cards land at (0,0), (1,0), (0,1), (1,1) and so on. Six items therefore fill
                    // three rows.
                    grid.Children.Add(result, index_X, index_Y);
                    index_X++;
                    // Once the second column is used, the next card wraps to column 0 of a new
                    // row.
                    if (index_X > 1)
                    {
                        index_X = 0;
                        index_Y++;
                    }
                }
                // Clearing before adding means repeated calls replace the grid instead of stacking
                // a new one under the old.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    // Only productGrid's children are replaced. The loading panel is hidden in the
                    // same main-thread step.
                    productGrid.Children.Clear();
                    productGrid.Children.Add(grid);
                });
            };
            asyncMsg.Cancel += (obj, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Stack_Loading.IsVisible = false;
                    ihud.Show_Error("服务端接口访问失败，请检查网络:" + ee);
                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
            // This is queued right after the request is sent, not inside Completion, so the HUD is
            // dismissed without waiting for the reply.
            Device.BeginInvokeOnMainThread(() =>
            {
                ihud.Dismiss();
            });
        }

        /// <summary>
        /// Prices and checks stock for the chosen spec combination, then enables or disables the
        /// submit button. It also stores orderSpecvalueData, orderSpecnam and orderMoneny for
        /// btn_Submit_Clicked. Both arguments are expected to end with one trailing separator
        /// character, which is trimmed.
        /// </summary>
        private void 查询库存及价格(string specname1, string Specvalueid1)
        {
            // While lbl_Style still contains the "请选择" prompt, no query is sent and the stored
            // order fields keep their earlier values.
            if (lbl_Style.Text.Contains("请选择"))
                return;
            // Drops the last character, the trailing comma. For example, "A,B," becomes "A,B".
            specname1 = specname1.Substring(0, specname1.Length - 1);
            if (string.IsNullOrEmpty(Specvalueid1))
                return;
            // Same trim for the value ids. For example, "11,22," becomes "11,22".
            Specvalueid1 = Specvalueid1.Substring(0, Specvalueid1.Length - 1);
            var Specname_tu = specname1.Split(',');
            var specvalueid_tu = Specvalueid1.Split(',');
            var specvalueData = string.Empty;
            // Pairs names and ids by position and skips pairs where either side is empty. "A,B"
            // with "11,22" builds "A,11|B,22|".
            for (int i = 0; i < Specname_tu.Length; i++)
            {
                if (!string.IsNullOrEmpty(Specname_tu[i]) && !string.IsNullOrEmpty(specvalueid_tu[i]))
                {
                    specvalueData += Specname_tu[i] + "," + specvalueid_tu[i] + "|";
                }
            }
            // Removes the final "|", so the example becomes "A,11|B,22". This string is both the
            // query's Detail parameter and the stored orderSpecvalueData.
            specvalueData = specvalueData.Substring(0, specvalueData.Length - 1);
            // These are stored before the request, so they reflect the selection even if the
            // request later fails.
            orderSpecvalueData = specvalueData;
            orderSpecnam = specname1;
            // The Detail string is appended to the URL as built, with no encoding step in this
            // code.
            var url = Common.appDomain + "Specification/" + ProductGuid + "?Detail=" + specvalueData;
            var asynMsg = new AsyncMsg();
            asynMsg.Completion += (senders, ee) =>
            {
                JObject JsonData1 = NetHelper.LoadTryTwo(senders.ToString());
                // The "Specification" node of the reply becomes a SpecificationProudct_New. A null
                // result is handled as an unavailable product in the else branch.
                SpecificationProudct_New specNew = Newtonsoft.Json.JsonConvert.DeserializeObject<SpecificationProudct_New>(JsonData1["Specification"].ToString());
                if (specNew != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // A GoodsPrice of exactly 0.00 means the spec has no own price, so the
                        // product-level LoginClass.Product_Price is used instead.
                        if (specNew.GoodsPrice.Equals(0.00M))
                        {
                            // In group-buy mode the fallback price gets the tuanyuanWD percentage
                            // off. It is formatted with ToString() rather than "0.00", so the
                            // decimal places come from the computed value.
                            if (Ispintuan)
                            {
                                decimal priceP = Convert.ToDecimal(LoginClass.Product_Price);//成本价
                                orderMoneny = (priceP - (priceP * (tuanyuanWD / 100))).ToString();
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                orderMoneny = LoginClass.Product_Price;
                            }
                        }
                        else
                        {
                            if (Ispintuan)
                            {
                                // The spec's own price with the group discount applied. For
                                // example, GoodsPrice 50 with tuanyuanWD / 100 equal to 0.1 gives
                                // "45.00".
                                orderMoneny = (specNew.GoodsPrice - specNew.GoodsPrice*(tuanyuanWD / 100)).ToString("0.00");
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + specNew.GoodsPrice.ToString("0.00");
                                orderMoneny = specNew.GoodsPrice.ToString("0.00");
                            }

                        }
                        // lbl_Stock_Hid keeps the raw stock number as text, apart from the
                        // formatted label shown to the user.
                        lbl_Stock.Text = "库存" + specNew.GoodsStock + "件";
                        var KuCun = specNew.GoodsStock;
                        lbl_Stock_Hid.Text = KuCun.ToString();
                        btn_Submit.IsEnabled = true;
                        btn_Submit.Text = "立即拼团";
                        btn_Submit.BackgroundColor = Color.FromHex("#af2828");
                        btn_Submit.TextColor = Color.White;
                        // The button is first reset to its enabled state and then overridden here
                        // when stock is below 1. A spec that comes back in stock is therefore
                        // re-enabled on the next query.
                        if (KuCun < 1)
                        {
                            btn_Submit.IsEnabled = false;
                            btn_Submit.Text = "商品已下架";
                            btn_Submit.BackgroundColor = Color.FromHex("#9e9e9e");
                            btn_Submit.TextColor = Color.Black;
                            // When out of stock the price reverts to the product-level price, even
                            // if the spec had its own GoodsPrice.
                            if (Ispintuan)
                            {
                                decimal priceP = Convert.ToDecimal(LoginClass.Product_Price);//成本价
                                orderMoneny = (priceP - (priceP * (tuanyuanWD / 100))).ToString();
                                lbl_Price.Text = "¥" + orderMoneny;
                            }
                            else
                            {
                                lbl_Price.Text = "¥" + LoginClass.Product_Price;
                                orderMoneny = LoginClass.Product_Price;
                            }
                        }
                    });
                }
                else
                {
                    // When no Specification object comes back, the button is disabled and the
                    // stock shows zero. The price label switches to the "RMB:" prefix with the
                    // product-level price.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Submit.IsEnabled = false;
                        btn_Submit.Text = "商品已下架";
                        btn_Submit.BackgroundColor = Color.FromHex("#9e9e9e");
                        btn_Submit.TextColor = Color.Black;
                        lbl_Stock.Text = "库存:0件";
                        lbl_Price.Text = "RMB:" + LoginClass.Product_Price;
                    });
                }
            };
            asynMsg.Cancel += (error, tage) =>
            {
                ihud.Show_Toast("当前网络不可用");
            };

            NetHelper.GetStringByUrl(url, asynMsg);
        }
        /// <summary>
        /// Recolours spec chips in QueryData after a chip is tapped. Chips whose background is
        /// #f60, which the code treats as checked, and chips with index 1 keep their colours. Chips
        /// returned by the stock service are greyed to #ccc and get Proint = 1.
        /// </summary>
        private void 产品规格点击规则(string specname, string specid, string name, string disabled,string 大类)
        {
            // An empty specname means nothing to query. Every chip not marked #f60 and with index
            // other than 1 goes back to the default text and background colours.
            if (string.IsNullOrEmpty(specname))
            {
                foreach (var item1 in QueryData)
                {
                    foreach (var item2 in item1.Specification)
                    {
                        // This branch compares against "f60" without the '#' prefix used elsewhere
                        // in the method.
                        if (item2.bColor != Color.FromHex("f60") && item2.index != 1)
                        {
                            item2.tColor = Color.FromHex("#363636");
                            item2.bColor = Color.FromHex("#f7f7f7");
                        }
                    }
                }
                return;
            }
            else
            {
                // Sends the product guid, tapped spec name, id and name as plain query parameters.
                // The reply lists spec values under "SpecificationProudct".
                var url = Common.appDomain + "GetGoodsStockByGuid/?ProductGuid=" + ProductGuid+"&specname="+ specname+"&specid="+ specid+"&name="+ name;
                var asynMsg = new AsyncMsg();
                asynMsg.Completion += (JsonData, Jsonee) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // JsonData2 holds the spec values the service reports for this selection.
                        // Each entry is matched to chips by SpecName and SpecValueid below.
                        var JsonData2 = NetHelper.LoadTry<Specification>(JsonData, "SpecificationProudct");
                        // Only categories other than 大类, the tapped chip's own category, are reset
                        // here, so the category being chosen keeps its current colours.
                        foreach (var item1 in QueryData)//循环分类
                        {
                            if (!item1.SpecValueName.Equals(大类))
                            {
                                foreach (var item2 in item1.Specification)///里面的规格
                                {
                                    if (item2.index != 1&&item2.Proint!=1&& item2.bColor!=Color.FromHex("#f60"))
                                    {
                                        item2.tColor = Color.FromHex("#363636");
                                        item2.bColor = Color.FromHex("#f7f7f7");
                                    }
                                }
                            }
                        } 
                        // The two cases treat a non-empty reply the same way. They differ only in
                        // how chips are reset when the service returns no entries.
                        switch (disabled)
                        {
                            case "disabled":
                                // For each returned entry, finds the category whose SpecValueName
                                // equals its SpecName. The chip with the same SpecValueid is
                                // greyed and flagged Proint = 1, and other free chips in that
                                // category are reset.
                                if (JsonData2.Count > 0)
                                {
                                    foreach (var item2 in JsonData2)
                                    {
                                        foreach (var item in QueryData)
                                        {
                                            if (item2.SpecName.Equals(item.SpecValueName))
                                            {
                                                foreach (var item3 in item.Specification)
                                                {
                                                    // Proint = 1 makes later passes skip this chip, so
                                                    // it stays grey while other chips are reset.
                                                    if (item2.SpecValueid.Equals(item3.SpecValueid))
                                                    {
                                                        item3.tColor = Color.FromHex("#ccc");
                                                        item3.bColor = Color.FromHex("#f7f7f7");
                                                        item3.Proint = 1;
                                                    }
                                                    else
                                                    {
                                                        if (item3.index != 1 && item3.Proint != 1 && item3.bColor != Color.FromHex("#f60"))
                                                        {
                                                            item3.tColor = Color.FromHex("#363636");
                                                            item3.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    // With no returned entries, every chip that is not #f60, not
                                    // index 1 and not already #ccc is reset, so greyed chips stay
                                    // grey.
                                    foreach (var item in QueryData)
                                    {
                                        foreach (var item3 in item.Specification)
                                        {
                                            if (item3.bColor!=Color.FromHex("#f60")&& item3.index != 1&&item3.tColor!=Color.FromHex("#ccc"))
                                            {
                                                item3.tColor = Color.FromHex("#363636");
                                                item3.bColor = Color.FromHex("#f7f7f7");
                                            }
                                        }
                                    }
                                }
                                break;
                            default:
                                // Same greying as the "disabled" case for any value the service
                                // returns.
                                if (JsonData2.Count > 0)
                                {
                                    foreach (var item2 in JsonData2)
                                    {
                                        foreach (var item in QueryData)
                                        {
                                            if (item2.SpecName.Equals(item.SpecValueName))
                                            {
                                                foreach (var item3 in item.Specification)
                                                {
                                                    if (item2.SpecValueid.Equals(item3.SpecValueid))
                                                    {
                                                        item3.tColor = Color.FromHex("#ccc");
                                                        item3.bColor = Color.FromHex("#f7f7f7");
                                                        item3.Proint = 1;
                                                    }
                                                    else
                                                    {
                                                        if (item3.index != 1&&item3.Proint!=1 && item3.bColor != Color.FromHex("#f60"))
                                                        {
                                                            item3.tColor = Color.FromHex("#363636");
                                                            item3.bColor = Color.FromHex("#f7f7f7");
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    // With no returned entries, only categories holding at least
                                    // one #f60 chip are touched. Categories with none keep their
                                    // colours.
                                    foreach (var item in QueryData)
                                    {
                                        var Ischecked = item.Specification.Where(a => a.bColor == Color.FromHex("#f60")).ToList();
                                        if (Ischecked.Count > 0)
                                        {
                                            foreach (var item3 in item.Specification)
                                            {
                                                // Each chip is checked against the checked chips in
                                                // order. A name match stops the scan and leaves the
                                                // chip as is. Each non-matching checked chip seen
                                                // before that resets the chip unless its index is 1.
                                                foreach (var item4 in Ischecked)
                                                {
                                                    if (item3.SpecName == item4.SpecName)
                                                    {
                                                        break;
                                                    }
                                                    if (item3.index != 1)
                                                    {
                                                        item3.tColor = Color.FromHex("#363636");
                                                        item3.bColor = Color.FromHex("#f7f7f7");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    });
                };
                asynMsg.Cancel += (ErrorData, Error) =>
                {
                };
                NetHelper.GetStringByUrl(url, asynMsg);
            }
        }
        /// <summary>
        /// 查询规格
        /// </summary>
        private void LoadSpecificationList()
        {
            // QueryData acts as a cache: once it holds any group, the method sends no request, so
            // the spec list is loaded once per page instance.
            if (QueryData.Count>0)
            {
                return;
            }
            // The reply carries "SpecificationProudctList", whose entries have comma-separated
            // SpecName, SpecValue and SpecValueId strings aligned by position.
            var url = Common.appDomain + "SpecificationList1226/" + ProductGuid;
            var asynMsg = new AsyncMsg();
            // The option chips are built from the same reply ("SpecificationProudct") in OnSpecLoaded.
            asynMsg.Completion += OnSpecLoaded;
            asynMsg.Cancel += OnSpecLoadFailed;
            asynMsg.Completion += (JsonData, ee) => {
                // This handler rebuilds QueryData as a list of category groups, each holding its
                // Specification chips.
                JObject JsonData1 = NetHelper.LoadTryTwo(JsonData.ToString());
                var product = JsonConvert.DeserializeObject<List<SpecificationProudct>>(JsonData1["SpecificationProudctList"].ToString());
                var proProduct = new SpecificationProudct();
                bool IsSc;
                foreach (var item in product)
                {
                    // _Temp_Array[1] and _Temp_Array2[1] are read below, so each SpecValue and
                    // SpecValueId is expected to contain at least one comma.
                    var _Temp_Array = item.SpecValue.Split(',');
                    var _Temp_Array2 = item.SpecValueId.Split(',');
                    IsSc = false;
                    foreach (var item1 in _Temp_Array)
                    {
                        // When the first value matches and the second is empty, the entry is
                        // treated as single-valued. One group is added, guarded by IsSc, and the
                        // loop stops.
                        if (item1.Equals(_Temp_Array[0]) && _Temp_Array[1].Length < 1)
                        {
                            if (IsSc == false)
                            {
                                item.SpecValue = item1;
                                proProduct = new SpecificationProudct();
                                proProduct.SpecName = item.SpecName;
                                proProduct.ProductGuid = item.ProductGuid;
                                proProduct.GoodsImage = item.GoodsImage;
                                proProduct.GoodsPrice = item.GoodsPrice;
                                proProduct.GoodsPrice = item.GoodsPrice;
                                QueryData.Add(proProduct);
                                IsSc = true;
                            }
                            break;
                        }
                        else
                        {
                            // Otherwise the first value, and any later value equal to it, is
                            // skipped. Only the remaining values reach the switch.
                            if (_Temp_Array[0].Equals(item1))
                            {
                                continue;
                            }
                        }
                        // Values whose SpecName is "颜色" add nothing here. Every other name adds
                        // one group per remaining value.
                        switch (item.SpecName)
                        {
                            case "颜色":
                                break;
                            default:
                                item.SpecValue = item1;
                                proProduct = new SpecificationProudct();
                                proProduct.SpecName = item.SpecName;
                                proProduct.ProductGuid = item.ProductGuid;
                                proProduct.GoodsImage = item.GoodsImage;
                                proProduct.GoodsPrice = item.GoodsPrice;
                                proProduct.GoodsPrice = item.GoodsPrice;
                                QueryData.Add(proProduct);
                                break;
                        }
                    }
                    ///颜色为空时候加入规格表
                    if (string.IsNullOrEmpty(_Temp_Array[0]))
                    {
                        // When the first value is empty, the entry's SpecValue and SpecValueId are
                        // replaced with the second position before one more group is added.
                        item.SpecValue = _Temp_Array[1];
                        item.SpecValueId = _Temp_Array2[1];
                        proProduct = new SpecificationProudct();
                        proProduct.SpecName = item.SpecName;
                        proProduct.ProductGuid = item.ProductGuid;
                        proProduct.GoodsImage = item.GoodsImage;
                        proProduct.GoodsPrice = item.GoodsPrice;
                        proProduct.GoodsPrice = item.GoodsPrice;
                        QueryData.Add(proProduct);
                    }
                    // Every product entry adds one more group regardless of the branches above.
                    // None of the groups from this loop is given a SpecValueName.
                    proProduct = new SpecificationProudct();
                    proProduct.SpecName = item.SpecName;
                    proProduct.ProductGuid = item.ProductGuid;
                    proProduct.GoodsImage = item.GoodsImage;
                    proProduct.GoodsPrice = item.GoodsPrice;
                    proProduct.GoodsPrice = item.GoodsPrice;
                    QueryData.Add(proProduct);
                }
            
                // QueryData is replaced by a new list, so any reference to the old list held
                // elsewhere no longer sees updates.
                var QueryDataTemp = QueryData.Distinct();//去重复
                QueryData = QueryDataTemp.ToList();
                _ = QueryData.Where(match => match.SpecName != "颜色").OrderBy(s => s.SpecValue).ToList();
                // Distinct on the anonymous type compares the SpecName and SpecValueId strings by
                // value, so identical name and id pairs collapse to one.
                var query = product.Select(x => new
                {
                    specname = x.SpecName,
                    specvalue = x.SpecValueId
                }).Distinct();
                var Specification = new List<Models.Specification>();
                Models.Specification specificationProudct;
                foreach (var item in query)
                {
                    // The two split arrays are indexed with the same i, so each specname string is
                    // expected to have at least as many parts as its specvalue.
                    var specvalue = item.specvalue.Split(',');
                    var specname = item.specname.Split(',');
                    for (int i = 0; i < specvalue.Length; i++)
                    {
                        // A position is skipped only when both its id and name are empty. A
                        // position with one side empty still yields a chip.
                        if (specvalue[i].Length < 1 && specname[i].Length < 1)
                        {
                            continue;
                        }
                        switch (item.specvalue)
                        {
                            case "颜色":
                                continue;
                        }
                        specificationProudct = new Models.Specification();
                        specificationProudct.SpecName = specname[i];
                        specificationProudct.SpecValueid = specvalue[i];
                        Specification.Add(specificationProudct);
                    }
                }
                // Collects the distinct spec names. Each one becomes at most one category group
                // below.
                var Query = Specification.Select(x => new
                {
                    SpecValueName = x.SpecName
                }).Distinct();
                // proProduct is reused from here on as the looked-up or newly created group for
                // the current name.
                proProduct = null;
                foreach (var item in Query)
                {
                    foreach (var item1 in product)
                    {
                        var item2 = item1.SpecValueId.Split(',');
                        var item3 = item1.SpecName.Split(',');
                        for (int i = 0; i < item2.Length; i++)
                        {
                            if (item2[i].Length < 1 && item3[i].Length < 1)
                            {
                                continue;
                            }
                            // Entries whose first SpecName part is "颜色" add no chips, whatever
                            // name sits at position i.
                            switch (item3[0])
                            {
                                case "颜色":
                                    break;
                                default:
                                    // A chip is created for each product entry and position whose
                                    // name matches the current category. The same id can be added
                                    // more than once if several entries carry it.
                                    if (item3[i].Equals(item.SpecValueName))
                                    {
                                        specificationProudct = new Models.Specification();
                                        specificationProudct.SpecValueName = item3[i];
                                        specificationProudct.SpecName = item3[i];
                                        specificationProudct.SpecValueid = item2[i];
                                        // FirstOrDefault returns null when no group has this
                                        // SpecValueName, and a new group is then added for it.
                                        proProduct = QueryData.Where(a => a.SpecValueName == item3[i]).FirstOrDefault();
                                        if (proProduct == null)
                                        {
                                            proProduct = new SpecificationProudct { SpecValueName = item3[i] };
                                            QueryData.Add(proProduct);
                                        }
                                        proProduct.Specification.Add(specificationProudct);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Groups without a SpecValueName are removed after the options are attached.
                // A group counts as having no SpecValueName when that value is null.
                var _Temp_QData = QueryData.Where(a => a.SpecValueName == null).ToList();
                // The removal list is copied with ToList first, because removing from QueryData
                // while enumerating it directly would throw.
                foreach (var item in _Temp_QData)
                {
                    QueryData.Remove(item);
                }
            };
            asynMsg.Cancel += (ErrorData, Error) => {
            };
            NetHelper.GetStringByUrl(url, asynMsg);
        }
        /// <summary>
        /// Closes the buy overlay and opens the order page with the spec text, value and price last
        /// stored by 查询库存及价格 or 加载商品信息.
        /// </summary>
        private void btn_Submit_Clicked(object sender, EventArgs e)
        {
            st_black.IsVisible = false;
            Stack_Buy.IsVisible = false;
            // ShopName and imgurl come from LoginClass statics set in 加载商品信息, so that load must
            // have completed for these to be current.
            ViewHelper.OpenPage(new PinTuanOrderPaage() { SpecificationName = orderSpecnam,
                SpecificationValue = orderSpecvalueData,
                ShopName = LoginClass.Product_Name,
                ShopMoneny = orderMoneny,
                tid = tid,
                ProductGuid = ProductGuid,
                imgurl = LoginClass.Product_img});
        }

        /// <summary>
        /// Loads the product by ProductGuid and fills the page labels. It sets the discount, end
        /// time and default price used by later calls, then starts navigation loading and the
        /// countdown.
        /// </summary>
        private void 加载商品信息()
        {
            var asyncMsg = new AsyncMsg();
            var url = Common.appDomain + "pintuan/GetPinTuanProductByProductguid/?productguid=" + ProductGuid;
            asyncMsg.Completion += (JsonData, ee) =>
            {
                JObject JsonData1 = NetHelper.LoadTryTwo(JsonData.ToString());
                var product = JsonConvert.DeserializeObject<Models.PinTuan>(JsonData1["Data"].ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only the first image of MultiImages is used: the 300x300 size for the
                    // product image and LoginClass.Product_img, and the 100x100 size for the shop
                    // image and Fximg.
                    if (!String.IsNullOrEmpty(product.MultiImages))
                    {
                        var arrayImg = product.MultiImages.Split(',');
                        LoginClass.Product_img = arrayImg[0] + "_300x300.jpg";
                        img_Shopimg.Source = arrayImg[0] + "_100x100.jpg";
                        LoginClass.Fximg = arrayImg[0] + "_100x100.jpg";
                        img_ProductImg.Source = arrayImg[0] + "_300x300.jpg";
                        Fximg = arrayImg[0] + "_100x100.jpg";
                    }
                    // These fields are assigned before CountDown runs below, which reads Endtime.
                    Number = product.Number;
                    // tuanyuanWD is kept so 查询库存及价格 can apply the same discount to spec prices
                    // later.
                    tuanyuanWD = product.tuanyuanWD;
                    Endtime = product.EndTime;
                    LoginClass.Product_Guid = product.Productguid;
                    LoginClass.Product_Name = product.name;
                    LoginClass.EndTime = product.EndTime;
                    lbl_ShopName.Text = product.name;
                    lbl_ShopNumber.Text = "今日已拼" + product.tadayNum + "件";
                    // menony is the group price. For example, ShopPrice 120 with tuanyuanWD / 100
                    // equal to 0.25 gives 90.00, and the saving label shows 120 - 90 = "30.00".
                    var menony = product.ShopPrice - (product.ShopPrice * (product.tuanyuanWD / 100));
                    // orderMoneny defaults to the product's group price here, so the order page
                    // gets a price even if no spec query has run.
                    orderMoneny = menony.ToString("0.00");
                    lbl_ShopMenony.Text = "团员价¥" + menony.ToString("0.00");
                    lbl_Price.Text = "¥" + menony.ToString("0.00");
                    lbl_Stock.Text = "库存" + product.RepertoryCount + "件";
                    KuCun = product.RepertoryCount.ToString();
                    lbl_PintuanSheng.Text = "拼团省" + ((product.ShopPrice - menony).ToString("0.00"));
                    // Both calls run on the main thread after every field above is set.
                    LoDataNavigation();
                    CountDown();
                });
            };
            asyncMsg.Cancel += (ErrorData, Error) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("获取商品数据失败");
                });
            };
            NetHelper.GetStringByUrl(url, asyncMsg);
        }
        /// <summary>
        /// Increased by each CountDown call. A running timer compares it with the value it captured
        /// and stops when they differ, so only the newest countdown keeps ticking.
        /// </summary>
        int countDownVersion = 0;
        /// <summary>
        /// 倒计时
        /// </summary>
        private void CountDown()
        {
            // The try covers only the setup. Exceptions thrown later inside the timer callback are
            // not caught here.
            try
            {
                TimeSpan sp2;
                StateTime = DateTime.Now;
                // Capturing the new version lets an earlier timer detect on its next tick that it
                // has been replaced and end itself.
                int version = ++countDownVersion;
                sp2 = Endtime.Subtract(StateTime);
                // totalDay holds the whole remaining time in seconds, despite its name.
                // Convert.ToInt32 rounds fractional seconds.
                var totalDay = Convert.ToInt32(sp2.TotalSeconds);
                // The callback runs every second, and returning false stops the timer.
                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                {
                    // The timer also stops when IsCountDown is false, before any label changes.
                    if (IsCountDown == false || version != countDownVersion)
                    {
                        return false;
                    }
                    // totalDay is decremented before the split. For example, 90061 becomes 90060,
                    // which gives 1 day, 3660 seconds left, 1 hour, 60 seconds left, 1 minute and
                    // 0 seconds, shown as "01", "01", "01", "00".
                    var day = --totalDay / (3600 * 24);
                    var surplusDay = totalDay % (3600 * 24);
                    var hours = surplusDay / 3600;
                    var surplusHour = surplusDay % 3600;
                    var min = surplusHour / 60;
                    var seceond = surplusHour % 60;
                    lbl_Day.Text = day < 10 ? "0" + day.ToString() : day.ToString();
                    lbl_Hours.Text = hours < 10 ? "0" + hours.ToString() : hours.ToString();
                    lbl_Min.Text = min < 10 ? "0" + min.ToString() : min.ToString();
                    lbl_Senders.Text = seceond < 10 ? "0" + seceond.ToString() : seceond.ToString();
                    // The timer stops once the remaining seconds reach zero. If Endtime was
                    // already past, it stops after the first tick.
                    return totalDay > 0;
                });
            }
            catch (Exception e)
            {
                ihud.Show_Toast("错误" + e.Message);
            }

        }
    }
}
