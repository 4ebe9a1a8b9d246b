/*
 * Draws a Xamarin.Forms CustomMap on Google Maps for Android, giving markers icons by pin type and
 * drawing translucent circles. When a new element is attached, its custom pins and circles are
 * captured and the native map is requested asynchronously. Once the map is ready, visible circles
 * are added and the info window handlers are attached. The base renderer calls CreateMarker for
 * each pin, which finds the matching CustomPin by rounded longitude and picks an icon from the
 * mipmap resources. Info window clicks resolve the pin again, this time by exact position.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Text;
using Dalvotra.CustomViews.MapViews;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using GoogleMap = Android.Gms.Maps.GoogleMap;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Dalvotra.CustomViews.MapViews.CustomMap), typeof(Dalvotra.Droid.CustomRenderers.CustomMapRenderer))]
namespace Dalvotra.Droid.CustomRenderers
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Holds the list from the element's CustomPins; both GetCustomPin overloads read it, so it
        /// must be set before any marker is created.
        /// </summary>
        private List<CustomPin> customPins;
        /// <summary>
        /// Circles are gathered here because they can only be drawn later, in OnMapReady, once the
        /// native map exists.
        /// </summary>
        private List<CustomCircle> circles = new List<CustomCircle>();

        public CustomMapRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Remove event handler before re-add in case of re-run
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                var formsMap = (CustomMap) e.NewElement;
                customPins = formsMap.CustomPins;
                foreach (var circle in formsMap.Circles) circles.Add(circle);
                // Requests the native map; the renderer's OnMapReady runs when it is available and
                // draws the circles stored above.
                Control.GetMapAsync(this);
            }
        }

        /// <summary>
        /// Matches a pin being built to a CustomPin by longitude alone, rounded to five decimal
        /// places: 8.1234561 and 8.1234564 both scale and round to 812346, so they match. Latitude
        /// is ignored, and the last match in the list wins. With no match the first pin is
        /// returned, so a non-empty list never yields null.
        /// </summary>
        private CustomPin GetCustomPin(MarkerOptions marker)
        {
            // An empty pin list yields null, for which CreateMarker keeps the default icon.
            if (customPins.Count < 1)
            {
                return null;
            }

            var position = new Position(marker.Position.Latitude, marker.Position.Longitude);
            var defaultPin = customPins[0];
            foreach (var pin in customPins)
            {
                if (Math.Round(pin.Position.Longitude * 100000) == Math.Round(position.Longitude * 100000))
                {
                    defaultPin = pin;
                }
            }

            return defaultPin;
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            for (var i = 0; i < circles.Count; i++)
            {
                // Circles with IsCircleVisible false are skipped and never added to the native
                // map.
                if (circles[i].IsCircleVisible)
                {
                    // Fill uses the circle's color at a quarter of its alpha, so an opaque color
                    // becomes 25% opaque. The stroke keeps the full color but has zero width.
                    var color = circles[i].color.MultiplyAlpha(0.25);
                    var circleOptions = new CircleOptions();
                    circleOptions.InvokeCenter(new LatLng(circles[i].Position.Latitude,
                        circles[i].Position.Longitude));
                    circleOptions.InvokeRadius(circles[i].Radius);
                    circleOptions.InvokeFillColor(color.ToAndroid());
                    circleOptions.InvokeStrokeColor(circles[i].color.ToAndroid());
                    circleOptions.InvokeStrokeWidth(0f);
                    NativeMap.AddCircle(circleOptions);
                }
            }

            NativeMap.InfoWindowClick += OnInfoWindowClick;
            // The renderer itself is the info window adapter. Returning null from both adapter
            // methods leaves the Google Maps default window, built from the title and snippet set
            // in CreateMarker.
            NativeMap.SetInfoWindowAdapter(this);
        }

        /// <summary>
        /// Builds the native options for each Forms pin, with the title and snippet taken from
        /// Label and Address. A pin with no CustomPin keeps the default icon.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            marker.SetSnippet(pin.Address);
            var customPin = GetCustomPin(marker);
            if (customPin == null)
            {
                return marker;
            }

            // The current-location flag takes precedence over the signal level. Every icon is
            // decoded from a mipmap resource and scaled to 150 by 150 pixels without filtering.
            if (customPin.IsCurrentLocaton)
            {
                var imageBitmap =
                    Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.custom_pin_you);
                var smallMarker = Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmap, 150, 150, false);
                var icon = BitmapDescriptorFactory.FromBitmap(smallMarker);
                marker.SetIcon(icon);
            }
            else
            {
                // A signal level not matched by these four cases leaves the default marker icon.
                switch (customPin.signalLevel)
                {
                    case CustomPin.SignalLevel.na:
                        var imageBitmapNone =
                            Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.signal_level_none);
                        var smallMarkerNone =
                            Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmapNone, 150, 150, false);
                        var iconNone = BitmapDescriptorFactory.FromBitmap(smallMarkerNone);
                        marker.SetIcon(iconNone);

                        break;
                    case CustomPin.SignalLevel.low:
                        var imageBitmapBars1 =
                            Android.Graphics.BitmapFactory.DecodeResource(Resources, Resource.Mipmap.signal_level_low);
                        var smallMarkerBars1 =
                            Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmapBars1, 150, 150, false);
                        var iconBars1 = BitmapDescriptorFactory.FromBitmap(smallMarkerBars1);
                        marker.SetIcon(iconBars1);

                        break;
                    case CustomPin.SignalLevel.medium:
                        var imageBitmapBars2 = Android.Graphics.BitmapFactory.DecodeResource(Resources,
                            Resource.Mipmap.signal_level_medium);
                        var smallMarkerBars2 =
                            Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmapBars2, 150, 150, false);
                        var iconBars2 = BitmapDescriptorFactory.FromBitmap(smallMarkerBars2);
                        marker.SetIcon(iconBars2);
                        break;

                    case CustomPin.SignalLevel.high:
                        var imageBitmapBars3 = Android.Graphics.BitmapFactory.DecodeResource(Resources,
                            Resource.Mipmap.signal_level_high);
                        var smallMarkerBars3 =
                            Android.Graphics.Bitmap.CreateScaledBitmap(imageBitmapBars3, 150, 150, false);
                        var iconBars3 = BitmapDescriptorFactory.FromBitmap(smallMarkerBars3);
                        marker.SetIcon(iconBars3);

                        break;
                }
            }

            return marker;
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            return null;
        }

        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        /// <summary>
        /// Unlike the MarkerOptions overload, this requires exact equality of both latitude and
        /// longitude and returns null when no pin matches.
        /// </summary>
        private CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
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
