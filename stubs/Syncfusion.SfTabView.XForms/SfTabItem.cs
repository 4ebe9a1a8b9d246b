// Stand-in for the Syncfusion.SfTabView.XForms package (not served): only the members Dalvotra calls.
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    // One tab: the view it shows is its Content.
    public class SfTabItem : ContentView
    {
    }
}

// Dalvotra imports this namespace too but uses nothing from it.
namespace Syncfusion.SfTabView.XForms
{
    internal static class NamespaceMarker
    {
    }
}
