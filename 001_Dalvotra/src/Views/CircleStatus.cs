using Xamarin.Forms;

namespace Dalvotra.Views
{
    /// <summary>
    /// A round status dot, 20 units across, for the status rows of the setup pages. It starts
    /// grey; a page shows a state by setting Color.
    /// </summary>
    public class CircleStatus : BoxView
    {
        public CircleStatus()
        {
            WidthRequest = 20;
            HeightRequest = 20;
            CornerRadius = 10;
            Color = Color.FromHex("#D7D7D7");
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
        }
    }
}
