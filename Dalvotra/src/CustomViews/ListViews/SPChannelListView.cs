/*
 * A channel list whose rows are drawn by ChannelListCellAlt and whose row height tracks the list's
 * width once it is sized. The constructor fills ChannelListings with two channel entries whose
 * icon and signal images both load the same embedded resource. ChannelListings is not assigned to
 * ItemsSource here, so the list shows only what the caller binds.
 */
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.TowerData;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ListViews
{
    public class SPChannelListView : ListView
    {
        public ObservableCollection<ChannelData> ChannelListings { get; set; }
        public ObservableCollection<Tower> cells { get; set; }

        public SPChannelListView()
        {
            cells = new ObservableCollection<Tower>();
            BackgroundColor = Color.Transparent;
            // This fixed height lasts only until the first size pass, when OnSizeAllocated
            // replaces it.
            RowHeight = 100;
            Margin = new Thickness(0, 0, 0, 0);
            SeparatorColor = Color.Transparent;
            ItemTemplate = new DataTemplate(typeof(ChannelListCellAlt));
            SelectionMode = ListViewSelectionMode.None;



            ChannelListings = new ObservableCollection<ChannelData>();
            // ImageSource.FromResource finds the image by its embedded resource name, so the
            // string must match that name exactly.
            ChannelListings.Add(new ChannelData
            {VirtualChannel = "26", RFChannel = "26.1", ChannelIcon = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
             CallSign ="KGCW-TV", Band="UHF", SignalStrength = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"), 
             Direction="NE 45", Distance="28 Miles"});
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

        }

        public void SetNewData(ObservableCollection<Tower> towers)
        {
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Rows are 35.5% of the width, truncated: a 400-wide list gives 142-unit rows.
            RowHeight = (int)(width * .355);
        }
    }
}
