/*
 * Callback that pairs a Traveler.NetworkState with an ssid string for handlers.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void UpdateNetworkStatus(Traveler.NetworkState state, string ssid);
}
