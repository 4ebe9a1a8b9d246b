/*
 * Hosts the HDTV Tower Finder screen, passing its title and device label to the shared base page
 * and loading its XAML, with no behavior of its own.
 */
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Utility;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPHDTVTowerFinderPage : WGStandardPage
    {
        public SPHDTVTowerFinderPage() : base(true, "HDTV Tower Finder", true, "SLMPro")
        {
            InitializeComponent();
        }
    }
}
