/*
 * Carries a Traveler network state and its SSID, which TravHomePageViewModel forwards from the
 * device to the home page.
 */
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    public delegate void SendNetworkStatus(Traveler.NetworkState state, string ssid);
}
