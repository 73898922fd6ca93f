/*
 * A product list that reuses CategoryListPage with the "WH" source, where StoreID simply reads and
 * writes the inherited LevelCode.
 */
using com.norvirex.mall.Views.Category;

namespace com.norvirex.mall.Views.Shop
{
    /// <summary>
    /// 店铺详情：店铺的商品列表（商品列表页的 "WH" 来源，以店铺号取商品）
    /// </summary>
    public class ShopDetailsPage : CategoryListPage
    {
        public ShopDetailsPage()
        {
            PageSource = "WH";
        }

        public string StoreID
        {
            get { return LevelCode; }
            set { LevelCode = value; }
        }
    }
}
