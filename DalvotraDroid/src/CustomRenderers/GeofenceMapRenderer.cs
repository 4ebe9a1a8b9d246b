/*
 * Renders the shared GeofenceMap on Android with Google Maps, drawing its circles and placing its
 * pins. When a map element is attached, its circles are copied and GetMapAsync is called. The
 * native map then arrives in OnMapReady, which draws each circle and registers both the info
 * window click handler and this class as the info window adapter. Markers are built from each
 * pin's label and address, and a clicked marker is matched back to its custom pin by exact
 * position.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Maps.Android;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Views;
using Color = Xamarin.Forms.Color;
using Font = Xamarin.Forms.Font;
using Dalvotra.CustomViews.MapViews;
using System.Collections.Generic;
using Android.Widget;
using Dalvotra;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Dalvotra.CustomViews.MapViews.GeofenceMap), typeof(Dalvotra.Droid.CustomRenderers.GeofenceMapRenderer))]
namespace Dalvotra.Droid.CustomRenderers

{
    public class GeofenceMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        List<CustomCircle> circles = new List<CustomCircle>();
        List<CustomPin> customPins;
        public GeofenceMapRenderer(Android.Content.Context context) : base(context)
        {}

        /// <summary>
        /// When the element is replaced, the click handler is detached from the native map. The new
        /// element's pins are held by reference, and its circles are copied before the asynchronous
        /// map request.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                var formsMap = (GeofenceMap)e.NewElement;
                customPins = formsMap.CustomPins;
                foreach(var circle in formsMap.Circles)
                {
                    circles.Add(circle);
                }
                Control.GetMapAsync(this);
            }
        }

        /// <summary>
        /// Example: a circle colour with alpha 1.0 gets a fill with alpha 0.25, while the stroke
        /// uses the full colour.
        /// </summary>
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);
            for (int i = 0; i < circles.Count; i++)
            {
                var _circleColor = circles[i].color.MultiplyAlpha(0.25);
                CircleOptions circleOptions = new CircleOptions();
                circleOptions.InvokeCenter(new LatLng(circles[i].Position.Latitude, circles[i].Position.Longitude));
                circleOptions.InvokeRadius(circles[i].Radius);
                circleOptions.InvokeFillColor(_circleColor.ToAndroid());
                circleOptions.InvokeStrokeColor(circles[i].color.ToAndroid());
                circleOptions.InvokeStrokeWidth(0f);
                NativeMap.AddCircle(circleOptions);
            }
            
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            NativeMap.SetInfoWindowAdapter(this);
        }

        /// <summary>
        /// The title comes from the pin label and the snippet from its address.
        /// </summary>
        protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            return marker;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            if (customPin == null)
            { return; }
        }

        /// <summary>
        /// Returning null from both adapter methods lets Google Maps use its default info window.
        /// </summary>
        public Android.Views.View GetInfoContents(Android.Gms.Maps.Model.Marker marker)
        {
            return null;
        }

        public Android.Views.View GetInfoWindow(Android.Gms.Maps.Model.Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Matches on exact equality of latitude and longitude and returns the first match, or
        /// null. A marker whose position differs even slightly from its pin finds nothing.
        /// </summary>
        Dalvotra.CustomViews.MapViews.CustomPin GetCustomPin(Android.Gms.Maps.Model.Marker annotation)
        {
            var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }
    }
}
