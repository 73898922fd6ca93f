using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// One line of the shopping cart, also used for a single "buy now" line. The cart pages tick
    /// lines and change quantities in place, so the tick colour, the quantity and the line total
    /// notify their bindings.
    /// </summary>
    public class ShoppingCart : NotifyModel
    {
        public Guid Guid { get; set; }
        public Guid ProductGuid { get; set; }
        public string Name { get; set; }
        public string OriginalImge { get; set; }
        public string SpecificationName { get; set; }
        public string SpecificationValue { get; set; }
        public string ShopID { get; set; }
        public string ShopName { get; set; }
        public string MemLoginID { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal MarketPrice { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal VipProduct { get; set; }
        /// <summary>
        /// Red packet amount allowed per item.
        /// </summary>
        public decimal FavourableHongBao { get; set; }
        public decimal useHongbao { get; set; }
        /// <summary>
        /// Tax text; empty when the product carries none.
        /// </summary>
        public string SuiFei { get; set; }
        public int RepertoryCount { get; set; }
        /// <summary>
        /// Stock as text, set for a "buy now" line.
        /// </summary>
        public string RepertoryNumber { get; set; }
        /// <summary>
        /// 0 when the product is off sale.
        /// </summary>
        public int IsSell { get; set; }
        /// <summary>
        /// True when the line cannot be bought (sold out or off sale).
        /// </summary>
        public bool issellshop { get; set; }
        public bool CheckBoxFlag { get; set; }
        /// <summary>
        /// Buyer's message to the seller.
        /// </summary>
        public string leirong { get; set; }
        public double width { get; set; }
        public double height { get; set; }

        private int _BuyNumber;
        public int BuyNumber
        {
            get { return _BuyNumber; }
            set { _BuyNumber = value; OnPropertyChanged("BuyNumber"); }
        }

        private decimal _BuySum;
        public decimal BuySum
        {
            get { return _BuySum; }
            set { _BuySum = value; OnPropertyChanged("BuySum"); }
        }

        private Color _CheckBoxImg;
        public Color CheckBoxImg
        {
            get { return _CheckBoxImg; }
            set { _CheckBoxImg = value; OnPropertyChanged("CheckBoxImg"); }
        }
    }

    /// <summary>
    /// One line of the red-packet cart.
    /// </summary>
    public class HongBaoCart : NotifyModel
    {
        public Guid Guid { get; set; }
        public Guid ProductGuid { get; set; }
        public string Name { get; set; }
        public string OriginalImage { get; set; }
        public string SpecificationName { get; set; }
        public string SpecificationValue { get; set; }
        public string ShopMemloginid { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal ShopMonenyCount { get; set; }
        /// <summary>
        /// Red packet amount allowed per item.
        /// </summary>
        public decimal FavourableHongBao { get; set; }
        public decimal useHongbao { get; set; }
        public int RepertoryCount { get; set; }
        public bool CheckBoxFlag { get; set; }
        public string leirong { get; set; }
        public double width { get; set; }
        public double height { get; set; }

        private int _BuyNumber;
        public int BuyNumber
        {
            get { return _BuyNumber; }
            set { _BuyNumber = value; OnPropertyChanged("BuyNumber"); }
        }

        private decimal _BuySum;
        public decimal BuySum
        {
            get { return _BuySum; }
            set { _BuySum = value; OnPropertyChanged("BuySum"); }
        }

        private decimal _maxUseHonghao;
        /// <summary>
        /// Red packet amount the line may use: FavourableHongBao times the quantity.
        /// </summary>
        public decimal maxUseHonghao
        {
            get { return _maxUseHonghao; }
            set { _maxUseHonghao = value; OnPropertyChanged("maxUseHonghao"); }
        }

        private Color _CheckBoxImg;
        public Color CheckBoxImg
        {
            get { return _CheckBoxImg; }
            set { _CheckBoxImg = value; OnPropertyChanged("CheckBoxImg"); }
        }
    }

    /// <summary>
    /// One line of the VIP (company gift) cart, also the received-gift list.
    /// </summary>
    public class VipCartModel : NotifyModel
    {
        public Guid Guid { get; set; }
        public Guid ProductGuId { get; set; }
        public string Name { get; set; }
        public string OriginalImge { get; set; }
        public string SpecificationName { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal BuyPrice { get; set; }
        public decimal ShopMonenyCount { get; set; }
        public int RepertoryCount { get; set; }
        /// <summary>
        /// "1" for a product that must be taken; Must then holds its label.
        /// </summary>
        public string IsMust { get; set; }
        public string Must { get; set; }
        public bool issellshop { get; set; }
        public bool CheckBoxFlag { get; set; }
        public string ckecktext { get; set; }
        public string CnBuyNumber { get; set; }
        public string shopmoneny { get; set; }
        public string WuLiName { get; set; }
        public string WuLiNameType { get; set; }
        public string WuLiNum { get; set; }
        public double width { get; set; }
        public double height { get; set; }

        private int _BuyNumber;
        public int BuyNumber
        {
            get { return _BuyNumber; }
            set { _BuyNumber = value; OnPropertyChanged("BuyNumber"); }
        }

        private decimal _BuySum;
        public decimal BuySum
        {
            get { return _BuySum; }
            set { _BuySum = value; OnPropertyChanged("BuySum"); }
        }

        private Color _CheckBoxImg;
        public Color CheckBoxImg
        {
            get { return _CheckBoxImg; }
            set { _CheckBoxImg = value; OnPropertyChanged("CheckBoxImg"); }
        }
    }
}
