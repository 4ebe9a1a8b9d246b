/*
 * Shows a white, portrait-locked page split into a status bar row above caller-supplied content.
 * AddPageContent stores the content and rebuilds the whole grid into containerView, using
 * whichever status bar OnAppearing created most recently, so the grid only reflects a new status
 * bar after the next AddPageContent call.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.CustomViews.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravUpdateBasePage : WGStandardPage
    {
        private Grid pageGrid;
        private ContentView pageSpecificContent;
        public TravUpdateStatusBar statusBar;
        
        public TravUpdateBasePage() : base(true, "", false, "SLMPro")
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            BackgroundImageSource = null;
            BackgroundColor = Color.White;
            // A new bar is created on every appearance, but it is not placed in the grid until
            // InitView runs again.
            statusBar = new TravUpdateStatusBar(false);
            
        }

        private void InitView()
        {
            // Star rows split the height 0.3 to 0.7, so the status bar takes 30% and the page
            // content 70%.
            pageGrid = new Grid 
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0.3, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.7, GridUnitType.Star)}
                    
                },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star)} },
                ColumnSpacing = 10,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            
            pageGrid.Children.Add(statusBar,0 , 0);
            // With no content stored, row 1 stays empty and only the status bar is shown.
            if (pageSpecificContent != null){
                pageGrid.Children.Add(pageSpecificContent, 0, 1);
            }
            
            containerView.Margin = new Thickness(0);
            containerView.Padding = new Thickness(0);
            containerView.Content = pageGrid;
        }

        public void AddPageContent(ContentView content)
        {
            pageSpecificContent = content;
            InitView();
        }
    }
}
