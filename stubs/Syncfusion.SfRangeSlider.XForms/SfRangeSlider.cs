// Stand-in for the Syncfusion.SfRangeSlider.XForms package (not served): only the members Dalvotra calls.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum Orientation { Horizontal, Vertical }

    public enum SnapsTo { None, Ticks }

    public enum TickPlacement { None, BottomRight, OutsideTopLeft }

    public class ValueEventArgs : EventArgs
    {
        public double Value { get; internal set; }
    }

    // A slider. It keeps the Value it is given within Minimum..Maximum (a value beyond them is the nearest end, and
    // a Minimum or Maximum moved past the Value moves the Value along) and raises ValueChanging with the new value
    // whenever Value changes.
    public class SfRangeSlider : View
    {
        static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double),
            typeof(SfRangeSlider), 0d, propertyChanged: (b, o, n) =>
                ((SfRangeSlider)b).ValueChanging?.Invoke(b, new ValueEventArgs { Value = (double)n }),
            coerceValue: (b, v) => ((SfRangeSlider)b).Within((double)v));
        static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfRangeSlider), 0d,
            propertyChanged: (b, o, n) => ((SfRangeSlider)b).KeepValueWithin());
        static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfRangeSlider), 100d,
            propertyChanged: (b, o, n) => ((SfRangeSlider)b).KeepValueWithin());
        static readonly BindableProperty RangeStartProperty = BindableProperty.Create(nameof(RangeStart), typeof(double), typeof(SfRangeSlider), 0d);
        static readonly BindableProperty RangeEndProperty = BindableProperty.Create(nameof(RangeEnd), typeof(double), typeof(SfRangeSlider), 100d);
        static readonly BindableProperty ShowRangeProperty = BindableProperty.Create(nameof(ShowRange), typeof(bool), typeof(SfRangeSlider), false);
        static readonly BindableProperty ShowValueLabelProperty = BindableProperty.Create(nameof(ShowValueLabel), typeof(bool), typeof(SfRangeSlider), false);
        static readonly BindableProperty ShowCustomLabelProperty = BindableProperty.Create(nameof(ShowCustomLabel), typeof(bool), typeof(SfRangeSlider), false);
        static readonly BindableProperty SnapsToProperty = BindableProperty.Create(nameof(SnapsTo), typeof(SnapsTo), typeof(SfRangeSlider), SnapsTo.None);
        static readonly BindableProperty TickFrequencyProperty = BindableProperty.Create(nameof(TickFrequency), typeof(double), typeof(SfRangeSlider), 1d);
        static readonly BindableProperty TickPlacementProperty = BindableProperty.Create(nameof(TickPlacement), typeof(TickPlacement), typeof(SfRangeSlider), TickPlacement.None);
        static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(Orientation), typeof(SfRangeSlider), Orientation.Horizontal);
        static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SfRangeSlider), Color.Default);
        static readonly BindableProperty KnobColorProperty = BindableProperty.Create(nameof(KnobColor), typeof(Color), typeof(SfRangeSlider), Color.Default);

        double Within(double value) => Math.Max(Minimum, Math.Min(Maximum, value));

        void KeepValueWithin()
        {
            if (Within(Value) != Value)
                Value = Within(Value);
        }

        public event EventHandler<ValueEventArgs> ValueChanging;

        /// <summary>
        /// Nothing draws the slider or takes a drag in this stub, so Value changes only when code
        /// sets it or when a moved Minimum or Maximum pulls it along, unlike Syncfusion's slider,
        /// which the user drags.
        /// </summary>
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double RangeStart { get => (double)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }
        public double RangeEnd { get => (double)GetValue(RangeEndProperty); set => SetValue(RangeEndProperty, value); }
        public bool ShowRange { get => (bool)GetValue(ShowRangeProperty); set => SetValue(ShowRangeProperty, value); }
        public bool ShowValueLabel { get => (bool)GetValue(ShowValueLabelProperty); set => SetValue(ShowValueLabelProperty, value); }
        public bool ShowCustomLabel { get => (bool)GetValue(ShowCustomLabelProperty); set => SetValue(ShowCustomLabelProperty, value); }
        public SnapsTo SnapsTo { get => (SnapsTo)GetValue(SnapsToProperty); set => SetValue(SnapsToProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        public TickPlacement TickPlacement { get => (TickPlacement)GetValue(TickPlacementProperty); set => SetValue(TickPlacementProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
        public Color KnobColor { get => (Color)GetValue(KnobColorProperty); set => SetValue(KnobColorProperty, value); }
    }
}
