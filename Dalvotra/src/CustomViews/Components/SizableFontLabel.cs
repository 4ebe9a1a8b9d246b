using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    /// <summary>
    /// A label whose font size is the platform's named size times a factor, so labels scale with
    /// the system font instead of using fixed points. Setting NamedFontSize or FontSizeFactor
    /// recomputes FontSize; a FontSize set directly afterwards stands until one of them changes
    /// again.
    /// </summary>
    public class SizableFontLabel : Label
    {
        public static readonly BindableProperty NamedFontSizeProperty =
            BindableProperty.Create(nameof(NamedFontSize), typeof(NamedSize), typeof(SizableFontLabel), NamedSize.Default,
                propertyChanged: OnSizeSettingChanged);

        public static readonly BindableProperty FontSizeFactorProperty =
            BindableProperty.Create(nameof(FontSizeFactor), typeof(double), typeof(SizableFontLabel), 1.0,
                propertyChanged: OnSizeSettingChanged);

        /// <summary>
        /// The named size the factor is applied to; Default unless set.
        /// </summary>
        public NamedSize NamedFontSize
        {
            get { return (NamedSize)GetValue(NamedFontSizeProperty); }
            set { SetValue(NamedFontSizeProperty, value); }
        }

        /// <summary>
        /// Multiplier on the named size, e.g. 1.25 is a quarter larger; 1 unless set.
        /// </summary>
        public double FontSizeFactor
        {
            get { return (double)GetValue(FontSizeFactorProperty); }
            set { SetValue(FontSizeFactorProperty, value); }
        }

        public SizableFontLabel()
        {
            UpdateFontSize();
        }

        static void OnSizeSettingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SizableFontLabel)bindable).UpdateFontSize();
        }

        void UpdateFontSize()
        {
            FontSize = Device.GetNamedSize(NamedFontSize, this) * FontSizeFactor;
        }
    }
}
