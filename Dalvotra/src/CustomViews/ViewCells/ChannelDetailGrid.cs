/*
 * Lays out channel values and their captions as a four-row grid. Each column stacks a value in row
 * 0 over a caption in row 1, and a second value in row 2 over a caption in row 3. Callers pass in
 * labels that are already bound, so these views only position them and add fixed caption text.
 * ChannelDetailGrid fills three columns, while ChannelDetailGridSimplified fills two and sets
 * vertical padding only on iOS. Both also place the sigWorkAround label in the grid next to the
 * visible labels.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Dalvotra.CustomViews.ViewCells
{
    public class ChannelDetailGrid : ContentView
    {
        public ChannelDetailGrid(Label VC, Label RFC, Label callSign, Label band, Label dir, Label dist, Label sigWorkAround)
        {
            // Star widths are proportional. With 400 units of width the columns get 100, 150, 150
            // and 0, since the weights already sum to 1 and column 3 has weight 0.
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 10, 0, 10),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 0
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}, //row 1
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 2
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}, //row 3

                }, ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },//Cell 0
                    new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star) },//Cell 1
                    new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star) },//Cell 2
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) },//Cell 3


                },
                RowSpacing = 0,
                ColumnSpacing = 0,
            };
            // Grid.Children.Add takes the column and then the row, so this caption sits in column
            // 0, row 1, under the VC value added to row 0.
            grid.Children.Add(new ChannelCellSecondaryLabelTop() { Text = "VC" }, 0, 1);
            
            grid.Children.Add(VC, 0, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "RF" }, 0, 3);
            grid.Children.Add(RFC, 0, 2);
            grid.Children.Add(new ChannelCellSecondaryLabelTop { Text = "Call Sign" }, 1, 1);
            grid.Children.Add(callSign, 1, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "Band" }, 1, 3);
            grid.Children.Add(band, 1, 2);
            grid.Children.Add(new ChannelCellSecondaryLabelTop { Text = "Direction" }, 2, 1);
            grid.Children.Add(dir, 2, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "Distance" }, 2, 3);
            grid.Children.Add(dist, 2, 2);
            // sigWorkAround shares column 2, row 3 with the Distance caption. The label
            // ChannelListCellAlt passes here has opacity 0, so it carries bound data without being
            // seen.
            grid.Children.Add(sigWorkAround, 2, 3);
            Content = grid;
        }
    }

    public class ChannelDetailGridSimplified : ContentView
    {
        public ChannelDetailGridSimplified(Label VC, Label RFC, Label callSign, Label band, Label dir, Label dist, Label sigWorkAround)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 0
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}, //row 1
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 2
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)}, //row 3

                }, ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },//Cell 0
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },//Cell 1
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) },//Cell 2


                },
                RowSpacing = 0,
                ColumnSpacing = 0,
            };

            // Platforms other than iOS and Android match no case and keep the grid's default
            // padding.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    grid.Padding = new Thickness(0, 10, 0, 10);
                    break;
                case Device.Android:
                    grid.Padding = new Thickness(0, 0, 0, 0);
                    break;
            }
            // Column 0 pairs the value passed as VC with the caption "Channel", and band with
            // "Band" in rows 2 and 3.
            grid.Children.Add(new ChannelCellSecondaryLabelTop() { Text = "Channel" }, 0, 1);
            grid.Children.Add(VC, 0, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "Band" }, 0, 3);
            grid.Children.Add(band, 0, 2);
            grid.Children.Add(new ChannelCellSecondaryLabelTop { Text = "Call Sign"}, 1, 1);
            grid.Children.Add(callSign, 1, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "Distance" }, 1, 3);
            grid.Children.Add(dist, 1, 2);
            // Column 2 has star weight 0, so sigWorkAround gets no width here but still stays in
            // the visual tree.
            grid.Children.Add(sigWorkAround, 2, 2);
            Content = grid;
        }
    }
}
