/*
 * Shows a waiting message while the device's WiFi and cloud connection is checked, then reports
 * the result and lets the user continue. Results arrive in two ways: the view model's
 * OnSendNetworkStatus event, handled while the page is visible, and a single poll of the
 * traveler's network state made 30 seconds after the view is built. The poll happens only if no
 * connected status came through the event. A connected result either opens the update check page,
 * when setup started from a software update, or switches the bottom bar's next button; a failed
 * poll also switches it. The back paths share ButtonClicked, which blocks repeated taps for one
 * second.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.ViewModels.Trav;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravWifiSetupCheckPage : TravWifiSetupBasePage
    {
        public StackLayout checkinglayout;
        public SizableFontLabel checkingLabel;
        public ActivityIndicator activityIndicator;
        private TravWifiSetupCheckModelView viewModel;
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Set once InitView has run, so coming back to this page neither rebuilds the content nor
        /// starts a second poll timer.
        /// </summary>
        public bool viewInitialized { get; set; }

        public bool fromSWUpdate;
        public int retryCount;
        /// <summary>
        /// Set only by the event handler on a connected status; when it is true, the timed poll is
        /// skipped.
        /// </summary>
        public bool statusRecieved;

        // Whether the home page this setup started from last saw the dish stowed, as the update check needs.
        bool HomePageStowed => Navigation.NavigationStack.OfType<TravHomePage>().LastOrDefault()?.stowed ?? false;

        public TravWifiSetupCheckPage(bool fromUpdate = false)
        {
            InitializeComponent();
            fromSWUpdate = fromUpdate;
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel = new TravWifiSetupCheckModelView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // base.OnAppearing has just created the status bar, which InitView needs for
            // UpdateStatusProgress.
            if (!viewInitialized)
            {
                InitView();
            }
            IgnoreDisconnects();
            ObserveDisconnects();

            // Subscribed here and removed in OnDisappearing, so status events change the page only
            // while it is shown.
            viewModel.OnSendNetworkStatus += ViewModel_OnSendNetworkStatus;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
            viewModel.OnSendNetworkStatus -= ViewModel_OnSendNetworkStatus;
        }

        private void InitView()
        {
            checkinglayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            checkingLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = App.fontSize + 2,

                Text = "Checking WiFi connection and Cloud connectivity...",
            };

            activityIndicator = new ActivityIndicator
            {
                Color = DalvotraColors.DalvotraBlue(),
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10),
            };


            checkinglayout.Children.Add(checkingLabel);
            checkinglayout.Children.Add(activityIndicator);

            SizableFontLabel havingTroubleLabel = new SizableFontLabel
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

            // Rows of 20%, 60% and 20% keep the checking message and spinner in the middle band of
            // the content area.
            Grid tempGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.6, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) },
				},
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            tempGrid.Children.Add(checkinglayout, 0, 1);

            ContentView tempContentView = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = tempGrid
            };

            travWifiSetupStatusBar.UpdateStatusProgress(2);
            AddPageContent(tempContentView);
            viewInitialized = true;
            // The callback returns false, so the timer fires once, 30 seconds after the view is
            // built.
            Device.StartTimer(TimeSpan.FromSeconds(30), CheckConnectionStatus);
        }

        private void ViewModel_OnSendNetworkStatus(Models.Dalvotra.Device.Traveler.Traveler.NetworkState state, string ssid)
        {
            // Any other state is ignored here; a result that is not connected is shown only by the
            // timed poll.
            if (state.Equals(Models.Dalvotra.Device.Traveler.Traveler.NetworkState.Connected))
            {
                statusRecieved = true;
                TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                checkingLabel.Text = "Your device is connected to the Cloud.";
                activityIndicator.IsVisible = false;
                if (fromSWUpdate)
                {
                    Navigation.PushAsync(new TravUpdateCheckPage(HomePageStowed));
                }
                else
                {
                    travWifiSetupBottomControlView.changeNextButton();
                }
            }
        }
        /// <summary>
        /// Timer callback that asks the traveler for its network state when no connected event has
        /// arrived; it always returns false, so Device.StartTimer does not repeat it.
        /// </summary>
        public bool CheckConnectionStatus()
        {
            if (!statusRecieved)
            {
                // After unsubscribing, later pushed statuses no longer reach
                // ViewModel_OnSendNetworkStatus, so from here on only the poll callback sets the
                // result.
                viewModel.OnSendNetworkStatus -= ViewModel_OnSendNetworkStatus;
                viewModel.traveler.GetNetworkState((Models.Dalvotra.Device.Traveler.Traveler.NetworkState state, string ssid) => {
                    if (state.Equals(Models.Dalvotra.Device.Traveler.Traveler.NetworkState.Connected))
                    {
                        TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                        checkingLabel.Text = "Your device is connected to the Cloud.";
                        activityIndicator.IsVisible = false;
                        if (fromSWUpdate)
                        {
                            Navigation.PushAsync(new TravUpdateCheckPage(HomePageStowed));
                        }
                        else
                        {
                            travWifiSetupBottomControlView.changeNextButton();
                        }
                    }
                    else
                    {
                        // A non-empty SSID without a connection means WiFi is joined but the cloud
                        // is not reached, and this is recorded as isConnected. A null or empty
                        // SSID is recorded as NoConnnection. Both cases show the same message and
                        // switch the next button.
                        if (ssid != null && ssid.Length > 0)
                        {
                            TravHomePage.hasWifi = TravHomePage.wifiState.isConnected;
                            checkingLabel.Text = "Your device is having trouble connecting to the Cloud. Please check your internet connection and try again.";
                            activityIndicator.IsVisible = false;
                            travWifiSetupBottomControlView.changeNextButton();
                        }
                        else
                        {
                            TravHomePage.hasWifi = TravHomePage.wifiState.NoConnnection;
                            checkingLabel.Text = "Your device is having trouble connecting to the Cloud. Please check your internet connection and try again.";
                            activityIndicator.IsVisible = false;
                            travWifiSetupBottomControlView.changeNextButton();
                        }

                    }
                    return true;
                });

               

            }
            return false;
        }

        /// <summary>
        /// Continues to a new TravHomePage built with false, whereas the overview's "Not now" path
        /// passes true.
        /// </summary>
        public override void NextButtonPressed()
        {
            base.NextButtonPressed();
            TravHomePage travHomePage = new TravHomePage(false);
            Navigation.PushAsync(travHomePage);
        }

        /// <summary>
        /// Timer callback that re-enables the back paths; returning false makes it run only once.
        /// </summary>
        public bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        public override void BottomControlBackButtonPressed()
        {
            // A second tap within a second of the first is dropped, so only one PopAsync is
            // requested.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }
        /// <summary>
        /// The menu tap uses the same one-second guard and pop as the bottom back button.
        /// </summary>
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
        /// Returning true stops the platform's default back handling, so navigation happens only
        /// through the guarded PopAsync.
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
