/*
 * Shows a map with the position of a device whose serial number comes from the constructor,
 * fetched from a GPS web endpoint, and optionally the phone user's own position. The constructor
 * builds the header, picks the device pin's label from secure storage, adds a placeholder pin at
 * (0,0) and schedules StartLoading. LoadConnectPosition replaces that placeholder with the real
 * position, reveals the map and starts a 30-second refresh timer. On iOS the user's location is
 * drawn as a separate pin and moved every 8 seconds. Page visibility pauses and resumes these
 * timers through a shared generation counter, and ButtonClicked guards navigation and the share
 * popup against repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Dalvotra
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Serial number sent in the GPS request path; the constructor and StartLoading copy it
        /// into connectSerialNumber.
        /// </summary>
        private readonly string urlParameter;
        /// <summary>
        /// Decides whether the user's own position is shown on the map and passed to the share
        /// popup.
        /// </summary>
        private readonly bool shouldShowUserLocation;

        private Label WaitingLabel;
        private ActivityIndicator activityIndicator;
        private DalvotraMap dalvotraMap;
        private ImageButton menuimage;
        private Label serialErrorLabel;
        private Grid errorgrid;
        /// <summary>
        /// Each repeating timer captures this value when it starts and keeps running only while it
        /// still matches. Example: refresh starts with 0, the page is hidden so this becomes 1, and
        /// at the next tick 0 != 1 makes the callback return false, ending that timer.
        /// </summary>
        private int timerGeneration;
        /// <summary>
        /// Set by OnDisappearing and cleared by OnAppearing, which uses it to restart timers only
        /// after a real pause.
        /// </summary>
        private bool timersPaused;
        /// <summary>
        /// Records that the refresh timer was started, so OnAppearing knows to restart it.
        /// </summary>
        private bool refreshStarted;
        /// <summary>
        /// Records that the tracking timer was started, so OnAppearing knows to restart it.
        /// </summary>
        private bool trackingStarted;
        /// <summary>
        /// Keeps the iOS user pin from being scheduled twice; PlaceUserPin clears it on failure so
        /// a later call can retry.
        /// </summary>
        private bool userPinScheduled;

        public Position position { get; set; }

        /// <summary>
        /// Last known device position, handed to the share popup and updated by each refresh.
        /// </summary>
        public Position latestPosition { get; set; }

        public string imagePath { get; set; }

        public ConnectInformation information { get; set; }

        /// <summary>
        /// Shared tap guard: back navigation sets it and leaves it set, while the share button
        /// clears it again one second later.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public string connectSerialNumber { get; set; }

        public string icon { get; set; }

        public string iconLabel { get; set; }

        public MainPage(ConnectInformation connectInformation, bool shouldShowUserLocation, string urlParameter, string SerialNumber)
        {
            this.urlParameter = urlParameter;
            this.shouldShowUserLocation = shouldShowUserLocation;

            // Any exception during setup is reported instead of thrown, so the page can appear
            // only partly built.
            try
            {
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                information = connectInformation;
                ButtonClicked = false;
                // The SerialNumber argument is used only as the secure storage key for the icon;
                // urlParameter is what identifies the device to the server.
                connectSerialNumber = urlParameter;
                iconLabel = "";
                BackgroundImage = "Background960x1440.png";

                // Header layout: one 45-unit row split 0.15/0.6/0.25; the back controls sit in
                // column 0 and the logo in column 2.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");

                var logoImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                var backFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                var backImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                menuimage = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "ShareLocation.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 45,
                    IsVisible = false,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                menuimage.Clicked += OnShareLocationClicked;

                grid.Children.Add(logoImage, 2, 0);
                grid.Children.Add(backFrame, 0, 0);
                grid.Children.Add(backImage, 0, 0);

                // The stored icon name sets the device pin label, which RefreshConnectPosition
                // later uses to find that pin. A stored name that matches none of the five
                // branches leaves iconLabel empty; a missing key gives "My RV".
                if (CrossSecureStorage.Current.HasKey(SerialNumber))
                {
                    icon = CrossSecureStorage.Current.GetValue(SerialNumber);
                    if (icon.Equals("RVSmall"))
                    {
                        iconLabel = "My RV";
                    }
                    else if (icon.Equals("MarineSmall"))
                    {
                        iconLabel = "My Marine";
                    }
                    else if (icon.Equals("TruckSmall"))
                    {
                        iconLabel = "My Truck";
                    }
                    else if (icon.Equals("CabinSmall"))
                    {
                        iconLabel = "My Cabin";
                    }
                    else if (icon.Equals("HomeSmall"))
                    {
                        iconLabel = "My Home";
                    }
                }
                else
                {
                    iconLabel = "My RV";
                }

                // Placeholder position and a 2500-mile view shown before the real position
                // arrives; LoadConnectPosition removes this pin from index 0.
                position = new Position(0, 0);
                var startPosition = new Position(0, 0);
                var startSpan = MapSpan.FromCenterAndRadius(startPosition, Distance.FromMiles(2500));
                var connectPin = new DalvotraPin
                {
                    Type = PinType.Place,
                    Position = startPosition,
                    Label = iconLabel,
                    Id = "ConnecT"
                };

                // The map stays hidden until the first position load succeeds.
                dalvotraMap = new DalvotraMap
                {
                    IsVisible = false,
                    IsShowingUser = false,
                    MapType = MapType.Hybrid,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // At this point this only sets IsShowingUser on Android or schedules the iOS user
                // pin for 8 seconds later.
                UpdateUserLocationDisplay();

                // The list must exist before AddPin, which writes to both DalvotraPins and Pins.
                dalvotraMap.DalvotraPins = new List<DalvotraPin>();
                AddPin(connectPin);
                dalvotraMap.MoveToRegion(startSpan);

                serialErrorLabel = new Label
                {
                    IsVisible = false,
                    Text = "",
                    TextColor = Color.Red,
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 15, 0, 0)
                };

                // Hidden error panel that ShowGpsError reveals when no position can be loaded.
                errorgrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    IsVisible = false
                };
                errorgrid.Children.Add(serialErrorLabel);
                stack.Children.Add(errorgrid);

                WaitingLabel = new Label
                {
                    IsVisible = false,
                    Text = "Getting GPS Coordinates...",
                    TextColor = Color.Black,
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                activityIndicator = new ActivityIndicator
                {
                    IsVisible = false,
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true
                };

                stack.Children.Add(WaitingLabel);
                stack.Children.Add(activityIndicator);
                stack.Children.Add(menuimage);
                stack.Children.Add(dalvotraMap);

                // One recognizer is attached to both the image and its frame, so a tap on either
                // goes back.
                var backTap = new TapGestureRecognizer();
                backTap.Tapped += OnBackTapped;
                backImage.GestureRecognizers.Add(backTap);
                backFrame.GestureRecognizers.Add(backTap);

                // StartLoading returns false, so this runs once, 250 ms after construction.
                Device.StartTimer(TimeSpan.FromMilliseconds(250), StartLoading);
            }
            catch (Exception ex)
            {
                _ = ReportErrorAsync(ex);
            }
        }

        /// <summary>
        /// Always returns true so the default back handling is suppressed; the page is popped only
        /// on the first press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only restarts timers after a pause, and only the ones that were running before it.
            if (timersPaused)
            {
                timersPaused = false;
                if (refreshStarted)
                {
                    StartRefreshTimer();
                }
                if (trackingStarted)
                {
                    StartTrackingTimer();
                }
            }
        }

        protected override void OnDisappearing()
        {
            timersPaused = true;
            // Incrementing the generation retires every timer started before this point at its
            // next tick.
            timerGeneration++;
            base.OnDisappearing();
        }

        private async void OnShareLocationClicked(object sender, EventArgs e)
        {
            try
            {
                // Ignores further taps until ResetButtonClicked runs one second after the popup is
                // pushed.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    if (shouldShowUserLocation)
                    {
                        // Waits up to 10 seconds for a fix; with user location off the popup gets
                        // (0,0) instead.
                        var userPosition = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                        var userMapPosition = new Position(userPosition.Latitude, userPosition.Longitude);
                        await PopupNavigation.Instance.PushAsync(new ShareLocationPopup(latestPosition, userMapPosition, shouldShowUserLocation));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new ShareLocationPopup(latestPosition, new Position(0, 0), shouldShowUserLocation));
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                await ReportErrorAsync(ex);
                // Also resets after a failure, so the button works again.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        /// <summary>
        /// Returning false makes this a one-shot timer callback.
        /// </summary>
        private bool ResetButtonClicked()
        {
            ButtonClicked = false;
            return false;
        }

        private void StartRefreshTimer()
        {
            refreshStarted = true;
            int generation = timerGeneration;
            // The && chain short-circuits, so RefreshConnect runs only for the current generation
            // while the page is shown, and any false result stops this timer for good.
            Device.StartTimer(TimeSpan.FromSeconds(30), () => generation == timerGeneration && !timersPaused && RefreshConnect());
        }

        private void StartTrackingTimer()
        {
            trackingStarted = true;
            int generation = timerGeneration;
            // Same gating as the refresh timer, with an 8-second period.
            Device.StartTimer(TimeSpan.FromSeconds(8), () => generation == timerGeneration && !timersPaused && TrackUser());
        }

        private async void OnBackTapped(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                await Navigation.PopAsync();
            }
        }

        private DalvotraWebServer GetGpsInformation()
        {
            // Synchronous server call through the dependency service, asking for a single record;
            // callers run it through Task.Run to keep it off the UI thread.
            return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.connect-gps.example/iot/mqtt/gps/" + connectSerialNumber + "?limit=1");
        }

        /// <summary>
        /// Shows the waiting UI, then starts the load. LoadConnectPosition is async void, so its
        /// failures are not caught here; it handles them itself.
        /// </summary>
        private bool StartLoading()
        {
            try
            {
                WaitingLabel.IsVisible = true;
                activityIndicator.IsVisible = true;
                connectSerialNumber = urlParameter;
                LoadConnectPosition();
                return false;
            }
            catch (Exception ex)
            {
                _ = ReportErrorAsync(ex);
                return false;
            }
        }

        private void UpdateUserLocationDisplay()
        {
            if (shouldShowUserLocation)
            {
                // Android uses the map's built-in user marker, while iOS gets a separate pin
                // placed 8 seconds later.
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    dalvotraMap.IsShowingUser = true;
                }
                else if (Device.RuntimePlatform.Equals("iOS") && !userPinScheduled)
                {
                    userPinScheduled = true;
                    Device.StartTimer(TimeSpan.FromSeconds(8), AddUserPin);
                }
            }
            else
            {
                dalvotraMap.IsShowingUser = false;
            }
        }

        /// <summary>
        /// One-shot timer wrapper that starts PlaceUserPin without awaiting it.
        /// </summary>
        private bool AddUserPin()
        {
            PlaceUserPin();
            return false;
        }

        private async void PlaceUserPin()
        {
            try
            {
                var userPosition = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                var userMapPosition = new Position(userPosition.Latitude, userPosition.Longitude);
                AddPin(CreateUserPin(userMapPosition));
                // Tracking starts only after the first user pin was placed successfully. TrackUser
                // returns true, so it repeats every 8 seconds while the page is shown.
                StartTrackingTimer();
            }
            catch (Exception ex)
            {
                // Clearing the flag lets a later UpdateUserLocationDisplay call, such as the one
                // after the first load, schedule another attempt.
                userPinScheduled = false;
                await ReportErrorAsync(ex);
            }
        }

        /// <summary>
        /// Always returns true so tracking repeats until the generation check stops it.
        /// </summary>
        private bool TrackUser()
        {
            UpdateUserPin();
            return true;
        }

        /// <summary>
        /// Moves the user pin by removing it and appending a new one. Because the new pin goes to
        /// the end of the list, the user and device pins can swap places, so both index 0 and index
        /// 1 are checked.
        /// </summary>
        private async void UpdateUserPin()
        {
            try
            {
                var userPosition = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                var userMapPosition = new Position(userPosition.Latitude, userPosition.Longitude);
                try
                {
                    if (dalvotraMap.Pins[0] != null)
                    {
                        if (dalvotraMap.Pins[0].Label.Equals("user"))
                        {
                            RemovePinAt(0);
                            AddPin(CreateUserPin(userMapPosition));
                        }
                        else if (dalvotraMap.Pins[1] != null && dalvotraMap.Pins[1].Label.Equals("user"))
                        {
                            RemovePinAt(1);
                            AddPin(CreateUserPin(userMapPosition));
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                await ReportErrorAsync(ex);
            }
        }

        private bool RefreshConnect()
        {
            RefreshConnectPosition();
            return true;
        }

        /// <summary>
        /// Takes only the first record. A value like "45.5" parses to 45.5, while an unparsable
        /// value leaves that coordinate at 0.
        /// </summary>
        private async void RefreshConnectPosition()
        {
            try
            {
                var serverInformation = await Task.Run(() => GetGpsInformation());
                if (serverInformation.coordinates != null)
                {
                    double.TryParse(serverInformation.coordinates[0].Lat, out double latitude);
                    double.TryParse(serverInformation.coordinates[0].Long, out double longitude);
                    var connectPosition = new Position(latitude, longitude);
                    latestPosition = connectPosition;
                    try
                    {
                        if (dalvotraMap.Pins[0] != null)
                        {
                            if (dalvotraMap.Pins[0].Label.Equals(iconLabel))
                            {
                                RemovePinAt(0);
                                AddConnectPin(connectPosition);
                            }
                            else if (dalvotraMap.Pins[1] != null && dalvotraMap.Pins[1].Label.Equals(iconLabel))
                            {
                                RemovePinAt(1);
                                AddConnectPin(connectPosition);
                            }
                        }
                    }
                    catch
                    {
                        AddConnectPin(connectPosition);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// First load: it either reveals the map and starts the timers or shows the GPS error
        /// panel.
        /// </summary>
        private async void LoadConnectPosition()
        {
            try
            {
                var serverInformation = await Task.Run(() => GetGpsInformation());
                if (serverInformation.coordinates != null)
                {
                    if (serverInformation.coordinates[0].Lat != null && serverInformation.coordinates[0].Long != null)
                    {
                        double.TryParse(serverInformation.coordinates[0].Lat, out double latitude);
                        double.TryParse(serverInformation.coordinates[0].Long, out double longitude);
                        position = new Position(latitude, longitude);
                        latestPosition = position;
                        try
                        {
                            // Index 0 still holds the constructor's placeholder because every
                            // later pin is appended after it.
                            if (dalvotraMap.Pins[0] != null)
                            {
                                RemovePinAt(0);
                                AddConnectPin(position);
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                dalvotraMap.IsVisible = true;
                                menuimage.IsVisible = true;
                                StartRefreshTimer();
                                // Called a second time here. On iOS another AddUserPin is
                                // scheduled only if the one from the constructor did not succeed.
                                UpdateUserLocationDisplay();
                            }
                        }
                        catch
                        {
                            AddConnectPin(position);
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            dalvotraMap.IsVisible = true;
                            StartRefreshTimer();
                            UpdateUserLocationDisplay();
                        }
                        // Skips ShowGpsError, which is reached only when the record or one of its
                        // coordinates is missing.
                        return;
                    }
                    ShowGpsError();
                }
                else
                {
                    ShowGpsError();
                }
            }
            catch
            {
                // Any failure in the server call or parsing ends in the same error panel.
                ShowGpsError();
            }
        }

        private void ShowGpsError()
        {
            WaitingLabel.IsVisible = false;
            activityIndicator.IsVisible = false;
            serialErrorLabel.Text = "Error: No GPS information available. Make sure GPS tracking is enabled and try again.";
            serialErrorLabel.IsVisible = true;
            errorgrid.IsVisible = true;
        }

        private DalvotraPin CreateUserPin(Position userPosition)
        {
            // PinType.Generic and the "user" label are what UpdateUserPin uses to find this pin
            // again.
            return new DalvotraPin
            {
                Type = PinType.Generic,
                Position = userPosition,
                Id = "user",
                Label = "user"
            };
        }

        /// <summary>
        /// Adds the device pin and zooms to a 0.05-mile radius around it, so each refresh also
        /// recenters the map.
        /// </summary>
        private void AddConnectPin(Position connectPosition)
        {
            AddPin(new DalvotraPin
            {
                Type = PinType.Place,
                Position = connectPosition,
                Label = iconLabel,
                Id = "ConnecT"
            });
            dalvotraMap.MoveToRegion(MapSpan.FromCenterAndRadius(connectPosition, Distance.FromMiles(0.05)));
        }

        /// <summary>
        /// Every pin is added to both DalvotraPins and Pins so the two lists keep matching indexes
        /// for RemovePinAt.
        /// </summary>
        private void AddPin(DalvotraPin pin)
        {
            dalvotraMap.DalvotraPins.Add(pin);
            dalvotraMap.Pins.Add(pin);
        }

        /// <summary>
        /// Removes the same index from both DalvotraPins and Pins. This assumes the two lists stay
        /// in the same order, which holds only while every add and remove goes through AddPin and
        /// RemovePinAt.
        /// </summary>
        private void RemovePinAt(int index)
        {
            // Removes by the object found at the index, keeping both lists aligned as long as they
            // hold the same pins in the same order.
            dalvotraMap.DalvotraPins.Remove(dalvotraMap.DalvotraPins[index]);
            dalvotraMap.Pins.Remove(dalvotraMap.Pins[index]);
        }

        /// <summary>
        /// Logs every exception at Info level, and shows a console trace and a popup only when
        /// App.displayErrorMSG is set.
        /// </summary>
        private async Task ReportErrorAsync(Exception ex)
        {
            Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);
            if (App.displayErrorMSG)
            {
                Console.WriteLine(ex.ToString());
                var errorPopup = new PopupPage(true);
                errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await PopupNavigation.Instance.PushAsync(errorPopup);
            }
        }
    }
}
