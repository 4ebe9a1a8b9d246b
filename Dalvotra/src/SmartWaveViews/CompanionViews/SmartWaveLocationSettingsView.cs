/*
 * Settings panel that chooses between GPS and a typed address as the location for fetching HDTV
 * tower data. Typing in the entry starts a geocode lookup; its result colours the text green or
 * red and sets validAddress and locationSettings.ManualLocation. Save stores the settings, then
 * asks App.towerDataManager for tower data by GPS or by the geocoded location behind a progress
 * popup. On success it sends a MessagingCenter update; on failure it shows a failure popup and
 * posts an error report. When the view is opened because the user's location could not be read,
 * the GPS option is hidden and the container cannot close.
 */
using System;
using System.Linq;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.SmartWaveViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Dalvotra.Models.TowerData;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using Newtonsoft.Json;

namespace Dalvotra.SmartWaveViews.CompanionViews
{
    public class SmartWaveLocationSettingsView : Dalvotra.CustomViews.PopupPageViews.Savable
    {
        public delegate void OnUserFailedDataRetrieved();
        /// <summary>
        /// Raised only from Save, after a manual-address request succeeds, and only when the view
        /// was constructed with userLocationFailed set.
        /// </summary>
        public event OnUserFailedDataRetrieved DataRetrieved;

        public delegate void OnUserFailedCancel();
        public event OnUserFailedCancel UserCancelled;

        /// <summary>
        /// Working copy that Save passes to viewModel.UpdateLocationSettings; its ManualLocation
        /// starts from the saved user setting and is replaced by each successful geocode.
        /// </summary>
        LocationSettings locationSettings;
        SmartWaveSettingsModel viewModel;
        SizableFontLabel locationlabel;
        Entry locationTextBox;
        SizableFontLabel suggestedLocation;
        Switch gpsSwitch;
        SizableFontLabel errorLabel;
        SizableFontLabel useGpsLabel;
        /// <summary>
        /// Entry text at the last successful geocode; after a successful manual save it becomes
        /// QuickPointBasePage.titanTVMethod.
        /// </summary>
        string enteredAddress;
        /// <summary>
        /// Written by each completed geocode; Save uses the manual location only while this is true
        /// and otherwise just shows the error label.
        /// </summary>
        bool validAddress;
        /// <summary>
        /// Only LocationTextBox_TextChanged reads and advances this counter; useExistingAddress
        /// does not, so its result is never discarded by the staleness check.
        /// </summary>
        int geocodeRequest;
        /// <summary>
        /// Ignores repeated Save taps: it is set at the start of Save and cleared by
        /// ClickButtonAgain one second after Save's work and popups are done.
        /// </summary>
        bool ButtonClicked;
        /// <summary>
        /// Set only in the constructor's failed-location branch, and it gates the DataRetrieved
        /// event.
        /// </summary>
        bool sendUserFailedEvent;

