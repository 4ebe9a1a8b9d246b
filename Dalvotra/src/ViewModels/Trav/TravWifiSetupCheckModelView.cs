/*
 * Relays each network-state report, with its SSID, from the selected Traveler to subscribers of
 * OnSendNetworkStatus. The device handler is attached once in the constructor and never removed
 * here.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Passes the Traveler's network state reports to the Wi-Fi check page.
    /// </summary>
    public class TravWifiSetupCheckModelView
    {
        public event SendNetworkStatus OnSendNetworkStatus;

        public Traveler traveler;

        public TravWifiSetupCheckModelView()
        {
            // traveler stays null for other device types, so OnSendNetworkStatus never fires.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            traveler.OnUpdateNetworkStatus += Traveler_OnUpdateNetworkStatus;
        }

        private void Traveler_OnUpdateNetworkStatus(Traveler.NetworkState state, string ssid)
        {
            System.Console.WriteLine("Network Status recieved at ViewModel");
            // A report arriving before any page subscribes is lost.
            OnSendNetworkStatus?.Invoke(state, ssid);
        }
    }
}
