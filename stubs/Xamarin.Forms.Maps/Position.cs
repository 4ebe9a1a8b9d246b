// Stand-in for the Xamarin.Forms.Maps package (not served): only the members Dalvotra calls.
namespace Xamarin.Forms.Maps
{
    // A point on the earth in degrees; equal when both coordinates are equal.
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) =>
            obj is Position other && Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }
}
