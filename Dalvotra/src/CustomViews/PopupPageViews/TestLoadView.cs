/*
 * Fills its whole area with a plain blue BoxView and has no data or behaviour of its own.
 */
using Syncfusion.XForms.ProgressBar;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.CustomViews.PopupPageViews
{
    public class TestLoadView : ContentView
    {
        public TestLoadView(){
            var box = new BoxView {
                BackgroundColor = Color.Blue,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            this.Content = box;
        }
    }
}
