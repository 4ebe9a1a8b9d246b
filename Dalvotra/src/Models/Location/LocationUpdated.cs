/*
 * Callback type that carries a new Xamarin.Essentials Location.
 */
namespace Dalvotra.Models.Location
{
    public delegate void LocationUpdated(Xamarin.Essentials.Location location);
}
