/*
 * Applies edits from the settings screens to the UserSettings singleton and, for the preamp and
 * energy groups, to a connected SLMPro. Each Update method stores the given object in the
 * singleton and then raises onSave. The preamp method turns the chosen filter and amp options into
 * device filter, bypass and amp commands. The energy method sends the sleep time and the external
 * voltage and power commands. When the selected device is not an SLMPro, the values are still
 * stored but no device command is sent.
 */
using System;
using Dalvotra.Models;
using Dalvotra.Models.User;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Models.Dalvotra.WDAL;

namespace Dalvotra.ViewModels
{
    public class SettingsViewModel
    {
        public event OnSave onSave;
        SLMPro slmPro;

        public SettingsViewModel()
        {
            // slmPro is only set for an SLMPro, so the preamp and energy updates skip device calls
            // for any other device type.
            if (App.deviceManager.selectedDalvotraDevice.Type == Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
            {
                slmPro = (SLMPro)App.deviceManager.selectedDalvotraDevice;
            }
        }

        public void UpdateLocationSettings(LocationSettings locationSettings)
        {
            Console.WriteLine("Saved Location Settings to VM");
            UserSettings.GetInstance().locationSettings = locationSettings;
            onSave?.Invoke();
        }

        public void UpdateChannelSettings(ChannelSettings channelSettings)
        {
            Console.WriteLine("Saved Channel Settings to VM");
            UserSettings.GetInstance().channelSettings = channelSettings;
            onSave?.Invoke();
        }

        public void UpdateUnitSettings(UnitSettings unitSettings)
        {
            Console.WriteLine("Saved Unit Settings to VM");
            UserSettings.GetInstance().unitSettings = unitSettings;
            onSave?.Invoke();
        }
        
        public void UpdatePreampFilterSettings(PreampFilterSettings preampFilterSettings)
        {
            Console.WriteLine("Saved Pre Amp Settings to VM");
            UserSettings.GetInstance().preampFilterSettings = preampFilterSettings;
            
            //save filters
            UserSettings.GetInstance().preampFilterSettings.auxFilter = preampFilterSettings.auxFilter;
            // The null check guards only the switch below; the settings are already stored whether
            // or not a device is present.
            if (slmPro != null)
            switch (preampFilterSettings.auxFilter)
            {
                // Either aux filter turns bypass on, while NO_FILTER turns it off; any other value
                // sends nothing.
                case SLMPro.AuxFilter.FILT_612:
                    slmPro.SetAuxFilter(SLMPro.AuxFilter.FILT_612);
                    slmPro.SetBypassFilter(true);
                    break;
                case SLMPro.AuxFilter.FILT_698:
                    slmPro.SetAuxFilter(SLMPro.AuxFilter.FILT_698);
                    slmPro.SetBypassFilter(true);
                    break;
                case SLMPro.AuxFilter.NO_FILTER:
                    slmPro.SetAuxFilter(SLMPro.AuxFilter.NO_FILTER);
                    slmPro.SetBypassFilter(false);
                    break;
            }

            //save amp settings
            UserSettings.GetInstance().preampFilterSettings.ampOption = preampFilterSettings.ampOption;
            if (slmPro != null)
            switch (preampFilterSettings.ampOption)
            {
                // Each option sends both amp configs: TENdB sends TENdB false and FIFTEENdB true,
                // FIFTEENdB sends the reverse, and PASS_THROUGH sends true for both.
                case SLMPro.AmpOption.TENdB:
                    slmPro.SetAmpConfig(SLMPro.AmpOption.TENdB, false);
                    slmPro.SetAmpConfig(SLMPro.AmpOption.FIFTEENdB, true);
                    break;
                case SLMPro.AmpOption.FIFTEENdB:
                    slmPro.SetAmpConfig(SLMPro.AmpOption.FIFTEENdB, false);
                    slmPro.SetAmpConfig(SLMPro.AmpOption.TENdB, true);
                    break;
                case SLMPro.AmpOption.PASS_THROUGH:
                    slmPro.SetAmpConfig(SLMPro.AmpOption.FIFTEENdB, true);
                    slmPro.SetAmpConfig(SLMPro.AmpOption.TENdB, true);
                    break;
            }

            UserSettings.GetInstance().preampFilterSettings.UseFilters = preampFilterSettings.UseFilters;
            onSave?.Invoke();
        }

        public void UpdateEnergySettings (EnergySettings energySettings)
        {
            Console.WriteLine("Saved Energy Settings to VM");         
            UserSettings.GetInstance().energySettings = energySettings;
            var updatedAutoconnect = energySettings.AutoConnectDevice;
            var updatedpowerindi = energySettings.PowerLevelIndicator;
            var updatedrepbatwarn = energySettings.RepBattWarning;

            //save sleep settings
            slmPro?.SetSleepTime(energySettings.sleepOption);
            UserSettings.GetInstance().energySettings.sleepOption = energySettings.sleepOption;

            //save voltage settings
            switch (energySettings.voltageOption)
            {
                case SLMPro.VoltageOption.FIVE:
                    slmPro?.SetExternalVoltage(SLMPro.VoltageOption.FIVE);
                    UserSettings.GetInstance().energySettings.voltageOption = SLMPro.VoltageOption.FIVE;
                    slmPro?.SetExternalPower(true);
                    UserSettings.GetInstance().energySettings.PowerExternalAntenna = true;
                    break;
                case SLMPro.VoltageOption.TWELVE:
                    slmPro?.SetExternalVoltage(SLMPro.VoltageOption.TWELVE);
                    UserSettings.GetInstance().energySettings.voltageOption = SLMPro.VoltageOption.TWELVE;
                    slmPro?.SetExternalPower(true);
                    UserSettings.GetInstance().energySettings.PowerExternalAntenna = true;
                    break;
                case SLMPro.VoltageOption.OFF:
                    slmPro?.SetExternalPower(false);
                    UserSettings.GetInstance().energySettings.PowerExternalAntenna = false;
                    break;
            }
            // Raised after all device commands have been issued, so listeners see the updated
            // singleton.
            onSave?.Invoke();
        }

    }
}
