/*
 * Code-behind for a page built on WGStandardPage whose layout comes from XAML.
 */
using Dalvotra.CustomViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Dalvotra.SmartWaveViewModels;
using Dalvotra.CustomViews.Components;

namespace Dalvotra.SmartWaveViews
{
    public partial class SWViewTowersPage : WGStandardPage
    {
        public SWViewTowersPage() : base(true, "Dalvotra SmartWave", true, "SLMPro")
        {
            // Loads the XAML-defined layout into this page.
            InitializeComponent();
        }
    }
}
