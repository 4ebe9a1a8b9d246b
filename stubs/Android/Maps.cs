// Stand-in for Google Play Services Maps (Android.Gms.Maps) and Xamarin.Forms.Maps.Android (not
// served): only the members Dalvotra calls. Nothing is drawn: a GoogleMap keeps the markers,
// circles and polylines added to it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        internal GoogleMap()
        {
        }

        public interface IInfoWindowAdapter : IJavaObject
        {
            global::Android.Views.View GetInfoContents(Marker marker);
            global::Android.Views.View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        internal List<Marker> Markers { get; } = new List<Marker>();
        internal List<Circle> Circles { get; } = new List<Circle>();
        internal List<Polyline> Polylines { get; } = new List<Polyline>();
        internal IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        /// <summary>
        /// Nothing in this stub raises InfoWindowClick or asks the adapter for a view. On a device
        /// these follow the user tapping a marker and its info window.
        /// </summary>
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter)
        {
            InfoWindowAdapter = adapter;
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(options);
            Circles.Add(circle);
            return circle;
        }

        public Polyline AddPolyline(PolylineOptions options)
        {
            var polyline = new Polyline(options);
            Polylines.Add(polyline);
            return polyline;
        }
    }

    public class MapView : global::Android.Views.View
    {
        GoogleMap map;

        public MapView(Context context) : base(context)
        {
        }

        // The map is ready at once; the callback runs on the main thread.
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (map == null)
                map = new GoogleMap();
            var ready = map;
            HeadlessPlatform.BeginInvokeOnMainThread(() => callback.OnMapReady(ready));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// The stub keeps values as given. Google Maps' LatLng clamps latitude to between -90 and
        /// 90 and wraps longitude into -180 to 180, so a longitude of 200 becomes -160 there.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string asset, global::Android.Graphics.Bitmap bitmap)
        {
            Asset = asset;
            Bitmap = bitmap;
        }

        internal string Asset { get; }
        internal global::Android.Graphics.Bitmap Bitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromAsset(string assetName) => new BitmapDescriptor(assetName, null);

        public static BitmapDescriptor FromBitmap(global::Android.Graphics.Bitmap image) => new BitmapDescriptor(null, image);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        internal string Title { get; private set; }
        internal string Snippet { get; private set; }
        internal BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; }
        internal string Title { get; }
        internal string Snippet { get; }
        internal BitmapDescriptor Icon { get; }
    }

    public sealed class CircleOptions : Java.Lang.Object
    {
        internal LatLng Center { get; private set; }
        internal double Radius { get; private set; }
        internal int FillColor { get; private set; }
        /// <summary>
        /// Stroke colour defaults to 0 (transparent) in this stub, while Google Maps' CircleOptions
        /// defaults it to black.
        /// </summary>
        internal int StrokeColor { get; private set; }
        internal float StrokeWidth { get; private set; } = 10;

        public CircleOptions InvokeCenter(LatLng center)
        {
            Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            Radius = radius;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }
    }

    public sealed class Circle : Java.Lang.Object
    {
        internal Circle(CircleOptions options)
        {
            Center = options.Center;
            Radius = options.Radius;
            FillColor = options.FillColor;
            StrokeColor = options.StrokeColor;
            StrokeWidth = options.StrokeWidth;
        }

        internal LatLng Center { get; }
        internal double Radius { get; }
        internal int FillColor { get; }
        internal int StrokeColor { get; }
        internal float StrokeWidth { get; }
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        internal List<LatLng> Points { get; } = new List<LatLng>();
        internal int Color { get; private set; } = unchecked((int)0xFF000000);

        public PolylineOptions InvokeColor(int color)
        {
            Color = color;
            return this;
        }

        public PolylineOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }
    }

    public sealed class Polyline : Java.Lang.Object
    {
        internal Polyline(PolylineOptions options)
        {
            Points = new List<LatLng>(options.Points);
            Color = options.Color;
        }

        internal List<LatLng> Points { get; }
        internal int Color { get; }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        bool pinsAdded;

        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new MapView(Context));
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap googleMap)
        {
            NativeMap = googleMap;
            OnMapReady(googleMap);
        }

        // The map's pins become markers (once), through CreateMarker.
        protected virtual void OnMapReady(GoogleMap map)
        {
            // This stub does not follow later changes to Element.Pins. The Xamarin.Forms.Maps
            // renderer adds and removes markers as that collection changes.
            if (map == null || Element == null || pinsAdded)
                return;
            pinsAdded = true;
            foreach (var pin in Element.Pins)
                map.AddMarker(CreateMarker(pin));
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) =>
            new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        // Google Maps needs no set-up here.
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
        }
    }
}
