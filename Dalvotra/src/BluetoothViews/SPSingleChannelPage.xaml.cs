/*
 * Shows live signal strength for one tower. Each time the page appears it creates a new view model
 * for the tower, sets it up, rebuilds the layout, and subscribes a handler that writes each signal
 * value into the vertical meter and the numeric label. On disappearing it removes that same
 * handler and tears the view model down, so subscriptions and setup pair up for each visit. The
 * file also defines a carousel that turns a list of shows into framed image cards, and a small
 * view that stacks an image frame over a one-line caption.
 */
using System;
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.TowerData;
using Dalvotra.ViewModels;
using Dalvotra.Utility;
using Xamarin.Forms;
using Syncfusion.SfCarousel.XForms;
using Dalvotra.CustomViews.SLMPro;
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.PopupPageViews;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.DeviceOrientation;

namespace Dalvotra.BluetoothViews
{
    public partial class SPSingleChannelPage : WGStandardPage
    {
        /// <summary>
        /// Supplied at construction and used for three things: building each new view model,
        /// serving as the detail view's binding context, and providing the list of shows for the
        /// carousel.
        /// </summary>
        readonly Tower selectedTower;
        /// <summary>
        /// Replaced on every OnAppearing, so OnDisappearing always tears down the instance created
        /// for the current visit.
        /// </summary>
        private SPSingleChannelPageViewModel viewModel;

        LargeVerticalSignalLevelMeter signalLevel;
        /// <summary>
        /// Kept in a field because an anonymous delegate can only be unsubscribed through the same
        /// reference; without it OnDisappearing could not detach the handler.
        /// </summary>
        UpdatedChannelSignal signalLevelDelegate;
        SizableFontLabel digitalSignalLevel;


        public SPSingleChannelPage(Tower selectedTower) : base (true, "SLM Pro", true, "SLMPro") {
            this.selectedTower = selectedTower;
            InitializeComponent();
        }

        protected override  void OnAppearing()
        {
            Console.WriteLine("SingleChannelPageDidAppear");
            base.OnAppearing();

            // A new view model is built on every appearance rather than once in the constructor,
            // so this Setup pairs with the Teardown in OnDisappearing.
            viewModel = new SPSingleChannelPageViewModel(selectedTower);
            viewModel.Setup();
            InitView();
            // Subscribing only after InitView means the meter and label fields that the handler
            // writes to are already assigned when the first update arrives.
            SetupDelegation();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching before Teardown means the view model no longer holds a reference to this
            // page's handler once the page is gone.
            viewModel.OnUpdatedChannelSignal -= signalLevelDelegate;
            viewModel.Teardown();
        }

        void SetupDelegation()
        {
            signalLevelDelegate = delegate (int signal)
            {
                Console.WriteLine("Updated Signal Level");
                this.signalLevel.UpdateSignal(signal);
                // A value of -62, for example, is shown as "-62dBm" while the meter receives the
                // same integer.
                this.digitalSignalLevel.Text = $"{signal}dBm";
            };

            viewModel.OnUpdatedChannelSignal += signalLevelDelegate;
        }

        void  InitView()
        {
            // Two equal star columns split the lower area in half, with the meter on the left and
            // the title and value stack on the right.
            Grid mainPageContainer = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // After the 20-unit row spacing is taken off, the remaining height is split 30/70. For
            // example, a height of 520 leaves 500, which gives 150 to the detail view and 350 to
            // the signal area.
            Grid columnOneContainer = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 20,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            SingleChannelDetailView singleChannelDetailView = new SingleChannelDetailView
            {
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BindingContext = selectedTower
            };

            // Receives the page's Height and Width as they are at the time InitView runs; the
            // carousel sizes its items from the height value alone.
            var imageCarousel = new ImageCarousel(Height, Width, selectedTower.shows)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            // Starts at 0 and stays there until the first signal callback calls UpdateSignal.
            signalLevel = new LargeVerticalSignalLevelMeter(0)
            {
                BackgroundColor = Color.White
            };

            StackLayout signalAndDigital = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };

