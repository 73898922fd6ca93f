/*
 * Reuses the category list as a luxury search: each appearance sets SearchName to BrandName, or to
 * the inherited bewrite when BrandName is null or empty.
 */
using com.norvirex.mall.Views.Category;

namespace com.norvirex.mall.Views.RareFlashlights
{
    /// <summary>
    /// 奢侈品列表：按品牌（没有品牌时按分类名）搜索商品的列表页
    /// </summary>
    public class LuxuryListPage : CategoryListPage
    {
        public LuxuryListPage()
        {
            PageSource = "S";
        }

        public string BrandName { get; set; }

        protected override void OnAppearing()
        {
            SearchName = string.IsNullOrEmpty(BrandName) ? bewrite : BrandName;
            base.OnAppearing();
        }
    }
}
