// Stand-in for the Xamarin.Forms.Maps package (not served): only the members Dalvotra calls. No renderer.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Hybrid
    }

    // A map view: its pins, what it shows and the region it was last moved to. With no renderer, the region
    // moved to is the region shown.
    public class Map : View
    {
        static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        static readonly BindablePropertyKey VisibleRegionKey = BindableProperty.CreateReadOnly(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public MapSpan VisibleRegion => (MapSpan)GetValue(VisibleRegionKey.BindableProperty);

        public void MoveToRegion(MapSpan mapSpan)
        {
            SetValue(VisibleRegionKey, mapSpan);
        }
    }
}
