/*
 * Builds a panel that shows the total channel count and the strong, moderate and weak channel
 * counts reported by a QuickPointScanViewModel, beneath an instruction to move the antenna. The
 * constructor lays out the controls through InitView and then subscribes to the view model's
 * OnUpdatedChannelBuckets event. Each event refreshes the total label and the three
 * SignalBucketView rows. The total from the first bucket is kept as a baseline, and later totals
 * are compared with it to compute a rate that is written to the console.
 */
using System;
using Syncfusion.XForms.ProgressBar;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.SmartWaveViewModels;
using Xamarin.Forms;

namespace Dalvotra.SmartWaveViews.CompanionViews
{
    public class BucketView : ContentView
    {
        private QuickPointScanViewModel viewModel;

        private SfCircularProgressBar circularProgressBar;
        private SizableFontLabel totalChannelValueLabel;

        /// <summary>
        /// These are the three rows of the right-hand column, each updated from the matching count
        /// of every ChannelBucket.
        /// </summary>
        private SignalBucketView strongChannels, moderateChannels, weakChannels;

        public BucketView(QuickPointScanViewModel viewModel)
        {

            this.viewModel = viewModel;
            InitView();

            // Subscribing after InitView makes sure the labels and bucket views the handler writes
            // to already exist when the first update arrives.
            viewModel.OnUpdatedChannelBuckets += UpdatedChannelBuckets;
        }


        private bool enabled = false;
        private bool initialScanPerformed = false;
        /// <summary>
        /// Baseline total channel count, taken from the first bucket received; it is null until
        /// then and is not reassigned afterwards in this class.
        /// </summary>
        private double? baseCount = null;
        private double baseRate = 1.0;
        /// <summary>
        /// Handles each bucket from the view model: it sets the baseline or compares against it,
        /// then pushes the new counts into the total label and the three bucket rows. When the
        /// total equals the baseline, both rate branches are skipped.
        /// </summary>
        private void UpdatedChannelBuckets(ChannelBucket bucket)
        {

            if (baseCount == null)
            {
                baseCount = bucket.TotalChannelCount;
            }
            else if (baseCount > bucket.TotalChannelCount)
            {
                // With a baseline of 20 and a new total of 15, diff is 5, realDiff is 0.25 and
                // newRate is 1.25, so fewer channels than the baseline give a rate above baseRate.
                var diff = baseCount - bucket.TotalChannelCount;
                var realDiff = diff / baseCount;
                var newRate = baseRate + realDiff;

                Console.WriteLine(String.Format("New beep rate {0}", newRate));
            }
            else if (baseCount < bucket.TotalChannelCount)
            {
                // Here diff is negative: a baseline of 20 and a total of 25 give diff -5, realDiff
                // -0.25 and newRate 0.75, so more channels give a rate below baseRate.
                var diff = baseCount - bucket.TotalChannelCount;
                var realDiff = diff / baseCount;
                var newRate = baseRate + realDiff;

                Console.WriteLine(String.Format("New beep rate {0}", newRate));
            }


            if (!initialScanPerformed)
                initialScanPerformed = true;


            // The label starts as "--" from InitView and shows the real count from the first
            // update on.
            totalChannelValueLabel.Text = bucket.TotalChannelCount.ToString();

            strongChannels.updateCount(bucket.StrongChannelCount);
            weakChannels.updateCount(bucket.WeakChannelCount);
            moderateChannels.updateCount(bucket.ModerateChannelCount);
        }

        public void InitView()
        {
            circularProgressBar = new SfCircularProgressBar
            {
                IsIndeterminate = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill

            };

            var outerView = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White,
            };

            // The top row takes 15% of the height for the instruction text and the bottom row
            // takes 85% for the content; the columns split the width 40/60 between the total and
            // the buckets.
            var mainContent = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.85, GridUnitType.Star) }
                },
                ColumnDefinitions = {

                    new ColumnDefinition{ Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(0.6, GridUnitType.Star) }
                }
            };

            var scanIndicatorContent = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {

                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

     

            // Three equal rows, one per signal strength.
            var bucketsContent = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) }
                },
                ColumnDefinitions = {

                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            var scanIndicatorLabel = new SizableFontLabel
            {
                Text = "Scanning",
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10)
            };

            var totalChannelTitleLabel = new SizableFontLabel()
            {
                Text = "Total Channels",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSizeFactor = 1.0
            };

            totalChannelValueLabel = new SizableFontLabel()
            {
                Text = "--",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSizeFactor = 3.0
            };

            var totalChannelContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    totalChannelTitleLabel,
                    totalChannelValueLabel

                }                
            };

      
            var scanningIndicatorLabel = new SizableFontLabel
            {
                Text = "Move antenna to maximize Moderate and Strong channels",


                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,

                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0),

            };

            strongChannels = new SignalBucketView(2, 26);
            moderateChannels = new SignalBucketView(1, 6);
            weakChannels = new SignalBucketView(0, 1);
 


            // From top to bottom, the rows are strong, moderate, weak.
            bucketsContent.Children.Add(strongChannels, 0, 0);
            bucketsContent.Children.Add(moderateChannels, 0, 1);
            bucketsContent.Children.Add(weakChannels, 0, 2);
            scanIndicatorContent.Children.Add(totalChannelContent, 0, 0);
            Grid.SetRowSpan(totalChannelContent, 3);
            mainContent.Children.Add(scanningIndicatorLabel, 0, 0);
            // Spanning both columns lets the instruction text run across the full width of the top
            // row.
            Grid.SetColumnSpan(scanningIndicatorLabel, 2);
            // In the lower row, the total count sits in the left 40% column and the buckets sit in
            // the right 60% column.
            mainContent.Children.Add(scanIndicatorContent, 0, 1);
            mainContent.Children.Add(bucketsContent, 1, 1);

            // The white outer view wraps the grid and becomes this view's content.
            outerView.Content = mainContent;
            Content = outerView;


        }


    }

}
