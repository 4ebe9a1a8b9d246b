// Stand-in for the CarouselView.FormsPlugin package (not served): only the members Dalvotra calls.
// A carousel of views: it shows the item at Position as its Content; moving Position (a swipe)
// raises Scrolled (with the direction) and then PositionSelected.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum ScrollDirection
    {
        Left,
        Right
    }

    public class PositionSelectedEventArgs : EventArgs
    {
        public PositionSelectedEventArgs(int newValue) => NewValue = newValue;
        public int NewValue { get; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(ScrollDirection direction) => Direction = direction;
        public ScrollDirection Direction { get; }
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                coerceValue: (b, v) => ((CarouselViewControl)b).Clamp((int)v),
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged((int)o, (int)n));

        /// <summary>
        /// Only stored in this stub: nothing draws indicators or arrows, whereas the plugin shows
        /// them on the carousel when they are set.
        /// </summary>
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);

        public static readonly BindableProperty ShowArrowsProperty =
            BindableProperty.Create(nameof(ShowArrows), typeof(bool), typeof(CarouselViewControl), false);

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        bool resetting;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public bool ShowIndicators
        {
            get => (bool)GetValue(ShowIndicatorsProperty);
            set => SetValue(ShowIndicatorsProperty, value);
        }

        public bool ShowArrows
        {
            get => (bool)GetValue(ShowArrowsProperty);
            set => SetValue(ShowArrowsProperty, value);
        }

        object[] Items => ItemsSource?.Cast<object>().ToArray() ?? new object[0];

        int Clamp(int position)
        {
            int count = Items.Length;
            return count == 0 ? 0 : Math.Max(0, Math.Min(position, count - 1));
        }

        // A new list starts at its first item; that is not a scroll, so only PositionSelected is raised.
        void OnItemsSourceChanged()
        {
            resetting = true;
            Position = 0;
            resetting = false;
            ShowCurrent();
        }

        void OnPositionChanged(int oldPosition, int newPosition)
        {
            if (!resetting)
                Scrolled?.Invoke(this, new ScrolledEventArgs(newPosition > oldPosition ? ScrollDirection.Right : ScrollDirection.Left));
            ShowCurrent();
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs(newPosition));
        }

        void ShowCurrent()
        {
            var items = Items;
            int position = Position;
            // An item that is not a View leaves the content empty here; the plugin turns such
            // items into views through its ItemTemplate, which this stub lacks.
            Content = position < items.Length ? items[position] as View : null;
        }
    }
}
