/*
 * Draws the same thin green-on-gray progress bar as LinearProgressIndicator. The constructor sets
 * the starting value, and UpdateProgress later moves the kept BarPointer. Values reach the pointer
 * unchanged, so 75 puts the bar at 75 on the gauge scale.
 */
using Xamarin.Forms;
using Syncfusion.SfGauge.XForms;

namespace Dalvotra.CustomViews.Components
{
    public class ProgressMeter : ContentView
    {
        SfLinearGauge linearGauge;
        BarPointer barPointer;

        public ProgressMeter(int Progress)
        {

            linearGauge = new SfLinearGauge() { };
            LinearScale linearScale1 = new LinearScale();
            linearScale1.ShowLabels = false;
            linearScale1.ShowTicks = false;
            linearScale1.ScaleBarColor = Color.LightGray;
            linearScale1.CornerRadiusType = CornerRadiusType.Round;
            linearScale1.CornerRadius = 8;
            linearScale1.ScaleBarSize = 12;
            barPointer = new BarPointer();
            barPointer.Value = Progress;
            barPointer.Color = Color.Green;
            barPointer.Thickness = 12;
            barPointer.CornerRadiusType = CornerRadiusType.Round;
            barPointer.CornerRadius = 8;
            linearScale1.Pointers.Add(barPointer);
            linearGauge.Scales.Add(linearScale1);

            Margin = new Thickness(0);
            Padding = new Thickness(0);
            Content = linearGauge;

        }

        /// <summary>
        /// Writes the value directly and forces a layout, so repeated calls reuse the single
        /// pointer made in the constructor.
        /// </summary>
        public void UpdateProgress(int Progress)
        {
            barPointer.Value = Progress;
            ForceLayout();          
        }
    }
}
