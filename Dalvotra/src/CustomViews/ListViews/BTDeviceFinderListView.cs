/*
 * A borderless list of Bluetooth devices, drawn by WGBTDeviceCell with no item selection. Its row
 * height follows the list's width and is recomputed each time the list is sized.
 */
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.Bluetooth.Interfaces;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class BTDeviceFinderListView : ListView
    {
        public ObservableCollection<IDalvotraDevice> wgBtDevices { get; set; }

        public BTDeviceFinderListView()
        {
            this.SeparatorColor = Color.Transparent;
            this.BackgroundColor = Color.Transparent;
            this.SeparatorVisibility = SeparatorVisibility.None;
            this.SelectionMode = ListViewSelectionMode.None;
            this.SeparatorColor = Color.Blue;
            this.Margin = new Thickness(0, 0, 0, 0);

            this.ItemTemplate = new DataTemplate(typeof(WGBTDeviceCell));



        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Rows are a quarter of the width, truncated to int: a 360-wide list gets 90-unit
            // rows.
            RowHeight = (int)(width * .25);
        }

    }
}
