/*
 * Shows a popup that asks a device at the stored connect IP to scan for WiFi networks, lets the
 * user pick one and give a key, then sends that network to the device for an update. The
 * constructor builds every control in code and wires them with local closures that share the SSID
 * dictionary, the command object, the host IP and the popup's properties. A one-shot 300 ms timer
 * runs the scan handler: it sends a scan command, polls for scan results and then fills the
 * picker. The accept handler checks the choice and the password before sending the second command,
 * and the cancel and continue buttons all close the popup through one shared handler.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using System.Net.Sockets;
using Dalvotra.Utility;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DalvotraScanPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		/// <summary>
		/// Read by OnBackButtonPressed; the constructor sets it to true, so the hardware back
		/// button is consumed without closing the popup.
		/// </summary>
		public bool preventBackButton { get; set; }
		/// <summary>
		/// SSID picked in the picker; "N/A" is the sentinel the accept handler treats as "nothing
		/// chosen yet".
		/// </summary>
		public string wifiChosen { get; set; }
		/// <summary>
		/// Encryption type of the chosen SSID; the value "OPEN" means no password is required and
		/// no key is sent.
		/// </summary>
		public string encryption { get; set; }
		public string imagePath { get; set; }
		/// <summary>
		/// Scan results. They start out as the ones passed to the constructor and are replaced by
		/// the results of the polling loop in the scan handler.
		/// </summary>
		public ScanResponse[] scanListReponse { get; set; }
		/// <summary>
		/// Set to true by the handler behind the cancel and continue buttons just before the popup
		/// is popped.
		/// </summary>
		public bool ConnectionSucessful { get; set; }


        /// <summary>
        /// Only the scan array of connectInformation is read here.
        /// </summary>
        public DalvotraScanPopup(ConnectInformation connectInformation)
        {
            InitializeComponent();
            imagePath = "Dalvotra.images.";
            preventBackButton = true;
            wifiChosen = "N/A";
            scanListReponse = connectInformation.scan;

            // Maps each picker label to its raw SSID, so a label carrying the lock glyph can be
            // turned back into the SSID that is sent.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Label ScanLabel = new Label
            {
                Text = "Would you like to scan for Wifi in order to do an upate?",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid buttongrid = new Grid();

            Button yesButton = new Button
            {
                Text = "Yes",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0,0,0,10),
                
            };
            Button acceptButton = new Button
            {
                Text = "Accept",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                
            };
            Button cancelButton2 = new Button
            {
                Text = "Cancel",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };
            Button cancelButton = new Button
            {
                Text = "Cancel",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };
            cancelButton.Clicked += CancelButton_Clicked;
            cancelButton2.Clicked += CancelButton_Clicked;
            Button ContinueButton = new Button
            {
                Text = "Continue",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
            };
            ContinueButton.Clicked += CancelButton_Clicked;
            Entry passwordEntry = new Entry
            {
                Placeholder = "Enter network password",
                IsPassword = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                IsVisible = false,
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
                BackgroundColor = Color.White
            };
            Picker WifiSourcePicker = new Picker
            {
                Title = "Select WiFi Network",
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Runs when a network is picked. It resolves the label to an SSID, copies that
            // network's encrypt value and shows the password entry unless the network is "OPEN".
            WifiSourcePicker.SelectedIndexChanged += (sender, e) =>
            {
                string selected = WifiSourcePicker.Items[WifiSourcePicker.SelectedIndex];
                wifiChosen = dictionary[selected];
                // If several scan entries share the SSID, the last match sets the encryption.
                foreach (ScanResponse i in scanListReponse)
                {
                    if (i.SSID == wifiChosen)
                    {
                        encryption = i.encrypt;
                    }
                }
                if (encryption != "OPEN")
                {
                    passwordEntry.IsVisible = true;
                }
                else
                {
                    passwordEntry.IsVisible = false;
                }
            };
            // Row 0 of the first grid holds Yes in column 0 and Cancel in column 1.
            buttongrid.Padding = new Thickness(20, 10, 20, 0);
            buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttongrid.Children.Add(yesButton, 0, 0);
            buttongrid.Children.Add(cancelButton, 1, 0);

            Grid buttongrid2 = new Grid();
            buttongrid2.Padding = new Thickness(20, 10, 20, 0);
            buttongrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            // The second grid swaps the order: Cancel goes in column 0 and Accept in column 1.
            buttongrid2.Children.Add(acceptButton, 1, 0);
            buttongrid2.Children.Add(cancelButton2, 0, 0);

            Label ScanningLabel = new Label
            {
                Text = "Scanning for networks...",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            ActivityIndicator ScanningIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true,
                IsRunning = true
            };
            Label WaitingLabel = new Label
            {
                Text = "Waiting for a response...",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true,
                IsRunning = true
            };

            Label SuccessLabel = new Label
            {
                Text = "Your device is connecting to the chosen network in order to do an update. This may take at least 5 minutes.",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };

            Label ErrorLabel = new Label
            {
                Text = "There was an error communicating to the device. Please try again later.",
                TextColor = Color.FromHex("#565656"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center
            };

            // The same Random instance is reused when the accept handler creates its own resource
            // id.
            Random rand1 = new Random();
            // Next(0, 999) excludes the upper bound, so the id is a string from "0" to "998", for
            // example "417".
            string resourceValue = rand1.Next(0, 999).ToString();
            // Properties is keyed by string, so a missing "ConnectIP" entry throws here. The as
            // cast yields null if the stored value is not a string.
            string hostIP = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;

            // The closures below capture this variable, not the object, so the reassignment in the
            // accept handler is what its later Task.Run sends.
            CommandG3 commandObject = new CommandG3
            {
                resourceid = resourceValue,
                G3CommandObject = new G3CommandObject(),
            };


            // Scan flow: send ScanWifi, poll for results, then either fill the picker or show the
            // error label with Continue. It is called by the timer at startup as well as by the
            // Yes button.
            async void yesButton_Clicked(object sender, EventArgs e)
            {
                ScanLabel.IsVisible = false;
                buttongrid.IsVisible = false;
                stack.Children.Remove(buttongrid);
                commandObject.G3CommandObject.ScanWifi = "yes";
                // The send runs off the UI thread, and any exception becomes a "failed" response,
                // so the UI always reaches the success or error branch.
                var response = await Task.Run(() => {
                    try
                    {
                        return DependencyService.Get<ISendCommand>()
                                   .SendCommandAtmel(commandObject, hostIP);
                    }
                    catch (Exception)
                    {
                        return new ResponseObject { task = "failed" };
                    }
                });
                if (response.task == "success")
                {
                    int count = 0;
                    ConnectInformation connectInformation3 = new ConnectInformation();
                    // At most eight polls (count 0 through 7), each after an 8-second delay, so
                    // finding nothing takes at least about 64 seconds. Setting count to 10 on
                    // success ends the loop early.
                    while (count <= 7)
                    {
                        try
                        {
                            var source = new System.Threading.CancellationTokenSource();
                            ConnectInformation result3 = await Task.Run(async () =>
                            {
                                // The token source is never cancelled, so each delay always runs
                                // its full 8 seconds.
                                await Task.Delay(TimeSpan.FromSeconds(8), source.Token);
                                return DependencyService.Get<IGetDalvotraInfo>().GetDalvotraInformation(hostIP);
                            });
                            // A reply without scan data counts as a failed attempt, just as a
                            // thrown exception does below.
                            if (result3.scan != null)
                            {
                                connectInformation3.scan = result3.scan;
                                count = 10;
                            }
                            else
                            {
                                count++;
                            }
                        }
                        catch
                        {
                            count++;
                        }
                    }

                    // If no poll returned a scan, connectInformation3.scan stays at its default
                    // and the error label is shown instead of the picker.
                    scanListReponse = connectInformation3.scan;
                    if (scanListReponse == null)
                    {
                        ScanningLabel.IsVisible = false;
                        ScanningIndicator.IsEnabled = false;
                        ScanningIndicator.IsRunning = false;
                        ScanningIndicator.IsVisible = false;
                        stack.Children.Add(ErrorLabel);
                        stack.Children.Add(ContinueButton);
                        return;
                    }
                    // Open networks are listed under their bare SSID. Encrypted ones get two
                    // spaces and a lock glyph, for example "Home" becomes "Home  🔒". An open and a
                    // locked network with the same SSID therefore make two entries, and repeated
                    // SSIDs of the same kind overwrite one key.
                    foreach (ScanResponse i in scanListReponse)
                    {
                        if (i.encrypt == "OPEN")
                        {
                            dictionary[i.SSID] = i.SSID;
                        }
                        else
                        {
                            string wifi = "🔒";
                            // The glyph is encoded to UTF-8 bytes and decoded back before it is
                            // appended to the label.
                            byte[] a5 = Encoding.UTF8.GetBytes(wifi);
                            string locked = Encoding.UTF8.GetString(a5, 0, a5.Length);
                            dictionary[i.SSID + "  " + locked] = i.SSID;
                        }
                    }

                    // Picker items follow the order in which the dictionary enumerates its keys.
                    foreach (var x1 in dictionary.Keys)
                    {
                        WifiSourcePicker.Items.Add(x1);
                    }
                    // The scanning label and indicator were added to stack after the timer was
                    // scheduled, but the 300 ms delay means they are there before this hides them.
                    ScanningLabel.IsVisible = false;
                    ScanningIndicator.IsEnabled = false;
                    ScanningIndicator.IsRunning = false;
                    ScanningIndicator.IsVisible = false;
                    stack.Children.Add(WifiSourcePicker);
                    stack.Children.Add(passwordEntry);
                    stack.Children.Add(buttongrid2);
                    connectInformation3 = null;
                }
                else
                {
                    // Reached when the scan command itself did not return "success"; no polling is
                    // done.
                    ScanningLabel.IsVisible = false;
                    ScanningIndicator.IsEnabled = false;
                    ScanningIndicator.IsRunning = false;
                    ScanningIndicator.IsVisible = false;
                    stack.Children.Add(ErrorLabel);
                    stack.Children.Add(ContinueButton);
                }
            }
            yesButton.Clicked += yesButton_Clicked;
            // Validates in order: a network must be chosen, then a non-blank password is required
            // unless the network is "OPEN". Only then is the update command built and sent.
            acceptButton.Clicked += async (sender, e) =>
            {
                if (wifiChosen == "N/A")
                {
                    WifiSourceError.IsVisible = true;
                    PasswordError.IsVisible = false;
                }
                else
                {
                    string passwordString = passwordEntry.Text;
                    // Whitespace-only input counts as empty, and the entry is cleared so the user
                    // retypes it.
                    if (String.IsNullOrWhiteSpace(passwordString) && encryption != "OPEN")
                    {
                        PasswordError.IsVisible = true;
                        passwordEntry.Text = "";
                        WifiSourceError.IsVisible = false;

                    }
                    else
                    {
                        PasswordError.IsVisible = false;
                        WifiSourceError.IsVisible = false;
                        resourceValue = rand1.Next(0, 999).ToString();
                        // A new command with a fresh random resource id; it carries only
                        // UpdateSoftwareAtmel, so ScanWifi from the scan step is not resent.
                        commandObject = new CommandG3
                        {
                            resourceid = resourceValue,
                        };
                        commandObject.G3CommandObject = new G3CommandObject();
                        commandObject.G3CommandObject.UpdateSoftwareAtmel = new WifiConnectInformation();
                        commandObject.G3CommandObject.UpdateSoftwareAtmel.SSID = wifiChosen;
                        // For open networks Key stays unset and only SSID and Encrypt go to the
                        // device.
                        if (encryption != "OPEN")
                        {
                            commandObject.G3CommandObject.UpdateSoftwareAtmel.Key = passwordString;
                        }
                        // As in the picker handler, the last scan entry with a matching SSID sets
                        // Encrypt.
                        foreach (ScanResponse i in scanListReponse)
                        {
                            if (i.SSID == wifiChosen)
                            {
                                commandObject.G3CommandObject.UpdateSoftwareAtmel.Encrypt = i.encrypt;
                            }
                        }

                        // Inputs are hidden rather than removed, so they stay in stack but cannot
                        // be used again.
                        WifiSourcePicker.IsVisible = false;
                        passwordEntry.IsVisible = false;
                        buttongrid2.IsVisible = false;
                        stack.Children.Add(WaitingLabel);
                        stack.Children.Add(activityIndicator);
                        // This uses the same pattern as the scan send: exceptions become a
                        // "failed" response instead of escaping the async handler.
                        var response = await Task.Run(() => {
                            try
                            {
                                return DependencyService.Get<ISendCommand>()
                                                           .SendCommandAtmel(commandObject, hostIP);
                            }
                            catch (Exception)
                            {
                                return new ResponseObject { task = "failed" };
                            }
                        });

                        // Either outcome adds ContinueButton, which closes the popup through
                        // CancelButton_Clicked.
                        if (response.task == "success")
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            stack.Children.Add(SuccessLabel);
                            stack.Children.Add(ContinueButton);
                        }
                        else
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }
                    }
                }
            };
            // Returning false stops the timer after one tick, so the scan starts exactly once,
            // about 300 ms after construction, with dummy sender and args.
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                yesButton_Clicked(new object(), new EventArgs());
                return false;
            });
            stack.Children.Add(ScanningLabel);
            stack.Children.Add(ScanningIndicator);
        }

        /// <summary>
        /// Shared by both cancel buttons and ContinueButton. It sets ConnectionSucessful to true
        /// whichever of them was tapped and does not await the pop.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            ConnectionSucessful = true;
            PopupNavigation.Instance.PopAsync();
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
        /// Returning true marks the back press as handled, so the platform never closes the popup
        /// itself. It is popped here only when preventBackButton is false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (preventBackButton == false)
            {
                PopupNavigation.Instance.PopAsync();
                return true;
            }
            else
            {
                return true;
            }

        }
    }
}
