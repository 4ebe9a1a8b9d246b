using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Forwards the Traveler settings page's provider, motor and search commands to the device.
    /// </summary>
    public class TravSettingsPageViewModel
    {
        public Traveler traveler;

        public TravSettingsPageViewModel()
        {
            // For any other device the traveler field stays null, and the command methods must not
            // be called.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;
        }

        /// <summary>
        /// Sends the provider (antenna type or manual satellite) to the device.
        /// </summary>
        public void SetSearchMode(Provider provider)
        {
            this.traveler.UpdateProvider(provider);
        }

        /// <summary>
        /// The movement, motor and degrees values are passed to the device unchanged.
        /// </summary>
        public void MoveMotor(MotorMovement movement, Motor motor, double degrees)
        {
            this.traveler.moveMotorCommand(movement, motor, degrees);
        }

        /// <summary>
        /// A null location sends no coordinates. The search type is not read by the device, so 0
        /// is passed.
        /// </summary>
        public void StartSearch(SatelliteConfig satelliteConfig, Xamarin.Essentials.Location location, bool lastKnownLocation, bool orbitalsOnly)
        {
            this.traveler.StartSearch(0, satelliteConfig, location, lastKnownLocation, orbitalsOnly);
        }
    }
}