        /// <summary>
        /// Builds the layout and picks the starting mode. GPS is on by default. Manual entry is
        /// used when QuickPointBasePage.titanTVMethod holds anything but "USEGPS". Manual entry
        /// with an error message is forced when userLocationFailed is true.
        /// </summary>
        public SmartWaveLocationSettingsView(bool userLocationFailed = false)
        {
            viewModel = new SmartWaveSettingsModel();
            locationSettings = new LocationSettings();
            // Starting from the saved manual location means a Save with no new lookup keeps that
            // location.
            locationSettings.ManualLocation = Models.User.UserSettings.GetInstance().locationSettings.ManualLocation;
            var width = Width;
            BackgroundColor = Color.White;
            useGpsLabel = new SizableFontLabel { Text = "Use GPS", };
            gpsSwitch = new Switch();
            locationlabel = new SizableFontLabel
            {
                Text = "Manual Location",
                IsVisible = false,
            };
            errorLabel = new SizableFontLabel
            {
                Text = "The entered address did not provide valid GPS coordinates. Please try entering a valid address.",
                TextColor = Color.Red,
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
            };
            suggestedLocation = new SizableFontLabel { Text = "test ", };

            locationTextBox = new Entry
            {
                Placeholder = "Enter zip or Address",
                IsVisible = false,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            // Subscribed before the switch is set further down, so those IsToggled assignments run
            // the handler; turning it off can load the secure-storage value into the entry.
            gpsSwitch.Toggled += GpsSwitch_Toggled;
            if (Models.User.UserSettings.GetInstance().locationSettings.ManualLocation != null)
            {
                // Fills the box as "latitude, longitude" from the saved location.
                var text = string.Format("{0}, {1}", Models.User.UserSettings.GetInstance().locationSettings.ManualLocation.Latitude, Models.User.UserSettings.GetInstance().locationSettings.ManualLocation.Longitude);
                // Assigned before TextChanged is hooked up, so this text does not start a geocode
                // lookup.
                locationTextBox.Text = text;
            }


            // Hooked up after the initial text is placed; later text assignments in this
            // constructor and in GpsSwitch_Toggled do start lookups when they change the text.
            locationTextBox.TextChanged += LocationTextBox_TextChanged;
            locationlabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            useGpsLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            gpsSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
            gpsSwitch.HorizontalOptions = LayoutOptions.End;

            var grid = new Grid
            {
                RowDefinitions =
                        {

                            new RowDefinition { Height = new GridLength( 30, GridUnitType.Star ) },
                            new RowDefinition { Height = new GridLength( 30, GridUnitType.Star ) },
                            new RowDefinition { Height = new GridLength( 40, GridUnitType.Star ) }, //this is the location adjustment
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength( .85, GridUnitType.Star ) },
                            new ColumnDefinition { Width = new GridLength( .15, GridUnitType.Star ) }
                        },

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand

                
            
            };

            // Row 0 holds the error message across both columns, row 1 the GPS label and switch,
            // row 2 the manual-location label and row 3 the address entry.
            grid.Children.Add(errorLabel, 0, 0);
            Grid.SetColumnSpan(errorLabel, 2);
            grid.Children.Add(useGpsLabel, 0, 1);
            grid.Children.Add(gpsSwitch, 1, 1);
            Grid.SetColumnSpan(locationlabel, 2);
            grid.Children.Add(locationlabel, 0, 2);
            Grid.SetColumnSpan(locationTextBox, 3);
            grid.Children.Add(locationTextBox, 0, 3);

            // Turning the switch on runs GpsSwitch_Toggled, which hides the manual controls; the
            // two lines below hide them again whatever the handler did.
            gpsSwitch.IsToggled = true;

            locationTextBox.IsVisible = false;
            locationlabel.IsVisible = false;

            // After a GPS save titanTVMethod holds "USEGPS", and after a manual save it holds the
            // entered address; a stored address therefore reopens the panel in manual mode and
            // geocodes that address again.
            if (QuickPointBasePage.titanTVMethod != "USEGPS")
            {
                gpsSwitch.IsToggled = false;
                // If this changes the text it also starts a TextChanged lookup alongside the
                // useExistingAddress call below, and both write the same fields.
                locationTextBox.Text = QuickPointBasePage.titanTVMethod;
                // Cannot be awaited, because it is async void; its geocode completes after the
                // constructor returns and only then sets validAddress, the text colour and
                // ManualLocation.
                useExistingAddress(QuickPointBasePage.titanTVMethod);
                locationTextBox.IsVisible = true;
                locationlabel.IsVisible = true;
            }

            //if position grass is false, adjust this setting page so that its unable to close and check box is false adn zipcode is available to edit. 
            if (userLocationFailed)
            {
                // canClose is static on SettingsContainerPopup, so this value outlives the view;
                // within this code it is set again only when another instance is constructed.
                SettingsContainerPopup.canClose = false;
                sendUserFailedEvent = true;
                gpsSwitch.IsVisible = false;
                // With the switch forced off and hidden, Save can only take the manual-address
                // path.
                gpsSwitch.IsToggled = false;
                useGpsLabel.IsVisible = false;
                errorLabel.IsVisible = true;
                errorLabel.Text = "There was some troubling getting your location. Please enter your current zip code/address in order to find HDTV information in your area.";
                locationTextBox.IsVisible = true;
                locationlabel.IsVisible = true;
            }
            else
            {
                SettingsContainerPopup.canClose = true;
            }

            Content = grid;

        }

        /// <summary>
        /// Shows the manual controls only while the switch is off. When it is turned off, the entry
        /// is filled from the "TitanTVRequestFormat" secure-storage key unless that value is
        /// "UseGPS", and a changed text starts a geocode lookup through TextChanged.
        /// </summary>
        void GpsSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            if(e.Value)
            {
                locationlabel.IsVisible = false;
                locationTextBox.IsVisible = false;
            }
            else
            {
                locationlabel.IsVisible = true;
                locationTextBox.IsVisible = true;
                if (CrossSecureStorage.Current.HasKey("TitanTVRequestFormat"))
                {
                    string value = CrossSecureStorage.Current.GetValue("TitanTVRequestFormat");
                    if (value != "UseGPS")
                    {
                        locationTextBox.Text = value;
                    }
                }
            }
        }


        /// <summary>
        /// Geocodes the given address once and, on a match, records the same results as
        /// LocationTextBox_TextChanged: green text, validAddress set, enteredAddress and
        /// ManualLocation. enteredAddress comes from the entry's current text, not from the address
        /// argument. With no request-number check, its result applies whenever it finishes.
        /// </summary>
        async void useExistingAddress(string address)
        {
            

            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);

