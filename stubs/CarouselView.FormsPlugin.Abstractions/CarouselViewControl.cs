// Stand-in for the CarouselView.FormsPlugin package (not served by any registry here): only the members the app uses.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>
    /// A swiping carousel. Headless: it holds its items and shows the one at Position through ItemTemplate.
    /// </summary>
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).Reset());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());

        /// <summary>
        /// Stored only: nothing here draws indicator dots, unlike the plugin's control.
        /// </summary>
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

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

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public bool ShowIndicators
        {
            get { return (bool)GetValue(ShowIndicatorsProperty); }
            set { SetValue(ShowIndicatorsProperty, value); }
        }

        void Reset()
        {
            if (Position != 0)
            {
                Position = 0;
            }
            else
            {
                ShowPosition();
            }
        }

        void ShowPosition()
        {
            var items = ItemsSource == null ? new object[0] : ItemsSource.Cast<object>().ToArray();
            if (Position < 0 || Position >= items.Length)
            {
                Content = null;
                return;
            }
            var item = items[Position];
            View view = null;
            if (ItemTemplate != null)
            {
                var template = ItemTemplate is DataTemplateSelector selector
                    ? selector.SelectTemplate(item, this)
                    : ItemTemplate;
                var made = template.CreateContent();
                view = made as View ?? (made as ViewCell)?.View;
            }
            if (view == null)
            {
                view = new Label { Text = item?.ToString() };
            }
            view.BindingContext = item;
            Content = view;
        }
    }
}
