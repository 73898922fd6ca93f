using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A delivery address of the member.
    /// </summary>
    public class MemberAddress
    {
        public Guid Guid { get; set; }
        public string NAME { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Street part as typed.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Region names and region code picked for the address.
        /// </summary>
        public string AddressValue { get; set; }
        public string AddressCode { get; set; }
        /// <summary>
        /// Whole address as one line.
        /// </summary>
        public string AddressDesc { get; set; }
        /// <summary>
        /// 1 for the default address.
        /// </summary>
        public int IsDefault { get; set; }
    }

    /// <summary>
    /// A bank card the member withdraws to. source is the card's radio mark in the pick list.
    /// </summary>
    public class MemberBank : NotifyModel
    {
        public int ID { get; set; }
        public string BankName { get; set; }
        public string BankCardID { get; set; }
        public string RealName { get; set; }
        /// <summary>
        /// 1 for the default card.
        /// </summary>
        public int IsDefault { get; set; }

        private ImageSource _source;
        public ImageSource source
        {
            get { return _source; }
            set { _source = value; OnPropertyChanged("source"); }
        }
    }

    /// <summary>
    /// A bank offered when adding a card.
    /// </summary>
    public class Bank
    {
        public string BankName { get; set; }
    }

    /// <summary>
    /// A member account as listed among the member's referrals.
    /// </summary>
    public class AccoutInfo
    {
        public string MemLoginID { get; set; }
        public string Photo { get; set; }
        public DateTime RegeDate { get; set; }
        public string TimeString { get; set; }
        /// <summary>
        /// Nonzero for a VIP (store) member.
        /// </summary>
        public int isWDStore { get; set; }
        /// <summary>
        /// Nonzero for a partner.
        /// </summary>
        public int Ispartner { get; set; }
        /// <summary>
        /// Badge image for the member's grade.
        /// </summary>
        public string Grade { get; set; }
    }

    /// <summary>
    /// A product the member collected.
    /// </summary>
    public class Collect
    {
        public Guid ProductGuid { get; set; }
        public string ProductName { get; set; }
    }

    /// <summary>
    /// A withdrawal request. State tells which balance it came from ("yucunkuan" prepaid,
    /// "yongjin" commission); Status 0 pending, 1 passed, else refused.
    /// </summary>
    public class TiXianModel
    {
        public string BankName { get; set; }
        public string BankNumber { get; set; }
        public string OwnerName { get; set; }
        public decimal WithdrawPrice { get; set; }
        public DateTime CreateTime { get; set; }
        public int Status { get; set; }
        public string State { get; set; }
    }

    /// <summary>
    /// One entry of the member's bill.
    /// </summary>
    public class BillClass
    {
        public string Memo { get; set; }
        public string DATE { get; set; }
        public decimal OperateMoney { get; set; }
        /// <summary>
        /// The amount as shown, e.g. "12.5元".
        /// </summary>
        public string moneny { get; set; }
    }
}
