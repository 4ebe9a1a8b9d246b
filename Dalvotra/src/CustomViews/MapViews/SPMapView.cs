/*
 * Wraps a map centred on a position with a location pin, four concentric range circles, and a
 * distance legend overlaid near the bottom-left. Callers can then add, replace and clear tower
 * pins. In ColoredPin mode each tower pin carries a signal level derived from its signal value and
 * is kept in both Pins and CustomPins; in ImagePin mode towers go only into Pins. The location pin
 * stays first in CustomPins, which ClearPins depends on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dalvotra.CustomViews.MapViews.Legends;
using Dalvotra.Models.TowerData;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dalvotra.CustomViews.MapViews
{
    public class SPMapView : ContentView
    {
        private CustomMap map;
        MapType mapType;
        public void AddTower(Tower tower)
        {
            // Towers without coordinates are skipped. The strings are parsed with the invariant
            // culture so a '.' decimal point works on any device locale; text that is not a number
            // throws FormatException.
            if (tower.latitude == null || tower.longitude == null) return;

            Position pos = new Position(double.Parse(tower.latitude, CultureInfo.InvariantCulture), double.Parse(tower.longitude, CultureInfo.InvariantCulture));
            if (this.mapType == MapType.ColoredPin)
            {
                // Bands: 25 and up is high, 17 to 24 medium, 1 to 16 low and 0 na; a negative
                // value matches no branch and keeps this initial high. Example: signal "20" gives
                // medium. A null or non-integer signal throws in int.Parse.
                CustomPin.SignalLevel level = CustomPin.SignalLevel.high;
                System.Console.WriteLine(string.Format("Tower Siganl Level at SPMapView = {0}", int.Parse(tower.signal)));
                if (int.Parse(tower.signal) >= 25){
                    level = CustomPin.SignalLevel.high;
                }
                else if (int.Parse(tower.signal) >= 17 && int.Parse(tower.signal) < 25){
                    level = CustomPin.SignalLevel.medium;
                }
                else if (int.Parse(tower.signal) > 0 && int.Parse(tower.signal) < 17)
                {
                    level = CustomPin.SignalLevel.low;
                }
                else if (int.Parse(tower.signal) == 0){
                    level = CustomPin.SignalLevel.na;
                }

                // The address is the distance with "miles" appended directly, e.g. "28" becomes
                // "28miles". The same object goes into both lists, so UpdateTower can remove it
                // from each.
                var pin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = pos,
                    Label = tower.network, // tv market
                    Address = tower.distance + "miles",
                    signalLevel = level
                };
                map.CustomPins.Add(pin);
                map.Pins.Add(pin);
            }
            else
            {
                // ImagePin towers get no signal level (null) and are not added to CustomPins.
                map.Pins.Add(new CustomPin
                {
                    Type = PinType.Place,
                    Position = pos,
                    Label = tower.network, // tv market
                    Address = tower.distance + "miles"
                });
            }
        }

        /// <summary>
        /// Keeps only the first custom pin, the location pin the constructor adds, and drops every
        /// other pin from both lists. CustomPins must be non-empty, which the constructor ensures.
        /// </summary>
        public void ClearPins()
        {
            CustomPin currentPin = map.CustomPins[0];
            map.CustomPins.Clear();
            map.Pins.Clear();
            map.CustomPins.Add(currentPin);
            map.Pins.Add(currentPin);
        }

        /// <summary>
        /// Finds pins whose position exactly equals the tower's parsed coordinates, removes each
        /// from both lists and adds the tower again with its current data; with no match nothing
        /// changes.
        /// </summary>
        public void UpdateTower(Tower tower)
        {
            if (tower.latitude == null || tower.longitude == null) return;
            Position pos = new Position(double.Parse(tower.latitude, CultureInfo.InvariantCulture), double.Parse(tower.longitude, CultureInfo.InvariantCulture));
            // Looping over a ToList copy lets pins be removed from map.Pins inside the loop
            // without an enumeration error; each match adds one new pin.
            foreach (Pin pin in map.Pins.ToList())
            {
                if (pin.Position == pos)
                {
                    map.Pins.Remove(pin);
                    map.CustomPins.Remove(pin as CustomPin);
                    this.AddTower(tower);
                }
                    
            }
        }

        public SPMapView(Position position, MapType mapType, bool isCurrentLocation = false)
        {   
            this.mapType = mapType;
            map = new CustomMap
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var oPin = new CustomPin();
            // ImagePin mode leaves the location pin's signalLevel null; ColoredPin mode marks it
            // high.
            if (mapType == MapType.ImagePin)
            {
                oPin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = position,
                    Label = "My Location",
                    Address = "",
                };
            }
            else
            {
                oPin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = position,
                    Label = "My Location",
                    Address = "",
                    signalLevel = CustomPin.SignalLevel.high,
                };
            }
            oPin.IsCurrentLocaton = isCurrentLocation;
            // Radii are metres for 70, 55, 40 and 25 miles (e.g. 25 × 1609.34 = 40233.5), matching
            // DistanceLegend's colours and labels. All four are hidden unless isCurrentLocation is
            // true.
            map.Circles = new CustomCircle[]
            {
                new CustomCircle{color = Color.Yellow, Position = position, Radius = 112653.8, IsCircleVisible = isCurrentLocation},
                new CustomCircle{color = Color.Green, Position = position, Radius = 88513.7, IsCircleVisible = isCurrentLocation},
                new CustomCircle{color = Color.LightBlue, Position = position, Radius = 64373.6, IsCircleVisible = isCurrentLocation},
                new CustomCircle{color = Color.Blue, Position = position, Radius = 40233.5, IsCircleVisible = isCurrentLocation},
            };

            map.CustomPins = new List<CustomPin>();
            map.CustomPins.Add(oPin);
            map.Pins.Add(oPin);
            // A 100-mile radius shows the whole 70-mile outer circle.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(100)));

            var layout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutBounds(map, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(map, AbsoluteLayoutFlags.All);
            layout.Children.Add(map);

            var legend = new DistanceLegend();
            // With all flags proportional, the legend is a quarter of the width and 35% of the
            // height, placed 2.5% across and 87% down the free space, near the bottom-left corner.
            AbsoluteLayout.SetLayoutBounds(legend, new Rectangle(0.025, 0.87, 0.25, 0.35));
            AbsoluteLayout.SetLayoutFlags(legend, AbsoluteLayoutFlags.All);
            layout.Children.Add(legend);

            Content = layout;
        }

        public enum MapType
        {
            ColoredPin,
            ImagePin,
        }
        
    }
    /// <summary>
    /// One circle to draw: centre, radius in metres as both map views supply it, and colour. It is
    /// shown unless IsCircleVisible is set false.
    /// </summary>
    public class CustomCircle
    {
        public Color color { get; set; }
        public Position Position { get; set; }
        public double Radius { get; set; }
        public Boolean IsCircleVisible { get; set; } = true;
    }

    public class CustomMap : Map
    {
        public CustomCircle[] Circles { get; set; }
        public List<CustomPin> CustomPins { get; set; }
    }

    public class CustomPin : Pin
    {
        /// <summary>
        /// Nullable: pins created without a level, such as ImagePin towers and the geofence pin,
        /// leave this null.
        /// </summary>
        public SignalLevel? signalLevel;
        public string Url { get; set; }

        public bool IsCurrentLocaton { get; set; } = false;
        public enum SignalLevel
        {
            low,
            medium,
            high,
            na
        }
    }
}
