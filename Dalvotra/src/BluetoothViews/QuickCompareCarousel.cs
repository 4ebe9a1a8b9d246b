/*
 * Hosts a carousel of quick-compare location views that grows on demand, all sharing the one view
 * model passed to the constructor. The first location view is built in the constructor and each
 * later one by NewLocation, and both wire it the same way. Its add-location button calls
 * NewLocation again, and its scan start and finish events are relayed through
 * DisplayScanInProgress and HideScanInProgress to this view's own OnStartedScan and
 * OnCompletedScan. A host page therefore subscribes once here rather than once per location.
 */
using System;
using System.Collections.ObjectModel;
using Syncfusion.SfCarousel.XForms;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.QuickCompare;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Dalvotra.BluetoothViews
{
    public class QuickCompareCarousel : ContentView
    {
        SfCarousel quickComparCarasel;
        /// <summary>
        /// Bound as the carousel's ItemsSource, so views added later by NewLocation show up without
        /// the source being reassigned.
        /// </summary>
        ObservableCollection<SfCarouselItem> carouselItems;
        SPQuickCompareViewModel viewModel;

        public event StartedScan OnStartedScan;
        public event CompletedScan OnCompletedScan;
        public QuickCompareCarousel(double width, double height, SPQuickCompareViewModel viewModel)
        {
            this.viewModel = viewModel;
            BackgroundColor = Color.Transparent;
            quickComparCarasel = new SfCarousel();
            quickComparCarasel.Offset = 100;
            quickComparCarasel.ItemSpacing = 0;
            quickComparCarasel.VerticalOptions = LayoutOptions.FillAndExpand;
            carouselItems = new ObservableCollection<SfCarouselItem>();

            var firstView = new QuickCompareLocationView(viewModel);
            firstView.addLocation.Clicked += (sender, e) => 
            {
                NewLocation();
            };
            firstView.OnStartedScan += () => {
                DisplayScanInProgress();
            };
            firstView.OnCompletedScan += () => {
                HideScanInProgress();
            };
            carouselItems.Add(new SfCarouselItem
            {
                ItemContent = firstView
            });

            // Each item is 80% of the given height, truncated to an int; for a height of 600 this
            // gives 480.
            quickComparCarasel.ItemHeight = (int)(height*0.8);
            quickComparCarasel.ItemsSource = carouselItems;
            Content = quickComparCarasel;
        }

        public void DisplayScanInProgress()
        {
            Console.WriteLine("DEBUG PROGRESS POPUP:  SHOW");
            OnStartedScan?.Invoke();
        }

        void HideScanInProgress()
        {
            Console.WriteLine("DEBUG PROGRESS POPUP:  HIDE");
            OnCompletedScan?.Invoke();
        }
        public void FocusOn(int Index)
        {
            quickComparCarasel.SelectedIndex = Index;

        }

        /// <summary>
        /// Appends a fresh location view at the end and wires it exactly like the first, so every
        /// view can in turn add another.
        /// </summary>
        public void NewLocation()
        {
            var nextView = new QuickCompareLocationView(viewModel);
            nextView.addLocation.Clicked += (sender, e) => {
                NewLocation();
            };
            nextView.OnStartedScan += () => {
                DisplayScanInProgress();
            };
            nextView.OnCompletedScan += () => {
                HideScanInProgress();
            };
            carouselItems.Add(new SfCarouselItem
            {
                ItemContent = nextView
            });

            // Selection moves to the newly added last item after half a second; returning false
            // stops the timer after this single run.
            Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
            {
                FocusOn(carouselItems.Count - 1);
                return false;
            });
        }
    }
}
