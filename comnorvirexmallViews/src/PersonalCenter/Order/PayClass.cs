/*
 * An internal class with one settable PayType string, defaulting to null, and no behavior.
 */
using com.norvirex.mall.Models;
using com.norvirex.mall.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    class PayClass
    {
        public string PayType { get; set; }
    }
}
