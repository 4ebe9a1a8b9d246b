// Stand-in for the Xamarin.Essentials package (the served build throws off-device): only the members Dalvotra calls.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        const double EarthRadiusKilometers = 6371.0;
        const double KilometersPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Great-circle (haversine) distance between two locations.
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            double dLat = ToRadians(locationEnd.Latitude - locationStart.Latitude);
            double dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(locationEnd.Latitude)) *
                       Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double kilometers = EarthRadiusKilometers * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? kilometers / KilometersPerMile : kilometers;
        }

        /// <summary>
        /// Only latitude and longitude are written here, in the invariant culture; the
        /// Xamarin.Essentials Location also writes altitude, accuracy, speed, course and timestamp.
        /// </summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }
}
