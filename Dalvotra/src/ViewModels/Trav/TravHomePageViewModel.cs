using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Passes Traveler status, angle, IDU status, network and update notices to the home page and
    /// forwards its power, search, stow and disconnect commands.
    /// </summary>
    public class TravHomePageViewModel
    {
        public event SendStatusToView OnSendStatusToView;
        public event SendAnglesToView OnSendAnglesToView;
        public event SendIDUStatusToView OnSendIDUStatusToView;
        public event SendNetworkStatus OnSendNetworkStatus;
        public event SendIDUUpdate OnSendIDUUpdate;

        public Traveler traveler;

        public TravHomePageViewModel()
        {
            // For any other device the traveler field stays null, and the other methods must not
            // be called.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;
        }

        /// <summary>
        /// Attaches the device handlers. Each Setup must be paired with a Teardown, or the
        /// handlers are attached twice.
        /// </summary>
        public void Setup()
        {
            traveler.OnUpdateStatus += Traveler_OnUpdateStatus;
            traveler.OnUpdateCurrentAngles += Traveler_OnUpdateCurrentAngles;
            traveler.OnUpdateIDUStatus += Traveler_OnUpdateIDUStatus;
            traveler.OnUpdateNetworkStatus += Traveler_OnUpdateNetworkStatus;
            traveler.OnIDUUpdateAvailable += Traveler_OnIDUUpdateAvailable;
        }

        public void Teardown()
        {
            traveler.OnUpdateStatus -= Traveler_OnUpdateStatus;
            traveler.OnUpdateCurrentAngles -= Traveler_OnUpdateCurrentAngles;
            traveler.OnUpdateIDUStatus -= Traveler_OnUpdateIDUStatus;
            traveler.OnUpdateNetworkStatus -= Traveler_OnUpdateNetworkStatus;
            traveler.OnIDUUpdateAvailable -= Traveler_OnIDUUpdateAvailable;
        }

        public void Disconnect()
        {
            traveler.Disconnect();
        }

        public void ChangeIDUPowerMode(PowerModes powerMode)
        {
            traveler.SetIDUPowerModes(powerMode);
        }

        /// <summary>
        /// A null location sends no coordinates. The search type is not read by the device, so 0
        /// is passed.
        /// </summary>
        public void StartSearch(SatelliteConfig satelliteConfig, Xamarin.Essentials.Location location, bool lastKnownLocation)
        {
            traveler.StartSearch(0, satelliteConfig, location, lastKnownLocation);
        }

        public void StartStow()
        {
            traveler.StartStow();
        }

        private void Traveler_OnUpdateStatus(DisplayStatus status)
        {
            System.Console.WriteLine("Status recieved at ViewModel");
            OnSendStatusToView?.Invoke(status);
        }

        private void Traveler_OnUpdateCurrentAngles(CurrentAngles currentAngles)
        {
            System.Console.WriteLine("Angles recieved at ViewModel");
            OnSendAnglesToView?.Invoke(currentAngles);
        }

        private void Traveler_OnUpdateIDUStatus(string iduStatus)
        {
            System.Console.WriteLine("IDU Status recieved at ViewModel");
            OnSendIDUStatusToView?.Invoke(iduStatus);
        }

        private void Traveler_OnUpdateNetworkStatus(Traveler.NetworkState state, string ssid)
        {
            OnSendNetworkStatus?.Invoke(state, ssid);
        }

        private void Traveler_OnIDUUpdateAvailable(bool updateAvailable)
        {
            OnSendIDUUpdate?.Invoke(updateAvailable);
        }
    }
}
