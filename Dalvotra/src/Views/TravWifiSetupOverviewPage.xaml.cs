/*
 * Presents the first WiFi setup step, telling the user a WiFi connection is needed for software
 * updates and offering either to continue or to skip. Each appearance rebuilds the content through
 * InitView: two labels in a two-row grid are handed to AddPageContent, with the status bar set to
 * 0 and the bottom bar's next button switched. Next opens TravWifiSetupPage and passes on whether
 * setup began from a software update; "Not now" opens TravHomePage instead; back, menu and the
 * hardware back button pop this page. All of these share ButtonClicked, which blocks further taps
 * until a one-second timer clears it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravWifiSetupOverviewPage : TravWifiSetupBasePage
    {
        private SizableFontLabel instructionLabel;
        private SizableFontLabel notnowLabel;
        private SizableFontLabel havingTroubleLabel;
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Passed on unchanged to TravWifiSetupPage when the user continues.
        /// </summary>
        public bool fromSWUpdate;

        public TravWifiSetupOverviewPage(bool fromUpdate = false)
        {
            InitializeComponent();
            fromSWUpdate = fromUpdate;
            ButtonClicked = false;
        }

        public bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        protected override void OnAppearing()
        {
            // Runs first so the base page has created the status bar that InitView updates.
            base.OnAppearing();

            // Unlike the check page, there is no initialized flag here, so a fresh layout and
            // bottom bar are built each time the page reappears.
            InitView();
            IgnoreDisconnects();
            ObserveDisconnects();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        private void InitView()
        {

            instructionLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = App.fontSize,

                Text = "Your system needs a WiFi connection to perform software updates. Please set up your WiFi connection now.",
            };

            notnowLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                FontSize = App.fontSize - 2,

                Text = "Not now, I'll set this up later.",
            };
            // Tapping the underlined label is the skip path, handled by NotnowGesture_Tapped.
            var notnowGesture = new TapGestureRecognizer();
            notnowGesture.Tapped += NotnowGesture_Tapped;
            notnowLabel.GestureRecognizers.Add(notnowGesture);

            havingTroubleLabel = new SizableFontLabel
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

            // Two equal star rows: the instruction fills the top half and the skip link fills the
            // bottom half.
            Grid tempGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) },
				new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) },
			},
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            travWifiSetupStatusBar.UpdateStatusProgress(0);
            tempGrid.Children.Add(instructionLabel, 0, 0);
            tempGrid.Children.Add(notnowLabel, 0, 1);

            ContentView tempContentView = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = tempGrid
            };

            AddPageContent(tempContentView);
            // Called after AddPageContent because that call creates the bottom control view this
            // line uses.
            travWifiSetupBottomControlView.changeNextButton();
        }

        private void NotnowGesture_Tapped(object sender, EventArgs e)
        {
            // A second tap within one second of the first is ignored, like on the other navigation
            // paths.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // Built with true here, whereas the check page's next button builds TravHomePage
                // with false.
                TravHomePage travHomePage = new TravHomePage(true);
                Navigation.PushAsync(travHomePage);
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        public override void NextButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                TravWifiSetupPage travWifiSetupPage = new TravWifiSetupPage(fromSWUpdate);
                Navigation.PushAsync(travWifiSetupPage);
                // The timer clears ButtonClicked after a second and runs only once, since
                // ClickButtonAgain returns false.
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }

            
        }

        public override void BottomControlBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }
        /// <summary>
        /// Returns true to suppress the default back navigation, even while a tap is being blocked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
            return true;
        }
    }
}
