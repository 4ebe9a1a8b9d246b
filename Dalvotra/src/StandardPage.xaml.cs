/*
 * Serves as a shared base page whose top bar is built in code: a gray strip with a back or menu
 * button, a centered title, a logo and, if requested, a second row holding a device status view.
 * Tapping the button either pops the navigation stack or opens the master-detail menu. During
 * construction the page registers DisconnectedFromDevice with App.deviceManager unless
 * otaInProcess is set. That handler shows a popup, waits two seconds, pushes a GridPage, rebuilds
 * the menu and then hides the popup. ShowPopup and HidePopup share static state across all
 * instances, so only one popup is tracked at a time. A tabbed variant turns off swipe paging on
 * Android.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Interfaces;
using Dalvotra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WGStandardPage : ContentPage
    {
        /// <summary>
        /// Static, so one popup reference is shared by every WGStandardPage instance; HidePopup
        /// checks it before popping.
        /// </summary>
        static GenericTaskInProgressPopup popupPage;
        /// <summary>
        /// Static flag that is read only when ObserveDisconnects runs; setting it to true before a
        /// page is constructed keeps that page from registering the disconnect callback.
        /// </summary>
        public static bool otaInProcess = false;
        Image menuimage;
        bool hasBackButton;
        bool ignoreDisconnects;
        /// <summary>
        /// Shared guard: while it is true, ShowPopup does nothing, so a second request from any
        /// page does not stack another popup.
        /// </summary>
        public static bool popupShown = false;
        public Label titleLabel;

        public Dalvotra.CustomViews.Components.SLMProStatusView slmProStatusView;

        private bool disconnectDisplayed = false;

        /// <summary>
        /// deviceName is passed only to the status view, so it has an effect only when hasStatusBar
        /// is true.
        /// </summary>
        public WGStandardPage(bool hasBackButton, string title, bool hasStatusBar, String deviceName = "SLMPro")
        {
            this.hasBackButton = hasBackButton;
            InitializeComponent();
            BackgroundImage = "Background960x1440.png";
            // The icon matches the tap behavior in MenuTap_TappedAsync: the back icon pops
            // navigation, and the menu icon opens the master pane.
            ImageSource imagePath = hasBackButton ? ImageSource.FromResource("Dalvotra.images.BackButtonWhite.png") : ImageSource.FromResource("Dalvotra.images.MenuButtonWhite.png");

            titleLabel = new Label()
            {
                Text = title,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                FontSize = 25
            };


            menuimage = new Image()
            {
                Source = imagePath,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 45
            };

            Frame frame = new Frame()
            {
                Content = menuimage,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(15, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                HasShadow = false
            };

            Image image = new Image()
            {
                Source = ImageSource.FromResource("Dalvotra.images.WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 10, 5),
                Opacity = 1
            };


            // The three star columns split the width 0.15:0.6:0.25, so on a 400-unit-wide page the
            // button gets 60, the title 240 and the logo 100.
            bargrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45) });
            bargrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.15, GridUnitType.Star) });
            bargrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            bargrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
            if (hasStatusBar)
            {
                // A second 45-unit row makes the bar 90 tall, with the status view spanning all
                // three columns below the title row.
                bargrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45) });
                slmProStatusView = new CustomViews.Components.SLMProStatusView(deviceName)
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0)
                };
                bargrid.Children.Add(slmProStatusView, 0, 1);
                Grid.SetColumnSpan(slmProStatusView, 3);
            }


            BoxView boxView = new BoxView();
            boxView.BackgroundColor = Color.FromHex("#6D6E71");
            // Added before the title, logo and button so that it sits behind them in row 0,
            // because later children draw on top.
            bargrid.Children.Add(boxView, 0, 0);
            Grid.SetColumnSpan(boxView, 3); // make boxview span across the three columns

            bargrid.Children.Add(titleLabel, 1, 0);
            bargrid.Children.Add(image, 2, 0);
            bargrid.Children.Add(frame, 0, 0);


            // One recognizer is attached to both the frame and the image, so a tap on either one
            // runs the same handler.
            var menuimagesClick = new TapGestureRecognizer();
            menuimagesClick.Tapped += MenuTap_TappedAsync;
            frame.GestureRecognizers.Add(menuimagesClick);
            menuimage.GestureRecognizers.Add(menuimagesClick);

            // Called at construction time, so each new page registers its own
            // DisconnectedFromDevice with the device manager, subject to otaInProcess.
            ObserveDisconnects();
        }

        public void IgnoreDisconnects()
        {
            App.deviceManager.RemoveDisconnect();
        }

        /// <summary>
        /// Returns true at once; the UI work is queued to the main thread and runs afterward. Its
        /// order is: show the popup, wait 2 s, set the flags, push a GridPage built from
        /// GridPage.currentConnectInformation, rebuild the menu for the same connection, then hide
        /// the popup.
        /// </summary>
        public Boolean DisconnectedFromDevice()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowPopup("Device Disconnected", null);
                await Task.Delay(TimeSpan.FromSeconds(2));
                BluetoothRegistration.CanNavigateToStartUp = false;
                TravHomePage.deviceDisconnected = true;
                await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                await HidePopup();
            });
            return true;
        }

        public void ObserveDisconnects()
        {
            if (otaInProcess == false)
            {
                App.deviceManager.SetupForDisconnect(DisconnectedFromDevice);
            }
        }

        public virtual async void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Dalvotra.Utility.UIHelper.ButtonClick(menuimage);
                if (hasBackButton)
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    App.MasterDetailPage.IsPresented = true;
                }
            });
        }

        public async Task ShowPopup(string title, CompletionHandler completionHandler = null)
        {
            if (popupShown == false)
            {
                // The flag is set before awaiting PushAsync, so a call that arrives during the
                // push sees true and returns.
                popupShown = true;
                System.Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
                popupPage = new GenericTaskInProgressPopup(title);
                popupPage.OnPopupFinished += delegate
                {
                    completionHandler();
                };

                await PopupNavigation.Instance.PushAsync(popupPage);
            }
        }

        public async Task HidePopup()
        {
            if (popupShown == true)
            {
                // The flag is cleared before popping, so a later ShowPopup can show again even if
                // popupPage is null or the pop throws.
                popupShown = false;
                System.Console.WriteLine("WGStandardPage: Hide the popup WGStandardPage");
                if (popupPage == null)
                {
                    return;
                }
                try
                {
                    // Removes every popup on the Rg.Plugins.Popup stack, not only the one this
                    // class pushed.
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch
                {
                    // Exceptions from popping are swallowed, so HidePopup does not throw them to
                    // the disconnect handler.
                    System.Console.WriteLine("");
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }

    public partial class WGStandardPageTabbed : TabbedPage
    {
        public WGStandardPageTabbed()
        {
            InitializeComponent();
            // Turns off swiping between tabs on Android, so tabs change only through the tab bar.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.TabbedPage.SetIsSwipePagingEnabled(On<Xamarin.Forms.PlatformConfiguration.Android>(), false);
        }
    }
}
