using System.Collections.Generic;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A holiday gift package offered to a company customer, with its products (PTable).
    /// IsShow is 1 when the member may take it; otherwise ShowMsg tells why not.
    /// </summary>
    public class CompanyCustomer
    {
        public string HoliDay { get; set; }
        /// <summary>
        /// Banner of the package.
        /// </summary>
        public string ImagePath { get; set; }
        public int IsShow { get; set; }
        public string ShowMsg { get; set; }
        public List<HolidayGiftscs> PTable { get; set; }
    }

    /// <summary>
    /// A product of a holiday gift package.
    /// </summary>
    public class HolidayGiftscs
    {
        public string ProductGuid { get; set; }
        public string ImagePath { get; set; }
    }
}
