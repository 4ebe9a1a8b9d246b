/*
 * Renders the DalvotraMap on Android with Google Maps. Each Forms pin becomes a marker whose icon
 * is chosen from its label, and a tap on a marker's info window is matched back to a DalvotraPin
 * by position. OnElementChanged caches the pin list and asks for the native map. OnMapReady then
 * attaches the click handler and registers this class as the info window adapter, so the pin list
 * is already set when a click arrives.
 */
using System;
using System.Collections.Generic;
using Dalvotra.Droid;
using Android.Graphics.Drawables;
using Android.Content;
using Xamarin.Forms;
using Newtonsoft.Json;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Gms.Maps;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;


[assembly: Xamarin.Forms.ExportRenderer(typeof(Dalvotra.DalvotraMap), typeof(Dalvotra.Droid.DalvotraMapRenderer))]
namespace Dalvotra.Droid
{
    public class DalvotraMapRenderer : Xamarin.Forms.Maps.Android.MapRenderer, GoogleMap.IInfoWindowAdapter
    {

    
    /// <summary>
    /// Pins of the current DalvotraMap. OnElementChanged sets this list and GetDalvotraPin searches
    /// it to resolve clicked markers.
    /// </summary>
    List<DalvotraPin> dalvotraPins;

    public DalvotraMapRenderer(Android.Content.Context context) : base(context)
    {
    }
    protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
    {
        base.OnElementChanged(e);

        if (e.OldElement != null)
        {
        // Detaches the handler added in OnMapReady, so the old element's map stops calling into
        // this renderer.
        NativeMap.InfoWindowClick -= OnInfoWindowClick;
        }

        if (e.NewElement != null)
        {
            var formsMap = (DalvotraMap)e.NewElement;
            dalvotraPins = formsMap.DalvotraPins;
            // Requests the GoogleMap asynchronously with this renderer as the callback, so
            // OnMapReady runs once the map is available.
            Control.GetMapAsync(this);
        }
    }

    protected override void OnMapReady(GoogleMap map)
    {
        base.OnMapReady(map);

        NativeMap.InfoWindowClick += OnInfoWindowClick;
        // Both adapter methods return null, so Google Maps falls back to its default info window,
        // which shows the title and snippet.
        NativeMap.SetInfoWindowAdapter(this);
    }

    protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
    {
        var marker = new MarkerOptions();
        marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
        marker.SetTitle(pin.Label);
        marker.SetSnippet(pin.Address);

        // Labels are compared with case-sensitive Equals. "My Truck" gets TruckSmall.png, while
        // "my truck" or any unlisted label falls through to HomeSmall.png.
        if (pin.Label.Equals("My RV"))
        {
            marker.SetIcon(BitmapDescriptorFactory.FromAsset("RVSmall.png"));
        }
        
        else if (pin.Label.Equals("My Cabin"))
        {
        marker.SetIcon(BitmapDescriptorFactory.FromAsset("CabinSmall.png"));
        }
        
        else if (pin.Label.Equals("My Truck"))
        {
        marker.SetIcon(BitmapDescriptorFactory.FromAsset("TruckSmall.png"));
        }
        
        else if (pin.Label.Equals("My Marine"))
        {
        marker.SetIcon(BitmapDescriptorFactory.FromAsset("MarineSmall.png"));
        }

        else
        {
        marker.SetIcon(BitmapDescriptorFactory.FromAsset("HomeSmall.png"));
        }
            return marker;
    }

    public Android.Views.View GetInfoContents(Marker marker)
        {
            return null;
        }

    public Android.Views.View GetInfoWindow(Marker marker)
    {
        return null;
    }

        DalvotraPin GetDalvotraPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in dalvotraPins)
            {
                // Requires exact equality of latitude and longitude. The first DalvotraPin at the
                // marker's coordinates is returned, and null if none matches.
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetDalvotraPin(e.Marker);
            // A match leads to no further action; a click on a marker with no matching DalvotraPin
            // raises an exception.
            if (customPin == null)
            {
                throw new Exception("Dalvotra pin not found");
            }
        }


}
}
