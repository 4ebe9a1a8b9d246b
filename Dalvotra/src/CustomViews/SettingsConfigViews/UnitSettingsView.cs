/*
 * Shows pickers for power and tuning units, preselected from the UserSettings singleton. On Save
 * it maps the chosen indices back into a new UnitSettings for the view model. The item lists and
 * the index mappings must stay in the same order, because the index is the only link between them.
 */
using System.Collections.Generic;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class UnitSettingsView : Savable
    {
        Picker tuningUnitsPicker;
        Picker powerUnitsPicker;
        UnitSettings unitSettings;
        SettingsViewModel viewModel;

        /// <summary>
        /// Index 0, 1 and 2 map to milliwatts, millivolts and microvolts. With no selection (index
        /// -1), powerUnits keeps whatever the new UnitSettings holds.
        /// </summary>
        public override void Save()
        {
            switch (powerUnitsPicker.SelectedIndex)
            {
                case 0: unitSettings.powerUnits = PowerUnits.MILLIWATTS; break;
                case 1: unitSettings.powerUnits = PowerUnits.MILLIVOLTS; break;
                case 2: unitSettings.powerUnits = PowerUnits.MICROVOLTS; break;
            }

            // Index 0 saves RF channel; any other index, including -1, saves MHz.
            unitSettings.tuningUnits = tuningUnitsPicker.SelectedIndex == 0 ? TuningUnits.RFChannel : TuningUnits.MHz;

            viewModel.UpdateUnitSettings(unitSettings);

            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }
        public UnitSettingsView(SettingsViewModel settingsViewModel)
        {
            viewModel = settingsViewModel;

            // A new object rather than the stored one. Save sets the tuning unit and, when a power
            // unit is selected, the power unit before passing it on.
            unitSettings = new UnitSettings();

            double width = this.Width;

            // Background color
            BackgroundColor = Color.White;

            // Size labels
            var powerLabel = new Label()
            {
                Text = "Power Units",
            };

            powerUnitsPicker = new Picker();
            List<string> powerTypes = new List<string>() { "Milliwatts", "Millivolts", "Microvolts" };
            powerUnitsPicker.ItemsSource = powerTypes;

            // A stored power unit with no case here leaves the picker with nothing selected.
            switch (UserSettings.GetInstance().unitSettings.powerUnits)
            {
                case PowerUnits.MILLIWATTS: powerUnitsPicker.SelectedIndex = 0; break;
                case PowerUnits.MILLIVOLTS: powerUnitsPicker.SelectedIndex = 1; break;
                case PowerUnits.MICROVOLTS: powerUnitsPicker.SelectedIndex = 2; break;
            }


            var tuningLabel = new Label()
            {
                Text = "Tuning Units",
            };
            tuningUnitsPicker = new Picker();
            List<string> tuningTypes = new List<string>() { "RF Channel", "MHz" };
            tuningUnitsPicker.ItemsSource = tuningTypes;
            // Only MHz selects index 1; any other stored value shows RF Channel.
            tuningUnitsPicker.SelectedIndex = UserSettings.GetInstance().unitSettings.tuningUnits == TuningUnits.MHz ? 1 : 0;


            // Build the content view.
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(powerLabel);
            stackLayout.Children.Add(powerUnitsPicker);
            stackLayout.Children.Add(tuningLabel);
            stackLayout.Children.Add(tuningUnitsPicker);


            // Set content.
            var sv = new ScrollView();
            sv.Content = stackLayout;
            this.Content = sv;
        }


    }
}
