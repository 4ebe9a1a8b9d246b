using System;
using System.Collections.Generic;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Runs the Traveler Wi-Fi scan and sends the chosen network to the device. Scan results and
    /// connection progress are passed to the view.
    /// </summary>
    public class TravWifiSetupViewModel
    {
        public event SSIDScanCompleted OnSSIDScanCompleted;
        public event ConnectionStatusUpdated connectionStatusUpdated;

        public Traveler traveler;

        /// <summary>
        /// Set by the view before SetSSID and SetPassword are called.
        /// </summary>
        public string SSIDChosen { get; set; }
        public string networkPassword { get; set; }
        public SecurityType security { get; set; }

        public TravWifiSetupViewModel()
        {
            // For any other device the traveler field stays null, and the command methods must not
            // be called.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            // OnScanCompleted is static on Traveler. Neither handler is removed here, so they stay
            // attached for the life of the app and the device object.
            Traveler.OnScanCompleted += Traveler_OnScanCompleted;
            traveler.OnNetworkStatusUpdated += Traveler_OnNetworkStatusUpdated;
        }

        /// <summary>
        /// The device reports the results through OnScanCompleted, at the latest when its
        /// 30-second scan timeout fires.
        /// </summary>
        public void StartWifiScan()
        {
            traveler.StartWiFiScan();
        }

        public void SetSSID()
        {
            traveler.SetSSID(SSIDChosen);
        }

        /// <summary>
        /// The security type goes with the password. The device then reports its connection
        /// progress through OnNetworkStatusUpdated.
        /// </summary>
        public void SetPassword()
        {
            traveler.SetNetworkPassword(networkPassword, security);
        }

        private void Traveler_OnScanCompleted(List<WiFiScanRecord> ssidList)
        {
            System.Console.WriteLine("Scan results recieved at ViewModel");
            OnSSIDScanCompleted?.Invoke(ssidList);
        }

        private void Traveler_OnNetworkStatusUpdated(NetworkStatus status)
        {
            System.Console.WriteLine("Network status recieved at ViewModel");
            connectionStatusUpdated?.Invoke(status);
        }
    }
}
