/*
 * Builds the order lines for the page, either from the cart items held in shopp or, when shopp is
 * empty, from a single product described by LoginClass fields and fetched from the server. Each
 * line gets an image, a name, a price label, a minus/number/plus counter and a remark entry, and
 * is appended to Stack_Bill. Counter taps change the quantity and refresh totals: cart lines
 * through ShopSum and GetEmsMoneny, the single product by rebuilding oAmount from page fields and
 * then calling DeilEmsMoneny. Both paths then request the member's default address and show either
 * Stack_Address or Stack_NoAddress. In the single-product path that request is sent only after the
 * product response has been handled, and Shopmemloginid collects each seller login id followed by
 * a comma.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.norvirex.mall.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Models;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace com.norvirex.mall.Views.Hongbao
{
    public partial class HongBaoOrderPage : ContentPage
    {
        /// <summary>
        /// 加载自身购物车数据
        /// </summary>
        private void LoData()
        {
            // A non-empty shopp selects the cart path; an empty collection falls through to the
            // single-product path, which reads its price, quantity and red-packet value from
            // LoginClass.
            if (shopp.Count > 0)
            {
                // ShopSum runs here before the loop sets each item's BuySum, and it runs again
                // after every counter tap once the item fields have changed.
                ShopSum();
                //遍历循环添加
                foreach (HongBaoCart item in shopp)
                {
                    // Ids are appended with a trailing comma per item, so two items from seller A
                    // give "A,A,"; duplicates are kept, and this method only appends to the field,
                    // never resets it.
                    Shopmemloginid = Shopmemloginid + item.ShopMemloginid + ",";
                    // Line total as price times count, e.g. BuyPrice 12.5 and BuyNumber 3 give
                    // 37.5, which the price label below shows as "¥37.5".
                    item.BuySum = item.BuyPrice * item.BuyNumber;

                    #region 商品价格
                    // Held in a local so the tap handler's closure can update this same label when
                    // the quantity changes.
                    Label ShopPrice = new Label
                    {
                        Text = "¥" + item.BuySum.ToString(),
                        FontSize = 14,
                        TextColor = Color.FromHex("#af2828"),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.End
                    };
                    #endregion

                    #region 商品数量
                    // The plus and minus labels act as buttons only through the tap recognizer
                    // attached to them below.
                    Label lbl_add = new Label
                    {
                        Text = "+",
                        TextColor = Color.FromHex("#363636"),
                        FontSize = 18,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    Label lbl_Reduce = new Label
                    {
                        Text = "-",
                        TextColor = Color.FromHex("#363636"),
                        FontSize = 18,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    Label lbl_Number = new Label
                    {
                        Text = item.BuyNumber.ToString(),
                        FontSize = 14,
                        TextColor = Color.FromHex("#363636"),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    var Qty = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                    };

                    // BindingContext carries the cart item so the TextChanged handler can tell
                    // which item this remark belongs to.
                    var UserRemark = new MyEntry
                    {
                        Text = "",
                        HeightRequest = App.ScreenWidth / 10,
                        TextColor = Color.FromHex("#363636"),
                        FontSize = 12,
                        Placeholder = "有什么话想对卖家说的呢？",
                        PlaceholderColor = Color.FromHex("#e4e4e4"),
                        BindingContext = item
                    };
                    UserRemark.TextChanged += (sendersd, e) =>
                    {
                        // The item is recovered from the sending entry's BindingContext rather
                        // than from the loop variable.
                        HongBaoCart i = (HongBaoCart)((MyEntry)sendersd).BindingContext;
                        string NewTextValue = e.NewTextValue;
                        // Every entry in shopp whose Guid equals the bound item's Guid gets the
                        // new remark text, so items sharing a Guid share one remark.
                        foreach (HongBaoCart item1 in shopp)
                        {
                            if (item1.Guid.Equals(i.Guid))
                            {
                                item1.leirong = NewTextValue;
                            }
                        }
                    };

                    var ss = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 3,
                        HeightRequest = App.ScreenWidth / 10,
                        Children =
                        {
                            new Label
                            {
                                Text = "备注",
                                TextColor =Color.FromHex("#363636"),
                                FontSize =12,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center
                            },
                            UserRemark
                        }
                    };

                    // Child order gives the counter its minus, number, plus layout.
                    Qty.Children.Add(lbl_Reduce);
                    Qty.Children.Add(lbl_Number);
                    Qty.Children.Add(lbl_add);

                    // One recognizer serves both labels; the handler tells them apart by comparing
                    // sender with each label.
                    var addgRecognizer = new TapGestureRecognizer();
                    lbl_add.GestureRecognizers.Add(addgRecognizer);
                    lbl_Reduce.GestureRecognizers.Add(addgRecognizer);

                    addgRecognizer.Tapped += (object sender, EventArgs e) =>
                    {
                        if (sender.Equals(lbl_add))
                        {
                            // Increments only while BuyNumber is below RepertoryCount; with a
                            // stock of 5, taps stop changing the count once it reaches 5.
                            if (item.BuyNumber < item.RepertoryCount)
                            {
                                // The stock check reads BuyNumber before the update is queued to
                                // the main thread, so the count changes only when the queued
                                // action runs.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    item.BuyNumber += 1;
                                    item.BuySum = item.BuyPrice * item.BuyNumber;
                                    ShopPrice.Text = "¥" + item.BuySum.ToString();
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    // ShopSum and GetEmsMoneny are rerun after BuyNumber and
                                    // BuySum change, so they see the new values.
                                    ShopSum();
                                    GetEmsMoneny();
                                });
                            }
                        }
                        if (sender.Equals(lbl_Reduce))
                        {
                            // Decrement stops at 1, so a line cannot be reduced to zero or removed
                            // from here.
                            if (item.BuyNumber > 1)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    item.BuyNumber -= 1;
                                    item.BuySum = item.BuyPrice * item.BuyNumber;
                                    // The number label is set twice in this action; the result
                                    // matches the plus handler's.
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    ShopPrice.Text = "¥" + item.BuySum.ToString();
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    ShopSum();
                                    GetEmsMoneny();
                                });
                            }
                        }
                    };
                    // Layout: an image a quarter of the screen width on the left, with the name
                    // above a row holding the price label and the framed counter.
                    var Stack_product = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {
                            new Image
                            {
                                Source = item.OriginalImage,
                                HeightRequest = App.ScreenWidth / 4,
                                WidthRequest = App.ScreenWidth / 4
                            },
                            new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    new Label
                                    {
                                        Text = item.Name,
                                        TextColor = Color.FromHex("#363636"),
                                        HorizontalOptions =LayoutOptions.Start,
                                        FontSize = 14
                                    },
                                    new StackLayout
                                    {
                                        Orientation = StackOrientation.Horizontal,
                                        Children =
                                        {
                                            ShopPrice,
                                            new Frame
                                            {
                                                Padding = new Thickness(5,0,5,0),
                                                BackgroundColor = Color.White,
                                                OutlineColor = Color.Silver,
                                                HeightRequest = App.ScreenWidth / 10,
                                                HasShadow = false,
                                                Content =Qty
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    };
                    // A one-unit-high label with a grey background serves as a separator under
                    // each cart line.
                    var Stack_Line = new Label
                    {
                        BackgroundColor = Color.FromHex("#e4e4e4"),
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    var Stack_Message = new StackLayout
                    {
                        Children =
                        {
                            Stack_product,
                            ss,
                            Stack_Line
                        }
                    };
                    // Each cart item adds one block to Stack_Bill, in the order of shopp.
                    Stack_Bill.Children.Add(Stack_Message);
                    #endregion
                }
                // The address request is sent once, after all lines are built; its Completion
                // handler runs when the response arrives.
                AsyncMsg asyncMsg = new AsyncMsg();
                string address_url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
                asyncMsg.Completion += (sender1, e1) =>
                {
                    // The response text arrives as sender1; the address is read from its "Data"
                    // member, and a null result selects the no-address branch.
                    JObject jObject = NetHelper.LoadTryTwo(sender1.ToString());
                    MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(jObject["Data"].ToString());
                    if (model != null)
                    {
                        // cAddressCode is set before the UI action is queued, so GetEmsMoneny
                        // inside that action already sees it.
                        cAddressCode = model.AddressCode;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Address.IsVisible = true;
                            Stack_NoAddress.IsVisible = false;
                            lbl_UserName.Text = model.NAME;
                            lbl_UserPhone.Text = model.Mobile;
                            lbl_UserAddress.Text = model.AddressDesc;
                            // GetEmsMoneny runs only after the address code and labels are in
                            // place.
                            GetEmsMoneny();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Only the cart path shows this toast; the single-product path
                            // switches panels without it.
                            ihud.Show_Toast("请设置默认地址！");
                            Stack_Address.IsVisible = false;
                            Stack_NoAddress.IsVisible = true;
                        });
                    }
                };
                NetHelper.GetStringByUrl(address_url, asyncMsg);
            }
            else
            {
                #region 立即购买
                // Price, quantity and red-packet value come in as strings and are converted with
                // Convert.ToDecimal or Convert.ToInt32 where used; an empty or non-numeric string
                // makes those conversions throw.
                string productguid = LoginClass.Product_Guid;
                string strPrice = LoginClass.Product_Price;
                string strQty = LoginClass.Product_Qty;
                string hongbaos = LoginClass.FavourableHongBao;
                AsyncMsg Bagasyn = new AsyncMsg();
                // The product is fetched by guid; everything else in this branch, including the
                // address request, runs in this response's Completion handler.
                string Bagapi = Common.appDomain + "product/" + productguid;
                Bagasyn.Completion += (senders, ee) =>
                {
                    JObject jObject = NetHelper.LoadTryTwo(senders.ToString());
                    // The product object is read from the response's "ProductInfo" member.
                    Product product = JsonConvert.DeserializeObject<Product>(jObject["ProductInfo"].ToString());
                    Shopmemloginid = Shopmemloginid + product.MemLoginID + ",";
                    // The price passed in through LoginClass.Product_Price replaces the server's
                    // ShopPrice, so every total below uses that value.
                    product.ShopPrice = Convert.ToDecimal(strPrice);
                    // The order line is built inside a main-thread action because this handler
                    // runs on the response callback.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Label ShopPrice = new Label
                        {
                            Text = "¥" + product.ShopPrice.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#af2828"),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.End
                        };
                        Label lbl_add = new Label
                        {
                            Text = "+",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        Label lbl_Reduce = new Label
                        {
                            Text = "-",
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 18,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        Label lbl_Number = new Label
                        {
                            Text = LoginClass.Product_Qty.ToString(),
                            FontSize = 14,
                            TextColor = Color.FromHex("#363636"),
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        };
                        var Qty = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                        };
                        StackLayout Stack_product_name = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Children =
                            {
                                        new Label
                                        {
                                            // The specification name comes from LoginClass, not
                                            // from the fetched product.
                                            Text = LoginClass.SpecificationName,
                                            TextColor =Color.FromHex("#9e9e9e"),
                                            FontSize =14,
                                            VerticalTextAlignment = TextAlignment.Center
                                        },
                                        ShopPrice
                            }
                        };
                        Qty.Children.Add(lbl_Reduce);
                        Qty.Children.Add(lbl_Number);
                        Qty.Children.Add(lbl_add);
                        // The red-packet discount is capped by the balance.
                        // product.FavourableHongBao times the quantity is used when myhaobao is
                        // strictly greater; otherwise all of myhaobao is used. For example, 5 × 2
                        // = 10 with myhaobao 12 gives 10, with 8 gives 8, and with exactly 10 the
                        // else branch also gives 10.
                        if (LoginClass.myhaobao > Convert.ToDecimal(product.FavourableHongBao) * Convert.ToDecimal(strQty))
                        {
                            lbl_Hongbao.Text = "¥" + Convert.ToDecimal(product.FavourableHongBao) * Convert.ToDecimal(strQty);
                            立即购买红包 = Convert.ToDecimal(product.FavourableHongBao) * Convert.ToDecimal(strQty);
                        }
                        else
                        {
                            lbl_Hongbao.Text = "¥" + LoginClass.myhaobao;
                            立即购买红包 = LoginClass.myhaobao;
                        }
                        // The first total is price times quantity minus the discount, e.g. 100 × 2
                        // − 8 = 192; it leaves out oExpress, Vouchermoeny, SuiFei and the other
                        // terms that the tap handlers add.
                        lbl_sum.Text = (Convert.ToDecimal(product.ShopPrice) * Convert.ToDecimal(strQty) - 立即购买红包).ToString();

                        var addgRecognizer = new TapGestureRecognizer();
                        lbl_add.GestureRecognizers.Add(addgRecognizer);
                        lbl_Reduce.GestureRecognizers.Add(addgRecognizer);

                        // The handlers keep the current count in the shared LoginClass.Product_Qty
                        // rather than in a local, so the quantity persists in that field.
                        addgRecognizer.Tapped += (object sender, EventArgs e) =>
                        {
                            if (sender.Equals(lbl_add))
                            {
                                // An empty Product_Qty is treated as "0", so a plus tap then gives
                                // 1.
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }
                                int s = Convert.ToInt32(LoginClass.Product_Qty) + 1;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // This lbl_sum value is overwritten a few lines down by
                                    // oAmount.
                                    lbl_sum.Text = (product.ShopPrice * s).ToString();
                                    lbl_Number.Text = s.ToString();

                                    oamounta = product.ShopPrice * s;
                                    if (string.IsNullOrEmpty(product.SuiFei))
                                    {
                                        // An empty SuiFei is stored back as "0" so the
                                        // Convert.ToDecimal below does not throw on an empty
                                        // string.
                                        product.SuiFei = "0";
                                    }
                                    // The per-unit SuiFei is scaled by quantity, e.g. 3 × 2 = 6.
                                    SuiFei = Convert.ToDecimal(product.SuiFei) * s;
                                    // This discount uses hongbaos, captured from
                                    // LoginClass.FavourableHongBao when LoData ran, not
                                    // product.FavourableHongBao used for the first total; the same
                                    // strict-greater cap against myhaobao follows.
                                    var hongs = Convert.ToDecimal(hongbaos) * s;
                                    if (LoginClass.myhaobao > hongs)
                                    {
                                        lbl_Hongbao.Text = "¥" + hongs;
                                        立即购买红包 = hongs;
                                    }
                                    else
                                    {
                                        lbl_Hongbao.Text = "¥" + LoginClass.myhaobao;
                                        立即购买红包 = LoginClass.myhaobao;
                                    }

                                    // Worked example: oamounta 200, oExpress 10, oDownMoney 0,
                                    // Vouchermoeny 20, SuiFei 6, 免运费 0 and 立即购买红包 8 give 200 + 10
                                    // − 0 − 20 + 6 − 0 − 8 = 188.
                                    oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - 立即购买红包;
                                    lbl_sum.Text = oAmount.ToString();
                                    // DeilEmsMoneny runs after oAmount and lbl_sum have been
                                    // updated.
                                    DeilEmsMoneny();
                                });
                                // Product_Qty is written right after the UI update is queued, not
                                // inside it, so a quick second tap already reads the new count;
                                // the queued action keeps using its captured s.
                                LoginClass.Product_Qty = s.ToString();
                            }
                            if (sender.Equals(lbl_Reduce))
                            {
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }
                                // Minus acts only above 1, so the single product's count stays at
                                // 1 or more.
                                if (Convert.ToInt32(LoginClass.Product_Qty) > 1)
                                {
                                    int s = Convert.ToInt32(LoginClass.Product_Qty) - 1;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        lbl_Number.Text = s.ToString();
                                        // The amount, discount, SuiFei and oAmount are rebuilt
                                        // with the same steps as the plus handler, using the
                                        // lowered count.
                                        oamounta = product.ShopPrice * s;
                                        var hongs = Convert.ToDecimal(hongbaos) * s;
                                        if (LoginClass.myhaobao > hongs)
                                        {
                                            lbl_Hongbao.Text = "¥" + hongs;
                                            立即购买红包 = hongs;
                                        }
                                        else
                                        {
                                            lbl_Hongbao.Text = "¥" + LoginClass.myhaobao;
                                            立即购买红包 = LoginClass.myhaobao;
                                        }
                                        SuiFei = Convert.ToDecimal(product.SuiFei) * s;
                                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny + SuiFei - 免运费 - 立即购买红包;
                                        lbl_sum.Text = oAmount.ToString();
                                        DeilEmsMoneny();
                                    });
                                    // As in the plus handler, the shared count is stored outside
                                    // the queued action.
                                    LoginClass.Product_Qty = s.ToString();
                                }
                            }
                        };
                        var Stack_product = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new Image
                                {
                                    // The image source comes from LoginClass.Product_img, not from
                                    // the fetched product.
                                    Source = LoginClass.Product_img,
                                    HeightRequest = App.ScreenWidth / 4,
                                    WidthRequest = App.ScreenWidth / 4
                                },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        new Label
                                        {
                                            Text = product.Name,
                                            TextColor = Color.FromHex("#363636"),
                                            HorizontalOptions =LayoutOptions.Start,
                                            FontSize = 14
                                        },
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Children =
                                            {
                                                Stack_product_name,
                                                new Frame
                                                {
                                                    Padding = new Thickness(5,0,5,0),
                                                    BackgroundColor = Color.White,
                                                    OutlineColor = Color.Silver,
                                                    HeightRequest = App.ScreenWidth / 10,
                                                    HasShadow = false,
                                                    Content =Qty,
                                                    HorizontalOptions = LayoutOptions.EndAndExpand
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        };
                        // This entry has no BindingContext: the single product's remark goes to
                        // the page field leirong instead of to a cart item.
                        var UserRemark = new MyEntry
                        {
                            Text = "",
                            HeightRequest = App.ScreenWidth / 10,
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,
                            Placeholder = "有什么话想对卖家说的呢？",
                            PlaceholderColor = Color.FromHex("#e4e4e4"),
                            VerticalOptions = LayoutOptions.Center
                        };
                        UserRemark.TextChanged += (sendersd, e) =>
                        {
                            leirong = e.NewTextValue;
                        };
                        var ss = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 3,
                            HeightRequest = App.ScreenWidth / 10,
                            Children =
                            {
                                new Label
                                {
                                    Text = "备注",
                                    TextColor =Color.FromHex("#363636"),
                                    FontSize =12,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HorizontalTextAlignment = TextAlignment.Center
                                },
                                UserRemark
                            }
                        };
                        // Unlike a cart line, this block has no separator line.
                        var Stack_Message = new StackLayout
                        {
                            Children =
                            {
                                Stack_product,
                                ss
                            }
                        };
                        Stack_Bill.Children.Add(Stack_Message);
                        // oamounta is first set here, inside the queued UI action, to price times
                        // quantity, e.g. 100 × 2 = 200.
                        oamounta = Convert.ToDecimal(strPrice) * Convert.ToDecimal(strQty);
                    });
                    // These page fields are set on the response callback, outside the queued
                    // action, so they can be assigned before the order line appears.
                    MarketPrice = product.MarketPrice.ToString();
                    ShopID = product.MemLoginID;
                    ShopName = product.ShopName;
                    OriginalImge = product.OriginalImage;
                    ProductName = product.Name;

                    // The address request starts only once the product response is handled, so the
                    // two requests run one after the other.
                    AsyncMsg asyncMsg = new AsyncMsg();
                    string address_url = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
                    asyncMsg.Completion += (sender1, e1) =>
                    {
                        JObject addressObject = NetHelper.LoadTryTwo(sender1.ToString());
                        MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(addressObject["Data"].ToString());
                        if (model != null)
                        {
                            // This path sets oAddressCode rather than cAddressCode and calls
                            // DeilEmsMoneny rather than GetEmsMoneny.
                            oAddressCode = model.AddressCode;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Address.IsVisible = true;
                                Stack_NoAddress.IsVisible = false;
                                lbl_UserName.Text = model.NAME;
                                lbl_UserPhone.Text = model.Mobile;
                                lbl_UserAddress.Text = model.AddressDesc;
                                DeilEmsMoneny();
                            });
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Address.IsVisible = false;
                                Stack_NoAddress.IsVisible = true;
                            });
                        }
                    };
                    NetHelper.GetStringByUrl(address_url, asyncMsg);
                };
                // This call starts the product request; LoData returns before any of this branch's
                // UI exists.
                NetHelper.GetStringByUrl(Bagapi, Bagasyn);
                #endregion
            }
        }
    }
}
