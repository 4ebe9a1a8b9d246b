/*
 * Provides a card where the user names a location, starts a channel scan and sees the networks
 * found. Tapping Start Scan attaches a completion handler to the shared view model's
 * OnFinishedScan, starts the scan and raises OnStartedScan. When the view model calls back with
 * towers, the handler builds a result from the entered description. It stores that result in the
 * view model, shows it in the carousel, clears the callback and raises OnCompletedScan. The New
 * Location button is public and no handler is attached to it in this class.
 */
using System;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.QuickCompare;
using Dalvotra.Models.TowerData;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.QuickCompare {
    public class QuickCompareLocationView : ContentView {
        /// <summary>
        /// Replaced with a new result each time a scan completes.
        /// </summary>
        QuickCompareResult viewData;
        Entry UserDefinedLocation;
        SPQuickCompareViewModel viewModel;

        /// <summary>
        /// Kept in a field so the same delegate instance can be removed and added again on each
        /// tap.
        /// </summary>
        FinishedScan scanCompletionHandler;

        //handles to propagate event
        public event StartedScan OnStartedScan;
        public event CompletedScan OnCompletedScan;

        public Button addLocation;
        Button startScanButton;
        ChannelCarousel channelCarousel;

        public QuickCompareLocationView(SPQuickCompareViewModel viewModel)
        {
            this.viewModel = viewModel;
            viewData = default(QuickCompareResult);

            Label locationLabel = new SizableFontLabel {
                Text = "Enter a description for this location",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20
            };

            UserDefinedLocation = new Entry { Placeholder = "Location Description", HorizontalTextAlignment = TextAlignment.Center };

            StackLayout locationDescription = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    locationLabel,
                    UserDefinedLocation
                }
            };

            // Loaded by manifest name from the assembly's embedded resources.
            Image dalvotraLogo = new Image {
                Source = ImageSource.FromResource("Dalvotra.images.QuickCompare.png"),
                Margin = new Thickness(0,0,0,15)
            };

            startScanButton = new Button {
                Text = "Start Scan",
                CornerRadius = 5,
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 5, 0)
            };

            addLocation = new Button {
                Text = "New Location",
                CornerRadius = 5,
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 0, 0)
            };

            // The rows split the height 0.2/0.3/0.4/0.1 among the logo, the description entry, the
            // carousel and the buttons.
            Grid mainGrid = new Grid {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(0.2, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.3, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.1, GridUnitType.Star)}
                },

                ColumnDefinitions = {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}}
            };

            Grid buttonsHolder = new Grid {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },

                ColumnDefinitions = {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}}
            };

            buttonsHolder.Children.Add(startScanButton, 0, 0);
            buttonsHolder.Children.Add(addLocation, 1, 0);

            Frame locationDescriptionFrame = new Frame {
                Content = mainGrid,
                Margin = new Thickness(10),
                CornerRadius = 10
            };

            channelCarousel = new ChannelCarousel {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Frame carouselFrame = new Frame {
                Padding = new Thickness(0),
                BorderColor = DalvotraColors.DalvotraBlue(),
                HasShadow = false,
                Content = channelCarousel,
                Margin = new Thickness(0,0,0,15)
            };

            mainGrid.Children.Add(dalvotraLogo, 0, 0);
            mainGrid.Children.Add(locationDescription, 0, 1);
            mainGrid.Children.Add(carouselFrame, 0, 2);
            mainGrid.Children.Add(buttonsHolder, 0, 3);

            SetupHandlers();

            this.Content = locationDescriptionFrame;
        }

        private void SetupHandlers(){
            // The description is read when the scan finishes, not when it starts, so text edited
            // during the scan is what gets saved.
            scanCompletionHandler = towers => {
                Console.WriteLine("New Tower Data == In quick compare location view");
                viewData = new QuickCompareResult {
                                location = UserDefinedLocation.Text,
                                towers = towers
                            };
                this.viewModel.Add(viewData);
                channelCarousel.Set(viewData);
                // Assigning null drops every subscriber, not just this handler, so the view model
                // will not call back again until Start Scan attaches the handler once more.
                viewModel.OnFinishedScan = null;
                OnCompletedScan?.Invoke();
            };

            startScanButton.Clicked += (sender, e) => {
                // Register handler for setting the view
                viewModel.OnFinishedScan -=  scanCompletionHandler;
                viewModel.OnFinishedScan +=  scanCompletionHandler;
                // The handler is attached before the scan begins, so the completion callback is
                // already in place.
                viewModel.BeginChannelScan();
                OnStartedScan?.Invoke();
            };
        }


    }
}
