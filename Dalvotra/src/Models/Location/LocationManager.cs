using System;
using System.Threading.Tasks;
using Dalvotra;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using System.Threading;

namespace Dalvotra.Models.Location
{
    /// Location Manager manages the getting/updating of the Location Data
    /// for the App
    public class LocationManager
    {
        /// variable of type Locatio to track the last known location.
        public Xamarin.Essentials.Location lastKnownLocation;

        /// Raised when a new location has been found
        public event LocationUpdated OnLocationUpdated;

        /// Constructor
        public LocationManager() {

        }

        // Start monitoring of the location
        public void StartMonitoringLocation() {
            // The returned task is not awaited, so this returns before the location is known and
            // any exception stays inside GetCurrentLocation's own catch.
            GetCurrentLocation();
        }

        /// Refresh the location to get the latest updated locationi
        /// - use this to navigation to back to this page
        public void Refresh() {
            Console.WriteLine("Get location");
            Console.WriteLine("DEBUG MAPS: REFRESH DATA LOCATION MANAGER");
            // Not awaited, so callers cannot tell when the refresh has finished.
            GetCurrentLocation();
        }


        /// Get the currentLocation
        public async Task GetCurrentLocation() {
            // Steps 1 to 4 run in order; a failure anywhere is only logged, so callers never see
            // an exception from this method.
            try {
                // 1. Check the permission status
                var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                // Check if the permission status is not granted
                if (statusCamera != PermissionStatus.Granted) {
                    // Request the camera permission
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                    // Check the results in poermission status
                    if (results.ContainsKey(Permission.Camera)) {
                    }
                }
                // Wait 4 seconds for the permission without blocking the thread
                await Task.Delay(4000);

                // 2. Get the PermissionStatus of Location Permission
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

                // Check the PermissionStatus
                if (status != PermissionStatus.Granted) {
                    /// Display Message about Location Requesting
                    Console.WriteLine("Requesting for location permission...");
                    // Request Permision for the location
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.LocationWhenInUse, Permission.LocationAlways });
                    /// Get the Permission Status of location
                    if (results.TryGetValue(Permission.LocationWhenInUse, out var permissionStatus)) {
                        /// Assign the Permisson Status
                        status = permissionStatus;
                    }
                }

                /// Wait 4 seconds for location permission without blocking the thread
                await Task.Delay(4000);

                // 3. Get the status of the status
				status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

				// Check the PermissionStatus
				if (status != PermissionStatus.Granted) {
                    // Second request round, for when the first round's result is still not Granted
                    // after the wait.
                    Console.WriteLine("Requesting for location permission...");
                    // Request the location if status at 2 is not enabled.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(
                        new[] { Permission.LocationWhenInUse, Permission.LocationAlways });
                    // Get the try value if status is enabled
                    if (results.TryGetValue(Permission.LocationWhenInUse, out var permissionStatus)) {
                        // assign thre values in status
                        status = permissionStatus;
                    }
                }

                // 4. Check the PermissionStatus if the permission is granted 
                Console.WriteLine($"Location Permission : {status}");
                // Without Granted location permission the method returns quietly: no event is
                // raised and lastKnownLocation is left as it was.
                if (status != PermissionStatus.Granted) {
                    // Return or Stop the permission here
                    return;
                }


                // Waits at most 5 seconds for a fix at default accuracy.
                Xamarin.Essentials.Location loc = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(5)));

                /// Display Message if location is null
                if (loc == null) {
                    Console.WriteLine($"Location was null");
                    // Retries by recursion with no limit, so a device that keeps returning null
                    // goes through the permission checks and both 4 second waits on every
                    // attempt.
                    await GetCurrentLocation();
                    return;
                }

                /// Display Message or the location the value of the latitude and longitude
                Console.WriteLine($"latitude:{loc.Latitude}, logintude:{loc.Longitude}");

                /// Assign the currentLocation at the Homescreen
                Views.TravHomePage.currentLocation = loc;

                ///  Check the lastKnown Location if its not null
                if (lastKnownLocation != null) {
                    // Compare the location if its above 1
                    if (Xamarin.Essentials.Location.CalculateDistance(lastKnownLocation, loc, DistanceUnits.Miles) > 1) {
                        // Only moves of more than one mile raise the event, and lastKnownLocation
                        // stays at the last reported point, so several small moves that add up
                        // past a mile still raise it once. For example, three 0.4 mile steps
                        // report on the third.
                        lastKnownLocation = loc;
                        OnLocationUpdated?.Invoke(loc);
                    }
                } else {
                    // Last Knowmn the current location
                    lastKnownLocation = loc;
                    // Display event once the location is updated
                    OnLocationUpdated?.Invoke(loc);
                }
            } catch (Exception ex) {
                // Display exceptions
                Console.WriteLine($"Location Error: {ex}");
            }
        }

        /// Update the current Location
        public async Task UpdateCurrentLocation() {
            // Same as GetCurrentLocation, but gives callers a task they can await.
            await GetCurrentLocation();
        } 
    }
}
