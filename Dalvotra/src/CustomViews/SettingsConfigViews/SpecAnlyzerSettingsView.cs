/*
 * Builds a scrolling form with start and stop frequency entries, prefilled with 200 and 820 MHz,
 * plus resolution and delay pickers. Save and Cancel pass straight to the base class.
 */
using Dalvotra.CustomViews.PopupPageViews;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class SpecAnlyzerSettingsView : Savable
    {
        public override void Save()
        {
            base.Save();
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        public SpecAnlyzerSettingsView(ViewModels.SettingsViewModel settingsViewModel)
        {
            // Width is read before any layout pass, when Xamarin.Forms reports -1. The labels'
            // WidthRequest therefore stays at its unset value.
            double width = this.Width;

            // Background color
            BackgroundColor = Color.White;

            // Size labels
           
            var startLabel = new Label
            {
                Text = "Start MHz",
                WidthRequest = width
            };
            var frequencyStart = new Entry { Text = "200" };
            var stopLabel = new Label
            {
                Text = "Stop MHz",
                WidthRequest = width
            };
            var frequencyEnd = new Entry { Text = "820" };

            var resolutionLabel = new Label() { Text = "Resolution" };
            var resolutoinPicker = new Picker();

            var delayLabel = new Label() { Text = "Delay" };
            var delayPicker = new Picker();

            // Build the content view.
            var stackLayout = new StackLayout();
            stackLayout.Children.Add(startLabel);
            stackLayout.Children.Add(frequencyStart);
            stackLayout.Children.Add(stopLabel);
            stackLayout.Children.Add(frequencyEnd);
            stackLayout.Children.Add(resolutionLabel);
            stackLayout.Children.Add(resolutoinPicker);
            stackLayout.Children.Add(delayLabel);
            stackLayout.Children.Add(delayPicker);

            // Set content.
            var sv = new ScrollView();
            // Wrapped in a ScrollView so the stacked fields can scroll when they are taller than
            // the panel.
            sv.Content = stackLayout;
            this.Content = sv;
        }
    }
}
