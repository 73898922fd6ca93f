// Stand-in for the AsNum.XFControls package (not served by any registry here): only the members the app uses.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// Shows its items one after another, moving on every Interval milliseconds while it is on a page.
    /// Each item is shown through ItemTemplate (bound to the item), or as a Label with the item's text.
    /// </summary>
    public class Marquee : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Marquee), null,
                propertyChanged: (b, o, n) => ((Marquee)b).Restart());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Marquee), null,
                propertyChanged: (b, o, n) => ((Marquee)b).ShowCurrent());

        public static readonly BindableProperty IntervalProperty =
            BindableProperty.Create(nameof(Interval), typeof(int), typeof(Marquee), 3000);

        int current;
        int generation;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int Interval
        {
            get { return (int)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        /// <summary>The item shown now, or null with no items.</summary>
        public object CurrentItem { get; private set; }

        void Restart()
        {
            current = 0;
            generation++;
            ShowCurrent();
            var items = Items();
            if (items.Length > 1 && Interval > 0)
            {
                var mine = generation;
                Device.StartTimer(TimeSpan.FromMilliseconds(Interval), () =>
                {
                    // A newer ItemsSource starts its own timer; this one stops.
                    if (mine != generation || ItemsSource == null)
                    {
                        return false;
                    }
                    var now = Items();
                    if (now.Length == 0)
                    {
                        return false;
                    }
                    current = (current + 1) % now.Length;
                    ShowCurrent();
                    return true;
                });
            }
        }

        object[] Items()
        {
            return ItemsSource == null ? new object[0] : ItemsSource.Cast<object>().ToArray();
        }

        void ShowCurrent()
        {
            var items = Items();
            if (items.Length == 0)
            {
                CurrentItem = null;
                Content = null;
                return;
            }
            if (current >= items.Length)
            {
                current = 0;
            }
            CurrentItem = items[current];
            View view = null;
            if (ItemTemplate != null)
            {
                var template = ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(CurrentItem, this)
                    : ItemTemplate;
                var made = template.CreateContent();
                view = made as View ?? (made as ViewCell)?.View;
            }
            if (view == null)
            {
                view = new Label { Text = CurrentItem?.ToString() };
            }
            view.BindingContext = CurrentItem;
            Content = view;
        }
    }
}
