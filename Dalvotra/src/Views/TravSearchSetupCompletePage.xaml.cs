/*
 * Shows the final step of the search setup: a completion heading, a message, a two-column table of
 * satellite numbers with a green check or red X for each lock state, and a help link. On every
 * appearance, InitView rebuilds the whole view and sets the shared status bar to 2. It then passes
 * the view to AddPageContent, so the base page frames it with the adjust and next flags set. The
 * lock results are filled in here with three fixed entries, and SatelliteLockResult is the row
 * record the table is built from.
 */
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchSetupCompletePage : TravSearchSetupBasePage
    {
        /// <summary>
        /// Public, but replaced with a new grid each time the page appears, so outside references
        /// go stale after the next appearance.
        /// </summary>
        public Grid ResultsFromSearchGrid;
        TravSearchSetupCompleteViewModel viewModel;
        public List<SatelliteLockResult> satelliteLockResults;

        /// <summary>
        /// The flags map to adjust on, search off and next on.
        /// </summary>
        public TravSearchSetupCompletePage() : base(true, false, true)
        {
            InitializeComponent();
            // Portrait is locked here at construction, and the base OnAppearing locks it again on
            // each appearance.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            satelliteLockResults = new List<SatelliteLockResult>();

            viewModel = new TravSearchSetupCompleteViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitView();
        }

        /// <summary>
        /// Must run after base.OnAppearing, which creates the status bar that this method updates
        /// near its end.
        /// </summary>
        void InitView()
        {
            var completeLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSizeFactor = 1.5,
                Text = "Complete!"
            };
            var statusTextfromIDULabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSizeFactor = 1.25,
                Text = $"You should now be able to watch your favorite shows"
            };

            // EndAndExpand pushes the table to the bottom of its 0.5 star row in the outer layout.
            ResultsFromSearchGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(50, 0)
            };

            ResultsFromSearchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            ResultsFromSearchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            // Row 0 is a fixed 25-unit header, and the result rows start at index 1.
            ResultsFromSearchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });

            ResultsFromSearchGrid.Children.Add(new SizableFontLabel() { Text = "Satellite", HorizontalOptions = LayoutOptions.Center, FontSizeFactor = 1, HorizontalTextAlignment = TextAlignment.Center }, 0, 0);
            ResultsFromSearchGrid.Children.Add(new SizableFontLabel() { Text = "Lock Status", HorizontalOptions = LayoutOptions.Center, FontSizeFactor = 1, HorizontalTextAlignment = TextAlignment.Center }, 1, 0);

            // The list is a field, so it is cleared before these three results are added each time
            // the page appears.
            satelliteLockResults.Clear();
            satelliteLockResults.Add(new SatelliteLockResult { isLocked = true, satelliteNumber = "110" });
            satelliteLockResults.Add(new SatelliteLockResult { isLocked = true, satelliteNumber = "119" });
            satelliteLockResults.Add(new SatelliteLockResult { isLocked = false, satelliteNumber = "129" });

            // Starts at 1 because row 0 holds the headers; with the three entries above, the
            // results fill rows 1, 2 and 3, each 40 units high.
            var rowNumber = 1;
            foreach (var row in satelliteLockResults)
            {
                ResultsFromSearchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                ResultsFromSearchGrid.Children.Add(new SizableFontLabel() { Text = row.satelliteNumber, HorizontalOptions = LayoutOptions.Center, FontSizeFactor = 1.25, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center }, 0, rowNumber);
                // Column 1 shows an embedded image resource instead of text: GreenCheck for a
                // locked satellite and RedX otherwise, so 110 and 119 get checks and 129 gets a
                // cross.
                if (row.isLocked)
                {
                    ResultsFromSearchGrid.Children.Add(
                    new Image()
                    {
                        Source = ImageSource.FromResource("Dalvotra.images.GreenCheck.png"),
                        Aspect = Aspect.AspectFit,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent
                    }, 1, rowNumber);
                }
                else
                {
                    ResultsFromSearchGrid.Children.Add(
                    new Image()
                    {
                        Source = ImageSource.FromResource("Dalvotra.images.RedX.png"),
                        Aspect = Aspect.AspectFit,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent
                    }, 1, rowNumber);
                }
                rowNumber++;
            }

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


            // Outer rows of 0.1, 0.2, 0.5 and 0.2 split the height into 10%, 20%, 50% and 20%.
            var layout = new Grid()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(0.1, GridUnitType.Star) },//header
                    new RowDefinition{ Height = new GridLength(0.2, GridUnitType.Star) },//status label
                    new RowDefinition{ Height = new GridLength(0.5, GridUnitType.Star) },//results
                    new RowDefinition{ Height = new GridLength(0.2, GridUnitType.Star) },//bottom text label
                    
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            layout.Children.Add(completeLabel, 0, 0);
            layout.Children.Add(statusTextfromIDULabel, 0, 1);
            layout.Children.Add(ResultsFromSearchGrid, 0, 2);
            layout.Children.Add(helpLabel, 0, 3);


            var contentView = new ContentView()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = layout
            };


            // Sets progress to 2, one past the search page's 1, before the content is handed to
            // the base frame.
            travWifiSearchStatusBar.UpdateStatusProgress(2);

            // Builds the base grid with this view in its middle row and wires up the bottom
            // buttons.
            AddPageContent(contentView);
        }

        /// <summary>
        /// These overrides only call the empty base handlers, so adjust, next and stow presses do
        /// nothing on this page.
        /// </summary>
        public override void AdjustButtonPressed()
        {
            base.AdjustButtonPressed();
        }
        public override void NextButtonPressed()
        {
            base.NextButtonPressed();

        }

        public override void StowButtonPressed()
        {
            base.StowButtonPressed();
        }
    }

    /// <summary>
    /// Plain record for one table row: the satellite number as display text, and whether it is
    /// locked, which selects the check or the cross image.
    /// </summary>
    public class SatelliteLockResult
    {
        public string satelliteNumber { get; set; }
        public bool isLocked { get; set; }
    }
}
