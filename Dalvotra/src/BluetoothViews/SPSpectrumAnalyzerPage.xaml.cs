/*
 * Runs a spectrum analyzer screen that is locked to landscape. The view model is created once in
 * the constructor and reused, and each appearance re-locks landscape, rebuilds the analyzer view
 * over it, overlays a Settings button near the bottom-right, and calls Setup. Disappearing
 * restores portrait and calls Teardown. Pressing Settings pushes a popup that holds a
 * configuration view bound to the same view model, and tapping that view's background removes the
 * popup again.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.CustomViews.SLMPro;
using Dalvotra.ViewModels;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;
using Xamarin.Forms;

namespace Dalvotra.BluetoothViews
{
    public partial class SPSpectrumAnalyzerPage : WGStandardPage
    {
        /// <summary>
        /// Holds the most recently pushed popup; HideConfigSettings removes whichever instance this
        /// field refers to.
        /// </summary>
        SpectrumConfigPopup popupPage;
        SPSpectrumAnalyzerView spectrumAnalyzerView;
        SpectrumAnalyzerViewModel viewModel;

        public SPSpectrumAnalyzerPage() : base (true, "Spectrum Analyzer", true, "SLMPro") {
            InitializeComponent();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);
            // Created once per page, so the Setup and Teardown calls on each visit all act on this
            // same instance.
            viewModel = new SpectrumAnalyzerViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            // Portrait is restored here on the hardware or software back path, and in OnDisappearing.
            // Leaving the page any other way does not pass through this method.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel.Teardown();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-locked here because OnDisappearing switches to portrait, and the page can appear
            // again without being reconstructed.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Landscape);

            spectrumAnalyzerView = new SPSpectrumAnalyzerView(viewModel);
            Button button = new Button
            {
                BackgroundColor = Color.White,
                Text = "Settings",
            };

            Frame frame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = button
            };

            button.Pressed += delegate {
                Console.WriteLine("Edit button pressed");
                this.ShowPopup();
            };

            AbsoluteLayout absoluteLayout = new AbsoluteLayout();
            // Proportional bounds make the analyzer fill 95% of the width and height, anchored at
            // the top-left.
            AbsoluteLayout.SetLayoutBounds(spectrumAnalyzerView, new Rectangle(0, 0, .95, .95));
            AbsoluteLayout.SetLayoutFlags(spectrumAnalyzerView, AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(spectrumAnalyzerView);

            // The frame is 20% wide and 15% tall. A proportional X of 0.975 on a 1000-wide layout
            // places it at (1000−200)×0.975 = 780, which leaves a 20-unit gap on the right.
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0.975, 0.975, .2, .15));
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(frame);

            containerView.Content = absoluteLayout;
            // Setup runs only after the analyzer view is built and attached to the page content.
            viewModel.Setup();
        }

        async void ShowPopup()
        {
            // The popup view's height is set to half the page's width.
            var view = new SpectrumConfigSettings(this.viewModel)
            {
                HeightRequest = this.Width / 2
            };

            popupPage = new SpectrumConfigPopup(view, "Location");
            view.OnBackgroundTapped += delegate {
                this.HideConfigSettings();
            };
            view.VerticalOptions = LayoutOptions.CenterAndExpand;
            await PopupNavigation.Instance.PushAsync(popupPage, true);
        }

        async void HideConfigSettings()
        {
            await PopupNavigation.Instance.RemovePageAsync(popupPage, true);
        }
    }
}
