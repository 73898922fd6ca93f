using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A product as the server sends it. Lists shown two to a row use the plain members for the
    /// left column and the members ending in 1 (Guid1, Name1, ...) for the right column; the
    /// pages copy the right-hand product into them and drop it from the list.
    /// </summary>
    public class Product
    {
        public Guid Guid { get; set; }
        public Guid Guid1 { get; set; }
        public string Name { get; set; }
        public string Name1 { get; set; }
        public string OriginalImage { get; set; }
        public string OriginalImage1 { get; set; }
        public string SmallImage { get; set; }
        public string MultiImages { get; set; }
        public string Wap_desc { get; set; }
        public string ProductNum { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal MarketPrice { get; set; }
        public string ShopPricemoneny { get; set; }
        public string ShopPricemoneny1 { get; set; }
        public string vipMoneny { get; set; }
        public string vipMoneny1 { get; set; }
        /// <summary>
        /// Agent cash-back percentage; null when the product has none.
        /// </summary>
        public decimal? WdgradeCashbackP1 { get; set; }
        /// <summary>
        /// Share of the price that may be paid with red packets.
        /// </summary>
        public decimal FavourableHongBao { get; set; }
        public decimal HongBaoMoneny { get; set; }
        public string Honbao { get; set; }
        public string Honbao1 { get; set; }
        /// <summary>
        /// Tax text; empty when the product carries none.
        /// </summary>
        public string SuiFei { get; set; }
        public string FeeDesc { get; set; }
        public int BuyCount { get; set; }
        public int RepertoryCount { get; set; }
        /// <summary>
        /// 0 when the product is off sale.
        /// </summary>
        public int IsSell { get; set; }
        public string ShopID { get; set; }
        public string MemLoginID { get; set; }
        public string ShopName { get; set; }
        public ShopInfoModel ShopInfoModel { get; set; }
        public decimal CorePoint { get; set; }
        public decimal CorePoint1 { get; set; }
        public int SaleNumber { get; set; }
        public int SaleNumber1 { get; set; }
        public double imageH { get; set; }
        /// <summary>
        /// Shows the left (State) and right (State1) column of a two-product row.
        /// </summary>
        public bool State { get; set; }
        public bool State1 { get; set; }
    }

    /// <summary>
    /// The shop a product belongs to.
    /// </summary>
    public class ShopInfoModel
    {
        /// <summary>
        /// 1 when the shop is closed.
        /// </summary>
        public int IsClose { get; set; }
    }

    public class ProductCatagory : NotifyModel
    {
        public int ID { get; set; }
        public string Name { get; set; }

        private Color _bColor;
        /// <summary>
        /// Background of the category button; the page recolours it when the selection changes.
        /// </summary>
        public Color bColor
        {
            get { return _bColor; }
            set { _bColor = value; OnPropertyChanged("bColor"); }
        }
    }

    /// <summary>
    /// A top-level category of the category page with its subcategories; a subcategory shows its
    /// picture (ImageUrlFirst) when it has one, else its name, and opens by Code.
    /// </summary>
    public class PurchaseClass
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string ImageUrlFirst { get; set; }
        public List<PurchaseClass> children { get; set; }
    }

    /// <summary>
    /// One row of up to three subcategories (Name1..Name3 with their codes); a missing one is
    /// null.
    /// </summary>
    public class CatagoryNew
    {
        public string Name1 { get; set; }
        public string code1 { get; set; }
        public string Name2 { get; set; }
        public string code2 { get; set; }
        public string Name3 { get; set; }
        public string code3 { get; set; }
    }

    public class Brand
    {
        public string Name { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// The brand's shop id; empty when the brand opens a search instead.
        /// </summary>
        public string WebSite { get; set; }
        public string Keywords { get; set; }
    }

    /// <summary>
    /// A brand of the luxury section.
    /// </summary>
    public class LuxuryBrand
    {
        public string Logo { get; set; }
        public string Keywords { get; set; }
    }

    /// <summary>
    /// A product of the current activity.
    /// </summary>
    public class ActiveProduct
    {
        public string ProductGuid { get; set; }
        public string Title { get; set; }
        public string ActiveDetail { get; set; }
        /// <summary>
        /// Image address without the scheme.
        /// </summary>
        public string Oimg { get; set; }
    }

    /// <summary>
    /// One advertisement slot (banner, image link). Value is the image; the other fields say
    /// where a tap leads.
    /// </summary>
    public class ADimg
    {
        public string Value { get; set; }
        public string bewrite { get; set; }
        public string oid { get; set; }
        public string detail { get; set; }
        public string code { get; set; }
        public string shopid { get; set; }
        public string productguid { get; set; }
        public string type { get; set; }
        public string url { get; set; }
        public string key { get; set; }
        public string Country { get; set; }
        public string Active { get; set; }
    }

    /// <summary>
    /// One value of a specification group (a colour, a size). The pages recolour it as it is
    /// picked or ruled out, so the colours notify their bindings.
    /// </summary>
    public class Specification : NotifyModel
    {
        public string Specid { get; set; }
        public string SpecName { get; set; }
        public string SpecValueid { get; set; }
        public string SpecValueName { get; set; }
        public string Imagepath { get; set; }
        /// <summary>
        /// Stock of the value; 0 greys it out.
        /// </summary>
        public int GoodsStock { get; set; }
        public int index { get; set; }
        public int Proint { get; set; }

        private Color _bColor;
        public Color bColor
        {
            get { return _bColor; }
            set { _bColor = value; OnPropertyChanged("bColor"); }
        }

        private Color _tColor;
        public Color tColor
        {
            get { return _tColor; }
            set { _tColor = value; OnPropertyChanged("tColor"); }
        }
    }

    /// <summary>
    /// A specification group of a product with its values. topTap and topSpcid hold the value
    /// name and id currently standing for this group in the page's selection text.
    /// </summary>
    public class SpecificationProudct
    {
        public string ProductGuid { get; set; }
        public string SpecName { get; set; }
        public string SpecValue { get; set; }
        public string SpecValueId { get; set; }
        public string SpecValueName { get; set; }
        public string GoodsImage { get; set; }
        public decimal GoodsPrice { get; set; }
        public string topTap { get; set; }
        public string topSpcid { get; set; }
        public List<Specification> Specification { get; set; } = new List<Specification>();
    }

    /// <summary>
    /// Price and stock of one combination of specification values.
    /// </summary>
    public class SpecificationProudct_New
    {
        public decimal GoodsPrice { get; set; }
        public int GoodsStock { get; set; }
    }
}
