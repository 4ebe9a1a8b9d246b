/*
 * Builds a bottom navigation strip with five equal columns. A Back image button sits in the first
 * column, a decorative image spans the middle three, and a Next image button starts hidden in the
 * last. Both buttons share one click handler, which tells them apart by ClassId and calls
 * OnBackButtonPress or OnNextButtonPress. Callers reveal Next through changeNextButton once moving
 * forward should be allowed.
 */
using System;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Trav
{
    public delegate void TestAllAction();
    public delegate void DrillDownAction();
    public delegate void UpdateSatelliteAction();

    public class TravWifiSetupBottomControlView : ContentView
    {
        /// <summary>
        /// Plain delegate fields rather than events: assigning with = replaces any earlier handler,
        /// and either may be null, which the click handler allows for.
        /// </summary>
        public BackButtonPress OnBackButtonPress;
        public NextButtonPress OnNextButtonPress;

        /// <summary>
        /// Public so callers can reach the Next button directly; it stays hidden until
        /// changeNextButton runs.
        /// </summary>
        public TravWifiSetupBottomButton NextButton;

        private System.Collections.Generic.List<TravWifiSetupBottomButton> buttons;

        public TravWifiSetupBottomControlView()
        {

            string prepend = "Dalvotra.images.";
            Grid buttonGrid = new Grid
            {
                ColumnSpacing = 5,

                Padding = new Thickness(0, 5, 0, 5),

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            Image backImage = new Image()
            {
                Source = ImageSource.FromResource(prepend + "QuickPointBottom.png"),
                Aspect = Aspect.Fill
            };

            // Placed at column 1 and spanned over three columns, so it fills columns 1 to 3
            // between the two buttons; Aspect.Fill stretches it to that area.
            buttonGrid.Children.Add(backImage,1,0);
            Grid.SetColumnSpan(backImage, 3);

            // ClassId is the key the click handler switches on; "0" here and "4" on Next match
            // each button's column.
            TravWifiSetupBottomButton backButton = new TravWifiSetupBottomButton()
            {
                Source = ImageSource.FromResource(prepend + "BackButtonTextGray.png"),
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                ClassId = "0",
                BackgroundColor = Color.Transparent,
            };

            buttonGrid.Children.Add(backButton, 0, 0);
            backButton.Clicked += new EventHandler(TravWifiSetupBottomControlView_Clicked);

            
            NextButton = new TravWifiSetupBottomButton
            {
                Source = ImageSource.FromResource(prepend + "NextButtonTextGreen.png"),
                Aspect = Xamarin.Forms.Aspect.AspectFit,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                ClassId = "4",
                BackgroundColor = Color.Transparent
            };

            buttonGrid.Children.Add(NextButton, 4, 0);
            NextButton.Clicked += TravWifiSetupBottomControlView_Clicked;
            

            Content = buttonGrid;
        }

        public async void changeNextButton()
        {
            NextButton.IsVisible = true;
        }

        void TravWifiSetupBottomControlView_Clicked(object sender, EventArgs e)
        {
            // The cast holds because only TravWifiSetupBottomButton instances, which derive from
            // ImageButton, are wired to this handler. A ClassId other than "0" or "4" does
            // nothing.
            ImageButton myButton = (ImageButton)sender;

            switch (myButton.ClassId)
            {
                case "0":
                    OnBackButtonPress?.Invoke();
                    break;
                case "4":
                    OnNextButtonPress?.Invoke();
                    break;
            }
        }
    }

    public class TravWifiSetupBottomButton : ImageButton
    {
        /// <summary>
        /// Adds 10 units of padding on every side, insetting the image inside its tappable area.
        /// </summary>
        public TravWifiSetupBottomButton()
        {
            Padding = new Thickness(10);
        }
    }
}
