// Stand-in for the Syncfusion.SfGauge.XForms package (not served): only the members Dalvotra calls.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public enum Orientation { Horizontal, Vertical }

    public enum CornerRadiusType { None, Round, Bezier, BottomBoth }

    // A straight gauge: its scales (each with pointers, ranges and a gradient) and its annotations.
    public class SfLinearGauge : View
    {
        static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation),
            typeof(Orientation), typeof(SfLinearGauge), Orientation.Horizontal);

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// The scales with their pointers, ranges and gradients, and the annotations, are only kept
        /// in collections: nothing draws them in this stub, unlike Syncfusion's gauge, which
        /// renders them.
        /// </summary>
        public ObservableCollection<LinearScale> Scales { get; } = new ObservableCollection<LinearScale>();

        public ObservableCollection<LinearGaugeAnnotation> Annotations { get; } = new ObservableCollection<LinearGaugeAnnotation>();
    }

    public class LinearScale
    {
        public bool ShowLabels { get; set; } = true;
        public bool ShowTicks { get; set; } = true;
        public Color ScaleBarColor { get; set; } = Color.Default;
        public double ScaleBarSize { get; set; }
        public double CornerRadius { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
        public Color LabelColor { get; set; } = Color.Default;
        public LinearTickSettings MajorTickSettings { get; set; } = new LinearTickSettings();
        public LinearTickSettings MinorTickSettings { get; set; } = new LinearTickSettings();
        public ObservableCollection<LinearPointer> Pointers { get; } = new ObservableCollection<LinearPointer>();
        public ObservableCollection<LinearRange> Ranges { get; } = new ObservableCollection<LinearRange>();
        public ObservableCollection<GaugeGradientStop> GradientStops { get; } = new ObservableCollection<GaugeGradientStop>();
    }

    public class LinearTickSettings
    {
        public double Thickness { get; set; }
    }

    // A marker on a scale at Value.
    public abstract class LinearPointer
    {
        public double Value { get; set; }
        public Color Color { get; set; } = Color.Default;
        public double Offset { get; set; }
    }

    // A bar filled from the scale start up to Value.
    public class BarPointer : LinearPointer
    {
        public double Thickness { get; set; }
        public double CornerRadius { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
    }

    public class SymbolPointer : LinearPointer
    {
    }

    public class LinearRange
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public Color Color { get; set; } = Color.Default;
        public double Offset { get; set; }
        public double StartWidth { get; set; }
        public double EndWidth { get; set; }
    }

    public class GaugeGradientStop
    {
        public double Value { get; set; }
        public Color Color { get; set; } = Color.Default;
    }

    public class LinearHeader
    {
        public string Text { get; set; }
        public double TextSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public Point Offset { get; set; }
        public Color ForegroundColor { get; set; } = Color.Default;
    }

    // A view placed beside the scale at ScaleValue.
    public class LinearGaugeAnnotation
    {
        public double ScaleValue { get; set; }
        public Point ViewMargin { get; set; }
        public View View { get; set; }
    }
}
