/*
 * Sets up a transparent list with 120-unit rows drawn by SWQuickPointListCell and no row
 * selection, and binds it to the cells collection. The constructor fills cells with six identical
 * sample Tower entries and ChannelListings with two sample ChannelData listings. Only cells is
 * shown by the list. Because the list holds that collection instance, items added to or removed
 * from cells later update the rows.
 */
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.TowerData;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class SWQuickPointListView : ListView
    {
        public ObservableCollection<ChannelData> ChannelListings { get; set; }
        /// <summary>
        /// Assigning a new collection to this property does not rebind the list. ItemsSource keeps
        /// pointing at the instance assigned in the constructor.
        /// </summary>
        public ObservableCollection<Tower> cells { get; set; }

        /// <summary>
        /// The cells collection is created first, so the entries below have somewhere to go before
        /// it becomes the source. The fixed RowHeight makes every row 120 units tall.
        /// </summary>
        public SWQuickPointListView()
        {
            // set control to transparent background
            cells = new ObservableCollection<Tower>();

            BackgroundColor = Color.Transparent;

            // set row height to a fixed size
            RowHeight = 120;
            Margin = new Thickness(0, 0, 0, 0);
            // listview style settings
            SeparatorColor = Color.Transparent;
            ItemTemplate = new DataTemplate(typeof(SWQuickPointListCell));
            // Rows are display-only; tapping one does not select or highlight it.
            SelectionMode = ListViewSelectionMode.None;

            // creating dummy channel data items
            ChannelListings = new ObservableCollection<ChannelData>();

            // ChannelListings is filled but not used as a source by this class.
            ChannelListings.Add(new ChannelData
            {
                VirtualChannel = "26",
                RFChannel = "26.1",
                ChannelIcon = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
                CallSign = "KGCW-TV",
                Band = "UHF",
                SignalStrength = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
                Direction = "NE 45",
                Distance = "28 Miles"
            });

            ChannelListings.Add(new ChannelData
            {
                VirtualChannel = "15",
                RFChannel = "26.1",
                ChannelIcon = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
                CallSign = "KYOU-TV",
                Band = "UHF",
                SignalStrength = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
                Direction = "W 270",
                Distance = "49.5 Miles"
            });

            // Six Tower entries with identical values follow; each is a separate object.
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });
            cells.Add(new Tower
            {
                networkImage = ImageSource.FromResource("Dalvotra.images.fox.png"),
                channel = "5",
                signal = "25",
                callsign = "KWQC-TV",
                vchannel = "6"
            });

            // Assigned after all six entries are added, so the list starts with six identical
            // rows.
            ItemsSource = cells;

        }

        public void SetNewData(ObservableCollection<Tower> towers)
        {

        }

        /// <summary>
        /// Only defers to the base layout; nothing here resizes with the allocation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

    }
}
