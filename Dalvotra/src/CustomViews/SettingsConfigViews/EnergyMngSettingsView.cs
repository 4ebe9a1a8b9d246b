/*
 * Settings page for power and energy options. Switches and two pickers start from the energy
 * settings in the shared UserSettings instance, and the constructor converts the stored enum
 * values into picker indexes. Save reverses that mapping into a new EnergySettings object, hands
 * it to the settings view model, and then runs the Savable base save. The index-to-enum mappings
 * in the constructor and in Save must stay in step with the order of the option lists.
 */
using System.Collections.Generic;
using Syncfusion.SfPullToRefresh.XForms;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using static Dalvotra.Models.Dalvotra.Device.SLMPro.SLMPro;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class EnergyMngSettingsView : Savable
    {
        #region components

        /// <summary>
        /// Created empty in the constructor and filled only by Save.
        /// </summary>
        private EnergySettings energySettings;
        private SettingsViewModel viewModel;
        private LabelSwitch extPowerOption;
        private Picker extPowerPicker;
        private LabelSwitch autoPairOption;
        private LabelSwitch meterPowerLevelOption;
        private LabelSwitch replLowBattWarnOption;
        private Picker sleepWhenInacPicker;

        #endregion

        #region behavior

        public override void Save()
        {
            energySettings.AutoConnectDevice = autoPairOption.IsOn();
            energySettings.PowerExternalAntenna = extPowerOption.IsOn();
            energySettings.PowerLevelIndicator = meterPowerLevelOption.IsOn();
            energySettings.RepBattWarning = replLowBattWarnOption.IsOn();
            // Index 1 maps to FIVE and any other index to TWELVE. The check below then turns index
            // 0 into OFF, giving 0→OFF, 1→FIVE and 2→TWELVE.
            energySettings.voltageOption = (extPowerPicker.SelectedIndex == 1 ? VoltageOption.FIVE : VoltageOption.TWELVE);
            if(extPowerPicker.SelectedIndex == 0)
                energySettings.voltageOption = VoltageOption.OFF;

            // This list follows the same order as the picker's labels: index 0 is five minutes, 1
            // is ten and 2 is fifteen. The indexer expects a selection from 0 to 2.
            var sleepWhenInactiveOptions = new List<SleepOption>() { SleepOption.FIVE_MINUTES, SleepOption.TEN_MINUTES, SleepOption.FIFTEEN_MINUTES };
            energySettings.sleepOption = sleepWhenInactiveOptions[sleepWhenInacPicker.SelectedIndex];

            // The view model receives the filled object before the base save runs.
            viewModel.UpdateEnergySettings(energySettings);
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion

        #region constructors

        public EnergyMngSettingsView(SettingsViewModel settingsViewModel)
        {
            viewModel = settingsViewModel;
            energySettings = new EnergySettings();
            // The label order fixes the voltage mapping: Off is 0, 5V is 1 and 12V is 2.
            var externalPowerOption = new List<string> { "Off", "5V", "12V" };
            // The label order fixes the sleep mapping that Save uses: 5, 10 and 15 minutes at
            // indexes 0, 1 and 2.
            var sleepWhenInactiveOptions = new List<string> { "5 mins", "10 mins", "15 mins (default)" };


            double width = Width;
            BackgroundColor = Color.White;
            extPowerOption = new LabelSwitch("Power External Antenna")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Each switch starts at the matching flag stored in UserSettings.
            extPowerOption.setState(UserSettings.GetInstance().energySettings.PowerExternalAntenna);

            Label extPowerLabel = new Label
            {
                Text = "External Power",
                HorizontalTextAlignment = TextAlignment.Start
            };
            extPowerPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            extPowerPicker.ItemsSource = externalPowerOption as System.Collections.IList;
            autoPairOption = new LabelSwitch("Auto Pair Device")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };

            autoPairOption.setState(UserSettings.GetInstance().energySettings.AutoConnectDevice);
            meterPowerLevelOption = new LabelSwitch("Meter Power Level Indicator")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            meterPowerLevelOption.setState(UserSettings.GetInstance().energySettings.PowerLevelIndicator);
            replLowBattWarnOption = new LabelSwitch("Replace Batt. Warning")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            replLowBattWarnOption.setState(UserSettings.GetInstance().energySettings.RepBattWarning);

            Label sleepWhenInactiveLabel = new Label
            {
                Text = "Sleep when Inactive",
                HorizontalTextAlignment = TextAlignment.Start
            };
            sleepWhenInacPicker = new Picker();
            sleepWhenInacPicker.ItemsSource = sleepWhenInactiveOptions as System.Collections.IList;

            // Maps the stored sleep option to its picker index. A value not named in these cases
            // leaves the index untouched.
            switch(UserSettings.GetInstance().energySettings.sleepOption){
                case SleepOption.FIVE_MINUTES:
                    sleepWhenInacPicker.SelectedIndex = 0;
                    break;
                case SleepOption.TEN_MINUTES:
                    sleepWhenInacPicker.SelectedIndex = 1;
                    break;
                case SleepOption.FIFTEEN_MINUTES:
                    sleepWhenInacPicker.SelectedIndex = 2;
                    break;
            }
            // This is the inverse of the voltage mapping in Save: FIVE→1, TWELVE→2 and OFF→0.
            switch (UserSettings.GetInstance().energySettings.voltageOption)
            {
                case VoltageOption.FIVE:
                    extPowerPicker.SelectedIndex = 1;
                    break;
                case VoltageOption.TWELVE:
                    extPowerPicker.SelectedIndex = 2;
                    break;
                case VoltageOption.OFF:
                    extPowerPicker.SelectedIndex = 0;
                    break;
            }

            // The order of Children is the on-screen order: the three switches first, then each
            // label above its picker.
            StackLayout stack = new StackLayout();
            stack.Children.Add(autoPairOption);
            stack.Children.Add(meterPowerLevelOption);
            stack.Children.Add(replLowBattWarnOption);
            stack.Children.Add(extPowerLabel);
            stack.Children.Add(extPowerPicker);
            stack.Children.Add(sleepWhenInactiveLabel);
            stack.Children.Add(sleepWhenInacPicker);

            ScrollView scroll = new ScrollView();
            scroll.Content = stack;
            this.Content = scroll;
        }

        #endregion
    }
}
