// Stand-in for the Xamarin.Forms.Maps package (not served): only the members Dalvotra calls.
namespace Xamarin.Forms.Maps
{
    // A length, kept in metres.
    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }
}
