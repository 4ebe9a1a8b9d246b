/*
 * Forwards boost commands and status queries to the selected SmartWave. A static boost-status
 * event updates a text copy of the current state.
 */
using System;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;

namespace Dalvotra.ViewModels
{
    public class BoostViewModel
    {
        SmartWave smartWave;
        /// <summary>
        /// Holds "N/A" until the first status event, then "True" or "False" from bool.ToString().
        /// </summary>
        public string boostEnabled = "N/A";

        public BoostViewModel()
        {
            if(App.deviceManager.selectedDalvotraDevice.Type == DalvotraDevice.SmartWave)
            {
                smartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                SmartWave.UpdatedBoostStatus += UpdatedBoostStatus;
            }

        }

        public bool GoGetBoostStatus()
        {
            return smartWave.GetBoostFeature();
        }

        public void GoGetStatus()
        {
            smartWave.GetStatus();
        }

        public void UpdatedBoostStatus(bool isBoostEnabled)
        {
            Console.WriteLine($"New Boost Status {isBoostEnabled}");
            boostEnabled = isBoostEnabled.ToString();
        }

        public void enableBoost()
        {
            smartWave.EnableBoost();
        }

        public void disableBoost()
        {
            smartWave.DisableBoost();
        }
    }
}
