/*
 * Shows a thin green progress bar on a light gray rounded track. The value given to the
 * constructor or to UpdateProgress goes to the bar pointer unscaled, so callers must pass a value
 * already on the gauge's scale, such as a percentage.
 */
using System;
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
    public class LinearProgressIndicator : ContentView
    {
        SfLinearGauge linearGauge;
        BarPointer barPointer;
      
        public LinearProgressIndicator(int Progress)
        {

            linearGauge = new SfLinearGauge();
            LinearScale linearScale1 = new LinearScale();
            linearScale1.ShowLabels = false;
            linearScale1.ShowTicks = false;
            linearScale1.ScaleBarColor = Color.LightGray;
            linearScale1.CornerRadiusType = CornerRadiusType.Round;
            linearScale1.CornerRadius = 8;
            // Track size and pointer thickness are both 12 with corner radius 8, so the green bar
            // fills the track height with matching rounded ends.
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
        /// Moves the existing pointer rather than rebuilding the gauge, then asks for a layout pass
        /// so the new bar length is drawn.
        /// </summary>
        public void UpdateProgress(int Progress)
        {
            barPointer.Value = Progress;
            ForceLayout();          
        }


    }
}
