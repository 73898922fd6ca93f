using System;
using SQLite;

namespace com.norvirex.mall.SQLData
{
    /// <summary>
    /// 一条搜索历史记录
    /// </summary>
    public class HistoryClass
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// 搜索的关键字
        /// </summary>
        public string SeaName { get; set; }

        /// <summary>
        /// 搜索时间
        /// </summary>
        public DateTime RecordTime { get; set; }
    }
}