            SizableFontLabel title = new SizableFontLabel
            {
                Text = "Signal (SNR)",
                NamedFontSize = NamedSize.Default,
                FontSizeFactor = 1.25,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            // Placeholder text that stays until the first callback replaces it with the formatted
            // signal value.
            digitalSignalLevel = new SizableFontLabel
            {
                Text = "0dBM",
                NamedFontSize = NamedSize.Default,
                FontSizeFactor = 2.5,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };

            signalAndDigital.Children.Add(title);
            signalAndDigital.Children.Add(digitalSignalLevel);

            mainPageContainer.Children.Add(signalLevel, 0, 0);
            mainPageContainer.Children.Add(signalAndDigital, 1, 0);

            columnOneContainer.Children.Add(singleChannelDetailView, 0, 0);
            columnOneContainer.Children.Add(mainPageContainer, 0, 1);

            // Assigning new content on each appearance discards the tree built during the previous
            // visit.
            containerView.Content = columnOneContainer;
        }

        protected override void OnSizeAllocated (double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }

    /// <summary>
    /// Wraps a linear carousel under a bold "Shows" header, with one card per show.
    /// </summary>
    public class ImageCarousel : ContentView
    {
        SfCarousel imageCarousel;
        ObservableCollection<SfCarouselItem> carouselItems;

        public ImageCarousel(double height, double width, List<Dalvotra.Models.TowerData.Show> shows)
        {
            BackgroundColor = Color.Transparent;
            imageCarousel = new SfCarousel();
            imageCarousel.ViewMode = ViewMode.Linear;
            imageCarousel.ItemSpacing = 30;
            imageCarousel.VerticalOptions = LayoutOptions.CenterAndExpand;

            carouselItems = new ObservableCollection<SfCarouselItem>();

            // Creates one carousel item per show, in list order. An empty list produces an empty
            // carousel, and a null list throws at shows.Count.
            for (int i = 0; i < shows.Count; i++)
            {
                ImageSource image = shows[i].image;

                Image showImage = new Image
                {
                    Source = image,
                    Aspect = Aspect.AspectFit
                };

                Frame frame = new Frame { HasShadow = true };
                frame.Margin = new Thickness(0, 0, 0, 0);
                frame.Padding = new Thickness(10);
                frame.CornerRadius = 5f;
                frame.BackgroundColor = Color.WhiteSmoke;
                frame.Content = showImage;

                // Each card puts the framed image above the show's title.
                ImageLabelView imageLabelView = new ImageLabelView(frame, shows[i].title);
               
                SfCarouselItem item = new SfCarouselItem()
                {
                    ItemContent = imageLabelView
                };
                carouselItems.Add(item);
            }

            // The header gets the top 20% of the height and the carousel the bottom 80%.
            var horizontalList = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Both item dimensions come from the height argument and are truncated by the int
            // cast. For example, a height of 800 gives items 240 tall and 280 wide.
            imageCarousel.ItemHeight = (int)(height * 0.3);
            imageCarousel.ItemWidth = (int)(height * 0.35);

            // The items are assigned only after every card has been added.
            imageCarousel.ItemsSource = carouselItems;

            horizontalList.Children.Add(imageCarousel, 0, 1);

            var header = new SizableFontLabel
            {
                Text = "Shows",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            horizontalList.Children.Add(header, 0, 0);

            Content = horizontalList;
        }
    }

    /// <summary>
    /// Lays out a caller-supplied image frame in the top 75% and a single-line caption in the
    /// bottom 25%, with 10 units of padding above.
    /// </summary>
    public class ImageLabelView : ContentView
    {
        public ImageLabelView(Frame image, string label)
        {
            SizableFontLabel title = new SizableFontLabel
            {
                Text = label,
                MaxLines = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Grid container = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0,10,0,0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            container.Children.Add(image, 0, 0);
            container.Children.Add(title, 0, 1);

            Content = container;
        }
    }
}
