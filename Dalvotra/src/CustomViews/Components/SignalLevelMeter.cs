/*
 * Provides signal meters whose bar length and color both follow a reading. ColorHelper maps a
 * reading to a color band, with separate thresholds for RSSI and non-RSSI readings. The meters
 * scale the reading to a percentage for the bar and call ColorHelper for its color.
 * BindingSignalLevelMeter draws its bar from a SignalLevel bound to a signal property, while
 * SignalLevelMeter is built from explicit values and keeps its pointer so UpdateLevel can redraw
 * it.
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
    public class ColorHelper
    {
        public ColorHelper()
        {
        }

        /// <summary>
        /// Checks bands from high to low and returns at the first match. With isRssi, 30 gives
        /// green, 20 yellow, 5 orange and 0 red. Without it the cut-offs are 21 and 16, so 18 gives
        /// yellow. Negative readings fail every test and return blue.
        /// </summary>
        public static Color ColorFor(int level, bool isRssi)
        {
            if (isRssi)
            {
                int _0 = level;

                if (_0 >= 25)
                {
                    return Color.Green;
                }

                int _1 = level;

                if (_1 >= 17 && _1 < 25)
                {
                    return Color.Yellow;
                }

                int _2 = level;

                if (_2 > 0 && _2 < 17)
                {
                    return Color.Orange;
                }

                if (level == 0)
                {
                    return Color.Red;
                }

                return Color.Blue;
            }
            else
            {
                
                int _0 = level;

                if (_0 >= 21)
                {
                    return Color.Green;
                }

                int _1 = level;

                if (_1 >= 16 && _1 < 21)
                {
                    return Color.Yellow;
                }

                int _2 = level;

                if (_2 > 0 && _2 < 16)
                {
                    return Color.Orange;
                }

                if (level == 0)
                {
                    return Color.Red;
                }

                return Color.Blue;
            }
        }
    }

    public class BindingSignalLevelMeter : ContentView
    {
        SignalLevel signalLevel;
        BarPointer barPointer;

        public BindingSignalLevelMeter()
        {
            // The SignalLevel is never placed in Content. Only its binding and its Level value are
            // used here.
            signalLevel = new Dalvotra.CustomViews.ViewCells.SignalLevel();
            signalLevel.SetBinding(ViewCells.SignalLevel.BoundLevelProperty, "signal");
            Console.WriteLine(String.Format("Signal level {0}", signalLevel.Level));
            
            var gauge = new SfLinearGauge() { };
            LinearScale linearScale1 = new LinearScale();
            linearScale1.ShowLabels = false;
            linearScale1.ShowTicks = false;
            linearScale1.ScaleBarColor = Color.LightGray;
            linearScale1.CornerRadiusType = CornerRadiusType.Round;
            linearScale1.CornerRadius = 8;
            linearScale1.ScaleBarSize = 12;
            barPointer = new BarPointer();
            // The bar is drawn once from the Level present at construction. Later readings reach
            // the bar only through UpdateLevel.
            barPointer.Value = (signalLevel.Level / 40.0) * 100.0;
            barPointer.Color = ColorHelper.ColorFor(signalLevel.Level, false);
            barPointer.Thickness = 12;
            barPointer.CornerRadiusType = CornerRadiusType.Round;
            barPointer.CornerRadius = 8;
            linearScale1.Pointers.Add(barPointer);            
            gauge.Scales.Add(linearScale1);
         
            
            Content = gauge;
        }

        /// <summary>
        /// Recomputes length and color from the reading with the non-RSSI color thresholds. Level
        /// 20 gives a bar value of 50 colored yellow.
        /// </summary>
        public void UpdateLevel(int level)
        {
            barPointer.Value = (level / 40.0) * 100.0;
            barPointer.Color = ColorHelper.ColorFor(level, false);

        }
    }

    public class SignalLevelMeter : ContentView
    {
        BarPointer barPointer;
        bool isRssi;

        /// <summary>
        /// isRssi picks both the scale divisor and the color thresholds, and isLarge picks the thin
        /// 12-unit styling or the thick 50-unit green styling. isRssi is kept in a field so
        /// UpdateLevel makes the same choice.
        /// </summary>
        public SignalLevelMeter(int level, bool isRssi, bool isLarge)
        {
            this.isRssi = isRssi;

            
            Console.WriteLine(String.Format("Signal level {0}", level));

            var gauge = new SfLinearGauge() { };
            LinearScale linearScale1 = new LinearScale();
            if (!isLarge)
            {
                linearScale1.ShowLabels = false;
                linearScale1.ShowTicks = false;
                linearScale1.ScaleBarColor = Color.LightGray;
                linearScale1.CornerRadiusType = CornerRadiusType.Round;
                linearScale1.CornerRadius = 8;
                linearScale1.ScaleBarSize = 12;
            }
            else
            {
                linearScale1.ShowLabels = false;
                linearScale1.ShowTicks = false;
                linearScale1.ScaleBarColor = Color.LightGray;
                linearScale1.CornerRadiusType = CornerRadiusType.Round;
                linearScale1.CornerRadius = 25;
                linearScale1.ScaleBarSize = 50;
            }


            barPointer = new BarPointer();
            // RSSI readings are taken as a fraction of 40 and other readings as a fraction of 30.
            // Level 15 gives 37.5 with isRssi and 50 without.
            if (isRssi)
           {
                barPointer.Value = (level / 40.0) * 100.0;
            }
            else
            {
                barPointer.Value = (level / 30.0) * 100.0;
            }

            
            // Only the small meter gets its color from the bands here, and the large meter starts
            // green. UpdateLevel later applies the color bands to either size.
            if (!isLarge)
            {
                barPointer.Color = ColorHelper.ColorFor(level, isRssi);
                barPointer.Thickness = 12;
                barPointer.CornerRadiusType = CornerRadiusType.Round;
                barPointer.CornerRadius = 8;
                linearScale1.Pointers.Add(barPointer);
            }
            else
            {
                barPointer.Value = (level / 40.0) * 100.0;
                barPointer.Color = DalvotraColors.DalvotraGreen();
                barPointer.Thickness = 50;
                barPointer.CornerRadiusType = CornerRadiusType.Round;
                barPointer.CornerRadius = 25;
                linearScale1.Pointers.Add(barPointer);
            }

            gauge.Scales.Add(linearScale1);


            Content = gauge;
        }

        public void UpdateLevel(int level)
        {
            // Guards against a missing pointer before the method touches it.
            if (this.barPointer == null)
            {
                return;
            }
            Console.WriteLine(String.Format("Update signal level {0}", level));

            if (isRssi)
            {
                // A zero reading fills the bar to 100 instead of leaving it empty. ColorFor then
                // colors it red, so a reading of 0 shows as a full red bar.
                if (level == 0)
                {
                    barPointer.Value = 100;
                }
                else
                {
                    barPointer.Value = (level / 40.0) * 100.0;
                }
            }
            else
            {
                if (level == 0)
                {
                    barPointer.Value = 100;
                }
                else
                {
                    // Uses the non-RSSI mapping, so level 24 gives 80.
                    barPointer.Value = (level / 30.0) * 100.0;
                }
            }

            barPointer.Color = ColorHelper.ColorFor(level, isRssi);

            // Forces a layout so the new value and color are drawn right away.
            ForceLayout();
        }
    }
}
