// Stand-in for the Xamarin.Forms.Maps package (not served): only the members Dalvotra calls.
using System;

namespace Xamarin.Forms.Maps
{
    // A region of the map: a centre and its height and width in degrees.
    public sealed class MapSpan
    {
        // Metres in one degree of a great circle (mean earth radius 6371 km).
        const double MetersPerDegree = 6371000 * Math.PI / 180;

        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // The largest circle around the centre that fits in the region.
        public Distance Radius
        {
            get
            {
                double height = LatitudeDegrees * MetersPerDegree;
                double width = LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromMeters(Math.Min(height, width) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180);
            double longitudeDegrees = cos > 1e-9 ? latitudeDegrees / cos : 360;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
