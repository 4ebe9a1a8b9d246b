/*
 * A content view with no content of its own; its size override only hands layout to the base
 * class.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class StatusBar : ContentView
    {
        public StatusBar()
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
