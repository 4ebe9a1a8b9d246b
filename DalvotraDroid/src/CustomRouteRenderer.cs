/*
 * Android renderer for CustomRouteMap that draws its route as one blue polyline on the native map.
 * OnElementChanged keeps the map's RouteCoordinates and asks the native map view for its
 * GoogleMap. OnMapReady then turns each position into a LatLng and adds the line.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using System.Collections.Generic;
using Dalvotra.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Dalvotra.CustomRouteMap), typeof(Dalvotra.Droid.CustomRouteRenderer))]
namespace Dalvotra.Droid
{
    public class CustomRouteRenderer : MapRenderer
    {
        List<Position> routeCoordinates;

        public CustomRouteRenderer(Context context) : base (context)
        {
        }
        


        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            
            if(e.NewElement != null)
            {
                var formsMap = (CustomRouteMap)e.NewElement;
                // The list reference is stored, and the polyline is built only once in OnMapReady,
                // so positions added after that are not drawn.
                routeCoordinates = formsMap.RouteCoordinates;
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            var polylineOptions = new PolylineOptions();
            var hexColor = "#0089ce";
            // ParseColor turns the hex string into a packed ARGB value, which InvokeColor takes as
            // an int.
            var color = Android.Graphics.Color.ParseColor(hexColor);
            polylineOptions.InvokeColor((int)color);

            foreach (var position in routeCoordinates)
                polylineOptions.Add(new LatLng(position.Latitude, position.Longitude));

            NativeMap.AddPolyline(polylineOptions);
        }
    }
}
