/*
 * Builds a white rounded card that shows one channel's details in a grid of two rows and six
 * columns. Every label and image is bound by property name, so its value comes from the
 * BindingContext the view gets from its parent, such as the item of a list cell. Nothing here sets
 * that context. Four items span both rows, while call sign over band and direction over distance
 * share the two rows of their columns.
 */
using Xamarin.Forms;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.Components;

namespace Dalvotra.CustomViews.Components
{  
    public class ChannelDetailView : ContentView
    {
        public ChannelDetailView()
        {
            // All the card's labels use the same 0.85 font factor, so the text scales together.
            // Each bound name must match a property of the binding context, or that label shows
            // nothing.
            CenteredLabel virtualChannel = new CenteredLabel { FontSizeFactor = 0.85 };
            virtualChannel.SetBinding(Label.TextProperty, "VirtualChannel");
            CenteredLabel rfChannel = new CenteredLabel { FontSizeFactor = 0.85 };
            rfChannel.SetBinding(Label.TextProperty, "RFChannel");
            Image channelLogo = new Image();
            channelLogo.SetBinding(Image.SourceProperty, "ChannelIcon");
            CenteredLabel callSign = new CenteredLabel { FontSizeFactor = 0.85 };
            callSign.SetBinding(Label.TextProperty, "CallSign");
            CenteredLabel band = new CenteredLabel { FontSizeFactor = 0.85 };
            band.SetBinding(Label.TextProperty, "Band");
            Image signalImage = new Image();
            signalImage.SetBinding(Image.SourceProperty, "SignalStrength");
            CenteredLabel direction = new CenteredLabel { FontSizeFactor = 0.85 };
            direction.SetBinding(Label.TextProperty, "Direction");
            CenteredLabel distance = new CenteredLabel { FontSizeFactor = 0.85 };
            distance.SetBinding(Label.TextProperty, "Distance");

            // The star widths add up to 1.0, so the columns take 16, 16, 16, 20, 16 and 16 percent
            // of the width. The wider fourth column holds the call sign and band text, and each
            // row takes half the height.
            Grid grid = new Grid
            {
                Margin = new Thickness(2, 2, 2, 2),

                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(.16, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.16, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.16, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.2, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.16, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.16, GridUnitType.Star)}
                }               
            };

                virtualChannel.HorizontalOptions = LayoutOptions.Center;
                rfChannel.HorizontalOptions = LayoutOptions.Center;
                channelLogo.HorizontalOptions = LayoutOptions.Center;
                signalImage.HorizontalOptions = LayoutOptions.Center;

                virtualChannel.VerticalOptions = LayoutOptions.Center;
                rfChannel.VerticalOptions = LayoutOptions.Center;

                // Children.Add takes the column before the row, so (3, 1) puts the band in column
                // 3, row 1, under the call sign. The row spans let single items center across the
                // full card height.
                grid.Children.Add(virtualChannel, 0, 0);
                Grid.SetRowSpan(virtualChannel, 2);
                grid.Children.Add(rfChannel, 1, 0);
                Grid.SetRowSpan(rfChannel, 2);
                grid.Children.Add(channelLogo, 2, 0);
                Grid.SetRowSpan(channelLogo, 2);
                grid.Children.Add(callSign, 3, 0);
                grid.Children.Add(band, 3, 1);
                grid.Children.Add(signalImage, 4, 0);
                Grid.SetRowSpan(signalImage, 2);
                grid.Children.Add(direction, 5, 0);
                grid.Children.Add(distance, 5, 1);
                         
                // The frame gives the rounded white background with no padding. Its 10-unit bottom
                // margin spaces cards apart when several are stacked.
                var border = new Frame() { HasShadow = false };
                border.Padding = new Thickness(0, 0, 0, 0);
                border.Margin = new Thickness(0, 0, 0, 10);
                border.CornerRadius = 5;
                border.BackgroundColor = Color.White;
                border.Content = grid;

            Content = border;
        }
    }
}
