/*
 * Provides two linear signal meters that map a reading in the range 0 to 40 to a percentage on the
 * gauge scale. The horizontal meter draws a thick green bar over a gray track. The vertical one
 * draws a black bar over a red, yellow and green gradient marked Low and High. Both keep their
 * BarPointer in a field, so UpdateSignal can move the bar after construction and then ask for a
 * new layout.
 */
using Dalvotra.CustomViews.ViewCells;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Connectivity;
using System.Timers;
using Newtonsoft.Json;
using Dalvotra.Utility;
using System.Runtime.CompilerServices;
using Syncfusion.SfGauge.XForms;

namespace Dalvotra.CustomViews.Components
{
	public class LargeSignalLevelMeter : ContentView
	{
		BarPointer barPointer;

		public void UpdateSignal(int signal)
		{
			// Converts the reading to a percentage of 40: signal 10 gives 25 and signal 40 gives
			// 100. Dividing by 40.0 keeps the math in floating point, so 10 does not truncate to
			// 0.
			barPointer.Value = (signal / 40.0) * 100.0;
			ForceLayout();
		}

		public LargeSignalLevelMeter(int level)
		{
			SfLinearGauge gauge = new SfLinearGauge() { };
			LinearScale linearScale1 = new LinearScale();
			linearScale1.ShowLabels = false;
			linearScale1.ShowTicks = false;
			linearScale1.ScaleBarColor = Color.LightGray;
			linearScale1.CornerRadiusType = CornerRadiusType.Round;
			linearScale1.CornerRadius = 25;
			// The track size matches the pointer thickness of 50 and both use corner radius 25, so
			// the bar and track share the same rounded shape.
			linearScale1.ScaleBarSize = 50;

			barPointer = new BarPointer();
			barPointer.Value = (level / 40.0) * 100.0;
			barPointer.Color = DalvotraColors.DalvotraGreen();
			barPointer.Thickness = 50;
			barPointer.CornerRadiusType = CornerRadiusType.Round;
			barPointer.CornerRadius = 25;
			linearScale1.Pointers.Add(barPointer);
			gauge.Scales.Add(linearScale1);

			Content = gauge;
		}
	}

	public class LargeVerticalSignalLevelMeter : ContentView
	{
		BarPointer barPointer;

		public void UpdateSignal(int signal)
		{
			barPointer.Value = (signal / 40.0) * 100.0;
			ForceLayout();
		}

		public LargeVerticalSignalLevelMeter(int level)
		{
			SfLinearGauge gauge = new SfLinearGauge() { Orientation = Orientation.Vertical };

			gauge.Margin = new Thickness(0, 0, 0, 0);

			LinearHeader header = new LinearHeader();
			header.Text = "Signal (SNR)";
			header.ForegroundColor = DalvotraColors.DalvotraBlue();
			header.TextSize = 20;
			header.FontAttributes = FontAttributes.Bold;
			header.Offset = new Point(0, 0);

			LinearScale linearScale1 = new LinearScale();
			linearScale1.ShowLabels = false;
			linearScale1.ShowTicks = false;
			linearScale1.ScaleBarColor = Color.LightGray;
			linearScale1.CornerRadiusType = CornerRadiusType.Round;
			linearScale1.CornerRadius = 2;
			linearScale1.ScaleBarSize = 50;

			// The stops at 0, 50 and 100 color the track red at the low end, yellow in the middle
			// and green at the high end, on the same percentage the pointer value is scaled to.
			GaugeGradientStop stop = new GaugeGradientStop();
			stop.Value = 0;
			stop.Color = Color.Red;
			linearScale1.GradientStops.Add(stop);

			GaugeGradientStop stop1 = new GaugeGradientStop();
			stop1.Value = 50;
			stop1.Color = Color.Yellow;
			linearScale1.GradientStops.Add(stop1);

			GaugeGradientStop stop2 = new GaugeGradientStop();
			stop2.Value = 100;
			stop2.Color = Color.Green;
			linearScale1.GradientStops.Add(stop2);

			// The High and Low labels sit at 97 and 4 on the scale, near the ends of the gradient.
			// Each is offset 25 units to the side of the bar.
			LinearGaugeAnnotation highLabel = new LinearGaugeAnnotation();
			highLabel.ScaleValue = 97;
			highLabel.ViewMargin = new Point(25, 0);
			highLabel.View = new Label()
			{
				Text = "High",
				TextColor = Color.Green,
				FontSize = 18
			};
			gauge.Annotations.Add(highLabel);

			LinearGaugeAnnotation lowLabel = new LinearGaugeAnnotation();
			lowLabel.ScaleValue = 4;
			lowLabel.ViewMargin = new Point(25, 0);
			lowLabel.View = new Label()
			{
				Text = "Low",
				TextColor = Color.Red,
				FontSize = 18
			};
			gauge.Annotations.Add(lowLabel);

			// Uses the same percentage mapping as UpdateSignal, so the first reading and later
			// readings line up on the scale.
			barPointer = new BarPointer();
			barPointer.Value = (level / 40.0) * 100.0;
			barPointer.Color = Color.Black;
			barPointer.Thickness = 25;
			barPointer.CornerRadiusType = CornerRadiusType.Bezier;
			barPointer.CornerRadius = 12.5;
			linearScale1.Pointers.Add(barPointer);
			gauge.Scales.Add(linearScale1);

			Content = gauge;
		}
	}

}
