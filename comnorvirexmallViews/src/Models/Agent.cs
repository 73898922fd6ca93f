using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// An order earning the agent a commission. The strings (OrderPrice, FlPrice, OrderStatu,
    /// TimeData) are filled by the page for display.
    /// </summary>
    public class DaiLiOrder
    {
        public string MemloginidName { get; set; }
        public string Mobile { get; set; }
        public string LV { get; set; }
        public string ProductPic { get; set; }
        public string OrderPrice { get; set; }
        public string FlPrice { get; set; }
        public int OrderStatus { get; set; }
        public string OrderStatu { get; set; }
        public DateTime Paytime { get; set; }
        public string TimeData { get; set; }
        public Color bcolor { get; set; }
        public double height { get; set; }
    }

    /// <summary>
    /// A member of the agent's team. ShowUser opens the member's detail row in the list.
    /// </summary>
    public class DaiLiTeam : NotifyModel
    {
        public string memloginid { get; set; }
        public string Headimage { get; set; }
        public string LV { get; set; }
        public string LVName { get; set; }
        public string LVimage { get; set; }
        public string Relation { get; set; }
        public DateTime FlTime { get; set; }
        public string TimeDate { get; set; }
        public decimal SumFR { get; set; }
        public string Sum { get; set; }
        public int countUsers { get; set; }
        public string Users { get; set; }
        public int countCom { get; set; }
        public string Com { get; set; }

        private bool _ShowUser;
        public bool ShowUser
        {
            get { return _ShowUser; }
            set { _ShowUser = value; OnPropertyChanged("ShowUser"); }
        }
    }
}
