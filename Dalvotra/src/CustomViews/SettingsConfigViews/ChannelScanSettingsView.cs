/*
 * Settings page for channel scanning. Two pickers and a switch start from the channel settings in
 * the shared UserSettings instance. Save copies the current choices into a new ChannelSettings
 * object, passes it to the settings view model, and then runs the base Savable save. Cancel adds
 * nothing to the base behavior.
 */
using System.Collections.Generic;
using Syncfusion.SfPullToRefresh.XForms;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.User;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class ChannelScanSettingsView : Savable
    {
        #region components

        private SettingsViewModel viewModel;
        /// <summary>
        /// Created empty in the constructor and filled only by Save, so any field Save does not set
        /// keeps the value a new ChannelSettings holds.
        /// </summary>
        private ChannelSettings channelSettings;

        private Picker networkModePicker;
        private Picker scanningModePicker;
        private LabelSwitch continuousScanOption;

        #endregion

        #region constructors

        public ChannelScanSettingsView(SettingsViewModel settingsViewModel)
        {
            viewModel = settingsViewModel;

            double width = Width;
            BackgroundColor = Color.White;

            channelSettings = new ChannelSettings();

            // The option order carries meaning: index 0 means offline and index 1 means online,
            // matching the mapping in the constructor and in Save.
            var networkModeOptions = new List<string> { "Offline (no tower data)", "Online (default)" };
            // Only one scanning mode is offered, so index 0 is the only choice a user can select.
            var scanningModeOptions = new List<string> { "Lock Based (~25 seconds)" };

            var networkModeLabel = new Label
            {
                Text = "Network mode",
                HorizontalTextAlignment = TextAlignment.Start
            };
            networkModePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 15)
            };
            networkModePicker.ItemsSource = networkModeOptions as System.Collections.IList;
            // A stored OfflineMode of true selects index 0. A value of false selects index 1, the
            // online option.
            networkModePicker.SelectedIndex = (UserSettings.GetInstance().channelSettings.OfflineMode ? 0 : 1);

            var scanningModeLabel = new Label
            {
                Text = "Scanning mode",
                HorizontalTextAlignment = TextAlignment.Start
            };
            scanningModePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 15)
            };
            scanningModePicker.ItemsSource = scanningModeOptions as System.Collections.IList;
            scanningModePicker.SelectedIndex = 0;

            continuousScanOption = new LabelSwitch("Continuous Scan")
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            // The switch starts at the stored continuous-scan flag.
            continuousScanOption.setState(UserSettings.GetInstance().channelSettings.ContinuousScan);

            StackLayout stack = new StackLayout();
            stack.Children.Add(networkModeLabel);
            stack.Children.Add(networkModePicker);
            stack.Children.Add(scanningModeLabel);
            stack.Children.Add(scanningModePicker);
            stack.Children.Add(continuousScanOption);

            ScrollView scroll = new ScrollView();
            scroll.Content = stack;
            this.Content = scroll;
        }

        #endregion

        #region behavior

        public override void Save()
        {
            channelSettings.ContinuousScan = continuousScanOption.IsOn();
            // Index 0 (offline) maps to OfflineMode true. Any other index, including 1, maps to
            // false.
            channelSettings.OfflineMode = (networkModePicker.SelectedIndex == 0 ? true : false);
            // With the single option at index 0, saving gives FullScan true and FavoritesIndex 0.
            channelSettings.FullScan = (scanningModePicker.SelectedIndex == 0 ? true : false);
            channelSettings.FavoritesIndex = scanningModePicker.SelectedIndex;
            // The view model receives the filled object before the base save runs.
            viewModel.UpdateChannelSettings(channelSettings);
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion
    }
}
