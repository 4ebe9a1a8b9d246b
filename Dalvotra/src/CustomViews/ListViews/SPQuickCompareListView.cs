/*
 * A quick-compare list drawn with QuickCompareListCell, with a transparent background and
 * separators and no selection. Rows start 200 units tall until the list is sized.
 */
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class SPQuickCompareListView : ListView
    {
        public ObservableCollection<QuickCompareLocationData> ChannelListings { get; set; }

        public SPQuickCompareListView()
        {
            BackgroundColor = Color.Transparent;
            RowHeight = 200;
            Margin = new Thickness(0, (0), 0, 0);
            SeparatorColor = Color.Transparent;
            ItemTemplate = new DataTemplate(typeof(QuickCompareListCell));
            SelectionMode = ListViewSelectionMode.None;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Same ratio as the channel list: 35.5% of the width, so a 360-wide list gives 127.8,
            // truncated to 127.
            RowHeight = (int)(width * .355);
        }
    }
}
