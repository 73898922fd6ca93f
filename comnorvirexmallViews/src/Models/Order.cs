using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// An order of the member with its products.
    /// </summary>
    public class Order
    {
        public Guid Guid { get; set; }
        public string OrderNumber { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Order state (OderStatus, as the server spells it) and payment state, both numeric
        /// codes.
        /// </summary>
        public int OderStatus { get; set; }
        public int PaymentStatus { get; set; }
        /// <summary>
        /// Null while no refund was asked for.
        /// </summary>
        public int? RefundStatus { get; set; }
        /// <summary>
        /// Null or 0 while the buyer has not commented.
        /// </summary>
        public int? IsBuyComment { get; set; }
        public string PaymentName { get; set; }
        public decimal ShouldPayPrice { get; set; }
        public decimal VoucherMoney { get; set; }
        public decimal FavourableHongBao { get; set; }
        /// <summary>
        /// Freight; null when the server sends none.
        /// </summary>
        public decimal? DispatchPrice { get; set; }
        public int SumNum { get; set; }
        public string LogisticsCompanyCode { get; set; }
        public string ShipmentNumber { get; set; }
        public List<OrderProduct> ProductList { get; set; }
    }

    /// <summary>
    /// One product of an order. The comment page fills the comment fields (rating, text and up
    /// to five pictures) in place, so those notify their bindings.
    /// </summary>
    public class OrderProduct : NotifyModel
    {
        public Guid Guid { get; set; }
        public Guid OrderInfoGuid { get; set; }
        public Guid ProductGuid { get; set; }
        public string ProductName { get; set; }
        public string ProductImg { get; set; }
        public string SpecificationName { get; set; }
        public string Attributes { get; set; }
        public string ShopID { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal BuyPrice { get; set; }
        public int BuyNumber { get; set; }
        /// <summary>
        /// Part of the freight refunded with this product, as text.
        /// </summary>
        public string EMSMemony { get; set; }
        public string PShipmentNumber { get; set; }
        public string PShipmentType { get; set; }
        public string PShipmentTypeName { get; set; }
        public string Number { get; set; }
        public string Time { get; set; }
        /// <summary>
        /// 2 good, 1 middling, 0 poor.
        /// </summary>
        public int CommentType { get; set; }
        public string CommentCenxt { get; set; }
        public byte[] Img1Byte { get; set; }

        private bool _GoodState;
        public bool GoodState
        {
            get { return _GoodState; }
            set { _GoodState = value; OnPropertyChanged("GoodState"); }
        }

        private bool _InState;
        public bool InState
        {
            get { return _InState; }
            set { _InState = value; OnPropertyChanged("InState"); }
        }

        private bool _PoorState;
        public bool PoorState
        {
            get { return _PoorState; }
            set { _PoorState = value; OnPropertyChanged("PoorState"); }
        }

        private ImageSource _Img1;
        public ImageSource Img1
        {
            get { return _Img1; }
            set { _Img1 = value; OnPropertyChanged("Img1"); }
        }

        private ImageSource _Img2;
        public ImageSource Img2
        {
            get { return _Img2; }
            set { _Img2 = value; OnPropertyChanged("Img2"); }
        }

        private ImageSource _Img3;
        public ImageSource Img3
        {
            get { return _Img3; }
            set { _Img3 = value; OnPropertyChanged("Img3"); }
        }

        private ImageSource _Img4;
        public ImageSource Img4
        {
            get { return _Img4; }
            set { _Img4 = value; OnPropertyChanged("Img4"); }
        }

        private ImageSource _Img5;
        public ImageSource Img5
        {
            get { return _Img5; }
            set { _Img5 = value; OnPropertyChanged("Img5"); }
        }
    }

    /// <summary>
    /// A shop voucher the order may use: ParValue off from ConditionsMoney up.
    /// </summary>
    public class ShopVoucher
    {
        public Guid Guid { get; set; }
        public decimal ConditionsMoney { get; set; }
        public decimal ParValue { get; set; }
        /// <summary>
        /// The text shown for the voucher in the picker.
        /// </summary>
        public string ShopurlVoucher { get; set; }
    }

    /// <summary>
    /// A voucher held by the member.
    /// </summary>
    public class MemberVoucher
    {
        public decimal ConditionsMoney { get; set; }
        public decimal ParValue { get; set; }
        /// <summary>
        /// 1 once used.
        /// </summary>
        public int IsUse { get; set; }
        public DateTime Validity { get; set; }
        public string ShopID { get; set; }
        /// <summary>
        /// "admin" for a platform voucher.
        /// </summary>
        public string ShopMemLoginID { get; set; }
        public string Shopmelogin { get; set; }
        public string ShowTime { get; set; }
        public string ImgUrl { get; set; }
    }

    /// <summary>
    /// A reason offered for a refund; img is its tick mark.
    /// </summary>
    public class RefundReason : NotifyModel
    {
        public string Reason { get; set; }

        private string _img;
        public string img
        {
            get { return _img; }
            set { _img = value; OnPropertyChanged("img"); }
        }
    }

    /// <summary>
    /// One shop's freight and discount for an order under way, as the server works them out:
    /// the shop (Shop, Shopid) and the goods amount (val) they were computed for.
    /// </summary>
    public class cSet
    {
        public string Shop { get; set; }
        public string Shopid { get; set; }
        public decimal val { get; set; }
        /// <summary>
        /// 快递费
        /// </summary>
        public decimal Express { get; set; }
        /// <summary>
        /// 消减金额
        /// </summary>
        public decimal DownMoney { get; set; }
    }
}
