/*
 * Builds a read-only, grouped summary of the user's current settings. The constructor reads the
 * UserSettings singleton, and in GPS mode the app's last known location. It turns each value into
 * display text and packs name/value pairs into titled SettingGroup collections. It then sets the
 * list of groups as the items source, with SettingsHeaderViewCell for group headers and
 * SettingsViewCell for rows. The text is computed once, here, so later settings changes appear
 * only in a newly constructed view.
 */
using System.Collections.Generic;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.User;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class SPSettingsListView : ListView
    {
        public SPSettingsListView()
        {
            var width = this.Width;

            GroupHeaderTemplate = new DataTemplate(typeof(SettingsHeaderViewCell));
            // Rows are display-only; tapping one does not select it.
            SelectionMode = ListViewSelectionMode.None;
            SeparatorColor = Dalvotra.Utility.DalvotraColors.DalvotraGray();
            RowHeight = 50;
            Margin = new Thickness(0, 0, 0, 20);
            ItemTemplate = new DataTemplate(typeof(SettingsViewCell));
            string locationset = "";
            // GPS mode shows the last known device location; manual mode shows the entered point.
            // Both print longitude first, then latitude.
            if (UserSettings.GetInstance().locationSettings.UseGPS)
            {
                locationset = $"GPS, {App.towerDataManager.locationManager.lastKnownLocation.Longitude} {App.towerDataManager.locationManager.lastKnownLocation.Latitude}";
            }
            else
            {
                locationset = $"Manual Entry, {UserSettings.GetInstance().locationSettings.ManualLocation.Longitude}  {UserSettings.GetInstance().locationSettings.ManualLocation.Latitude}";
            }

            // Each SettingGroup is filled by a collection initializer and then given its
            // HeaderTitle on the next statement.
            SettingGroup SettingsGroup1 = new SettingGroup
            {
                new SettingData{SettingName="Location Acquisition", Setting=locationset}
            };

            SettingsGroup1.HeaderTitle = "Location";


            // OfflineMode true shows "Offline(no tower data)" and false shows "Online"; the scan
            // mode text is fixed.
            SettingGroup SettingsGroup2 = new SettingGroup
            {
                new SettingData{SettingName="Internet Status", Setting= UserSettings.GetInstance().channelSettings.OfflineMode ? "Offline(no tower data)":"Online"},
                new SettingData{SettingName="Scan Mode", Setting= "Quad Cities 2"}
            };

            SettingsGroup2.HeaderTitle = "Channel Scanning";


            SettingGroup SettingsGroup3 = new SettingGroup()
            {
                new SettingData{SettingName="Demodulation", Setting="ATSC"}
            };

            SettingsGroup3.HeaderTitle = "Antenna Settings";


            var ae = UserSettings.GetInstance().energySettings.PowerExternalAntenna;

            // The enum is cast to int, so the option with value 0 shows "5V" and every other value
            // "12V". The OFF check below then overrides either with "Off".
            var volt = (int)UserSettings.GetInstance().energySettings.voltageOption == 0 ? "5V" : "12V";

            if (UserSettings.GetInstance().energySettings.voltageOption == Models.Dalvotra.Device.SLMPro.SLMPro.VoltageOption.OFF)
            {
                volt = "Off";
            }

            var aeU = volt ?? "";

            // Each boolean maps to "On" when true and "Off" otherwise.
            var ad = UserSettings.GetInstance().energySettings.AutoConnectDevice == true ? "On" : "Off";

            var pi = UserSettings.GetInstance().energySettings.PowerLevelIndicator == true ? "On" : "Off";

            var lbw = UserSettings.GetInstance().energySettings.RepBattWarning == true ? "On" : "Off";

            // The last row appends " mins" to the sleep option, so a value of 15 shows "15 mins".
            SettingGroup SettingsGroup4 = new SettingGroup
            {
                new SettingData { SettingName = "Antenna External Power", Setting = aeU },
                new SettingData { SettingName = "Auto Connect Device", Setting = ad },
                new SettingData { SettingName = "Power Level Indicator", Setting = pi },
                new SettingData { SettingName = "Low Battery Warning", Setting  = lbw },
                new SettingData { SettingName = "Sleep When Inactive", Setting = $"{ UserSettings.GetInstance().energySettings.sleepOption} mins"}
            };

            SettingsGroup4.HeaderTitle = "Energy Management";


            string preamp = "";

            // An option not covered by a case leaves preamp empty, and the row shows a blank
            // value.
            switch (UserSettings.GetInstance().preampFilterSettings.ampOption)
            {
                case Models.Dalvotra.Device.SLMPro.SLMPro.AmpOption.TENdB:
                    preamp = "Medium pre-amp gain";
                    break;
                case Models.Dalvotra.Device.SLMPro.SLMPro.AmpOption.FIFTEENdB:
                    preamp = "High pre-amp gain";
                    break;
                case Models.Dalvotra.Device.SLMPro.SLMPro.AmpOption.PASS_THROUGH:
                    preamp = "Pass Through";
                    break;
            }

            string lte = "";
            // As with the preamp, an unmatched filter option leaves the text empty.
            switch (UserSettings.GetInstance().preampFilterSettings.auxFilter)
            {
                case Models.Dalvotra.Device.SLMPro.SLMPro.AuxFilter.FILT_612:
                    lte = "612 MHz LTE Filter";
                    break;
                case Models.Dalvotra.Device.SLMPro.SLMPro.AuxFilter.FILT_698:
                    lte = "698 MHz LTE Filter";
                    break;
                case Models.Dalvotra.Device.SLMPro.SLMPro.AuxFilter.NO_FILTER:
                    lte = "No LTE filter";
                    break;
            }

            SettingGroup SettingsGroup5 = new SettingGroup{
                new SettingData{SettingName="Preamplifier", Setting=preamp},
                new SettingData{SettingName="LTE Filtering", Setting=lte}
            };

            SettingsGroup5.HeaderTitle = "Filters";


            // These rows are fixed text and read no setting.
            SettingGroup SettingsGroup6 = new SettingGroup
            {
                new SettingData{SettingName="Start/Stop", Setting="200 - 800"},
                new SettingData{SettingName="Resolution", Setting="2"},
                new SettingData{SettingName="Delay", Setting="100"},
            };

            SettingsGroup6.HeaderTitle = "Spectrum Analyzer";




            var powerUnit = "";
            // A unit outside these three cases leaves the text empty.
            switch (UserSettings.GetInstance().unitSettings.powerUnits)
            {
                case PowerUnits.MILLIVOLTS:
                    powerUnit = "mV";
                    break;
                case PowerUnits.MILLIWATTS:
                    powerUnit = "dBm(milliwatts)";
                    break;
                case PowerUnits.MICROVOLTS:
                    powerUnit = "uV";
                    break;

            }

            // Any tuning unit other than MHz shows "RF Channel".
            var tuningUnit = UserSettings.GetInstance().unitSettings.tuningUnits == TuningUnits.MHz ? "MHz" : "RF Channel";

            SettingGroup SettingsGroup7 = new SettingGroup
            {
                new SettingData{SettingName="Power", Setting=powerUnit},
                new SettingData{SettingName="Tuning", Setting=tuningUnit}
            };

            SettingsGroup7.HeaderTitle = "Units";



            // The order of this list is the on-screen order: Location, Channel Scanning, Energy
            // Management, Filters, Spectrum Analyzer, Units.
            List<SettingGroup> settingsData = new List<SettingGroup>()
            {
                SettingsGroup1,
                SettingsGroup2,
                SettingsGroup4,
                SettingsGroup5,
                SettingsGroup6,
                SettingsGroup7
            };


            ItemsSource = settingsData;
        }

    }
}
