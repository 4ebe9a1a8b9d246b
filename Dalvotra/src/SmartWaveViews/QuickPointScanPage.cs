/*
 * Runs the live channel-scan step. While the page is visible it subscribes to the view model's
 * bucket updates, starts the scan, and shows the total together with the strong, moderate and weak
 * channel counts. Each bucket also compares its total with the first non-zero total and sets the
 * shared tone manager's rate from the difference, so the audio reflects whether moving the antenna
 * gains or loses channels. The layout is built only until the first bucket arrives; later
 * appearances replay viewModel.lastBucket into the existing views instead. The next button opens a
 * results page, and the map/list button hands this same view model to a fine-tune page.
 */
using System;

using Dalvotra.Models;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.Components;


using Syncfusion.XForms.ProgressBar;

using Xamarin.Forms;
using Dalvotra.SmartWaveViewModels;

using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.Models.Audio;
using Dalvotra.CustomViews.QuickPoint;


namespace Dalvotra.SmartWaveViews
{
    public partial class QuickPointScanPage : QuickPointBasePage
    {

        /// <summary>
        /// An indeterminate spinner drawn beneath the "Scanning" label in the same grid cell.
        /// </summary>
        SfCircularProgressBar circularProgressBar;

        /// <summary>
        /// This same instance is passed to SWFineTunePage when the map/list button is pressed, so
        /// that page works on the same scan state.
        /// </summary>
        QuickPointScanViewModel viewModel;

        /// <summary>
        /// Assigned in InitView; UpdatedChannelBuckets writes each bucket's total into it.
        /// </summary>
        SizableFontLabel totalChannelValueLabel;

        /// <summary>
        /// Created in InitView and updated from every bucket with the matching strong, moderate or
        /// weak count.
        /// </summary>
        SignalBucketView strongChannels;
        SignalBucketView moderateChannels;
        SignalBucketView weakChannels;


        VariableRateAudioToneManager audioPlayer;

        bool enabled = false;
        /// <summary>
        /// Set by the first bucket. From then on OnAppearing skips InitView and refreshes the
        /// existing views from lastBucket.
        /// </summary>
        bool initialScanPerformed;

        /// <summary>
        /// Reference total for the tone rate. It is null until the first bucket and is replaced
        /// whenever it is 0, so a scan that starts at zero channels takes its reference from the
        /// next bucket.
        /// </summary>
        double? baseCount=null;

        /// <summary>
        /// The rate used when a total equals baseCount; differences from baseCount are added to it
        /// as a fraction of baseCount.
        /// </summary>
        double baseRate = 1;

        public QuickPointScanPage()
        : base(StatusStyle.Normal,QuickPointBottomControlView.BottomControlStyle.NavWithMapListButton)
        {
            
            InitializeComponent();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel = new QuickPointScanViewModel();
            audioPlayer = new VariableRateAudioToneManager();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.OnUpdatedChannelBuckets += UpdatedChannelBuckets;
            bottomControlStack.changeNextButton();
            // The layout is built on the first appearance, or on any appearance before a bucket
            // has arrived. Otherwise the earlier views are kept and filled from the last bucket,
            // so they show current counts straight away.
            if(!initialScanPerformed)
            {
                InitView();
            }else {
                UpdatedChannelBuckets(viewModel.lastBucket);
            }
           
            viewModel.BeginChannelScan();
            quickPointStatusBar.UpdateStatusProgress(2);
            // The static enabled flag carries the sound setting across appearances, so the tone
            // resumes here if it was on.
            if(VariableRateAudioToneManager.enabled)
            {
                VariableRateAudioToneManager.Instance.Enable();
            }
            setBoost(viewModel.getBoostStatus());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the scan and unsubscribes, so buckets no longer update this page's views while
            // it is hidden.
            viewModel.StopChannelScan();
             viewModel.OnUpdatedChannelBuckets -= UpdatedChannelBuckets;
        }
        

        /// <summary>
        /// Called for each bucket. The rate is baseRate + (baseCount - total) / baseCount, so a
        /// total below the reference raises the rate, a total above it lowers the rate, and an
        /// equal total sends no update.
        /// </summary>
        void UpdatedChannelBuckets(ChannelBucket bucket)
        {

            // The first bucket with channels fixes the reference count and does not change the rate.
            if (baseCount == null || baseCount == 0)
            {
                baseCount = (double)bucket.TotalChannelCount;
            }
            else if (baseCount > bucket.TotalChannelCount)
            {                
                // With baseCount 20 and a total of 15, the rate is 1 + 5/20 = 1.25; Math.Max keeps
                // the value sent at zero or above.
                var newBaseRate = baseRate + (((baseCount - bucket.TotalChannelCount) / baseCount));
                Console.WriteLine($"New beep rate {newBaseRate}");
                VariableRateAudioToneManager.Instance.UpdateRate(Math.Max(0.0, (double)newBaseRate));
            }
            else if (baseCount < bucket.TotalChannelCount){
                // Uses the same formula with a negative difference: baseCount 20 and a total of 30
                // give 1 + (-10/20) = 0.5, which is passed on as is.
                var newBaseRate = baseRate + (((baseCount - bucket.TotalChannelCount) / baseCount));
                Console.WriteLine($"New beep rate {newBaseRate}");
                VariableRateAudioToneManager.Instance.UpdateRate((double)newBaseRate);
            }

            if(!initialScanPerformed){
                initialScanPerformed = true;
            }

            // The labels are updated after the rate logic for every bucket, including the first
            // one that only sets baseCount.
            totalChannelValueLabel.Text = bucket.TotalChannelCount.ToString();
            strongChannels.updateCount(bucket.StrongChannelCount);
            weakChannels.updateCount(bucket.WeakChannelCount);
            moderateChannels.updateCount(bucket.ModerateChannelCount);

        }

