/*
 * Shows a DeviceInfoItem as two stacked rows by binding two labels to the item's properties: the
 * title over a white band and the value over a light gray band.
 */
using Dalvotra.CustomViews.Components;
using Dalvotra.Views;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class DeviceInfoViewCell : ViewCell
    {
        public DeviceInfoViewCell()
        {
            var itemTitle = new SizableFontLabel
            {
                Margin = new Thickness(10, 0, 0, 0)
            };
            var itemValue = new SizableFontLabel
            {
                Margin = new Thickness(10, 0, 0, 0)
            };

            // nameof ties the binding paths to DeviceInfoItem's property names, so renaming a
            // property updates these paths too. DeviceInfoItem raises no change notifications, so
            // later edits to an item's properties do not refresh the labels.
            itemTitle.SetBinding(Label.TextProperty, nameof(DeviceInfoItem.ItemTitle));
            itemValue.SetBinding(Label.TextProperty, nameof(DeviceInfoItem.ItemValue));


            itemTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
            itemValue.VerticalOptions = LayoutOptions.CenterAndExpand;
            itemTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
            itemValue.HorizontalOptions = LayoutOptions.StartAndExpand;


            // Equal star rows split the cell height in half; for example, a 60-unit cell gives 30
            // units to each row.
            var cellGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // title row
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // value row
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                },
                RowSpacing = 0
            };
            var bottomBar = new BoxView { BackgroundColor = Color.White };
            var cellBackground = new BoxView { BackgroundColor = Color.LightGray };
            // Children added later are drawn above earlier ones in the same cell. Each BoxView
            // must be added before its label so it stays behind it as a background.
            cellGrid.Children.Add(bottomBar, 0,0);
            cellGrid.Children.Add(itemTitle, 0, 0);
            cellGrid.Children.Add(cellBackground, 0, 1);
            cellGrid.Children.Add(itemValue, 0, 1);
            View = cellGrid;
        }
       
    }

    public class DeviceInfoItem
    {
        public string ItemTitle { get; set; }
        public string ItemValue { get; set; }
    }
}
