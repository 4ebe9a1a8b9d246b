// Stand-in for the Syncfusion.SfGauge.XForms package (not served): only the members Dalvotra calls.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    // A round gauge: its scales (arcs) and its header texts.
    public class SfCircularGauge : View
    {
        static readonly BindableProperty ScalesProperty = BindableProperty.Create(nameof(Scales),
            typeof(ObservableCollection<Scale>), typeof(SfCircularGauge), null,
            defaultValueCreator: b => new ObservableCollection<Scale>());
        static readonly BindableProperty IsCenterAlignedProperty = BindableProperty.Create(nameof(IsCenterAligned),
            typeof(bool), typeof(SfCircularGauge), false);

        public ObservableCollection<Scale> Scales
        {
            get => (ObservableCollection<Scale>)GetValue(ScalesProperty);
            set => SetValue(ScalesProperty, value);
        }

        public ObservableCollection<Header> Headers { get; } = new ObservableCollection<Header>();

        public bool IsCenterAligned
        {
            get => (bool)GetValue(IsCenterAlignedProperty);
            set => SetValue(IsCenterAlignedProperty, value);
        }
    }

    // An arc from StartAngle sweeping SweepAngle degrees, running from StartValue to EndValue.
    public class Scale
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double StartAngle { get; set; }
        public double SweepAngle { get; set; }
        public double RimThickness { get; set; }
        public double RadiusFactor { get; set; }
    }

    // A coloured band on a circular scale (Dalvotra only constructs one).
    public class Range
    {
    }

    public class Header
    {
        public string Text { get; set; }
        public Color ForegroundColor { get; set; } = Color.Default;
        public double TextSize { get; set; }
    }
}
