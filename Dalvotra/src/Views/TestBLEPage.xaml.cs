/*
 * Runs a manual Bluetooth LE connection test page: the user enters a MAC address, the page
 * confirms a connection, and then it repeats connect/disconnect cycles while counting successes.
 * The constructor builds the whole UI in code and wires button handlers and two local device
 * callbacks that share the page's flags and the labels they capture. The buttons and callbacks
 * take turns. A handler pushes a "Connecting to device..." popup and clears BLECallbackCalled, and
 * a callback pops that popup, sets the flag, and acts on the device it receives.
 * OnBluetoothConnectionRetry disconnects every connected device between cycles, and the static
 * counters keep the running tally.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Dalvotra.Models.Bluetooth.Interfaces;
using Rg.Plugins.Popup.Services;

namespace Dalvotra.Views
{
    public partial class TestBLEPage : ContentPage
    {

        /// <summary>
        /// Debounce flag shared by all three buttons: a handler acts only when it is false, sets
        /// it, and a one-shot timer clears it one second later.
        /// </summary>
        public bool ButtonClicked { get; set; }

        // Path to images directory
        public string imagePath { get; set; }

        /// <summary>
        /// Lets each callback act at most once per connection attempt; it is cleared only right
        /// after a "Connecting to device..." popup is pushed.
        /// </summary>
        public bool BLECallbackCalled { get; set; }

        /// <summary>
        /// Cleared by the stop button. BeginConnectionTest and the begin handler check it, so the
        /// retry loop ends at the next cycle.
        /// </summary>
        public bool canTestConnection { get; set; } = true;

        /// <summary>
        /// Static, so the tally outlives this page instance and keeps accumulating if the page is
        /// created again.
        /// </summary>
        public static int successfulConnectionCount { get; set; }

        public static int totalCount { get; set; }

        /// <summary>
        /// Assigned only after the entered text passes the prefix and length check in the continue
        /// handler.
        /// </summary>
        public string mac { get; set; }

        public TestBLEPage()
        {
            InitializeComponent();

            // Prefix for embedded resource names, so a file name such as "WLogoWhite.png" resolves
            // to "Dalvotra.images.WLogoWhite.png".
            imagePath = "Dalvotra.images.";

            ButtonClicked = false;

            BluetoothRegistration.CanNavigateToStartUp = true;

            BackgroundImageSource = "Background960x1440.png";

            grid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            // Star widths 0.15, 0.6 and 0.25 sum to 1, so the header columns get 15%, 60% and 25%
            // of the width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            grid.BackgroundColor = Color.FromHex("#6D6E71");

            content.BackgroundColor = Color.White;

            #region Setting up the header
            Image logo = new Image { Source = ImageSource.FromResource(imagePath + "WLogoWhite.png") };
            logo.Aspect = Aspect.AspectFit;
            logo.VerticalOptions = LayoutOptions.Start;
            logo.HorizontalOptions = LayoutOptions.End;
            logo.Margin = new Thickness(0, 5, 5, 5);
            logo.Opacity = 1;

            #region Back button image
            Frame frame = new Frame();
            frame.BackgroundColor = Color.Transparent;

            frame.HasShadow = false;

            Image userImage = new Image { Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png") };
            userImage.Aspect = Aspect.AspectFit;
            userImage.VerticalOptions = LayoutOptions.Start;
            userImage.HorizontalOptions = LayoutOptions.Start;
            userImage.Margin = new Thickness(5, 5, 5, 5);
            userImage.Opacity = 1;
            #endregion

            // Logo sits in the right column, and the frame and back image share the left cell of
            // the single 45-unit header row.
            grid.Children.Add(logo, 2, 0);
            grid.Children.Add(frame, 0, 0);
            grid.Children.Add(userImage, 0, 0);

            #endregion

            Label topBlueLabel = new Label { FontSize = App.fontSize + 5, TextColor = Utility.DalvotraColors.DalvotraBlue(), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Text = "Enter mac address of device", Margin = new Thickness(0, 100, 0, 0)};

            Label secondaryLabel = new Label
            {
                FontSize = App.fontSize + 2,
                TextColor = Color.FromHex("#565656"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Press continue once the device is paired and connected",
                Margin = new Thickness(5, 20, 5, 20) };

            // IsRunning is set up front, so the spinner animates as soon as the stop-test flow
            // makes it visible.
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                Color = Utility.DalvotraColors.DalvotraBlue(),
                IsVisible = false,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,0,0,10)};
 
            Entry macEntry = new Entry
            {
                Placeholder = "Enter mac address",
                IsPassword = false,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            Button ContinueButton = new Button { Text = "Continue", FontSize = App.fontSize, TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 10, 0, 10) };

            Button BeginTestButton = new Button { Text = "Continue", FontSize = App.fontSize, TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 10, 0, 10) };

            Button StopTestingButton = new Button { Text = "Stop Testing", FontSize = App.fontSize, TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 10, 0, 10) };

            ContinueButton.Clicked += async (sender, e) =>
            {
                if(!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Accepts only 12 characters starting with "00171a" in any case, e.g.
                    // "00171AB2C3D4"; separators such as colons make it longer and fail. The null
                    // check covers an untouched entry.
                    if(macEntry.Text != null && macEntry.Text.StartsWith("00171a", StringComparison.OrdinalIgnoreCase) && macEntry.Text.Length.Equals(12))
                    {
                        mac = macEntry.Text;
                        topBlueLabel.TextColor = DalvotraColors.DalvotraBlue();
                        topBlueLabel.Text = "Press continue to begin the test.";

                        // The popup stays up until a callback pops it, and clearing
                        // BLECallbackCalled afterwards arms the callbacks for this attempt.
                        PopupPage popup = new PopupPage(false);
                        popup.setLabelText("Connecting to device...", true);
                        await PopupNavigation.Instance.PushAsync(popup);

                        BLECallbackCalled = false;
                    }
                    else
                    {
                        topBlueLabel.TextColor = Color.Red;
                        topBlueLabel.Text = "Please enter a valid Dalvotra BLE device";
                    }

                    // Returning false makes the timer fire once, re-enabling the button after one
                    // second whichever branch ran.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };

            // Handles the first connection result: on success it swaps the MAC entry for the
            // begin-test button and disconnects, and on a null device it shows an error popup.
            async void actionOncall(IDalvotraDevice device)
            {
                try
                {
                    // Removes the connecting popup; the empty catch ignores the error when no
                    // popup is on the stack.
                    await PopupNavigation.Instance.PopAsync();
                } 
                catch { }

                // A second invocation for the same attempt is ignored until a new connecting popup
                // clears the flag.
                if(!BLECallbackCalled)
                {
                    BLECallbackCalled = true;

                    if (device != null)
                    {
                        macEntry.IsVisible = false;
                        ContinueButton.IsVisible = false;
                        content.Children.Add(BeginTestButton);
                        // Disconnects immediately, so the begin-test cycle starts from no
                        // connected devices.
                        var dump = await OnBluetoothConnectionRetry();
                    }
                    else
                    {
                        PopupPage popup2 = new PopupPage(true);
                        popup2.setLabelText("The device that was entered could not be connected to. Please make sure the device is powered on and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup2);
                    }
                }
            }

            // Handles each test-cycle result, updates the tally, and starts the next attempt
            // through BeginConnectionTest, forming the retry loop.
            async void actionOncall2(IDalvotraDevice device)
            {
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }

                if (!BLECallbackCalled)
                {
                    BLECallbackCalled = true;

                    if (device != null)
                    {
                        // Both counters rise on success, e.g. after 3 successes and 1 failure the
                        // label reads "Successful connections: 3/4."
                        totalCount++;
                        successfulConnectionCount++;
                        secondaryLabel.Text = String.Format("Successful connections: {0}/{1}. To stop testing press the stop button.", successfulConnectionCount, totalCount);
                        // The cycle pauses 5 s, disconnects (another 5 s inside
                        // OnBluetoothConnectionRetry) and pauses 5 s more, so about 15 s pass
                        // before the next attempt.
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        var dump = await OnBluetoothConnectionRetry();
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        BeginConnectionTest();
                    }
                    else
                    {
                        // A failure counts toward the total only and retries after 5 s without
                        // disconnecting.
                        totalCount++;
                        secondaryLabel.Text = String.Format("Successful connections: {0}/{1}. To stop testing press the stop button.", successfulConnectionCount, totalCount);
                        await Task.Delay(TimeSpan.FromSeconds(5));
                        BeginConnectionTest();
                    }
                }
            }

            BeginTestButton.Clicked += async (sender, e) =>
            {
                if(!ButtonClicked)
                {
                    // After the stop button clears canTestConnection, clicks do nothing, and
                    // ButtonClicked is left untouched.
                    if (canTestConnection)
                    {
                        ButtonClicked = true;

                        BeginTestButton.IsVisible = false;
                        topBlueLabel.Text = "Testing connection...";
                        secondaryLabel.Text = String.Format("Successful connections: {0}/{1}. To stop testing press the stop button.", successfulConnectionCount, totalCount);
                        secondaryLabel.IsVisible = true;
                        activityIndicator.IsVisible = true;
                        // Appended after the existing children, so the stop button appears below
                        // the spinner and the earlier buttons.
                        content.Children.Add(StopTestingButton);

                        BLECallbackCalled = false;
                        PopupPage popup = new PopupPage(false);
                        popup.setLabelText("Connecting to device...", true);
                        await PopupNavigation.Instance.PushAsync(popup);
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }

            };

            // Only shows the stop state. A cycle already waiting runs to its callback, but
            // BeginConnectionTest then declines to start another.
            StopTestingButton.Clicked += (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // The activity indicator hides at once, and the final tally is frozen in the
                    // label text.
                    canTestConnection = false;
                    activityIndicator.IsVisible = false;

                    secondaryLabel.Text = String.Format("Testing Stopped: {0}/{1}", successfulConnectionCount, totalCount);

                    Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };

            // Sets the initial order of children. The begin-test and stop buttons are added to the
            // end of this stack later.
            content.Children.Add(topBlueLabel);
            content.Children.Add(secondaryLabel);
            content.Children.Add(macEntry);
            content.Children.Add(activityIndicator);
            content.Children.Add(ContinueButton);
        }

        /// <summary>
        /// Starts the next attempt only while testing is allowed, re-arming the callbacks after the
        /// popup is shown.
        /// </summary>
        private async void BeginConnectionTest()
        {
            if(canTestConnection)
            {
                PopupPage popup = new PopupPage(false);
                popup.setLabelText("Connecting to device...", true);
                await PopupNavigation.Instance.PushAsync(popup);

                BLECallbackCalled = false;
            }

        }

        /// <summary>
        /// Shows a "Disconnecting..." popup, disconnects every connected device, waits 5 s and
        /// removes the popup.
        /// </summary>
        internal static async Task<bool> OnBluetoothConnectionRetry()
        {
            PopupPage popup = new PopupPage(false);
            popup.setLabelText("Disconnecting...", true);
            await PopupNavigation.Instance.PushAsync(popup);

            // Starts empty, so a failing GetConnectedDevices leaves nothing to disconnect instead
            // of throwing.
            var dump = new List<IDalvotraDevice>();
            try
            {
                dump = App.deviceManager.GetConnectedDevices();
                
            } catch { }
            foreach (var item in dump)
            {
                App.deviceManager.DisconnectDalvotraDevice(item);
            }

            // The fixed 5 s wait gives the disconnects time before the caller continues; no
            // disconnect result is checked.
            await Task.Delay(TimeSpan.FromSeconds(5));

                try
                {
                    // Pops whichever popup is on top, which is the "Disconnecting..." one pushed
                    // above when nothing else was pushed in between.
                    await PopupNavigation.Instance.PopAsync(); // Spinner popup
                } catch { }
            // Always true; the callers store it and do not branch on it.
            return true;
        }
    }
}
