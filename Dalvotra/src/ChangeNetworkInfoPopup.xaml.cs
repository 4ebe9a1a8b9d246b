/*
 * Builds, in code, a popup form for changing one of the device's wireless networks: the main 2.4
 * GHz network, the guest 2.4 GHz network, or the 5 GHz network when the connection info has one.
 * The form covers the name, password and security type, plus an on/off switch for the guest and 5
 * GHz networks. As the user edits, the picker and switch handlers write their choices into the
 * shared commandObject. The Accept handler checks the SSID and password, adds them to that object,
 * and sends it through the ISendCommand dependency service on a background task. While the send
 * runs, the form is replaced by a waiting view, and then by a success or error message. The
 * ButtonClicked flag is shared by every button and the back key, so only one action runs at a
 * time.
 */
using Plugin.SecureStorage;
using Rollbar;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeNetworkInfoPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set true in the constructor; while it is true, OnBackButtonPressed only swallows the
        /// press.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// One-shot guard shared by Accept, Cancel, Continue and the back key. Accept clears it one
        /// second after it finishes. Cancel and Continue leave it set because they close the popup.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Label text of the selected network item, or "N/A" when nothing is selected. It starts as
        /// "2.4 GHz". Accept compares it with "2.4 GHz" to decide whether the stored ssid property
        /// is updated.
        /// </summary>
        public string network { get; set; }
        /// <summary>
        /// Holds the security picker's label text, not the value sent. It stays null until that
        /// picker is first changed.
        /// </summary>
        public string encryption { get; set; }
        /// <summary>
        /// True only while a real security type is chosen ("N/A" clears it). Combined with any
        /// choice other than "Open", it makes Accept require a new password.
        /// </summary>
        public bool encryption_set { get; set; }
        /// <summary>
        /// Result of the latest Accept check; Accept sends only when it is true. It starts true, so
        /// pressing Accept with both text fields empty sends whatever the pickers and switch have
        /// set.
        /// </summary>
        public bool ValidCommand { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// The request being assembled. It is replaced by a fully addressed instance partway
        /// through the constructor. The handlers read this property when they run, so after that
        /// point they write to the new instance.
        /// </summary>
        public CommandObject commandObject { get; set; }
        public ChangeNetworkInfoPopup(ConnectInformation connectInformation, string desiredNetwork)
        {
            // Any failure while building the page, such as a null desiredNetwork reaching Equals,
            // is caught at the bottom. It is logged to Rollbar and, if enabled, shown as an error
            // popup.
            try
            {
                // Must run first: it creates the stack and the SSIDError, PasswordError and
                // FieldError labels that the layout and the Accept handler use.
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                // Handler writes made during construction, such as the Enable value from syncing
                // the guest switch, land on this instance, which is replaced further down.
                commandObject = new CommandObject();
                ValidCommand = true;
                preventBackButton = true;
                network = "2.4 GHz";
                ButtonClicked = false;

                Picker NetworkPicker = new Picker { Title = "Select Network", FontSize = App.fontSize, VerticalOptions = LayoutOptions.CenterAndExpand };
                NetworkPicker.Items.Add("2.4 GHz");
                NetworkPicker.Items.Add("2.4 GHz Guest Network");
                // The 5 GHz item is offered only when the connection info reports a 5 GHz network.
                // This is also what lets the 5 GHz branch of the network handler read
                // wifi5ghz.disabled without a null check.
                if (connectInformation.auth.wifi5ghz != null)
                {
                    NetworkPicker.Items.Add("5 GHz");
                }

                Entry SSIDEntry = new Entry
                {
                    Placeholder = "Enter new network name (SSID)",
                    FontSize = App.fontSize,
                    IsTextPredictionEnabled = false,
                    IsSpellCheckEnabled = false,
                    IsPassword = false,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    BackgroundColor = Color.White
                };

                // The security picker shows or hides this field, and Accept ignores its text while
                // it is hidden.
                Entry passwordEntry = new Entry
                {
                    Placeholder = "Enter new network password",
                    FontSize = App.fontSize,
                    Keyboard = Keyboard.Default,
                    IsTextPredictionEnabled = false,
                    IsSpellCheckEnabled = false,
                    TextColor = Color.FromHex("#565656"),
                    BackgroundColor = Color.White
                };

                Picker EncryptionPicker = new Picker { Title = "Select Security Type", FontSize = App.fontSize, VerticalOptions = LayoutOptions.CenterAndExpand };
                EncryptionPicker.Items.Add("N/A");
                EncryptionPicker.Items.Add("Open");
                EncryptionPicker.Items.Add("WPA-PSK (TKIP)");
                EncryptionPicker.Items.Add("WPA2-PSK (AES)");
                EncryptionPicker.Items.Add("WPA-PSK (TKIP) & WPA2-PSK (AES)");
                // Maps the chosen label to the command's Encrypt value. "Open" gives "OPEN" and
                // hides the password field. The three WPA items give "WPA", "WPA2" and "WPA/WPA2"
                // and show the field. "N/A" clears Encrypt and encryption_set but leaves the
                // password field's visibility as it was.
                EncryptionPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        if (EncryptionPicker.SelectedIndex == -1)
                        {
                            network = "N/A";
                        }
                        else
                        {
                            encryption = EncryptionPicker.Items[EncryptionPicker.SelectedIndex];
                            if (encryption.Equals("Open"))
                            {
                                commandObject.Encrypt = "OPEN";
                                encryption_set = true;
                                passwordEntry.IsVisible = false;
                            }
                            else if (encryption.Equals("WPA-PSK (TKIP)"))
                            {
                                commandObject.Encrypt = "WPA";
                                encryption_set = true;
                                passwordEntry.IsVisible = true;
                            }
                            else if (encryption.Equals("WPA2-PSK (AES)"))
                            {
                                commandObject.Encrypt = "WPA2";
                                encryption_set = true;
                                passwordEntry.IsVisible = true;
                            }
                            else if (encryption.Equals("WPA-PSK (TKIP) & WPA2-PSK (AES)"))
                            {
                                commandObject.Encrypt = "WPA/WPA2";
                                encryption_set = true;
                                passwordEntry.IsVisible = true;
                            }
                            else
                            {
                                commandObject.Encrypt = null;
                                this.encryption_set = false;
                            }
                            ValidCommand = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in this handler are always logged to Rollbar. They are printed
                        // and shown in a popup only when App.displayErrorMSG is set; the other
                        // handlers follow the same pattern.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };


                // The label and switch start hidden and are shown only for the guest and 5 GHz
                // networks; the main 2.4 GHz network has no on/off control here.
                Label enableNetworkLabel = new Label
                {
                    Text = "Disabled",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.Start
                };
                Switch enableNetwork = new Switch
                {
                    BackgroundColor = Color.Transparent,
                    IsToggled = false,
                    HorizontalOptions = LayoutOptions.Start,
                    IsVisible = false
                };
                // Writes "yes" or "no" into commandObject.Enable. Toggled also fires when code
                // sets IsToggled to a different value, so syncing the switch to the device's
                // current state writes Enable too.
                enableNetwork.Toggled += (sender, e) =>
                {
                    try
                    {
                        if (e.Value)
                        {
                            ValidCommand = true;
                            enableNetworkLabel.Text = "Enabled";
                            commandObject.Enable = "yes";
                        }
                        else
                        {
                            ValidCommand = true;
                            enableNetworkLabel.Text = "Disabled";
                            commandObject.Enable = "no";
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };

                // Preselects the network the caller asked for. This runs before the network
                // picker's handler is attached, so the guest branch repeats that handler's work by
                // hand. It sets network and syncs the switch to auth.guest2ghz.disabled, where the
                // string "false" means enabled. Any value other than "2.4" or "Guest" leaves the
                // picker unselected.
                if (desiredNetwork.Equals("2.4"))
                {
                    NetworkPicker.SelectedItem = NetworkPicker.Items[0];
                }
                else if (desiredNetwork.Equals("Guest"))
                {
                    NetworkPicker.SelectedItem = NetworkPicker.Items[1];
                    network = "2.4 GHz Guest Network";
                    if (connectInformation.auth.guest2ghz.disabled == "false")
                    {
                        enableNetwork.IsToggled = true;
                        enableNetworkLabel.Text = "Enabled";
                    }
                    else
                    {
                        enableNetwork.IsToggled = false;
                        enableNetworkLabel.Text = "Disabled";
                    }
                }

                Button AcceptButton = new Button
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10)
                };

                Button CancelButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                // Closes the popup. The guard stops a double tap from popping twice, and any
                // exception from PopAsync is ignored.
                CancelButton.Clicked += (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        try
                        {
                            PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                };

                // Added to the layout only after a send completes, whatever the outcome. It closes
                // the popup under the same guard as Cancel.
                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                ContinueButton.Clicked += (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        try
                        {
                            PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                };

                // Sets ChangeNetwork to "wifi2ghz", "guest2ghz" or "wifi5ghz", and shows the
                // switch for the last two. Example: pick the guest network while
                // guest2ghz.disabled is "true" and the switch is on. IsToggled becomes false,
                // Toggled fires and writes Enable "no", and the branch then resets Enable to null,
                // so only a later user toggle is sent.
                NetworkPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        if (NetworkPicker.SelectedIndex == -1)
                        {
                            network = "N/A";
                        }
                        else
                        {
                            network = NetworkPicker.Items[NetworkPicker.SelectedIndex];
                            if (network.Equals("2.4 GHz"))
                            {
                                // For the main network the switch is hidden and Enable cleared, so
                                // no on/off change is sent.
                                enableNetwork.IsVisible = false;
                                enableNetworkLabel.IsVisible = false;
                                this.commandObject.Enable = null;
                                this.commandObject.ChangeNetwork = "wifi2ghz";
                            }
                            else if (network.Equals("2.4 GHz Guest Network"))
                            {
                                enableNetworkLabel.IsVisible = true;
                                enableNetwork.IsVisible = true;
                                this.commandObject.ChangeNetwork = "guest2ghz";
                                if (connectInformation.auth.guest2ghz.disabled == "false")
                                {
                                    enableNetwork.IsToggled = true;
                                    enableNetworkLabel.Text = "Enabled";
                                }
                                else
                                {
                                    enableNetwork.IsToggled = false;
                                    enableNetworkLabel.Text = "Disabled";
                                }
                                this.commandObject.Enable = null;
                            }
                            else if (network.Equals("5 GHz"))
                            {
                                enableNetworkLabel.IsVisible = true;
                                enableNetwork.IsVisible = true;
                                this.commandObject.ChangeNetwork = "wifi5ghz";
                                // Unlike the guest branch, Enable is not reset afterwards. If
                                // syncing the switch changed its state, the value that Toggled
                                // wrote stays on the command.
                                if (connectInformation.auth.wifi5ghz.disabled == "false")
                                {
                                    enableNetwork.IsToggled = true;
                                    enableNetworkLabel.Text = "Enabled";
                                }
                                else
                                {
                                    enableNetwork.IsToggled = false;
                                    enableNetworkLabel.Text = "Disabled";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };

                // These views are built now but added to the stack only by Accept. The waiting
                // text and spinner appear while sending, then the success or error label.
                Label WaitingLabel = new Label
                {
                    Text = "Please wait for ConnecT to change the network settings...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true
                };

                Label SuccessLabel = new Label
                {
                    Text = "The network information has been changed. You will have to connect to the network with the new information.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                Label ErrorLabel = new Label
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                // For the WF2-TH2 model read from secure storage, the device name in the waiting
                // text is replaced. HasKey is checked first, so GetValue is only read when the key
                // exists.
                if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
                {
                    String text = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                    WaitingLabel.Text = text;
                }

                // A random number from 0 to 998 (Next's upper bound is exclusive), sent as text in
                // resourceid.
                var ticket = new Random().Next(0, 999).ToString();
                // Read from the application's Properties dictionary; "as string" yields null if a
                // stored value is not a string.
                string Device_Password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                string ip = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;
                // Replaces the earlier commandObject. From here on every handler writes to this
                // addressed instance, which defaults to the main 2.4 GHz network. Nothing set on
                // the old instance is carried over.
                commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = ip , resourceid = ticket , admin_Password = Device_Password , ChangeNetwork = "wifi2ghz" };

                // Matches the guest preselection above, which ran before this command existed: it
                // shows the switch and targets "guest2ghz". Enable stays unset, so no on/off
                // change is sent unless the user flips the switch.
                if (desiredNetwork.Equals("Guest"))
                {
                    enableNetworkLabel.IsVisible = true;
                    enableNetwork.IsVisible = true;
                    this.commandObject.ChangeNetwork = "guest2ghz";
                }

                this.stack.Children.Add(NetworkPicker);
                this.stack.Children.Add(enableNetworkLabel);
                this.stack.Children.Add(enableNetwork);
                this.stack.Children.Add(SSIDEntry);
                this.stack.Children.Add(passwordEntry);
                this.stack.Children.Add(EncryptionPicker);

                // No column definitions are added, so the grid creates them as needed. Cancel sits
                // in column 0 on the left and Accept in column 1.
                Grid buttongrid = new Grid { Padding = new Thickness(20, 10, 20, 0) };
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(AcceptButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);
                this.stack.Children.Add(buttongrid);

                // Validates the input, writes SSID and Key into commandObject, sends it and shows
                // the outcome. As an async event handler, its own try/catch is all that keeps an
                // exception from escaping.
                AcceptButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            NetworkPicker.Unfocus();
                            string Key = passwordEntry.Text;
                            string Ssid = SSIDEntry.Text;
                            string pendingSsid = null;

                            // Empty fields become null so "not entered" has one form. When the
                            // password field is hidden (Open security), any typed key is dropped,
                            // along with a key left on the command by an earlier attempt.
                            if (Key != null && Key.Length == 0) Key = null;
                            if (Ssid != null && Ssid.Length == 0) Ssid = null;
                            if (!passwordEntry.IsVisible) { Key = null; commandObject.Key = null; }
                            // Both fields were given. The SSID must be 4 to 32 characters and the
                            // key at least 8; a field that fails is cleared and its error shown.
                            // Example: SSID "Home" (4 characters) and key "abc12345" (8) both
                            // pass, while SSID "abc" gets the minimum-length message.
                            if (Key != null && Ssid != null && Key.Length != 0 && Ssid.Length != 0)
                            {
                                if (Key.Length != 0 && Ssid.Length != 0)
                                {
                                    if (Ssid != null)
                                    {
                                        if (Ssid.Length > 32)
                                        {
                                            SSIDEntry.Text = "";
                                            SSIDError.Text = "SSID can not exceed 32 characters.";
                                            FieldError.IsVisible = false;
                                            ValidCommand = false;
                                            SSIDError.IsVisible = true;
                                        }
                                        else if (Ssid.Length < 4)
                                        {
                                            SSIDEntry.Text = "";
                                            SSIDError.Text = "SSID must be at least 4 characters.";
                                            ValidCommand = false;
                                            FieldError.IsVisible = false;
                                            SSIDError.IsVisible = true;
                                        }
                                        else
                                        {
                                            commandObject.SSID = Ssid;
                                            SSIDError.IsVisible = false;

                                            // Only a change to the main 2.4 GHz network updates
                                            // the stored "ssid" property. After a successful send it
                                            // is set to the value LoginInformation derives from the
                                            // new SSID. Guest and 5 GHz changes leave it alone.
                                            if (network.Equals("2.4 GHz"))
                                            {
                                                LoginInformation loginInformation2 = new LoginInformation(Ssid);
                                                pendingSsid = loginInformation2._password;
                                            }
                                        }
                                    }
                                    if (Key != null)
                                    {
                                        if (Key.Length < 8)
                                        {
                                            FieldError.IsVisible = false;
                                            ValidCommand = false;
                                            PasswordError.IsVisible = true;
                                            passwordEntry.Text = "";
                                        }
                                        else
                                        {
                                            commandObject.Key = Key;
                                            PasswordError.IsVisible = false;
                                        }
                                    }
                                    // In this branch ValidCommand goes back to true only when
                                    // neither error label is visible, which also undoes a false
                                    // left by an earlier attempt.
                                    if (!SSIDError.IsVisible && !PasswordError.IsVisible)
                                    {
                                        ValidCommand = true;
                                    }
                                }
                            }
                            else
                            {
                                // At most one field was given. Each present field is checked on
                                // its own with the same limits and an absent one is skipped, so
                                // changing only the name, only the password, or neither passes
                                // here.
                                if (Ssid != null)
                                {
                                    if (Ssid.Length > 32)
                                    {
                                        SSIDEntry.Text = "";
                                        SSIDError.Text = "SSID can not exceed 32 characters.";
                                        FieldError.IsVisible = false;
                                        ValidCommand = false;
                                        SSIDError.IsVisible = true;
                                    }
                                    else if (Ssid.Length < 4)
                                    {
                                        if (Ssid.Length != 0 || Key == null || Key.Length == 0)
                                        {
                                            SSIDEntry.Text = "";
                                            SSIDError.Text = "SSID must be at least 4 characters.";
                                            FieldError.IsVisible = false;
                                            SSIDError.IsVisible = true;
                                            PasswordError.IsVisible = false;
                                            ValidCommand = false;
                                        }                                        
                                    }
                                    else if (!String.IsNullOrWhiteSpace(Ssid))
                                    {
                                        commandObject.SSID = Ssid;
                                        ValidCommand = true;

                                        if (network.Equals("2.4 GHz"))
                                        {
                                            LoginInformation loginInformation2 = new LoginInformation(Ssid);
                                            pendingSsid = loginInformation2._password;
                                        }
                                    }
                                }
                                // The password is checked only while its field is shown.
                                if (passwordEntry.IsVisible == true && Key != null)
                                {
                                    if (Key.Length < 8)
                                    {
                                        if (Key.Length != 0 || Ssid == null || Ssid.Length == 0)
                                        {
                                            FieldError.IsVisible = false;
                                            SSIDError.IsVisible = false;
                                            ValidCommand = false;
                                            PasswordError.IsVisible = true;
                                            passwordEntry.Text = "";
                                        }
                                    }
                                    else if (!String.IsNullOrWhiteSpace(Key))
                                    {
                                        commandObject.Key = Key;
                                        ValidCommand = true;
                                    }
                                }
                            }
                            // Changing security to anything but Open needs a new password,
                            // whichever branch ran, and the message goes in the SSID error label.
                            // Example: WPA2 chosen with only a new SSID sets ValidCommand false,
                            // and nothing is sent.
                            if (encryption_set && encryption != "Open" && String.IsNullOrWhiteSpace(Key))
                            {
                                SSIDError.Text = "You must enter a new password when changing the network security.";
                                FieldError.IsVisible = false;
                                SSIDError.IsVisible = true;
                                PasswordError.IsVisible = false;
                                ValidCommand = false;
                            }
                            // Hides the whole form, including the button grid, then appends the
                            // waiting label and spinner below it.
                            if (ValidCommand)
                            {
                                FieldError.IsVisible = false;
                                SSIDError.IsVisible = false;
                                PasswordError.IsVisible = false;
                                passwordEntry.IsVisible = false;
                                NetworkPicker.IsVisible = false;
                                EncryptionPicker.IsVisible = false;
                                enableNetwork.IsVisible = false;
                                enableNetworkLabel.IsVisible = false;
                                SSIDEntry.IsVisible = false;
                                buttongrid.IsVisible = false;
                                AcceptButton.IsVisible = false;
                                CancelButton.IsVisible = false;
                                stack.Children.Add(WaitingLabel);
                                stack.Children.Add(activityIndicator);
                                // SendCommand runs on a thread-pool thread so the UI stays
                                // responsive. Any exception becomes a response whose task is
                                // "failed", so the code after the await always has a result. The
                                // await resumes on the UI context, which is what lets it update
                                // views.
                                ResponseObject result = await Task.Run(() =>
                                {
                                    try
                                    {
                                        return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                    }
                                    catch (Exception)
                                    {
                                        ResponseObject error = new ResponseObject();
                                        error.task = "failed";
                                        return error;
                                    }
                                });
                                // Only a task of exactly "success" counts; anything else,
                                // including a failed send, shows the error label. Both paths add
                                // Continue, the only way left to close the popup because the back
                                // key is blocked.
                                if (result.task == "success")
                                {
                                    // pendingSsid is set only when a new main-network SSID was
                                    // accepted, so the stored property changes only after the
                                    // device reports success.
                                    if (pendingSsid != null) Xamarin.Forms.Application.Current.Properties["ssid"] = pendingSsid;
                                    WaitingLabel.IsVisible = false;
                                    activityIndicator.IsVisible = false;
                                    activityIndicator.IsRunning = false;
                                    activityIndicator.IsEnabled = false;
                                    stack.Children.Add(SuccessLabel);
                                    stack.Children.Add(ContinueButton);
                                }
                                else
                                {
                                    WaitingLabel.IsVisible = false;
                                    activityIndicator.IsVisible = false;
                                    activityIndicator.IsRunning = false;
                                    activityIndicator.IsEnabled = false;
                                    stack.Children.Add(ErrorLabel);
                                    stack.Children.Add(ContinueButton);
                                }
                            }
                            // One-shot timer (returning false stops it) that clears the guard one
                            // second later. After a validation error, the user can then correct
                            // the fields and press Accept again.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        }
                        // The same reset follows an exception, so Accept still responds
                        // afterwards.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Every path returns true, which tells the platform the press was handled, so the popup
        /// stays open. Because the constructor sets preventBackButton, nothing else happens; if it
        /// were false, the first press would close the popup under the shared guard.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        PopupNavigation.Instance.PopAsync();
                    }
                    catch { }
                    return true;
                }
                return true;
            }
            return true;
        }
    }
}
