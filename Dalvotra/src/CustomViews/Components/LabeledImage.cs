/*
 * Shows a step marker image above a centered white title and swaps the image between an unchecked
 * and a checked picture. Each state change rebuilds the whole image and label through InitView and
 * replaces Content, so callers change state through SetChecked and SetUnChecked.
 */
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class LabeledImage : ContentView
    {
        bool isChecked;
        Image image;
        string title;
        /// <summary>
        /// These are static, so every instance shares the two image sources from embedded resources
        /// instead of loading them per view.
        /// </summary>
        static ImageSource uncheckedStatus = ImageSource.FromResource("Dalvotra.images.Step.png");
        static ImageSource checkedStatus = ImageSource.FromResource("Dalvotra.images.StepDone.png");

        public LabeledImage(string title)
        {
            this.title = title;
            InitView();
        }

        /// <summary>
        /// Reads isChecked to pick the image, so the flag must be set before the call. When the
        /// constructor calls it the flag is still false, so the unchecked picture shows.
        /// </summary>
        public void InitView()
        {
            image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 0, 5, 0)
            };

            if (isChecked == true)
            {
                image.Source = checkedStatus;
            }
            else
            {
                image.Source = uncheckedStatus;
            }

            SizableFontLabel label = new SizableFontLabel
            {
                Text = title,                
                HorizontalTextAlignment = TextAlignment.Center,
                FontSizeFactor = 0.9,
                TextColor = Color.White
            };
            StackLayout panel = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    image,
                    label
                }
            };

            Content = panel;
        }
        /// <summary>
        /// Sets the flag first and then rebuilds, because InitView reads the flag when it picks the
        /// image.
        /// </summary>
        public void SetChecked()
        {
            isChecked = true;
            InitView();
        }

        public void SetUnChecked()
        {
            isChecked = false;
            InitView();
        }
    }
}
