using System;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// Holds the selected Traveler for the registration page and reports when its Bluetooth setup
    /// has finished.
    /// </summary>
    public class TravRegistrationViewModel
    {
        public event SetupComplete OnSetupComplete;

        public Traveler traveler;

        /// <summary>
        /// Stays true once the device has finished setup, so a page that subscribes late can still
        /// read it.
        /// </summary>
        public bool setupCompleted { get; private set; }

        public TravRegistrationViewModel()
        {
            // For any other device the traveler field stays null and no setup is awaited.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.Traveler)
            {
                return;
            }

            traveler = (Traveler)App.deviceManager.selectedDalvotraDevice;

            // The device keeps one setup handler; if setup has already finished it runs at once.
            traveler.OnSetupCompleted(Traveler_OnSetupCompleted);
        }

        private bool Traveler_OnSetupCompleted()
        {
            System.Console.WriteLine("Setup complete recieved at ViewModel");
            setupCompleted = true;
            OnSetupComplete?.Invoke();
            return true;
        }
    }
}
