/*
 * Builds a bottom bar with a single stow button centred over a background strip, and forwards taps
 * on that button to whatever handler is assigned to OnStowAdjustPressed. The constructor builds
 * the whole layout once, and the click handler routes each tap by the button's ClassId.
 */
using System;
using Xamarin.Forms;
using Dalvotra.CustomViews.Components;

namespace Dalvotra.CustomViews.Trav
{
    public class TravAdjustBottomControlView : ContentView
    {

        /// <summary>
        /// The owner of the view assigns this; if it is left null, a tap on the stow button does
        /// nothing.
        /// </summary>
        public StowAdjustPressed OnStowAdjustPressed; 
        public TravAdjustBottomControlView()
        {
           
            string imageFolder = "Dalvotra.images.";//StowSmall


            TravWifiSetupBottomButton buttonStowSmall = new TravWifiSetupBottomButton
            {
                Source = ImageSource.FromResource(imageFolder + "StowSmall.png"),
                Aspect = Aspect.AspectFit,
                ClassId = "0",
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,    
            };

            // The five equal star columns share the width left after four 5-unit gaps: at 400
            // wide, each column is (400 - 20) / 5 = 76.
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
                Padding = new Thickness(0, 5, 0, 5),
            };

            var smallBackImage = new Image
            {
                Source = ImageSource.FromResource(imageFolder + "QuickPointBottom.png"),
                Aspect = Aspect.Fill,
            };

            myGrid.Children.Add(smallBackImage, 1, 0);
            // Spanning columns 1 to 3 centres the strip under the button in column 2; at 400 wide
            // the strip is 3 × 76 + 2 × 5 = 238 across.
            Grid.SetColumnSpan(smallBackImage, 3);

            // The button is added after the strip so it is drawn on top of it.
            myGrid.Children.Add(buttonStowSmall, 2, 0);
            buttonStowSmall.Clicked += TravWifiSetupBottomControlView_Clicked;


            Content = myGrid;
        }

        private void TravWifiSetupBottomControlView_Clicked(object sender, EventArgs e)
        {
            // Only ClassId "0" is handled; any other ClassId falls through the switch with no
            // effect.
            string stringClick = (sender as ImageButton).ClassId;
            switch (stringClick)
            {
                case "0":
                    OnStowAdjustPressed?.Invoke();
                    break;
            }
        }

    }
}
