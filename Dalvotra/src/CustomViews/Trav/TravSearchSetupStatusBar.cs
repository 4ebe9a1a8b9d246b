/*
 * Draws a three-step progress header titled "Satellite Search". It is a blue rounded panel with
 * the title across its top row and one labeled icon for each step ("Start", "Search", "Complete")
 * in equal columns below. InitView builds the layout once from the constructor and keeps the icons
 * in statusIcons in step order. Callers then drive the bar through UpdateStatusProgress, passing
 * the index of the latest finished step.
 */
using System;
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Trav
{
    public class TravSearchSetupStatusBar : ContentView
    {
        List<LabeledImage> statusIcons;
        Grid buttonGrid;
        /// <summary>
        /// Static, so every instance shares it; InitView reads indexes 0 to 2, so it must hold at
        /// least three titles.
        /// </summary>
        static List<String> titles = new List<String> { "Start", "Search", "Complete" };
        public TravSearchSetupStatusBar()
        {
            InitView();
        }

        private void InitView()
        {
            statusIcons = new List<LabeledImage>();

            SizableFontLabel label = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Satellite Search",
                NamedFontSize = NamedSize.Large,
                Margin = new Thickness(0, 5, 0, 0),
                FontSizeFactor = 1.2
            };

            // On Android the 5-unit top margin is dropped and the font factor goes from 1.2 to
            // 1.1; iOS and any other platform keep the initial values.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Device.iOS:
                    break;
                case Device.Android:
                    label.Margin = new Thickness(0);
                    label.FontSizeFactor = 1.1;
                    break;
            }

            Frame blueBackground = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = DalvotraColors.DalvotraBlue()
            };

            Frame blueFooter = new Frame
            {
                CornerRadius = 0,
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                HasShadow = false
            };

            buttonGrid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Fill,

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.7, GridUnitType.Star) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            // Children added later draw on top, so the layers run background, footer, title. The
            // square footer covers row 0 across all three columns, so only the background's bottom
            // corners show rounded.
            buttonGrid.Children.Add(blueBackground, 0, 0);
            Grid.SetRowSpan(blueBackground, 2);
            Grid.SetColumnSpan(blueBackground, 3);
            buttonGrid.Children.Add(blueFooter, 0, 0);
            Grid.SetColumnSpan(blueFooter, 3);

            buttonGrid.Children.Add(label, 0, 0);
            Grid.SetColumnSpan(label, 3);


            for (int i = 0; i < 3; i++)
            {
                statusIcons.Add(new LabeledImage(titles[i]));
                statusIcons[i].HorizontalOptions = LayoutOptions.CenterAndExpand;

                // Icon i goes in row 1, column i, so the steps read left to right.
                buttonGrid.Children.Add(statusIcons[i], i, 1);
            }

            Content = buttonGrid;
        }

        public void UpdateStatusProgress(int integerStatus)
        {
            // Checks icons 0 through integerStatus inclusive; for example, 1 checks Start and
            // Search. Valid input runs from -1, which checks none, to 2. Nothing is ever
            // unchecked, so passing a lower value later leaves the earlier checks in place.
            for (int i = 0; i < integerStatus + 1; i++)
            {
                statusIcons[i].SetChecked();
            }
        }
    }
}
