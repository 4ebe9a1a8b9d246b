// Stand-in for the Syncfusion.Buttons.XForms package (not served): only the members Dalvotra calls.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; } = Color.Default;
    }

    // A row of segments, one per item of ItemsSource; every change of SelectedIndex raises SelectionChanged.
    public class SfSegmentedControl : View
    {
        static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfSegmentedControl), null);
        static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int),
            typeof(SfSegmentedControl), -1, propertyChanged: (b, o, n) =>
                ((SfSegmentedControl)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs()));
        static readonly BindableProperty VisibleSegmentsCountProperty = BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfSegmentedControl), 0);
        static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(SfSegmentedControl), 0d);
        static readonly BindableProperty SelectionIndicatorSettingsProperty = BindableProperty.Create(nameof(SelectionIndicatorSettings),
            typeof(SelectionIndicatorSettings), typeof(SfSegmentedControl), null, defaultValueCreator: b => new SelectionIndicatorSettings());

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// ItemsSource is only stored: this stub draws no segments for a user to tap, so
        /// SelectedIndex changes only when code sets it, unlike Syncfusion's control, which draws
        /// one tappable segment per item.
        /// </summary>
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int VisibleSegmentsCount { get => (int)GetValue(VisibleSegmentsCountProperty); set => SetValue(VisibleSegmentsCountProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get => (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty);
            set => SetValue(SelectionIndicatorSettingsProperty, value);
        }
    }
}
