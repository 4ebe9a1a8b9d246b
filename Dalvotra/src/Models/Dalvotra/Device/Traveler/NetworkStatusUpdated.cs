/*
 * Callback that delivers one NetworkStatus value to each subscribed handler.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void NetworkStatusUpdated(NetworkStatus status);
}
