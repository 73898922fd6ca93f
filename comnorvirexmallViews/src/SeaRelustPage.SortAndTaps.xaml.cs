/*
 * Handles the input on the search results page: the sales-volume sort toggle, taps on close,
 * share, back-to-top and search controls, choosing and clearing search history, product taps that
 * open detail pages, and scroll-triggered paging. Most paths reset pageIndex to 1 and call
 * LoadData with the shared conditions, sort and SearchName state, passing true for a fresh load,
 * while the scroll handler passes false to load the next page. Search history is kept both in the
 * in-memory list and in App.Database. The share panel st_fenxiang slides in and out over the
 * st_black backdrop.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.SQLData;
using com.norvirex.mall.Services;
using com.norvirex.mall.Views.PersonalCenter;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views
{
    public partial class SeaRelustPage : ContentPage
    {
        //销量
        private void Btn_SaleNumber_Clicked(object sender, EventArgs e)
        {
            // Each sales click puts the modify-time and price indicators back to their top arrow,
            // so only the sales arrows show a direction.
            this.lbl_modifytimetop.IsVisible = true;
            this.lbl_modifytimeend.IsVisible = false;
            this.lbl_shoppricetop.IsVisible = true;
            this.lbl_shoppriceend.IsVisible = false;
            // isSale flips on every click, so clicks alternate: with isSale false the click sets
            // sort true and shows the top arrow, and the next click sets sort false and shows the
            // end arrow; conditions is "SaleNumber" either way.
            if (isSale)
            {
                this.conditions = "SaleNumber";
                sort = false;
                isSale = false;
                this.lbl_SaleNumbertop.IsVisible = false;
                this.lbl_SaleNumberend.IsVisible = true;
            }
            else
            {
                this.conditions = "SaleNumber";
                sort = true;
                isSale = true;
                this.lbl_SaleNumbertop.IsVisible = true;
                this.lbl_SaleNumberend.IsVisible = false;
            }

            this.img_Noshop.IsVisible = false;
            btn_SaleNumber.TextColor = Color.FromHex("#fa694c");
            this.btn_shopprice.TextColor = Color.FromHex("#9e9e9e");
            this.btn_modifytime.TextColor = Color.FromHex("#9e9e9e");
            // Clearing ShopData and the list source and resetting pageIndex to 1 before LoadData
            // with true makes the new order start from the first page rather than extend the old
            // results.
            ShopData = null;
            this.list_Data.ItemsSource = null;
            pageIndex = 1;
            LoadData(pageIndex, conditions, sort, true);
        }
        private async void Tgr_Tapped(object sender, EventArgs e)
        {
            // The handler compares sender with each tappable view in turn, and only the first
            // matching branch runs.
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
                // The hud is dismissed through the main thread after the page has been closed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            }
            else if (sender.Equals(this.lbl_closed))
            {
                ViewHelper.ClosePage();
                Device.BeginInvokeOnMainThread(() =>
                {
                    ihud.Dismiss();
                });
            }
            else if (sender.Equals(this.lbl_fengxian))
            {
                // The panel is first moved 200 units down, then the backdrop is shown, then the
                // panel animates back to offset 0, so it slides up into place.
                await st_fenxiang.TranslateTo(0, 200);
                this.st_black.IsVisible = true;
                await st_fenxiang.TranslateTo(0, 00);
                this.st_fenxiang.IsVisible = true;

            }
            else if (sender.Equals(this.st_black))
            {
                // This reverses the opening: the backdrop is hidden, the panel slides down 200
                // units and is then hidden; the close icon below does the same.
                this.st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200);
                this.st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(this.img_Share_Close))
            {
                this.st_black.IsVisible = false;
                await st_fenxiang.TranslateTo(0, 200);
                this.st_fenxiang.IsVisible = false;
            }
            else if (sender.Equals(this.Stack_WXF))
            {
                // The two WeChat options pass the same url, title, content and image and differ
                // only in the "Chat" or "Friends" target string.
                iwx.shareWebPage(Shareurl, title, content, "Chat", 分享图片);
            }
            else if (sender.Equals(this.Stack_WXQ))
            {
                iwx.shareWebPage(Shareurl, title, content, "Friends", 分享图片);
            }
            else if (sender.Equals(this.Stack_HY))
            {
                // While QQState is false, a toast is shown instead of sharing; the "hy" and "kj"
                // arguments pick the target for the two QQ options.
                if (!this.QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            this.ihud.Show_Toast("正在开通敬请期待");
                        });
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "hy");
                }
            }
            else if (sender.Equals(this.Stack_KJ))
            {
                if (!this.QQState)
                {
                    Device.BeginInvokeOnMainThread(() =>
                       {
                           this.ihud.Show_Toast("正在开通敬请期待");
                       });
                }
                else
                {
                    iqq.QQShare(Shareurl, title, content, 分享图片, "kj");
                }
            }
            else if (sender.Equals(this.lbl_top))//回到顶部
            {
                // Back-to-top scrolls to the first product only when more than six are loaded.
                if (ShopData.Count > 6)
                {
                    list_Data.ScrollTo(ShopData[0], ScrollToPosition.Start, true);
                }
            }
            else if (sender.Equals(this.Stack_search))//搜索
            {
                // Blank or whitespace-only input does nothing.
                if (!string.IsNullOrWhiteSpace(sear.Text))
                {
                    //按关键字搜索
                    SearchName = sear.Text;
                    pageIndex = 1;
                    this.lbl_closed.IsVisible = false;
                    this.lbl_fengxian.IsVisible = true;
                    //按关键字查询
                    LoadData(pageIndex, conditions, sort, true);

                    // b records whether the text already exists in history; both sides are
                    // trimmed, so "shoes " matches a saved "shoes" and no duplicate is stored.
                    bool b = false;
                    //保存历史记录
                    if (list.Count > 0)
                    {
                        foreach (HistoryClass item in list)
                        {
                            if (item.SeaName.Trim().Equals(sear.Text.Trim()))
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                    if (!b)
                    {
                        var personDemo = new HistoryClass()
                        {
                            SeaName = sear.Text.Trim(),
                            RecordTime = DateTime.Now
                        };
                        // The entry is awaited into the database before it is added to the
                        // in-memory list.
                        await App.Database.SaveItemAsync(personDemo);
                        list.Add(personDemo);
                    }
                }
            }
        }

        //跳转到折扣详细
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The product comes from the binding context of the tapped StackLayout; this handler
            // uses Guid, while TapGestureRecognizer_Tapped_1 uses Guid1 of the same Product.
            var Data = (Product)(((StackLayout)sender).BindingContext);
            ViewHelper.OpenPage(new VipDetilPage
            {
                ProductGuid = Data.Guid.ToString() 
            });
        }

        private void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Any exception here, such as a null selection making p.Text throw, is caught and
                // the selection is ignored.
                SeaRulst p = (SeaRulst)e.SelectedItem;
                sear.Text = p.Text;
                SearchName = sear.Text;
                sear.BatchCommit();
                // The flags mark this search as started by a history tap rather than by typing.
                sear.InputTransparent = false;
                this.isinpurt = false;
                this.isTapHistory = true;
                pageIndex = 1;
                LoadData(pageIndex, conditions, sort, true);
            }
            catch
            {
                return;
            }
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            var Data = (Product)(((StackLayout)sender).BindingContext);
            ViewHelper.OpenPage(new VipDetilPage
            {
                ProductGuid = Data.Guid1.ToString() 
            });
        }

        private void TapGestureRecognizer_r(object sender, EventArgs e)
        {
            try
            {
                var Data = (Product)(((StackLayout)sender).BindingContext);
                // The same Guid lookup as above, but it opens ProductDetailsPage instead of
                // VipDetilPage; a failed cast or open is silently ignored.
                ViewHelper.OpenPage(new Category.ProductDetailsPage
                {
                    ProductGuid = Data.Guid.ToString()
                });
            }
            catch
            {
                return;
            }
        }

        private void TapGestureRecognizer_Tapped_2(object sender, EventArgs e)
        {
            if (sender.Equals(this.lbl_CloseHistory))
            {
                try
                {
                    // All entries in list are deleted from the database in one call, and the
                    // history panel is then hidden.
                    if (list.Count > 0)
                    {
                        App.Database.DeleteItemall(list);
                        this.Stack_History.IsVisible = false;
                    }
                }
                catch
                {
                    return;
                }
            }
        }

        private void list_Data_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Paging starts when the third-from-last item appears; with 20 products that is
                // index 17, and LoadData runs with false for the current pageIndex. It needs more
                // than three items, and any exception is swallowed.
                if (ShopData.Count > 3 && (Product)e.Item == ShopData[ShopData.Count - 3])
                {
                    LoadData(pageIndex, conditions, sort, false);
                }
            }
            catch
            {
            }
        }

        private void TapGestureRecognizer_l(object sender, EventArgs e)
        {
            // Guid1 counterpart of TapGestureRecognizer_r, opening ProductDetailsPage for the
            // second id on the Product.
            var Data = (Product)(((StackLayout)sender).BindingContext);
            ViewHelper.OpenPage(new Category.ProductDetailsPage
            {
                ProductGuid = Data.Guid1.ToString() 
            });
        }
        private void 获取免费送商品()
        {

        }
    }
}
