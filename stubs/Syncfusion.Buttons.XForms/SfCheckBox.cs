// Stand-in for the Syncfusion.Buttons.XForms package (not served): only the members Dalvotra calls.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    // A check box with a text. A tap toggles IsChecked; every change of IsChecked raises StateChanged with the new state.
    public class SfCheckBox : View
    {
        static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?),
            typeof(SfCheckBox), false, propertyChanged: (b, o, n) =>
                ((SfCheckBox)b).StateChanged?.Invoke(b, new StateChangedEventArgs { IsChecked = (bool?)n }));
        static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox), null);
        static readonly BindableProperty CheckedColorProperty = BindableProperty.Create(nameof(CheckedColor), typeof(Color), typeof(SfCheckBox), Color.Default);
        static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfCheckBox), 14d);
        static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create(nameof(HorizontalTextAlignment),
            typeof(TextAlignment), typeof(SfCheckBox), TextAlignment.Start);

        public SfCheckBox()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = IsChecked != true) });
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        /// <summary>
        /// Text, CheckedColor and FontSize are only stored: nothing draws a box or text in this
        /// stub, unlike Syncfusion's check box, which renders both.
        /// </summary>
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }
    }
}
