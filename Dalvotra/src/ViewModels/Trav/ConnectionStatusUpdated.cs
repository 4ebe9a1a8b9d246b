/*
 * Callback that passes a Traveler NetworkStatus value to view-model handlers.
 */
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public delegate void ConnectionStatusUpdated(NetworkStatus networkStatus);
}
