// Stand-in for the ZXing.Net.Mobile.Forms package (not served): only the members Dalvotra calls.
using System;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    // The overlay drawn over a scanner view: a flash button, shown on request, that reports its clicks.
    public class ZXingDefaultOverlay : Grid
    {
        readonly Button flashButton = new Button { Text = "Flash", IsVisible = false };

        public ZXingDefaultOverlay()
        {
            flashButton.Clicked += (s, e) => FlashButtonClicked?.Invoke(flashButton, e);
            Children.Add(flashButton);
        }

        public bool ShowFlashButton
        {
            get => flashButton.IsVisible;
            set => flashButton.IsVisible = value;
        }

        public event EventHandler FlashButtonClicked;
    }
}
