// Stand-in for the Plugin.Geolocator package (not served): only the members Dalvotra calls.
// The phone's position is the setting DALVOTRA_GPS = "latitude,longitude" (decimal degrees,
// e.g. "52.37,4.89"), read on every call. Without it (or unreadable) there is no fix: null.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        Task<Position> GetPositionAsync(TimeSpan timeout);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new SettingGeolocator();
    }

    internal sealed class SettingGeolocator : IGeolocator
    {
        public Task<Position> GetPositionAsync(TimeSpan timeout) => Task.FromResult(ReadSetting());

        private static Position ReadSetting()
        {
            string setting = Environment.GetEnvironmentVariable("DALVOTRA_GPS");
            if (string.IsNullOrWhiteSpace(setting))
                return null;
            string[] parts = setting.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
                || latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
                return null;
            return new Position { Latitude = latitude, Longitude = longitude };
        }
    }
}
