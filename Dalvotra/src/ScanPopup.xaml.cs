/*
 * Shows a popup that asks a remote device to scan for WiFi networks, lists the results in a
 * picker, sends a connect command for the chosen or a hidden network, and then polls the device
 * until it reports a connection or gives up. The constructor builds every control in code, wires
 * the handlers and starts a one-shot 300 ms timer that runs YesButton_SelectedItem1. That handler
 * sends the scan and saved-network commands and fills the dictionary that maps picker labels back
 * to SSIDs. The two picker handlers set wifiChosen, HiddenNetwork, encryption and commandEncry,
 * which Submit_SelectedItem1 reads to validate input and build the connect command. Commands go
 * through ISendCommand and status checks through IConnectInformation from the DependencyService,
 * run on worker threads with Task.Run, while the shared ButtonClicked flag drops repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Dalvotra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Read by OnBackButtonPressed. The constructor sets it to true, so the hardware back
        /// button is swallowed unless something sets it to false later.
        /// </summary>
        public bool preventBackButton { set; get; }
        /// <summary>
        /// Holds the real SSID of the picked scan entry, not the picker label. It stays "N/A" until
        /// a listed network is picked, and the non-hidden submit path treats "N/A" as "nothing
        /// chosen".
        /// </summary>
        public string wifiChosen { set; get; }
        public string imagePath { set; get; }
        /// <summary>
        /// Keeps the last successful scan response so the picker and submit handlers can look up a
        /// network's encrypt value by SSID.
        /// </summary>
        public ResponseObject scanListReponse { set; get; }
        /// <summary>
        /// Its hotspots array is filled only when the saved-networks command succeeds and returns a
        /// non-null array. It is used to prefill the password box.
        /// </summary>
        public ResponseObject savedNetworks { set; get; }
        /// <summary>
        /// Set to false before polling and to true once the device reports a usable status.
        /// CancelButton_Clicked also sets it to true when the popup is closed.
        /// </summary>
        public bool ConnectionSucessful { set; get; }
        public string network { set; get; }
        /// <summary>
        /// For a listed network this holds the scan's encrypt value, for example "OPEN". For a
        /// hidden network it holds the picker label text instead, such as "Open" or "WPA2-PSK
        /// (AES)".
        /// </summary>
        public string encryption { set; get; }
        /// <summary>
        /// The encryption keyword sent in the connect command for a hidden network. It is mapped
        /// from the encryption picker label and is null when "N/A" is picked.
        /// </summary>
        public string commandEncry { set; get; }
        /// <summary>
        /// True only after the encryption picker has a real security type. The hidden-network
        /// submit path refuses to send while it is false.
        /// </summary>
        public bool encryption_set { set; get; }
        public bool ValidCommand { set; get; }
        /// <summary>
        /// Guard shared by the click handlers. While it is true, CancelButton_Clicked,
        /// CaptiveButton_Clicked and Submit_SelectedItem1 ignore clicks.
        /// </summary>
        public bool ButtonClicked { set; get; }
        /// <summary>
        /// Set by WifiSourcePicker_SelectedIndexChanged when "Enter Hidden Network" is picked. It
        /// makes Submit_SelectedItem1 take its SSID from ssidEntry instead of wifiChosen.
        /// </summary>
        public bool HiddenNetwork { set; get; }

        /// <summary>
        /// Starts as the constructor argument and is replaced by a fresh device query when the scan
        /// runs. Its policy and internet_status decide how picker labels are built.
        /// </summary>
        private ConnectInformation connectInformation;
        private string hostIP;
        private string password;
        /// <summary>
        /// Rebuilt before every command with a new resourceid, so flags set on an earlier command,
        /// such as ScanWifi, are not sent again.
        /// </summary>
        private CommandObject commandObject;
        /// <summary>
        /// Random id from 0 to 998 inclusive, because Random.Next excludes its upper bound. It is
        /// regenerated for each new command.
        /// </summary>
        private string resourceValue;
        private Random rand1;
        /// <summary>
        /// Maps each picker label, such as "72%  Home  🔒", back to the bare SSID "Home". It is only
        /// ever added to and never cleared.
        /// </summary>
        private Dictionary<string, string> dictionary;
        private Picker WifiSourcePicker;
        private Label ScanningLabel;
        private ActivityIndicator ScanningIndicator;
        private Entry ssidEntry;
        private Entry passwordEntry;
        private Picker EncryptionPicker;
        private Grid buttongrid2;
        private Label ErrorLabel;
        private Button ContinueButton;
        private Label WaitingLabel;
        private ActivityIndicator activityIndicator;
        private Label ConnectionWarningLabel;
        private Button CancelButton;
        private Label SuccessLabel;
        private Button CaptiveButton;

        public ScanPopup(ConnectInformation connectInformation)
        {
            // Stored before the try so the ConnectionWarningLabel built below can read
            // current_connection.
            this.connectInformation = connectInformation;
            try 
            {
                InitializeComponent();
                // The prefix of embedded resource names for images, which is why it ends with a
                // dot.
                this.imagePath = "Dalvotra.images.";
                this.preventBackButton = true;
                this.wifiChosen = "N/A";
                this.ButtonClicked = false;
                // Empty response objects, so later handlers have something to read before the scan
                // completes.
                this.scanListReponse = new ResponseObject();
                this.savedNetworks = new ResponseObject();
                this.encryption_set = false;
                this.HiddenNetwork = false;
                this.dictionary = new Dictionary<string, string>();

                //Label_1
                new Label
                {
                    Text = "Would you like to scan for Wifi?",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center, 
                };

                //Button 1
                var cancelB = new Button
                {
                    Text = "Yes",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // The button labelled "Accept" is the one wired to Submit_SelectedItem1 further
                // down. It sits in buttongrid2, which is shown only after a successful scan.
                var continueB = new Button
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // CancelButton, close and ContinueButton all share CancelButton_Clicked, so each
                // of them just closes the popup.
                this.CancelButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true,
                };
                // Subscribed right after creation, while continueB and cancelB are wired near the
                // end of the constructor.
                this.CancelButton.Clicked += CancelButton_Clicked;

                //Close 
                Button close = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true,
                };
                close.Clicked += CancelButton_Clicked;


                // Added to the stack after an error or a finished connect attempt. Because it
                // shares CancelButton_Clicked, "Continue" closes the popup rather than retrying.
                this.ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                };
                this.ContinueButton.Clicked += CancelButton_Clicked;

                // Hidden until a connect attempt ends in a "Limited" or "Captive" status, when the
                // user may need a browser login.
                this.CaptiveButton = new Button
                {
                    Text = "Login to WiFi",
                    TextColor = Color.White,
                    IsVisible = false,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // Shown only for a hidden network. Submit requires its text to be 1 to 32
                // characters long.
                this.ssidEntry = new Entry
                {
                    Placeholder = "Enter network name",
                    IsPassword = false,
                    FontSize = App.fontSize,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    IsVisible = false,
                    IsSpellCheckEnabled = false,
                    IsTextPredictionEnabled = false,
                    BackgroundColor = Color.White,
                };

                // IsPassword is false, so the typed or prefilled key is shown in plain text.
                this.passwordEntry = new Entry
                {
                    Placeholder = "Enter network password",
                    IsPassword = false,
                    FontSize = App.fontSize,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    IsVisible = false,
                    IsSpellCheckEnabled = false,
                    IsTextPredictionEnabled = false,
                    BackgroundColor = Color.White,
                };

                this.WifiSourcePicker = new Picker
                {
                    Title = "Select WiFi Network",
                    FontSize = App.fontSize,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // Only visible for a hidden network, because listed networks take their security
                // type from the scan result.
                this.EncryptionPicker = new Picker
                {
                    Title = "Select Security Type",
                    FontSize = App.fontSize,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = false,
                };

                // These labels are matched exactly, as strings, in
                // EncryptionPicker_SelectedIndexChanged. Renaming any of them means changing that
                // handler too.
                this.EncryptionPicker.Items.Add("N/A");
                this.EncryptionPicker.Items.Add("Open");
                this.EncryptionPicker.Items.Add("WPA-PSK (TKIP)");
                this.EncryptionPicker.Items.Add("WPA2-PSK (AES)");
                this.EncryptionPicker.Items.Add("WPA-PSK (TKIP) & WPA2-PSK (AES)");



                // Its cells are addressed as column then row. cancelB ("Yes") goes in column 0 and
                // CancelButton in column 1.
                var grid1 = new Grid { Padding = new Thickness(20, 10, 20, 0) };
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid1.Children.Add(cancelB, 0, 0);
                grid1.Children.Add(this.CancelButton, 1, 0);


                // Holds the submit controls that appear after a successful scan: close in column 0
                // and continueB ("Accept") in column 1.
                this.buttongrid2 = new Grid { Padding = new Thickness(20, 10, 20, 0) };
                this.buttongrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                this.buttongrid2.Children.Add(continueB, 1, 0);
                this.buttongrid2.Children.Add(close, 0, 0);

                // Shown with ScanningIndicator from the moment the page is built until the scan
                // handler hides both.
                this.ScanningLabel = new Label
                {
                    Text = "Scanning for networks...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                this.ScanningIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DalvotraColors.DalvotraBlue(), IsEnabled = true };

                // Shown while the connect command is in flight. Its text is overwritten with
                // "Connecting to ..." once the device accepts the command.
                this.WaitingLabel = new Label
                {
                    Text = "Waiting for ConnecT to respond...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                this.activityIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DalvotraColors.DalvotraBlue(), IsEnabled = true };


                // Built while wifiChosen is still "N/A". Submit_SelectedItem1 sets new text on its
                // success branches before adding the label to the stack.
                this.SuccessLabel = new Label
                {
                    Text = "Your device is currently trying to connect to " + this.wifiChosen + ".",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                this.ErrorLabel = new Label
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Reads current_connection from the constructor argument, so that object must not
                // be null here. A failure lands in the catch below.
                this.ConnectionWarningLabel = new Label
                {
                    Text = "You may lose your connection during this process. Make sure your device is connected to "
                    + this.connectInformation.current_connection + ".",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                // When the stored "ModelValue" equals "WF2-TH2", the device name inside the
                // waiting text is swapped for another name. Nothing happens if the key is absent.
                if (Plugin.SecureStorage.CrossSecureStorage.Current.HasKey("ModelValue"))
                {
                    if (Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("ModelValue").Equals("WF2-TH2"))
                    {
                        string updateText = this.WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                        this.WaitingLabel.Text = updateText;
                    }
                }

                // One Random instance is kept for the page, so later resource ids come from the
                // same sequence.
                this.rand1 = new System.Random();
                this.resourceValue = rand1.Next(0, 999).ToString();
                // Both values come from the application's Properties dictionary. A missing key
                // throws and is handled by the catch below, and a value that is not a string
                // becomes null.
                this.password = Application.Current.Properties["password"] as string;
                this.hostIP = Application.Current.Properties["ConnectIP"] as string;
                // Base command carrying the destination, the device IP, the admin password and a
                // resource id. The scan handler sets ScanWifi on it.
                this.commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = this.hostIP, resourceid = this.resourceValue, admin_Password = this.password };

                // The two buttons that start the main flows: "Accept" submits a connection and
                // "Yes" runs a scan.
                continueB.Clicked += Submit_SelectedItem1;
                cancelB.Clicked += YesButton_SelectedItem1;
                this.CaptiveButton.Clicked += CaptiveButton_Clicked;
                this.EncryptionPicker.SelectedIndexChanged += EncryptionPicker_SelectedIndexChanged;
                this.WifiSourcePicker.SelectedIndexChanged += WifiSourcePicker_SelectedIndexChanged;

                // One-shot timer: returning false stops it after the first tick, so the scan
                // starts once, about 300 ms after construction, with no user tap. The sender and
                // event args passed are placeholders.
                Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                {
                    YesButton_SelectedItem1(new object(), new EventArgs());
                    return false;
                });

                // stack comes from the page's XAML via InitializeComponent, which is why that call
                // must run before any Children are added.
                stack.Children.Add(this.ScanningLabel);
                stack.Children.Add(this.ScanningIndicator);
            }
            catch (Exception ex)
            {
                // Any failure while building the page is logged at Critical level. An error popup
                // is shown only when App.displayErrorMSG is set.
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited, because a constructor cannot await. The push runs without the
                    // constructor waiting for it.
                    PopupNavigation.Instance.PushAsync(pop, true);
                }


            }
        }//end of scanpopup constructor

        /// <summary>
        /// Closes the popup once. ButtonClicked is set and never reset here, so later taps on any
        /// button guarded by the flag are ignored after the first close.
        /// </summary>
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // Marks the result as successful whenever the popup is dismissed this way,
                // including from the error screens.
                this.ConnectionSucessful = true;
                try
                {
                    // The empty catch swallows a pop that fails, for example when the app closes
                    // before the animation completes.
                    await PopupNavigation.Instance.PopAsync(true);
                }
                //Suppresses error if occurs when app is closed before operation completed
                catch { }
            }
        }

        /// <summary>
        /// Opens a fixed web address in the system browser so the user can reach a captive-portal
        /// login page. It is only shown after a "Limited" or "Captive" status.
        /// </summary>
        void CaptiveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    Device.OpenUri(new Uri("http://google.com"));

                    // Clears ButtonClicked after one second, allowing a new browser open while
                    // blocking rapid double taps.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });

                }

            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(pop, true);
                }

                // The flag is also released on failure, so the button does not stay dead after an
                // exception.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });

            }

        }

        /// <summary>
        /// Both overrides only call the base class and add no behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Returning true tells the platform the back press was handled. With preventBackButton
        /// true nothing happens; otherwise the popup is popped by hand.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.preventBackButton)
                return true;

            else
            {
                PopupNavigation.Instance.PopAsync(true);
                return true;
            }

        }//cannot use back button on this panel.

        /// <summary>
        /// Runs the scan flow: refresh device status, request a scan, fetch saved networks, build
        /// the picker labels and swap the scanning spinner for the selection controls. On a failed
        /// scan it shows ErrorLabel and ContinueButton instead.
        /// </summary>
        async void YesButton_SelectedItem1(object sender, EventArgs e)
        {

            try
            {

                try
                {
                    // Gets a fresh status so policy and internet_status reflect the device now.
                    // The work runs on a worker thread to keep the UI responsive.
                    var result1 = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(this.hostIP, this.password));

                    // If the query throws, the empty catch keeps the previous connectInformation,
                    // which is the constructor argument on the first run.
                    this.connectInformation = result1;
                }
                catch (Exception ex)
                {
                }

                // Set on the base command built in the constructor.
                this.commandObject.ScanWifi = "yes";

                //request a wifi scan.
                var result = await Task.Run(() => {
                    // Any exception from the send becomes a response with task "failed", so the
                    // check below handles both error kinds the same way.
                    try { return DependencyService.Get<ISendCommand>().SendCommand(commandObject); }
                    catch (Exception ex) { return new ResponseObject { task = "failed" }; }
                });

                //new code to get the saved network to populate the password box of a newtork the user selects. 
                if (result.task == "success")
                {
                    // New resource id and a new command object, so the saved-networks request does
                    // not also carry ScanWifi = "yes".
                    this.resourceValue = this.rand1.Next(0, 999).ToString();
                    this.commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = this.hostIP, resourceid = this.resourceValue, admin_Password = this.password };


                    this.commandObject.GetSavedNetworks = "yes";

                    // A failure here is tolerated: savedNetworks keeps its earlier value and the
                    // scan results are still listed.
                    var result2 = await Task.Run(() => {
                        try { return DependencyService.Get<ISendCommand>().SendCommand(commandObject); }
                        catch (Exception ex) { return new ResponseObject { task = "failed" }; }
                    });

                    //get the saved network and populate saved network response object
                    if (result2.task.Equals("success"))
                    {
                        if (result2.hotspots != null)
                        {
                            this.savedNetworks.hotspots = result2.hotspots;

                        }
                    }

                    // Stored before labelling so the picker handler and submit can later look up
                    // each SSID's encrypt value.
                    this.scanListReponse = result;

                    // Check mark appended to the label of the network the device is on now.
                    // Encoding it to UTF-8 and decoding it again gives back the same text.
                    var location_symbol = "✓";
                    var location_bytes = Encoding.UTF8.GetBytes(location_symbol);
                    var dataAsString = Encoding.UTF8.GetString(location_bytes, 0, location_bytes.Length);

                    // For a "wan_only" policy with a status starting "Connected", networks are
                    // listed only when one scan entry matches the current network. If none
                    // matches, the picker stays empty, without even the hidden-network option.
                    if (this.connectInformation.policy.Equals("wan_only") && this.connectInformation.internet_status.StartsWith("Connected"))
                    {
                        bool connected = false;

                        // Lock symbol that marks every network whose encrypt value is not "OPEN".
                        var lock_symbol = "🔒";
                        var lock_bytes = Encoding.UTF8.GetBytes(lock_symbol);
                        var lockAsString = Encoding.UTF8.GetString(lock_bytes, 0, lock_bytes.Length);

                        // First pass: only the network named in the status line is added. Example:
                        // status Connected to WiFi "Home" with Home at 72% and encrypted gives the
                        // key "72%  Home  🔒  ✓".
                        foreach (ScanResponse result3 in result.scan)
                        {
                            if (result3.encrypt == "OPEN")
                            {
                                // The match is an exact comparison against the status text with
                                // the SSID in double quotes, so any other wording of the status
                                // never matches.
                                if (this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result3.SSID + "\""))
                                {
                                    // Scan entries that produce the same label share one
                                    // dictionary entry, since the label already names the SSID.
                                    this.dictionary[result3.quality_percent +
                                                "%  " + result3.SSID + "  " + dataAsString] = result3.SSID; //open
                                    connected = true;
                                }
                            }

                            else
                            {
                                if (this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result3.SSID + "\""))
                                {
                                    // Same as the open case, with the lock before the check mark.
                                    this.dictionary[result3.quality_percent +
                                                "%  " + result3.SSID + "  " + lockAsString + "  " + dataAsString] = result3.SSID;//encrypt
                                    connected = true;
                                }
                            }
                        }

                        // Second pass adds every other network with a plain label, so the
                        // connected one is inserted into the dictionary first.
                        if (connected)
                        {
                            //add the rest of the networks.
                            foreach (ScanResponse result4 in result.scan)
                            {
                                if (result4.encrypt == "OPEN")
                                {
                                    if (!this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result4.SSID + "\""))
                                    {
                                        // Open networks get no symbol, for example "55%  Cafe".
                                        this.dictionary[result4.quality_percent +
                                                    "%  " + result4.SSID] = result4.SSID;
                                    }
                                }

                                else
                                {
                                    if (!this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result4.SSID + "\""))
                                    {
                                        // Encrypted networks get the lock, for example "40%
                                        // Office  🔒".
                                        this.dictionary[result4.quality_percent +
                                                "%  " + result4.SSID + "  " + lockAsString] = result4.SSID;
                                    }
                                }
                            }

                            //picker update
                            foreach (string key in this.dictionary.Keys)
                            {
                                this.WifiSourcePicker.Items.Add(key);
                            }

                            // Fixed last option that switches the form to manual SSID and security
                            // entry. WifiSourcePicker_SelectedIndexChanged matches this exact
                            // text.
                            this.WifiSourcePicker.Items.Add("Enter Hidden Network");

                        }

                    }

                    else
                    {
                        // Any other policy or status: each scan entry is labelled in one pass,
                        // with the check mark only on the network named in the status line.
                        foreach (ScanResponse result3 in result.scan)
                        {
                            if (result3.encrypt == "OPEN")
                            {
                                if (this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result3.SSID + "\""))
                                {
                                    this.dictionary[result3.quality_percent +
                                                "%  " + result3.SSID + "  " + dataAsString] = result3.SSID;
                                }
                                else
                                    this.dictionary[result3.quality_percent + "%  " + result3.SSID] = result3.SSID;
                            }

                            else
                            {
                                //Encrypt
                                var symbolString = "🔒";
                                // The same lock symbol as above, rebuilt for each encrypted entry
                                // in this branch.
                                var encodedBytes = Encoding.UTF8.GetBytes(symbolString);
                                var encodedText = Encoding.UTF8.GetString(encodedBytes, 0, encodedBytes.Length);
                                if (this.connectInformation.internet_status.Equals("Connected to WiFi \"" + result3.SSID + "\""))
                                {
                                    this.dictionary[result3.quality_percent +
                                                "%  " + result3.SSID + "  " + encodedText + "  " + dataAsString] = result3.SSID;
                                }
                                else
                                    this.dictionary[result3.quality_percent + "%  " + result3.SSID + "  "
                                    + encodedText] = result3.SSID;
                            }
                        }

                        //picker update
                        foreach (string key in this.dictionary.Keys)
                        {
                            this.WifiSourcePicker.Items.Add(key);
                        }

                        // The hidden-network option is added here even when the scan returned no
                        // entries.
                        this.WifiSourcePicker.Items.Add("Enter Hidden Network");

                    }



                    // Stops and hides the scanning spinner before the selection controls are
                    // added.
                    this.ScanningLabel.IsVisible = false;
                    this.ScanningIndicator.IsEnabled = false;

                    this.ScanningIndicator.IsRunning = false;
                    this.ScanningIndicator.IsVisible = false;

                    // Order of addition sets the on-screen order: network picker, SSID box,
                    // password box, security picker, then the button row. The SSID, password and
                    // security controls stay hidden until a pick shows them.
                    this.stack.Children.Add(this.WifiSourcePicker);
                    this.stack.Children.Add(this.ssidEntry);
                    this.stack.Children.Add(this.passwordEntry);
                    this.stack.Children.Add(this.EncryptionPicker);
                    this.stack.Children.Add(this.buttongrid2);


                    // Focus opens the picker so the user can choose a network at once.
                    this.WifiSourcePicker.Focus();
                }

                else
                {
                    // Failed scan: the spinner is removed, and the error text plus a Continue
                    // button that closes the popup are shown.
                    this.ScanningLabel.IsVisible = false;
                    this.ScanningIndicator.IsEnabled = false;

                    this.ScanningIndicator.IsRunning = false;
                    this.ScanningIndicator.IsVisible = false;


                    // There is no retry button here; Continue runs CancelButton_Clicked.
                    this.stack.Children.Add(this.ErrorLabel);
                    this.stack.Children.Add(this.ContinueButton);


                    //try again error.
                }

            }//end of try
            catch (Exception ex)
            {
                // Logs unexpected failures and optionally shows an error popup.
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(pop, true);

                }
                // Releases ButtonClicked after one second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    this.ButtonClicked = false;
                    return false;
                });
            }

        }

        /// <summary>
        /// Maps the chosen security label to the keyword sent in a hidden-network command and shows
        /// the password box for every type except Open.
        /// </summary>
        void EncryptionPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 when nothing is selected. Only network is touched here;
                // encryption and commandEncry keep their previous values.
                if (this.EncryptionPicker.SelectedIndex == -1)
                {
                    this.network = "N/A";
                }

                else
                {
                    // Stores the label text itself. Submit_SelectedItem1 compares this field with
                    // "OPEN" on the hidden path.
                    this.encryption = this.EncryptionPicker.Items[this.EncryptionPicker.SelectedIndex];

                    // Open needs no key, so the password box is hidden and submit accepts an empty
                    // password.
                    if (this.encryption.Equals("Open"))
                    {
                        this.commandEncry = "OPEN";
                        this.encryption_set = true;
                        this.passwordEntry.IsVisible = false;
                    }

                    else if (this.encryption.Equals("WPA-PSK (TKIP)"))
                    {
                        this.commandEncry = "WPA";
                        this.encryption_set = true;
                        this.passwordEntry.IsVisible = true;
                    }

                    else if (this.encryption.Equals("WPA2-PSK (AES)"))
                    {
                        this.commandEncry = "WPA2";
                        this.encryption_set = true;
                        this.passwordEntry.IsVisible = true;
                    }

                    else if (this.encryption.Equals("WPA-PSK (TKIP) & WPA2-PSK (AES)"))
                    {
                        this.commandEncry = "WPA/WPA2";
                        this.encryption_set = true;
                        this.passwordEntry.IsVisible = true;
                    }

                    else
                    {
                        // Reached for the "N/A" item: encryption_set goes back to false, so a
                        // hidden-network submit is refused until a real type is chosen.
                        this.commandEncry = null;
                        this.encryption_set = false;
                    }


                    // Set for every real index, including "N/A".
                    this.ValidCommand = true;

                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(pop, true);

                }
            }
        }

        /// <summary>
        /// Reacts to a network pick: either switches to hidden-network entry, or resolves the label
        /// to an SSID, decides whether a password is needed and prefills a saved key.
        /// </summary>
        void WifiSourcePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Cleared first, so a password typed for the previous network never carries over
                // to the new one.
                this.passwordEntry.Text = "";

                // The text must equal the label added after the dictionary entries in the scan
                // handler.
                if (this.WifiSourcePicker.Items[this.WifiSourcePicker.SelectedIndex].Equals("Enter Hidden Network"))
                {
                    // Shows the SSID box, password box and security picker. wifiChosen keeps its
                    // previous value on this path.
                    this.HiddenNetwork = true;
                    this.EncryptionPicker.IsVisible = true;
                    this.passwordEntry.IsVisible = true;
                    this.ssidEntry.IsVisible = true;

                    // Both error labels come from the XAML and are hidden on every new pick.
                    this.PasswordError.IsVisible = false;
                    this.WifiSourceError.IsVisible = false;
                }

                else
                {
                    this.PasswordError.IsVisible = false;
                    this.WifiSourceError.IsVisible = false;
                    string temporary = this.WifiSourcePicker.Items[this.WifiSourcePicker.SelectedIndex];
                    // Looks up the bare SSID for the picked label. Every label except the
                    // hidden-network option was added as a dictionary key, so the lookup finds it.
                    this.wifiChosen = this.dictionary[temporary];
                    this.HiddenNetwork = false;
                    this.EncryptionPicker.IsVisible = false;
                    this.passwordEntry.IsVisible = false;
                    this.ssidEntry.IsVisible = false;

                    // Copies the encrypt value of each scan entry with this SSID, so when several
                    // entries share the name, the last one wins.
                    foreach (ScanResponse result3 in this.scanListReponse.scan)
                    {
                        if (result3.SSID == this.wifiChosen)
                        {
                            this.encryption = result3.encrypt;
                        }
                    }

                    // A password is asked for unless the scan reported "OPEN".
                    if (this.encryption != "OPEN")
                    {
                        this.passwordEntry.IsVisible = true;
                    }

                    else
                    {
                        this.passwordEntry.IsVisible = false;
                    }

                    //If a saved network with the same name is found in the list, put the saved password in the password box.
                    if (this.savedNetworks.hotspots != null)
                    {
                        if (this.savedNetworks.hotspots.Length != 0)
                        {
                            for (int i = 0; i < this.savedNetworks.hotspots.Length; i++)
                            {
                                if (this.savedNetworks.hotspots[i].ssid == this.wifiChosen)
                                {
                                    this.passwordEntry.Text = this.savedNetworks.hotspots[i].key;
                                }
                            }
                        }
                    }
                }//end of else for check if network hidden.
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(pop, true);
                }

            }
        }

        /// <summary>
        /// Validates the form, sends the connect command, then polls the device status to report
        /// success, a limited or captive connection, or failure. All of this runs under the
        /// ButtonClicked guard.
        /// </summary>
        async void Submit_SelectedItem1(object sender, EventArgs e)
        {
            try
            {
                if (!this.ButtonClicked)
                {
                    // Set before any await, so taps during the up to eight status polls below are
                    // ignored.
                    this.ButtonClicked = true;

                    // Closes the network picker if it is still open.
                    this.WifiSourcePicker.Unfocus();

                    //hiddenSSID defaults to be false.
                    if (this.HiddenNetwork)
                    {

                        // A hidden network needs a chosen security type, a non-blank password
                        // unless the type is OPEN, and an SSID of 1 to 32 characters. Example:
                        // SSID "Lab" with WPA2 and password "secret" passes; a 33-character SSID
                        // fails.
                        if ((this.encryption_set) &&
                            (this.commandEncry == "OPEN" || !string.IsNullOrWhiteSpace(this.passwordEntry.Text)) &&
                            (this.ssidEntry.Text != null) && (this.ssidEntry.Text.Length > 0) &&
                            (this.ssidEntry.Text.Length <= 32))
                        {
                            this.PasswordError.IsVisible = false;
                            this.WifiSourceError.IsVisible = false;
                            // New resource id and a fresh command, so earlier flags such as
                            // GetSavedNetworks are not sent again.
                            this.resourceValue = this.rand1.Next(0, 999).ToString();
                            this.commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = this.hostIP, resourceid = this.resourceValue, admin_Password = this.password };



                            // The SSID comes from the typed text, not from wifiChosen.
                            this.commandObject.ConnectToWifi = new WifiConnectInformation
                            {
                                SSID = this.ssidEntry.Text
                            };

                            if (this.encryption != "OPEN")
                            {
                                this.commandObject.ConnectToWifi.Key = this.passwordEntry.Text;
                            }

                            // Sends the mapped keyword, for example "WPA2" for "WPA2-PSK (AES)".
                            this.commandObject.ConnectToWifi.Encrypt = this.commandEncry;

                            // Hides the whole form so only the waiting label and spinner stay
                            // visible while the command runs.
                            this.WifiSourcePicker.IsVisible = false;
                            this.ssidEntry.IsVisible = false;
                            this.EncryptionPicker.IsVisible = false;
                            this.passwordEntry.IsVisible = false;
                            this.buttongrid2.IsVisible = false;

                            this.stack.Children.Add(this.WaitingLabel);
                            this.stack.Children.Add(this.activityIndicator);

                            // A send exception becomes task "failed", which leads to the error
                            // branch further down.
                            var result = await Task.Run(() => {
                                try { return DependencyService.Get<ISendCommand>().SendCommand(commandObject); }
                                catch (Exception ex) { return new ResponseObject { task = "failed" }; }
                            });

                            if (result.task == "success")
                            {
                                // Polling state. count counts status queries, and the loop stops
                                // once a usable status is seen or count passes 7.
                                bool response_status = false;
                                var count = 0;
                                this.ConnectionSucessful = false;
                                // This text uses wifiChosen, which the hidden path does not
                                // update, while the result messages below use ssidEntry.Text.
                                this.WaitingLabel.Text = "Connecting to " + this.wifiChosen + " ...";
                                this.stack.Children.Add(this.ConnectionWarningLabel);
                                this.stack.Children.Remove(this.CancelButton);
                                this.CancelButton.IsVisible = true;
                                this.CancelButton.Text = "Close";

                                // Local that shadows the field. Results here do not change the
                                // page's connectInformation.
                                var connectInformation = new ConnectInformation();

                                do
                                {
                                    try
                                    {
                                        var source = new CancellationTokenSource();

                                        // Each pass waits 8 seconds on a worker thread before
                                        // querying the device, so the device has time to switch
                                        // networks. Eight passes take at least 64 seconds.
                                        var result1 = await Task.Run(async () =>
                                        {
                                            await Task.Delay(TimeSpan.FromSeconds(8), source.Token);
                                            return DependencyService.Get<IConnectInformation>().GetConnectInformation(this.hostIP, this.password);
                                        });
                                        connectInformation = result1;

                                        //verifies if the device is sucessfully connected to the wifi network
                                        if (connectInformation.internet_status != null)
                                        {
                                            // "Connected to", "Limited" and "Captive" all count as
                                            // joined. A null status or any other text leaves the
                                            // flag false and the loop goes on.
                                            if (connectInformation.internet_status.StartsWith("Connected to") ||
                                                connectInformation.internet_status.StartsWith("Limited")
                                                || connectInformation.internet_status.StartsWith("Captive"))
                                            {
                                                this.ConnectionSucessful = true;
                                            }
                                        }//end of if for checking is the internet status has been properly identified

                                    }
                                    catch (Exception ex)
                                    {
                                    }//end of catch
                                    count++;
                                    response_status = this.ConnectionSucessful;

                                }//end of do
                                while (!response_status && count <= 7);

                                this.ConnectionWarningLabel.IsVisible = false;

                                // count is 8 only after the eighth query, and that value picks the
                                // error branch.
                                if (count > 7)
                                {
                                    //error
                                    this.WaitingLabel.IsVisible = false;
                                    this.activityIndicator.IsVisible = false;
                                    this.CancelButton.IsVisible = false;
                                    this.ErrorLabel.Text = "Your device could not connect to " + this.ssidEntry.Text + ". Please try again.";
                                    this.stack.Children.Add(this.ErrorLabel);
                                    this.stack.Children.Add(this.ContinueButton);
                                }

                                else
                                {
                                    //connected or captivePortal Connection
                                    this.CancelButton.IsVisible = false;
                                    if (connectInformation.internet_status.StartsWith("Connected to"))
                                    {
                                        this.SuccessLabel.Text = "Your device has connected to " + this.ssidEntry.Text + ".";
                                    }

                                    else if (connectInformation.internet_status.StartsWith("Limited"))
                                    {
                                        this.SuccessLabel.Text = "Your device has connected to " + this.ssidEntry.Text
                                            + " but the connection is limited. You may need to open a browser and login to the WiFi to gain internet access.";
                                        // Limited or captive statuses show CaptiveButton so the
                                        // user can open a browser and log in.
                                        this.CaptiveButton.IsVisible = true;
                                    }
                                    else if (connectInformation.internet_status.StartsWith("Captive"))
                                    {
                                        this.SuccessLabel.Text = "Your device has connected to " + this.ssidEntry.Text
                                           + " but the internet provider requires you to login. You will need to open a browser and login to the internet" +
                                           " provider to gain internet access.";
                                        this.CaptiveButton.IsVisible = true;
                                    }

                                    this.WaitingLabel.IsVisible = false;
                                    this.activityIndicator.IsVisible = false;
                                    // The success label, CaptiveButton (hidden unless set visible
                                    // above) and Continue are added in this order.
                                    this.stack.Children.Add(this.SuccessLabel);
                                    this.stack.Children.Add(this.CaptiveButton);
                                    this.stack.Children.Add(this.ContinueButton);
                                }



                            }//end of if for checking the sucessful transfer of the command

                            else
                            {
                                // The device did not accept the connect command: only the generic
                                // error and Continue are shown, with no polling.
                                this.WaitingLabel.IsVisible = false;
                                this.activityIndicator.IsVisible = false;
                                this.stack.Children.Add(this.ErrorLabel);
                                this.stack.Children.Add(this.ContinueButton);

                                //try again
                            }
                        }//end of if for evaluating password if needed

                        else
                        {
                            // The checks run in the same order as the condition above, so only the
                            // first unmet rule is reported in PasswordError.
                            if (!this.encryption_set)
                            {
                                this.PasswordError.IsVisible = true;
                                this.PasswordError.Text = "An encryption must be selected for the Hidden Network";
                                this.WifiSourceError.IsVisible = false;
                            }

                            else if (this.commandEncry != "OPEN" && string.IsNullOrWhiteSpace(this.passwordEntry.Text))
                            {
                                this.PasswordError.IsVisible = true;
                                this.PasswordError.Text = "You must enter a password.";
                                this.WifiSourceError.IsVisible = false;
                            }

                            else if ((string.IsNullOrWhiteSpace(this.ssidEntry.Text)) ||
                                (this.ssidEntry.Text.Length == 0))

                            {
                                this.PasswordError.IsVisible = true;
                                this.PasswordError.Text = "A network name must be entered for the Hidden Network";
                                this.WifiSourceError.IsVisible = false;
                            }

                            else if (this.ssidEntry.Text.Length > 32)
                            {
                                this.PasswordError.IsVisible = true;
                                this.PasswordError.Text = "The Hidden Network name cannot exceed 32 characters";
                                this.WifiSourceError.IsVisible = false;
                            }


                        }

                    }//end of if for hidden network

                    else
                    {
                        // Listed-network path: the SSID and encryption come from the earlier pick
                        // and the scan results.
                        this.PasswordError.IsVisible = false;
                        this.WifiSourceError.IsVisible = false;
                        // wifiChosen is still "N/A" when no listed network has been picked, so the
                        // network error is shown and nothing is sent.
                        if (this.wifiChosen == "N/A")
                        {
                            this.WifiSourceError.IsVisible = true;
                            this.PasswordError.IsVisible = false;

                        }
                        else
                        {
                            //network connection information 
                            string wifiName = this.wifiChosen;

                            string wifiPassword = this.passwordEntry.Text;

                            // A blank password is allowed only when the scan reported "OPEN".
                            // Otherwise the box is cleared and the password error is shown.
                            if (string.IsNullOrWhiteSpace(wifiPassword) && this.encryption != "OPEN")
                            {

                                this.PasswordError.IsVisible = true;
                                this.passwordEntry.Text = "";
                                this.WifiSourceError.IsVisible = false;
                            }
                            else
                            {
                                this.PasswordError.IsVisible = false;
                                this.WifiSourceError.IsVisible = false;
                                // New id and command object for the connect request.
                                this.resourceValue = this.rand1.Next(0, 999).ToString();
                                this.commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = this.hostIP, resourceid = this.resourceValue, admin_Password = this.password };



                                this.commandObject.ConnectToWifi = new WifiConnectInformation
                                {
                                    SSID = this.wifiChosen
                                };

                                // The key is left out for open networks.
                                if (this.encryption != "OPEN")
                                {
                                    this.commandObject.ConnectToWifi.Key = wifiPassword;
                                }

                                // Encrypt is copied from the scan, taking the last matching entry,
                                // so the device receives the same value it reported.
                                foreach (ScanResponse result3 in this.scanListReponse.scan)
                                {
                                    if (result3.SSID == this.wifiChosen)
                                    {
                                        this.commandObject.ConnectToWifi.Encrypt = result3.encrypt;
                                    }
                                }



                                // Hides the picker, password box and buttons while the command
                                // runs.
                                this.WifiSourcePicker.IsVisible = false;
                                this.passwordEntry.IsVisible = false;
                                this.buttongrid2.IsVisible = false;

                                this.stack.Children.Add(this.WaitingLabel);
                                this.stack.Children.Add(this.activityIndicator);

                                var result = await Task.Run(() => {
                                    try { return DependencyService.Get<ISendCommand>().SendCommand(commandObject); }
                                    catch (Exception ex) { return new ResponseObject { task = "failed" }; }
                                });
                                if (result.task == "success")
                                {
                                    bool response_status = false;
                                    var count = 0;
                                    this.ConnectionSucessful = false;
                                    this.WaitingLabel.Text = "Connecting to " + this.wifiChosen + " ...";
                                    this.stack.Children.Add(this.ConnectionWarningLabel);
                                    // CancelButton is relabelled "Close" and made visible during
                                    // polling.
                                    this.stack.Children.Remove(this.CancelButton);
                                    this.CancelButton.IsVisible = true;
                                    this.CancelButton.Text = "Close";

                                    // Local status object, kept separate from the page's
                                    // connectInformation field.
                                    var connectInformation = new ConnectInformation();

                                    do
                                    {
                                        try
                                        {
                                            var source = new CancellationTokenSource();

                                            // Same 8-second wait and query as the hidden path, up
                                            // to eight times.
                                            var result1 = await Task.Run(async () =>
                                            {
                                                await Task.Delay(TimeSpan.FromSeconds(8), source.Token);
                                                return DependencyService.Get<IConnectInformation>().GetConnectInformation(this.hostIP, this.password);
                                            });
                                            connectInformation = result1;

                                            //verifies if the device is sucessfully connected to the wifi network
                                            if (connectInformation.internet_status != null)
                                            {
                                                if (connectInformation.internet_status.StartsWith("Connected to") ||
                                                    connectInformation.internet_status.StartsWith("Limited")
                                                    || connectInformation.internet_status.StartsWith("Captive"))
                                                {
                                                    this.ConnectionSucessful = true;
                                                }
                                            }//end of if for checking is the internet status has been properly identified

                                        }
                                        catch (Exception ex)
                                        {
                                        }//end of catch
                                        // Counts every pass, including ones that threw.
                                        count++;
                                        response_status = this.ConnectionSucessful;

                                    }//end of do
                                    while (!response_status && count <= 7);

                                    this.ConnectionWarningLabel.IsVisible = false;

                                    // After eight queries count is 8, which selects the error
                                    // message naming wifiName.
                                    if (count > 7)
                                    {
                                        //error
                                        this.WaitingLabel.IsVisible = false;
                                        this.activityIndicator.IsVisible = false;
                                        this.CancelButton.IsVisible = false;
                                        this.ErrorLabel.Text = "Your device could not connect to " + wifiName + ". Please try again.";
                                        this.stack.Children.Add(this.ErrorLabel);
                                        this.stack.Children.Add(this.ContinueButton);
                                    }

                                    else
                                    {
                                        //connected or captivePortal Connection
                                        this.CancelButton.IsVisible = false;
                                        // Exactly one of these three prefixes produced the success
                                        // flag, so the label text is set on this branch.
                                        if (connectInformation.internet_status.StartsWith("Connected to"))
                                        {
                                            this.SuccessLabel.Text = "Your device has connected to " + wifiName + ".";
                                        }

                                        else if (connectInformation.internet_status.StartsWith("Limited"))
                                        {
                                            this.SuccessLabel.Text = "Your device has connected to " + wifiName
                                                + " but the connection is limited. " +
                                                "You may need to open a browser and login to the WiFi to gain internet access.";
                                            this.CaptiveButton.IsVisible = true;
                                        }
                                        else if (connectInformation.internet_status.StartsWith("Captive"))
                                        {
                                            this.SuccessLabel.Text = "Your device has connected to " + wifiName
                                               + " but the internet provider requires you to login. " +
                                               "You will need to open a browser and login to the internet" +
                                               " provider to gain internet access.";
                                            this.CaptiveButton.IsVisible = true;
                                        }

                                        this.WaitingLabel.IsVisible = false;
                                        this.activityIndicator.IsVisible = false;
                                        this.stack.Children.Add(this.SuccessLabel);
                                        this.stack.Children.Add(this.CaptiveButton);
                                        this.stack.Children.Add(this.ContinueButton);
                                    }



                                }//end of if for checking the sucessful transfer of the command

                                else
                                {
                                    // Command rejected or send failed: error text plus Continue,
                                    // with no polling.
                                    this.WaitingLabel.IsVisible = false;
                                    this.activityIndicator.IsVisible = false;
                                    this.stack.Children.Add(this.ErrorLabel);
                                    this.stack.Children.Add(this.ContinueButton);

                                    //try again
                                }

                            }//end of else for check validity of password

                        }//end of else for valid command.


                    }//end of else for if hiddenNetwork == false




                    // Reached after every path through the guarded block, including validation
                    // failures, once any polling has finished. The flag is released one second
                    // later so the user can submit again.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        this.ButtonClicked = false;
                        return false;
                    });
                }
            }


            catch (Exception ex)
            {
                // Any unexpected failure is logged, optionally shown to the user, and the guard is
                // released after one second so Submit can be used again.
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var pop = new PopupPage(true);
                    pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(pop, true);

                }

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    this.ButtonClicked = false;
                    return false;
                });

            }
        }




    }

}
