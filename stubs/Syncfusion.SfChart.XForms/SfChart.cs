// Stand-in for the Syncfusion.SfChart.XForms package (not served): only the members Dalvotra calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    // A chart: an x axis, a y axis and the series drawn against them.
    public class SfChart : View
    {
        static readonly BindableProperty PrimaryAxisProperty = BindableProperty.Create(nameof(PrimaryAxis),
            typeof(ChartAxis), typeof(SfChart), null);
        static readonly BindableProperty SecondaryAxisProperty = BindableProperty.Create(nameof(SecondaryAxis),
            typeof(ChartAxis), typeof(SfChart), null);

        public ChartAxis PrimaryAxis
        {
            get => (ChartAxis)GetValue(PrimaryAxisProperty);
            set => SetValue(PrimaryAxisProperty, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => (ChartAxis)GetValue(SecondaryAxisProperty);
            set => SetValue(SecondaryAxisProperty, value);
        }

        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
    }

    // The styles of an axis; the tick style and title exist from the start, so they can be filled in place.
    public abstract class ChartAxis
    {
        public ChartAxisTickStyle MajorTickStyle { get; set; } = new ChartAxisTickStyle();
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
        public ChartLineStyle AxisLineStyle { get; set; } = new ChartLineStyle();
        public ChartAxisLabelStyle LabelStyle { get; set; } = new ChartAxisLabelStyle();
    }

    public class NumericalAxis : ChartAxis
    {
    }

    public class ChartAxisTickStyle
    {
        public Color StrokeColor { get; set; } = Color.Default;
    }

    public class ChartLineStyle
    {
        public Color StrokeColor { get; set; } = Color.Default;
    }

    public class ChartAxisTitle
    {
        public string Text { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; }
    }

    public class ChartAxisLabelStyle
    {
        public Color TextColor { get; set; } = Color.Default;
    }

    // Data drawn from ItemsSource: each item's XBindingPath property gives x, its YBindingPath property y.
    public abstract class ChartSeries
    {
        public IEnumerable ItemsSource { get; set; }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public ChartColorModel ColorModel { get; set; } = new ChartColorModel();
    }

    public class ColumnSeries : ChartSeries
    {
    }

    public enum ChartColorPalette { None, Custom }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }
        public List<Color> CustomBrushes { get; set; } = new List<Color>();
    }
}
