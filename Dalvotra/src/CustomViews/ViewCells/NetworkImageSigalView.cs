/*
 * Stacks a framed network icon supplied by the caller above a SignalLevelMeter. The icon gets
 * three quarters of the height and the meter one quarter. Callers can change the meter's level
 * later through UpdateSignal.
 */
using Dalvotra.CustomViews.Components;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class NetworkImageSigalView : ContentView
    {
        SignalLevelMeter linearGauge;

        public NetworkImageSigalView(Frame networkIcon, int signalLevel)
        {
            // Kept in a field so UpdateSignal can reach the meter after construction.
            linearGauge = new SignalLevelMeter(signalLevel, false, false);

            var RFSubView = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 10, 0, 0),

                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0.75, GridUnitType.Star)}, // row 0
                        new RowDefinition {Height = new GridLength(0.25, GridUnitType.Star)}, // row 1

                }, ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }

                },
                RowSpacing = 0,
                ColumnSpacing = 0,
            };


            RFSubView.Children.Add(networkIcon, 0, 0);
            RFSubView.Children.Add(linearGauge, 0, 1);

            Content = RFSubView;
        }

        /// <summary>
        /// Only the meter changes; the icon frame passed at construction stays as it is.
        /// </summary>
        public void UpdateSignal(int signal)
        {
            linearGauge.UpdateLevel(signal);
        }
    }
}
