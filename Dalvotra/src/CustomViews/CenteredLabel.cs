/*
 * A label that centers itself both ways and expands to take spare room in its layout.
 */
using Dalvotra.CustomViews.Components;
using Xamarin.Forms;

namespace Dalvotra.CustomViews
{
    public class CenteredLabel : SizableFontLabel
    {
        public CenteredLabel()
        {
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
        }
    }
}
