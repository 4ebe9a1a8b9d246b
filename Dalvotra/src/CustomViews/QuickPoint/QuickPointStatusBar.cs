/*
 * Builds the blue header bar for the channel scan flow, using one of two layouts chosen once in
 * the constructor. With titleOnly set, it shows only a vertically centred title. Otherwise the
 * title sits in a short top row above four labeled step icons: Start, Setup, Scan and Success.
 * UpdateStatusProgress then checks the icons up to the current step, so it needs the full layout.
 */
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.QuickPoint
{
    public class QuickPointStatusBar : ContentView
    {
        /// <summary>
        /// Empty in the titleOnly layout and holding four icons otherwise. Index i is also the
        /// icon's grid column.
        /// </summary>
        private List<LabeledImage> statusIcons;
        private Grid buttonGrid;

        /// <summary>
        /// InitView reads this while building the view, so the constructor sets it before calling
        /// InitView.
        /// </summary>
        private bool titleOnly = false;

        /// <summary>
        /// Step labels in order. A label's position matches both its icon's grid column and the
        /// status number that UpdateStatusProgress takes.
        /// </summary>
        private static List<string> titles = new List<string>() { "Start", "Setup", "Scan", "Success" };

        public QuickPointStatusBar(bool titleOnly)
        {
            this.titleOnly = titleOnly;
            InitView();
        }

        private void InitView()
        {
            statusIcons = new List<LabeledImage>();

            var titleLabel = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "HDTV Channel Scan",
                NamedFontSize = NamedSize.Large,
                Margin = new Thickness(0, 5, 0, 0),
                FontSizeFactor = 1.2
            };

            // For OS based specific changes
            switch (Device.RuntimePlatform)
            {
                // iOS keeps the defaults above, while Android drops the top margin and uses a 1.1
                // font factor. The titleOnly branch below sets the margin to 0 on every platform.
                case Device.iOS:
                    break;
                case Device.Android:
                    titleLabel.Margin = new Thickness(0, 0, 0, 0);
                    titleLabel.FontSizeFactor = 1.1;
                    break;
            }

            // Both frames share one colour. The filler has no corner radius and sits over row 0
            // only, on top of the rounded bar that is added first.
            var progressBar = new Frame()
            {
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                HasShadow = false,
                CornerRadius = 10
            };
            var progressFiller = new Frame()
            {
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                CornerRadius = 0,
                HasShadow = false
            };

            // If page is just page title
            if (titleOnly)
            {
                titleLabel.Text = "Fine Tune Channels";
                titleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
                titleLabel.Margin = new Thickness(0);

                // Two equal rows. The bar and the title both span the two rows, so the title is
                // centred vertically, and the filler covers only the top row.
                buttonGrid = new Grid() { RowSpacing = 0 };
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                buttonGrid.Children.Add(progressBar, 0, 0);
                Grid.SetRowSpan(progressBar, 2);
                buttonGrid.Children.Add(progressFiller, 0, 0);
                buttonGrid.Children.Add(titleLabel, 0, 0);
                Grid.SetRowSpan(titleLabel, 2);
            }
            else
            {
                // The rows split the height 0.3 and 0.7. The title spans all four columns in row
                // 0, and the icons take one column each in row 1.
                buttonGrid = new Grid() { ColumnSpacing = 5, RowSpacing = 0 };
                buttonGrid.Margin = new Thickness(0);
                buttonGrid.Padding = new Thickness(0);
                buttonGrid.HorizontalOptions = LayoutOptions.Fill;
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.3, GridUnitType.Star) });
                buttonGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.7, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                buttonGrid.Children.Add(progressBar, 0, 0);
                Grid.SetRowSpan(progressBar, 2);
                Grid.SetColumnSpan(progressBar, 4);
                buttonGrid.Children.Add(progressFiller, 0, 0);
                Grid.SetColumnSpan(progressFiller, 4);
                buttonGrid.Children.Add(titleLabel, 0, 0);
                Grid.SetColumnSpan(titleLabel, 4);
            }

            //set up all the labels and the top top bar
            if (!titleOnly)
            {
                // Adds one icon per title into column i of row 1. For example, "Scan" at index 2
                // lands in column 2.
                for (int i = 0; i <= 3; i++)
                {
                    statusIcons.Add(new LabeledImage(titles[i]));
                    statusIcons[i].HorizontalOptions = LayoutOptions.CenterAndExpand;

                    buttonGrid.Children.Add(statusIcons[i], i, 1);
                }
            }

            Content = buttonGrid;
        }

        /// <summary>
        /// Keeps track of what state of quickscan its in for top bar
        /// </summary>
        /// <param name="integerStatus">What state is the scan in </param>
        public void UpdateStatusProgress(int integerStatus)
        {
            /*
             * 0 = Start
             * 1 = Setup
             * 2 = Scan
             * 3 = Success
             */
            for (int i = 0; i < integerStatus + 1; i++)
            {
                // Checks every step from 0 up to integerStatus inclusive, so 2 checks Start, Setup
                // and Scan. This method never unchecks an icon. A value above 3 indexes past the
                // four icons and throws, as does any value of 0 or more in the titleOnly layout. A
                // negative value checks nothing.
                statusIcons[i].SetChecked();
            }
        }
    }
}
