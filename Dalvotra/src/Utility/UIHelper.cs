using System;
using Xamarin.Forms;

namespace Dalvotra.Utility
{
    /// <summary>
    /// Small view helpers shared by the pages.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>
        /// Press feedback for a tapped button or image: it dims to half opacity at once and is
        /// fully opaque again after 150 ms, also when pressed again meanwhile. Call it on the main
        /// thread; it does not wait.
        /// </summary>
        public static void ButtonClick(VisualElement button)
        {
            button.Opacity = 0.5;
            Device.StartTimer(TimeSpan.FromMilliseconds(150), () =>
            {
                button.Opacity = 1;
                return false;
            });
        }
    }
}
