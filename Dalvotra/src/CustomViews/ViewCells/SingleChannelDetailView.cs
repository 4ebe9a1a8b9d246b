/*
 * Builds a detail view for one channel: a shadowed, framed image on the left taking 30% of the
 * width and a ChannelDetailGrid on the right taking 70%. The grid is built from six labels plus an
 * extra empty label. The image and most labels take their values from lowercase binding paths on
 * the view's binding context. The direction label is the exception and shows fixed text.
 */
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells {
    public class SingleChannelDetailView : ContentView {

        public SingleChannelDetailView() {
            ChannelCellDetailLabelTop TopTitle = new ChannelCellDetailLabelTop()
            {
                TextColor = DalvotraColors.DalvotraBlue()
            };
            ChannelCellDetailLabelBottom BottomTitle = new ChannelCellDetailLabelBottom()
            {
                TextColor = DalvotraColors.DalvotraBlue()
            };
            Image networkImage = new Image();
            ChannelCellDetailLabelTop TopSubTitle = new ChannelCellDetailLabelTop()
            {
                TextColor = DalvotraColors.DalvotraBlue()
            };
            ChannelCellDetailLabelBottom BottomSubTitle = new ChannelCellDetailLabelBottom()
            {
                TextColor = DalvotraColors.DalvotraBlue()
            };
            Image detailImage = new Image();

            ChannelCellDetailLabelTop detailDist = new ChannelCellDetailLabelTop()
            {
                TextColor = DalvotraColors.DalvotraBlue(),
                Text = "NE 45"
            };
            ChannelCellDetailLabelBottom bottomDistance = new ChannelCellDetailLabelBottom()
            {
                TextColor = DalvotraColors.DalvotraBlue()
            };
            SignalLevel level = new SignalLevel();

            // The binding context must expose members named vchannel, channel, networkImage,
            // callsign, band, distance and signal. Paths are case-sensitive, so the capitalised
            // property names of ChannelData do not match them.
            TopTitle.SetBinding(Label.TextProperty, new Binding("vchannel"));
            BottomTitle.SetBinding(Label.TextProperty, new Binding("channel"));
            networkImage.SetBinding(Image.SourceProperty, new Binding("networkImage"));
            TopSubTitle.SetBinding(Label.TextProperty, new Binding("callsign"));
            BottomSubTitle.SetBinding(Label.TextProperty, new Binding("band"));
            bottomDistance.SetBinding(Label.TextProperty, new Binding("distance"));
            level.SetBinding(SignalLevel.BoundLevelProperty, new Binding("signal"));


            // The seventh argument is a fresh empty Label, so nothing is bound to that slot here.
            ChannelDetailGrid detailGrid = new ChannelDetailGrid(TopTitle, BottomTitle, TopSubTitle, BottomSubTitle, detailDist, bottomDistance, new Label());


            Grid cellGrid = new Grid() { Margin = new Thickness(2) };
            cellGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Star widths of .3 and .7 split the grid 3 to 7, so a 300-unit grid gives the image
            // frame 90 and the details 210.
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.3, GridUnitType.Star) });
            cellGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.7, GridUnitType.Star) });

            Frame imageFrame = new Frame() { HasShadow = true, Margin = new Thickness(10, 10, 10, 10), CornerRadius = 5, Content = networkImage };

            cellGrid.Children.Add(imageFrame, 0, 0);
            cellGrid.Children.Add(detailGrid, 1, 0);
            // A zero corner radius and no margin or padding make this frame a flat white
            // background that fills the view.
            Frame CheckFrame = new Frame() { HasShadow = false, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0), CornerRadius = 0, BackgroundColor = Color.White, Content = cellGrid };
            Content = CheckFrame;
        }
    }
}
