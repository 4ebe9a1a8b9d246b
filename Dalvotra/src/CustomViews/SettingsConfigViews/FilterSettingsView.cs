/*
 * Settings page for preamplifier and LTE filtering. Two pickers start from the preamp-filter
 * settings in the shared UserSettings instance, and the constructor maps the stored enums to
 * picker indexes. Save maps the indexes back into a new PreampFilterSettings object and copies the
 * Use Filtering switch state into it. It then passes the object to the settings view model and
 * runs the Savable base save.
 */
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using static Dalvotra.Models.Dalvotra.Device.SLMPro.SLMPro;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class FilterSettingsView : Savable
    {
        #region components

        /// <summary>
        /// Created in the constructor. Save writes its fields before sending it to the view model.
        /// </summary>
        private PreampFilterSettings filterSettings;
        private SettingsViewModel viewModel;
        private Picker preampPicker;
        private LabelSwitch useFilteringOption;
        private Picker lteFilteringPicker;

        #endregion

        #region behavior

        public override void Save()
        {
            // Maps index to gain in the same order as the labels: 0 is pass-through, 1 is ten dB
            // and 2 is fifteen dB. An index outside 0 to 2 leaves ampOption as it was.
            switch(preampPicker.SelectedIndex){
                case 0:
                    filterSettings.ampOption = AmpOption.PASS_THROUGH;
                    break;
                case 1:
                    filterSettings.ampOption = AmpOption.TENdB;
                    break;
                case 2:
                    filterSettings.ampOption = AmpOption.FIFTEENdB;
                    break;
            }
            filterSettings.UseFilters = useFilteringOption.IsOn();

            // Maps index to filter: 0 is no filter, 1 is the 612 filter and 2 is the 698 filter.
            // Any other index leaves auxFilter unchanged.
            switch(lteFilteringPicker.SelectedIndex){
                case 0:
                    filterSettings.auxFilter = AuxFilter.NO_FILTER;
                    break;
                case 1:
                    filterSettings.auxFilter = AuxFilter.FILT_612;
                    break;
                case 2:
                    filterSettings.auxFilter = AuxFilter.FILT_698;
                    break;
            }

            // The view model receives the filled object before the base save runs.
            viewModel.UpdatePreampFilterSettings(filterSettings);
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion

        #region constructors

        public FilterSettingsView(SettingsViewModel settingsViewModel)
        {
            filterSettings = new PreampFilterSettings();

            viewModel = settingsViewModel;

            // The label order fixes the index mapping that the constructor and Save both rely on.
            var preampOptions = new List<string> { "Power pass-through (default)", "Medium pre-am gain", "High pre-am gain" };
            var lteFilteringOptions = new List<string> {"No LTE Filters (default)", "612 MHz LTE Filter", "698 MHz LTE Filter" };

            double width = Width;
            BackgroundColor = Color.White;
            useFilteringOption = new LabelSwitch("Use Filtering")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            useFilteringOption.setState(UserSettings.GetInstance().preampFilterSettings.UseFilters);
            Label preampLabel = new Label
            {
                Text = "Preamplifier"
            };
            preampPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            preampPicker.ItemsSource = preampOptions as System.Collections.IList;
            // Index 0 is set first, so if the stored ampOption matches no case below, pass-through
            // stays selected.
            preampPicker.SelectedIndex = 0;

            var preampOption = UserSettings.GetInstance().preampFilterSettings.ampOption;
            switch(preampOption){
                case AmpOption.PASS_THROUGH:
                    preampPicker.SelectedIndex = 0;
                    break;
                case AmpOption.TENdB:
                    preampPicker.SelectedIndex = 1;
                    break;
                case AmpOption.FIFTEENdB:
                    preampPicker.SelectedIndex = 2;
                    break;
            }

            Label lteFilteringLabel = new Label
            {
                Text = "LTE Filtering"
            };
            lteFilteringPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            lteFilteringPicker.ItemsSource = lteFilteringOptions as System.Collections.IList;
            // Index 0 is set first, so if the stored auxFilter matches no case below, the
            // no-filter option stays selected.
            lteFilteringPicker.SelectedIndex = 0;

            var auxFilter = UserSettings.GetInstance().preampFilterSettings.auxFilter;
            switch (auxFilter)
            {
                case AuxFilter.NO_FILTER:
                    lteFilteringPicker.SelectedIndex = 0;
                    break;
                case AuxFilter.FILT_612:
                    lteFilteringPicker.SelectedIndex = 1;
                    break;
                case AuxFilter.FILT_698:
                    lteFilteringPicker.SelectedIndex = 2;
                    break;
            }

            // On-screen order: the preamp label and picker come first, then the LTE label and
            // picker.
            StackLayout stack = new StackLayout();
            stack.Children.Add(preampLabel);
            stack.Children.Add(preampPicker);
            stack.Children.Add(lteFilteringLabel);
            stack.Children.Add(lteFilteringPicker);

            ScrollView scroll = new ScrollView();
            scroll.Content = stack;
            this.Content = scroll;
        }

        #endregion
    }
}
