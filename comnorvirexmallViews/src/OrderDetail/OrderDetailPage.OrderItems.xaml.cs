/*
 * Builds the order-confirmation item list and starts the follow-up requests that fill in the
 * address, shipping and voucher amounts. It has two paths. When the cart list shopp holds items,
 * each item gets its own row, and the total is recomputed through ShopSum, GetEmsMoneny and
 * GetVoucher. Otherwise, a single product is rebuilt from the guid, price and quantity strings
 * kept on LoginClass, and the total is recomputed through DeilEmsMoneny and GetVoucher. Both paths
 * collect seller ids into Shopmemloginid, fetch the member's default address and then call
 * LoDataIdCard; UI changes are marshalled to the main thread because the request callbacks arrive
 * through AsyncMsg.Completion.
 */
using AsNum.XFControls;
using com.norvirex.mall.Controls;
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.OrderDetail;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace com.norvirex.mall.Views.OrderDetail
{
    public partial class OrderDetailPage : ContentPage
    {
        /// <summary>
        /// Chooses the cart path when shopp has at least one entry; an empty list falls through to
        /// the single-product path driven by LoginClass.
        /// </summary>
        void LoData()
        {
            if (shopp.Count>0)
            {
                // Computes the cart totals once before any row is built, so the summary is filled
                // even if the user never touches a stepper.
                ShopSum();
                foreach (var item in shopp)
                {
                    // Appends each seller id followed by a comma, so shops A and B give "A,B,"
                    // with a trailing separator; a shop appearing twice is appended twice.
                    Shopmemloginid = Shopmemloginid + item.ShopID+ ",";
                    // Line subtotal is unit price times quantity, for example 12.5 × 3 = 37.5, and
                    // it is stored back on the item so ShopSum and later code read the same value.
                    item.BuySum = item.BuyPrice * item.BuyNumber;

                    Label ShopPrice = new Label { Text = "¥" + item.BuySum, FontSize = 14, TextColor = Color.FromHex("#af2828"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.End };
                    Label lbl_add = new Label { Text = "+", TextColor = Color.FromHex("#363636"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                    Label lbl_Reduce = new Label { Text = "-", TextColor = Color.FromHex("#363636"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                    Label lbl_Number = new Label { Text = item.BuyNumber.ToString(), FontSize = 14, TextColor = Color.FromHex("#363636"), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                    var Stack = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };
                    // One recognizer is shared by both the plus and minus labels, so the handler
                    // tells them apart by comparing sender with each label.
                    var tapgesture = new TapGestureRecognizer();
                    lbl_add.GestureRecognizers.Add(tapgesture);
                    lbl_Reduce.GestureRecognizers.Add(tapgesture);
                    // The lambda captures this iteration's item and labels, so a tap only changes
                    // the row it belongs to.
                    tapgesture.Tapped += (sender, e) =>
                    {
                        if (sender.Equals(lbl_add))
                        {
                            // Increments stop at the item's RepertoryCount; for example, with 5 in
                            // stock and 5 already chosen, the tap does nothing.
                            if (item.BuyNumber< item.RepertoryCount)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    item.BuyNumber = item.BuyNumber + 1;
                                    item.BuySum = item.BuyPrice * item.BuyNumber;
                                    ShopPrice.Text = "¥" + item.BuySum;
                                    lbl_suifei.Text = "¥" + SuiFei;
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    // After the quantity changes, the cart total, shipping and
                                    // voucher amounts are recalculated in that order, so the
                                    // voucher lookup sees the updated sum.
                                    ShopSum();
                                    GetEmsMoneny();
                                    GetVoucher();
                                });
                            }
                            
                        }
                        if (sender.Equals(lbl_Reduce))
                        {
                            // The quantity never drops below 1; removing an item is not possible
                            // from this stepper.
                            if (item.BuyNumber > 1)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    item.BuyNumber = item.BuyNumber - 1;
                                    item.BuySum = item.BuyPrice * item.BuyNumber;
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    ShopPrice.Text = "¥" + item.BuySum;
                                    lbl_Number.Text = item.BuyNumber.ToString();
                                    ShopSum();
                                    GetEmsMoneny();
                                    GetVoucher();
                                });
                            }
                            
                        }
                    };
                    Stack.Children.Add(lbl_Reduce);
                    Stack.Children.Add(lbl_Number);
                    Stack.Children.Add(lbl_add);
                    // Row layout: a square image a quarter of the screen wide, then the name above
                    // a line holding the subtotal label and the framed minus/count/plus stepper.
                    var Stack_Top = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                          new Image { Source =item.OriginalImge,HeightRequest = (App.ScreenWidth) / 4,WidthRequest = (App.ScreenWidth) / 4},
                          new StackLayout
                          {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children ={
                              new Label { Text=item.Name, TextColor = Color.FromHex("#363636"), HorizontalOptions = LayoutOptions.Start,FontSize=14},
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children ={
                                     ShopPrice,
                                new Frame
                                    {
                                        Padding = new Thickness(5,0,5,0),
                                        BackgroundColor = Color.White ,
                                        OutlineColor=Color.Silver,
                                        HeightRequest=(App.ScreenWidth)/10,
                                        HasShadow=false,
                                        Content =Stack,
                                    }, }
                                },

                           },
                         },
                       },
                    };
                    // One-pixel grey rule drawn under each cart row as a separator.
                    var lbl_xx = new Label { BackgroundColor = Color.FromHex("#e4e4e4"), HeightRequest = 1 , HorizontalOptions = LayoutOptions.FillAndExpand };
                    // The remark entry carries its cart item as BindingContext so the shared
                    // TextChanged handler can find which item the text belongs to.
                    var Mystack = new MyEntry()
                    {
                        Text="",
                        HeightRequest = (App.ScreenWidth) /10,
                        TextColor = Color.FromHex("#363636"),FontSize=12,
                        Placeholder = "有什么话想对卖家说的呢？",
                        PlaceholderColor = Color.FromHex("#e4e4e4"),
                        BindingContext = item
                    };
                    Mystack.TextChanged += new System.EventHandler<TextChangedEventArgs>((sendersd, e) =>
                    {
                        // Recovers the cart item from the entry that raised the event rather than
                        // from a captured variable.
                        var leirong = ((MyEntry)sendersd).BindingContext as Models.ShoppingCart;
                        var newText = e.NewTextValue;
                        // Every entry whose Guid matches gets the new remark, so items sharing a
                        // Guid would share the text.
                        foreach (var items in shopp)
                        {
                            if (items.Guid.Equals(leirong.Guid))
                            {
                                items.leirong = newText;
                            }
                        }
                    });
                    // Container for the remark caption and its entry, given the same height as the
                    // stepper frame, one tenth of the screen width.
                    var Mystack_Text = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 3,
                        HeightRequest = (App.ScreenWidth) / 10
                    };
                    Mystack_Text.Children.Add(new Label
                    {
                        Text="备注",
                        TextColor = Color.FromHex("#363636"),
                        FontSize =12,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    });
                    Mystack_Text.Children.Add(Mystack);
                    var Stack_Up = new StackLayout
                    {
                        Children = {
                            Stack_Top,
                            Mystack_Text,
                            lbl_xx,
                        }
                    };
                    // Each finished row is appended to Stack_Bill in the order the items appear in
                    // shopp.
                    Stack_Bill.Children.Add(Stack_Up);
                }
                // Default-address request for the logged-in member; it is sent only after all rows
                // have been added.
                AsyncMsg DefaultAdd = new AsyncMsg();
                string surl = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
                DefaultAdd.Completion += (senders1, ee1) =>
                {
                    // The raw response text comes in as the sender and is parsed into a JObject
                    // whose Data member holds the address.
                    JObject O = NetHelper.LoadTryTwo(senders1.ToString());
                    MemberAddress model = JsonConvert.DeserializeObject<MemberAddress>(O["Data"].ToString());
                    // A null model, for example when Data holds a JSON null, is treated as "no
                    // default address".
                    if (model!=null)
                    {
                        // Stores the address code for the cart path; shipping is then recalculated
                        // with it through GetEmsMoneny.
                        cAddressCode = model.AddressCode;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Address.IsVisible = true;
                            Stack_NoAddress.IsVisible = false;
                            lbl_UserName.Text = model.NAME;
                            lbl_UserPhone.Text = model.Mobile;
                            lbl_UserAddress.Text = model.AddressDesc;
                            GetEmsMoneny();
                            GetVoucher();
                        });
                    }
                    else
                    {
                        // Without an address, a toast is shown, the address panel is swapped for
                        // the prompt panel and only vouchers are refreshed, since shipping needs
                        // an address code.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("请设置默认地址！");
                            Stack_Address.IsVisible = false;
                            Stack_NoAddress.IsVisible = true;
                            GetVoucher();
                        });
                    }
                };
                // The request is asynchronous, so LoDataIdCard below runs before the address
                // callback has necessarily fired.
                NetHelper.GetStringByUrl(surl, DefaultAdd);
                LoDataIdCard();
            }
            else
            {
                // Single-product data comes from LoginClass as strings; price and quantity are
                // converted to decimal later, and non-numeric text would make Convert throw.
                string Product_Guid = LoginClass.Product_Guid;
                string strPrice = LoginClass.Product_Price;
                string strQty = LoginClass.Product_Qty;
                AsyncMsg ShopPriceID = new AsyncMsg();
                // Fetches the product by guid; the whole single-product UI is built inside this
                // callback.
                string url = Common.appDomain + "product/" + Product_Guid + "";
                ShopPriceID.Completion += (senders, ee) =>
                {
                    JObject O = NetHelper.LoadTryTwo(senders.ToString());
                    Product _Product = JsonConvert.DeserializeObject<Product>(O["ProductInfo"].ToString());
                    // Records the product's seller id in the same comma-terminated list used by
                    // the cart path.
                    Shopmemloginid = Shopmemloginid + _Product.MemLoginID + ",";
                    // Replaces the server price with the price carried on LoginClass, so the
                    // displayed and computed unit price is that value.
                    _Product.ShopPrice = Convert.ToDecimal(strPrice);
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        // The SuiFei row is shown only when the product's value is non-empty and
                        // above zero; for example, SuiFei "2.5" with quantity "3" gives 7.5.
                        if (!string.IsNullOrEmpty(_Product.SuiFei) && Convert.ToDecimal(_Product.SuiFei) > 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SuiFei = Convert.ToDecimal(_Product.SuiFei) * Convert.ToDecimal(strQty);
                                stack_suifei.IsVisible = true;
                                lbl_suifei.Text = "¥" + SuiFei;
                            });
                        }
                        Label ShopPrice = new Label { Text = "¥" + _Product.ShopPrice, FontSize = 14, TextColor = Color.FromHex("#af2828"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.End };
                        Label lbl_add = new Label { Text = "+", TextColor = Color.FromHex("#363636"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                        Label lbl_Reduce = new Label { Text = "-", TextColor = Color.FromHex("#363636"), FontSize = 18, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                        // The starting count is the quantity string as stored, not a parsed
                        // number.
                        Label lbl_Number = new Label { Text = LoginClass.Product_Qty.ToString(), FontSize = 14, TextColor = Color.FromHex("#363636"), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                        var Stack = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 10,
                            HorizontalOptions = LayoutOptions.EndAndExpand
                        };

                        // Vertical block holding the specification name above the price label.
                        var Stack_1 = new StackLayout {
                            Orientation = StackOrientation.Vertical
                        };
                        Stack_1.Children.Add(new Label
                        {
                            Text = LoginClass.SpecificationName,
                            TextColor = Color.FromHex("#9e9e9e"),
                            FontSize = 14,
                            VerticalTextAlignment=TextAlignment.Center
                        });
                        Stack_1.Children.Add(ShopPrice);
                        // Stack_2 refers to the same layout object as Stack_1; no copy is made.
                        var Stack_2 = Stack_1;

                        Stack.Children.Add(lbl_Reduce);
                        Stack.Children.Add(lbl_Number);
                        Stack.Children.Add(lbl_add);
                        var tapgesture = new TapGestureRecognizer();
                        lbl_add.GestureRecognizers.Add(tapgesture);
                        lbl_Reduce.GestureRecognizers.Add(tapgesture);
                        // As in the cart path, one recognizer serves both labels and sender picks
                        // the branch.
                        tapgesture.Tapped += (sender, e) =>
                        {
                            if (sender.Equals(lbl_add))
                            {
                                // A missing quantity counts as 0, so the first plus tap yields 1.
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }
                                // Unlike the cart path, there is no stock limit on increments
                                // here.
                                int Conunts = Convert.ToInt32(LoginClass.Product_Qty) + 1;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    lbl_Number.Text = Conunts.ToString();
                                    // Goods amount is unit price times the new count, for example
                                    // 10 × 3 = 30.
                                    oamounta = _Product.ShopPrice * (decimal)Conunts;

                                    if (string.IsNullOrEmpty(_Product.SuiFei)){
                                        _Product.SuiFei = "0";
                                    }
                                    // SuiFei is recomputed as per-unit value times count, with an
                                    // empty value treated as zero.
                                    SuiFei = Convert.ToDecimal(_Product.SuiFei) * (decimal)Conunts;
                                    lbl_suifei.Text = "¥" + SuiFei;
                                    // Total = goods + oExpress − oDownMoney − Vouchermoeny +
                                    // SuiFei − 免运费; for example, 30 + 8 − 0 − 5 + 7.5 − 0 = 40.5.
                                    oAmount = oamounta + oExpress -oDownMoney - Vouchermoeny+SuiFei -免运费;
                                    lbl_sum.Text = oAmount.ToString();
                                    // Shipping and vouchers are refreshed after lbl_sum is
                                    // written, so they run with the new oamounta and SuiFei
                                    // values.
                                    DeilEmsMoneny();
                                    GetVoucher();
                                });
                                // The new count is saved on LoginClass outside the queued lambda;
                                // the lambda uses its own captured Conunts, so it is unaffected by
                                // this write.
                                LoginClass.Product_Qty = Conunts.ToString();
                            }
                            if (sender.Equals(lbl_Reduce))
                            {
                                if (string.IsNullOrEmpty(LoginClass.Product_Qty))
                                {
                                    LoginClass.Product_Qty = "0";
                                }
                                // Decrements only happen while the stored quantity is above 1,
                                // keeping the minimum at 1.
                                if (Convert.ToInt32(LoginClass.Product_Qty) > 1)
                                {
                                    int Conunts = Convert.ToInt32(LoginClass.Product_Qty) - 1;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        lbl_Number.Text = Conunts.ToString();
                                        oamounta = _Product.ShopPrice * (decimal)Conunts;

                                        if (string.IsNullOrEmpty(_Product.SuiFei)) {
                                            _Product.SuiFei = "0";
                                        }
                                        SuiFei = Convert.ToDecimal(_Product.SuiFei) * (decimal)Conunts;
                                        lbl_suifei.Text = "¥" + SuiFei;
                                        // Same total formula as the plus branch, applied to the
                                        // reduced count.
                                        oAmount = oamounta + oExpress - oDownMoney - Vouchermoeny +SuiFei - 免运费;
                                        lbl_sum.Text = oAmount.ToString();
                                        DeilEmsMoneny();
                                        GetVoucher();
                                    });
                                    // Saved only when a decrement actually happened; at 1 the
                                    // stored quantity is left as is.
                                    LoginClass.Product_Qty = Conunts.ToString();
                                }
                            }
                        };
                        // Row layout mirrors the cart row, with the specification and price block
                        // in place of the single price label.
                        var Stack_Top = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children = {
                          new Image { Source =LoginClass.Product_img, HeightRequest=(App.ScreenWidth) / 4, WidthRequest = (App.ScreenWidth) / 4},
                          new StackLayout
                          {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children ={
                              new Label { Text=_Product.Name, TextColor = Color.FromHex("#363636"), HorizontalOptions = LayoutOptions.Start , FontSize = 14 },
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children ={
                                    Stack_2,
                                            new Frame
                                            {
                                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                                Padding = new Thickness(5,0,5,0),
                                                BackgroundColor = Color.White ,
                                                OutlineColor=Color.Silver,
                                                HeightRequest=(App.ScreenWidth)/10,
                                                HasShadow=false,
                                                Content =Stack,
                                            }, }
                                },

                           },
                         },
                       },
                        };

                        var Mystack = new MyEntry()
                        {
                            Text = "",
                            HeightRequest = (App.ScreenWidth) / 10,
                            TextColor = Color.FromHex("#363636"),
                            FontSize = 12,
                            Placeholder = "有什么话想对卖家说的呢？",
                            PlaceholderColor = Color.FromHex("#e4e4e4"),
                            VerticalOptions = LayoutOptions.Center//文本框垂直居中
                        };
                        // The single-product path has one remark, so it is kept in the page field
                        // leirong instead of on an item.
                        Mystack.TextChanged += new System.EventHandler<TextChangedEventArgs>((sendersd, e) =>
                        {
                            leirong = e.NewTextValue;
                        });
                        var Mystack_Text = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Spacing = 3,
                            HeightRequest = (App.ScreenWidth) / 10
                        };
                        Mystack_Text.Children.Add(new Label
                        {
                            Text = "备注",
                            TextColor = Color.FromHex("#363636"),
                            FontSize =12,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center
                        });
                        Mystack_Text.Children.Add(Mystack);
                        // Stack_Down_2 refers to the same layout as Mystack_Text.
                        var Stack_Down_2 = Mystack_Text;
                        var Stack_To = new StackLayout();
                        Stack_To.Children.Add(Stack_Top);
                        Stack_To.Children.Add(Stack_Down_2);
                        // The product row is added to the same Stack_Bill container the cart path
                        // fills.
                        Stack_Bill.Children.Add(Stack_To);

                        // Sets the initial goods amount from the original price and quantity
                        // strings before the first shipping and voucher calculation.
                        oamounta = Convert.ToDecimal( strPrice)*Convert.ToDecimal(strQty);
                        DeilEmsMoneny();
                        GetVoucher();
                    }));

                    // These page fields are assigned in the network callback, not inside the
                    // main-thread block above.
                    MarketPrice = _Product.MarketPrice.ToString();
                    ShopID = _Product.MemLoginID;
                    ShopName = _Product.ShopName;
                    OriginalImge = _Product.OriginalImage;
                    ProductName = _Product.Name;
                    // The address request is only sent after the product response arrives, so the
                    // two calls run one after the other.
                    AsyncMsg DefaultAdd = new AsyncMsg();
                    string surl = Common.appDomain + "getmemberaddressisdefault/?GetMemberAddressIsDefault&MemLoginID=" + LoginClass.Login_MemLoginID;
                    DefaultAdd.Completion += (senders1, ee1) =>
                    {
                        JObject O = NetHelper.LoadTryTwo(senders1.ToString());
                        MemberAddress model= JsonConvert.DeserializeObject<MemberAddress>(O["Data"].ToString());
                        if (model!=null)
                        {
                            // Stores the code in oAddressCode, which belongs to the single-product
                            // path; shipping is then recomputed with DeilEmsMoneny.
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
                            // With no default address, the prompt panel is shown; no toast or
                            // voucher refresh happens on this path.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Stack_Address.IsVisible = false;
                                Stack_NoAddress.IsVisible = true;
                            });
                        }
                        // Here LoDataIdCard waits for the address response, whether or not an
                        // address was found.
                        LoDataIdCard();
                    };
                    NetHelper.GetStringByUrl(surl, DefaultAdd);
                };
                // Starts the product request; everything else on this path happens in its
                // callback.
                NetHelper.GetStringByUrl(url, ShopPriceID);
            }
        }
    }
}
