/*
 * Provides the shared frame for the search setup pages: a portrait, three-row layout with a
 * progress status bar on top, page-specific content in the middle and a strip of buttons at the
 * bottom. Subclasses first call base.OnAppearing, which locks portrait and creates a fresh status
 * bar. They then hand their own view to AddPageContent, which builds the grid around it. Presses
 * on the bottom strip go to four virtual handlers that are empty here and are overridden per page.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.Trav;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchSetupBasePage : WGStandardPage
    {
        Grid pageGrid;
        ContentView pageSpecificContent;
        public static ImageSource displayImage;
        public static string _displayName = "Display Name";

        /// <summary>
        /// Public and recreated in every OnAppearing, so subclasses should touch it only after
        /// calling base.OnAppearing.
        /// </summary>
        public TravSearchSetupStatusBar travWifiSearchStatusBar;
        TravSearchSetupBottomControlView travWifiSearchBottomControlView;

        /// <summary>
        /// These flags choose which buttons the bottom strip gets; the constructor takes them in
        /// adjust, search, next order, but InitView passes them as next, search, adjust.
        /// </summary>
        public bool NextButton;
        public bool SearchButton;
        public bool AdjustButton;

        public TravSearchSetupBasePage(bool hasAdjustButton, bool hasSearchButton, bool hasNextButton) : base(true, TravWifiSetupBasePage._displayName, false, "SLMPro")
        {
            InitializeComponent();

            NextButton = hasNextButton;
            SearchButton = hasSearchButton;
            AdjustButton = hasAdjustButton;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);

            BackgroundImageSource = null;
            BackgroundColor = Color.White;

            // A new status bar replaces the previous one on each appearance, and InitView
            // dereferences it, so AddPageContent has to come after this.
            travWifiSearchStatusBar = new TravSearchSetupStatusBar();
        }
        void InitView()
        {
            travWifiSearchStatusBar.Margin = new Thickness(0);
            travWifiSearchStatusBar.Padding = new Thickness(10, 0, 10, 0);

            travWifiSearchBottomControlView = new TravSearchSetupBottomControlView(NextButton, SearchButton, AdjustButton);


            // Row weights of 0.25, 0.65 and 0.1 sum to 1, giving the status bar a quarter of the
            // height, the content about two thirds and the button strip a tenth.
            pageGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(0.25, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(0.65, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(0.1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                },
                ColumnSpacing = 10,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            pageGrid.Children.Add(travWifiSearchStatusBar, 0, 0);
            if (pageSpecificContent != null)
            {
                pageGrid.Children.Add(pageSpecificContent, 0, 1);
            }
            
            pageGrid.Children.Add(travWifiSearchBottomControlView, 0, 2);

            containerView.Margin = new Thickness(0);
            containerView.Padding = new Thickness(0);
            containerView.Content = pageGrid;

            // The handlers are attached to the strip created just above, so each rebuild
            // subscribes once to a fresh control.
            travWifiSearchBottomControlView.OnNextButtonPress += NextButtonPressed;
            travWifiSearchBottomControlView.OnAdjustButtonPress += AdjustButtonPressed;
            travWifiSearchBottomControlView.OnSearchPausePlayButtonPress += SearchButtonPressed;
            travWifiSearchBottomControlView.OnStowButtonPress += StowButtonPressed;
        }
        public virtual void NextButtonPressed()
        {

        }

        public virtual void AdjustButtonPressed()
        {

        }

        public virtual void StowButtonPressed()
        {

        }

        public virtual void SearchButtonPressed()
        {

        }

        /// <summary>
        /// Stores the content and rebuilds the whole frame, so calling this again replaces both the
        /// middle view and the bottom strip.
        /// </summary>
        public void AddPageContent(ContentView content)
        {
            pageSpecificContent = content;
            InitView();
        }
    }
}
