/*
 * Declares plain data classes with auto-properties and no behaviour: a region that can hold nested
 * regions in its own list, a shop-collection record and a shop comment record.
 */
using System;
using System.Collections.Generic;

namespace com.norvirex.mall.Models
{
    public class Region
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int OrderID { get; set; }
        public int CategoryLevel { get; set; }
        public int FatherID { get; set; }
        /// <summary>
        /// Holds text rather than a bool, so any check on it is a string comparison.
        /// </summary>
        public string IsDeleted { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until assigned; each entry is itself a Region and
        /// can carry its own list, giving a tree.
        /// </summary>
        public List<Region> Rlist { get; set; }
    }

    public class ShopCollect
    {
        public Guid Guid { get; set; }
        public string ShopName { get; set; }

        public string ShopID { get; set; }
        public string MemLoginID { get; set; }
        public string MemLoginID2 { get; set; }
        public string Banner { get; set; }
        public string Address { get; set; }
        public string MainGoods { get; set; }
        /// <summary>
        /// Nullable, so an unset count reads as null rather than zero.
        /// </summary>
        public int? CollectCount { get; set; }
        public DateTime CollectTime{get; set;}
    }

    public class ShopCommentClass
    {
        public Guid Guid { get; set; }
        public Int32 CommentType { get; set; }
        /// <summary>
        /// Non-nullable, so an unset Speed reads as 0, while Attitude and Character below can be
        /// null.
        /// </summary>
        public int Speed { get; set; }
        public int? Attitude { get; set; }
        public int? Character { get; set; }
        public string Comment { get; set; }
        public string ProductGuid { get; set; }
        public string ShopID { get; set; }
        public string MemLoginID { get; set; }
        public string ShopLoginId { get; set; }
        public string ShopName { get; set; }
        public DateTime CommentTime { get; set; }
        public string OrderGuid { get; set; }
        public string ProductName { get; set; }
        public decimal? ProductPrice { get; set; }
    }
}
