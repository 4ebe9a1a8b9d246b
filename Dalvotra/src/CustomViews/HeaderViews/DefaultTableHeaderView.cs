using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.HeaderViews
{
    /// <summary>
    /// Header for the table pages (about, settings, support): the page's picture on the left and
    /// its title on the right, in the same 40/60 split as the home page header.
    /// </summary>
    public class DefaultTableHeaderView : ContentView
    {
        Image headerImage;
        SizableFontLabel titleLabel;

        public DefaultTableHeaderView(string title, ImageSource image)
        {
            headerImage = new Image() { VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit, Source = image };

            titleLabel = new SizableFontLabel()
            {
                Text = title,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSizeFactor = 1.35
            };

            Grid layoutGrid = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0) };
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4, GridUnitType.Star) });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });

            // Column, then row: picture in column 0, title in column 1.
            layoutGrid.Children.Add(headerImage, 0, 0);
            layoutGrid.Children.Add(titleLabel, 1, 0);

            Content = new Frame() { HasShadow = false, Padding = 5, Margin = 0, CornerRadius = 5, Content = layoutGrid };
        }
    }
}
