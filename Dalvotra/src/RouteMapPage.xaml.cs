/*
 * Builds a page with a header strip (back control on the left, logo on the right) above a street
 * map that holds a fixed list of route positions and starts zoomed to a set region. The tap
 * handler and the hardware back override share the ButtonClicked flag, so only the first back
 * request pops the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RouteMapPage : ContentPage
	{
        /// <summary>
        /// Once set to true it is never reset here, so any later back tap or back press on this
        /// instance is ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }

        public RouteMapPage()
		{
			InitializeComponent();
            // Embedded resource ids are the assembly namespace plus folder, joined with dots, so
            // file names are appended directly, as in "Dalvotra.images.WLogoWhite.png".
            imagePath = "Dalvotra.images.";
            ButtonClicked = false;
            BackgroundImage = "Background960x1440.png";

            // One header row of fixed height 45; the header controls below are all placed in row
            // 0.
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(45)
            });

            // The star weights add up to 1, so the columns take 15%, 60% and 25% of the width; at
            // a width of 400 that gives 60, 240 and 100.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
            grid.BackgroundColor = Color.FromHex("#6D6E71");
            Image logo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1
            };

            Frame backButton = new Frame()
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false
            };
            Image backLogo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1
            };
            // The frame and the back image share cell (0,0), and the image is added later so it is
            // drawn over the frame.
            grid.Children.Add(logo, 2, 0);
            grid.Children.Add(backButton, 0, 0);
            grid.Children.Add(backLogo, 0, 0);

            CustomRouteMap map = new CustomRouteMap
            {
                MapType = Xamarin.Forms.Maps.MapType.Street,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The positions are added in this order, so the map starts with these ten entries in
            // the list.
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(40.829, -73.926));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(40.757, -73.846));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(42.347, -71.097));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(39.284, -76.623));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(38.873, -77.007));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(29.757, -95.356));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(33.8, -117.883));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(47.591, -122.332));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(39.756, -104.994));
            map.RouteCoordinates.Add(new Xamarin.Forms.Maps.Position(41.9484, -87.655));

            // Centers the first view on this position with a 200-mile radius around it.
            map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(
                new Xamarin.Forms.Maps.Position(39.8283, -98.5795), Xamarin.Forms.Maps.Distance.FromMiles(200.0)));

            stack.Children.Add(map);
            TapGestureRecognizer buttonTap = new TapGestureRecognizer();
            // The flag is set before awaiting PopAsync, so a second tap during the pop animation
            // does nothing.
            buttonTap.Tapped += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();
                }

            };
            // The same recognizer is attached to both the image and the frame, so a tap on either
            // one runs the single guarded handler.
            backLogo.GestureRecognizers.Add(buttonTap);
            backButton.GestureRecognizers.Add(buttonTap);
        }

        /// <summary>
        /// Returning true marks the press as handled, so the default back navigation does not pop a
        /// second time. PopAsync is started without being awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
            return true;
        }
    }
}
