// Stand-in for the Syncfusion.SfCarousel.XForms package (not served): only the members Dalvotra calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public enum ViewMode { Default, Linear }

    // One page of a carousel whose view is given directly.
    public class SfCarouselItem
    {
        public View ItemContent { get; set; }
    }

    // Shows the items of ItemsSource side by side, each ItemWidth x ItemHeight, ItemSpacing apart, and follows
    // the collection when it changes. An SfCarouselItem shows its ItemContent; any other item shows a view made
    // from ItemTemplate with the item as its BindingContext.
    public class SfCarousel : ContentView
    {
        static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(SfCarousel), null,
            propertyChanged: (b, o, n) => ((SfCarousel)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(SfCarousel), null, propertyChanged: Rebuild);
        static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth),
            typeof(double), typeof(SfCarousel), -1d, propertyChanged: Rebuild);
        static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight),
            typeof(double), typeof(SfCarousel), -1d, propertyChanged: Rebuild);
        static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing),
            typeof(double), typeof(SfCarousel), 0d, propertyChanged: Rebuild);
        static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset),
            typeof(double), typeof(SfCarousel), 0d);
        /// <summary>
        /// SelectedIndex, Offset and ViewMode are only stored: the strip neither scrolls nor
        /// centres an item, and a swipe changes nothing, unlike Syncfusion's carousel, which moves
        /// the selected item to the middle.
        /// </summary>
        static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex),
            typeof(int), typeof(SfCarousel), 0);
        static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode),
            typeof(ViewMode), typeof(SfCarousel), ViewMode.Default);

        // The items' source under the name bindings use.
        public static readonly BindableProperty DataSourceProperty = ItemsSourceProperty;

        readonly StackLayout strip = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly List<ContentView> slots = new List<ContentView>();

        public SfCarousel()
        {
            Content = strip;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public double Offset { get => (double)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public ViewMode ViewMode { get => (ViewMode)GetValue(ViewModeProperty); set => SetValue(ViewModeProperty, value); }

        static void Rebuild(BindableObject b, object o, object n) => ((SfCarousel)b).Rebuild();

        void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        void Rebuild()
        {
            foreach (var slot in slots)
                slot.Content = null;
            slots.Clear();
            strip.Children.Clear();
            strip.Spacing = ItemSpacing;
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var view = ViewFor(item);
                if (view == null)
                    continue;
                var slot = new ContentView { WidthRequest = ItemWidth, HeightRequest = ItemHeight, Content = view };
                slots.Add(slot);
                strip.Children.Add(slot);
            }
        }

        View ViewFor(object item)
        {
            if (item is SfCarouselItem carouselItem)
                return carouselItem.ItemContent;
            if (ItemTemplate?.CreateContent() is View view)
            {
                view.BindingContext = item;
                return view;
            }
            return null;
        }
    }
}
