/*
 * Draws a three-step progress header titled "Quick Setup". It is a blue rounded panel with the
 * title in its top row and labeled icons for "Overview", "Setup" and "Check" spread over three
 * equal columns below. The constructor stores titleOnly and then runs InitView, which builds the
 * layout once and keeps the icons in statusIcons in step order. UpdateStatusProgress then checks
 * icons by step index, so callers pass the index of the step just reached.
 */
using System;
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Trav
{
    public class TravWifiSetupStatusBar : ContentView
    {
        List<LabeledImage> statusIcons;
        Grid buttonGrid;
        bool titleOnly = false;
        /// <summary>
        /// Static and shared across instances; InitView indexes entries 0 to 2, so the list needs
        /// at least three titles.
        /// </summary>
        static List<String> titles = new List<String> { "Overview", "Setup", "Check" };
        public TravWifiSetupStatusBar(bool titleOnly)
        {
            this.titleOnly = titleOnly;

            InitView();
        }

        private void InitView()
        {
            statusIcons = new List<LabeledImage>();

            SizableFontLabel label = new SizableFontLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Quick Setup",
                NamedFontSize = NamedSize.Large,
                Margin = new Thickness(0, 5, 0, 0),
                FontSizeFactor = 1.2
            };

            // Android sets the margin to zero and the font factor to 1.1 instead of 1.2; iOS and
            // any other platform keep the defaults set above.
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

            // Later children render above earlier ones, giving background, then footer, then
            // label. The square footer over row 0 hides the background's top corners, so only its
            // lower corners appear rounded.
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
                // Each icon takes row 1 and the column matching its step index.
                buttonGrid.Children.Add(statusIcons[i], i, 1);
            }

            Content = buttonGrid;
        }

        public void UpdateStatusProgress(int integerStatus)
        {
            // Checks every icon from 0 through integerStatus: 1 checks Overview and Setup, and 2
            // checks all three. Valid input is -1 to 2, and checks set earlier are never cleared.
            for (int i = 0; i < integerStatus + 1; i++)
            {
                statusIcons[i].SetChecked();
            }
        }
    }
}