        bool ShowScanPopup()
        {
            return false;
        }

        void InitView()
        {
            circularProgressBar = new SfCircularProgressBar
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
                IsIndeterminate = true
            };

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
                        // Rows of .9 and .1 leave the bottom tenth for the help button. Columns of
                        // .4 and .6 split a page 500 units wide into 200 units for the progress
                        // column and 300 for the bucket column.
                        Height = new GridLength(.90, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(.1, GridUnitType.Star)
                    },

                 },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) }
                            }
            };

            Grid progressGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // Two equal rows: the spinner with the overlaid "Scanning" label on top,
                        // and the total count below.
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },

                 },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            }
            };

            Grid scanGrid2 = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // Four equal rows, holding the help text and then the strong, moderate and
                        // weak bucket views in that order.
                        Height = new GridLength(.25, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength( .25, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength( .25, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength( .25, GridUnitType.Star)
                    },

                 },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            }
            };

            SizableFontLabel scanningLabel = new SizableFontLabel
            {
                Text = "Scanning",
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)
            };

            SizableFontLabel totalChannelLabel = new SizableFontLabel
            {
                Text = "Total Channels",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSizeFactor = 1
            };

            // Shows "--" until the first bucket replaces it with the total.
            this.totalChannelValueLabel = new SizableFontLabel
            {
                Text = "--",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSizeFactor = 3

            };

            StackLayout channelCountStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };

            

            channelCountStack.Children.Add(totalChannelLabel);
            channelCountStack.Children.Add(totalChannelValueLabel);

            



            SizableFontLabel helpLabel = new SizableFontLabel
            {
                Text = "Move antenna to maximize Moderate and Strong channels",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10)
            };


            strongChannels = new SignalBucketView(2, 26);
            moderateChannels = new SignalBucketView(1, 6);
            weakChannels = new SignalBucketView(0, 1);


            scanGrid2.Children.Add(helpLabel, 0, 0);
            scanGrid2.Children.Add(strongChannels, 0, 1);
            scanGrid2.Children.Add(moderateChannels, 0, 2);
            scanGrid2.Children.Add(weakChannels, 0, 3);

            progressGrid.Children.Add(circularProgressBar, 0, 0);
            // Shares the progress bar's cell and is added after it, so the label is drawn on top
            // of the spinner.
            progressGrid.Children.Add(scanningLabel, 0, 0);
            progressGrid.Children.Add(channelCountStack, 0, 1);
            scanGrid.Children.Add(progressGrid, 0, 0);
            scanGrid.Children.Add(scanGrid2, 1, 0);

            Button helpButton = new Button
            {
                Text = "Having Trouble?",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 10, 0, 0.0)
            };

            scanGrid.Children.Add(helpButton,0,1);
            // Spans both columns so the button centres across the full width of the bottom row.
            Grid.SetColumnSpan(helpButton,2);

            quickPointStatusBar.UpdateStatusProgress(2);
            presetView.Content = scanGrid;

            AddPageContent(presetView);


        }

        public override void NextButtonPressed()
        {
            base.NextButtonPressed();

            // Each press creates a new results page, which builds its own SWResultsViewModel.
            QuickPointResultsPage results = new QuickPointResultsPage();
            Navigation.PushAsync(results);

        }

        public override void BottomControlBackButtonPressed()
        {
            base.BottomControlBackButtonPressed();
            // Pops back to the previous page; OnDisappearing then stops the scan.
            this.Navigation.PopAsync();
        }

        public override void MapListButtonPressed()
        {
            base.MapListButtonPressed();
            SWFineTunePage fineTune = new SWFineTunePage(this.viewModel);
            // The handler is detached before the push. The later removal in OnDisappearing then
            // does nothing, because removing a delegate that is not subscribed has no effect.
            viewModel.OnUpdatedChannelBuckets -= UpdatedChannelBuckets;
            Navigation.PushAsync(fineTune);
        }
        public override void PlayPauseButtonPressed()
        {
            base.PlayPauseButtonPressed();
        }

        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();
            // Toggles the shared tone manager according to its static flag rather than any state
            // held by this page.
            if(VariableRateAudioToneManager.enabled){
                VariableRateAudioToneManager.Instance.Disable();

            }else {
                VariableRateAudioToneManager.Instance.Enable();
            }
        }
    }
}
