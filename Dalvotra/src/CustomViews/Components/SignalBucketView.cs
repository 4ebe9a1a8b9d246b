/*
 * Shows a signal-strength icon with its title beside a large channel-count label, in two equal
 * columns. The constructor stores the level and count, then builds the view. The level picks both
 * the icon and the title. The count label reads "--" until updateCount writes a number into it.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class SignalBucketView : ContentView
    {
        private ImageWithLabel image;
        private string title;
        SizableFontLabel channelCountLabel;

        private int signalLevel;
        private int channelCount;
        /// <summary>
        /// Static, so each image source is created once and shared by every instance.
        /// </summary>
        private static ImageSource strongSignal = ImageSource.FromResource("Dalvotra.images.SignalGreen.png");
        private static ImageSource moderateSignal = ImageSource.FromResource("Dalvotra.images.SignalYellow.png");
        private static ImageSource weakSignal = ImageSource.FromResource("Dalvotra.images.SignalOrange.png");

        public SignalBucketView(int signalLevel, int channelCount)
        {
            this.signalLevel = signalLevel;
            this.channelCount = channelCount;
            InitView();
        }

        /// <summary>
        /// Relies on the constructor having built channelCountLabel; the count is written as plain
        /// decimal text, so 12 shows as "12".
        /// </summary>
        public void updateCount(int count) {
            channelCountLabel.Text = $"{count}";
        }


        public void InitView() {

            // The two lists are indexed by the same signalLevel, so their orders must match: 0 is
            // Weak (orange), 1 is Moderate (yellow), 2 is Strong (green).
            List<ImageSource> imageSources = new List<ImageSource>
            {
                weakSignal,
                moderateSignal,
                strongSignal,
            };
            List<string> titles = new List<string> {
                "Weak",
                "Moderate",
                "Strong",
                };
            // Any level outside 0 to 2 makes the List indexer throw ArgumentOutOfRangeException,
            // and the view is not built.
            this.image = new ImageWithLabel(titles[signalLevel], imageSources[signalLevel]);
            this.channelCountLabel = new SizableFontLabel()
            {
                Text = "--",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSizeFactor = 3.0,
                Margin = new Thickness(0, 0, 0, 0),
                TextColor = Color.Black,

            };
            // Two equal star columns split the width evenly: a 300-unit-wide view gives 150 to the
            // icon and 150 to the count.
            Grid grid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(channelCountLabel, 1, 0);


            this.Content = grid;


        }
    }
}
