using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A "free take" product: free once Number helpers have helped. The countdown fields
    /// (Timed, Timeh, Timem, Times) tick every second, so they notify their bindings.
    /// </summary>
    public class FreeNaProduct : NotifyModel
    {
        public string ProductGuid { get; set; }
        public string ProductName { get; set; }
        public string ProductImg { get; set; }
        public string TmallUrl { get; set; }
        public decimal ShopPrice { get; set; }
        public string ShopPriceData { get; set; }
        /// <summary>
        /// Helpers needed.
        /// </summary>
        public int Number { get; set; }
        public string FreeNumber { get; set; }
        /// <summary>
        /// Progress bar width in percent, at most 100.
        /// </summary>
        public double width { get; set; }
        public string BtnName { get; set; }
        public DateTime EndTime { get; set; }

        private string _Timed;
        public string Timed
        {
            get { return _Timed; }
            set { _Timed = value; OnPropertyChanged("Timed"); }
        }

        private string _Timeh;
        public string Timeh
        {
            get { return _Timeh; }
            set { _Timeh = value; OnPropertyChanged("Timeh"); }
        }

        private string _Timem;
        public string Timem
        {
            get { return _Timem; }
            set { _Timem = value; OnPropertyChanged("Timem"); }
        }

        private string _Times;
        public string Times
        {
            get { return _Times; }
            set { _Times = value; OnPropertyChanged("Times"); }
        }
    }

    /// <summary>
    /// A member who helped with a free-take product.
    /// </summary>
    public class FreeNaProductMember
    {
        public string Memloginid { get; set; }
        public string Photo { get; set; }
        public DateTime DownLoadDate { get; set; }
        public string TimeString { get; set; }
        /// <summary>
        /// "0" while the help has not counted yet.
        /// </summary>
        public string IsUser { get; set; }
        public string UserType { get; set; }
        public Color color { get; set; }
    }

    /// <summary>
    /// A free-take product the member received, with its shipment.
    /// </summary>
    public class FreeNaProductReceive
    {
        public string ProductName { get; set; }
        public string ProductImg { get; set; }
        public string Productprice { get; set; }
        public string Number { get; set; }
        public string WuLiName { get; set; }
        public string WuLiNum { get; set; }
    }
}
