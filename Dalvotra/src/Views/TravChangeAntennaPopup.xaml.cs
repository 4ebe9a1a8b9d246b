/*
 * Lets the user pick one of five antenna types in a popup, applies the choice to the
 * TravSettingsPage that opened it, and then waits on status events before reporting the outcome.
 * Save writes the choice into the page's labels, calls SetSearchMode on the page's view model, and
 * swaps the form for a waiting label and spinner. Ten seconds later it subscribes a local status
 * handler to this popup's own view model; that handler asks the traveler to refresh the outdoor
 * unit information, then shows success or failure and closes the popup. A 45 second timer started
 * by the same click does that refresh itself if oduInfoUpdated is still false, which gives a
 * second path to a result. The flags ButtonClicked, oduRebooted and oduInfoUpdated carry state
 * between the click handlers, the timers and the status handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Provider = Dalvotra.Models.Dalvotra.Device.Traveler.Provider;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravChangeAntennaPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Created in the constructor; its traveler does the outdoor unit refresh, and its
        /// OnSendIDUStatusToView event drives the status handler. It is separate from
        /// page.viewModel, which receives the new search mode.
        /// </summary>
        public TravChangeAntennaViewModel viewModel;

        /// <summary>
        /// Set to true once, ten seconds after Save. It lets the status handler start a refresh,
        /// and that handler sets it back to false, so at most one refresh starts from status
        /// events.
        /// </summary>
        public bool oduRebooted { get; set; }

        /// <summary>
        /// Set by any successful refresh callback. The 45 second timer reads it to skip its own
        /// refresh, and the status handler reads it to move to the final message.
        /// </summary>
        public bool oduInfoUpdated { get; set; }

        /// <summary>
        /// The form is built in code and added to the XAML-declared stack. The labels on the passed
        /// settings page are written directly when Save is pressed.
        /// </summary>
        public TravChangeAntennaPopup(TravSettingsPage page)
        {
            InitializeComponent();
            viewModel = new TravChangeAntennaViewModel();
            Label antennaLabel = new Label { Text = "Antenna Type", FontSize = App.fontSize + 2 };
            antennaLabel.Margin = new Thickness(5);
            antennaLabel.HorizontalOptions = LayoutOptions.Start;

            Picker antennaPicker = new Picker
            {
                Title = "Select Antenna Type",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 5, 15, 0),
                FontSize = App.fontSize - 2
            };
            // These five strings are matched exactly by the if chain in the Save handler and
            // compared with TravSettingsPage.antennaProvider. Changing an item's text means
            // changing both of those places.
            antennaPicker.Items.Add("DIRECTV SWM3");
            antennaPicker.Items.Add("DISH WESTERN ARC");
            antennaPicker.Items.Add("DISH EASTERN ARC");
            antennaPicker.Items.Add("BELL");
            antennaPicker.Items.Add("SHAW");

            Button SaveButton = new Button
            {
                Text = "Save",
                TextColor = Xamarin.Forms.Color.White,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                Margin = new Thickness(0, 0, 0, 10)
            };

            Button CancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Xamarin.Forms.Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 10)
            };

            CancelButton.Clicked += async (sender, e) =>
            {
                // ButtonClicked is shared with Save, so a tap here after Save has started is
                // ignored until the one second timer clears the flag.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        // This is also the handler for the Close button shown after a timeout or
                        // failure, because the same button is renamed and added back to the stack.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    }
                    catch
                    {

                    }
                }
            };

            Grid buttongrid = new Grid();

            buttongrid.Padding = new Thickness(20, 10, 20, 0);

            buttongrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(50, GridUnitType.Absolute)
            });

            // Grid.Children.Add takes column, then row, so Cancel sits on the left and Save on the
            // right of the single 50 unit row.
            buttongrid.Children.Add(SaveButton, 1, 0);
            buttongrid.Children.Add(CancelButton, 0, 0);

            // This label, the spinner and SuccessLabel are created up front but added to the stack
            // only after Save is pressed.
            Label WaitingLabel = new Label { Text = "Changing the Antenna Type...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = Utility.DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            Label SuccessLabel = new Label { Text = "The antenna type has been changed.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

            stack.Children.Add(antennaLabel);
            stack.Children.Add(antennaPicker);
            stack.Children.Add(buttongrid);

            antennaPicker.SelectedIndexChanged += (sender, e) =>
            {
                // An index of -1 means nothing is selected. Save stays inert until a real item has
                // been picked once.
                if (antennaPicker.SelectedIndex != -1)
                {
                    optionPicked = true;
                    selectedValue = antennaPicker.Items[antennaPicker.SelectedIndex];
                }
            };

            SaveButton.Clicked += async (sender, e) =>
            {
                // Both flags must hold, so a Save tap with no selection, or a second tap, does
                // nothing.
                if (optionPicked && !ButtonClicked)
                {
                    ButtonClicked = true;
                    // This default is replaced by each branch below. The five picker items map one
                    // to one onto the five branches, so every valid selection overrides it.
                    Provider providerValue = Provider.DIRECTV_SWM3;

                    // The picker and buttons are removed so no further choice can be made while
                    // the change is in progress.
                    stack.Children.Remove(antennaLabel);
                    stack.Children.Remove(antennaPicker);
                    stack.Children.Remove(buttongrid);
                    stack.Children.Add(WaitingLabel);
                    stack.Children.Add(activityIndicator);

                    // Each branch sets the same three labels on the settings page and picks the
                    // matching Provider value; only the satellite list and the enum differ.
                    if (selectedValue.Equals("BELL"))
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Bell 82,91";
                        page.antennaTypeLabel.Text = "BELL";
                        providerValue = Provider.BELL_TV;
                    }
                    else if (selectedValue.Equals("DIRECTV SWM3"))
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " DirecTV 99, 101, 103";
                        page.antennaTypeLabel.Text = "DIRECTV SWM3";
                        providerValue = Provider.DIRECTV_SWM3;
                    }
                    else if (selectedValue.Equals("DISH EASTERN ARC"))
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 61, 72";
                        page.antennaTypeLabel.Text = "DISH EASTERN ARC";
                        providerValue = Provider.DISH_EASTERN_ARC;
                    }
                    else if (selectedValue.Equals("DISH WESTERN ARC"))
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 110, 119, 129";
                        page.antennaTypeLabel.Text = "DISH WESTERN ARC";
                        providerValue = Provider.DISH_WESTERN_ARC;
                    }
                    else if (selectedValue.Equals("SHAW"))
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Shaw 107, 111";
                        page.antennaTypeLabel.Text = "SHAW";
                        providerValue = Provider.SHAW;
                    }

                    // The change is sent through the settings page's view model, not through this
                    // popup's view model.
                    page.viewModel.SetSearchMode(providerValue);

                    // This one-shot timer (returning false stops it) clears ButtonClicked after
                    // one second. Without it, the Cancel button re-added later as Close would
                    // ignore taps.
                    Device.StartTimer(TimeSpan.FromSeconds(1d), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                    // This is the fallback path. Since the status handler is attached ten seconds
                    // after the click, it has about 35 seconds to set oduInfoUpdated before this
                    // timer runs its own refresh.
                    Device.StartTimer(TimeSpan.FromSeconds(45d), () =>
                    {
                        if (!oduInfoUpdated)
                        {
                            // The status handler is detached first, so a later status event cannot
                            // start a second refresh or a second result display while this one
                            // runs.
                            viewModel.OnSendIDUStatusToView -= updateIDUStatusWithTimer;

                            viewModel.traveler.UpdateODUInformation(isSuccessful =>
                            {
                                if (isSuccessful)
                                {
                                    oduInfoUpdated = true;
                                    // Equality with the static antennaProvider on the settings
                                    // page is taken as proof that the change took effect. The same
                                    // check is made in the status handler.
                                    if (TravSettingsPage.antennaProvider.Equals(selectedValue))
                                    {
                                        stack.Children.Remove(WaitingLabel);
                                        stack.Children.Remove(activityIndicator);
                                        stack.Children.Add(SuccessLabel);
                                        // The popup stays open on this path, and the renamed
                                        // Cancel button lets the user close it.
                                        CancelButton.Text = "Close";
                                        stack.Children.Add(CancelButton);
                                    }
                                    else
                                    {
                                        SuccessLabel.Text = "There was an issue changing the antenna type. Please try again and if the issue persists please contact Dalvotra support.";
                                        stack.Children.Remove(WaitingLabel);
                                        stack.Children.Remove(activityIndicator);
                                        stack.Children.Add(SuccessLabel);
                                        CancelButton.Text = "Close";
                                        stack.Children.Add(CancelButton);
                                    }
                                    return true;
                                }
                                else
                                {
                                    viewModel.OnSendIDUStatusToView -= updateIDUStatusWithTimer;

                                    SuccessLabel.Text = "There was an issue changing the antenna type. Please try again and if the issue persists please contact Dalvotra support.";
                                    stack.Children.Remove(WaitingLabel);
                                    stack.Children.Remove(activityIndicator);
                                    stack.Children.Add(SuccessLabel);
                                    CancelButton.Text = "Close";
                                    stack.Children.Add(CancelButton);
                                    return true;
                                }
                            });
                        }

                        return false;
                    });

                    // The wait before subscribing means status events from the first ten seconds
                    // after Save are not acted on.
                    await Task.Delay(TimeSpan.FromSeconds(10));

                    oduRebooted = true;
                    // The handler is detached in several places. Each of them must stay, or it
                    // would keep firing for every status event after the result is shown.
                    viewModel.OnSendIDUStatusToView += updateIDUStatusWithTimer;
                }
            };

            // This is a local function, so it can capture the labels, spinner, Cancel button and
            // page built above. It runs once for each OnSendIDUStatusToView event while it is
            // subscribed.
            async void updateIDUStatusWithTimer(string iduStatus)
            {
                if (oduRebooted)
                {
                    // Only these three status strings trigger the refresh. Any other status leaves
                    // oduRebooted set and waits for the next event.
                    if (iduStatus.Equals("4120") || iduStatus.Equals("4127") || iduStatus.Equals("4130"))
                    {
                        // Reset before the request so the status check is not repeated while this
                        // request is outstanding; oduRebooted is set to true once, when this
                        // handler is attached.
                        oduRebooted = false;
                        // On success this path only sets the flag. The result is displayed by the
                        // oduInfoUpdated block below, either in this call or on a later status
                        // event.
                        viewModel.traveler.UpdateODUInformation(isSuccessful =>
                        {
                            if (isSuccessful)
                            {
                                oduInfoUpdated = true;
                                return true;
                            }
                            else
                            {
                                // On failure the handler detaches itself and shows the error with
                                // a Close button, leaving the popup open.
                                viewModel.OnSendIDUStatusToView -= updateIDUStatusWithTimer;

                                SuccessLabel.Text = "There was an issue changing the antenna type. Please try again and if the issue persists please contact Dalvotra support.";
                                stack.Children.Remove(WaitingLabel);
                                stack.Children.Remove(activityIndicator);
                                stack.Children.Add(SuccessLabel);
                                CancelButton.Text = "Close";
                                stack.Children.Add(CancelButton);
                                return true;
                            }
                        });
                    }
                }

                // This check runs on every event, not only after a refresh started in this call,
                // so a success set by the 45 second timer's callback also leads here.
                if (oduInfoUpdated)
                {
                    // The handler is detached before any await, so events that arrive during the
                    // delays below cannot repeat the final display.
                    viewModel.OnSendIDUStatusToView -= updateIDUStatusWithTimer;


                    // The delay gives the settings page time before antennaProvider is compared.
                    // Success and mismatch both close the popup automatically three seconds after
                    // their message is shown.
                    await Task.Delay(TimeSpan.FromSeconds(3));

                    if (TravSettingsPage.antennaProvider.Equals(selectedValue))
                    {

                        stack.Children.Remove(WaitingLabel);
                        stack.Children.Remove(activityIndicator);
                        stack.Children.Add(SuccessLabel);

                        await Task.Delay(TimeSpan.FromSeconds(3));
                        try
                        {
                            // Exceptions from popping are swallowed, for example when the popup
                            // was already closed through Close.
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }
                    }
                    else
                    {
                        SuccessLabel.Text = "There was an issue changing the antenna type. Please try again and if the issue persists please contact Dalvotra support.";
                        stack.Children.Remove(WaitingLabel);
                        stack.Children.Remove(activityIndicator);
                        stack.Children.Add(SuccessLabel);
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// This flag is shared by Save and Cancel, so one tap blocks the other until it is cleared.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public bool optionPicked { get; set; }

        /// <summary>
        /// This holds the picker item text, not the Provider value. It is compared as a string with
        /// TravSettingsPage.antennaProvider.
        /// </summary>
        public string selectedValue { get; set; }
    }
}
