/*
 * Runs the home screen for a connected antenna unit. InitView builds a header of five status
 * labels and network icons above a three-by-three grid of image buttons, then subscribes to the
 * view model's status, angle, IDU-status and network events. Those handlers turn numeric codes
 * into text through two lookup dictionaries and set flags such as oduPoweredOff,
 * searchorstowinprogress and stowed. ButtonPressAsync reads those flags to open a popup or page,
 * or to show a warning. OnAppearing runs view model setup, then the view build, then the
 * dictionary rebuild, then the disconnect subscription; OnDisappearing undoes the subscription and
 * tears the view model down. Static fields such as satelliteConfig, hasWifi, isConnected,
 * updateAvailable and deviceDisconnected carry state from one build of the page to the next.
 */
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.ViewModels.Trav;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using System.Threading.Tasks;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravHomePage : WGStandardPage
    {
        /// <summary>
        /// Each file name's position in this array becomes that button's ClassId, and so also its
        /// case in ButtonPressAsync and its cell in the three-by-three grid. Reordering the entries
        /// therefore changes both what a button does and where it sits. InitView rewrites index 8
        /// to pick the update image.
        /// </summary>
        public static readonly String[] buttonImageStrings =  { "PowerModeButton2.png", "SearchButton.png", "StowButton.png", "DisconnectButton.png", "SetupWiFiButton.png", "SettingsButton.png", "SupportButton.png", "AboutButton.png", "UpdateButton.png" };
        /// <summary>
        /// InitView rebuilds this list each time the page appears. CheckForUpdateUI and
        /// ViewModel_OnSendIDUUpdate change buttons[8] directly, so they rely on InitView having
        /// already run.
        /// </summary>
        public List<ImageButton> buttons;
        /// <summary>
        /// This is the source of the status, angle, IDU-status, network and update events.
        /// OnAppearing calls Setup on it before the view is built, and OnDisappearing calls
        /// Teardown after disconnects are ignored.
        /// </summary>
        public TravHomePageViewModel viewModel = new TravHomePageViewModel();
        public bool isSearching;
        /// <summary>
        /// Static and shared with other code. InitView reads it only once, to decide whether the BT
        /// icon is visible. A later change shows only when the page is built again.
        /// </summary>
        public static bool isConnected = false;
        public static String connectedWifiSSID= "N/A";
        public bool idustatusRecieved = false;
        public bool odustatusRecieved = false;
        public Label ModelLabel { get; set; }
        /// <summary>
        /// The top status line shows the model and satellite mode in normal display, or the state
        /// text while an error is shown.
        /// </summary>
        public Label display1Label { get; set; }
        /// <summary>
        /// Shows the IDU status text in normal display (in red only for "Not Stowed"), or the error
        /// text while an error is shown.
        /// </summary>
        public Label display2Label { get; set; }
        /// <summary>
        /// Shows the state status text in normal display, or the support prompt while an error is
        /// shown.
        /// </summary>
        public Label display3Label { get; set; }
        /// <summary>
        /// Shows the ODU status text in normal display, or the support phone line while an error is
        /// shown.
        /// </summary>
        public Label display4Label { get; set; }
        /// <summary>
        /// Shows the single line of azimuth, elevation and skew angles written by
        /// ViewModel_OnSendAnglesToView.
        /// </summary>
        public Label display5Label { get; set; }
        /// <summary>
        /// Static so the update marker survives a rebuild of the page. InitView reads it to choose
        /// the image for button 8 and whether the alert icon is visible, before the one-second
        /// check refreshes both.
        /// </summary>
        public static bool updateAvailable = false;
        public Image alertImage;
        public static String serialNumber = "N/A";
        /// <summary>
        /// Cleared just before a Disconnect request. checkDisconnectionStatus reads it 15 seconds
        /// later, and while it is still false the disconnect error popup is shown.
        /// </summary>
        public static bool deviceDisconnected = false;
        bool disconnectDisplayed = false;
        /// <summary>
        /// InitView recreates this image with no source. The IDU status handler then assigns either
        /// Trav1 or Trav11, using imageset to avoid reloading the same image.
        /// </summary>
        public Image travlerImage { get; set; }

        public static String commandSource = ""; 
        /// <summary>
        /// One tap guard is shared by the nine buttons, the menu tap and the back button. While it
        /// is true, each of them returns without acting. The one-second timer started after each
        /// button press clears it.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public bool isStowing { get; set; }

        /// <summary>
        /// These three network levels choose the icons. hasInternet shows the full Wi-Fi image and
        /// the cloud, isConnected shows the no-internet Wi-Fi image without the cloud, and
        /// NoConnnection hides both.
        /// </summary>
        public enum wifiState
        {
             hasInternet,
             isConnected,
             NoConnnection
        }
        /// <summary>
        /// Static, so a rebuilt page shows the last known network state at once. It starts at
        /// NoConnnection, which hides both icons until the first network event arrives.
        /// </summary>
        public static wifiState hasWifi = wifiState.NoConnnection;
        /// <summary>
        /// ViewModel_OnSendStatusToView looks up ODU, state and error codes in this table. It is
        /// created empty in the constructor and replaced by a new, filled dictionary on every
        /// OnAppearing.
        /// </summary>
        public static Dictionary<String, String> iduSwitchCase;
        /// <summary>
        /// ViewModel_OnSendIDUStatusToView looks up IDU status codes in this table. A code missing
        /// from it shows as "Unknown: " plus the code and leaves every flag unchanged.
        /// </summary>
        public static Dictionary<String, String> iduStatusSwitchCase;

        public static Location currentLocation;
        /// <summary>
        /// Static configuration. InitView, the status handler and addItemsToSwitchCase all read its
        /// Primary, AltOne and AltTwo members to build the mode line and the satellite list texts.
        /// </summary>
        public static SatelliteConfig satelliteConfig;

        public static bool usingGPSAssistance = false;
        /// <summary>
        /// Starts false, so every button acts normally until the first IDU status arrives.
        /// </summary>
        public bool oduPoweredOff = false;
        /// <summary>
        /// The Settings and Update buttons check this flag. The ODU status handler sets or clears
        /// it on every event, and a "Stow Wait" IDU status also sets it.
        /// </summary>
        public bool searchorstowinprogress = false;
        /// <summary>
        /// True only between OnAppearing and OnDisappearing. CheckForUpdateUI does nothing while it
        /// is false, so an update check timer that fires after the page is hidden has no effect.
        /// </summary>
        public bool checkUpdate = false; 
        public String imageset = "N/A";

        /// <summary>
        /// InitView sets this icon's visibility and source from hasWifi, and
        /// TravHomePageViewModel_OnSendNetworkStatus changes them afterwards.
        /// </summary>
        public Image wifiicon;
        /// <summary>
        /// The cloud image source never changes; only its visibility does, and it is visible only
        /// in the hasInternet state.
        /// </summary>
        public Image cloudicon;
        /// <summary>
        /// Set by any status event whose ErrorStatus is not "0" and whose three codes do not all
        /// match; cleared by every other status event. While it is true, IDU status updates are
        /// dropped.
        /// </summary>
        public bool errorRecieved = false;
        /// <summary>
        /// Reflects only the most recent known IDU status. The ODU status handler turns it into
        /// searchorstowinprogress when the ODU reports code "10611".
        /// </summary>
        public bool searchorstow = false;
        public bool stowed { get; set; }


        /// <summary>
        /// The base constructor receives TravWifiSetupBasePage._displayName and the SLMPro menu
        /// item name. The dictionaries are made empty here so the static fields hold a value;
        /// OnAppearing replaces and fills them.
        /// </summary>
        public TravHomePage(bool isAppSearching) : base(false, TravWifiSetupBasePage._displayName, false, MenuItems.SLMPro.ToString())
        {
            // Loads the XAML half of this partial class, which supplies titleLabel and
            // myScrollView for InitView to fill.
            InitializeComponent();
            iduSwitchCase = new Dictionary<string, string>();
            iduStatusSwitchCase = new Dictionary<string, string>();
            ButtonClicked = false;
            viewModel = new TravHomePageViewModel();
            isSearching = isAppSearching;
        }
        bool CheckStatusResponse()
        {
            if(idustatusRecieved)
            {
                if(odustatusRecieved)
                {

                }
            }

            return false;
        }

        /// <summary>
        /// Handles one IDU status code. A known code sets the text and color of display2Label and
        /// updates searchorstow, searchorstowinprogress, oduPoweredOff, stowed and the antenna
        /// image. An unknown code only writes "Unknown: " plus the code. For example, "4127" maps
        /// to "Not Stowed": the text turns red, searchorstow, oduPoweredOff and stowed are cleared,
        /// and Trav11 is shown.
        /// </summary>
        private void ViewModel_OnSendIDUStatusToView(string iduStatus)
        {
            System.Console.WriteLine("IDU Status recieved at View");
            // While an error is being shown, IDU status updates are ignored so they cannot
            // overwrite the error on display2Label.
            if (!errorRecieved)
            {
                if (iduStatusSwitchCase.ContainsKey(iduStatus))
                {
                    // commandSource is put in front of the looked-up text; it starts as an empty
                    // string.
                    display2Label.Text = commandSource + iduStatusSwitchCase[iduStatus];
                    // Both "4127" and "4130" map to "Not Stowed" and so turn the line red. Every
                    // other known text turns it black.
                    if(iduStatusSwitchCase[iduStatus].Equals("Not Stowed"))
                    {
                        display2Label.TextColor = Color.Red;
                    }
                    else
                    {
                            display2Label.TextColor = Color.Black;
                    }
                        // StartsWith("Stow") already covers Equals("Stow"), so any IDU text
                        // beginning with "Stow" (for example "Stow Power Down" or "Stow Issued")
                        // marks a search or stow.
                        if (iduStatusSwitchCase[iduStatus].Equals("Search") || iduStatusSwitchCase[iduStatus].Equals("Stow") || iduStatusSwitchCase[iduStatus].StartsWith("Stow"))
                    {
                        searchorstow = true;
                    }
                    else {
                        searchorstow = false;
                    }
                    // "Stow Wait" also sets searchorstowinprogress directly, without waiting for
                    // the ODU "10611" status that normally sets it.
                    if (iduStatusSwitchCase[iduStatus].Equals("Stow Wait"))
                    {
                        searchorstow = true;
                        // This stays true only until the next status event whose ODU code is not
                        // "10611", because ViewModel_OnSendStatusToView sets the flag on every
                        // event.
                        searchorstowinprogress = true;

                    }
                    // Only "4101" marks the ODU as powered off; any other known IDU code clears
                    // the flag, and the power, search, stow, Wi-Fi, settings and update buttons
                    // show a popup instead while it is set.
                    if (iduStatus.Equals("4101"))
                    {
                        oduPoweredOff = true;
                    }                
                    else {
                        oduPoweredOff = false;
                    }

                    // Only "4120" counts as stowed, even though "4118", "4119" and "4137" also
                    // read "Stow"; stowed is later passed to the update check page.
                    if (iduStatus.Equals("4120"))
                    {
                        stowed = true;
                        // imageset records which image is loaded so the source is reset only when
                        // the state changes, not on every status message. OnAppearing resets it to
                        // "N/A" so the first status after returning always loads an image.
                        if (!imageset.Equals("Trav1"))
                        {
                            imageset = "Trav1";
                            travlerImage.Source = ImageSource.FromResource("Dalvotra.images.Trav1.png", System.Reflection.Assembly.GetExecutingAssembly());
                        }

                    }
                    else
                    {
                        stowed = false;

                        // Trav1 is used only for the stowed state; every other known IDU status,
                        // including the other "Stow" codes, selects Trav11.
                        if (!imageset.Equals("Trav11"))
                        {
                            imageset = "Trav11";
                            travlerImage.Source = ImageSource.FromResource("Dalvotra.images.Trav11.png", System.Reflection.Assembly.GetExecutingAssembly());
                        }

                    }

                }

                else
                {
                    // For an unknown code, the color is not set, so a line that was red for "Not
                    // Stowed" stays red while it shows "Unknown: 4200".
                    display2Label.Text = "Unknown: " + iduStatus;
                }
            }

        }
        /// <summary>
        /// Writes azimuth, elevation and skew to display5Label, each rounded to two decimals. For
        /// example, AZ 180, EL 35.25 and SK -12.3 give "AZ: 180.00, EL: 35.25, SK: -12.30".
        /// </summary>
        private void ViewModel_OnSendAnglesToView(CurrentAngles angles)
        {
            System.Console.WriteLine("Angles recieved at View");
            // The "0.00" format already gives two decimals, so the padding below changes nothing
            // for normal numbers. With AZ = 5.5 the result is "5.50", and azDigits has two parts.
            String azStr = string.Format("{0:0.00}", angles.AZ);
            // The split uses '.', so in a culture that uses a comma as the decimal separator there
            // is one part and ".00" is appended, for example "5,50.00".
            String[] azDigits = azStr.Split('.');
            if (azDigits.Length.Equals(1))
            {
                azStr += ".00";
            }
            else if (azDigits.Length.Equals(2))
            {
                if (azDigits[1].Length.Equals(1))
                {
                    azStr += "0";
                }
            }

            // Elevation goes through the same format and padding steps as azimuth.
            String elStr = string.Format("{0:0.00}", angles.EL);
            String[] elDigits = elStr.Split('.');
            if (elDigits.Length.Equals(1))
            {
                elStr += ".00";
            }
            else if (elDigits.Length.Equals(2))
            {
                if (elDigits[1].Length.Equals(1))
                {
                    elStr += "0";
                }
            }

            // Skew also gets the two-decimal format.
            String skStr = string.Format("{0:0.00}", angles.SK);
            String[] skDigits = skStr.Split('.');
            if (skDigits.Length.Equals(1))
            {
                skStr += ".00";
            }
            else if (skDigits.Equals(2))
            {
                if (skDigits[1].Length.Equals(1))
                {
                    skStr += "0";
                }
            }


            // The whole line is replaced on each event, so it always shows the three angles from
            // the same update together.
            display5Label.Text = "AZ: " + azStr + ", EL: " + elStr +", SK: " + skStr;
            // The font size is set again on each update, 3 below App.fontSize, while the label was
            // created 4 below.
            display5Label.FontSize = App.fontSize - 3;

        }
        /// <summary>
        /// Handles the combined ODU, error and state status. It first works out
        /// searchorstowinprogress, then picks one of three displays: the ODU code alone when all
        /// three codes match, the error display when ErrorStatus is not "0", or the normal display
        /// with state and ODU text. Nothing in the method is awaited.
        /// </summary>
        private async void ViewModel_OnSendStatusToView(DisplayStatus status)
        {
            System.Console.WriteLine("Status recieved at View");
            // searchorstowinprogress is set only while the ODU reports "10611" and the last IDU
            // status marked a search or stow; every other ODU code clears it, which enables the
            // Settings and Update buttons again.
            if ((status.ODUStatus).Equals("10611"))
            {
                if (searchorstow)
                {
                    searchorstowinprogress = true;
                }
                else
                {
                    searchorstowinprogress = false;
                }
            }
            else
            {
                searchorstowinprogress = false;
            }

            // When ODUStatus, ErrorStatus and StateStatus are all the same code, the ODU code
            // alone is shown and the error lines are cleared; this branch is checked before
            // ErrorStatus != "0", so a matching nonzero code is not treated as an error.
            if (status.ODUStatus.Equals(status.ErrorStatus) && status.ODUStatus.Equals(status.StateStatus)) {
                // Lines 2 to 4 are cleared only when leaving the error display, so the support
                // text does not stay on screen after the error ends.
                if (errorRecieved)
                {
                    display2Label.Text = "";
                    display3Label.Text = "";
                    display4Label.Text = "";
                }
                errorRecieved = false;
                if (iduSwitchCase.ContainsKey(status.ODUStatus))
                {
                    display4Label.Text = iduSwitchCase[status.ODUStatus];
                }
                else
                {
                    display4Label.Text = "Unknown: " + status.ODUStatus;
                }
                // AltOne and AltTwo both being 0 means only the primary satellite is set, so line
                // 1 shows manual mode with that satellite; otherwise it shows multi-satellite
                // mode.
                if (satelliteConfig.AltOne.Equals(0) && satelliteConfig.AltTwo.Equals(0))
                {
                    display1Label.Text = TravAboutPage.ModelNumber + " - Manual " + satelliteConfig.Primary.ToString();
                }
                else
                {
                    display1Label.Text = TravAboutPage.ModelNumber + " - Multi-Sat";
                }

            }
            else if (status.ErrorStatus != "0")
            {
                errorRecieved = true;
                if (iduSwitchCase.ContainsKey(status.StateStatus))
                {
                    display1Label.Text = iduSwitchCase[status.StateStatus];
                }
                else
                {
                    display1Label.Text = "Unknown: " + status.StateStatus;
                }

                if (iduSwitchCase.ContainsKey(status.ErrorStatus))
                {
                    display2Label.Text = iduSwitchCase[status.ErrorStatus];

                }
                else
                {
                    display2Label.Text = "Unknown: " + status.ErrorStatus;

                }
                display3Label.Text = "Contact Support";
                display4Label.Text = "1-800-555-0100";
            }
            else
            {
                if (errorRecieved)
                {
                    display2Label.Text = "";
                    display3Label.Text = "";
                    display4Label.Text = "";
                }
                errorRecieved = false;
                if (iduSwitchCase.ContainsKey(status.StateStatus))
                {
                    if (status.StateStatus.Equals("10626"))
                    {
                        isStowing = true;
                    }
                    // A StateStatus of "10626" sets isStowing and "10627" clears it; any other
                    // code leaves isStowing as it was, so the flag keeps its last value through
                    // intermediate states.
                    if (status.StateStatus.Equals("10627"))
                    {
                        isStowing = false;
                    }
                    display3Label.Text = iduSwitchCase[status.StateStatus];
                }
                else
                {
                    display3Label.Text = "Unknown: " + status.StateStatus;
                }
                if (iduSwitchCase.ContainsKey(status.ODUStatus))
                {
                    display4Label.Text = iduSwitchCase[status.ODUStatus];
                }
                else
                {
                    display4Label.Text = "Unknown: " + status.ODUStatus;
                }
                if (satelliteConfig.AltOne.Equals(0) && satelliteConfig.AltTwo.Equals(0))
                {
                    display1Label.Text = TravAboutPage.ModelNumber + " - Manual " + satelliteConfig.Primary.ToString();
                }
                else
                {
                    display1Label.Text = TravAboutPage.ModelNumber + " - Multi-Sat";
                }
            }
        }
        /// <summary>
        /// The portrait lock and viewModel.Setup come before InitView, and the dictionaries are
        /// rebuilt after it, so they use the current satelliteConfig. satelliteConfig must be set
        /// before this page appears, since InitView and addItemsToSwitchCase read its members.
        /// </summary>
        protected override void OnAppearing()
        {
            imageset = "N/A";
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            base.OnAppearing();
            viewModel.Setup();
            InitView();
            // New dictionaries are made each time the page appears because addItemsToSwitchCase
            // uses Add, which throws on a duplicate key; the satellite text also follows the
            // current satelliteConfig.
            iduStatusSwitchCase = new Dictionary<string, string>();
            iduSwitchCase = new Dictionary<string, string>();
            addItemsToSwitchCase();

            // This is set after InitView has started the one-second update timer. The callback
            // reads the flag only when it fires a second later, so it sees true unless the page
            // has disappeared by then.
            checkUpdate = true;
            // Calling Ignore before Observe keeps a single disconnect subscription when the page
            // appears again.
            IgnoreDisconnects();
            ObserveDisconnects();
        }

        /// <summary>
        /// Disconnects are ignored and checkUpdate is cleared before the view model is torn down,
        /// so the update check does nothing while the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            IgnoreDisconnects();
            base.OnDisappearing();
            checkUpdate = false;
            viewModel.Teardown();
        }
        /// <summary>
        /// ButtonClicked blocks a second tap. It is not reset here because the page is being
        /// replaced: a GridPage is inserted below it and this page is popped.
        /// </summary>
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                //create a message class to pass to menu.
                UpdateMenuMessage message = new UpdateMenuMessage();
                message.message = "update";
                // The menu update message is posted to the main thread to run later, while the
                // page swap below happens at once.
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(message, "UpdateMenuMessage"); });
                // The GridPage is inserted under this page, so popping this page leaves the
                // GridPage on top.
                base.Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                // PopAsync is not awaited, so the menu is replaced before the pop has finished.
                base.Navigation.PopAsync();
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);

            }
        }

        /// <summary>
        /// This builds the whole layout each time the page appears, with sizes taken from the
        /// screen width in device-independent units; on a 360-unit-wide screen the header row is
        /// 180, the divider row 36 and each button row 108.
        /// </summary>
        void InitView()
        {
            // Dividing by PixelDensity turns pixels into device-independent units: 1080 pixels at
            // density 3 give 360.
            var screenWidth = App.ScreenWidth / App.PixelDensity;

            titleLabel.FontSize = App.fontSize - 2;
            // The title shows the static antennaProvider value from TravSettingsPage, at two sizes
            // below App.fontSize.
            titleLabel.Text = TravSettingsPage.antennaProvider;

          

            buttons = new List<ImageButton>();
            // buttonImageStrings is static and shared, so changing index 8 here affects every
            // later build of this page.
            if(updateAvailable)
            {
                buttonImageStrings[8] = "UpdateNeededButton.png";
            }
            else
            {
                buttonImageStrings[8] = "UpdateButton.png";

            }

            // Each button's ClassId is its index as text, which ButtonPressAsync parses back.
            // Button i therefore always shows buttonImageStrings[i] and runs case i.
            for (int i = 0; i < buttonImageStrings.Length; i++)
            {
                var newButton = new ImageButton {
                    Source = ImageSource.FromResource("Dalvotra.images." + buttonImageStrings[i], System.Reflection.Assembly.GetExecutingAssembly()),
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    ClassId = string.Format("{0}", i)
                };

                // A new lambda is attached to each newly made button, so a rebuild does not stack
                // handlers on a button that already exists.
                newButton.Clicked += (sender, e) =>
                {
                        // The task is not awaited, so an exception in ButtonPressAsync is not seen
                        // here.
                        ButtonPressAsync((ImageButton)sender);
                };


                buttons.Add(newButton);
            }


            // The outer grid has five rows: the header, the divider, then three button rows. Its
            // three equal star columns each hold one button, with 15 units of spacing between
            // cells.
            Grid receivedGrid = new Grid {
                Padding = new Thickness(5, 20),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(screenWidth * .5, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(screenWidth * .1, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(screenWidth * .3, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(screenWidth * .3, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(screenWidth * .3, GridUnitType.Absolute)}
                },
                ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },
                ColumnSpacing = 15,
                RowSpacing = 15,
            };
            // Children.Add(view, column, row) places the divider in column 0 of row 1, under the
            // header.
            receivedGrid.Children.Add(new BoxView()
            {
                HeightRequest = 3,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 1);
            // The divider just added spans all three columns of row 1.
            receivedGrid.Children[receivedGrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 3);

            Grid innerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowDefinitions =
                    {
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star)},
                    },
                ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(0.49, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(0.11, GridUnitType.Star) }
                            }

            };

            // The alert icon starts from the static updateAvailable flag. CheckForUpdateUI and the
            // update event change it later.
            alertImage = new Image
            {
                Aspect = Aspect.AspectFit,
                IsVisible = updateAvailable,
                Source = ImageSource.FromResource("Dalvotra.images.Alert.png", System.Reflection.Assembly.GetExecutingAssembly()),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            travlerImage = new Image
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            cloudicon = new Image
            {

                Aspect = Aspect.AspectFit,


                Source = ImageSource.FromResource("Dalvotra.images.CloudIcon.png", System.Reflection.Assembly.GetExecutingAssembly()),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The Wi-Fi icon has no source until the hasWifi check below picks one, or hides it.
            wifiicon = new Image
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The icons start from the static hasWifi, so the last known network state shows until
            // the view model sends a new one.
            if (hasWifi.Equals(wifiState.NoConnnection))
            {
                wifiicon.IsVisible = false;
                cloudicon.IsVisible = false;
            }
            else if (hasWifi.Equals(wifiState.isConnected))
            {
                wifiicon.Source = ImageSource.FromResource("Dalvotra.images.WifiSig0x.png", System.Reflection.Assembly.GetExecutingAssembly());
                wifiicon.IsVisible = true;
                cloudicon.IsVisible = false;
            }
            else
            {
                wifiicon.Source = ImageSource.FromResource("Dalvotra.images.WiFiSignal4.png", System.Reflection.Assembly.GetExecutingAssembly());
                wifiicon.IsVisible = true;
                cloudicon.IsVisible = true;

            }
            // The BT icon's visibility is fixed from isConnected when the view is built; no
            // handler in this page changes it afterwards.
            var btImageIcon = new Image
            {
                Aspect = Aspect.AspectFit,
                IsVisible = isConnected,
                Source = ImageSource.FromResource("Dalvotra.images.BT.png", System.Reflection.Assembly.GetExecutingAssembly()),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            var locationImageIcon = new Image
            {

                Aspect = Aspect.AspectFit,
                IsVisible = usingGPSAssistance,
                Source = ImageSource.FromResource("Dalvotra.images.Location.png", System.Reflection.Assembly.GetExecutingAssembly()),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            StackLayout wifigridLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0, 0, 5, 0)

            };
            // The icons stack from top to bottom as alert, Wi-Fi, BT and cloud. A hidden view
            // takes no space in a StackLayout, so the visible icons move up to close the gap.
            wifigridLayout.Children.Add(alertImage);
            wifigridLayout.Children.Add(wifiicon);
            wifigridLayout.Children.Add(btImageIcon);
            wifigridLayout.Children.Add(cloudicon);
            ModelLabel = new SizableFontLabel
            {
               
                    Text= "SK2SWM3",
                FontSizeFactor= 1.25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,

                HorizontalTextAlignment = TextAlignment.Center
            };


            // The labels are created two sizes below App.fontSize. The mode line is filled at once
            // so the top line is not blank before the first status event.
            display1Label = new Label
            {
                FontSize = App.fontSize - 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            if (satelliteConfig.AltOne.Equals(0) && satelliteConfig.AltTwo.Equals(0))
            {
                display1Label.Text = TravAboutPage.ModelNumber + " - Manual " + satelliteConfig.Primary.ToString();
            }
            else
            {
                display1Label.Text = TravAboutPage.ModelNumber + " - Multi-Sat";
            }
            display2Label = new Label
            {
                FontSize = App.fontSize - 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            };
            display3Label = new Label
            {
                FontSize = App.fontSize - 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,

            };

            display4Label = new Label
            {
                FontSize = App.fontSize - 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,

            };

            display5Label = new Label
            {
                FontSize = App.fontSize - 4,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,

            };

            // Five equal rows hold display1Label to display5Label in order, from top to bottom.
            Grid targetGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},

                    } };
            targetGrid.Children.Add(display1Label, 0, 0);
            targetGrid.Children.Add(display2Label, 0, 1);
            targetGrid.Children.Add(display3Label, 0, 2);
            targetGrid.Children.Add(display4Label, 0, 3);
            targetGrid.Children.Add(display5Label, 0, 4);

            innerGrid.Children.Add(targetGrid, 0, 0);

            // The status labels take the first two inner columns (0.4 + 0.49 of the width), and
            // the icon stack takes the last 0.11.
            innerGrid.Children[innerGrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 2);
            // The icon stack goes into the narrow third column, to the right of the status labels.
            innerGrid.Children.Add(wifigridLayout, 2, 0);

            receivedGrid.Children.Add(innerGrid, 0, 0);
            // The white header panel spans all three outer columns of row 0.
            receivedGrid.Children[receivedGrid.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, 3);



            // Buttons fill rows 2 to 4 from left to right, so button i sits in column i % 3 and
            // row 2 + i / 3. For example, button 5 (settings) lands in column 2, row 3.
            receivedGrid.Children.Add(buttons[0], 0, 2);
            receivedGrid.Children.Add(buttons[1], 1, 2);
            receivedGrid.Children.Add(buttons[2], 2, 2);
            receivedGrid.Children.Add(buttons[3], 0, 3);
            receivedGrid.Children.Add(buttons[4], 1, 3);
            receivedGrid.Children.Add(buttons[5], 2, 3);
            receivedGrid.Children.Add(buttons[6], 0, 4);
            receivedGrid.Children.Add(buttons[7], 1, 4);
            receivedGrid.Children.Add(buttons[8], 2, 4);

            // Replacing the scroll view's content drops the previous layout, so the label, icon
            // and button fields always point at the controls on screen.
            myScrollView.Content = receivedGrid;

            // These handlers are added again each time the page appears, and this code never
            // removes them.
            viewModel.OnSendStatusToView += ViewModel_OnSendStatusToView;
            viewModel.OnSendAnglesToView += ViewModel_OnSendAnglesToView;
            viewModel.OnSendIDUStatusToView += ViewModel_OnSendIDUStatusToView;
            
            // The network handler is added the same way as the others, and it uses wifiicon and
            // cloudicon created above.
            viewModel.OnSendNetworkStatus += TravHomePageViewModel_OnSendNetworkStatus;
            // CheckForUpdateUI returns false, so this timer fires once, one second after the view
            // is built.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), CheckForUpdateUI);

        }

        /// <summary>
        /// Connected means internet is reachable and both the Wi-Fi and cloud icons show. Any other
        /// state with an SSID shows the no-internet Wi-Fi icon. A null SSID hides both icons.
        /// </summary>
        private void TravHomePageViewModel_OnSendNetworkStatus(Models.Dalvotra.Device.Traveler.Traveler.NetworkState state, String ssid)
        {
            if (state.Equals(Models.Dalvotra.Device.Traveler.Traveler.NetworkState.Connected))
            {
                System.Console.WriteLine("Get Network State: " + state);
                hasWifi = wifiState.hasInternet;
                connectedWifiSSID = ssid; 
               wifiicon.Source = ImageSource.FromResource("Dalvotra.images.WiFiSignal4.png", System.Reflection.Assembly.GetExecutingAssembly());
                wifiicon.IsVisible = true;
                cloudicon.IsVisible = true;

            }
            else
            {
                // A state other than Connected with a null SSID counts as no Wi-Fi at all.
                // connectedWifiSSID then keeps its previous value rather than being cleared.
                if (ssid != null)
                {
                    System.Console.WriteLine("Get Network State: " + state);
                    hasWifi = wifiState.isConnected;
                    connectedWifiSSID = ssid;
                    wifiicon.Source = ImageSource.FromResource("Dalvotra.images.WifiSig0x.png", System.Reflection.Assembly.GetExecutingAssembly());
                    wifiicon.IsVisible = true;
                    cloudicon.IsVisible = false;
                }
                else
                {
                    System.Console.WriteLine("Get Network State: " + state);
                    hasWifi = wifiState.NoConnnection;
                    wifiicon.IsVisible = false;
                    cloudicon.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// The firmware checks run only while the page is shown. The return value of false makes
        /// this a one-shot timer callback.
        /// </summary>
        public bool CheckForUpdateUI()
        {
            if (checkUpdate)
            {


                // Both firmware checks run and are stored before they are combined, so the ODU
                // check runs even when the IDU check is already true.
                bool iduUpdate = viewModel.traveler.isFirmwareUpdateAvailable();
                bool oduUpdate = viewModel.traveler.isODUFirmwareUpdateAvailable();

                if (iduUpdate || oduUpdate)
                {
                    // The image is set directly on the button rather than through
                    // buttonImageStrings. The array keeps its old name until the next InitView
                    // picks one from updateAvailable.
                    buttons[8].Source = ImageSource.FromResource("Dalvotra.images.UpdateNeededButton.png", System.Reflection.Assembly.GetExecutingAssembly());
                    alertImage.IsVisible = true;
                    updateAvailable = true;
                }
                else
                {
                    buttons[8].Source = ImageSource.FromResource("Dalvotra.images.UpdateButton.png", System.Reflection.Assembly.GetExecutingAssembly());

                    alertImage.IsVisible = false;
                    updateAvailable = false;
                }
                // This subscribes again on every check; the subscription is made even when no
                // update is found.
                viewModel.OnSendIDUUpdate += ViewModel_OnSendIDUUpdate;
            }
            return false;
        }

        /// <summary>
        /// The parameter hides the static updateAvailable field, so these assignments change only
        /// the local copy, and the static field keeps the value set in CheckForUpdateUI.
        /// </summary>
        private void ViewModel_OnSendIDUUpdate(bool updateAvailable)
        {
            if (updateAvailable == true)
            {
                // The image is reloaded only when the alert's visibility actually changes, so
                // repeated reports of the same state do nothing.
                if (!alertImage.IsVisible)
                {
                    buttons[8].Source = ImageSource.FromResource("Dalvotra.images.UpdateNeededButton.png", System.Reflection.Assembly.GetExecutingAssembly());
                    alertImage.IsVisible = true ;
                    updateAvailable = false;
                }
            }
            else
            {
                if (alertImage.IsVisible)
                {
                    buttons[8].Source = ImageSource.FromResource("Dalvotra.images.UpdateButton.png", System.Reflection.Assembly.GetExecutingAssembly());

                    alertImage.IsVisible = false;
                    updateAvailable = false;
                }
            }
        }

        /// <summary>
        /// Runs on a one-second timer after each button press, clearing the tap guard; returning
        /// false stops the timer after one run.
        /// </summary>
        public bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
        /// <summary>
        /// Runs once, 15 seconds after Disconnect is requested. If deviceDisconnected is still
        /// false by then, any open popups are closed and an error popup is shown. The calls are not
        /// awaited, so the catch only sees exceptions thrown before they return.
        /// </summary>
        public bool checkDisconnectionStatus()
        {
            if (!deviceDisconnected)
            {
                try
                {
                    // PopAllAsync closes the "Disconnecting..." popup pushed by ButtonPressAsync,
                    // together with any others, before the error popup is pushed.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                    var popup = new PopupPage(true);
                    popup.setLabelText("There was an issue disconnecting from the unit. You may need to close the app and restart the unit.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    return false;
                }
                catch
                {
                    System.Console.WriteLine("");
                    var popup = new PopupPage(true);
                    popup.setLabelText("There was an issue disconnecting from the unit. You may need to close the app and restart the unit.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// ButtonClicked lets one press through at a time; the one-second timer at the end releases
        /// it, after the switch has run.
        /// </summary>
        public async Task ButtonPressAsync(ImageButton button)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                UIHelper.ButtonClick(button);
                System.Console.WriteLine("Button Pressed with Index: " + button.ClassId);
                Page fullClassPage = new Page();
                // The index comes from ClassId, set to the button's position in
                // buttonImageStrings: 0 power, 1 search, 2 stow, 3 disconnect, 4 Wi-Fi, 5
                // settings, 6 support, 7 about, 8 update.
                switch (Int32.Parse(button.ClassId))
                {
                    // Power button. The power-off popup is given this page; while the ODU is off,
                    // the power-off warning is shown instead.
                    case 0:
                        if (!oduPoweredOff)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new TravPowerOffPopup(this, true), true);
                        }
                        else
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        break;
                    case 1:
                        if (!oduPoweredOff)
                        {
                            // Search button. The search popup is given this page and is blocked
                            // only by the ODU being powered off, not by a command in progress.
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new TravSearchPopup(this), true);
                        }
                        else
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        break;
                    case 2:
                        if (!oduPoweredOff)
                        {
                            // Stow button. Like search, it is blocked only by the ODU being
                            // powered off.
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new TravStowPopup(this, false), true);
                        }
                        else
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }

                        break;
                    case 3:
                        //Disconnect
                        PopupPage disconnectingPopup = new PopupPage(false);
                        disconnectingPopup.setLabelText("Disconnecting...", true);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(disconnectingPopup, true);
                        // The flag is cleared before Disconnect so checkDisconnectionStatus can
                        // tell whether a disconnect event arrived within 15 seconds.
                        deviceDisconnected = false;

                        viewModel.Disconnect();
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15), checkDisconnectionStatus);

                        break;

                    // Wi-Fi setup is blocked only by the ODU being powered off, not by a search or
                    // stow in progress.
                    case 4:
                        //Setup WiFi
                        if (!oduPoweredOff)
                        {
                            fullClassPage = new TravWifiSetupOverviewPage(false);
                            await Navigation.PushAsync(fullClassPage);
                        }
                        else
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        break;

                    // The power-off case is checked first, so when both flags are set the
                    // power-off message is the one shown.
                    case 5:
                        //Settings
                        if (!oduPoweredOff && !searchorstowinprogress)
                        {
                            fullClassPage = new TravSettingsPage();
                            await Navigation.PushAsync(fullClassPage);
                        }
                        else if (oduPoweredOff)
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        else if (searchorstowinprogress)
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("A command is in progress. Please wait until the command is completed before performing this action.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        break;
                    // Support and About are never blocked by the ODU flags. Support is opened with
                    // a new, empty ConnectInformation.
                    case 6:
                        //Support
                        fullClassPage = new Support(false, false, new ConnectInformation(), true);
                        await Navigation.PushAsync(fullClassPage);
                        break;
                    case 7:
                        //About
                        fullClassPage = new TravAboutPage();
                        await Navigation.PushAsync(fullClassPage);
                        break;
                    case 8:
                        //Update
                        if (!oduPoweredOff && !searchorstowinprogress)
                        {
                            // stowed is passed as it stands at tap time, which is the result of
                            // the last known IDU status.
                            fullClassPage = new TravUpdateCheckPage(stowed);
                        await Navigation.PushAsync(fullClassPage);
                        }

                        else if (oduPoweredOff)
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("The ODU is powered off. Please restore power to the ODU by holding the power button down on the front panel of the IDU.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        else if (searchorstowinprogress)
                        {
                            var popup = new PopupPage(true);
                            popup.setLabelText("A command is in progress. Please wait until the command is completed before performing this action.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        break;

                }
                // The timer starts only after the awaited push has finished. If pushing a page
                // takes 0.3 seconds, taps are ignored for about 1.3 seconds after the press.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }

        }
        /// <summary>
        /// Fills the code-to-text tables. iduSwitchCase holds ODU, state and error codes;
        /// iduStatusSwitchCase holds IDU status codes. Add throws on a duplicate key, so each code
        /// must appear only once and the dictionaries must be empty when this runs.
        /// </summary>
        public void addItemsToSwitchCase()
        {
            // The table is not in numeric order. Search the whole method for a code before adding
            // it, because Add throws on a duplicate key.
            iduSwitchCase.Add("10950", "EL Position Sensor Warning");
            iduSwitchCase.Add("10951", "AZ Position Sensor Warning");
            iduSwitchCase.Add("10952", "AZ-EL Position Sensor Warning");
            iduSwitchCase.Add("20010", "Power off in progress");
            iduSwitchCase.Add("20011", "Power off Acc Voltage");
            iduSwitchCase.Add("20012", "Power off Ground Detect");
            iduSwitchCase.Add("10625", "Searching");
            iduSwitchCase.Add("10622", "Raising");
            // "10626" and "10627" also set and clear isStowing in ViewModel_OnSendStatusToView
            // when they arrive as the state code.
            iduSwitchCase.Add("10626", "Stowing");
            iduSwitchCase.Add("10631", "Ready");
            iduSwitchCase.Add("10627", "Stowed");
            // "0" maps to an empty string, so a zero ODU or state code blanks its line instead of
            // showing "Unknown: 0".
            iduSwitchCase.Add("0", "");
            // Keys are compared as exact strings, so a reported "05" would not match "5" and would
            // show as unknown.
            iduSwitchCase.Add("31", "General Hardware Failure");
            iduSwitchCase.Add("5", "Access Denied");
            iduSwitchCase.Add("50", "Not Supported");
            iduSwitchCase.Add("8", "Not Enough Memory");
            iduSwitchCase.Add("22", "Invalid Command");
            iduSwitchCase.Add("6", "Invalid Handle");
            iduSwitchCase.Add("87", "Invalid Parameter");
            iduSwitchCase.Add("13", "Invalid Data");
            iduSwitchCase.Add("24", "Invalid Length");
            iduSwitchCase.Add("1413", "Invalid Index");
            iduSwitchCase.Add("487", "Invalid Address");
            iduSwitchCase.Add("1460", "Timeout");
            iduSwitchCase.Add("21", "Not Ready");
            iduSwitchCase.Add("23", "CRC");
            iduSwitchCase.Add("1168", "Not Found");
            iduSwitchCase.Add("10603", "DC Motor Not Found");
            iduSwitchCase.Add("85", "Already Assigned");
            iduSwitchCase.Add("111", "Buffer Overflow");
            iduSwitchCase.Add("2", "File Not Found");
            iduSwitchCase.Add("1011", "Can't Open");
            iduSwitchCase.Add("1012", "Can't Read");
            iduSwitchCase.Add("1013", "Can't Write");
            iduSwitchCase.Add("1223", "Cancelled");
            iduSwitchCase.Add("1247", "Already Initialized");
            iduSwitchCase.Add("10505", "Invalid Position");
            iduSwitchCase.Add("10506", "Invalid Signature");
            iduSwitchCase.Add("10507", "Invalid Version");
            iduSwitchCase.Add("10509", "Invalid Response");
            iduSwitchCase.Add("10510", "Idle");
            iduSwitchCase.Add("10511", "Uninitialized");
            iduSwitchCase.Add("10513", "Not Implemented");
            iduSwitchCase.Add("10512", "In Progress");
            iduSwitchCase.Add("232", "No Data");
            iduSwitchCase.Add("10514", "SLK Timeout");
            iduSwitchCase.Add("10523", "SLK Debug Halt");
            iduSwitchCase.Add("10515", "DC SPI Timeout");
            iduSwitchCase.Add("10516", "GPS Satellite Not Acquired");
            iduSwitchCase.Add("10517", "GPS Not Found");
            iduSwitchCase.Add("10518", "VAB Not Found");
            iduSwitchCase.Add("10519", "Not Calibrated");
            iduSwitchCase.Add("10520", "Memory Corrupt");
            iduSwitchCase.Add("10521", "DVB Decoder Fail");
            iduSwitchCase.Add("10522", "EXP Board Not Found");
            iduSwitchCase.Add("10600", "Motor Ok");
            iduSwitchCase.Add("10601", "Motor Overcurrent");
            iduSwitchCase.Add("10602", "Motor Stalled");
            iduSwitchCase.Add("10628", "AZ Motor Stalled");
            iduSwitchCase.Add("10629", "EL Motor Stalled");
            iduSwitchCase.Add("10630", "SK Motor Stalled");
            iduSwitchCase.Add("10634", "AZ Motor Aborted");
            iduSwitchCase.Add("10635", "EL Motor Aborted");
            iduSwitchCase.Add("10636", "SK Motor Aborted");
            iduSwitchCase.Add("10637", "AZ Motor Rejected");
            iduSwitchCase.Add("10638", "EL Motor Rejected");
            iduSwitchCase.Add("10639", "SK Motor Rejected");
            iduSwitchCase.Add("10604", "Motor Not Calibrated");
            // "10611" is also the ODU code that the status handler tests to set
            // searchorstowinprogress.
            iduSwitchCase.Add("10611", "Command In Progress");
            iduSwitchCase.Add("10612", "Command Aborting");
            iduSwitchCase.Add("10613", "Command Aborted");
            iduSwitchCase.Add("10614", "Command Complete");
            iduSwitchCase.Add("10610", "Command Idle");
            iduSwitchCase.Add("10615", "Command Rejected");
            iduSwitchCase.Add("10616", "Command Timeout");
            iduSwitchCase.Add("10617", "Command Failed");
            iduSwitchCase.Add("10618", "Command Pending");
            iduSwitchCase.Add("10620", "Homing");
            iduSwitchCase.Add("10621", "Homed");
            iduSwitchCase.Add("10623", "Peaking");
            iduSwitchCase.Add("10624", "Peaked");
            iduSwitchCase.Add("10524", "Limit Switch Not Found");
            iduSwitchCase.Add("10540", "DiSEqC Rx Timeout");
            iduSwitchCase.Add("10541", "DiSEq TX Command Unsupported");
            iduSwitchCase.Add("10542", "DiSEqC TX Parity Error");
            iduSwitchCase.Add("10543", "DiSEq TX Command Unrecognized");
            iduSwitchCase.Add("10544", "DiSEqC RX Data Error");
            iduSwitchCase.Add("10545", "DiSEq RX Mode Error");
            iduSwitchCase.Add("10546", "DiSEq RX Read Mode Error");
            iduSwitchCase.Add("10547", "DiSEq RX Timeout Error");
            iduSwitchCase.Add("20001", "Connecting to ODU");
            iduSwitchCase.Add("20015", "Unsupported ODU Software");
            iduSwitchCase.Add("20016", "Unsupported ODU Hardware");
            iduSwitchCase.Add("20002", "No Antenna Communication");
            iduSwitchCase.Add("20003", "Antenna Connect Failed");
            iduSwitchCase.Add("20000", "ODU Not Connected");
            iduSwitchCase.Add("10632", "Peaking Skew");
            iduSwitchCase.Add("10641", "Home Skew");
            iduSwitchCase.Add("10640", "Home Azimuth");
            iduSwitchCase.Add("10642", "Home AZ/SK");
            iduSwitchCase.Add("10643", "Home EL");
            iduSwitchCase.Add("10650", "Identify Sat");
            iduSwitchCase.Add("10651", "Sat ID: 61W");
            iduSwitchCase.Add("10652", "Sat ID: 72W");
            iduSwitchCase.Add("10660", "Sat ID: Unknown");
            iduSwitchCase.Add("10670", "Invalid Antenna");
            // The satellite entries capture satelliteConfig at the time this runs, so a later
            // change to the configuration shows only after the page appears again.
            iduSwitchCase.Add("10633", "Searching " + satelliteConfig.Primary);
            iduSwitchCase.Add("10659", "Sat ID: 148W");
            iduSwitchCase.Add("10658", "Sat ID: 129W");
            iduSwitchCase.Add("10657", "Sat ID: 119W");
            iduSwitchCase.Add("10656", "Sat ID: 110W");
            iduSwitchCase.Add("10655", "Sat ID: 101W");
            iduSwitchCase.Add("10654", "Sat ID: 91W");
            iduSwitchCase.Add("10653", "Sat ID: 82W");
            iduSwitchCase.Add("10663", "Sat ID: 77W");
            iduSwitchCase.Add("10661", "Sat ID: 107W");
            iduSwitchCase.Add("10662", "Sat ID: 111W");
            iduSwitchCase.Add("10665", "Acquiring GPS");
            iduSwitchCase.Add("10666", "GPS Failure");
            // In the codes from 10676 to 10689, a "*" marks some of the listed satellites; which
            // ones are starred depends on the code.
            iduSwitchCase.Add("10680", "*" + satelliteConfig.Primary + ", *" + satelliteConfig.AltOne + ", *" + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10681", satelliteConfig.Primary + ", " + satelliteConfig.AltOne + ", " + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10682", "*" + satelliteConfig.Primary + ", " + satelliteConfig.AltOne + ", " + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10683", "*" + satelliteConfig.Primary + ", *" + satelliteConfig.AltOne + ", " + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10684", "*" + satelliteConfig.Primary + ", " + satelliteConfig.AltOne + ", *" + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10685", satelliteConfig.Primary + ", *" + satelliteConfig.AltOne + ", *" + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10686", satelliteConfig.Primary + ", *" + satelliteConfig.AltOne + ", " + satelliteConfig.AltTwo);
            iduSwitchCase.Add("10687", satelliteConfig.Primary + ", " + satelliteConfig.AltOne + ", *" + satelliteConfig.AltTwo);
            // "10688" and "10689" show only the primary satellite, with or without the star.
            iduSwitchCase.Add("10688", "Manual: *" + satelliteConfig.Primary);
            iduSwitchCase.Add("10689", "Manual: " + satelliteConfig.Primary);
            // The codes from "10676" to "10679" list two satellites and leave AltTwo out. If
            // Primary prints as "101" and AltOne as "119", then "10678" reads "*101, 119".
            iduSwitchCase.Add("10676", "*" + satelliteConfig.Primary + ", *" + satelliteConfig.AltOne);
            iduSwitchCase.Add("10677", satelliteConfig.Primary + ", " + satelliteConfig.AltOne);
            iduSwitchCase.Add("10678", "*" + satelliteConfig.Primary + ", " + satelliteConfig.AltOne);
            iduSwitchCase.Add("10679", satelliteConfig.Primary + ", *" + satelliteConfig.AltOne);
            iduSwitchCase.Add("20013", "Stow Failure. Antenna Not Stowed");
            iduSwitchCase.Add("20014", "Stow Failure. Stow Unknown");
            iduSwitchCase.Add("10608", "DC Motor Runaway");
            iduSwitchCase.Add("10609", "DC Motor Run Reverse");
            iduSwitchCase.Add("10644", "EL Motor Home Failure");
            iduSwitchCase.Add("10671", "NO LNB Voltage");
            iduSwitchCase.Add("10690", "AZ Motor Runaway");
            iduSwitchCase.Add("10691", "EL Motor Runaway");
            iduSwitchCase.Add("10692", "SK Motor Runaway");
            iduSwitchCase.Add("10693", "AZ Motor Run Reverse");
            iduSwitchCase.Add("10694", "EL Motor Run Reverse");
            iduSwitchCase.Add("10695", "SK Motor Run Reverse");
            iduSwitchCase.Add("10960", "Motor Movement");
            // iduStatusSwitchCase starts here. Its keys run from "4096" to "4158" with none
            // skipped, 63 entries in all.
            iduStatusSwitchCase.Add("4096", "ODU Power Up");
            iduStatusSwitchCase.Add("4097", "ODU Booting");
            iduStatusSwitchCase.Add("4098", "ODU Connect");
            iduStatusSwitchCase.Add("4099", "Connecting");
            iduStatusSwitchCase.Add("4100", "Get Antenna");
            // "4101" is the only key that the IDU handler tests by code to set oduPoweredOff, so
            // it must keep this number.
            iduStatusSwitchCase.Add("4101", "ODU User Powered Off");
            iduStatusSwitchCase.Add("4102", "ODU User Powered On");
            iduStatusSwitchCase.Add("4103", "<--ODU Powered Off");
            iduStatusSwitchCase.Add("4104", "ODU Power Down");
            iduStatusSwitchCase.Add("4105", "<ODU Power Down>");
            iduStatusSwitchCase.Add("4106", "Get Antenna Type");
            // Several codes share one text. The IDU handler matches on the text "Search", so
            // "4107" to "4109" all mark a search.
            iduStatusSwitchCase.Add("4107", "Search");
            iduStatusSwitchCase.Add("4108", "Search");
            iduStatusSwitchCase.Add("4109", "Search");
            // Single-space texts show a line that looks blank but still count as known codes, so
            // the flags are updated and Trav11 is shown.
            iduStatusSwitchCase.Add("4110", " ");
            iduStatusSwitchCase.Add("4111", " ");
            iduStatusSwitchCase.Add("4112", " ");
            iduStatusSwitchCase.Add("4113", "Stow Power Down");
            // "4114" and "4116" both read "Stow Wait", so both set searchorstowinprogress directly
            // in the IDU handler.
            iduStatusSwitchCase.Add("4114", "Stow Wait");
            iduStatusSwitchCase.Add("4115", "Stow Power Up");
            iduStatusSwitchCase.Add("4116", "Stow Wait");
            iduStatusSwitchCase.Add("4117", "Stow Issued");
            iduStatusSwitchCase.Add("4118", "Stow");
            iduStatusSwitchCase.Add("4119", "Stow");
            iduStatusSwitchCase.Add("4120", "Stow");
            iduStatusSwitchCase.Add("4121", "Raise Antenna");
            iduStatusSwitchCase.Add("4122", "<Raise Antenna>");
            iduStatusSwitchCase.Add("4123", "Antenna Raised");
            iduStatusSwitchCase.Add("4124", "No ODU Found");
            iduStatusSwitchCase.Add("4125", "No ODU Comms");
            iduStatusSwitchCase.Add("4126", "System Needs Configured");
            iduStatusSwitchCase.Add("4127", "Not Stowed");
            iduStatusSwitchCase.Add("4128", "Check Stow");
            iduStatusSwitchCase.Add("4129", "<Check Stow>");
            iduStatusSwitchCase.Add("4130", "Not Stowed");
            iduStatusSwitchCase.Add("4131", "Press 'Search'");
            iduStatusSwitchCase.Add("4132", "Not Raised");
            iduStatusSwitchCase.Add("4133", "Command Aborted");
            iduStatusSwitchCase.Add("4134", "Command Rejected");
            iduStatusSwitchCase.Add("4135", "Command Timeout");
            iduStatusSwitchCase.Add("4136", "Search Complete");
            iduStatusSwitchCase.Add("4137", "Stow");
            iduStatusSwitchCase.Add("4138", "Stow State ?");
            iduStatusSwitchCase.Add("4139", " ");
            iduStatusSwitchCase.Add("4140", "Home EL");
            iduStatusSwitchCase.Add("4141", "Home EL Wait");
            iduStatusSwitchCase.Add("4142", "EL Homed");
            iduStatusSwitchCase.Add("4143", "EL Not Homed");
            iduStatusSwitchCase.Add("4144", "Lower Antenna");
            iduStatusSwitchCase.Add("4145", "<Lower Antenna>");
            iduStatusSwitchCase.Add("4146", "Antenna Lowered");
            iduStatusSwitchCase.Add("4147", "Antenna Not Lowered");
            iduStatusSwitchCase.Add("4148", "ODU Download");
            iduStatusSwitchCase.Add("4149", "ODU Check Download");
            iduStatusSwitchCase.Add("4150", "MFG Test Mode");
            iduStatusSwitchCase.Add("4151", "Factory Reset");
            iduStatusSwitchCase.Add("4152", "Hold Power");
            iduStatusSwitchCase.Add("4153", "Aborted");
            iduStatusSwitchCase.Add("4154", "-");
            iduStatusSwitchCase.Add("4155", "IDU Download");
            iduStatusSwitchCase.Add("4156", "Hold Search");
            iduStatusSwitchCase.Add("4157", "Hold Stow");
            iduStatusSwitchCase.Add("4158", "Power Mode Menu Entered");

        }
        /// <summary>
        /// Back works like the menu tap: the page is replaced with a GridPage, the menu is rebuilt,
        /// and true is returned so the system does not navigate back as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                //create a message class to pass to menu.
                UpdateMenuMessage message = new UpdateMenuMessage();
                message.message = "update";
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send(message, "UpdateMenuMessage"); });
                base.Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                base.Navigation.PopAsync();
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                return true;
            }
            else
            {
                // A second back press while the page swap is under way is absorbed here instead of
                // being passed on to the system.
                return true;
            }
        }
    }
}
