/*
 * Shows a popup for editing one saved WiFi network: it builds the form in code inside the
 * XAML-defined stack, sends the changes to the device through ISendCommand, then swaps the form
 * for a progress, success or error view. The constructor fills a CommandObject that the security
 * and priority pickers write into through closures, and the Accept handler adds the SSID and
 * password before sending it off the UI thread. One ButtonClicked flag is shared by Accept, Cancel
 * and Continue, so only one tap is acted on at a time; the Accept path clears it one second after
 * a send finishes. Cancel, Continue and the hardware back button all close the popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Plugin.SecureStorage;
using Rollbar;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateWiFiPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Shared guard for every button handler here. It is set on the first tap and checked on
        /// entry, so a second tap while a pop or send is under way returns at once. Only the Accept
        /// path clears it again.
        /// </summary>
        public bool ButtonClicked { set; get; }
        public string imagePath { set; get; }

        /// <summary>
        /// Builds the whole form in code. Any exception while building is caught below, and because
        /// the form is only added to the stack at the very end, a failure before those Add calls
        /// leaves the popup without the form.
        /// </summary>
        public UpdateWiFiPopup(SavedNetworks savedNetwork)
        {
            try
            {
                // Must run before anything else, because it loads the XAML that defines the title
                // and stack elements used below.
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                title.TextColor = DalvotraColors.DalvotraBlue();

                // This first instance is replaced by the assignment further down. The picker
                // handlers capture the variable, not this object, so when a user later changes a
                // picker they write into the replacement.
                var commandObject = new CommandObject();

                var networkLabel = new Label()
                {
                    Text = "Network Name (SSID)",
                    FontSize = App.fontSize,
                    Margin = new Thickness(10, 0, 0, 5)
                };
                var networkValue = new Label()
                {
                    Text = savedNetwork.ssid,
                    FontSize = App.fontSize,
                    Margin = new Thickness(15, 0, 0, 5)
                };
                var Password = new Label()
                {
                    Text = "Password",
                    FontSize = App.fontSize,
                    Margin = new Thickness(10, 0, 0, 5)
                };
                // IsPassword is false, so the typed key is shown as plain text.
                var passwordEntry = new Entry()
                {
                    Placeholder = "Update Network Password",
                    FontSize = App.fontSize,
                    IsPassword = false,
                    Margin = new Thickness(15, 0, 0, 5)
                };
                var securityLabel = new Label()
                {
                    Text = "Security",
                    FontSize = App.fontSize,
                    Margin = new Thickness(10, 0, 0, 5)
                };
                var securityPicker = new Picker()
                {
                    Title = "Select Security",
                    FontSize = App.fontSize,
                    Margin = new Thickness(15, 0, 0, 5)
                };
                // These strings are copied verbatim into commandObject.encryption when the user
                // picks one.
                securityPicker.ItemsSource = new List<String>()
                {
                    "OPEN",
                    "WPA/WPA2",
                    "WPA2",
                    "WPA",
                    "WEP",
                };
                securityPicker.SelectedIndexChanged += (sender, e) =>
                {
                    commandObject.encryption = securityPicker.Items[securityPicker.SelectedIndex];
                };
                var optionLabel = new Label()
                {
                    Text = "Connection Priority",
                    FontSize = App.fontSize,
                    Margin = new Thickness(10, 0, 0, 5)
                };
                var optionPicker = new Picker()
                {
                    Title = "Select Priority",
                    FontSize = App.fontSize,
                    Margin = new Thickness(15, 0, 0, 5)
                };
                optionPicker.ItemsSource = new List<String>()
                {
                    "FIRST CHOICE",
                    "SECOND CHOICE",
                    "NEVER",
                };

                // Preselects the network's current priority, and any other autoconnect value
                // leaves nothing selected. This runs before the SelectedIndexChanged handler is
                // attached, so the preselection alone never writes autoconnect into commandObject.
                // If savedNetwork.autoconnect is null, Equals throws and the outer catch takes
                // over.
                if (savedNetwork.autoconnect.Equals("FIRST CHOICE"))
                {
                    optionPicker.SelectedIndex = 0;
                }
                else if (savedNetwork.autoconnect.Equals("SECOND CHOICE"))
                {
                    optionPicker.SelectedIndex = 1;
                }
                else if (savedNetwork.autoconnect.Equals("NEVER"))
                {
                    optionPicker.SelectedIndex = 2;
                }

                optionPicker.SelectedIndexChanged += (sender, e) =>
                {
                    commandObject.autoconnect = optionPicker.Items[optionPicker.SelectedIndex];
                };

                var AcceptButton = new Button()
                {
                    Text = "Accept",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                var CancelButton = new Button()
                {
                    Text = "Cancel",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                // Closes the popup without sending anything. Exceptions from the pop are
                // swallowed.
                CancelButton.Clicked += async (sender, e) =>
                {
                    if (ButtonClicked)
                    {
                        return;
                    }
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                    }
                };
                var ContinueButton = new Button()
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                // Only added after a send attempt and behaves like Cancel. Because the Accept path
                // leaves ButtonClicked true for one second, taps in that first second are ignored.
                ContinueButton.Clicked += async (sender, e) =>
                {
                    if (ButtonClicked)
                    {
                        return;
                    }
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                    }
                };
                var WaitingLabel = new Label()
                {
                    Text = "Please wait for the ConnecT to update the WiFi network...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };
                var activityIndicator = new ActivityIndicator()
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true
                };
                var SuccessLabel = new Label()
                {
                    Text = "The network has been updated.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };
                var ErrorLabel = new Label()
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                // For model WF2-TH2 the waiting text names Roadlink instead. HasKey is checked
                // first, so Equals is only called when a stored model exists.
                if (CrossSecureStorage.Current.HasKey("ModelValue") &&
                    CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
                {
                    WaitingLabel.Text = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                }

                //Setting Resource ID & Password
                var resourceid = new Random().Next(0, 999).ToString();
                // Both values come from Application.Current.Properties. The indexer throws if a
                // key is absent, which lands in the outer catch before any form is shown, and a
                // non-string value becomes null through the as cast.
                String adminpassword = Application.Current.Properties["password"] as String;
                String IPAddress = Application.Current.Properties["ConnectIP"] as String;

                // Replaces the earlier instance with the routing and admin fields. resourceid is a
                // random whole number from 0 to 998 as text, for example "417", because Next
                // excludes its upper bound of 999.
                commandObject = new CommandObject()
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = IPAddress,
                    resourceid = resourceid,
                    admin_Password = adminpassword,
                    UpdateSavedNetwork = "yes",
                };

                // Has one row 50 units high. The Add calls at the end place Cancel in column 0 and
                // Accept in column 1, and the grid creates both columns itself.
                var buttongrid = new Grid()
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions = {
    new RowDefinition { Height = new GridLength(50) },
  }
                };

                // Declared as null first so the lambda can refer to itself and unsubscribe on
                // first use.
                EventHandler acceptButtonClicked = null;
                acceptButtonClicked = async (sender, e) =>
                {
                    if (ButtonClicked)
                    {
                        return;
                    }
                    ButtonClicked = true;
                    // After this, Accept never fires again for this popup, even if the send fails,
                    // so a new attempt needs a new popup.
                    AcceptButton.Clicked -= acceptButtonClicked;
                    try
                    {
                        //Setting Password
                        if (passwordEntry.Text != null && passwordEntry.Text.Length >= 8)
                        {
                            // A password that is empty or shorter than 8 characters leaves key
                            // unset, so the update goes out without a new key. For example,
                            // "abc123" (6 characters) is dropped and "abcd1234" is sent.
                            commandObject.key = passwordEntry.Text;
                        }
                        // The SSID comes from the saved network rather than from user input, so it
                        // can't be changed here.
                        commandObject.ssid = savedNetwork.ssid;

                        //Hide Popup and Show Progress
                        networkLabel.IsVisible = false;
                        // Hides the form instead of removing it, then appends the progress
                        // controls below it in the same stack.
                        networkValue.IsVisible = false;
                        Password.IsVisible = false;
                        passwordEntry.IsVisible = false;
                        securityLabel.IsVisible = false;
                        securityPicker.IsVisible = false;
                        optionLabel.IsVisible = false;
                        optionPicker.IsVisible = false;
                        buttongrid.IsVisible = false;
                        stack.Children.Add(WaitingLabel);
                        stack.Children.Add(activityIndicator);

          //Send command to ConnecT
                        var response = await Task.Run(() =>
                        {
                            // SendCommand runs on a worker thread so the activity indicator keeps
                            // spinning. The await resumes on the UI thread, which the stack edits
                            // below rely on.
                            return Xamarin.Forms.DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                        });

                        // Only a task value of exactly "success" counts, and any other value shows
                        // the error message. A null response or task throws and goes to the catch.
                        if (response.task.Equals("success"))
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
                        // Returning false makes the timer run once, so ButtonClicked clears one
                        // second later and only then does Continue react.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        stack.Children.Add(ErrorLabel);
                        stack.Children.Add(ContinueButton);
                        // Logs the exception at Error level to Rollbar whether or not
                        // displayErrorMSG is set. The popup message below is shown only when that
                        // flag is set.
                        Rollbar.RollbarLocator.RollbarInstance.Log(
                            Rollbar.ErrorLevel.Error,
                            ex
                        );
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            // Pushes the error popup on top of this one, which stays open showing
                            // the error label and Continue.
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        // Clears the flag so Continue still works after an exception. Accept stays
                        // unsubscribed.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                //The code that orders the content layout.
                buttongrid.Children.Add(AcceptButton, 1, 0);
     buttongrid.Children.Add(CancelButton, 0, 0);
                stack.Children.Add(networkLabel);
                stack.Children.Add(networkValue);
                stack.Children.Add(Password);
                stack.Children.Add(passwordEntry);
                stack.Children.Add(securityLabel);
                stack.Children.Add(securityPicker);
                stack.Children.Add(optionLabel);
                stack.Children.Add(optionPicker);
                stack.Children.Add(buttongrid);
                AcceptButton.Clicked += acceptButtonClicked;
            }
            catch (Exception ex)
            {
                // Constructor failures are not sent to Rollbar. They are only printed and shown
                // when displayErrorMSG is set, and the push isn't awaited because a constructor
                // can't await.
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    var page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(page, true);
                }
            }
        }

        /// <summary>
        /// Both lifecycle overrides only call the base class.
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
        /// Returning true marks the back press as handled, so the popup closes only through its own
        /// PopAsync call. This pop does not check ButtonClicked.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {
            }
            return true;
        }
    }
}
