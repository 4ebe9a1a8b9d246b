// Stand-in for the Xamarin.Forms.Maps package (not served): only the members Dalvotra calls.
namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place,
        /// <summary>
        /// SearchResult is 2 in this stub, unlike Xamarin.Forms.Maps, where SavedPin comes before
        /// it and SearchResult is 3.
        /// </summary>
        SearchResult
    }

    // A marker on a map; its properties are bindable and raise PropertyChanged.
    public class Pin : Element
    {
        static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);
        static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), null);
        static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), null);

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }
    }
}
