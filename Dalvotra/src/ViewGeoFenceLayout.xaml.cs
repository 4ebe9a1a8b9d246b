/*
 * Builds one row of a geofence list: the name, an Armed or Disarmed label, a switch and a View
 * button, laid out across four grid columns. The constructor prepares a CreateGeofence payload
 * from the supplied attributes and current position. The switch handler sets the payload's
 * enforced flag, sends it through the IGeoFence dependency service, shows progress and result
 * popups, and puts the switch back if the update fails. The View button fetches the geofence
 * through the same service and replaces the supplied tab item's content with a map built from the
 * reply. ButtonClicked and a one-second timer stop repeated taps from starting overlapping
 * fetches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TabView;
using Dalvotra.CustomViews.MapViews;
using Dalvotra.Interfaces;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dalvotra
{
    public class ViewGeoFenceLayout : ContentView
    {
        
        public string imagePath { get; set; }
        /// <summary>
        /// True from a View tap until one second after that fetch and its popups finish; taps made
        /// during that time are ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Constructor for the view geofence layout. This is the layout that contains the data
        /// for the geofence and also a view button.
        /// </summary>
        public ViewGeoFenceLayout(string geofenceName, string geofenceEnforcementID, string geofenceID, Dictionary<string, string> geofenceLookUp, SfTabItem view, GeoFenceInformation geoFence, bool hasCurrentLocation, Position currentPosition, string RegistrationID)
        {
            imagePath = "Dalvotra.images.";
            ButtonClicked = false;
            
            // Every toggle reuses this payload, and only enforced changes between requests. The
            // radius and unit come from the first and second entries of redacted_attributes, so
            // construction throws if fewer than two entries exist.
            var geofence = new CreateGeofence
            {
                originated_from = "app.example",
                geofence_type_id = "1",
                registrations = new string[] { RegistrationID },
                nickname = geofenceName,
                radius = geoFence.redacted_attributes[0].pivot.value,
                unit_of_measure_id = geoFence.redacted_attributes[1].pivot.value
            };

            // Coordinates are set only when a current position exists; without one, the switch
            // handler never sends the payload.
            if (hasCurrentLocation)
            {
                // InvariantCulture keeps a dot as the decimal separator, so 51.5 is sent as "51.5"
                // even where the device culture would write "51,5".
                geofence.coordinates = new string[] { currentPosition.Latitude.ToString(CultureInfo.InvariantCulture), currentPosition.Longitude.ToString(CultureInfo.InvariantCulture) };

            }
            
            
            StackLayout mainStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Grid mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            // Star widths are proportional and here add up to 1, so the name gets 35% of the row,
            // the status label 25%, and the switch and button 20% each.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.35, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2, GridUnitType.Star) });



            Label geofenceNameLabel = new Label
            {
                Text = geofenceName,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 0, 0)
            };

            // Starts with the geofence name, but the branch below always replaces it with Armed or
            // Disarmed.
            Label toggleText = new Label
            {
                Text = geofenceName,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(5, 0, 0, 0)
            };

            Switch toggleGeofence = new Switch
            {
                OnColor = DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 0, 15, 0)
            };

            // Only the exact string "true" counts as armed; "True" or any other value shows
            // Disarmed, and a null ID throws. The switch is set before the Toggled handler is
            // attached below, so this initial state sends no request.
            if (geofenceEnforcementID.Equals("true"))
            {
                toggleGeofence.IsToggled = true;
                toggleText.Text = "Armed";
            }
            else
            {
                toggleGeofence.IsToggled = false;
                toggleText.Text = "Disarmed";
            }
            

            Button registerButton = new Button()
            {
                Text = "View",
                FontSize = 9,
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 0)
            };

            // Children.Add(view, column, row) places the four controls in row 0, across columns 0
            // to 3.
            mainGrid.Children.Add(geofenceNameLabel, 0, 0);
            mainGrid.Children.Add(toggleText, 1, 0);
            mainGrid.Children.Add(toggleGeofence, 2, 0);
            mainGrid.Children.Add(registerButton, 3, 0);

            // Resetting IsToggled after a failed update raises this handler again with the
            // opposite value; that nested call is ignored so no request is sent for it.
            bool resettingToggle = false;
            // Runs on every change of the switch, including changes made in code. Without a
            // current location it only shows a notice: the switch keeps its new position and the
            // label text stays as it was.
            toggleGeofence.Toggled += async (s, e) =>
            {
                if (resettingToggle)
                    return;
                if (hasCurrentLocation)
                {
                    

                    // e.Value is the new switch state, so true means the user asked to arm.
                    if (e.Value)
                    {
                        // A progress popup stays on screen while the request runs, and it is
                        // popped before the result popup is pushed.
                        PopupPage popUpPage = new PopupPage(false);
                        popUpPage.setLabelText("Arming " + geofenceName + "...", true);

                        await PopupNavigation.Instance.PushAsync(popUpPage);

                        // Each branch sets enforced itself before sending, because the payload is
                        // shared across toggles.
                        geofence.enforced = "1";

                        // Task.Run moves the service call off the UI thread, and the await resumes
                        // here with its reply.
                        string message = await Task.Run(() => DependencyService.Get<IGeoFence>().UpdateGeofence(geofence, geofenceID));

                        
                        // Only the exact reply "created" counts as success, and any other non-null
                        // reply takes the failure path. A null reply throws at Equals.
                        if (message.Equals("created"))
                        {
                            try
                            {
                                // Any exception from PopAsync is swallowed, so the result popup is
                                // still shown.
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }

                            popUpPage = new PopupPage(true);
                            popUpPage.setLabelText(geofenceName + " is now armed.");

                            await PopupNavigation.Instance.PushAsync(popUpPage);

                            // The label changes only after a confirmed success.
                            toggleText.Text = "Armed";

                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }

                            popUpPage = new PopupPage(true);
                            popUpPage.setLabelText("There was an issue arming the geofence. Please try again later.");

                            await PopupNavigation.Instance.PushAsync(popUpPage);

                            // The flag is set and cleared tightly around the assignment because
                            // the nested Toggled call runs inside it, before the assignment
                            // returns.
                            resettingToggle = true;
                            toggleGeofence.IsToggled = false;
                            resettingToggle = false;

                        }


                    }
                    else
                    {
                        // Mirrors the arm branch: it sends enforced "0", shows Disarmed on success
                        // and turns the switch back on when the update fails.
                        PopupPage popUpPage = new PopupPage(false);
                        popUpPage.setLabelText("Disarming " + geofenceName + "...", true);

                        await PopupNavigation.Instance.PushAsync(popUpPage);

                        geofence.enforced = "0";
                        string message = await Task.Run(() => DependencyService.Get<IGeoFence>().UpdateGeofence(geofence, geofenceID));
                        if (message.Equals("created"))
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }

                            popUpPage = new PopupPage(true);
                            popUpPage.setLabelText(geofenceName + " is now disarmed.");

                            await PopupNavigation.Instance.PushAsync(popUpPage);

                            toggleText.Text = "Disarmed";

                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }

                            popUpPage = new PopupPage(true);
                            popUpPage.setLabelText("There was an issue disarming the geofence. Please try again later.");

                            await PopupNavigation.Instance.PushAsync(popUpPage);

                            resettingToggle = true;
                            toggleGeofence.IsToggled = true;
                            resettingToggle = false;

                        }
                    }
                }
                else
                {
                    PopupPage popUpPage = new PopupPage(true);
                    popUpPage.setLabelText("No current location for this device is detected. There must be a current location to arm or disarm the geofence.");

                    await PopupNavigation.Instance.PushAsync(popUpPage);

                }
                
            };

            // The guard drops taps while a fetch is running and for one second after it.
            registerButton.Clicked += async (s, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    // The tab's current content is hidden while loading and made visible again in
                    // both outcomes.
                    view.Content.IsVisible = false;
                    PopupPage popUpPage = new PopupPage(false);
                    popUpPage.setLabelText("Getting information for " + geofenceName + "...", true);

                    await PopupNavigation.Instance.PushAsync(popUpPage, true);

                    var geofenceInformation = await Task.Run(() => DependencyService.Get<IGeoFence>().GetGeoFence(geofenceID));
                    // A reply with a null id is treated as a failed fetch.
                    if (geofenceInformation.id != null)
                    {

                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }

                        // Both values start at zero and TryParse leaves zero on failure, so a
                        // coordinate such as "abc" becomes 0.0. This TryParse overload parses with
                        // the device's current culture.
                        var latitude = 0.0;
                        var longitude = 0.0;

                        // Only the first coordinate pair is read, so an empty coordinates list
                        // throws here.
                        double.TryParse(geofenceInformation.coordinates[0].latitude, out latitude);
                        double.TryParse(geofenceInformation.coordinates[0].longitude, out longitude);

                        var radius = 0.0;

                        // attributes[0] supplies the radius and attributes[1] a key for
                        // geofenceLookUp; a key that is missing from the dictionary throws
                        // KeyNotFoundException.
                        double.TryParse(geofenceInformation.attributes[0].pivot.value, out radius);
                        var position = new Position(latitude, longitude);
                        var unitType = geofenceLookUp[geofenceInformation.attributes[1].pivot.value];

                        // The map view receives the centre, the parsed radius and the unit value
                        // found in the lookup.
                        GeofenceMapView mapView = new GeofenceMapView(position, radius, unitType)
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };

                        view.Content.IsVisible = true;

                        // The map replaces whatever content the tab item showed before.
                        view.Content = mapView;
                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }

                        view.Content.IsVisible = true;

                        popUpPage = new PopupPage(true);
                        popUpPage.setLabelText("There was an issue getting the information for " + geofenceName + ". Please try again.");

                        await PopupNavigation.Instance.PushAsync(popUpPage);

                    }
                    // Returning false makes this timer fire only once, so ButtonClicked resets one
                    // second after the fetch and its popups finish.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });

                    geofenceInformation = null;
                }

            };
            
            // Only the grid becomes this view's content.
            this.Content = mainGrid;
        }
    }
}
