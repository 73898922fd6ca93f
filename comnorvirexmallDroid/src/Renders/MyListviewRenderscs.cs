/*
 * Scrolls the native Android list back to its start whenever the listviewrenders element raises
 * EventScrollToTop; the handler is attached in OnElementChanged for each element the renderer
 * receives.
 */
using System;
using com.norvirex.mall.Controls;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Xamarin.Forms;
using com.norvirex.mall.Droid.Renders;

[assembly: ExportRenderer(typeof(listviewrenders), typeof(MyListviewRenderscs))]
namespace com.norvirex.mall.Droid.Renders
{
    public class MyListviewRenderscs : ListViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            var userListView = (listviewrenders)Element;
            if (userListView == null) return;

            userListView.EventScrollToTop += View_EventScrollToTop;
        }
        void View_EventScrollToTop(object sender, EventArgs e)
        {
            // Position 0 at offset 0 puts the first row flush with the list's top edge.
            Control.SetSelectionFromTop(0, 0);
        }
    }
}
