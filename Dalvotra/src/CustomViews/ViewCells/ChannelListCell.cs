/*
 * Defines a list cell that shows eight values of one channel in a two-row, six-column grid. It
 * also defines ChannelData, whose property names match the cell's binding paths, and SignalLevel,
 * a bindable holder for one integer. When a ChannelData item is the cell's binding context, each
 * label or image picks up the property with the same name, looked up by name at run time rather
 * than by type.
 */
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells {
    public class ChannelListCell : ViewCell {
        public ChannelListCell() {

            Label VirtualChannel = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Label RFChannel = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Image ChannelIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.Center
            };
            Label CallSign = new Label() { };
            Label Band = new Label() { };
            Image SignalStrength = new Image()
            {
                HorizontalOptions = LayoutOptions.Center
            };

            Label Direction = new Label() { };
            Label Distance = new Label() { };
            // Binding paths are plain strings matched against the binding context's property names
            // at run time. Renaming a ChannelData property without changing the path here leaves
            // that element blank, with no compile error.
            VirtualChannel.SetBinding(Label.TextProperty, new Binding("VirtualChannel"));
            RFChannel.SetBinding(Label.TextProperty, new Binding("RFChannel"));
            ChannelIcon.SetBinding(Image.SourceProperty, new Binding("ChannelIcon"));
            CallSign.SetBinding(Label.TextProperty, new Binding("CallSign"));
            Band.SetBinding(Label.TextProperty, new Binding("Band"));
            SignalStrength.SetBinding(Image.SourceProperty, new Binding("SignalStrength"));
            Direction.SetBinding(Label.TextProperty, new Binding("Direction"));
            Distance.SetBinding(Label.TextProperty, new Binding("Distance"));

            // Two equal rows and six equal columns give each column one sixth of the width, so a
            // 360-unit grid gives each column 60.
            Grid cellGrid = new Grid() { Margin = new Thickness(2, 2, 2, 2) };
            cellGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            cellGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            VirtualChannel.HorizontalOptions = LayoutOptions.Center;
            RFChannel.HorizontalOptions = LayoutOptions.Center;
            ChannelIcon.HorizontalOptions = LayoutOptions.Center;
            SignalStrength.HorizontalOptions = LayoutOptions.Center;
            VirtualChannel.VerticalOptions = LayoutOptions.Center;
            RFChannel.VerticalOptions = LayoutOptions.Center;

            // Columns 0 to 2 and column 4 span both rows and hold a single centred value. Columns
            // 3 and 5 stack two values each: call sign over band, and direction over distance.
            cellGrid.Children.Add(VirtualChannel, 0, 0);
            Grid.SetRowSpan(VirtualChannel, 2);
            cellGrid.Children.Add(RFChannel, 1, 0);
            Grid.SetRowSpan(RFChannel, 2);
            cellGrid.Children.Add(ChannelIcon, 2, 0);
            Grid.SetRowSpan(ChannelIcon, 2);
            cellGrid.Children.Add(CallSign, 3, 0);
            cellGrid.Children.Add(Band, 3, 1);
            cellGrid.Children.Add(SignalStrength, 4, 0);
            Grid.SetRowSpan(SignalStrength, 2);
            cellGrid.Children.Add(Direction, 5, 0);
            cellGrid.Children.Add(Distance, 5, 1);
            // The bottom margin of 10 separates consecutive cells, and the white frame draws the
            // rounded card behind the grid.
            Frame CheckFrame = new Frame() { HasShadow = false, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 10), CornerRadius = 5, BackgroundColor = Color.White, Content = cellGrid };
            View = CheckFrame;
        }

        protected override void OnTapped() {
        }

    }

    /// <summary>
    /// ChannelData is a plain row model with no change notification, so its values should be set
    /// before the item is bound. Changes made afterwards are not pushed to a cell that is already
    /// bound.
    /// </summary>
    public class ChannelData {
        public string VirtualChannel { get; set; }
        public string RFChannel { get; set; }
        public ImageSource ChannelIcon { get; set; }
        public string CallSign { get; set; }
        public string Band { get; set; }
        public ImageSource SignalStrength { get; set; }
        public string Direction { get; set; }
        public string Distance { get; set; }

        public ChannelData() {

        }
    }

    public class SignalLevel : BindableObject {

        /// <summary>
        /// The property is registered under the name SignalLevel as an int with a default of 50,
        /// which Level returns until a value is set or bound. Bindings target this field directly,
        /// so the registered name does not have to match the Level wrapper.
        /// </summary>
        public static readonly BindableProperty BoundLevelProperty =
    BindableProperty.Create("SignalLevel", typeof(int), typeof(SignalLevel), 50);

        public int Level {
            get { return (int)GetValue(BoundLevelProperty); }
            set { SetValue(BoundLevelProperty, value); }
        }
    }
}
