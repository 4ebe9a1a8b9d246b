/*
 * Shows the status page for one connected router and keeps it current. The constructor builds a
 * header, a status grid and a three-column hotkey grid from a single ConnectInformation, choosing
 * texts, colors, signal icons and the model image from its policy, internet_status, signal
 * strings, subscription and product fields. Local functions declared inside the constructor
 * capture those views and the reading, so the 10-second timer can call UpdateConnectInformation to
 * redraw them in place while PotentialChange is set. ButtonClicked is a shared debounce flag:
 * handlers set it when an action starts, and most clear it through a one-second timer. Back and
 * pull-to-refresh probe the address stored under "ConnectIP" and replace this page with the grid,
 * login, add-device page or a fresh copy of itself by calling InsertPageBefore and then PopAsync.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPullToRefresh.XForms;
using Rollbar;
using Newtonsoft.Json;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConnectLaunchScreen : ContentPage
	{
		/// <summary>
		/// The reading handed to the constructor. Polls never replace it, so the settings, scan,
		/// switch-source, admin-password and IP-address popups and RefreshButton_Clicked work from
		/// this first reading, not from the newest one.
		/// </summary>
		public ConnectInformation connectInfoProp { get; set; }
		/// <summary>
		/// The newest reading. It starts as the constructor's reading, is replaced after each
		/// successful poll, and is the baseline the next poll compares against; the signal tap, the
		/// support page and the no-SIM check read it.
		/// </summary>
		public ConnectInformation latestConnectInformation { get; set; }
        /// <summary>
        /// Shared debounce flag. An action sets it before it starts and ignores taps while it is
        /// set; most handlers clear it one second later with a one-shot timer, while Navigate and
        /// the pull handler clear it only on failure, because success replaces this page.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public bool NetworkChanged { get; set; }
        /// <summary>
        /// Router address for this page. It starts as the constructor's hostIP, and Navigate
        /// overwrites it when a probe finds a router, then passes it to the next page and to the
        /// new Menu.
        /// </summary>
        public string IP { get; set; }
        public bool BackButtonPressed { get; set; }
        /// <summary>
        /// Switch for the 10-second poll. The scan and switch-source handlers set it after their
        /// popups open; the other actions clear it, and UpdateConnectInformation clears it after
        /// three idle or failed polls or once the router reports a connection with a signal
        /// reading.
        /// </summary>
        public bool PotentialChange { get; set; }
        /// <summary>
        /// Prefix for embedded resource names; every image on the page is loaded with
        /// ImageSource.FromResource(imagePath + file name), so it must match the namespace and
        /// folder the images are embedded under.
        /// </summary>
        public string imagePath { get; set; }
        public string[] rvInfoSplit { get; set; }

        /// <summary>
        /// closePopup closes an open popup 50 ms after construction. getNewConnectInfo is not read
        /// here.
        /// </summary>
        public ConnectLaunchScreen (ConnectInformation connectInfo, string hostIP, bool getNewConnectInfo, bool closePopup)
		{
            // Everything below, including the local functions, sits in this one try: an exception
            // anywhere in the build, such as a missing property key or a null field of
            // connectInformation, is logged by the catch at the end, and the page keeps only the
            // views added before the failure.
            try
            {
                // This must run first, because it creates the XAML elements grid, content,
                // menuimagecell, menuandinfo and pullToRefresh that the rest of the constructor
                // fills and wires.
                InitializeComponent ();
                imagePath = "Dalvotra.images.";
                NetworkChanged = false;
                ButtonClicked = false;
                PotentialChange = false;
                BackgroundImage = "Background960x1440.png";
                IP = hostIP;
                BackButtonPressed = true;

                // Turns on the swipe gesture that opens the app's master menu while this page is
                // shown.
                App.MasterDetailPage.IsGestureEnabled = true;

                string password = "";
                // The Properties indexer throws when the key is absent, which sends the whole
                // build to the outer catch; a stored value that is not a string becomes null
                // through the as cast. password is captured by the pull handler and
                // UpdateConnectInformation, which read it again from the same key before each use.
                password = Application.Current.Properties["password"] as string;
                // This local, not the property, is captured by the local handlers below;
                // UpdateConnectInformation reassigns it after each poll, so the hints, about and
                // shop taps see the newest reading.
                ConnectInformation connectInformation = connectInfo;

                if (closePopup)
                {
                    // The 50 ms delay lets the page be built before the popup is closed;
                    // ClosePopup returns false, so the timer runs once.
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), ClosePopup);
                }

                // Both properties start as the same object; only latestConnectInformation moves on
                // with later polls.
                connectInfoProp = connectInformation;
                latestConnectInformation = connectInformation;

                // Header: one row 45 units high and three star columns sharing 0.15, 0.60 and 0.25
                // of the width, for the back button, the title and the logo. On a 400-unit wide
                // header that is about 60, 240 and 100.
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(0.15, GridUnitType.Star)});
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.60, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");

                // Secondary labels use a size two below the app font, so an App.fontSize of 14
                // gives 12.
                double fontSizeSmall = App.fontSize - 2;

                //Keep top and right frames same distance away dependent on device size
                Thickness marginsTopRight = new Thickness(0, 5, 5, 5);

                Image WLogo = new Image { Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, Margin = marginsTopRight, Opacity = 1 };

                // Status area: its left column holds the signal icon and the model image, its
                // right column the text rows. Its row definitions are added later, because how
                // many rows it needs depends on the subscription data.
                Grid maingrid = new Grid() { Margin = new Thickness(10,5,10,0), BackgroundColor = Color.White };
                maingrid.ColumnSpacing = 15;
                // Spacer between the status area and the hotkeys; it only ever gets a single
                // 3-unit row.
                Grid grid3 = new Grid() { Margin = new Thickness(10, 10, 10, 0), BackgroundColor = Color.White };

                Grid hotkeygrid = new Grid
                {
                    RowSpacing = 4,
                    ColumnSpacing = 4,
                    Margin = new Thickness(10, 10, 10, 0),
                };
                // Stacks the three grids in one column with star rows of 0.44, 0.02 and 0.54, so
                // the status area takes about 44 percent of the height and the hotkeys about 54
                // percent.
                Grid combined = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent
                };

                combined.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                combined.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.44, GridUnitType.Star) });
                combined.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.02, GridUnitType.Star) });
                combined.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.54, GridUnitType.Star) });

                combined.Children.Add(maingrid, 0, 0);
                combined.Children.Add(grid3, 0, 1);
                combined.Children.Add(hotkeygrid, 0, 2);

                // combined goes into the XAML container named content; none of the status or
                // hotkey views appear until this add.
                content.Children.Add(combined);

                //LAUNCH LOADING
                Frame loading = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false,
                };
                // The back arrow shares header cell 0 with the loading frame; its tap recognizer
                // is attached further down with the others.
                Image Backbutton = new Image { Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(5,5,5,5), Opacity = 1 };

                // Title text is set only by the model branches below; a product matching WF2-TH2,
                // WF2-35B or the GW prefix picks an image but leaves the title empty.
                Label Title = new Label() { TextColor = Color.White, FontSize = 20, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 0, 0, 0) };

                // mobile shows the current connection name, and dataRemaining shows either the
                // plan balance or a no-SIM notice; both stay empty when the reading has no
                // matching data.
                Label mobile = new Label() { TextColor = Color.FromHex("#565656"), FontSize = fontSizeSmall };
                Label dataRemaining = new Label() { TextColor = Color.FromHex("#565656"), FontSize = fontSizeSmall };

                // Connection line; its text and color are chosen from the policy below and are
                // redrawn by UpdateConnectInformation.
                Label internetconnection = new Label() { };
                internetconnection.TextColor = Color.FromHex("#565656");
                internetconnection.FontSize = fontSizeSmall;

                Label internetlabel = new Label() { };
                internetlabel.TextColor = Color.FromHex("#565656");
                internetlabel.FontSize = fontSizeSmall;

                // connectedStatus reduces internet_status to one of three words by prefix:
                // "Connected to X" gives Connected, "Connecting to X" gives Connecting, and
                // anything else, such as "Not Connected", gives Not Connected. The local is shared
                // with UpdateConnectInformation, which recomputes it on each changed poll.
                string connectedStatus = "Connected";
                if (connectInformation.internet_status.StartsWith("Connected"))
                {
                    connectedStatus = "Connected";
                }
                else if (connectInformation.internet_status.StartsWith("Connecting"))
                {
                    connectedStatus = "Connecting";
                }
                else
                {
                    connectedStatus = "Not Connected";
                }

                // The firmware text comes from board.firmware; a null board throws and ends the
                // build in the outer catch.
                Label softwareVersion = new Label() { Text = "Ver: " + connectInformation.board.firmware, Margin = new Thickness(0, 0, 0, 10) };
                softwareVersion.TextColor = Color.FromHex("#565656");
                softwareVersion.FontSize = fontSizeSmall;
                // The model text starts as the reported model and is replaced for GW products once
                // the connection line is built.
                Label Model = new Label() { Text = connectInformation.model, Margin = new Thickness(0, 10, 0, 0) };
                Model.TextColor = Color.FromHex("#565656");
                Model.FontSize = fontSizeSmall;

                Label InternetSourceLabel = new Label() { TextColor = Color.FromHex("#565656"), FontSize = fontSizeSmall };
                // Maps the three known policy strings to a source name; any other value, including
                // null, shows None, because == on strings accepts null.
                if (connectInformation.policy == "wan_only")
                {
                    InternetSourceLabel.Text = "Internet Source: WiFi";
                }
                else if (connectInformation.policy == "wwan_only")
                {
                    InternetSourceLabel.Text = "Internet Source: 4G";
                }
                else if (connectInformation.policy == "ewan_only")
                {
                    InternetSourceLabel.Text = "Internet Source: Ethernet";
                }
                else
                {
                    InternetSourceLabel.Text = "Internet Source: None";
                }

                // This one image shows the signal for whichever source is active, chosen after the
                // text rows. Tapping it opens a popup with the raw signal text through
                // WifiSignalTap_Clicked.
                Image WifiSignal = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(10, 10, 0, 0) };

                //Load Image per the product type
                Image RLModel = new Image { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10, 0, 0, 10) };

                // The scan hotkey is created here but is placed only when the status allows it,
                // further down.
                Image NetworkScanButton = new Image { Source = ImageSource.FromResource(imagePath + "NetworkScanButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                Image AboutButton = new Image { Source = ImageSource.FromResource(imagePath + "AboutButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                ImageButton RVLinkButton = new ImageButton { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                Image SettingsButton = new Image { Source = ImageSource.FromResource(imagePath + "SettingsButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                Image SupportButton = new Image { Source = ImageSource.FromResource(imagePath + "SupportButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                Image ShopButton = new Image { Source = ImageSource.FromResource(imagePath + "ShopButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                // The hotkey named LoginButton shows the settings image and opens the settings
                // page through LoginButton_Clicked; it always takes the first hotkey cell.
                Image LoginButton = new Image { Source = ImageSource.FromResource(imagePath + "SettingsButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };

                Button refreshButton = new Button()
                {
                    Text = "Refresh",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                // Switch-source hotkey; its handler opens SwitchInternetPopup and then turns on
                // polling, so a source change shows up on this page.
                Image ChangeInternetSourceButton = new Image { Source = ImageSource.FromResource(imagePath + "InternetSourceButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
                var InternetSourceTap = new TapGestureRecognizer();
                InternetSourceTap.Tapped += InternetSourceButton_Clicked;
                ChangeInternetSourceButton.GestureRecognizers.Add(InternetSourceTap);//Go to Switch Internet Source

                // The admin-password and IP-address buttons open their popups with the first
                // reading and without the ButtonClicked check the other handlers use; the rebuild
                // in UpdateConnectInformation removes them from the hotkey grid along with the
                // rest.
                Button ChangeAdminButton = new Button()
                {
                    Text = "Change Admin Password",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                };
                ChangeAdminButton.Clicked += ChangeAdminPasswordButton_Clicked;

                Button ChangeIPAddressButton = new Button()
                {
                    Text = "Change IP Address",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                };
                ChangeIPAddressButton.Clicked += ChangeIPAddressButton_Clicked;

                // About replaces this page with an About page built from the captured reading; see
                // AboutButton_Clicked below.
                var aboutTap = new TapGestureRecognizer();
                aboutTap.Tapped += AboutButton_Clicked;
                AboutButton.GestureRecognizers.Add(aboutTap); //GO TO INFORMATION

                Button ChangeNetworkInfoButton = new Button()
                {
                    Text = "Change Network Information",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                };

                // MenuButton sits inside the XAML frame menuimagecell, and InfoButton goes into
                // column 1 of menuandinfo. The frame and the image both carry the drawer
                // recognizer, so a tap on either opens the menu.
                Image MenuButton = new Image { Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HeightRequest = 20 };
                Image InfoButton = new Image { Source = ImageSource.FromResource(imagePath + "InfoButtonWhite.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, HeightRequest = 20, Margin = new Thickness(0,0,5,0)};
                menuimagecell.Content = MenuButton;
                menuimagecell.HorizontalOptions = LayoutOptions.Start;
                menuimagecell.HeightRequest = 25;
                menuimagecell.WidthRequest = 25;
                menuimagecell.BackgroundColor = Color.Transparent;
                menuimagecell.Padding = new Thickness(0, 0, 5, 5);
                menuimagecell.HasShadow = false;
                menuandinfo.Children.Add(InfoButton, 1, 0);

                grid3.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3) });

                // The logo takes the right header column.
                grid.Children.Add(WLogo, 2, 0);

                // The model image and title are chosen by first match. Product substrings are
                // tested before the model text, so a product "WF2-TH2-A" picks the 2.0 image even
                // when the model says 4G. In the model tests && binds tighter than ||, so "ConnecT
                // 4G 2" matches the 2.0 branch because it contains both ConnecT and 2. With a null
                // model nothing reads product, and the generic image and title are used.
                if (connectInformation.model != null)
                {
                    if (connectInformation.product != null)
                    {
                        if (connectInformation.product.Contains("WF2-TH2"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                        }
                        else if (connectInformation.product.Contains("WF2-35B"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                        }
                        else if (connectInformation.product.StartsWith("GW"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "Gateway.png");
                        }
                        else if (connectInformation.model.Equals("Dalvotra Connect 2.0") || connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                            Title.Text = "ConnecT 2.0";
                        }
                        else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") || connectInformation.model.Contains("ConnecT") && (connectInformation.model.Contains("4G") || connectInformation.model.Contains("Marine")))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT4G1.png");
                            Title.Text = "ConnecT 4G";
                        }
                        else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") || connectInformation.model.Contains("ConnecT"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png");
                            Title.Text = "ConnecT WF1";
                        }
                    }
                    else
                    {
                        // Without a product the same three model tests run in the same order; a
                        // model that matches none of them leaves both the image and the title
                        // empty.
                        if (connectInformation.model.Equals("Dalvotra Connect 2.0") || connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                            Title.Text = "ConnecT 2.0";
                        }
                        else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") || connectInformation.model.Contains("ConnecT") && (connectInformation.model.Contains("4G") || connectInformation.model.Contains("Marine")))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecT4G1.png");
                            Title.Text = "ConnecT 4G";
                        }
                        else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") || connectInformation.model.Contains("ConnecT"))
                        {
                            RLModel.Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png");
                            Title.Text = "ConnecT WF1";
                        }
                    }
                }
                else
                {
                    RLModel.Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png");
                    Title.Text = "Dalvotra ConnecT";
                }
                // Header placement: the transparent loading frame and the back arrow share column
                // 0, and the arrow is added second, so it draws on top. Both carry BackButtonTap,
                // so a tap anywhere on the frame also leaves the page.
                grid.Children.Add(Title, 1, 0);
                grid.Children.Add(loading, 0, 0);
                grid.Children.Add(Backbutton, 0, 0);

                // Status columns: a quarter of the width for the images, three quarters for the
                // text.
                maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.25, GridUnitType.Star) });
                maingrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.75, GridUnitType.Star) });

                // BackButtonTap goes through nextPage, which sets ButtonClicked and calls
                // Navigate, the same path as the hardware back button.
                var BackButtonTap = new TapGestureRecognizer();
                BackButtonTap.Tapped += (s, e) => nextPage(s, e);
                //Tap gesture is open navigation drawer
                var MenuButtonNavigationDrawer = new TapGestureRecognizer();
                MenuButtonNavigationDrawer.Tapped += (s, e) =>
                {
                    App.MasterDetailPage.IsPresented = true;
                };
                // The recognizer names do not follow their targets: MenuButtonTap calls
                // InfoButton_Clicked, and InfoButtonTap further down calls HintsButton_Clicked.
                var NetworkButtonTap = new TapGestureRecognizer();
                NetworkButtonTap.Tapped += NetworkButton_Clicked;
                var WifiSignalTap = new TapGestureRecognizer();
                WifiSignalTap.Tapped += WifiSignalTap_Clicked;
                var MenuButtonTap = new TapGestureRecognizer();
                MenuButtonTap.Tapped += InfoButton_Clicked;
                var supportTap = new TapGestureRecognizer();
                supportTap.Tapped += SupportButton_Clicked;
                var shopTap = new TapGestureRecognizer();
                shopTap.Tapped += ShopButton_Clicked;
                var LogonButtonTap = new TapGestureRecognizer();
                LogonButtonTap.Tapped += LoginButton_Clicked;

                // The support, shop, signal, scan and settings targets are class methods, while
                // about and hints are local functions declared further down in the constructor.
                LoginButton.GestureRecognizers.Add(LogonButtonTap); //GO TO SETTINGS
                SupportButton.GestureRecognizers.Add(supportTap);//Go to Instructions
                SettingsButton.GestureRecognizers.Add(MenuButtonTap);
                ShopButton.GestureRecognizers.Add(shopTap);//Go to shop
                WifiSignal.GestureRecognizers.Add(WifiSignalTap);//Go to internet properties
                NetworkScanButton.GestureRecognizers.Add(NetworkButtonTap);//Scan for networks
                // The refresh button shows the Refreshing popup, puts a new page built from the
                // same connectInformation and address in place of this one, and passes closePopup
                // true, so the new page pops that popup 50 ms after it is built. No new reading is
                // fetched here.
                refreshButton.Clicked += async (s, e) =>
                {
                    // ShowRefresh ignores the string and EventArgs passed to it.
                    ShowRefresh("blah", new EventArgs());
                    Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInformation, hostIP, true, true), this);
                    await Navigation.PopAsync();
                };
                // One recognizer can serve several views: the arrow and the frame share
                // BackButtonTap, and the menu image and its frame share the drawer recognizer.
                Backbutton.GestureRecognizers.Add(BackButtonTap);
                loading.GestureRecognizers.Add(BackButtonTap);
                MenuButton.GestureRecognizers.Add(MenuButtonNavigationDrawer);
                menuimagecell.GestureRecognizers.Add(MenuButtonNavigationDrawer);

                // mobile is filled only when the reading names a current connection, and the
                // product picks the prefix: "GW-1" with the connection "Camp" gives "Gateway:
                // Camp", WF2-TH2 products get their own prefix, and any other or missing product
                // uses the ConnecT prefix.
                if (connectInformation.current_connection != null)
                {
                    if (connectInformation.product != null)
                    {
                        if (connectInformation.product.Contains("WF2-TH2"))
                        {
                            mobile.Text = "Roadlink C2: " + connectInformation.current_connection;
                        }
                        else if (connectInformation.product.StartsWith("GW"))
                        {
                            // GW products also replace the model text in row 0 with a fixed
                            // gateway description.
                            mobile.Text = "Gateway: " + connectInformation.current_connection;
                            Model.Text = "Dalvotra Gateway - WiFi/4G/GPS";
                        }
                        else
                        {
                            mobile.Text = "ConnecT: " + connectInformation.current_connection;
                        }
                    }
                    else
                    {
                        mobile.Text = "ConnecT: " + connectInformation.current_connection;
                    }
                }

                //if the device is a WIFI connected device
                if (connectInformation.policy == "wan_only")
                {
                    // For WiFi the line is written only when internet_status mentions WiFi and
                    // there is a current connection; otherwise it stays empty. "Connected to WiFi"
                    // gives connectedStatus Connected and the text "Connected to " plus the 2.4
                    // GHz SSID, so auth and auth.sta2ghz must be present.
                    if (connectInformation.internet_status.Contains("WiFi") && connectInformation.current_connection != null)
                    {
                        if (connectInformation.internet_status.StartsWith("Connected to") || connectInformation.internet_status.StartsWith("Connecting to"))
                        {
                            internetconnection.TextColor = Color.FromHex("#8dc63f");
                            internetconnection.Text = connectedStatus + " to " + connectInformation.auth.sta2ghz.ssid;
                        }
                        else
                        {
                            internetconnection.Text = "Not Connected";
                            internetconnection.TextColor = Color.Red;
                        }
                    }
                }
                //if the device is a FreedomGO
                else if (connectInformation.policy == "wwan_only")
                {
                    // For 4G a missing auth or modem leaves the line empty. One provider value is
                    // shown under a fixed name and any other provider by its own text, so provider
                    // "TH2" with "Connecting to 4G" gives "Connecting to TH2". Only Not Connected
                    // is drawn in red.
                    if (connectInformation.auth != null && connectInformation.auth.modem != null)
                    {
                        if (connectInformation.auth.modem.provider.Equals("DALVOTRA"))
                        {
                            internetconnection.Text = connectedStatus + " to Dalvotra FreedomGO";
                            if (connectedStatus.Equals("Not Connected"))
                            {
                                internetconnection.TextColor = Color.Red;
                            }
                            else
                            {
                                internetconnection.TextColor = Color.FromHex("#8dc63f");
                            }
                        }
                        else
                        {
                            internetconnection.Text = connectedStatus + " to " + connectInformation.auth.modem.provider;
                            if (connectedStatus.Equals("Not Connected"))
                            {
                                internetconnection.TextColor = Color.Red;
                            }
                            else
                            {
                                internetconnection.TextColor = Color.FromHex("#8dc63f");
                            }
                        }
                    }
                }
                //if ethernet port used as main internet source
                else if (connectInformation.policy == "ewan_only")
                {
                    // For Ethernet the line is just the status word, in the same color whatever
                    // that word is; UpdateConnectInformation draws a non-connected Ethernet line
                    // in red instead.
                    internetconnection.Text = connectedStatus;
                    internetconnection.TextColor = Color.FromHex("#8dc63f");
                }
                //if no internet source set
                else
                {
                    internetconnection.Text = "Not Connected";
                    internetconnection.TextColor = Color.Red;
                }

                // Text rows 0 to 3 of the right column hold the model, the current connection, the
                // source and the connection line. Rows 4 and 5 are filled next, depending on the
                // data plan.
                maingrid.Children.Add(Model, 1, 0);
                maingrid.Children.Add(mobile, 1, 1);
                maingrid.Children.Add(InternetSourceLabel, 1, 2);
                maingrid.Children.Add(internetconnection, 1, 3);

                // Three layouts follow. A plan balance other than "-1" adds a data row 4 and moves
                // the firmware to row 5, with six rows; a reading with no subscription whose modem
                // has no ICCID shows the no-SIM notice in the same six-row layout; every other
                // case puts the firmware in row 4 with five rows. The model image span further
                // down depends on this choice.
                if (connectInformation.subscription != null)
                {
                    if (connectInformation.subscription.plan_left != null)
                    {
                        // plan_left is a count of megabytes as text; "-1" marks a plan with no
                        // data figure, so no data row is shown and the model image spans two rows
                        // instead of three.
                        if (connectInformation.subscription.plan_left != "-1")
                        {
                            // The balance is text in megabytes and is shown according to its
                            // length. Five or four characters get a point before the last three
                            // digits, so "12345" becomes "12.345 GB" and "2048" becomes "2.048
                            // GB"; three characters or fewer stay as megabytes, so "512" gives
                            // "512 MB" and an empty string gives "Data Remaining:  MB".
                            int planLeft = 0;
                            string planLeft2 = latestConnectInformation.subscription.plan_left;
                            // placeValue is the character count, not a magnitude, and only the
                            // longest case parses, so a sign or other character is copied as it
                            // stands: "-100" has four characters and becomes "-.100 GB".
                            int placeValue = latestConnectInformation.subscription.plan_left.Length;
                            char[] array = latestConnectInformation.subscription.plan_left.ToCharArray();
                            string answer = "";
                            string units = "";
                            // Six or more digits are parsed and whole-divided by 1000, so "123456"
                            // shows "123 GB"; a string that fails to parse leaves planLeft at 0
                            // and shows "0 GB".
                            if (placeValue > 5)
                            {
                                //is in MB
                                Int32.TryParse(planLeft2, out planLeft);
                                // Int32 tops out at 2147483647, so a balance of eleven or more
                                // digits such as "12345678901" fails to parse and shows "0 GB".
                                answer = Math.Truncate((decimal)planLeft / 1000).ToString();
                                units = " GB";
                            }
                            else if (placeValue == 5)
                            {
                                //is in MB
                                answer = array[0] + "" + array[1] + "." + array[2] + "" + array[3] + "" + array[4];
                                units = " GB";
                            }
                            else if (placeValue == 4)
                            {
                                //is in MB
                                answer = array[0] + "." + array[1] + "" + array[2] + "" + array[3];
                                units = " GB";
                            }
                            else if (placeValue <= 3)
                            {
                                //is in MB
                                answer = planLeft2;
                                units = " MB";
                            }
                            // The data row and the firmware take rows 4 and 5, so this branch
                            // needs the six row definitions below and a model image span that
                            // reaches row 5.
                            dataRemaining.Text = "Data Remaining: " + answer + units;
                            maingrid.Children.Add(dataRemaining, 1, 4);
                            maingrid.Children.Add(softwareVersion, 1, 5);

                            // Six star rows of 0.24, 0.18, 0.14, 0.15, 0.14 and 0.14, 0.99 in
                            // total, so the model row gets about a quarter of the status height.
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.24, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.15, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) }); //column main default height
                        }
                        else
                        {
                            // With "-1" there is no data row, so the firmware moves up to row 4,
                            // and five rows of 0.24, 0.22, 0.18, 0.18 and 0.18 share the height.
                            maingrid.Children.Add(softwareVersion, 1, 4);

                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.24, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.22, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });//column main default height
                            maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                        }
                    }
                    else
                    {
                        // A subscription without plan_left is laid out the same way as "-1".
                        maingrid.Children.Add(softwareVersion, 1, 4);

                        maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.24, GridUnitType.Star) });
                        maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.22, GridUnitType.Star) });
                        maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                        maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });//column main default height
                        maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                    }
                }
                else if (latestConnectInformation.auth.modem != null && latestConnectInformation.auth.modem.iccid == null)
                {
                    // This branch is reached only when there is no subscription, and it reads auth
                    // through latestConnectInformation, which is still the same object as
                    // connectInformation at this point.
                    dataRemaining.Text = "Notice: No SIM Installed";
                    maingrid.Children.Add(dataRemaining, 1, 4);
                    maingrid.Children.Add(softwareVersion, 1, 5);

                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.24, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.15, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.14, GridUnitType.Star) }); //column main default height
                }
                else
                {
                    maingrid.Children.Add(softwareVersion, 1, 4);

                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.24, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.22, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });//column main default height
                    maingrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.18, GridUnitType.Star) });
                }

                if (connectInformation.policy == "wwan_only")
                {
                    // The 4G bars are drawn only for a status starting with "Connected to"; while
                    // connecting, or when there is no modem signal text, the 0x icon is shown.
                    if (connectInformation.internet_status.StartsWith("Connected to"))
                    {
                        if (connectInformation.modem_signal != null)
                        {
                            // The percentage is read from the first two characters only, so "85%"
                            // gives 85 and "7%" gives "7%", which fails to parse and falls to the
                            // lowest bar; "100%" is matched whole because two characters would
                            // read it as 10.
                            char[] charray = connectInformation.modem_signal.ToCharArray();
                            string signal_number = charray[0] + "" + charray[1];
                            // This needs at least two characters; a one-character signal string
                            // throws, and the constructor's outer catch then logs it and leaves
                            // the page only partly built.
                            if (connectInformation.modem_signal.Equals("100%"))
                            {
                                signal_number = "100";
                            }
                            // channel stays 0 when the two characters do not parse, which lands in
                            // the one-bar branch; "85%" gives 85 and three bars, "92%" gives four.
                            int channel = 0;
                            Int32.TryParse(signal_number, out channel);
                            // The bars are 90 and up for four, 75 to 89 for three, 50 to 74 for
                            // two, and anything lower or unparsed for one.
                            if (channel >= 90)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig4.png");
                            }
                            else if (channel >= 75 && channel < 90)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig3.png");
                            }
                            else if (channel >= 50 && channel < 75)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig2.png");
                            }
                            else
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig1.png");
                            }
                        }
                        else
                        {
                            WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
                        }
                    }
                    else
                    {
                        WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
                    }
                }
                else if (connectInformation.policy == "wan_only")
                {
                    // WiFi icon: missing signal text or the not-connected message gives the 0x
                    // icon; otherwise the same thresholds as for 4G pick the bar image.
                    if (connectInformation.wifi_signal != null)
                    {
                        if (connectInformation.wifi_signal.Equals("No signal until connected"))
                        {
                            WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
                        }
                        else
                        {
                            // This is the same two-character reading as the 4G signal: "62%" gives
                            // 62 and two bars, and "100%" is matched whole.
                            char[] charray = connectInformation.wifi_signal.ToCharArray();
                            string signal_number = charray[0] + "" + charray[1];
                            if (connectInformation.wifi_signal.Equals("100%"))
                            {
                                signal_number = "100";
                            }
                            int channel = 0;
                            Int32.TryParse(signal_number, out channel);
                            if (channel >= 90)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig4.png");
                            }
                            else if (channel >= 75 && channel < 90)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig3.png");
                            }
                            else if (channel >= 50 && channel < 75)
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig2.png");
                            }
                            else
                            {
                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig1.png");
                            }
                        }
                    }
                    else
                    {
                        WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
                    }
                }
                else if (connectInformation.policy.Equals("ewan_only"))
                {
                    // For Ethernet the icon only reflects whether the status starts with
                    // "Connected to"; there is no strength reading.
                    if (connectInformation.internet_status.StartsWith("Connected to"))
                    {
                        WifiSignal.Source = ImageSource.FromResource(imagePath + "APSig.png");
                    }
                    else
                    {
                        WifiSignal.Source = ImageSource.FromResource(imagePath + "APSigx.png");
                    }
                }
                else
                {
                    // Any other policy, such as none or an unknown value, shows the no-internet
                    // icon.
                    WifiSignal.Source = ImageSource.FromResource(imagePath + "NoInternet.png");
                }

                // The signal icon spans rows 0 to 2 of column 0, and the model image is placed
                // below it from row 3, so the row counts added above must match these spans.
                maingrid.Children.Add(WifiSignal, 0, 1, 0, 3);

                // These tests repeat the plan-balance tests that chose the row layout above, so
                // the two must be changed together.
                if (connectInformation.subscription != null)
                {
                    if (connectInformation.subscription.plan_left != null)
                    {
                        if (connectInformation.subscription.plan_left != "-1")
                        {
                            // With a data row the text runs to row 5, so the model image spans
                            // rows 3 to 5; without one it spans rows 3 to 4.
                            maingrid.Children.Add(RLModel, 0, 1, 3, 6);
                        }
                        else
                        {
                            maingrid.Children.Add(RLModel, 0, 1, 3, 5);
                        }
                    }
                    else
                    {
                        maingrid.Children.Add(RLModel, 0, 1, 3, 5);
                    }
                }
                else
                {
                    // This includes the no-SIM layout, which has six rows, so there the image
                    // stops at row 4 beside the notice and row 5 of column 0 stays empty.
                    maingrid.Children.Add(RLModel, 0, 1, 3, 5);
                }

                // Hotkeys fill a three-column grid from left to right; after each button the
                // column goes up by one and wraps to the next row once it passes 2.
                int rownumber = 0;
                int columnnumber = 0;

                // Three equal star columns; 0.33 each splits the width evenly, because star values
                // are relative to each other.
                hotkeygrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });
                hotkeygrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });
                hotkeygrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });

                // The order is fixed: settings at (column 0, row 0), source at (1, 0), support at
                // (2, 0) and about at (0, 1). Shop and scan then fill (1, 1) and (2, 1) when they
                // apply, or scan takes (1, 1) when there is no shop button.
                hotkeygrid.Children.Add(LoginButton, columnnumber, rownumber);

                columnnumber++;

                hotkeygrid.Children.Add(ChangeInternetSourceButton, columnnumber, rownumber);

                columnnumber++;

                // Two buttons have been placed, so columnnumber is 2 here and support lands at (2,
                // 0); the wrap check only comes into play if a button is added or removed above.
                if(columnnumber > 2)
                {
                    columnnumber = 0;
                    rownumber += 1;
                    hotkeygrid.Children.Add(SupportButton, columnnumber, rownumber);
                }
                else
                {
                    hotkeygrid.Children.Add(SupportButton, columnnumber, rownumber);
                }

                columnnumber++;

                if (columnnumber > 2)
                {
                    columnnumber = 0;
                    rownumber += 1;
                    hotkeygrid.Children.Add(AboutButton, columnnumber, rownumber);
                }
                else
                {
                    hotkeygrid.Children.Add(AboutButton, columnnumber, rownumber);
                }

                // After about at (0, 1) the column becomes 1, so this check does not wrap in the
                // current order.
                columnnumber++;

                if (columnnumber > 2)
                {
                    columnnumber = 0;
                    rownumber += 1;
                }
                // The shop button is added only when the modem provider is one of the two that
                // have a purchase link in ShopButton_Clicked.
                if (connectInformation.auth.modem != null)
                {
                    if (connectInformation.auth.modem.provider.Equals("DALVOTRA") || connectInformation.auth.modem.provider.Equals("TH2"))
                    {
                        hotkeygrid.Children.Add(ShopButton, columnnumber, rownumber);
                        columnnumber++;
                    }
                }
                if (columnnumber > 2)
                {
                    columnnumber = 0;
                    rownumber += 1;
                }
                // Network scan is offered only while on WiFi or not connected, and only when the
                // router firmware is not marked outdated.
                if (connectInformation.internet_status.Contains("WiFi") || connectInformation.internet_status.Contains("Not Connected"))
                {
                    if (connectInformation.outdated == false)
                    {
                        hotkeygrid.Children.Add(NetworkScanButton, columnnumber, rownumber);
                        columnnumber++;
                    }
                }
                if (columnnumber > 2)
                {
                    columnnumber = 0;
                    rownumber += 1;
                }

                // Only two hotkey rows are defined, which holds at most six buttons; a seventh
                // button would land in an undefined row.
                hotkeygrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.5, GridUnitType.Star) });
                hotkeygrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.5, GridUnitType.Star) });

                // The info icon in the header opens the hints carousel.
                var InfoButtonTap = new TapGestureRecognizer();
                InfoButtonTap.Tapped += HintsButton_Clicked;
                InfoButton.GestureRecognizers.Add(InfoButtonTap);

                // A pull rebuilds this page from the stored router address. decide is 1 when no
                // router answers, 2 when the password is accepted and 3 when it is rejected; each
                // result replaces this page.
                pullToRefresh.Refreshing += async (s, e) =>
                {
                    try
                    {
                        // ButtonClicked blocks a second pull while one is running. It is never
                        // cleared here, because every branch that finishes swaps this page out.
                        if (!ButtonClicked)
                        {
                            // IsRefreshing is set at once and cleared just before each PopAsync,
                            // so the spinner stays until the next page replaces this one.
                            pullToRefresh.IsRefreshing = true;
                            // decide starts at 1, meaning no router answered, and becomes 2 or 3
                            // only when a router passes both probes.
                            int decide = 1;
                            // connectInfo and hostIP are the constructor parameters, captured by
                            // this handler and reset on every pull; reassigning them does not
                            // touch the views already built. When no router answers, the empty
                            // ConnectInformation created here is what the next page receives.
                            connectInfo = new ConnectInformation();
                            hostIP = null;
                            ButtonClicked = true;
                            // refreshIP keeps its initial text when no router answers, and that
                            // text is what GridPage receives in the decide 1 branch.
                            string refreshIP = "Invalid";

                            // The probes run on a pool thread, so the .Result waits below block
                            // that thread and not the UI; the code after this await resumes where
                            // the navigation calls can be made.
                            await Task.Run(() =>
                            {
                                try
                                {
                                    // A missing key, or any other exception during the direct
                                    // probe, falls to the catch below, which searches the phone's
                                    // subnet instead; a probe that simply answers Invalid does
                                    // not.
                                    hostIP = Application.Current.Properties["ConnectIP"] as string;
                                    password = Application.Current.Properties["password"] as string;

                                    // A router is accepted only if its icon answers and the probe
                                    // page does not; another device that serves both is not
                                    // treated as a router.
                                    if (DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico").Result != "Invalid" && DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html").Result.Equals("Invalid"))
                                    {
                                        // Both outcomes copy the password and address into the
                                        // reading, so the next page, whether the login page or a
                                        // new copy of this one, starts from them.
                                        connectInfo = DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password);
                                        if (connectInfo.ValidPassword.Equals("Invalid"))
                                        {
                                            refreshIP = hostIP;
                                            connectInfo.admin_Password = password;
                                            connectInfo.IP = hostIP;
                                            decide = 3;
                                        }
                                        else
                                        {
                                            refreshIP = hostIP;
                                            connectInfo.admin_Password = password;
                                            connectInfo.IP = hostIP;
                                            decide = 2;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    string phoneIP = DependencyService.Get<IIPAddressManager>().GetIPAddress();
                                    if (phoneIP != "Invalid")
                                    {
                                        var ipArray = phoneIP.Split('.');
                                        for (int i = 1; i <= 2; i++)
                                        {
                                            hostIP = ipArray[0] + "." + ipArray[1] + "." + ipArray[2] + "." + i.ToString();
                                            password = Application.Current.Properties["password"] as string;

                                            if (DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico").Result != "Invalid" && DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html").Result.Equals("Invalid"))
                                            {
                                                connectInfo = DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password);
                                                if (connectInfo.ValidPassword.Equals("Invalid"))
                                                {
                                                    refreshIP = hostIP;
                                                    connectInfo.admin_Password = password;
                                                    connectInfo.IP = hostIP;
                                                    decide = 3;
                                                }
                                                //if valid password
                                                else
                                                {
                                                    connectInfo.admin_Password = password;
                                                    connectInfo.IP = hostIP;
                                                    refreshIP = hostIP;
                                                    decide = 2;
                                                }
                                            }
                                        }
                                    }
                                }
                            });

                            if (decide == 1)
                            {
                                // With no saved router, the grid or add-device page is opened
                                // depending on whether any products are stored in the local
                                // database.
                                if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
                                {
                                    Navigation.InsertPageBefore(new GridPage(connectInfo, refreshIP, true), this);
                                }
                                else
                                {
                                    Navigation.InsertPageBefore(new AddDevicePage(true, connectInfo), this);
                                }
                                pullToRefresh.IsRefreshing = false;
                                await Navigation.PopAsync();
                            }
                            else if (decide == 2)
                            {
                                // A valid password rebuilds this page from the new reading, with
                                // closePopup false because no popup was pushed on this path.
                                Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInfo, refreshIP, false, false), this);
                                pullToRefresh.IsRefreshing = false;
                                await Navigation.PopAsync();
                            }
                            else if (decide == 3)
                            {
                                // A rejected password sends the user to the login page with the
                                // reading and the address that were found.
                                Navigation.InsertPageBefore(new Login(true, refreshIP, true, true, connectInfo), this);
                                pullToRefresh.IsRefreshing = false;
                                await Navigation.PopAsync();
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        // Failure clears both the spinner and ButtonClicked so another pull can
                        // run; the error popup appears only when App.displayErrorMSG is set.
                        pullToRefresh.IsRefreshing = false;
                        ButtonClicked = false;
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(exp.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };
                // Pulling is never cancelled, so every pull that reaches PullingThreshold raises
                // Refreshing.
                pullToRefresh.Pulling += (sender, args) =>
                {
                    args.Cancel = false;
                };

                // count is shared by the timer and UpdateConnectInformation. After three unchanged
                // or failed polls, polling stops until an action sets PotentialChange again.
                int count = 0;
                // Every 10 seconds the router is polled, but only while PotentialChange is set;
                // that happens after the scan or switch-source popups open. The timer returns
                // true, so it keeps running for as long as the app does.
                Device.StartTimer(TimeSpan.FromSeconds(10), () =>
                {
                    if (PotentialChange)
                    {
                        UpdateConnectInformation();
                    }

                    return true; // True = Repeat again, False = Stop the timer
                });

                // This is declared inside the constructor so it can use connectInformation, which
                // UpdateConnectInformation replaces after each poll.
                async void HintsButton_Clicked(object sender, EventArgs e)
                {
                    try
                    {
                        // Hints, about and shop use the captured connectInformation, which holds
                        // the newest polled reading, while the class-level handlers use
                        // connectInfoProp.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            PotentialChange = false;
                            // InsertPageBefore followed by PopAsync replaces this page in the
                            // navigation stack, so back from the hints page does not return here.
                            Navigation.InsertPageBefore(new CarouselHints(connectInformation), this);
                            // ButtonClicked is cleared after one second, so a double tap cannot
                            // push the page twice while the first navigation is still running.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                            await Navigation.PopAsync();
                        }
                    }
                    catch (Exception exp)
                    {
                        // On failure the flag is still cleared a second later, so the button works
                        // again.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(exp.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }

                async void AboutButton_Clicked(object sender, EventArgs e)
                {
                    try
                    {
                        // About clears PotentialChange like hints; on success no timer clears
                        // ButtonClicked, because this page is replaced.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            PotentialChange = false;
                            Navigation.InsertPageBefore(new About(connectInformation), this);
                            await Navigation.PopAsync();
                        }
                    }
                    catch (Exception exp)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(exp.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }

                async void ShopButton_Clicked(object sender, EventArgs e)
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            PotentialChange = false;
                            ButtonClicked = true;
                            // DoIHaveInternet runs up to three checks with limits of 3, 6 and 9,
                            // one after another, and ButtonClicked stays set the whole time, so
                            // repeated taps are ignored while it waits.
                            if (await DoIHaveInternet())
                            {
                                // A link is opened only when auth, modem and ICCID are all
                                // present. For the provider tested first, the ICCID must also
                                // start with "89" and the link carries the ICCID; for TH2 the link
                                // carries ICCID and IMEI. Other providers, or an ICCID with
                                // another prefix, open nothing and show no message.
                                if (connectInformation.auth != null && connectInformation.auth.modem != null && connectInformation.auth.modem.iccid != null)
                                {
                                    if (connectInformation.auth.modem.provider.Equals("DALVOTRA"))
                                    {
                                        if (connectInformation.auth.modem.iccid.StartsWith("89"))
                                        {
                                            Device.OpenUri(new Uri("https://shop.example/Merchant5/merchant.mvc?Screen=connect&iccid=" + connectInformation.auth.modem.iccid));
                                        }
                                    }
                                    else if (connectInformation.auth.modem.provider.Equals("TH2"))
                                    {
                                        Device.OpenUri(new Uri("https://buyasession.att.com/sbd/unauth/InitiateSBD.action?ICCID=" + connectInformation.auth.modem.iccid + "&IMEI=" + connectInformation.auth.modem.imei + "&version=1.1"));
                                    }
                                }
                            }
                            else
                            {
                                // No internet shows a plain notice popup; either way the flag is
                                // cleared a second later.
                                PopupPage popupPage = new PopupPage();
                                popupPage.setLabelText("No internet connection. Check your network and try again.", false);
                                await PopupNavigation.Instance.PushAsync(popupPage);
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception exp)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(exp.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }

                // Called by the 10-second timer while PotentialChange is set. It fetches a new
                // reading, redraws the labels and icons in place when the status or the SSID
                // changed, rebuilds the hotkeys when the policy changed, and uses count to decide
                // whether polling continues.
                async void UpdateConnectInformation()
                {
                    // The address and password are read again on each poll, so a change made in a
                    // popup is used on the next pass; these two reads sit before the try.
                    hostIP = Application.Current.Properties["ConnectIP"] as string;
                    password = Application.Current.Properties["password"] as string;
                    try
                    {
                        // The poll is skipped while any popup is open, so it never stacks over a
                        // scan or switch-source dialog, and each pass can close only the
                        // "Refreshing..." popup it pushed itself.
                        if (PopupNavigation.Instance.PopupStack.Count == 0)
                        {
                            PopupPage popupPage = new PopupPage();
                            popupPage.setLabelText("Refreshing...", true);
                            await PopupNavigation.Instance.PushAsync(popupPage);

                            // The blocking fetch runs on a pool thread; the Refreshing popup stays
                            // up until ClosePopup is called after it.
                            ConnectInformation currentConnectInformation = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                            // The labels are redrawn only if the status text or a non-null 2.4 GHz
                            // SSID has changed; the && binds tighter than the ||.
                            if (currentConnectInformation.internet_status != latestConnectInformation.internet_status || currentConnectInformation.auth.sta2ghz.ssid != null && currentConnectInformation.auth.sta2ghz.ssid != latestConnectInformation.auth.sta2ghz.ssid)
                            {
                                // This is the same three-way reduction as in the first build; it
                                // overwrites the shared connectedStatus that the connection lines
                                // below use.
                                if (currentConnectInformation.internet_status.StartsWith("Connected"))
                                {
                                    internetlabel.Text = "Status: Connected";
                                    connectedStatus = "Connected";
                                }
                                else if (currentConnectInformation.internet_status.StartsWith("Connecting"))
                                {
                                    connectedStatus = "Connecting";
                                }
                                else
                                {
                                    connectedStatus = "Not Connected";
                                }

                                // The connection line is redrawn as in the first build, except
                                // that a WiFi status not starting with "Connected to" or
                                // "Connecting to" shows the status word and the SSID in red, and
                                // an Ethernet status not starting with "Connected" shows Not
                                // Connected in red.
                                if (currentConnectInformation.policy == "wan_only")
                                {
                                    if (currentConnectInformation.internet_status.Contains("WiFi") && currentConnectInformation.current_connection != null)
                                    {
                                        if (currentConnectInformation.internet_status.StartsWith("Connected to") || currentConnectInformation.internet_status.StartsWith("Connecting to"))
                                        {
                                            internetconnection.TextColor = Color.FromHex("#8dc63f");
                                            internetconnection.Text = connectedStatus + " to " + currentConnectInformation.auth.sta2ghz.ssid;
                                        }
                                        else
                                        {
                                            internetconnection.Text = connectedStatus + " to " + currentConnectInformation.auth.sta2ghz.ssid;
                                            internetconnection.TextColor = Color.Red;
                                        }
                                    }
                                }
                                else if (currentConnectInformation.policy == "wwan_only")
                                {
                                    if (currentConnectInformation.auth != null && currentConnectInformation.auth.modem != null)
                                    {
                                        if (currentConnectInformation.auth.modem.provider.Equals("DALVOTRA"))
                                        {
                                            internetconnection.Text = connectedStatus + " to Dalvotra FreedomGO";
                                            if (connectedStatus.Equals("Not Connected"))
                                            {
                                                internetconnection.TextColor = Color.Red;
                                            }
                                            else
                                            {
                                                internetconnection.TextColor = Color.FromHex("#8dc63f");
                                            }
                                        }
                                        else
                                        {
                                            internetconnection.Text = connectedStatus + " to " + currentConnectInformation.auth.modem.provider;
                                            if (connectedStatus.Equals("Not Connected"))
                                            {
                                                internetconnection.TextColor = Color.Red;
                                            }
                                            else
                                            {
                                                internetconnection.TextColor = Color.FromHex("#8dc63f");
                                            }
                                        }
                                    }
                                }
                                else if (currentConnectInformation.policy == "ewan_only")
                                {
                                    if (currentConnectInformation.internet_status.StartsWith("Connected"))
                                    {
                                        internetconnection.Text = "Connected";
                                        internetconnection.TextColor = Color.FromHex("#8dc63f");
                                    }
                                    else
                                    {
                                        internetconnection.Text = "Not Connected";
                                        internetconnection.TextColor = Color.Red;
                                    }
                                }
                                else
                                {
                                    internetconnection.Text = "Not Connected";
                                    internetconnection.TextColor = Color.Red;
                                }

                                //Printing the data remaining last if there is any
                                if (currentConnectInformation.subscription != null)
                                {
                                    // A "-1" or missing balance leaves the previous text in place
                                    // rather than clearing it.
                                    if (currentConnectInformation.subscription.plan_left != null && currentConnectInformation.subscription.plan_left != "-1")
                                    {
                                        int planLeft = 0;
                                        string planLeft2 = currentConnectInformation.subscription.plan_left;
                                        var placeValue = currentConnectInformation.subscription.plan_left.Length;
                                        char[] data2 = currentConnectInformation.subscription.plan_left.ToCharArray();
                                        string answer = "";
                                        string units = "";
                                        // Same text conversion as the first build of the page:
                                        // "123456" gives "123 GB", "12345" gives "12.345 GB",
                                        // "2048" gives "2.048 GB", "512" gives "512 MB".
                                        if (placeValue > 5)
                                        {
                                            //is in MB
                                            Int32.TryParse(planLeft2, out planLeft);
                                            answer = Math.Truncate((decimal)planLeft / 1000).ToString();
                                            units = " GB";
                                        }
                                        else if (placeValue == 5)
                                        {
                                            //is in MB
                                            answer = data2[0] + "" + data2[1] + "." + data2[2] + "" + data2[3] + "" + data2[4];
                                            units = " GB";
                                        }
                                        else if (placeValue == 4)
                                        {
                                            //is in MB
                                            answer = data2[0] + "." + data2[1] + "" + data2[2] + "" + data2[3];
                                            units = " GB";
                                        }
                                        else if (placeValue <= 3)
                                        {
                                            //is in MB
                                            answer = planLeft2;
                                            units = " MB";
                                        }
                                        dataRemaining.Text = "Data Remaining: " + answer + units;
                                    }
                                }
                                else if (currentConnectInformation.auth.modem != null && currentConnectInformation.auth.modem.iccid == null)
                                {
                                    dataRemaining.Text = "Notice: No SIM Installed";
                                }

                                // The source label and the signal icon below use the same mappings
                                // as the first build.
                                if (currentConnectInformation.policy == "wan_only")
                                {
                                    InternetSourceLabel.Text = "Internet Source: WiFi";
                                }
                                else if (currentConnectInformation.policy == "wwan_only")
                                {
                                    InternetSourceLabel.Text = "Internet Source: 4G";
                                }
                                else if (currentConnectInformation.policy == "ewan_only")
                                {
                                    InternetSourceLabel.Text = "Internet Source: Ethernet";
                                }
                                else
                                {
                                    InternetSourceLabel.Text = "Internet Source: None";
                                }

                                //wwan_only policy connection
                                if (currentConnectInformation.policy == "wwan_only")
                                {
                                    //Checking connection
                                    if (currentConnectInformation.internet_status.StartsWith("Connected to"))
                                    {
                                        // Same first-two-characters reading and thresholds as in
                                        // the first build: "78%" gives 78 and the three-bar 4G
                                        // icon.
                                        if (currentConnectInformation.modem_signal != null)
                                        {
                                            char[] charray = currentConnectInformation.modem_signal.ToCharArray();
                                            string modemSignal = charray[0] + "" + charray[1];
                                            if (currentConnectInformation.modem_signal.Equals("100%"))
                                            {
                                                modemSignal = "100";
                                            }
                                            int channel = 0;
                                            Int32.TryParse(modemSignal, out channel);
                                            if (channel >= 90)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig4.png");
                                            }
                                            else if (channel >= 75 && channel < 90)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig3.png");
                                            }
                                            else if (channel >= 50 && channel < 75)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig2.png");
                                            }
                                            else
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig1.png");
                                            }
                                        }
                                        else
                                        {
                                            WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
                                        }
                                    }
                                    else
                                    {
                                        WifiSignal.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
                                    }
                                }
                                //wan_only policy connection
                                else if (currentConnectInformation.policy == "wan_only")
                                {
                                    //Checking connection
                                    if (currentConnectInformation.wifi_signal != null)
                                    {
                                        if (currentConnectInformation.wifi_signal.Equals("No signal until connected"))
                                        {
                                            WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
                                        }
                                        else
                                        {
                                            char[] charray = currentConnectInformation.wifi_signal.ToCharArray();
                                            string signal_number = charray[0] + "" + charray[1];
                                            if (currentConnectInformation.wifi_signal.Equals("100%"))
                                            {
                                                signal_number = "100";
                                            }
                                            int channel = 0;
                                            Int32.TryParse(signal_number, out channel);
                                            if (channel >= 90)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig4.png");
                                            }
                                            else if (channel >= 75 && channel < 90)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig3.png");
                                            }
                                            else if (channel >= 50 && channel < 75)
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig2.png");
                                            }
                                            else
                                            {
                                                WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig1.png");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        WifiSignal.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
                                    }
                                }
                                //ewan_only policy connection
                                else if (currentConnectInformation.policy.Equals("ewan_only"))
                                {
                                    if (currentConnectInformation.internet_status.StartsWith("Connected to"))
                                    {
                                        WifiSignal.Source = ImageSource.FromResource(imagePath + "APSig.png");
                                    }
                                    else
                                    {
                                        WifiSignal.Source = ImageSource.FromResource(imagePath + "APSigx.png");
                                    }
                                }
                                else
                                {
                                    WifiSignal.Source = ImageSource.FromResource(imagePath + "NoInternet.png");
                                }

                                //update buttons needed
                                if (currentConnectInformation.policy != null)
                                {
                                    // The hotkeys are rebuilt only when the policy differs from
                                    // the previous reading. Every hotkey is removed, then the
                                    // fixed ones are added again from (0, 0) in the first layout's
                                    // order: settings (0, 0), source (1, 0), support (2, 0), about
                                    // (0, 1), then shop and scan in the next free cells.
                                    if (currentConnectInformation.policy != latestConnectInformation.policy)
                                    {
                                        // columnnumber and rownumber are the constructor's locals,
                                        // reset here so the layout restarts in the top-left cell.
                                        columnnumber = 0;
                                        rownumber = 0;
                                        // Children.Remove returns false for a view that is not in
                                        // the grid, so removing the whole set has no effect on
                                        // views the previous layout did not hold.
                                        hotkeygrid.Children.Remove(LoginButton);
                                        hotkeygrid.Children.Remove(NetworkScanButton);
                                        hotkeygrid.Children.Remove(ChangeInternetSourceButton);
                                        hotkeygrid.Children.Remove(ChangeIPAddressButton);
                                        hotkeygrid.Children.Remove(ChangeNetworkInfoButton);
                                        hotkeygrid.Children.Remove(ChangeAdminButton);
                                        hotkeygrid.Children.Remove(AboutButton);
                                        hotkeygrid.Children.Remove(ShopButton);
                                        hotkeygrid.Children.Remove(SupportButton);
                                        try
                                        {
                                            hotkeygrid.Children.Remove(RVLinkButton);
                                        }
                                        catch
                                        {
                                            //catch if there is no RV Link Button in the grid
                                        }

                                        hotkeygrid.Children.Add(LoginButton, columnnumber, rownumber);

                                        columnnumber++;

                                        hotkeygrid.Children.Add(ChangeInternetSourceButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        hotkeygrid.Children.Add(SupportButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        hotkeygrid.Children.Add(AboutButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        // Unlike the first layout, this rebuild adds the shop
                                        // button for any modem and adds scan only for wan_only.
                                        if (currentConnectInformation.auth.modem != null)
                                        {
                                            hotkeygrid.Children.Add(ShopButton, columnnumber, rownumber);
                                            columnnumber++;
                                        }
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        // Under wan_only the shop button, when there is a modem,
                                        // takes (1, 1) and scan takes (2, 1); without a modem scan
                                        // takes (1, 1).
                                        if (currentConnectInformation.policy == "wan_only")
                                        {
                                            hotkeygrid.Children.Add(NetworkScanButton, columnnumber, rownumber);
                                            columnnumber++;
                                        }
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                    }
                                }
                                else
                                {
                                    // A null policy is stored as "none" so it can be compared with
                                    // the previous policy and so that
                                    // latestConnectInformation.policy is not null for the checks
                                    // in the next poll.
                                    currentConnectInformation.policy = "none";

                                    //update buttons needed
                                    if (currentConnectInformation.policy != latestConnectInformation.policy)
                                    {
                                        // A change from any other policy to "none" rebuilds the
                                        // hotkeys; two polls that both report none leave them
                                        // alone.
                                        columnnumber = 0;
                                        rownumber = 0;
                                        hotkeygrid.Children.Remove(LoginButton);
                                        hotkeygrid.Children.Remove(NetworkScanButton);
                                        hotkeygrid.Children.Remove(ChangeInternetSourceButton);
                                        hotkeygrid.Children.Remove(ChangeIPAddressButton);
                                        hotkeygrid.Children.Remove(ChangeNetworkInfoButton);
                                        hotkeygrid.Children.Remove(ChangeAdminButton);
                                        hotkeygrid.Children.Remove(AboutButton);
                                        hotkeygrid.Children.Remove(ShopButton);
                                        hotkeygrid.Children.Remove(SupportButton);
                                        try
                                        {
                                            hotkeygrid.Children.Remove(RVLinkButton);
                                        }
                                        catch
                                        {
                                            //catch if there is no RV Link Button in the grid
                                        }

                                        hotkeygrid.Children.Add(LoginButton, columnnumber, rownumber);

                                        columnnumber++;

                                        hotkeygrid.Children.Add(ChangeInternetSourceButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        hotkeygrid.Children.Add(SupportButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        hotkeygrid.Children.Add(AboutButton, columnnumber, rownumber);

                                        columnnumber++;
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        if (currentConnectInformation.auth.modem != null)
                                        {
                                            hotkeygrid.Children.Add(ShopButton, columnnumber, rownumber);
                                            columnnumber++;
                                        }
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                        // The policy was set to "none" above, so this test cannot
                                        // pass on this path and no scan button is added back.
                                        if (currentConnectInformation.policy == "wan_only")
                                        {
                                            hotkeygrid.Children.Add(NetworkScanButton, columnnumber, rownumber);
                                            columnnumber++;
                                        }
                                        if (columnnumber > 2)
                                        {
                                            columnnumber = 0;
                                            rownumber += 1;
                                        }
                                    }
                                }
                            }
                            else if (currentConnectInformation.internet_status == latestConnectInformation.internet_status)
                            {
                                // An unchanged status counts toward the limit of three idle polls.
                                count++;
                            }
                            // The newest reading becomes the baseline for the next poll and for
                            // the tap handlers, which read latestConnectInformation.
                            latestConnectInformation = currentConnectInformation;
                            // Once connected with a real signal reading, count is forced to 20, so
                            // the check below ends polling at once.
                            if (latestConnectInformation.internet_status.StartsWith("Connected to"))
                            {
                                if (latestConnectInformation.modem_signal != null || (latestConnectInformation.wifi_signal != null && latestConnectInformation.wifi_signal != "No signal until connected"))
                                {
                                    count = 20;
                                }
                            }
                            ClosePopup();
                            // The local captured by hints, about and shop now points at the newest
                            // reading.
                            connectInformation = latestConnectInformation;
                        }
                        // This check runs even when the poll was skipped because a popup was open,
                        // but skipped polls do not change count, so polling goes on until the
                        // popup is gone. A changed poll does not reset count either, so any three
                        // unchanged or failed polls stop polling, about 30 seconds after it starts
                        // when none change; a connected reading with a signal sets count to 20 and
                        // stops it after that same pass. Stopping resets count for the next time
                        // polling is turned on.
                        if (count >= 3)
                        {
                            PotentialChange = false;
                            count = 0;
                        }
                    }
                    catch (Exception)
                    {
                        //CURRENTLY NOT RETURNING ANY INFORMATION - BAD INTERNET CONNECTION LIKELY
                        ClosePopup();
                        // A failed fetch counts like an unchanged poll; the Refreshing popup is
                        // closed first so it does not stay on screen.
                        count++;
                        if (count >= 3)
                        {
                            PotentialChange = false;
                            count = 0;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    // A constructor cannot await, so the error popup is pushed without waiting for
                    // it.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

        /// <summary>
        /// This matches the timer callback shape: it returns false so that StartTimer runs it only
        /// once. The pop is not awaited, and an empty popup stack is ignored.
        /// </summary>
        private static bool ClosePopup()
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pushes a Refreshing popup and leaves it open; both refresh paths call this and then
        /// build a new page with closePopup true, whose 50 ms timer pops it. The sender and
        /// arguments are not read.
        /// </summary>
        private async void ShowRefresh(object sender, EventArgs e)
        {
            PopupPage popupPage = new PopupPage();
            popupPage.setLabelText("Refreshing...", true);
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        /// <summary>
        /// Rebuilds the page from connectInfoProp, the constructor's reading, and the stored
        /// address rather than from a newly fetched reading; the new page closes the Refreshing
        /// popup.
        /// </summary>
        private async void RefreshButton_Clicked(object sender, EventArgs e)
        {
            string hostIP = null;
            hostIP = Application.Current.Properties["ConnectIP"] as string;

            ShowRefresh("blah", new EventArgs());
            Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInfoProp, hostIP, true, true), this);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Internet is checked with 3, 6 and then 9 second limits. A success only on a retry is
        /// reported to the server along with the phone model, and the method still returns true.
        /// </summary>
        private async Task<bool> DoIHaveInternet()
        {
            try
            {
                // The three checks run one after another and each awaits its own result, so with
                // no internet the caller waits through the 3, 6 and 9 limits in turn before false.
                // Only the exact result "success" counts.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3.0))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6.0))).Equals("success"))
                {
                    // The report is sent and awaited before true is returned, so a slow report
                    // delays the caller.
                    var errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6"
                    };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example"));
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9.0))).Equals("success"))
                {
                    var errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9"
                    };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example"));
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception exp)
            {
                // An exception from a check or from a report returns false; Rollbar logs it either
                // way, while the exception text is sent and the popup shown only when
                // App.displayErrorMSG is set.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    var errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + exp.ToString()
                    };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example"));
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                return false;
            }
        }

        private async void ChangeAdminPasswordButton_Clicked(object sender, EventArgs e)
        {
            // Like the IP-address handler below, this pushes a popup built from the first reading
            // and does not touch ButtonClicked or PotentialChange.
            ChangeAdminPopup popupPage = new ChangeAdminPopup(connectInfoProp);
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        private async void ChangeIPAddressButton_Clicked(object sender, EventArgs e)
        {
            ChangeIPAddressPopup popupPage = new ChangeIPAddressPopup(connectInfoProp);
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        private async void ShowLoading(object sender, EventArgs e)
        {
            PopupPage popupPage = new PopupPage();
            popupPage.setLabelText("Loading...", true);
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        /// <summary>
        /// Sets ButtonClicked before calling Navigate, which is not awaited; only Navigate's catch
        /// clears the flag, because success replaces this page.
        /// </summary>
        private async void nextPage(object s, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigate();
            }
        }

        /// <summary>
        /// This leaves for the device grid. decide 1 means the router was reached with a valid
        /// password, 2 means the password was rejected and the login page opens, and 3 means no
        /// router answered.
        /// </summary>
        private async void Navigate()
        {
            try
            {
                string hostIP = null;
                var decide = 1;

                // Polling is stopped first, so a poll's Refreshing popup does not mix with the
                // loading popup pushed next.
                PotentialChange = false;

                PopupPage popupPage = new PopupPage();
                popupPage.setLabelText("Loading...", true);
                await PopupNavigation.Instance.PushAsync(popupPage);

                // An empty reading is passed on when no router is found.
                ConnectInformation connectInfo = new ConnectInformation();

                try
                {
                    // A missing ConnectIP or password key throws here and moves to the subnet
                    // search in the catch.
                    hostIP = Application.Current.Properties["ConnectIP"] as string;
                    var password = Application.Current.Properties["password"] as string;

                    // Router check as in the pull handler: the icon must answer and the probe page
                    // must not. decide stays 1 for a valid password, becomes 2 when the password
                    // is rejected and 3 when either probe fails; a failed probe goes straight to
                    // the third path without the subnet search.
                    if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
                    {
                        if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
                        {
                            connectInfo = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                            if (connectInfo.ValidPassword.Equals("Invalid"))
                            {
                                //go to login after the connectLaunchScreen
                                decide = 2;
                            }
                            // IP is updated only when a router is found; otherwise it keeps the
                            // address the page was built with, and that is the address the next
                            // page gets.
                            IP = hostIP;
                        }
                        else
                        {
                            decide = 3;
                        }
                    }
                    else
                    {
                        decide = 3;
                    }
                }
                catch(Exception)
                {
                    // Falls back to the phone's subnet with last octet .1 and then .99; the loop
                    // bound of Count - 1 means "100" is never tried. The first router that answers
                    // stops the search.
                    string phoneIP = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());
                    if (phoneIP != "Invalid")
                    {
                        var ipArray = phoneIP.Split('.');
                        var lastOctets = new List<string> { "1", "99", "100" };
                        //the -1 is intentional
                        for (int i = 0; i < lastOctets.Count - 1; i++)
                        {
                            // Each candidate address reads the stored password again; the first
                            // candidate that passes both probes sets IP and ends the loop.
                            hostIP = ipArray[0] + "." + ipArray[1] + "." + ipArray[2] + "." + lastOctets[i];

                            string password = Application.Current.Properties["password"] as string;

                            if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
                            {
                                if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
                                {
                                    connectInfo = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                                    if (connectInfo.ValidPassword.Equals("Invalid"))
                                    {
                                        decide = 2;
                                    }
                                    IP = hostIP;
                                    break;
                                }
                                else
                                {
                                    decide = 3;
                                }
                            }
                            else
                            {
                                decide = 3;
                            }
                        }
                    }
                }

                // The static value is set before the next page is built, so GridPage can read it
                // as soon as it is created.
                GridPage.currentConnectInformation = connectInfo; 

                // decide 1: the grid page gets the new reading and address, and the master menu is
                // rebuilt with them after the pop.
                if (decide == 1)
                {
                    Navigation.InsertPageBefore(new GridPage(connectInfo, IP, true), this);
                    await Navigation.PopAsync();
                    // Master is replaced after the pop, so the menu holds the same reading and
                    // address the grid page was given.
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                }
                else if (decide == 2)
                {
                    // decide 2: a rejected password replaces this page with the login page.
                    Navigation.InsertPageBefore(new Login(true, IP, false, true, connectInfo), this);
                    await Navigation.PopAsync();
                }
                else
                {
                    // The loading popup is popped only here; in the other two branches it stays
                    // open when the next page is shown.
                    await PopupNavigation.Instance.PopAsync(true);

                    //if there are devices in the device database take them to the grid page
                    //else take them to the addDevice page
                    if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
                    {
                        // With products stored in the local database the grid page opens; with
                        // none, the add-device page opens.
                        Navigation.InsertPageBefore(new GridPage(connectInfo, IP, true), this);
                    }
                    else
                    {
                        Navigation.InsertPageBefore(new AddDevicePage(true, connectInfo), this);
                    }

                    await Navigation.PopAsync();
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                }
            }
            catch (Exception exp)
            {
                // On failure the top popup, normally the loading popup, is popped and
                // ButtonClicked is cleared, so back can be tried again.
                ClosePopup();
                ButtonClicked = false;
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

        /// <summary>
        /// The settings page is pushed onto the navigation stack, not the popup stack, so this page
        /// stays beneath it and back returns here; polling is stopped first.
        /// </summary>
        protected async void LoginButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    PotentialChange = false;
                    ButtonClicked = true;

                    SettingsPopup popupSettingsPage = new SettingsPopup(connectInfoProp);
                    await Navigation.PushAsync(popupSettingsPage);

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        protected async void NetworkButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    PotentialChange = false;
                    // The scan popup gets connectInfoProp, the first reading, and polling is
                    // turned on only after the popup is shown.
                    ScanPopup popupPage = new ScanPopup(connectInfoProp);
                    await PopupNavigation.Instance.PushAsync(popupPage);

                    // Opening the scan popup turns on the 10-second polling, so the page picks up
                    // a network change made in the popup.
                    PotentialChange = true;
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// ButtonClicked is never set here, so this handler is not debounced; the timer only clears
        /// a flag set by other handlers.
        /// </summary>
        protected async void InfoButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    PotentialChange = false;
                    SettingsPopup popupSettingsPage = new SettingsPopup(connectInfoProp);
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                    await Navigation.PushAsync(popupSettingsPage);
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// Unlike the scan handler, this leaves PotentialChange as it was until the popup is shown
        /// and then sets it, so polling runs while the source is being switched.
        /// </summary>
        protected async void InternetSourceButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    SwitchInternetPopup popupPage = new SwitchInternetPopup(connectInfoProp);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                    PotentialChange = true;
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        protected async void SupportButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    PotentialChange = false;
                    // Support gets latestConnectInformation, the newest polled reading, and is
                    // pushed on top of this page.
                    Support popupPage = new Support(false, false, latestConnectInformation, false);
                    await Navigation.PushAsync(popupPage);

                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        protected async void WifiSignalTap_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    // The first match wins: an outdated router shows only the update notice; then
                    // any status mentioning 4G shows the modem signal, whatever the policy; then
                    // Ethernet by status; then a status containing "Connected to" shows the WiFi
                    // signal, so "Connected to HomeNet" with a signal of "62%" shows "WiFi Signal
                    // Strength: 62%".
                    if (latestConnectInformation.outdated == true)
                    {
                        //no information available => title to no updates needed
                        PopupPage popupPage = new PopupPage();
                        popupPage.setLabelText("No information available. Please update ConnecT software.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    else if (latestConnectInformation.internet_status.Contains("4G"))
                    {
                        string text = "4G Signal Strength: ";
                        PopupPage popupPage = new PopupPage();
                        popupPage.setLabelText(text + latestConnectInformation.modem_signal, false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    else if (latestConnectInformation.policy.Equals("ewan_only") && latestConnectInformation.internet_status.StartsWith("Connected"))
                    {
                        PopupPage popupPage = new PopupPage();
                        popupPage.setLabelText("Ethernet Status: Connected", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    else if (latestConnectInformation.policy.Equals("ewan_only"))
                    {
                        PopupPage popupPage = new PopupPage();
                        popupPage.setLabelText("Ethernet Status: Not Connected", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    else if (latestConnectInformation.internet_status.Contains("Connected to"))
                    {
                        string text = "WiFi Signal Strength: ";
                        PopupPage popupPage = new PopupPage();

                        popupPage.setLabelText(text + latestConnectInformation.wifi_signal, false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    else
                    {
                        PopupPage popupPage = new PopupPage();
                        popupPage.setLabelText("No internet connection.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception exp)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exp);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exp.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// Back always goes to the device grid by way of Navigate and returns true, so the system
        /// back action never pops this page directly.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // A press while ButtonClicked is set does nothing, so repeated presses start Navigate
            // only once.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigate();
                return true;
            }
            return true;
        }

        /// <summary>
        /// On iOS the app is tried by its URL scheme and the store link is opened if launch fails.
        /// On other platforms the scheme is opened directly, and an exception is the only sign that
        /// the app is missing.
        /// </summary>
        public async void LaunchDeepLink(string deepLink, string appstorelink)
        {
            try
            {
                // Device.RuntimePlatform is compared with the text "iOS"; every other platform
                // takes the else branch.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    var appurl = deepLink;

                    if (!await Task.Run(() => DependencyService.Get<ILaunchAPP>().LaunchApp(appurl + "://welcome")))
                    {
                        // appUrl is not supported.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Opening the store link is posted to the main thread.
                            var tempUri = new Uri(appstorelink);
                            Device.OpenUri(tempUri);
                        });
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(deepLink + "://welcome"));
                }

            }
            catch (Exception)
            {
                // A store link that is not a valid URI throws again here and is swallowed by the
                // inner catch, so nothing opens.
                try
                {
                    //not installed. send them to the store
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            var tempUri = new Uri(appstorelink);
                            Device.OpenUri(tempUri);
                        });
                    }
                    else
                    {
                        Device.OpenUri(new Uri(appstorelink));
                    }
                }
                catch
                {
                    //this would be crash after error catch if this didn't have a catch
                }
            }

        }
    }
}
