/*
 * Builds a fixed header card: a title, an embedded Bluetooth image and a dimmed "select a device"
 * prompt, stacked in a three-row grid inside a rounded frame with no shadow. The constructor
 * creates and places every child once. After that only the two label font sizes change, recomputed
 * from the allocated height each time the layout sizes the view.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.HeaderViews
{
	/// <summary>
	/// =================
	/// DeviceFinder Header View 
	/// - Header for DeviceFinderView, containing text and image 
	/// =================
	/// </summary>
	public class BTDeviceFinderHeaderView : ContentView
    {
		Label headerLabel;
		Label selectDeviceLabel;

		public BTDeviceFinderHeaderView()
		{
			selectDeviceLabel = new Label { Text = "Select a device to pair" };

			var BTImage = new Xamarin.Forms.Image();
			headerLabel = new Label();

			headerLabel.Text = "Dalvotra Devices";
			headerLabel.FontFamily = "sans-serif";
			selectDeviceLabel.FontFamily = "sans-serif";
			selectDeviceLabel.Opacity = 0.75;

			headerLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
			headerLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;

			BTImage.HorizontalOptions = LayoutOptions.Center;
			BTImage.VerticalOptions = LayoutOptions.CenterAndExpand;
			// Loaded as an embedded assembly resource, so the string must match the resource's
			// manifest name exactly rather than a file path.
			BTImage.Source = ImageSource.FromResource("Dalvotra.images.BT.png");

			selectDeviceLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
			selectDeviceLabel.VerticalOptions = LayoutOptions.Center;

			// Star heights are relative shares of the height: a 200-unit grid gives the title 60,
			// the image 110 and the prompt 30.
			Grid viewGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition  { Height = new GridLength(0.3, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(0.55, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				}
			};
			viewGrid.Children.Add(headerLabel, 0, 0);
			viewGrid.Children.Add(BTImage, 0, 1);
			viewGrid.Children.Add(selectDeviceLabel, 0, 2);

			Frame view = new Frame { HasShadow = false, Content = viewGrid, Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(5), CornerRadius = 5f};

			Content = view;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Fonts follow the view's height, not its width: a 200-unit-tall header gets a size-30
			// title and a size-20 prompt.
			headerLabel.FontSize = height * 0.15;
			selectDeviceLabel.FontSize = height * 0.1;
		}
	}
}
