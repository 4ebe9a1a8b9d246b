/*
 * Settings page for demodulator options. It builds five labelled pickers (tuner, QAM mode
 * standard, symbol rate, constellation, and normal or inverted) and stacks them in a scroll view.
 * Each picker starts at its first option and is held only in a local variable of the constructor.
 * Save and Cancel both defer entirely to the Savable base behavior.
 */
using System.Collections.Generic;
using Syncfusion.SfPullToRefresh.XForms;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class DemodSettingsView : Savable
    {
        #region components

        private SettingsViewModel viewModel;

        #endregion

        #region constructors

        public DemodSettingsView(SettingsViewModel settingsViewModel)
        {
            viewModel = settingsViewModel;


            // The order matches DemodConfiguration.TunerOption: Antenna is 0 and Cable is 1.
            var tunerOptions = new List<string> { "Antenna", "Cable" };
            // The order matches DemodConfiguration.QAMOption: A/C is 0 and B is 1.
            var qamModeStandardOptions = new List<string> { "A/C", "B" };
            // There are eight symbol-rate labels. The last one, at index 7, describes a range from
            // 2.0000 to 7.0000 rather than a single rate.
            var symbolRateOptions = new List<string>{ "5.590 Msys",
                                                      "5.361 MSys (QAM Annex B)",
                                                      "5.360537 MSys",
                                                      "5.057 MSys (QAM Annes B)",
                                                      "5.056941 MSys",
                                                      "5.000 MSys",
                                                      "4.837 MSys",
                                                      "Direct Entry 2.0000-7.0000"};
            // The order matches DemodConfiguration.ConstellationOption: 64 QAM is 0, 128 QAM is 1
            // and 256 QAM is 2.
            var constellationOptions = new List<string> { "64 QAM", "128 QAM", "256 QAM" };
            var normalOrInvertOptions = new List<string> { "Normal (Default)", "Inverted" };

            double width = Width;
            BackgroundColor = Color.White;
            Label tunerLabel = new Label
            {
                Text = "Tuner",
                HorizontalTextAlignment = TextAlignment.Start
            };
            // Each picker below starts at index 0, its first listed option, rather than at a
            // stored setting.
            Picker tunerPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            // List<string> implements the non-generic IList, so this as-cast returns the same list
            // and never yields null.
            tunerPicker.ItemsSource = tunerOptions as System.Collections.IList;
            tunerPicker.SelectedIndex = 0;

            Label qamModeLabel = new Label
            {
                Text = "QAM Mode Standard",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Picker qamModePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            qamModePicker.ItemsSource = qamModeStandardOptions as System.Collections.IList;
            qamModePicker.SelectedIndex = 0;

            Label symbolRateLabel = new Label
            {
                Text = "Symbol Rate",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Picker symbolRatePicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            symbolRatePicker.ItemsSource = symbolRateOptions as System.Collections.IList;
            symbolRatePicker.SelectedIndex = 0;

            Label constellationLabel = new Label
            {
                Text = "Constellation",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Picker constellationPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            constellationPicker.ItemsSource = constellationOptions as System.Collections.IList;
            constellationPicker.SelectedIndex = 0;

            Label normalOrInvertLabel = new Label
            {
                Text = "Normal or Inverted",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Picker normalOrInvertPicker = new Picker
            {
                Margin = new Thickness(0, 0, 0, 10)
            };
            normalOrInvertPicker.ItemsSource = normalOrInvertOptions as System.Collections.IList;
            normalOrInvertPicker.SelectedIndex = 0;


            // The order of Children is the on-screen order, with each label placed directly above
            // its picker.
            StackLayout stack = new StackLayout();
            stack.Children.Add(tunerLabel);
            stack.Children.Add(tunerPicker);
            stack.Children.Add(qamModeLabel);
            stack.Children.Add(qamModePicker);
            stack.Children.Add(symbolRateLabel);
            stack.Children.Add(symbolRatePicker);
            stack.Children.Add(constellationLabel);
            stack.Children.Add(constellationPicker);
            stack.Children.Add(normalOrInvertLabel);
            stack.Children.Add(normalOrInvertPicker);

            // The scroll view lets the ten stacked rows scroll when they are taller than the page.
            ScrollView scroll = new ScrollView();
            scroll.Content = stack;
            this.Content = scroll;
        }

        #endregion

        #region behavior

        /// <summary>
        /// Defers wholly to Savable's save. The picker selections are not read here.
        /// </summary>
        public override void Save()
        {
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        #endregion
    }
}
