/*
 * Sets up a transparent list with fixed-height rows drawn by SPFineTuneListCell and no row
 * selection. The constructor also fills two public observable collections with fixed sample
 * entries: two ChannelData listings and six identical Tower entries. Nothing in this class assigns
 * ItemsSource, so rows appear only once a caller supplies a source, such as one of these
 * collections.
 */
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.TowerData;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class SWFineTuneListView : ListView
    {
        /// <summary>
        /// The public setter lets a caller replace the whole collection. Adding or removing items
        /// raises change notifications, so any list bound to the collection updates its rows in
        /// place.
        /// </summary>
        public ObservableCollection<ChannelData> ChannelListings { get; set; }
        public ObservableCollection<Tower> cells { get; set; }

        /// <summary>
        /// With a fixed RowHeight, every row is 50 units tall whatever the cell content, and
        /// transparent separators leave no visible line between rows.
        /// </summary>
        public SWFineTuneListView()
        {
            // set control to transparent background
            cells = new ObservableCollection<Tower>();

            BackgroundColor = Color.Transparent;

            // set row height to a fixed size
            RowHeight = 50;
            Margin = new Thickness(0, 0, 0, 0);
            // listview style settings
            SeparatorColor = Color.Transparent;
            ItemTemplate = new DataTemplate(typeof(SPFineTuneListCell));
            // Rows are display-only; tapping one does not select or highlight it.
            SelectionMode = ListViewSelectionMode.None;

            // creating dummy channel data items
            ChannelListings = new ObservableCollection<ChannelData>();

            // Both listings point ChannelIcon and SignalStrength at the same embedded image
            // resource.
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

            // Six Tower entries with identical values follow; each is a separate object, so
            // changing one does not affect the others.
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

        }

        public void SetNewData(ObservableCollection<Tower> towers)
        {

        }

        /// <summary>
        /// Only defers to the base layout; no sizes here depend on the allocation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

    }
}
