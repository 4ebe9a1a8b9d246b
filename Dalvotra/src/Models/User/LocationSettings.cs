/*
 * Location options struct; ManualLocation is a class reference and defaults to null.
 */
using Xamarin.Essentials;

namespace Dalvotra.Models.User
{
    public struct LocationSettings
    {
        public bool UseGPS;
        public Xamarin.Essentials.Location ManualLocation;
    }
}
