/*
 * Builds the bottom bar for the search step: up to four image buttons (adjust, stow, play/pause
 * and next) over a background strip, with each tap turned into a call on one of four public
 * delegate fields. Constructor flags decide which buttons are shown, and stow is always visible.
 * All buttons share one click handler that dispatches on ClassId. The play/pause button also flips
 * its own icon and the private SearchEnabled flag on each tap.
 */
using Dalvotra.CustomViews.Components;
using Xamarin.Forms;


namespace Dalvotra.CustomViews.Trav
{
    public class TravSearchSetupBottomControlView : ContentView
    {

        /// <summary>
        /// The owner assigns these delegates; if one is left null, its button's tap does nothing
        /// apart from the play/pause icon change.
        /// </summary>
        public NextButtonSearchPress OnNextButtonPress;
        public StowButtonPress OnStowButtonPress;
        public SearchPausePlayButtonPress OnSearchPausePlayButtonPress;
        public AdjustButtonPress OnAdjustButtonPress;

        /// <summary>
        /// Starts true to match the pause icon the play/pause button is created with, and is
        /// toggled only by taps on that button.
        /// </summary>
        bool SearchEnabled = true;
        public TravSearchSetupBottomControlView(bool hasNextButton, bool hasSearchButton, bool hasAdjustButton)
        {
            string imageFolder = "Dalvotra.images.";//AdjustSmall

            TravSearchSetupBottomButton buttonAdjustSmall = new TravSearchSetupBottomButton
            {
                Source = ImageSource.FromResource(imageFolder + "AdjustSmall.png"),
                Aspect = Aspect.AspectFit,
                ClassId = "1",
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                BackgroundColor = Color.Transparent
            };

            // Hidden buttons still keep their column because the five star columns are fixed, so
            // stow stays in the centre column whatever the flags are.
            if (hasAdjustButton == true)
                buttonAdjustSmall.IsVisible = true;

            TravSearchSetupBottomButton buttonStowSmall = new TravSearchSetupBottomButton
            {
                Source = ImageSource.FromResource(imageFolder + "StowSmall.png"),
                Aspect = Aspect.AspectFit,
                ClassId = "2",
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent

            };

            TravSearchSetupBottomButton buttonPlayPause = new TravSearchSetupBottomButton
            {
                Source = ImageSource.FromResource(imageFolder + "PauseButton.png"),
                Aspect = Aspect.AspectFit,
                ClassId = "3",
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                BackgroundColor = Color.Transparent

            };

            if (hasSearchButton == true)
                buttonPlayPause.IsVisible = true;

            TravWifiSetupBottomButton ButtonNextSmall = new TravWifiSetupBottomButton
            {
                Source = ImageSource.FromResource(imageFolder + "NextButtonTextGreen.png"),
                Aspect = Aspect.AspectFit,
                ClassId = "4",
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                BackgroundColor = Color.Transparent                
            };

            if (hasNextButton)
                ButtonNextSmall.IsVisible = true;

            // Column 0 stays empty. The strip covers columns 1 to 3 under adjust, stow and
            // play/pause, and next sits alone in column 4.
            Grid myGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = 5,
                Padding = new Thickness(0,5,0,5),
            };

            var smallBackImage = new Image
            {
                Source = ImageSource.FromResource(imageFolder + "QuickPointBottom.png"),
                Aspect = Aspect.Fill,
            };

            myGrid.Children.Add(smallBackImage , 1, 0);
            Grid.SetColumnSpan(smallBackImage, 3);
                        
            myGrid.Children.Add(buttonAdjustSmall, 1, 0);
            // Each button is added after the strip so it draws on top of it, and all four share
            // one handler.
            buttonAdjustSmall.Clicked += TravWifiSetupBottomControlView_Clicked;

            myGrid.Children.Add(buttonStowSmall, 2, 0);
            buttonStowSmall.Clicked += TravWifiSetupBottomControlView_Clicked;

            myGrid.Children.Add(buttonPlayPause, 3, 0);
            buttonPlayPause.Clicked += TravWifiSetupBottomControlView_Clicked;

            myGrid.Children.Add(ButtonNextSmall, 4, 0);
            ButtonNextSmall.Clicked += TravWifiSetupBottomControlView_Clicked;

            Content = myGrid;

        }

        private void TravWifiSetupBottomControlView_Clicked(object sender, System.EventArgs e)
        {
            // ClassId identifies the button: "1" is adjust, "2" is stow, "3" is play/pause and "4"
            // is next; any other value is ignored.
            string stringClick = (sender as ImageButton).ClassId;
            switch (stringClick)
            {
                case "1":
                    OnAdjustButtonPress?.Invoke();
                    break;


                case "2":
                    OnStowButtonPress?.Invoke();
                    break;


                case "3":
                    // The icon is flipped before the flag. From the start, a first tap shows
                    // PlayButton and sets SearchEnabled to false, and a second tap shows
                    // PauseButton and sets it back to true. The delegate is invoked after both
                    // changes.
                    if (SearchEnabled == true)
                        (sender as ImageButton).Source = ImageSource.FromResource("Dalvotra.images.PlayButton.png");
                    else
                        (sender as ImageButton).Source = ImageSource.FromResource("Dalvotra.images.PauseButton.png");

                    SearchEnabled = !SearchEnabled;
                    OnSearchPausePlayButtonPress?.Invoke();
                    break;

                case "4":
                    OnNextButtonPress?.Invoke();
                    break;
            }
        }

    }



    /// <summary>
    /// An image button for this bar that adds 10 units of padding on every side of its image.
    /// </summary>
    public class TravSearchSetupBottomButton : ImageButton
    {

        public TravSearchSetupBottomButton()
        {
            Padding = new Thickness(10);
        }

    }

}
