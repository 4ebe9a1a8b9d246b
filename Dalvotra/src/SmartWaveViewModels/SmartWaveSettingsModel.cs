/*
 * Defines a settings model with an empty constructor and a location update method that performs no
 * work.
 */
using Dalvotra.Models.User;
using Dalvotra.Models.Dalvotra.WDAL;
using Xamarin.Forms;



namespace Dalvotra.SmartWaveViewModels
{
    public class SmartWaveSettingsModel
    {
        public SmartWaveSettingsModel()
        {
        }

        internal void UpdateLocationSettings(LocationSettings locationSettings)
        {
        }
    }
}
