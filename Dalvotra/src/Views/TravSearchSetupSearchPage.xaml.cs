/*
 * Shows the in-progress step of the search setup: an animated dish image, a status heading with a
 * text line that other code can set through the public StatusTextFromIDU field, and a help link.
 * On each appearance, InitView rebuilds the view, sets the shared status bar to 1 and hands the
 * view to AddPageContent, so the base frame is built with only the search flag set. A stow press
 * moves on by pushing a new completion page.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Rollbar;
using Syncfusion.XForms.TabView;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchSetupSearchPage : TravSearchSetupBasePage
    {
        /// <summary>
        /// Public and recreated on each appearance, so text set on an earlier instance is lost, and
        /// callers must write to the current one after the page appears.
        /// </summary>
        public SizableFontLabel StatusTextFromIDU;
        public Image TravlerImage;

        TravSearchViewModel viewModel;

        /// <summary>
        /// The flags map to adjust off, search on and next off.
        /// </summary>
        public TravSearchSetupSearchPage() : base(false, true, false)
        {
            InitializeComponent();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel = new TravSearchViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitView();
        }

        void InitView()
        {
            // IsAnimationPlaying makes the gif animate as soon as it is shown.
            TravlerImage = new Image()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsAnimationPlaying = true,
                Source = "dishgif.gif"
            };


            // The stack places the fixed Status heading above the IDU text within a single grid
            // row.
            var statusStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var statusLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSizeFactor = 1,
                Text = "Status"
            };
            StatusTextFromIDU = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSizeFactor = 1.25,
                Text = "Status Text from IDU goes here"
            };

            statusStack.Children.Add(statusLabel);
            statusStack.Children.Add(StatusTextFromIDU);

            var helpLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSizeFactor = 1,
                Text = "Having trouble?"
            };

            // Rows of 0.4, 0.4 and 0.2 give the image and the status stack 40% of the height each,
            // and the help link 20%.
            var layout = new Grid()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(0.4, GridUnitType.Star) },//image
                    new RowDefinition{ Height = new GridLength(0.4, GridUnitType.Star) },//status label
                    new RowDefinition{ Height = new GridLength(0.2, GridUnitType.Star) },//bottom text label
                    
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            layout.Children.Add(TravlerImage, 0, 0);
            layout.Children.Add(statusStack, 0, 1);
            layout.Children.Add(helpLabel, 0, 2);

            var contentView = new ContentView()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = layout
            };

            // Progress value 1 marks this as the step before the completion page, which uses 2.
            travWifiSearchStatusBar.UpdateStatusProgress(1);

            AddPageContent(contentView);
        }

        /// <summary>
        /// Only calls the empty base handler, so a search press does nothing on this page.
        /// </summary>
        public override void SearchButtonPressed()
        {
            base.SearchButtonPressed();
        }

        public override void StowButtonPressed()
        {
            base.StowButtonPressed();
            // A new completion page is created on each stow press, so repeated presses push
            // separate pages onto the stack.
            var page = new TravSearchSetupCompletePage();
            // PushAsync is not awaited, so the handler returns before the navigation finishes.
            Navigation.PushAsync(page);
        }
    }
}
