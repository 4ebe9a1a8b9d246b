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
            var parts = (Environment.GetEnvironmentVariable("DALVOTRA_GPS") ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                return Task.FromResult(new Location(latitude, longitude));
            return Task.FromResult<Location>(null);
        }
    }

    public static class Geocoding
    {
        // No geocoding service can be reached from here: no address resolves.
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
            Task.FromResult<IEnumerable<Location>>(new List<Location>());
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
