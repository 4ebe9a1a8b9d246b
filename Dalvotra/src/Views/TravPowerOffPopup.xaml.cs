/*
 * Builds a popup for putting the IDU to sleep or changing its power mode. All of its views are
 * made in code and placed into the stack container loaded from XAML. The powerOff argument picks
 * the starting layout: true shows the power mode picker with Accept and Cancel, and false shows a
 * sleep prompt whose underlined label swaps in that same picker layout. The shared ButtonClicked
 * flag stops a second tap from acting while a close or layout swap is under way. Accepting passes
 * chosenPowerMode to the TravHomePage view model, shows a waiting indicator for two seconds, then
 * closes the popup.
 */
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravPowerOffPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Only the picker's SelectedIndexChanged handler writes this, and the Accept handler reads
        /// it when calling ChangeIDUPowerMode.
        /// </summary>
        public PowerModes chosenPowerMode;
        /// <summary>
        /// Guard shared by both Cancel buttons, the Accept button and the power modes label. Once
        /// set, further taps are ignored. Only the label tap clears it again, after one second.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Starts true and is only ever set to true, so it never blocks the Accept handler.
        /// </summary>
        public bool powerModeOptionChosen = true;
        /// <summary>
        /// The Constructor
        /// </summary>
        public TravPowerOffPopup(TravHomePage page, bool powerOff = true)
        {
            // Must run before any stack.Children call, because stack comes from the XAML this
            // loads.
            InitializeComponent();
            Label powerLabel = new Label
            {
                Text = "Are you sure you want to put the IDU to sleep?",
                FontSize = App.fontSize,
                Margin = new Thickness(5),
            };
            Label powerModesLabel = new Label
            {
                Text = "Access Power Modes?",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
            };
            powerModesLabel.Text = "Access Power Modes?";

            Label powerModeTitle = new Label
            {
                Text = "Power Mode",
                FontSize = App.fontSize + 2,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Start,
            };

            Picker powerModePicker = new Picker
            {
                Title = "Select Power Mode",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 5, 15, 0),
                FontSize = App.fontSize - 2,
            };
            // These strings are also the keys of powerModeDictionary below, so each item added
            // here needs a matching key. Otherwise the lookup in SelectedIndexChanged throws
            // KeyNotFoundException.
            powerModePicker.Items.Add("Normal Mode");
            powerModePicker.Items.Add("Low Power Mode");
            powerModePicker.Items.Add("Travel Mode");
            powerModePicker.Items.Add("Service Mode");
            // This runs before the SelectedIndexChanged handler is attached further down, so it
            // does not set chosenPowerMode.
            powerModePicker.SelectedIndex = 0;
            Dictionary<string, PowerModes> powerModeDictionary = new Dictionary<string, PowerModes>();
            powerModeDictionary.Add("Normal Mode", PowerModes.NORMAL);
            powerModeDictionary.Add("Low Power Mode", PowerModes.LOWPOWER);
            powerModeDictionary.Add("Travel Mode", PowerModes.TRAVEL);
            powerModeDictionary.Add("Service Mode", PowerModes.SERVICE);

            Button powerModeOffButton = new Button
            {
                Text = "Accept",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                Margin = new Thickness(0, 0, 0, 10),
            };
            Button cancelButton = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 10),
            };
            // Closes the popup with animation. Any exception from PopAsync is swallowed, and
            // ButtonClicked stays set, so later taps do nothing.
            cancelButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
            };
            // Each child entry is view, column, row, so Cancel goes in column 0 and Accept in
            // column 1 of the single 50-unit row.
            Grid buttongrid1 = new Grid
            {
                Padding = new Thickness(20, 10, 20, 0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                Children = { { powerModeOffButton, 1, 0 }, { cancelButton, 0, 0 } }
            };

            Button offButton = new Button
            {
                Text = "Sleep",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                Margin = new Thickness(0, 0, 0, 10),
            };
            Button cancelButton2 = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 10),
            };
            cancelButton2.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
            };
            Grid buttongrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                Children = { { offButton, 1, 0 }, { cancelButton2, 0, 0 } }
            };

            // The waiting label and indicator pairs are only added to stack by later handlers.
            // WaitingLabel2 and activityIndicator2 replace the picker layout after Accept.
            Label WaitingLabel1 = new Label
            {
                Text = "Putting IDU to sleep...",
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
            };
            ActivityIndicator activityIndicator1 = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true,
            };
            Label WaitingLabel2 = new Label
            {
                Text = "Changing the power mode...",
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,

            };
            ActivityIndicator activityIndicator2 = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true,
            };
            
            // true starts on the picker layout; false starts on the sleep prompt, from which the
            // power modes label leads to the picker.
            if (powerOff)
            {
                stack.Children.Add(powerModeTitle);
                stack.Children.Add(powerModePicker);
                stack.Children.Add(buttongrid1);
            }
            else
            {
                stack.Children.Add(powerLabel);
                stack.Children.Add(powerModesLabel);
                stack.Children.Add(buttongrid);
            }
            
            var powerModesLabelTapGesture = new TapGestureRecognizer();
            powerModesLabelTapGesture.Tapped += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    // Swaps the sleep prompt for the picker layout in place inside the same stack,
                    // so the popup stays open.
                    stack.Children.Remove(powerLabel);
                    stack.Children.Remove(powerModesLabel);
                    stack.Children.Remove(buttongrid);
                    stack.Children.Add(powerModeTitle);
                    stack.Children.Add(powerModePicker);
                    stack.Children.Add(buttongrid1);
                    // The callback returns false, so the timer fires once and reopens the guard
                    // after one second. The picker's Accept and Cancel then work.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };
            powerModesLabel.GestureRecognizers.Add(powerModesLabelTapGesture);
            powerModePicker.SelectedIndexChanged += (sender, e) =>
            {
                // A SelectedIndex of -1 means nothing is selected, and indexing Items with it
                // would throw.
                if (powerModePicker.SelectedIndex != -1)
                {
                    var selectedItem = powerModePicker.Items[powerModePicker.SelectedIndex];
                    // Maps the shown text to the enum. For example, index 2 gives "Travel Mode",
                    // which gives PowerModes.TRAVEL.
                    chosenPowerMode = powerModeDictionary[selectedItem];
                    powerModeOptionChosen = true;
                }
            };

            powerModeOffButton.Clicked += async (sender, e) =>
            {
                // ButtonClicked is set at once and never cleared here, so a double tap sends only
                // one power mode change.
                if (!ButtonClicked && powerModeOptionChosen)
                {
                    ButtonClicked = true;
                    stack.Children.Remove(powerModeTitle);
                    stack.Children.Remove(powerModePicker);
                    stack.Children.Remove(buttongrid1);
                    stack.Children.Add(WaitingLabel2);
                    stack.Children.Add(activityIndicator2);

                    // Sends the mode from the last picker change; the popup does not wait on any
                    // result from this call.
                    page.viewModel.ChangeIDUPowerMode(chosenPowerMode);
                    // Holds the waiting label and spinner on screen for two seconds before the
                    // popup closes.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    try
                    {
                        // As with Cancel, a failing PopAsync is caught and ignored.
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
            };
        }
    }
}
