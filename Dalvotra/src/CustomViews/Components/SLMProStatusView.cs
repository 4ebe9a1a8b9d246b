/*
 * Shows a rounded, shadowed card with a left-aligned label reading the device name followed by ":
 * Connected"; the name is "SLMPro" when none is passed.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class SLMProStatusView : ContentView 
    {
		public SLMProStatusView(string deviceName = "SLMPro") {

			SizableFontLabel descriptionLabel1 = new SizableFontLabel()
			{
				Text = $"{deviceName}: Connected",
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(10,0,0,0)
			};
			Image batteryImage = new Image()
			{
				Source = ImageSource.FromResource("Dalvotra.images.BlueBattery3.png"),
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0,0,10,0)
			};



			// A single star row and column make the label fill the card.
			Grid grid = new Grid() {
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
				},
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				}
			};

			grid.Children.Add(descriptionLabel1, 0, 0);
			// Zero padding with a corner radius of 5 lets the grid reach the card's rounded,
			// shadowed edge.
			Frame frame = new Frame
			{
				HasShadow = true,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				CornerRadius = 5,
				Content = grid,
			};
			this.Content = frame;
		}
	}
}
