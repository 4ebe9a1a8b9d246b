/*
 * Provides the shared frame for the WiFi setup pages: a three-row layout with a status bar on top,
 * the page's own content in the middle and a bottom control bar with next and back buttons.
 * OnAppearing must run first, because it creates the status bar that InitView places and that
 * subclasses update. A subclass then builds its content and passes it to AddPageContent, which
 * stores it and builds the grid into containerView. The bottom bar's next and back events go to
 * two virtual handlers, which do nothing here and are overridden by each setup page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dalvotra.CustomViews.Trav;
using Dalvotra.CustomViews.Components;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravWifiSetupBasePage : WGStandardPage
    {
        private Grid pageGrid;
        private ContentView pageSpecificContent;

        public TravWifiSetupStatusBar travWifiSetupStatusBar;
        public TravWifiSetupBottomControlView travWifiSetupBottomControlView;
        public static ImageSource displayImage;
        /// <summary>
        /// Static because it is read in the constructor's base call, where instance members cannot
        /// be used yet.
        /// </summary>
        public static string _displayName = "Display Name";

        public TravWifiSetupBasePage() : base(true, _displayName, false, "SLMPro")
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            BackgroundImageSource = null;
            BackgroundColor = Color.White;
            
            // A new status bar is made on every appearance, and InitView places whichever instance
            // exists when it runs.
            travWifiSetupStatusBar = new TravWifiSetupStatusBar(false);

        }

        private void InitView()
        {

            travWifiSetupStatusBar.Margin = new Thickness(0, 0, 0, 0);
            travWifiSetupStatusBar.Padding = new Thickness(10, 0, 10, 0);

            travWifiSetupBottomControlView = new TravWifiSetupBottomControlView();

            // Star heights split the content 30%, 60% and 10% from top to bottom, so a container
            // 700 units tall gives rows of 210, 420 and 70, since RowSpacing is 0.
            pageGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.6, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                ColumnSpacing = 10,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
            };

            pageGrid.Children.Add(travWifiSetupStatusBar, 0, 0);

            if (pageSpecificContent != null)
            { 
                pageGrid.Children.Add(pageSpecificContent, 0, 1);
            }

            pageGrid.Children.Add(travWifiSetupBottomControlView, 0, 2);

            containerView.Margin = new Thickness(0, 0, 0, 0);
            containerView.Padding = new Thickness(0, 0, 0, 0);
            containerView.Content = pageGrid;

            

            travWifiSetupBottomControlView.OnNextButtonPress += NextButtonPressed;
            travWifiSetupBottomControlView.OnBackButtonPress += BottomControlBackButtonPressed;


        }

        public virtual void NextButtonPressed()
        {
        }

        public virtual void BottomControlBackButtonPressed()
        {
        }

        public void AddPageContent(ContentView content)
        {
            pageSpecificContent = content;
            InitView();
        }
    }
}
