/*
 * Shows an image with a text title beneath it, in a grid that gives the image 80% of the height
 * and the title 20%. The constructor stores the title and image source, then calls InitView, which
 * builds the controls from those stored values.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class ImageWithLabel : ContentView 
    {
        private Image image;
        private string title;
        private ImageSource source;
        public ImageWithLabel(string title, ImageSource source) {
            this.title = title;
            this.source = source;
            InitView();
        }

        /// <summary>
        /// Reads the stored title and source, so it only works after the constructor has set them;
        /// each call builds new controls and replaces Content.
        /// </summary>
        public void InitView() {
            this.image = new Image()
            {
                Source = source,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),


            };
            SizableFontLabel descriptionLabel = new SizableFontLabel()
            {
                Text = title,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSizeFactor = 1.0,
                TextColor = Color.Black,

            };

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Spacing = 0,
                Children = { descriptionLabel, image }
            };
            
            // Star heights split the height by ratio: with 100 units available, the image row gets
            // 80 and the title row 20.
            Grid grid = new Grid
            {
                Margin = new Thickness(0,0,0,0),
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
            };
            // The image goes in row 0 and the title in row 1, so the title sits under the image.
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(descriptionLabel, 0, 1);
            this.Content = grid;
            
        }

        
    }
}
