/*
 * Builds a row showing an image beside a title, both taken from constructor arguments without
 * bindings, so the content is fixed once the cell is constructed.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class LabelImageViewCell : ViewCell
    {
        public LabelImageViewCell(string cellTitle, ImageSource cellImage)
        {
            
            var cellLabel = new Label
            {
                Text = cellTitle
            };
            var image = new Image
            {
                Source = cellImage
            };
            // The label starts at the left and expands across its column, while the image stays
            // centered in its narrower column.
            cellLabel.VerticalOptions = LayoutOptions.Center;
            image.VerticalOptions = LayoutOptions.Center;
            cellLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            image.HorizontalOptions = LayoutOptions.Center;

            // Columns .25 and .75 mean a 320-unit row gives the image 80 units and the label 240.
            var grid = new Grid
            {
                Margin = new Thickness(2, 2, 2, 2),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 0

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(.75, GridUnitType.Star)}

                }
            };
            grid.Children.Add(image, 0,0);
            grid.Children.Add(cellLabel, 1, 0);

            View = grid;
        }
    }
}
