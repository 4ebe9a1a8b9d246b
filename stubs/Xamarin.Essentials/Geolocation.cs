// Stand-in for the Xamarin.Essentials package (the served build throws off-device): only the members Dalvotra calls.
// GPS is a device: its fix is DALVOTRA_GPS as "latitude,longitude" (invariant culture); unset or unreadable, no fix.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }
        public TimeSpan Timeout { get; }
    }

    public static class Geolocation
    {
        // The GPS fix, or null when there is none.
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            return Task.FromResult(Geocoding.Parse(Environment.GetEnvironmentVariable("DALVOTRA_GPS")));
        }
    }

    public static class Geocoding
    {
        // No geocoding service can be reached from here: an address written as a position, "latitude,longitude"
        // (invariant culture, within range), resolves to that position, as a phone's geocoder does; nothing else
        // resolves.
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var found = new List<Location>();
            var location = Parse(address);
            if (location != null)
                found.Add(location);
            return Task.FromResult<IEnumerable<Location>>(found);
        }

        internal static Location Parse(string text)
        {
            var parts = (text ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                && Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180)
                return new Location(latitude, longitude);
            return null;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }
}
