/*
 * Builds a framed card containing a "Real-Time Signal" caption, a horizontal Syncfusion linear
 * gauge drawn as a thick green bar on a light-gray scale, and two blue buttons below it. The
 * constructor sets up every part once with fixed values and lays them out in a three-row grid
 * inside a frame.
 */
using Syncfusion.SfGauge.XForms;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Dalvotra.CustomViews.Visualization
{
    public class VerticalLevelIndictorView : ContentView
    {

        SfLinearGauge linearGauge;
        DalvotraButton leftButton;
        DalvotraButton rightButton;

        public VerticalLevelIndictorView()
        {
            var lb_realtime_signal = new Label
            {
                Text = "Real-Time Signal",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            // initialize SfLinearGauge
            linearGauge = new SfLinearGauge
            {
                Orientation = Syncfusion.SfGauge.XForms.Orientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            // initialize LinearHeader
            LinearHeader header = new LinearHeader();
            header.Text = "Thermometer";
            header.TextSize = 20;
            header.FontAttributes = FontAttributes.Bold;
            header.Offset = new Point(0.35, 0.35);


            // initialize LinearScale
            LinearScale linearScale = new LinearScale();
            // The scale is styled as a plain bar: its ticks and labels are hidden, tick thickness
            // is zero, and ScaleBarSize 100 equals the bar pointer's Thickness of 100.
            linearScale.ScaleBarColor = Color.LightGray;
            linearScale.LabelColor = Color.FromHex("#424242");
            linearScale.MajorTickSettings.Thickness = 0;
            linearScale.MinorTickSettings.Thickness = 0;
            linearScale.CornerRadiusType = CornerRadiusType.BottomBoth;
            linearScale.CornerRadius = 5;
            linearScale.ShowTicks = false;
            linearScale.ScaleBarSize = 100;
            linearScale.ShowLabels = false;
            linearGauge.Scales.Add(linearScale);

            // initialize SymbolPointer
            SymbolPointer symbolPointer = new SymbolPointer();
            symbolPointer.Value = 60;
            symbolPointer.Offset = 45;
            symbolPointer.Color = Color.FromHex("#757575");

            // initialize BarPointer
            BarPointer barPointer = new BarPointer();
            // The green fill sits at value 50, with rounded bottom corners of radius 5 like the
            // scale.
            barPointer.Value = 50;
            barPointer.Color = Color.Green;
            barPointer.CornerRadiusType = CornerRadiusType.BottomBoth;
            barPointer.CornerRadius = 5;
            barPointer.Thickness = 100;
            linearScale.Pointers.Add(barPointer);

            // initialize LinearRange
            LinearRange linearRange = new LinearRange()
            {
                StartValue = 0,
                EndValue = 40,
                Color = Color.Black,
                Offset = (Device.RuntimePlatform == Device.iOS) ? -20 : ((Device.RuntimePlatform == Device.Android) ? -20 : -40),
                StartWidth = 30,
                EndWidth = 30
            };

            // initialize LinearRange
            LinearRange linearRange1 = new LinearRange() { StartValue = 0, EndValue = 80, Color = Color.LightCyan, Offset = (Device.RuntimePlatform == Device.iOS) ? -20 : ((Device.RuntimePlatform == Device.Android) ? -20 : -40) };

            // The light-cyan band spans 0 to 80 on the scale; its offset is -20 on iOS and Android
            // and -40 on every other platform.
            linearScale.Ranges.Add(linearRange1);
            linearGauge.Scales.Add(linearScale);

            //Make a Grid and inside Linear gauge, at end add the buttons - to fit on small screens
            Grid grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },

                    new RowDefinition { Height = new GridLength(.78, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.12, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
                },
                RowSpacing = 0,
            };

            leftButton = new DalvotraButton { Text = "Spectrum Analyzer" };
            rightButton = new DalvotraButton { Text = "Show on Map" };

            // The rows take 0.1, 0.78 and 0.12 of the height with no spacing; at 500 high that is
            // 50 for the caption, 390 for the gauge and 60 for the buttons. The caption and the
            // gauge both span the two columns.
            grid.Children.Add(lb_realtime_signal, 0, 0);
            Grid.SetColumnSpan(lb_realtime_signal, 2);

            grid.Children.Add(linearGauge, 0, 1);
            Grid.SetColumnSpan(linearGauge, 2);

            // The two buttons split the last row into equal halves.
            grid.Children.Add(leftButton, 0, 2);
            grid.Children.Add(rightButton, 1, 2);

            // A shadowless frame with 5 units of padding and radius-5 corners wraps the grid to
            // form the card.
            Frame frame4 = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(5),
                CornerRadius = 5,
                Content = grid
            };

            Content = frame4;

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Only defers to the base layout; no sizing is adjusted here.
            base.OnSizeAllocated(width, height);


        }
    }

    /// <summary>
    /// A button with the app's blue background and white text that fills its cell horizontally and
    /// sits at the top of it vertically.
    /// </summary>
    public class DalvotraButton : Button
    {
        public DalvotraButton()
        {
            BackgroundColor = DalvotraColors.DalvotraBlue();
            TextColor = Color.White;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Start;
        }
    }
}
