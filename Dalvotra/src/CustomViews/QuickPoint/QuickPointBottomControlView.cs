/*
 * Builds a five-slot bottom bar of image buttons for the QuickPoint screens and routes each tap to
 * a delegate that the owning page assigns. The style passed to the constructor decides which slots
 * are visible and whether slot 2 toggles scanning or boost. Each button carries its slot index in
 * ClassId, and the shared click handler switches on it to pick a delegate and flip the matching
 * flag and image. The set methods let the page push state in from outside. setScanState also
 * starts or stops scanning on a selected SmartWave, so it does more than change an image.
 */
using System;
using System.Collections.Generic;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.QuickPoint
{
    public class QuickPointBottomControlView : ContentView
    {
        /// <summary>
        /// Callbacks set by the owning page and invoked with no arguments through ?.Invoke. If one
        /// is unset, its button only changes its own image, or does nothing for back and next.
        /// </summary>
        public BackButtonPress OnBackButtonPress;
        public NextButtonPress OnNextButtonPress;
        public MapListButtonPress OnMapListButtonPress;
        public PlayPauseButtonPress OnPlayPauseButtonPress;
        public SoundButtonPress OnSoundButtonPress;
        public BoostButtonPress OnBoostButtonPress;

        // The starting swtate of the scan will always be searching
        private bool scanEnabled = true;

        // All static images are initialised aesthetically. For the soundbutton, it should not be blank, but start in a Off state
        private static ImageSource PlayButton = ImageSource.FromResource("Dalvotra.images.PlayButton.png");

        /// <summary>
        /// Pause is shown while scanning runs, as setScanState picks it for enabled = true. These
        /// sources are static, so every bar instance shares them.
        /// </summary>
        private static ImageSource PauseButton = ImageSource.FromResource("Dalvotra.images.PauseButton.png");

        private static ImageSource SoundButtonOn = ImageSource.FromResource("Dalvotra.images.SoundText.png");

        private static ImageSource SoundButtonOff = ImageSource.FromResource("Dalvotra.images.SoundOffText.png");

        private static ImageSource MapListButton = ImageSource.FromResource("Dalvotra.images.MapListText.png");

        private static ImageSource MainButton = ImageSource.FromResource("Dalvotra.images.MainText.png");

        /// <summary>
        /// Starts false to match the SoundButtonOff image that slot 3 begins with in every style.
        /// </summary>
        private bool soundEnabled;
        private bool mapListShown = true;
        private bool mainOptionShown;

        //boost
        public ImageSource BoostButton;
        /// <summary>
        /// Tracks boost for slot 2 in the NavBoostButton style. Taps toggle it, and setBoost writes
        /// it directly.
        /// </summary>
        public bool boostEnabled;

        /// <summary>
        /// Both lists are indexed by slot, so buttons[i] takes buttonImages[i] and grid column i.
        /// The constructor fills exactly five of each.
        /// </summary>
        private List<QuickPointBottomButton> buttons;
        private List<ImageSource> buttonImages;

        private BottomControlStyle bottomControlStyle;
        
        public QuickPointBottomControlView(BottomControlStyle style)
        {
            // Kept so the constructor and the click handler can tell whether slot 2 acts as a
            // boost toggle.
            bottomControlStyle = style;

            string imagePrefix = "Dalvotra.images.";

            // Only the boost style changes slot 2's starting image. Every other style starts with
            // Pause there, which matches scanEnabled starting true.
            if (style.Equals(BottomControlStyle.NavBoostButton))
            {
                buttonImages = new List<ImageSource>() { ImageSource.FromResource(imagePrefix + "BackButtonTextGray.png"), MapListButton, BoostButton, SoundButtonOff, ImageSource.FromResource(imagePrefix + "NextButtonTextGreen.png") };
            }
            else
            {
                buttonImages = new List<ImageSource>() { ImageSource.FromResource(imagePrefix + "BackButtonTextGray.png"), MapListButton, PauseButton, SoundButtonOff, ImageSource.FromResource(imagePrefix + "NextButtonTextGreen.png") };
            }

            buttons = new List<QuickPointBottomButton>() { new QuickPointBottomButton(), new QuickPointBottomButton(), new QuickPointBottomButton(), new QuickPointBottomButton(), new QuickPointBottomButton() };

            // Five equal star columns, one per slot, and a single row that fills the height.
            var grid = new Grid() { ColumnSpacing = 5 };
            grid.Padding = new Thickness(0, 5, 0, 5);
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Added before the buttons, so it is drawn behind them. It covers columns 1 to 3, the
            // middle three slots.
            var backgroundImage = new Image()
            {
                Source = ImageSource.FromResource(imagePrefix + "QuickPointBottom.png"),
                Aspect = Aspect.Fill
            };
            grid.Children.Add(backgroundImage, 1, 0);
            Grid.SetColumnSpan(backgroundImage, 3);

            //insert all buttons into bottom bar
            for (int i = 0; i <= 4; i++)
            {
                // ClassId holds the slot index as text, for example "2", and
                // QuickPointBottomControlView_Clicked switches on that text.
                buttons[i].ClassId = $"{i}";
                buttons[i].Source = buttonImages[i];
                buttons[i].Aspect = Aspect.AspectFit;
                buttons[i].HorizontalOptions = LayoutOptions.Center;
                grid.Children.Add(buttons[i], i, 0);
                buttons[i].Clicked += QuickPointBottomControlView_Clicked;
                buttons[i].BackgroundColor = Color.Transparent;
            }

            Content = grid;

            //hide buttons depending on what bottom bar we want to display
            switch (style)
            {
                // NavNoMapListButton keeps back, slot 2 and sound. NoNavMainButton keeps slots 1
                // to 3 and shows the Main image in slot 1, whose taps still raise
                // OnMapListButtonPress. NavWithMapListButton and None fall to default and show all
                // five slots.
                case BottomControlStyle.NavNoMapListButton:
                    buttons[1].IsVisible = false;
                    buttons[4].IsVisible = false;
                    break;
                case BottomControlStyle.NoNavMainButton:
                    buttons[0].IsVisible = false;
                    buttons[4].IsVisible = false;
                    buttons[1].Source = MainButton;
                    break;
                // The boost style leaves back, boost and next visible.
                case BottomControlStyle.NavBoostButton:
                    buttons[1].IsVisible = false;
                    buttons[3].IsVisible = false;
                    buttons[2].Source = BoostButton;
                    break;
                // Leaves only back and next visible.
                case BottomControlStyle.NavNoBoostButton:
                    buttons[1].IsVisible = false;
                    buttons[2].IsVisible = false;
                    buttons[3].IsVisible = false;
                    break;
                default:
                    break;
            }

            // make sure scan button is in correct state
            if (App.deviceManager.selectedDalvotraDevice.Type == Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                // Reads the scan flag held statically on SmartWave, not on this device instance.
                // setScanState then applies that flag to the device as well, so building the bar
                // can start or stop scanning.
                SmartWave smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                // Skipped in the boost style so that slot 2 keeps its boost image instead of being
                // replaced by Play or Pause.
                if (!bottomControlStyle.Equals(BottomControlStyle.NavBoostButton))
                {
                    setScanState(Models.Dalvotra.Device.SmartWave.SmartWave.scanEnabled);
                }
                
            }
        }

        /// <summary>
        /// Shared Clicked handler for all five buttons. The tapped slot comes from the sender's
        /// ClassId, not from its position in the buttons list.
        /// </summary>
        private void QuickPointBottomControlView_Clicked(object sender, EventArgs e)
        {
            /*
            necessary buttons are active the others hidden, this determines which functions to perform based on which button has been clicked
           
            0. Back Button
            1. MapButton/Main Button
            2. Start/Stop Button
            3. Sound Button
            4. Next Button
             */

            switch (((ImageButton)sender).ClassId)
            {
                case "0":
                    OnBackButtonPress?.Invoke();
                    break;
                case "1":
                    OnMapListButtonPress?.Invoke();
                    break;
                case "2":
                    
                    // In the boost style slot 2 is a boost toggle. The image is set for the new
                    // state (turning boost on shows BoostText), then the flag flips and
                    // OnBoostButtonPress runs. The break skips the scan branch.
                    if (bottomControlStyle.Equals(BottomControlStyle.NavBoostButton))
                    {
                        if (boostEnabled) 
                        {
                            ((ImageButton)sender).Source = ImageSource.FromResource("Dalvotra.images.BoostOffText.png");
                        }
                        else
                        {
                            ((ImageButton)sender).Source = ImageSource.FromResource("Dalvotra.images.BoostText.png");
                        }
                        boostEnabled = !boostEnabled;
                        OnBoostButtonPress?.Invoke();
                        break;
                    }
                    
                    //if we press the buttons state is toggled. we then pause/play the scanning yes or no
                    if (scanEnabled)
                    {
                        ((ImageButton)sender).Source = PauseButton;
                    }
                    else
                    {
                        ((ImageButton)sender).Source = PlayButton;
                    }
                    // setScanState sets slot 2's image from the new flag, replacing the one just
                    // assigned, and starts or stops a SmartWave's scan before the callback runs.
                    // Example: while scanning, a tap sets scanEnabled to false, shows Play and
                    // calls DisableScan.
                    scanEnabled = !scanEnabled;
                    setScanState(scanEnabled);
                    OnPlayPauseButtonPress?.Invoke();
                    break;
                case "3":
                    // The callback runs before the flag flips. The image then shows the new state,
                    // so a tap from off shows SoundText.
                    OnSoundButtonPress?.Invoke();
                    if (soundEnabled)
                    {
                        ((ImageButton)sender).Source = SoundButtonOff;
                    }
                    else
                    {
                        ((ImageButton)sender).Source = SoundButtonOn;
                    }
                    soundEnabled = !soundEnabled;
                    break;
                case "4":
                    OnNextButtonPress?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Sets slot 2's Play/Pause image and the local flag, then enables or disables scanning
        /// when the selected device is a SmartWave. For other device types only the image changes.
        /// All of this runs on every call, even when the state is unchanged.
        /// </summary>
        public void setScanState(bool enabled)
        {
            buttons[2].Source = enabled ? PauseButton : PlayButton;

            scanEnabled = enabled;

            if (App.deviceManager.selectedDalvotraDevice.Type == Models.Dalvotra.Enums.DalvotraDevice.SmartWave)
            {
                SmartWave smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                if (enabled)
                {
                    smartWave.EnableScan();
                }
                else
                {
                    smartWave.DisableScan();
                }
            }
        }

        /// <summary>
        /// Shorthand that resumes scanning, with the same device effects as setScanState(true).
        /// </summary>
        public void setScan()
        {
            setScanState(true);
        }

        /// <summary>
        /// Updates only the image and the flag. Unlike a tap, it does not raise OnSoundButtonPress.
        /// </summary>
        public void setSound(bool enabled)
        {
            buttons[3].Source = enabled ? SoundButtonOn : SoundButtonOff;
            soundEnabled = enabled;
        }

        /// <summary>
        /// Uses the same image rule as a boost tap but does not raise OnBoostButtonPress. It writes
        /// slot 2 in any style, so in a non-boost style it replaces the Play/Pause image.
        /// </summary>
        public void setBoost(bool enabled)
        {
            if (enabled)
            {
                buttons[2].Source = ImageSource.FromResource("Dalvotra.images.BoostText.png");
            }
            else
            {
                buttons[2].Source = ImageSource.FromResource("Dalvotra.images.BoostOffText.png");
            }
            boostEnabled = enabled;
        }

        /// <summary>
        /// Makes the next slot visible again in styles that hid it.
        /// </summary>
        public async void changeNextButton()
        {
            buttons[4].IsVisible = true;
        }

        // style options for bottom bar
        public enum BottomControlStyle
        {
            /// <summary>
            /// Each value selects slot visibility in the constructor's switch. Values with no case
            /// there show all five slots.
            /// </summary>
            NavNoBoostButton,
            NavBoostButton,
            NavNoMapListButton,
            NavWithMapListButton,
            NoNavMainButton,
            None,
        }
    }
}
