using System;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A group-buy product. tuanzhangWD and tuanyuanWD are the leader's and the members'
    /// discounts in percent of ShopPrice. img1 is the picture shown; tapping a thumbnail swaps
    /// it, so it notifies its binding.
    /// </summary>
    public class PinTuan : NotifyModel
    {
        public string Productguid { get; set; }
        public string name { get; set; }
        public string Detail { get; set; }
        public string MultiImages { get; set; }
        public decimal ShopPrice { get; set; }
        public decimal tuanzhangWD { get; set; }
        public decimal tuanyuanWD { get; set; }
        /// <summary>
        /// Members needed to complete a group.
        /// </summary>
        public int Number { get; set; }
        public int RepertoryCount { get; set; }
        public int tadayNum { get; set; }
        public int sumnum { get; set; }
        public DateTime EndTime { get; set; }
        public string ShopPricemoneny { get; set; }
        public string Stateing { get; set; }
        public string img2 { get; set; }
        public string img3 { get; set; }
        public double img1Size { get; set; }
        public double img2Size { get; set; }
        public double Radius { get; set; }

        private string _img1;
        public string img1
        {
            get { return _img1; }
            set { _img1 = value; OnPropertyChanged("img1"); }
        }
    }

    /// <summary>
    /// An open group of a group-buy product (Tid), led by Tmemlogid. The countdown fields tick
    /// every second and img1 swaps on a thumbnail tap, so they notify their bindings.
    /// </summary>
    public class PinTuanTeam : NotifyModel
    {
        public int Tid { get; set; }
        public string Productguid { get; set; }
        public string Name { get; set; }
        public string MultiImages { get; set; }
        public string Tmemlogid { get; set; }
        public string Photo { get; set; }
        /// <summary>
        /// Members joined so far.
        /// </summary>
        public int joincount { get; set; }
        public string renshu { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// 0 while the group is open.
        /// </summary>
        public int State { get; set; }
        public string Stateing { get; set; }
        public Xamarin.Forms.Color color { get; set; }
        public decimal ShouldPayPrice { get; set; }
        public string ShopPricemoneny { get; set; }
        public string img2 { get; set; }
        public string img3 { get; set; }
        public double img1Size { get; set; }
        public double img2Size { get; set; }
        public double Radius { get; set; }

        private string _img1;
        public string img1
        {
            get { return _img1; }
            set { _img1 = value; OnPropertyChanged("img1"); }
        }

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
    /// A member of a group.
    /// </summary>
    public class UserClass
    {
        public string MemLoginID { get; set; }
        public string Photo { get; set; }
    }
}
