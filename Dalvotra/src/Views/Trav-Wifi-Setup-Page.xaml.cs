/*
 * Drives a WiFi setup screen that scans for networks, lists them, collects a password and hands
 * the choice to the view model to connect. The page's controls are built in code on first
 * appearance. Three stacks (scanning, choose-network, connecting) are swapped in and out of one
 * three-row grid as the flow advances. The view model reports back through two events, a finished
 * scan and a connection status, which the page subscribes to on appearing and drops on
 * disappearing. The tap handlers shown share one ButtonClicked flag that blocks further taps for
 * about a second, and a successful connection pushes the check page.
 */
using System;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.ViewModels.Trav;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.Utility;
using Dalvotra.CustomViews.Components;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravWifiSetupPage : TravWifiSetupBasePage
    {
        /// <summary>
        /// Created once in the constructor and kept for the page's lifetime, so its event handlers
        /// and the chosen SSID, password and security survive re-appearing.
        /// </summary>
        private TravWifiSetupViewModel viewModel;
        public StackLayout scanninglayout;
        public SizableFontLabel scanningLabel;
        public ActivityIndicator activityIndicator;
        /// <summary>
        /// Stays null until InitView runs; the connection-status handler hides it, which is safe
        /// only because that handler is subscribed in OnAppearing after InitView.
        /// </summary>
        public ActivityIndicator activityIndicator2 = null;
        public StackLayout chooseNetworkLayout;
        public SizableFontLabel chooseNetworkLabel;
        public StackLayout connectingLayout;

        public Dictionary<String, String> networkDictionary;
        public List<String> networkList;
        public Grid pageGrid;
        public Picker networkPicker;
        private TravWiFiListView listView;
        /// <summary>
        /// Shared lock for the tap handlers in this file: each one that passes the check sets it
        /// true and schedules ClickButtonAgain one second later, so a tap on any guarded control
        /// blocks the others for that second as well.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public Button AcceptButton;
        public Button ScanAgainButton;
        public Button GoBackToWiFiButton;
        public SizableFontLabel connectingError;
        public SizableFontLabel network;
        public Entry passwordEntry;
        /// <summary>
        /// SSID of the list row last tapped; read when connecting and when building the status
        /// text.
        /// </summary>
        public String networkChosen;
        public Grid buttongrid;
        public Grid headerGrid;
        public SizableFontLabel connectingLabel;
        /// <summary>
        /// Passed on to TravWifiSetupCheckPage when a connection succeeds.
        /// </summary>
        public Boolean fromSWUpdate;

        /// <summary>
        /// Set at the end of InitView so the layout is built and the first scan is started only on
        /// the first OnAppearing, not again when the page reappears after a pushed page is popped.
        /// </summary>
        public bool viewInit { get; set; }

        /// <summary>
        /// Defaults to WPA2_AES until a row is tapped; ListView_ItemTapped overwrites it from the
        /// row's security text.
        /// </summary>
        public Models.Dalvotra.Device.Traveler.SecurityType security = SecurityType.WPA2_AES;
        /// <summary>
        /// Raw scan signal values equal to Maximum map to 100% and those equal to Minimum map to 0%
        /// in ViewModel_OnSSIDScanCompleted.
        /// </summary>
        public int Maximum = -30;
        public int Minimum = -100;
        /// <summary>
        /// Orders WiFiView rows by ascending percent signal; the scan handler reverses the sorted
        /// list so the strongest network is listed first.
        /// </summary>
        Comparison<WiFiView> comparison = new Comparison<WiFiView>(CompareSignal);

        /// <summary>
        /// Orientation is locked to portrait here, at construction time, and the view model is
        /// created before any event subscription in OnAppearing.
        /// </summary>
        public TravWifiSetupPage(Boolean fromUpdate = false)
        {
            InitializeComponent();
            ButtonClicked = false;
            this.fromSWUpdate = fromUpdate;
            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            this.networkDictionary = new Dictionary<String, String>();
            viewModel = new TravWifiSetupViewModel();
        }

        /// <summary>
        /// Raised by the view model while connecting. The label shows the status name plus the
        /// SSID, for example "Connected to HomeNet". On Connected the spinner hides and the check
        /// page is pushed. On ConnectionFailed the error text and the back button appear so the
        /// user can pick again. Other statuses only update the label.
        /// </summary>
        private async void ViewModel_connectionStatusUpdated(NetworkStatus networkStatus)
        {
            System.Console.WriteLine("View received status event from VM");
            // The status enum name is shown as is, so renaming an enum member changes the visible
            // text.
            connectingLabel.Text = networkStatus.ToString() + " to " + this.networkChosen;
            if (networkStatus.Equals(NetworkStatus.Connected))
            {
                activityIndicator2.IsVisible = false;
                GoBackToWiFiButton.IsVisible = true;
                // Awaited inside an async void handler, so an exception here is not returned to
                // the view model's event call.
                await Navigation.PushAsync(new TravWifiSetupCheckPage(fromSWUpdate));
            } else if (networkStatus.Equals(NetworkStatus.ConnectionFailed))
            {
                activityIndicator2.IsVisible = false;
                connectingError.IsVisible = true;
                GoBackToWiFiButton.IsVisible = true;
            }
        }

        /// <summary>
        /// Replaces the scanning stack with the network list, or with a red timeout message when
        /// the list is empty. Each record is turned into a display row with a rounded percent
        /// signal and a security label, then the rows are sorted strongest first.
        /// </summary>
        private void ViewModel_OnSSIDScanCompleted(List<WiFiScanRecord> ssidList)
        {
            System.Console.WriteLine("View received event from VM");
            // Removal comes first because both branches below re-add chooseNetworkLayout, and the
            // scanning stack must not stay in the grid beneath it.
            pageGrid.Children.Remove(scanninglayout);
            if (ssidList.Count > 0)
            {
                List<WiFiView> wiFiViewNetworkList = new List<WiFiView>();
                foreach (WiFiScanRecord wifiModel in ssidList)
                {
                    Double perSignal = 0.0;
                    String security = "";

                    // Linear mapping of the raw signal into a percent: (signal - Minimum) /
                    // (Maximum - Minimum) * 100. For example, a signal of -65 gives 35 / 70 = 0.5,
                    // shown as 50.
                    float v = wifiModel.signal - Minimum;
                    System.Console.WriteLine(string.Format("Value - minimum where value = {0} and minimum = {1}: {2}", wifiModel.signal, Minimum, v));
                    float v2 = Maximum - Minimum;
                    System.Console.WriteLine(string.Format("Maximum - minimum where maximum = {0} and minimum = {1}: {2}", Maximum, Minimum, v2));
                    float v3 = v / v2;
                    System.Console.WriteLine(string.Format("Top / bottom where top = {0} and bottom = {1}: {2}", v, v2, v3));
                    float v4 = v3 * 100;
                    System.Console.WriteLine(v4);
                    // The result is not clamped, so a signal above Maximum gives more than 100
                    // (-20 gives 114) and one below Minimum gives a negative percent.
                    perSignal = Math.Round(v4);

                    // The label strings chosen here are matched exactly in ListView_ItemTapped to
                    // map back to a SecurityType, so the two chains must change together.
                    if (wifiModel.security.Equals((int)WiFiSecurity.WIFISECURITY_OPEN))
                    {
                        security = "Open";
                    }
                    else if (wifiModel.security.Equals((int)WiFiSecurity.WIFISECURITY_WEP))
                    {
                        security = "WEP";
                    }
                    else if (wifiModel.security.Equals((int)WiFiSecurity.WIFISECURITY_WPA))
                    {
                        security = "WPA";
                    }
                    else if (wifiModel.security.Equals((int)WiFiSecurity.WIFISECURITY_WPA2_AES))
                    {
                        security = "WPA2 AES";
                    }
                    else if (wifiModel.security.Equals((int)WiFiSecurity.WIFISECURITY_UNKNOWN1))
                    {
                        security = "WPA2 Mixed";
                    } else
                    {
                        security = "Unknown";
                    }

                    // The percent is cast to int after rounding, so the list shows whole numbers.
                    wiFiViewNetworkList.Add(new WiFiView {ssid=wifiModel.ssid, signal=(int)perSignal, security=security});
                }
                wiFiViewNetworkList.Sort(comparison);
                // Sort puts the weakest first; reversing gives strongest-first order. Rows with
                // equal signal have no guaranteed relative order, because List.Sort is not stable.
                wiFiViewNetworkList.Reverse();
                listView.ItemsSource = wiFiViewNetworkList;
                listView.IsVisible = true;
                headerGrid.IsVisible = true;
                chooseNetworkLabel.Text = "Select a WiFi network";
                chooseNetworkLabel.TextColor = Color.FromHex("#565656");
                // Placed in row 0 with a span of 3 so the list fills the whole grid; the password
                // form later moves this same stack to row 1 with a span of 1.
                pageGrid.Children.Add(chooseNetworkLayout, 0, 0);
                Grid.SetRowSpan(chooseNetworkLayout, 3);
            }
            else
            {
                // The list and column headers are hidden rather than cleared, so the Re-Scan
                // button stays reachable below the message.
                listView.IsVisible = false;
                headerGrid.IsVisible = false;
                chooseNetworkLabel.TextColor = Color.Red;
                chooseNetworkLabel.Text = "Scan timed out or no networks were found. Please try again.";
                pageGrid.Children.Add(chooseNetworkLayout, 0, 0);
                Grid.SetRowSpan(chooseNetworkLayout, 3);
            }
        }

        /// <summary>
        /// Ascending comparison of the integer percent, used through the comparison field.
        /// </summary>
        static int CompareSignal(WiFiView a, WiFiView b)
        {
            return a.signal.CompareTo(b.signal);
        }

        /// <summary>
        /// On first appearance the layout is built and the scan starts one second later through
        /// StartWifi. On every appearance the page makes the IgnoreDisconnects then
        /// ObserveDisconnects calls and attaches the two view-model handlers.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if(!viewInit)
            {
                InitView();
                Device.StartTimer(TimeSpan.FromSeconds(1), StartWifi);
            } 

            IgnoreDisconnects();
            ObserveDisconnects();
            // Attached on every appearance and detached in OnDisappearing; keeping these pairs
            // balanced is what stops a handler from running twice after the page is shown again.
            viewModel.OnSSIDScanCompleted += ViewModel_OnSSIDScanCompleted;
            viewModel.connectionStatusUpdated += ViewModel_connectionStatusUpdated;
        }

        /// <summary>
        /// Detaches the view-model handlers so scan or status events raised while another page is
        /// on top do not change this page's layout.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            IgnoreDisconnects();
            viewModel.OnSSIDScanCompleted -= ViewModel_OnSSIDScanCompleted;
            viewModel.connectionStatusUpdated -= ViewModel_connectionStatusUpdated;
        }

        /// <summary>
        /// Timer callback that starts one scan; returning false stops the timer, so it fires only
        /// once.
        /// </summary>
        public bool StartWifi()
        {
            viewModel.StartWifiScan();
            return false;
        }

        /// <summary>
        /// Builds every control and the three interchangeable stacks, puts the scanning stack in
        /// the middle row of pageGrid, wires the button and list handlers, and hands the grid to
        /// the base page. Handlers are attached here, once, which is why viewInit must keep this
        /// from running twice.
        /// </summary>
        void InitView()
        {
            scanninglayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            scanningLabel = new SizableFontLabel
            {
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = App.fontSize,
                Text = "Scanning for WiFi networks..."
            };
            activityIndicator = new ActivityIndicator
            {
                Color = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };

            scanninglayout.Children.Add(scanningLabel);
            scanninglayout.Children.Add(activityIndicator);

            // Holds both the network list state (label, headers, list, Re-Scan) and the password
            // form state (network label, password entry, Accept/Cancel); the handlers toggle
            // visibility within it instead of building separate stacks.
            chooseNetworkLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            chooseNetworkLabel = new SizableFontLabel
            {
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = App.fontSize,
                Text = "Select a WiFi network"
            };

            // Three star columns in the ratio 0.25 : 0.55 : 0.2 for the strength, SSID and
            // encryption headings.
            headerGrid = new Grid
            {
                Margin = new Thickness(5, 0, 5, 0),
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star)},
                                      new ColumnDefinition { Width = new GridLength(0.55, GridUnitType.Star)},
                                      new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star)}}
            };
            headerGrid.Children.Add(new Label { Text = "Strength (%)", TextColor = Color.Black, FontAttributes = FontAttributes.Bold,
                                                     HorizontalOptions = LayoutOptions.Start, 
                                                     VerticalOptions = LayoutOptions.Center,
                                                     FontSize = App.fontSize - 3 }
                                                      , 0, 0);

            headerGrid.Children.Add(new Label { Text = "Network Name (SSID)", TextColor = Color.Black, FontAttributes = FontAttributes.Bold,
                                                                    HorizontalOptions = LayoutOptions.Start,
                                                                    VerticalOptions = LayoutOptions.Center,
                                                                    FontSize = App.fontSize - 3 }, 1, 0);

            headerGrid.Children.Add(new Label { Text = "Encryption", TextColor = Color.Black, FontAttributes = FontAttributes.Bold,
                                                                    HorizontalOptions = LayoutOptions.Center,
                                                                    VerticalOptions = LayoutOptions.Center,
                                                                    FontSize = App.fontSize - 3 }, 2, 0);

            listView = new TravWiFiListView
            {
                Margin = new Thickness(20, 0, 20, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            network = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 10),
                FontSize = App.fontSize,
                IsVisible = false,
            };

            // Hidden until a secured network is tapped.
            passwordEntry = new Entry
            {
                Placeholder = "Enter network password",
                IsPassword = false,
                FontSize = App.fontSize,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                IsVisible = false,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 10, 0),
                BackgroundColor = Color.White,
            };

            AcceptButton = new Button
            {
                Text = "Accept",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(0, 0, 0, 10),
            };

            ScanAgainButton = new Button
            {
                Text = "Re-Scan",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(10, 0, 10, 2)
            };

            var CancelButton = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };


            // Accept sits in column 1 and Cancel in column 0; the grid stays hidden until a
            // network is tapped.
            buttongrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(50) }
                }
            };

            buttongrid.Children.Add(AcceptButton, 1, 0);
            buttongrid.Children.Add(CancelButton, 0, 0);

            chooseNetworkLayout.Children.Add(chooseNetworkLabel);
            chooseNetworkLayout.Children.Add(headerGrid);
            chooseNetworkLayout.Children.Add(listView);
            chooseNetworkLayout.Children.Add( ScanAgainButton );
            chooseNetworkLayout.Children.Add(network);
            chooseNetworkLayout.Children.Add(passwordEntry);
            chooseNetworkLayout.Children.Add(buttongrid);

            // Shown in the middle row while the view model connects. Its error text and back
            // button start hidden and are revealed by the status handler.
            connectingLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            connectingError = new SizableFontLabel
            {
                TextColor = Color.Red,
                Text = "There was an issue connecting to the network. Please check the password and try again.",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                IsVisible = false,
                FontSize = App.fontSize
            };

            connectingLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = App.fontSize
            };

            activityIndicator2 = new ActivityIndicator
            {
                Color = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };

            GoBackToWiFiButton = new Button
            {
                Text = "Back to WiFi",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                IsVisible = false,
                Margin = new Thickness(10, 10, 10, 2),
            };

            connectingLayout.Children.Add(connectingLabel);
            connectingLayout.Children.Add(connectingError);
            connectingLayout.Children.Add(activityIndicator2);
            connectingLayout.Children.Add(GoBackToWiFiButton);

            var outstandingBalanceDisclaimer = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                FontSize = App.fontSize,
                Text = "Having trouble?"
            };

            // Three rows in the ratio 0.2 : 0.6 : 0.2. The scanning and connecting stacks use the
            // middle row, the network list spans all three, and the password form sits in the
            // middle row only.
            pageGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(.2, GridUnitType.Star)},
                                   new RowDefinition { Height = new GridLength(.6, GridUnitType.Star)},
                                   new RowDefinition { Height = new GridLength(.2, GridUnitType.Star)}},
                ColumnDefinitions = { new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)} }
            };

            pageGrid.Children.Add(scanninglayout, 0, 1);

            var localContent = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            // Marks this page as step 1 of the setup progress bar.
            this.travWifiSetupStatusBar.UpdateStatusProgress(1);
            GoBackToWiFiButton.Clicked += GoBackClicked;
            AcceptButton.Clicked += AcceptButton_Clicked;
            CancelButton.Clicked += CancelButton_Clicked;
            ScanAgainButton.Clicked += ScanAgainButton_Clicked;
            listView.ItemTapped += ListView_ItemTapped;
            localContent.Content = pageGrid;
            // viewInit is set last, after the content is attached.
            this.AddPageContent(localContent);
            viewInit = true;
        }

        /// <summary>
        /// Puts the scanning stack back and starts a new scan straight away, without the one-second
        /// delay used on first appearance. The list is filled again by
        /// ViewModel_OnSSIDScanCompleted.
        /// </summary>
        private void ScanAgainButton_Clicked(object sender, EventArgs e)
        {
            if(!ButtonClicked)
            {
                ButtonClicked = true;
                pageGrid.Children.Remove(chooseNetworkLayout);
                pageGrid.Children.Add(scanninglayout, 0, 1);
                viewModel.StartWifiScan();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Leaves the password form and shows the full-height network list again with the rows from
        /// the last scan; the stack is removed and re-added so its row and span can be reset to 0
        /// and 3.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                this.chooseNetworkLabel.IsVisible = true;
                this.headerGrid.IsVisible = true;
                this.listView.IsVisible = true;
                this.ScanAgainButton.IsVisible = true;
                this.network.IsVisible = false;
                this.passwordEntry.IsVisible = false;
                this.buttongrid.IsVisible = false;
                pageGrid.Children.Remove(chooseNetworkLayout);
                pageGrid.Children.Add(chooseNetworkLayout, 0, 0);
                Grid.SetRowSpan(chooseNetworkLayout, 3);
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Records the tapped SSID, maps the row's security text back to a SecurityType, and
        /// switches the choose-network stack to the password form in the middle row.
        /// </summary>
        private void ListView_ItemTapped(Object sender, ItemTappedEventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                WiFiView selected = (WiFiView)e.Item;
                networkChosen = selected.ssid;
                network.Text = "Network: " + selected.ssid;
                
                // Any label not matched here, including "Unknown" from the scan handler, maps to
                // SecurityType.UNKNOWN, which Accept treats like a secured network.
                if (selected.security.Equals("Open"))
                {
                    security = SecurityType.Open;
                }
                else if (selected.security.Equals("WEP"))
                {
                    security = SecurityType.WEP;
                }
                else if (selected.security.Equals("WPA"))
                {
                    security = SecurityType.WPA;
                }
                else if (selected.security.Equals("WPA2 AES"))
                {
                    security = SecurityType.WPA2_AES;
                }
                else if (selected.security.Equals("WPA2 Mixed"))
                {
                    security = SecurityType.WPA2_MIXED;
                } else
                {
                    security = SecurityType.UNKNOWN;
                }

                this.chooseNetworkLabel.IsVisible = false;
                this.headerGrid.IsVisible = false;
                this.listView.IsVisible = false;
                this.ScanAgainButton.IsVisible = false;
                this.network.IsVisible = true;
                // Open networks hide the password box and need no password.
                if (selected.security != "Open")
                {
                    this.passwordEntry.IsVisible = true;
                }

                this.buttongrid.IsVisible = true;
                pageGrid.Children.Remove(chooseNetworkLayout);
                pageGrid.Children.Add(chooseNetworkLayout, 0, 1);
                Grid.SetRowSpan(chooseNetworkLayout, 1);
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
            
        }

        /// <summary>
        /// Timer callback that lifts the tap lock; returning false makes the timer fire only once.
        /// </summary>
        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        public bool startUpdateView()
        {
            return false;
        }

        /// <summary>
        /// Swaps the scanning stack for the choose-network stack in the middle row without setting
        /// a row span.
        /// </summary>
        public void UpdateViewToChooseNetworkLayout()
        {
            pageGrid.Children.Remove(scanninglayout);
            pageGrid.Children.Add(chooseNetworkLayout, 0, 1);
        }

        /// <summary>
        /// Tapping with a password of exactly four characters, such as "abcd", does nothing, while
        /// "abcde" continues to UpdateToConnectinglayout.
        /// </summary>
        public void AcceptButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // A password must be longer than four characters (an open network needs none);
                // otherwise the tap is ignored without any message, but the lockout still runs.
                if (security == SecurityType.Open || passwordEntry.Text != null && passwordEntry.Text.Length > 4)
                {
                    UpdateToConnectinglayout();
                }

                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Hides the error and back button and returns from the connecting stack to the
        /// choose-network stack in the middle row, where the password form is still shown with the
        /// last entry.
        /// </summary>
        public void GoBackClicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                this.connectingError.IsVisible = false;
                this.GoBackToWiFiButton.IsVisible = false;
                pageGrid.Children.Remove(connectingLayout);
                pageGrid.Children.Add(chooseNetworkLayout, 0, 1);

                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Copies the chosen SSID, password and security to the view model before calling SetSSID
        /// and SetPassword, so those calls run with this selection; an open network sends an empty
        /// password.
        /// </summary>
        public void UpdateToConnectinglayout()
        {
            viewModel.SSIDChosen = networkChosen;
            viewModel.networkPassword = security == SecurityType.Open ? "" : passwordEntry.Text;
            viewModel.security = security;

            pageGrid.Children.Remove(chooseNetworkLayout);
            connectingLabel.Text = "Connecting to " + networkChosen + "...";
            // The connecting label is set before the view-model calls, so the user sees
            // "Connecting to ..." until the first status event replaces it.
            pageGrid.Children.Add(connectingLayout, 0, 1);

            viewModel.SetSSID();
            viewModel.SetPassword();
        }

        /// <summary>
        /// Only takes and releases the tap lock; no navigation happens here.
        /// </summary>
        public override void NextButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Pops this page when the lock is free; the pop is not awaited.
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
        /// Same behaviour as the menu tap: pop this page, then release the lock after one second.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Always returns true, so the platform's own back handling is suppressed; the page is
        /// popped here only when the tap lock is free, and a back press inside the lock window is
        /// ignored.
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
