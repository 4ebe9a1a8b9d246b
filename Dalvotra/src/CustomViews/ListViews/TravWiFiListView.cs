/*
 * Configures a transparent, unselectable list whose rows use TravWiFiListViewCell and whose row
 * height comes from the screen width.
 */
using Dalvotra.CustomViews.ViewCells;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class TravWiFiListView : ListView
    {
        /// <summary>
        /// A plain property, separate from Xamarin's BindingContext, so setting it drives no
        /// bindings.
        /// </summary>
        public object bindingContext { get; set; }

        /// <summary>
        /// Row height is screen width over pixel density over 7.95, truncated: 1080 and 3 give
        /// about 45.3, so 45.
        /// </summary>
        public TravWiFiListView()
        {
            // set control to transparent background
            BackgroundColor = Color.Transparent;

            // set row height to a fixed size
            RowHeight = (int)(App.ScreenWidth / App.PixelDensity / 7.95);
            Margin = new Thickness(0, 0, 0, 0);
            // listview style settings
            SeparatorColor = Color.Transparent;
            ItemTemplate = new DataTemplate(typeof(TravWiFiListViewCell));
            SelectionMode = ListViewSelectionMode.None;
        }

        public void SetBindingContext(object binding)
        {
            bindingContext = binding;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
