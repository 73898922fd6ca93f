/*
 * Declares a plain data class of settable properties holding times, text, a flag, a Xamarin.Forms
 * Color and a double, with no behavior of its own.
 */
using System;
using Xamarin.Forms;

namespace com.norvirex.mall.Views.PersonalCenter.Order
{
    public class Ems
    {
        /// <summary>
        /// AcceptTime is a DateTime while ftime, ShowDate and time are strings; nothing here
        /// converts between them.
        /// </summary>
        public DateTime AcceptTime { get; set; }
        public string AcceptStation { get; set; }
        public string ftime { get; set; }
        public string context { get; set; }
        public bool State { get; set; }
        public string ShowDate { get; set; }
        public Color color { get; set; }
        public string pl { get; set; }
        public double Size { get; set; }
        public string time { get; set; }
    }
}
