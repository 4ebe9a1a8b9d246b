/*
 * ContentView whose constructor sets its content to a single fixed text label.
 */
using Dalvotra.CustomViews.MapViews;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dalvotra.SmartWaveViews.CompanionViews
{
    public class SWMapView : ContentView
    {
        SPMapView mapView;

        public SWMapView()
        {
            Content = new Label { Text = "Hello ContentView" };
        }
    }
}
