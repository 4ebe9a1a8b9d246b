/*
 * Builds a static header panel for manual antenna adjustment: a title row above four white hint
 * lines, drawn over blue frames. InitView, called from the constructor, creates everything once.
 * Font sizes are derived from App.fontSize, and the hint lines shrink further on wide screens. The
 * view exposes no events or public members beyond its constructor.
 */
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Trav
{
    public class TravAdjustStatusBar : ContentView
    {

        /// <summary>
        /// Holds the two-row, four-column layout that becomes the view's Content.
        /// </summary>
        Grid buttonGrid;
        public TravAdjustStatusBar()
        {
            InitView();
        }

        void InitView()
        {
            SizableFontLabel wifiLabel = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Manual Adjustment",
                NamedFontSize = NamedSize.Large,
                Margin = new Thickness(0, 2, 0, 0),
                FontSize = (App.fontSize - 2)
            };

            // On Android the title loses its 2-unit top margin, and its font size stays
            // App.fontSize - 2.
            if (Device.RuntimePlatform == Device.Android)
            {
                wifiLabel.Margin = new Thickness(0);
                wifiLabel.FontSize = (App.fontSize - 2);
            }

            // This rounded blue frame spans every row and column of the grid and forms the panel
            // background.
            Frame topFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                CornerRadius = 10,

            };

            // This square-cornered frame sits only in the title row, over the rounded one. As a
            // result the panel's upper corners look square and only its lower corners show the
            // 10-unit rounding.
            Frame bottomFrame = new Frame
            {
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                HasShadow = false,
                CornerRadius = 0,
            };



            // The rows split the height 0.2 : 0.8 with no spacing, so at 200 high the title row
            // gets 40 and the hint row 160. Every child spans all four equal columns.
            buttonGrid = new Grid
            {
                RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(.8, GridUnitType.Star) },
            },
                ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            },
                ColumnSpacing = 5,
                RowSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill
            };

            // this stack contains the adjustment instructions
            StackLayout helpStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,

            };

            SizableFontLabel adjustHintLabel = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Tap arrows to adjust antenna",
                TextColor = Color.White,
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0,1,0,0),
                FontSize = (App.fontSize - 4),
            };

            SizableFontLabel elevationHintLabel = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Elevation (up/down)",
                TextColor = Color.White,
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 1, 0, 0),
                FontSize = (App.fontSize - 5),
            };

            SizableFontLabel azimuthHintLabel = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Azimuth (left/right)",
                TextColor = Color.White,
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 1, 0, 0),
                FontSize = (App.fontSize - 5)
            };

            SizableFontLabel skewHintLabel = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Skew (top-left/top-right)",
                TextColor = Color.White,
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 1, 0, 0),
                FontSize = (App.fontSize - 5)
            };

            // ScreenWidth divided by PixelDensity is compared against 595. Above that, the four
            // hint lines drop to App.fontSize - 8 while the title keeps App.fontSize - 2; with
            // App.fontSize 20, the hints become 12 instead of 16 and 15.
            if (App.ScreenWidth / App.PixelDensity > 595)
            {
                wifiLabel.FontSize = App.fontSize - 2;
                adjustHintLabel.FontSize = App.fontSize - 8;
                elevationHintLabel.FontSize = App.fontSize - 8;
                azimuthHintLabel.FontSize = App.fontSize - 8;
                skewHintLabel.FontSize = App.fontSize - 8;
            }

            // The order of addition sets the top-to-bottom order of the hint lines in the stack.
            helpStack.Children.Add(adjustHintLabel);
            helpStack.Children.Add(elevationHintLabel);
            helpStack.Children.Add(azimuthHintLabel);
            helpStack.Children.Add(skewHintLabel);


            // Children are added back to front because later Grid children draw over earlier ones,
            // so the background frame goes first and the text goes last.
            buttonGrid.Children.Add(topFrame, 0, 0);
            Grid.SetRowSpan(topFrame, 2);
            Grid.SetColumnSpan(topFrame, 4);

            buttonGrid.Children.Add(bottomFrame, 0, 0);
            Grid.SetColumnSpan(bottomFrame, 4);

            // The title shares row 0 with the square frame and is drawn above it.
            buttonGrid.Children.Add(wifiLabel, 0, 0);
            Grid.SetColumnSpan(wifiLabel, 4);

            buttonGrid.Children.Add(helpStack, 0, 1);
            Grid.SetColumnSpan(helpStack, 4);
            Content = buttonGrid;
        }
    }

}
