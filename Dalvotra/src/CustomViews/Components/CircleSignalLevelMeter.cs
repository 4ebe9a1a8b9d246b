/*
 * Draws a yellow circular gauge headed "Signal" with one scale from 0 to 50 over a quarter-circle
 * arc, shifted right by half the width passed in. The gauge has no pointer and no update method,
 * so after construction it shows only the fixed scale.
 */
using System;
using System.Collections.ObjectModel;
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
    public class CircleSignalLevelMeter : ContentView
    {
        SfCircularGauge circularGauge;
        ObservableCollection<Scale> scales = new ObservableCollection<Scale>();

        public CircleSignalLevelMeter(double width)
        {
            circularGauge = new SfCircularGauge
            {
                BackgroundColor = Color.Yellow
            };

            Header header = new Header();
            header.Text = "Signal";
            header.ForegroundColor = Color.Black;
            header.TextSize = 20;
            circularGauge.Headers.Add(header);

            Scale scale1 = new Scale();
            Range range = new Range();
            scale1.StartValue = 0;
            scale1.EndValue = 50;
            // The arc starts at 180 degrees and sweeps 90 degrees, so the 0 to 50 range covers a
            // quarter circle with a rim 50 units thick.
            scale1.StartAngle = 180;
            scale1.SweepAngle = 90;
            scale1.RimThickness = 50;
            scale1.RadiusFactor = 1;
            circularGauge.IsCenterAligned = false;
            scales.Add(scale1);

            circularGauge.Scales = scales;
            circularGauge.VerticalOptions = LayoutOptions.Start;
            // Shifts the gauge right by half of width. With width 400 it is drawn 200 units right
            // of its laid-out position.
            circularGauge.TranslationX = width / 2;
            Content = circularGauge;

        }       
    }
}
