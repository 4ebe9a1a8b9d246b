/*
 * Renders one Wi-Fi network row as a white rounded card showing the row item's signal, ssid and
 * security values side by side in gray text two points smaller than App.fontSize.
 */
using System.ComponentModel;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class TravWiFiListViewCell : ViewCell, INotifyPropertyChanged
    {

        public TravWiFiListViewCell()
        {
            InitView();

        }



        public void InitView()
        {

            // The font size is read once when the cell is built, so later changes to App.fontSize
            // leave existing cells unchanged; App.fontSize must exceed 2 to give a positive size.
            SizableFontLabel ssidLabel = new SizableFontLabel { TextColor = DalvotraColors.DalvotraGray(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = App.fontSize - 2 };
            ssidLabel.SetBinding(Label.TextProperty, "ssid");

            SizableFontLabel signalLabel = new SizableFontLabel { TextColor = DalvotraColors.DalvotraGray(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = App.fontSize - 2 };
            signalLabel.SetBinding(Label.TextProperty, "signal");

            // Text is centered within the label while the label itself is pushed to the end of its
            // column.
            SizableFontLabel securityLabel = new SizableFontLabel { TextColor = DalvotraColors.DalvotraGray(), HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, FontSize = App.fontSize - 2 };
            securityLabel.SetBinding(Label.TextProperty, "security");

            // Star widths 0.25/0.55/0.2 split the width proportionally: on 400 units the signal,
            // SSID and security columns get 100, 220 and 80.
            Grid hGrid = new Grid
            {
                Margin = new Thickness(0),
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) }

                        }
            };

            hGrid.Children.Add(signalLabel, 0, 0);

            hGrid.Children.Add(ssidLabel, 1, 0);
            hGrid.Children.Add(securityLabel, 2, 0);
            // Zero padding lets the grid reach the frame edges; the bottom margin of 10 spaces
            // consecutive cards.
            Frame hFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0.0, 0, 0.0, 0.0),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                Content = hGrid,
            };
            base.View = hFrame;
        }
    }
}
