/*
 * Builds a white header panel with a "Power Units" label and picker above a "Tuning Units" label
 * and picker. The whole column sits in a scroll view, so it can still be scrolled when the height
 * it gets is short.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.SLMPro
{
    public class SLMProHeaderView : ContentView
    {
        public SLMProHeaderView()
        {
            double width = Width;


            BackgroundColor = Color.White;

            var powerUnits = new Label
            {
                Text = "Power Units"
            };

            var powerPicker = new Picker
            {

            };

            var tuningUnits = new Label
            {
                Text = "Tuning Units"
            };

            var tuningPicker = new Picker();

            // Children stack top to bottom in the order listed, so each label sits directly above
            // its picker.
            var holder = new StackLayout
            {
                Children =
                {
                    powerUnits,
                    powerPicker,
                    tuningUnits,
                    tuningPicker,
                }

            };

            var holderScrollView = new ScrollView
            {
                Content = holder
            };

            Content = holderScrollView;
        }
    }
}
