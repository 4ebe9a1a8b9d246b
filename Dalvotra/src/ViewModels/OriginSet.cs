/*
 * Callback that passes a Xamarin.Essentials Location named origin to handlers.
 */
using Xamarin.Essentials;

namespace Dalvotra.ViewModels
{
    public delegate void OriginSet(Location origin);
}
