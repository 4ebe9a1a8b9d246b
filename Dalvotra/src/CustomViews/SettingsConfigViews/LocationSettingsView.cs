/*
 * Provides a location settings panel with a GPS switch and a manual location entry that is
 * geocoded as the user types. Edits go into a private LocationSettings copy, seeded with the
 * manual location from the UserSettings singleton. The copy reaches the view model only when Save
 * runs, and Save also reads the switch at that point. Cancel defers to the base class and passes
 * nothing to the view model.
 */
using System;
using System.Linq;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    //https://docs.microsoft.com/en-us/xamarin/xamarin-forms/design-guide/entry
    public class LocationSettingsView : Savable
    {
        /// <summary>
        /// Working copy of the settings. ManualLocation changes on each successful geocode, while
        /// UseGPS is set only in Save.
        /// </summary>
        LocationSettings locationSettings;
        SettingsViewModel viewModel;
        Entry locationTextBox;
        SizableFontLabel suggestedLocation;
        Switch gpsSwitch;

        /// <summary>
        /// Copies the switch state into the working copy and hands the copy to the view model
        /// before the base save runs.
        /// </summary>
        public override void Save()
        {
            locationSettings.UseGPS = gpsSwitch.IsToggled;
            viewModel.UpdateLocationSettings(locationSettings);
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        public LocationSettingsView(SettingsViewModel settingsViewModel)
        {
            viewModel = settingsViewModel;

            //Start from the current manual location
            locationSettings = new LocationSettings();
            locationSettings.ManualLocation = UserSettings.GetInstance().locationSettings.ManualLocation;

        

            double width = this.Width;

            // Background color
            BackgroundColor = Color.White;

            var useGPSLabel = new SizableFontLabel() { Text = "Use GPS" };

            // Switch
            gpsSwitch = new Switch() ;

            var enterLocationLabel = new SizableFontLabel() { Text = "Manual Location" };
            suggestedLocation = new SizableFontLabel() { Text = "test " };
            locationTextBox = new Entry { Placeholder = "Enter zip or Address" };
           

            // The entry is prefilled only when a manual location is stored; otherwise the
            // placeholder shows.
            if (UserSettings.GetInstance().locationSettings.ManualLocation != null)
            {
                // Shown as "latitude, longitude", the usual order, so editing this
                // text sends that string to the geocoder.
                string viewDetails = $"{UserSettings.GetInstance().locationSettings.ManualLocation.Latitude}, {UserSettings.GetInstance().locationSettings.ManualLocation.Longitude}";
                locationTextBox.Text = viewDetails;
            }
           

            gpsSwitch.IsToggled = UserSettings.GetInstance().locationSettings.UseGPS;
            // Subscribed after the text is prefilled, so the stored coordinates are not geocoded
            // when the view opens.
            locationTextBox.TextChanged += LocationTextBox_TextChanged;
            enterLocationLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            useGPSLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            gpsSwitch.VerticalOptions = LayoutOptions.CenterAndExpand;
            gpsSwitch.HorizontalOptions = LayoutOptions.End;

          
      
            // With AbsoluteLayoutFlags.All, each rectangle's x, y, width and height are fractions
            // of the layout. So the switch at x = 1 with width .5 fills the right half, and the
            // entry spans the full width starting 48% down.
            var layout = new AbsoluteLayout
            {
                Children =
                {
                    {useGPSLabel, new Rectangle(0, 0, .5, .33), AbsoluteLayoutFlags.All },
                    {gpsSwitch,new Rectangle(1, 0, .5, .33), AbsoluteLayoutFlags.All },

                    {enterLocationLabel,new Rectangle(0, .33, .5, .15), AbsoluteLayoutFlags.All },
                    {locationTextBox,new Rectangle(0, .48, 1, .15),AbsoluteLayoutFlags.All },
                }
            };

            // Build the page.
            Content = layout;


        }
        /// <summary>
        /// Geocodes each new text value. A match turns the text green and becomes the pending
        /// manual location; no match, or an error other than an unsupported feature, turns it red.
        /// </summary>
        async void LocationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var location = e.NewTextValue;
           
            try
            {
                var locations = await Geocoding.GetLocationsAsync(location);
                // Drops the result if the text has changed since the lookup began, so a slow
                // lookup for an earlier keystroke can't overwrite a newer one.
                if (locationTextBox.Text != location)
                    return;

                // Only the first candidate is used. A null or empty result counts as no match.
                var returnTest = locations?.FirstOrDefault();
                if (returnTest != null)
                {

                    locationTextBox.TextColor = Color.Green;
                    System.Console.WriteLine($"Latitude: {returnTest.Latitude}, Longitude: {returnTest.Longitude}");
                    locationSettings.ManualLocation = returnTest;
                    System.Console.WriteLine("Location Details " + returnTest.ToString());
                }
                else
                {
                    // A failed lookup keeps the last matched ManualLocation, so Save still stores
                    // that value.
                    locationTextBox.TextColor = Color.Red;
                }
               
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature not supported on device
            }
            catch (Exception ex)
            {
                // Handle exception that may have occurred in geocoding
                locationTextBox.TextColor = Color.Red;
            }
        }
    }
}
