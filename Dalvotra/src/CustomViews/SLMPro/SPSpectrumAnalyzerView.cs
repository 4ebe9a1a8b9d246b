/*
 * Builds a spectrum chart view: a Syncfusion chart styled in white, with a numerical frequency
 * axis, a numerical power axis and one column series. The series gets its items from the view
 * model's ChartData collection and plots each item by its Frequency and Power properties. All
 * setup happens once in the constructor. Later data changes reach the chart only through the
 * collection bound as the series' ItemsSource.
 */
using System.Collections.Generic;
using Syncfusion.SfChart.XForms;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SLMPro
{
    public class SPSpectrumAnalyzerView : ContentView
    {
        #region components

        private SfChart chart;

        #endregion

        #region constructor

        public SPSpectrumAnalyzerView(SpectrumAnalyzerViewModel viewModel)
        {
            chart = new SfChart();

            //Spectrum axis (x-axis) configs
            ChartLineStyle gridLinesStyle = new ChartLineStyle()
            {
                StrokeColor = Color.White
            };

            // This is the x axis. The single gridLinesStyle instance is used as the axis line
            // style of both axes, so changing it recolors both axes.
            NumericalAxis primaryAxis = new NumericalAxis()
            {
                MajorTickStyle =
                {
                    StrokeColor = Color.White
                },
                Title =
                {
                    Text = "Frequency MHz",
                    TextColor = Color.White,
                    FontSize = 14
                },
                AxisLineStyle = gridLinesStyle,
                LabelStyle = new ChartAxisLabelStyle()
                {
                    TextColor = Color.White
                }
            };
            chart.PrimaryAxis = primaryAxis;

            //Power axis (y-axis) configs
            var secondaryAxis = new NumericalAxis()
            {
                Title =
                {
                    Text = $"dBuV",
                    TextColor = Color.White,
                    FontSize = 14
                },
                MajorTickStyle =
                {
                    StrokeColor = Color.White
                },
                AxisLineStyle = gridLinesStyle,
                LabelStyle = new ChartAxisLabelStyle()
                {
                    TextColor = Color.White
                }
            };
            // PrimaryAxis holds the horizontal frequency values and SecondaryAxis the vertical
            // power values.
            chart.SecondaryAxis = secondaryAxis;

            // Displaying bindable point's XYValue as column series type type chart
            var columnSeries = new ColumnSeries

            {
                ColorModel = new ChartColorModel
                {
                    Palette = ChartColorPalette.Custom,
                    CustomBrushes = new List<Color> {Color.White}
                }
            };
            // The ItemsSource assignment is queued to the main thread rather than done inline, so
            // the series takes its collection on the UI thread.
            Device.BeginInvokeOnMainThread(delegate
            {
                columnSeries.ItemsSource = viewModel.ChartData;
            });
            // These binding paths name properties read from each ChartData item: Frequency gives
            // the column position and Power gives its height.
            columnSeries.XBindingPath = "Frequency";
            columnSeries.YBindingPath = "Power";
            columnSeries.Label = "Spectrum";

            chart.BackgroundColor = Color.Transparent;
            chart.Series.Add(columnSeries);
            this.Content = chart;
        }

        #endregion
    }
}
