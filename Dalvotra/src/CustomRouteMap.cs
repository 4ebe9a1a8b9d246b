/*
 * Extends the Xamarin.Forms map with a list of route positions that starts empty rather than null.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Dalvotra
{
    public class CustomRouteMap : Map
    {
        public List<Position> RouteCoordinates { get; set; }

        public CustomRouteMap()
        {
            RouteCoordinates = new List<Position>();
        }

    }
}
