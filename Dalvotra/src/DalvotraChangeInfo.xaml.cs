/*
 * Shows a popup that collects a new network name, password, security type, channel and WiFi
 * region, and sends them to a device as one command. The constructor builds every control in code,
 * adds them to the XAML-declared stack, and creates a CommandG3 whose ChangeNetworkAtmel section
 * the picker handlers fill as selections change. Accept validates the two text fields into that
 * same object. When ValidCommand ends true, it hides the inputs and sends the command on a
 * background thread through the ISendCommand dependency service, using the address stored under
 * ConnectIP. The reply picks a success or error message, and Continue or Cancel closes the popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DalvotraChangeInfo : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set true by the constructor, which makes OnBackButtonPressed ignore the hardware back
        /// button, so the popup is closed through Cancel or Continue instead.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Written as "N/A" when the security picker's selection is cleared; the handler writes no
        /// other value here.
        /// </summary>
        public string network { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Display text of the chosen security option, compared with "Open" on Accept to decide
        /// whether a new password is required.
        /// </summary>
        public string encryption { get; set; }
        /// <summary>
        /// True once a security option other than "N/A" is picked; together with encryption it
        /// makes the password mandatory on Accept.
        /// </summary>
        public bool encryption_set { get; set; }
        /// <summary>
        /// Outcome of the checks so far; the security picker can set it before Accept, and Accept
        /// sends only when it is still true after every check.
        /// </summary>
        public bool ValidCommand { get; set; }
        /// <summary>
        /// Every handler writes into this object; the instance built further down the constructor
        /// replaces the one created at its start.
        /// </summary>
        public CommandG3 commandObject { get; set; }
        public string region { get; set; }

        public DalvotraChangeInfo(ConnectInformation connectInformation)
        {
            // InitializeComponent builds the XAML part of the page, which this.stack and the error
            // labels used by the handlers rely on, so it must run before anything is added.
            InitializeComponent();

            imagePath = "Dalvotra.images.";
            commandObject = new CommandG3();
            ValidCommand = false;
            preventBackButton = true;
            region = null;

            //-------------------------------UI Elements-------------------------------//

            var SSIDEntry = new Entry
            {
                Placeholder = "Enter new network name (SSID)",
                IsPassword = false,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
            };

            // The security picker hides this entry for Open and shows it for the WPA options;
            // choosing N/A leaves its visibility unchanged.
            var passwordEntry = new Entry
            {
                Placeholder = "Enter new network password",
                IsPassword = false,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
            };

            // Items are matched by their exact text in the SelectedIndexChanged handler, so
            // changing an item's wording changes which Encrypt value is sent.
            var EncryptionPicker = new Picker
            {
                Title = "Select Security Type",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            EncryptionPicker.Items.Add("N/A");
            EncryptionPicker.Items.Add("Open");
            EncryptionPicker.Items.Add("WPA-PSK (TKIP)");
            EncryptionPicker.Items.Add("WPA-PSK (TKIP) & WPA2-PSK (AES)");

            // Each item text, "1" to "11", is sent unchanged as the Channel string.
            var channelPicker = new Picker
            {
                Title = "Select Channel",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            channelPicker.Items.Add("1");
            channelPicker.Items.Add("2");
            channelPicker.Items.Add("3");
            channelPicker.Items.Add("4");
            channelPicker.Items.Add("5");
            channelPicker.Items.Add("6");
            channelPicker.Items.Add("7");
            channelPicker.Items.Add("8");
            channelPicker.Items.Add("9");
            channelPicker.Items.Add("10");
            channelPicker.Items.Add("11");

            // The displayed name itself, such as "Europe", becomes the WiFiRegion value.
            var regionPicker = new Picker
            {
                Title = "Select WiFi Region",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            regionPicker.Items.Add("North America");
            regionPicker.Items.Add("Europe");
            regionPicker.Items.Add("Asia");

            var AcceptButton = new Button
            {
                Text = "Accept",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var CancelButton = new Button
            {
                Text = "Cancel",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Closes the popup without sending anything; an exception from popup navigation is
            // caught and ignored.
            CancelButton.Clicked += async (sender, e) => {
                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            };

            var ContinueButton = new Button
            {
                Text = "Continue",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Shown only after a send finishes, on success and on error alike, and closes the
            // popup the same way Cancel does.
            ContinueButton.Clicked += async (sender, e) => {
                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            };

            // Added to the stack, together with activityIndicator, only when a valid Accept starts
            // the send.
            var WaitingLabel = new Label
            {
                Text = "Please wait for the device to change the network settings...",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
            };

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            var SuccessLabel = new Label
            {
                Text = "The network information has been changed. You will have to connect to the network with the new information.",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
            };

            var ErrorLabel = new Label
            {
                Text = "There was an error communicating to the device. Please try again later.",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
            };

            //-------------------------------------------------------------------------//

            // -------------------------------Send Request---------------------------- //

            string resourceid = new Random().Next(0, 999).ToString();

            // The "as string" cast gives null when the stored value is not a string; hostIP is
            // captured once here and reused by every Accept.
            string hostIP = Application.Current.Properties["ConnectIP"] as string;

            // The resource id is a random number from 0 to 998, since Next excludes its upper
            // bound, and stays the same for every send from this popup. SSID, Key, Encrypt,
            // Channel and WiFiRegion start unset and are filled by the handlers below.
            commandObject = new CommandG3() {
                resourceid = resourceid,
                G3CommandObject = new G3CommandObject()
                {
                    ChangeNetworkAtmel = new DeviceInformation(),
                }
            };

            // -------------------------------End Send Request---------------------------- //

            this.stack.Children.Add(SSIDEntry);
            // Inputs appear in this order, above the button row.
            this.stack.Children.Add(passwordEntry);
            this.stack.Children.Add(EncryptionPicker);
            this.stack.Children.Add(channelPicker);
            this.stack.Children.Add(regionPicker);

            // Adding AcceptButton to column 1 makes the grid create a second column, so Cancel
            // sits on the left and Accept on the right in one 50-unit row.
            var buttongrid = new Grid()
            {
                Padding = new Thickness(20, 10, 20, 0),
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(50)},
                }
            };
            buttongrid.Children.Add(AcceptButton, 1, 0);
            buttongrid.Children.Add(CancelButton, 0, 0);

            this.stack.Children.Add(buttongrid);

            // Validation takes one of two paths. When both fields hold text, each is checked on
            // its own. When at least one is empty or null, the empty one is tolerated, so only the
            // SSID or only the password can be changed.
            AcceptButton.Clicked += async (sender, e) => {
                string psk = passwordEntry.Text;
                string ssid = SSIDEntry.Text;
                commandObject.G3CommandObject.ChangeNetworkAtmel.SSID = null;
                commandObject.G3CommandObject.ChangeNetworkAtmel.Key = null;
                // Example: ssid "Home" (4 chars) and psk "secret12" (8 chars) pass both checks,
                // fill SSID and Key, and set ValidCommand true.
                if (psk != null && ssid != null && psk.Length != 0 && ssid.Length != 0) // both entered
                {
                    if (ssid != null)
                    {
                        // An SSID longer than 32 characters clears the entry and shows SSIDError,
                        // leaving SSID null.
                        if (ssid.Length > 32)
                        {
                            SSIDEntry.Text = "";
                            SSIDError.Text = "SSID can not exceed 32 characters.";
                            FieldError.IsVisible = false;
                            ValidCommand = false;
                            SSIDError.IsVisible = true;
                        }
                        else if (ssid.Length < 4)
                        {
                            // Lengths 1 to 3 land here; the entry is cleared and the error shown.
                            SSIDEntry.Text = "";
                            SSIDError.Text = "SSID must exceed 4 characters.";
                            ValidCommand = false;
                            FieldError.IsVisible = false;
                            SSIDError.IsVisible = true;
                        }
                        else
                        {
                            // Values are written straight into the shared command object; the
                            // SSID and password are reset on each Accept before the fields are
                            // checked.
                            commandObject.G3CommandObject.ChangeNetworkAtmel.SSID = ssid;
                            SSIDError.IsVisible = false;
                        }
                    }
                    if (psk != null)
                    {
                        // A password under 8 characters shows PasswordError and clears the entry,
                        // leaving Key null.
                        if (psk.Length < 8)
                        {
                            FieldError.IsVisible = false;
                            ValidCommand = false;
                            PasswordError.IsVisible = true;
                            passwordEntry.Text = "";
                        }
                        else
                        {
                            commandObject.G3CommandObject.ChangeNetworkAtmel.Key = psk;
                            PasswordError.IsVisible = false;
                        }
                    }
                    // ValidCommand becomes true only when neither check above left its error
                    // visible.
                    if (!SSIDError.IsVisible && !PasswordError.IsVisible) // valid
                    {
                        ValidCommand = true;
                    }
                }
                else // at least one missing
                {
                    // Example: ssid "Office" with psk "" stores the SSID and sets ValidCommand
                    // true. The password check below shows no error because the SSID has text, so
                    // Key is sent as null.
                    if (ssid != null)
                    {
                        if (ssid.Length > 32)
                        {
                            SSIDEntry.Text = "";
                            SSIDError.Text = "SSID can not exceed 32 characters.";
                            FieldError.IsVisible = false;
                            ValidCommand = false;
                            SSIDError.IsVisible = true;
                        }
                        else if (ssid.Length < 4)
                        {
                            // An empty SSID is tolerated when the password has text. For example,
                            // ssid "" with psk "abc" skips this error, but the password check
                            // below then shows PasswordError.
                            if (!(ssid.Length == 0 && psk != null && psk.Length > 0))
                            {
                                SSIDEntry.Text = "";
                                SSIDError.Text = "SSID must exceed 4 characters.";
                                FieldError.IsVisible = false;
                                SSIDError.IsVisible = true;
                                PasswordError.IsVisible = false;
                                ValidCommand = false;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(ssid))
                        {
                            // Lengths 4 to 32 with non-whitespace text count as a lone SSID
                            // change; whitespace-only text of that length neither stores a value
                            // nor shows an error.
                            commandObject.G3CommandObject.ChangeNetworkAtmel.SSID = ssid;
                            ValidCommand = true;
                        }
                    }
                    if (psk != null)
                    {
                        if (psk.Length < 8)
                        {
                            // Mirrors the SSID rule: an empty password is tolerated when the SSID
                            // has text, and any other short password is rejected.
                            if (!(psk.Length == 0 && ssid != null && ssid.Length > 0))
                            {
                                FieldError.IsVisible = false;
                                SSIDError.IsVisible = false;
                                ValidCommand = false;
                                PasswordError.IsVisible = true;
                                passwordEntry.Text = "";
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(psk))
                        {
                            // A password of 8 or more non-whitespace characters counts as a lone
                            // key change.
                            commandObject.G3CommandObject.ChangeNetworkAtmel.Key = psk;
                            ValidCommand = true;
                        }
                    }
                }
                // Any chosen security other than Open needs a new password, since N/A clears
                // encryption_set. The message reuses SSIDError and overrides a ValidCommand set
                // true earlier in this handler.
                if (encryption_set && encryption != "Open")
                {
                    if (string.IsNullOrWhiteSpace(psk))
                    {
                        this.SSIDError.Text = "You must enter a new password when changing the network security.";
                        this.FieldError.IsVisible = false;
                        this.SSIDError.IsVisible = true;
                        this.PasswordError.IsVisible = false;
                        ValidCommand = false;
                    }
                }
                // When both fields are null, neither path runs and ValidCommand keeps the value
                // left by the security picker. For example, choosing Open and pressing Accept at
                // once sends Encrypt "OPEN" with SSID and Key null.
                if (ValidCommand)
                {
                    FieldError.IsVisible = false;
                    SSIDError.IsVisible = false;
                    PasswordError.IsVisible = false;
                    // Hiding the inputs and the button grid removes Accept from view while the
                    // command is in flight.
                    passwordEntry.IsVisible = false;
                    EncryptionPicker.IsVisible = false;
                    channelPicker.IsVisible = false;
                    regionPicker.IsVisible = false;
                    SSIDEntry.IsVisible = false;
                    buttongrid.IsVisible = false;
                    AcceptButton.IsVisible = false;
                    CancelButton.IsVisible = false;

                    this.stack.Children.Add(WaitingLabel);
                    this.stack.Children.Add(activityIndicator);

                    // Task.Run keeps the SendCommandAtmel call off the UI thread. Any exception
                    // becomes a ResponseObject with task "failed", so the branch below treats it
                    // like a failed reply, and the await resumes on the UI thread to update the
                    // controls.
                    var task = await Task.Run(() =>
                    {
                        try
                        {
                            return DependencyService.Get<ISendCommand>().SendCommandAtmel(commandObject, hostIP);
                        }
                        catch (Exception)
                        {
                            return new ResponseObject()
                            {
                                task = "failed"
                            };
                        }
                    });
                    // Only the exact string "success" counts; any other task value, "failed"
                    // included, shows ErrorLabel. Both outcomes stop the indicator and add
                    // Continue.
                    if (task.task == "success")
                    {
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsEnabled = false;
                        this.stack.Children.Add(SuccessLabel);
                        this.stack.Children.Add(ContinueButton);
                    }
                    else
                    {
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        activityIndicator.IsRunning = false;
                        activityIndicator.IsEnabled = false;
                        this.stack.Children.Add(ErrorLabel);
                        this.stack.Children.Add(ContinueButton);
                    }
                }
            };

            EncryptionPicker.SelectedIndexChanged += (sender, e) => {
                // A cleared selection returns early, so Encrypt, encryption_set and ValidCommand
                // keep their earlier values.
                if (EncryptionPicker.SelectedIndex == -1)
                {
                    network = "N/A";
                    return;
                }
                else
                {
                    encryption = EncryptionPicker.Items[EncryptionPicker.SelectedIndex];

                    // Display text maps to the device value: "Open" becomes "OPEN", "WPA-PSK
                    // (TKIP)" becomes "WPA", and the combined option becomes "WPA/WPA2".
                    if (encryption.Equals("Open"))
                    {
                        commandObject.G3CommandObject.ChangeNetworkAtmel.Encrypt = "OPEN";
                        encryption_set = true;
                        passwordEntry.IsVisible = false;
                    }
                    else if (encryption.Equals("WPA-PSK (TKIP)"))
                    {
                        commandObject.G3CommandObject.ChangeNetworkAtmel.Encrypt = "WPA";
                        encryption_set = true;
                        passwordEntry.IsVisible = true;
                    }
                    else if (encryption.Equals("WPA2-PSK (AES)"))
                    {
                        commandObject.G3CommandObject.ChangeNetworkAtmel.Encrypt = "WPA2";
                        encryption_set = true;
                        passwordEntry.IsVisible = true;
                    }
                    else if (encryption.Equals("WPA-PSK (TKIP) & WPA2-PSK (AES)"))
                    {
                        commandObject.G3CommandObject.ChangeNetworkAtmel.Encrypt = "WPA/WPA2";
                        encryption_set = true;
                        passwordEntry.IsVisible = true;
                    }
                    else
                    {
                        // "N/A" lands here, clearing Encrypt so no security change is sent and
                        // dropping the password requirement.
                        commandObject.G3CommandObject.ChangeNetworkAtmel.Encrypt = null;
                        encryption_set = false;
                    }
                }

                // A selection other than "N/A" marks the command valid before Accept
                // revalidates the fields.
                ValidCommand = encryption_set;
            };

            // A cleared selection leaves the previously chosen channel in the command.
            channelPicker.SelectedIndexChanged += (sender, e) => {
                if (channelPicker.SelectedIndex != -1)
                {
                    var channel = channelPicker.Items[channelPicker.SelectedIndex];
                    commandObject.G3CommandObject.ChangeNetworkAtmel.Channel = channel;
                }
            };

            // As with the channel, clearing the selection keeps the last region in the command.
            regionPicker.SelectedIndexChanged += (sender, e) =>
            {
                if (regionPicker.SelectedIndex != -1)
                {
                    commandObject.G3CommandObject.ChangeNetworkAtmel.WiFiRegion = regionPicker.Items[regionPicker.SelectedIndex];
                }
            };
        }

        /// <summary>
        /// Only defers to the base popup behaviour.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Only defers to the base popup behaviour.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Returns true on both paths, so the platform never handles the back press itself. The
        /// popup is popped only when preventBackButton is false, and the constructor sets it to
        /// true.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
            {
                try
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }

                return true;
            }
            else
            {
                return true;
            }
        }
    }
}
