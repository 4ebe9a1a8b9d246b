/*
 * Shows the final list of towers from a channel scan, with a progress meter above it, and lets the
 * user tap a tower to fine-tune it or go on to the success step. Each time the page appears it
 * rebuilds its layout, starts the view model's scan, and subscribes to channel-count and progress
 * events. Leaving the page stops the scan and drops the progress handler. The view model's Setup
 * runs on each appearance until UpdateCount records, in finalScanPerformed, a count above one.
 */
using System;
using Dalvotra.Models.TowerData;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.ViewModels;

using Xamarin.Forms;

using Dalvotra.CustomViews.QuickPoint;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace Dalvotra.SmartWaveViews
{
    public partial class QuickPointResultsPage : QuickPointBasePage
    {
        /// <summary>
        /// Replaced by each InitView call, so Updated always drives the meter of the most recently
        /// built layout.
        /// </summary>
        private ProgressMeter scanProgressMeter;

        /// <summary>
        /// Created once per page instance; its localTowerData feeds the list, and it raises the
        /// count and progress events this page handles.
        /// </summary>
        SWResultsViewModel viewModel;

        /// <summary>
        /// Becomes true once UpdateCount sees more than one channel; from then on OnAppearing no
        /// longer calls viewModel.Setup.
        /// </summary>
        bool finalScanPerformed;

        public QuickPointResultsPage()
        : base(StatusStyle.Normal,QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton)
        {
            viewModel = new SWResultsViewModel();
            InitializeComponent();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Setup runs on the first appearance and on later ones until a scan has reported more
            // than one channel.
            if (!finalScanPerformed){
                viewModel.Setup();
            }
            bottomControlStack.changeNextButton();
            // InitView runs before the progress handler is attached, so scanProgressMeter already
            // exists when Updated is first called.
            InitView();
            viewModel.OnUpdatedChannelCount += UpdateCount;
            viewModel.BeginChannelScan();
            viewModel.OnUpdatedScanProgress+=Updated;
            setBoost(viewModel.getBoostStatus());

        }

        /// <summary>
        /// Handler for the view model's progress value, passed straight to the meter built by
        /// InitView.
        /// </summary>
        public void Updated(int Progress)
        {
            scanProgressMeter.UpdateProgress(Progress);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with BeginChannelScan in OnAppearing, so the scan does not keep running while
            // another page is on top.
            viewModel.StopChannelScan();
            viewModel.OnUpdatedScanProgress-=Updated;
        }

        /// <summary>
        /// Counts of zero or one are ignored: a count of 5 sets finalScanPerformed, while 1 leaves
        /// it as it was.
        /// </summary>
        void UpdateCount(int count)
        {
            if (count <= 1)
            {
                return;
            }

            if (!finalScanPerformed)
            {
                finalScanPerformed = true;
            }
        }

        void InitView()
        {
            Button helpButton = new Button
            {
                Text = "Having Trouble?",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 5.0),
                BackgroundColor = Color.Transparent
            };
            helpButton.Clicked += HelpButton_Clicked;
            ContentView presetView = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White
            };

            Grid scanGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // The star heights .1, .825 and .075 sum to 1, so on a grid 1000 units
                        // tall the meter, list and help button get 100, 825 and 75 units.
                        Height = new GridLength(.1, GridUnitType.Star)
                    },
                      new RowDefinition
                    {
                        Height = new GridLength(.825, GridUnitType.Star)
                    },
                      new RowDefinition
                    {
                        Height = new GridLength(.075, GridUnitType.Star)
                    },
                },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            }
            };

            SWQuickPointListView resultsListView = new SWQuickPointListView
            {
                Margin = new Thickness(0, 0, 0, 0),
                ItemsSource = viewModel.localTowerData,
            };

            resultsListView.ItemTapped += ResultsListView_ItemTapped;

            // Side margins of -5 with side padding of 5 push the frame's border outward while the
            // list keeps roughly its original horizontal extent.
            Frame resultsFrame = new Frame
            {
                BorderColor = Color.LightGray,
                Padding = new Thickness(5, 0, 5, 0),
                HasShadow = false,
                Margin = new Thickness(-5, 10, -5, 0),
                Content = resultsListView
            };

            // The results step sets the status bar to 3, following the scan page's 2.
            quickPointStatusBar.UpdateStatusProgress(3);

            scanProgressMeter = new ProgressMeter(0);

            scanGrid.Children.Add(scanProgressMeter, 0, 0);
            scanGrid.Children.Add(resultsFrame, 0, 1);
            scanGrid.Children.Add(helpButton, 0, 2);


            presetView.Content = scanGrid;

            AddPageContent(presetView);



        }

        void HelpButton_Clicked(object sender, EventArgs e)
        {
            ShowTips();
        }

        /// <summary>
        /// Casts the tapped item to Tower, matching the Tower items in localTowerData; the scan is
        /// stopped before the fine-tune page is pushed, so it does not keep running behind that
        /// page.
        /// </summary>
        void ResultsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Console.WriteLine("User Selected Tower: " + ((Tower)e.Item).channel);
            viewModel.StopChannelScan();
            SWFineTuneSingleChannelPage fineTuneSingle = new SWFineTuneSingleChannelPage((Tower)e.Item);
            Navigation.PushAsync(fineTuneSingle);
        }

        public override void NextButtonPressed()
        {
            base.NextButtonPressed();
            // A new success page is created on each press.
            QuickPointSuccessPage success = new QuickPointSuccessPage(QuickPointBottomControlView.BottomControlStyle.NavNoBoostButton,false);
            Navigation.PushAsync(success);
        }


        public override void PlayPauseButtonPressed()
        {
            base.PlayPauseButtonPressed();
        }

        public override void BottomControlBackButtonPressed()
        {
            base.BottomControlBackButtonPressed();
            // Pops back to the previous page; OnDisappearing then stops the scan.
            Navigation.PopAsync();
        }
    }
}
