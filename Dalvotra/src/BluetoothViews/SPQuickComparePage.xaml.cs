/*
 * Shows a quick-compare carousel built from the view model it is given and turns the carousel's
 * scan start and finish events into showing and hiding a "Performing Scan..." popup. A menu tap
 * invokes the back delegate passed to the constructor instead of the base menu handling.
 */
using System;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.QuickCompare;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPQuickComparePage : WGStandardPage
    {
        private QuickCompareCarousel carousel;
        /// <summary>
        /// Counts how many times InitView has built a carousel.
        /// </summary>
        private int loadCount;
        private SPQuickCompareViewModel viewModel;
        public event BackButtonPressed OnBackbuttonPressed;
        public SPQuickComparePage(BackButtonPressed backDelegate, SPQuickCompareViewModel viewModel) : base(true, "Quick Compare", true, "SLMPro")
        {
            this.OnBackbuttonPressed += backDelegate;
            this.viewModel = viewModel;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            base.OnAppearing();
            this.InitView();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private void InitView()
        {
            // The page's current size at the time of appearing is passed to the carousel, which
            // derives its item height from it.
            var pageHeight = this.Height;
            var pageWidth = this.Width;

            // Only the first two appearances build a new carousel; from the third on, the existing
            // carousel and any locations added to it stay in place.
            if (loadCount < 2)
            {
                carousel = new QuickCompareCarousel(pageWidth, pageHeight, viewModel)
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0)
                };

                carousel.OnCompletedScan += () =>
                {
                    HidePopup();
                };

                carousel.OnStartedScan += () => {
                    ShowPopup("Performing Scan...");
                };

                carousel.VerticalOptions = LayoutOptions.Start;
                containerView.Content = carousel;
                loadCount++;
            }
        }

        public override void MenuTap_TappedAsync(System.Object sender, System.EventArgs e)
        {
            // If no handler is attached, a menu tap does nothing.
            OnBackbuttonPressed?.Invoke();
        }
        public void ForceLoadWorkaround()
        {
            Console.WriteLine("This work?");
        }
    }
}
