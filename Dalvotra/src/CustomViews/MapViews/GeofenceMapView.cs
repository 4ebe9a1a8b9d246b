/*
 * Shows a map centred on one position with a "My Location" pin and a single yellow circle whose
 * radius comes from a distance and a unit name. The radius is converted to metres, and the map
 * zooms to 1.5 times that radius so the whole circle fits. The map itself becomes the view's
 * content.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dalvotra.CustomViews.MapViews
{
    public class GeofenceMapView : ContentView
    {
        GeofenceMap map;
        double conversionFactor { get; set; }
        public GeofenceMapView(Position position, double radius, string unit)
        {
            // Any unit other than the three exact names keeps factor 1 and is read as metres; this
            // includes other casing such as "miles", since Equals compares ordinally. A null unit
            // throws on Equals.
            conversionFactor = 1;
            // get Factor
            if (unit.Equals("Miles"))
            {
                conversionFactor = 1609.34;
            } else if (unit.Equals("Feet"))
            {
                conversionFactor = 0.3048;
            } else if (unit.Equals("Kilometers")){
                conversionFactor = 1000;
            }

            map = new GeofenceMap
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var oPin = new CustomPin
            {
                Type = PinType.Place,
                Position = position,
                Label = "My Location",
                Address = ""
            };
            map.Circles = new CustomCircle[]
            {
                new CustomCircle{color = Color.Yellow, Position = position, Radius = (radius * conversionFactor)},
            };

            map.CustomPins = new System.Collections.Generic.List<CustomPin>();
            map.CustomPins.Add(oPin);
            map.Pins.Add(oPin);
            // Example: radius 2 with "Miles" gives a 3218.68 m circle and a 4828.02 m visible
            // radius.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(radius * conversionFactor * 1.5)));

            var layout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.All);
            layout.Children.Add(map);
            
            Content = map;
        }
    }

    public class GeofenceMap : Map
    {
        public CustomCircle[] Circles { get; set; }
        public System.Collections.Generic.List<CustomPin> CustomPins { get; set; }
    }
}
