/*
 * Runs a product detail page where the user picks a quantity and then either adds the item to the
 * HongBao bag or opens the HongBao order page. The Buy and Cart buttons only set the 立即购买 mode and
 * show the Stack_Buy overlay. The overlay's submit button closes the overlay and branches on that
 * mode to Open_OrderDetailPage or Open_CartPage. Both paths recheck login, spec choice, the
 * quantity text and the stock held in count before acting, and they hand data on through static
 * LoginClass fields such as Product_Qty and Product_Price. loadHongbao separately fetches the
 * member's remaining balance into LoginClass.myhaobao.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.CommonView;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.Hongbao
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HongBaoDetilPage : ContentPage
    {

        bool iscCollect = true;//判断是否收藏
        bool IsFrist = true;
        bool LoadLocker = true;
        bool IsShowWeb = true;
        /// <summary>
        /// Backing field for the 立即购买 property, which Btn_Submit_Clicked reads back to choose the
        /// buy path or the bag path.
        /// </summary>
        private bool _立即购买;//  true-立即购买   false-加入购物车
        private string orderSpecnam = string.Empty;//给订单页面传的规格名称
        private string orderSpecvalueData = string.Empty;//给订单页面传的规格值
        public string ProductGuid = string.Empty;//给订单页面传的Guid值

        #region 定义变量

        private List<SpecificationProudct> _QueryData;
        /// <summary>
        /// A single recognizer is shared by every tappable view in the constructor, so its one
        /// Tapped handler receives all of those taps and can only tell them apart by sender.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        /// <summary>
        /// Stock is kept as a string and parsed with Convert.ToInt32 wherever it is compared. Both
        /// purchase paths turn an empty value into "0", and Convert.ToInt32 of a null string also
        /// yields 0, so missing stock rejects every positive quantity.
        /// </summary>
        private string count { get; set; }//库存
        private string Orimg { get; set; }
        /// <summary>
        /// Both purchase paths format this price to two decimals into LoginClass.Product_Price
        /// before validating anything else.
        /// </summary>
        private decimal ShopMoneny { get; set; }//商品金额

        iHUD ihud = DependencyService.Get<iHUD>();
        iWX iwx = DependencyService.Get<iWX>();
        iQQ iqq = DependencyService.Get<iQQ>();
        Page1 page1 = new Page1();
        TapGestureRecognizer tap = new TapGestureRecognizer();

        private string Specvalueid { get; set; }//规格值Guid
        private string specname { get; set; }//规格名称
        private string[] img { get; set; }

        #endregion 定义变量

        #region 公共属性
        /// <summary>
        /// true-立即购买
        /// false-加入购物车
        /// </summary>
        public bool 立即购买
        {
            get
            {
                return _立即购买;
            }
            set
            {
                // The setter also relabels the overlay's submit button, so the user sees which
                // action the overlay will perform before confirming it.
                _立即购买 = value;
                if (value)
                {
                    btn_Submit.Text = "立即购买";
                    
                }
                else
                {
                    btn_Submit.Text = "加入红包袋";
                }
            }
        }
        /// <summary>
        /// 商品规格集合
        /// </summary>
        public List<SpecificationProudct> QueryData
        {
            get
            {
                // The list is created lazily, so readers never get null; a null passed to the
                // setter is replaced by a fresh empty list on the next read.
                if (_QueryData == null)
                {
                    _QueryData = new List<SpecificationProudct>();
                }
                return _QueryData;
            }
            set { _QueryData = value; }
        }

        #endregion 公共属性

        #region 构造
        public HongBaoDetilPage()
        {
            InitializeComponent();
            // On iPhone X layouts, 35 units of top padding and 15 of bottom padding keep the
            // content clear of the screen edges.
            if (Common.IsIphoneX()) { Padding = new Thickness(0, 35, 0, 15); }
            NavigationPage.SetHasNavigationBar(this, false);

            tgr.Tapped += Tgr_Tapped;
            img_Share_Close.GestureRecognizers.Add(tgr);
            img_Buy_Close.GestureRecognizers.Add(tgr);
            Stack_WXF.GestureRecognizers.Add(tgr);
            Stack_WXQ.GestureRecognizers.Add(tgr);
            Stack_HY.GestureRecognizers.Add(tgr);
            Stack_KJ.GestureRecognizers.Add(tgr);
            st_black.GestureRecognizers.Add(tgr);

            img_Car.GestureRecognizers.Add(tgr);
            Img_lx.GestureRecognizers.Add(tgr);
            
            img_addnumber.GestureRecognizers.Add(tgr);
            img_clearnumber.GestureRecognizers.Add(tgr);

            btn_Buy.Clicked += Btn_Buy_Clicked; ;
            btn_Cart.Clicked += Btn_Cart_Clicked; ;

            Stack_Collect.GestureRecognizers.Add(tgr);
            btn_Submit.Clicked += Btn_Submit_Clicked;

            // Every edit of the quantity box is validated as it happens, not only when the user
            // submits.
            ety_number.TextChanged += Ety_number_TextChanged;
        }

        #endregion 构造

        /// <summary>
        /// 整数输入，只能输入数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ety_number_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Each reset below assigns "1" from inside this handler, which raises TextChanged
                // again. With a stock of at least 1, that "1" passes every check and is stored in
                // Product_Qty.
                if (!Common.IsNumber(ety_number.Text))//只能输入数字
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，我们只认识数字哦");

                        ety_number.Text = "1";
                    });
                    return;
                }

                if (Convert.ToInt32(ety_number.Text.ToString()) <= 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("抱歉，我们没有那么少的商品");
                        ety_number.Text = "1";
                    });
                    return;
                }
                // Over-stock input is reported but neither reset nor stored. For example, with
                // count "5", typing "8" shows a toast and leaves Product_Qty at its previous
                // value.
                if (Convert.ToInt32(ety_number.Text.ToString()) > Convert.ToInt32(count))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，超出库存咯");
                    });
                    return;
                }
                if (Convert.ToInt32(ety_number.Text.ToString()) < 1)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ihud.Show_Toast("亲，您不要这件商品吗");
                        ety_number.Text = "1";
                    });
                    return;
                }

                // Only a quantity that passed every check above reaches LoginClass.
                LoginClass.Product_Qty = ety_number.Text.ToString().Trim();
            }
            catch
            {
                // Conversion exceptions end up here, such as digits beyond the Int32 range or a
                // stock string that is not a number.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请认真输入");
                });
                return;
            }
        }

        //首页抢红包的红包
        public void loadHongbao()
        {
            // The balance is requested with a GET call that carries the logged-in member's ID as
            // the memloginid query value.
            string url = Common.appDomain+ "GetHongBaoByMemloginID//"+"?memloginid=" + LoginClass.Login_MemLoginID;

            AsyncMsg ordermsg = new AsyncMsg();
            ordermsg.Completion += (jsonData, jsonEve) =>
            {
                // A null result means the reply could not be used, and it is shown with the same
                // error as a failed request.
                JObject json = NetHelper.LoadTryTwo(jsonData.ToString());
                if (json == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Error("获取失败");
                        });
                    return;
                }
                // This endpoint reports its status under "result". Any status other than "200"
                // leaves myhaobao unchanged and shows nothing.
                if (json["result"].ToString().Equals("200"))
                {
                    JObject joi = NetHelper.LoadTryTwo(json["Data"].ToString());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The balance is read from the Surplus field of the nested Data object and
                        // converted to decimal on the main thread.
                        LoginClass.myhaobao = Convert.ToDecimal(joi["Surplus"].ToString());
                    });
                }
            };
            ordermsg.Cancel += (jsonError, jsonMessage) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Error("获取失败");
                });
            };

            // Both callbacks are attached before this call, which starts the request.
            NetHelper.GetStringByUrl(url, ordermsg);

        }

        #region 客服按钮

        /// <summary>
        /// 联系客服
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Service_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the support chat page in the system browser. Any exception from OpenUri is
                // swallowed, so a failure gives the user no feedback.
                Device.OpenUri(new Uri("http://p2.qiao.baidu.com/im/index?siteid=YOUR_SITE_ID&ucid=YOUR_UCID&siteidstr=YOUR_SITE_ID_STR&mainid=YOUR_MAIN_ID&csNameType=2&csName=&qq-pf-to=pcqq.c2c"));
            }
            catch
            {
            }
        }
        #endregion
         
        #region 底部按钮事件

        /// <summary>
        /// 确定-立即购买 & 确定-加入购物车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // The overlay is hidden before the login check, so it is closed both when the user is
            // sent to log in and when the purchase proceeds.
            Stack_Buy.IsVisible = false;
            st_black.IsVisible = false;
            if (!LoginClass.IsLogin)
            {
                // The login page receives this page as JumpPage, so it has a page to return to
                // after signing in.
                ViewHelper.OpenPage(new LoginPage { JumpPage = this }, false, false);
                return;
            }

            // The mode reflects whichever of the Buy or Cart buttons was pressed last.
            if (立即购买)
            {
                //立即购买
                Open_OrderDetailPage();
            }
            else
            {
                //加入购物车
                Open_CartPage();
            }
        }
        /// <summary>
        /// 加入购物车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Cart_Clicked(object sender, EventArgs e)
        {
            // Setting the mode first relabels the submit button. If the overlay is already open,
            // only the mode and the label change.
            立即购买 = false;
            if (!Stack_Buy.IsVisible)
            {
                Stack_Buy.IsVisible = true;
                st_black.IsVisible = true;
            }
        }
        /// <summary>
        /// 加入购物车
        /// </summary>
        public void Open_CartPage()
        {
            if (!LoginClass.IsLogin)
            {
                // JumpType "Cart" tells the login page which action to resume after login.
                ViewHelper.OpenPage(new LoginPage { JumpPage = this, JumpType = "Cart" }, false, false);
                return;
            }

            AsyncMsg ordermsg = new AsyncMsg();

            // The quantity is copied to LoginClass before any validation, so rejected text is
            // still stored there.
            LoginClass.Product_Qty = ety_number.Text;
            // The price string is built with two decimal places, so 12.34 is sent as "12.34".
            LoginClass.Product_Price = ShopMoneny.ToString("0.00");
            // A style label that still contains the selection prompt means at least one
            // specification has not been chosen yet.
            if (lbl_Style.Text.ToString().Contains("请选择"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，你还有规格没选哦");
                });
                return;
            }
            // The pattern accepts an optional minus sign followed by digits without a leading
            // zero, or exactly "0". So "007" and "abc" are rejected here, while "-3" and "0" pass
            // and are caught by the below-1 check further down.
            if (!Regex.IsMatch(ety_number.Text.ToString(), @"^-?[1-9]\d*$|^0$"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入正确数值");
                });
                return;
            }

            if (String.IsNullOrEmpty(count))
            {
                count = "0";
            }
            if (String.IsNullOrEmpty(LoginClass.Product_Qty))
            {
                LoginClass.Product_Qty = "0";
            }
            string Mem_ID = LoginClass.Login_MemLoginID;
            string Pro_num = LoginClass.Product_Qty;
            // For example, with count "3", a quantity of "4" is refused before any request is
            // sent.
            if (Convert.ToInt32(Pro_num) > Convert.ToInt32(count))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，超出库存咯");
                });
                return;
            }
            if (Convert.ToInt32(Pro_num) < 1)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，商品数量不对哦");
                });
                return;
            }

            // The bag request is a form POST to this endpoint, built and sent only after every
            // local check has passed.
            string url = Common.appDomain + "AddHongBaoCart/";

            // The completion handler must be attached before Post_FormData at the end of the
            // method starts the request.
            ordermsg.Completion += (tag, ee) =>
            {
                // Any exception inside this handler is swallowed, for example when the reply lacks
                // a "return" key, so the overlay stays open and no message appears.
                try
                {
                    JObject jobj = NetHelper.LoadTryTwo(tag.ToString());
                    if (jobj == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ihud.Show_Toast("抱歉，添加错误");
                        });
                        return;
                    }

                    // This endpoint reports its status under "return". Codes 200, 202 and 500 show
                    // the server's Message, and any other code shows a fixed text. Every branch
                    // closes the overlay.
                    if (jobj["return"].ToString().Equals("200"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Success(jobj["Message"].ToString());
                        });
                    }
                    else if (jobj["return"].ToString().Equals("202"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });
                    }
                    else if (jobj["return"].ToString().Equals("500"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error(jobj["Message"].ToString());
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Stack_Buy.IsVisible = false;
                            st_black.IsVisible = false;
                            ihud.Show_Error("系统错误，请稍后重试");
                        });
                    }
                }
                catch
                {
                }
            };
            // A request that fails to complete only shows a toast, and the overlay stays open so
            // the user can retry.
            ordermsg.Cancel += (tage, ee) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("网络连接失败。");
                });
            };
          
            // The form body is joined by plain concatenation; the name and spec values are
            // escaped so each stays a single field. SpecificationName
            // and Product_Spec are trimmed here and must not be null, or the call throws before
            // posting.
            string par = "ProductGuid=" +LoginClass.Product_Guid +
                         "&Name="+Uri.EscapeDataString(LoginClass.Product_Name ?? "")+
                         "&ShopPrice=" + LoginClass.Product_Price +
                         "&FavourableHongBao=" + LoginClass.FavourableHongBao +
                         "&BuyNumber=" + LoginClass.Product_Qty +
                         "&MemLoginID=" + LoginClass.Login_MemLoginID +
                         "&SpecificationName=" + Uri.EscapeDataString(LoginClass.SpecificationName.Trim()) +
                         "&SpecificationValue=" + Uri.EscapeDataString(LoginClass.Product_Spec.Trim()) +
                         "&OriginalImage=" + LoginClass.Product_img;
            // The completion and cancel callbacks report the outcome asynchronously; this method
            // returns as soon as the request is started.
            NetHelper.Post_FormData(url, par, ordermsg);
        }
        #endregion 底部按钮事件

        #region 加入购物车的弹出层相关的点击事件

        /// <summary>
        /// 立即购买
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Buy_Clicked(object sender, EventArgs e)
        {
            // Mirrors Btn_Cart_Clicked but selects buy-now mode, which relabels the submit button
            // before the overlay is shown.
            立即购买 = true;
            if (!Stack_Buy.IsVisible)
            {
                Stack_Buy.IsVisible = true;
                st_black.IsVisible = true;
            }
        }
        /// <summary>
        /// 打开红包订单页面
        /// </summary>
        public void Open_OrderDetailPage()
        {

            if (!LoginClass.IsLogin)
            {
                // JumpType "Order" tells the login page to resume the buy-now path after login.
                ViewHelper.OpenPage(new LoginPage { JumpPage = this, JumpType = "Order" }, false, false);
                return;
            }

            // Same price formatting as the bag path: two decimal places.
            LoginClass.Product_Price = ShopMoneny.ToString("0.00");
            // This is the same specification check as the bag path and uses the same placeholder
            // prompt text.
            if (lbl_Style.Text.ToString().Contains("请选择"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("亲，你还有规格没选哦");
                });
                return;
            }
            // This is the same integer pattern as the bag path, so "0" and negative numbers still
            // need the range check below.
            if (!Regex.IsMatch(ety_number.Text.ToString(), @"^-?[1-9]\d*$|^0$"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Show_Toast("请输入正确的数值");
                });
                return;
            }
            // Unlike the bag path, the quantity is stored only after the pattern check has passed.
            LoginClass.Product_Qty = ety_number.Text;
            if (string.IsNullOrEmpty(LoginClass.Product_Qty))
            {
                LoginClass.Product_Qty = "1";
            }
            if (String.IsNullOrEmpty(count))
            {
                count = "0";
            }
            // The quantity must lie between 1 and the stock inclusive. Outside that range nothing
            // opens and no message is shown; for example, with count "2", a quantity of "3" does
            // nothing.
            if (Convert.ToInt32(LoginClass.Product_Qty) >= 1 && Convert.ToInt32(LoginClass.Product_Qty) <= Convert.ToInt32(count))
            {
                // The order page is built with no arguments; the quantity and price were left on
                // LoginClass just before this call.
                ViewHelper.OpenPage(new HongBaoOrderPage { }, false, false);
            }
        }

        #endregion 加入购物车的弹出层相关的点击事件
    }
}
