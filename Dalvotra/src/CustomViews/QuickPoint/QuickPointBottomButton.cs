/*
 * An image button that pads its image by ten units on every side.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.QuickPoint
{
    public class QuickPointBottomButton : ImageButton
    {
        public QuickPointBottomButton()
        {
            Padding = new Thickness(10);
        }
    }
}
