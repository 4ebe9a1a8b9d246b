/*
 * A list that draws each item with DeviceInfoViewCell in fixed 80-unit rows, 15 units below
 * whatever sits above it, with no separators and no item selection.
 */
using Dalvotra.CustomViews.ViewCells;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Dalvotra.CustomViews.ListViews
{
    public class DeviceInformationListView : ListView
    {
        public ObservableCollection<DeviceInfoItem> DeviceInfoItems { get; set; }
        public DeviceInformationListView()
        {
            BackgroundColor = Color.Transparent;
            RowHeight = 80;

            Margin = new Thickness(0, 15, 0, 0);
            SeparatorVisibility = SeparatorVisibility.None;
            ItemTemplate = new DataTemplate(typeof(DeviceInfoViewCell));
            SelectionMode = ListViewSelectionMode.None;
        }
    }
}
