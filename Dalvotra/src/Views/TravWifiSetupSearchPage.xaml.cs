/*
 * Builds one step of a setup flow that invites the user to search for TV satellites, rebuilding
 * its view each time the page appears. Three labels are stacked in a grid, wrapped in a
 * ContentView and handed to the base page through AddPageContent, and the base status bar is given
 * progress value 3. The inherited Next button pushes TravSearchSetupStartPage, the inherited back
 * button pops this page, and tapping the "not now" link pushes a TravHomePage.
 */
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravWifiSetupSearchPage : TravWifiSetupBasePage
    {
        /// <summary>
        /// These label fields are reassigned each time InitView runs, so they always refer to the
        /// most recently built view.
        /// </summary>
        SizableFontLabel instructionLabel;
        SizableFontLabel notnowLabel;
        SizableFontLabel havingTroubleLabel;

        public TravWifiSetupSearchPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Because InitView runs here and not in the constructor, the labels, grid and status
            // bar update are redone on every appearance, including when the user returns to this
            // page after a pop.
            InitView();
        }

        void InitView()
        {
            instructionLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10,0,10,0),
                MaxLines = 3,
                FontSizeFactor = 1.25,
                Text = "Let's search for your TV satellites.",
            };

            // Styled as a link; tapping it skips the search and goes to the home page.
            notnowLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSizeFactor = 1,
                Text = "Not now, I'll search later.",
            };
            var notnowGesture = new TapGestureRecognizer();
            // The push is not awaited and does not replace this page, so this page stays on the
            // navigation stack beneath the home page.
            notnowGesture.Tapped += (sender, e) => Navigation.PushAsync(new TravHomePage(false));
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
                Text = "Having trouble?",
            };

            // Star heights are relative weights: the three .33 rows each take 33% of the height
            // and the .01 row takes 1%, with nothing placed in it.
            var gridMain = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0,0,0,0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.33, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.01, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                },
            };

            ContentView cMain = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };

            travWifiSetupStatusBar.UpdateStatusProgress(3);

            gridMain.Children.Add(instructionLabel, 0, 0);
            gridMain.Children.Add(notnowLabel, 0, 1);
            // With VerticalOptions End, this label sits at the bottom of the third row, not at its
            // centre.
            gridMain.Children.Add(havingTroubleLabel, 0, 2);

            cMain.Content = gridMain;
            // The content goes through the base page's AddPageContent instead of being assigned to
            // Content directly.
            AddPageContent(cMain);

        }

        public override void NextButtonPressed()
        {
            // The base handling runs before the next page is pushed.
            base.NextButtonPressed();
            TravSearchSetupStartPage tsst = new TravSearchSetupStartPage();
            Navigation.PushAsync(tsst);
        }

        public override void BottomControlBackButtonPressed()
        {
            base.BottomControlBackButtonPressed();
            // The base handling runs before this page is popped.
            Navigation.PopAsync();
        }
    }
}
