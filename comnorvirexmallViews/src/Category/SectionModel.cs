/*
 * Two ways to name a group of brands: one holds them in a list property, one is the list.
 */
using System;
using System.Collections.Generic;
using com.norvirex.mall.Models;

namespace com.norvirex.mall.Views.Category
{
    public class DataList
    {
        public String name { get; set; }
        public List<Brand> data { get; set; }
    }

    /// <summary>
    /// Brands are added to and enumerated from the group itself.
    /// </summary>
    public class Brand_Group : List<Brand>
    {
        public string name { get; set; }
    }
}