                // Only the first geocoding match is used; a null or empty result gives null and
                // counts as no match.
                var location = locations?.FirstOrDefault();

                if (location != null)
                {
                    locationTextBox.TextColor = Color.Green;
                    validAddress = true;
                    enteredAddress = locationTextBox.Text;
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}");
                    locationSettings.ManualLocation = location;

                   
                    Console.WriteLine("Location Details " + location.ToString());




                }
                else
                {
                    locationTextBox.TextColor = Color.Red;
                    validAddress = false;
                
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (Exception)
            {
               
                // Any other failure turns the text red but leaves validAddress as it was, so an
                // earlier successful lookup still lets Save take the manual path.
                locationTextBox.TextColor = Color.Red;
                // Unable to get location
            }
        }

        /// <summary>
        /// Each text change starts its own geocode of the new text. For example, three quick edits
        /// get request numbers 1, 2 and 3. Only the lookup whose number still equals
        /// geocodeRequest, here 3, applies its result.
        /// </summary>
        async void LocationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lookups are not cancelled. One that finishes after a newer one has started is
            // ignored.
            var address = e.NewTextValue;
            // Pre-increment, so the first edit gets 1; this local copy stays fixed while the
            // shared counter moves on.
            var request = ++geocodeRequest;

            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);
                // The check runs only when the lookup returns normally; a lookup that throws goes
                // to the catch blocks whatever its number.
                if (request != geocodeRequest)
                    return;

                var location = locations?.FirstOrDefault();

                if (location != null)
                {
                    validAddress = true;
                    locationTextBox.TextColor = Color.Green;
                    // Read at completion; because stale results have already returned above, this
                    // is the text that was just geocoded unless it changed during the await.
                    enteredAddress = locationTextBox.Text;
                    Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}");
                    locationSettings.ManualLocation = location;



                    Console.WriteLine("Location Details " + location.ToString());




                }
                else
                {
                    validAddress = false;
                    locationTextBox.TextColor = Color.Red;
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
            }
            catch (Exception)
            {

                // A failure leaves validAddress and ManualLocation from the previous success in
                // place.
                locationTextBox.TextColor = Color.Red;
                // Unable to get location
            }
        }




        /// <summary>
        /// need a delay before allowing the button to be clicked again
        /// </summary>

        bool ClickButtonAgain()
        {

            ButtonClicked = false;

            // Returning false tells Device.StartTimer not to repeat, so each Save clears the guard
            // once.
            return false;
        }

        /// <summary>
        /// Runs at most once while ButtonClicked is set. With GPS on it fetches tower data by
        /// device location; with GPS off and a valid geocode it fetches by ManualLocation;
        /// otherwise it only shows the error label. Both fetch paths show a progress popup, wait
        /// five seconds, then call the tower manager with the chosen serial number.
        /// </summary>
        public async override void Save()
        {
            if(!ButtonClicked)
            {
                ButtonClicked = true;
                // Stored before any request, so the GPS/manual choice is kept even if the tower
                // request then fails; locationSettings also carries the last successful
                // ManualLocation even when the current text did not geocode.
                locationSettings.UseGPS = gpsSwitch.IsToggled;
                viewModel.UpdateLocationSettings(locationSettings);
                // Serial number order: selected Dalvotra device MAC, then selected WG device MAC,
                // then this placeholder.
                string serialNumber = "000000000000";
                if (App.deviceManager.selectedDalvotraDevice != null)
                {
                    serialNumber = App.deviceManager.selectedDalvotraDevice.MacAddress;
                }
                else if (App.currentlySelectedWGDevice != null)
                {
                    serialNumber = App.currentlySelectedWGDevice.WgMacAddress;
                }

                // GPS path. Success closes the popups, sets titanTVMethod to "USEGPS" and sends
                // the update message. The error "Null location using plugin" switches to manual
                // entry. Any other error shows a failure popup and sends an error report.
                if (gpsSwitch.IsToggled)
                {
                    errorLabel.IsVisible = false;
                    PopupPage popUp = new PopupPage(false);
                    popUp.setLabelText("Getting HDTV channel info...", true);
                    await PopupNavigation.Instance.PushAsync(popUp);

                    // Fixed five-second wait while the progress popup is shown, before the tower
                    // request starts.
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    // start api call to titantv
                    TowerDataManager.TowerResponse tt = await App.towerDataManager.UpdateLocalTowerDataWithResult(serialNumber);



                    if (tt.isSuccessful)
                    {
                        try
                        {
                            // Success pops every popup on the stack, while the failure branches
                            // pop only the top one; exceptions from popping are swallowed.
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                        catch
                        {

                        }
                        QuickPointBasePage.titanTVMethod = "USEGPS";



                        UpdateQuickPointSetupPage updateQuickPointSetupPage = new UpdateQuickPointSetupPage();
                        updateQuickPointSetupPage.message = "update";

                        // Sent on the main thread under the name "UpdateQuickPointSetupPage", with
                        // a sender whose message is "update".
                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(updateQuickPointSetupPage, "UpdateQuickPointSetupPage"); });



                    }
                    else if (tt.errorCode.Equals("Null location using plugin"))
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        // Gives the same manual-entry layout as the constructor's failed-location
                        // branch, so the user can type an address and save again; unlike that
                        // branch it leaves canClose and sendUserFailedEvent unchanged.
                        gpsSwitch.IsVisible = false;
                        gpsSwitch.IsToggled = false;
                        errorLabel.IsVisible = true;
                        useGpsLabel.IsVisible = false;
                        errorLabel.Text = "There was some troubling getting your location. Please enter your current zip code/address in order to find HDTV information in your area.";
                        locationTextBox.IsVisible = true;
                        locationlabel.IsVisible = true;
                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        // Error codes containing "address/zip" get the shorter first text, while
                        // all others add advice about the internet connection; the error code
                        // itself is passed as the second text.
                        PopupPage failPopup = new PopupPage(true);
                        if (tt.errorCode.Contains("address/zip"))
                        {
                            failPopup.SetLabels("There was an issue getting TV information.", tt.errorCode, false);
                        }
                        else
                        {
                            failPopup.SetLabels("There was an issue getting TV information. Please check your internet connection and try again.", tt.errorCode, false);
                        }

                        await PopupNavigation.Instance.PushAsync(failPopup);

                        try
                        {

                            // The report joins phone maker, model and the error code, is
                            // serialized to JSON and is sent with the serial number on a
                            // thread-pool task.
                            ErrorData ed = new ErrorData();
                            ed.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Error with titan data, " + tt.errorCode;
                            await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(ed), serialNumber));
                            
                        }
                        catch
                        {
                            //dont care if it fails
                        }
                    }
                }
                else if (validAddress)
                {
                    // Manual path, reached only when the switch is off and the last completed
                    // geocode succeeded; it sends locationSettings.ManualLocation rather than
                    // geocoding the current text again.
                    errorLabel.IsVisible = false;

                    PopupPage popUp = new PopupPage(false);
                    popUp.setLabelText("Getting HDTV channel info...", true);
                    await PopupNavigation.Instance.PushAsync(popUp);

                    await Task.Delay(TimeSpan.FromSeconds(5));

                    // start api call to titantv
                    TowerDataManager.TowerResponse tt = await App.towerDataManager.SetManualLocationWithResult(locationSettings.ManualLocation, serialNumber);

                    if (tt.isSuccessful)
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAllAsync();
                        }
                        catch
                        {

                        }
                        // Storing the address text rather than "USEGPS" makes the next constructed
                        // view open in manual mode with this address.
                        QuickPointBasePage.titanTVMethod = enteredAddress;

                        UpdateQuickPointSetupPage updateQuickPointSetupPage = new UpdateQuickPointSetupPage();
                        updateQuickPointSetupPage.message = "update";

                        Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(updateQuickPointSetupPage, "UpdateQuickPointSetupPage"); });
                        if (sendUserFailedEvent)
                        {
                            DataRetrieved?.Invoke();
                        }



                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        PopupPage failPopup = new PopupPage(true);
                        if (tt.errorCode.Contains("address/zip"))
                        {
                            failPopup.SetLabels("There was an issue getting TV information.", tt.errorCode, false);
                        }
                        else
                        {
                            failPopup.SetLabels("There was an issue getting TV information. Please check your internet connection and try again.", tt.errorCode, false);
                        }

                        await PopupNavigation.Instance.PushAsync(failPopup);

                        try
                        {

                            ErrorData ed = new ErrorData();
                            ed.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Error with titan data, " + tt.errorCode;
                            await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(ed), serialNumber));

                        }
                        catch
                        {
                            //dont care if it fails
                        }

                    }
                    //end api call to titantv

                }
                else
                {
                    // Neither GPS nor a valid address: only the error label is shown and no
                    // request is made.
                    errorLabel.IsVisible = true;
                }

                // Reached on every path, after any request and popups have completed, including
                // the invalid-address path.
                base.Save();

                // Taps made while the request was running were ignored, because the guard is
                // released only one second after everything above has finished.
                Device.StartTimer(TimeSpan.FromSeconds( 1 ), ClickButtonAgain);
            }
        }
    }
}
