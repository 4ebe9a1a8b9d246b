/*
 * Builds a popup in code that asks for a new device IP address, checks it, and sends a
 * change-address command through the platform ISendCommand service. The constructor creates every
 * control up front but shows only the entry and the Cancel/Accept row. On Accept the input is
 * validated, the form is hidden, and a waiting label and spinner appear while the command runs on
 * a background task. The response decides whether a success or an error label is added, each
 * followed by a Continue button that closes the popup. The ButtonClicked flag debounces the
 * buttons, and exceptions are logged to Rollbar.
 */
using System;
using System.Net;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SecureStorage;
using System.Threading.Tasks;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeIPAddressPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Read by OnBackButtonPressed; the constructor sets it to true, so the back button does
        /// not close the popup unless a caller clears it.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Debounce flag: set when Accept starts, and cleared by a one-shot timer one second after
        /// Accept finishes. While it is set, both Accept and the close handler ignore taps.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }

        public ChangeIPAddressPopup(ConnectInformation connectInformation)
        {
            try
            {
                // Must run before anything else so that stack and IPError exist before controls
                // are added or shown.
                InitializeComponent();
                ButtonClicked = false;

                imagePath = "Dalvotra.images.";
                preventBackButton = true;

                Entry IPEntry = new Entry { Placeholder = "Enter new IP address. eg (192.168.0.1)", IsPassword = false, FontSize = App.fontSize, Keyboard = Keyboard.Plain, IsTextPredictionEnabled = false, IsSpellCheckEnabled = false, TextColor = Color.FromHex("#565656"), BackgroundColor = Color.White };

                Button AcceptButton = new Button { Text = "Accept", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White, Margin = new Thickness(0, 0, 0, 10) };

                Button CancelButton = new Button { Text = "Cancel", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White, Margin = new Thickness(0, 0, 0, 10) };
                CancelButton.Clicked += CancelButton_Clicked;

                Button ContinueButton = new Button { Text = "Continue", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White, Margin = new Thickness(0, 0, 0, 10) };
                // Continue shares the Cancel handler, so it also closes the popup and is ignored
                // while ButtonClicked is still set. That can be up to a second after the result
                // appears.
                ContinueButton.Clicked += CancelButton_Clicked;

                Label WaitingLabel = new Label { Text = "Please wait for ConnecT to change the IP address...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

                ActivityIndicator activityIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = Dalvotra.Utility.DalvotraColors.DalvotraBlue(), IsEnabled = true };

                Label SuccessLabel = new Label { Text = "The IP address has been changed. The system will reboot with the new IP and the app will lose connection to the ConnecT. You will have to reconnect to the ConnecT WiFi network.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

                Label ErrorLabel = new Label { Text = "There was an error communicating to the device. Please try again later.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

                // For the WF2-TH2 model the device is named Roadlink, so the device name in the
                // waiting and success texts is swapped. The error text does not name the device.
                if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue").Equals("WF2-TH2"))
                {
                    WaitingLabel.Text = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                    SuccessLabel.Text = SuccessLabel.Text.Replace("ConnecT", "Roadlink");
                }

                // Random.Next excludes its upper bound, so the resource id is a number from 0 to
                // 998 in text form.
                string id = new Random().Next(0, 999).ToString();
                // The Properties indexer throws if the key is absent, which lands in the outer
                // catch. A value that is not a string becomes null through the as cast.
                string password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                string ip = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;

                CommandObject commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = ip, resourceid = id, admin_Password = password };

                stack.Children.Add(IPEntry);

                // The grid gains its columns from the Add calls, which puts Cancel in column 0 on
                // the left and Accept in column 1 on the right.
                Grid buttongrid = new Grid { Padding = new Thickness(20, 10, 20, 0) };
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(AcceptButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);
                stack.Children.Add(buttongrid);

                AcceptButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Drops repeated taps while a previous Accept is still running or within
                        // its one-second cooldown.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            string IPValue = IPEntry.Text;

                            // Empty or whitespace input shows the error label and clears the entry
                            // without contacting the device.
                            if (string.IsNullOrWhiteSpace(IPValue))
                            {
                                IPError.IsVisible = true;
                                IPEntry.Text = "";
                            }
                            else
                            {
                                try
                                {
                                    IPAddress newaddress;

                                    // IPAddress.TryParse also accepts short forms such as "10.1"
                                    // and IPv6 text. Splitting those on '.' gives fewer than four
                                    // parts, so array[3] throws and the catch below shows the
                                    // error.
                                    if (IPAddress.TryParse(IPValue, out newaddress))
                                    {
                                        string[] array = IPValue.Split('.');

                                        int fourthdigit = 0;

                                        // If the last part is not a plain number, TryParse leaves
                                        // fourthdigit at 0, which then passes the check.
                                        int.TryParse(array[3], out fourthdigit);

                                        if (fourthdigit <= 9)
                                        {
                                            IPError.IsVisible = false;
                                            // Hides the form so the user cannot edit or resubmit
                                            // while the command is in flight.
                                            IPEntry.IsVisible = false;
                                            buttongrid.IsVisible = false;
                                            AcceptButton.IsVisible = false;
                                            CancelButton.IsVisible = false;

                                            stack.Children.Add(WaitingLabel);
                                            stack.Children.Add(activityIndicator);
                                            // The entered address is carried on the command object
                                            // built in the constructor, alongside the stored
                                            // password and the current device IP.
                                            commandObject.ChangeAddress = IPValue;

                                            // SendCommand runs on a worker thread so the spinner
                                            // keeps animating. Any exception it throws becomes a
                                            // "failed" response, which leads to the error branch
                                            // rather than the outer catch.
                                            ResponseObject response = await Task.Run(() =>
                                            {
                                                try
                                                {
                                                    return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                                }
                                                catch (Exception)
                                                {
                                                    return new ResponseObject { task = "failed" };
                                                }
                                            });

                                            // Any task value other than "success", including the
                                            // mapped failure, falls to the error branch.
                                            if (response.task == "success")
                                            {
                                                LoginInformation logins = new LoginInformation(IPValue);

                                                // Overwrites the stored ConnectIP with the _password
                                                // member of a LoginInformation built from the
                                                // entered address.
                                                Application.Current.Properties["ConnectIP"] = logins._password;

                                                // The waiting label and spinner are hidden rather
                                                // than removed, so the result label and Continue
                                                // button stack beneath them.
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
                                        else
                                        {
                                            IPError.IsVisible = true;
                                            // This replaces the label's text for the rest of the
                                            // popup's life, so later empty or unparsable input
                                            // shows this same message.
                                            IPError.Text = "The 4th digit cannot be greater than 9.";
                                            IPEntry.Text = "";
                                        }
                                    }
                                    else
                                    {
                                        IPError.IsVisible = true;
                                        IPEntry.Text = "";
                                    }
                                }
                                catch (Exception)
                                {
                                    IPError.IsVisible = true;
                                    IPEntry.Text = "";
                                }
                            }

                            // One-shot timer: returning false stops it after the first tick, so
                            // the flag clears one second after this attempt ends. Validation
                            // failures reach here too, so the user can retry.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors are always logged. The message popup appears only when
                        // App.displayErrorMSG is set.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());

                            PopupPage info = new PopupPage(true);
                            info.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(info);
                        }
                        // Clears the debounce flag after an unexpected error as well, so Accept
                        // does not stay blocked.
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
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage info = new PopupPage(true);
                    info.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    // The push is not awaited, because a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(info);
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

        protected override bool OnBackButtonPressed()
        {
            // A pop happens only when preventBackButton has been cleared. Failures from PopAsync
            // are swallowed.
            if (!preventBackButton)
            {
                try
                {
                    PopupNavigation.Instance.PopAsync();
                }
                catch { };
            }

            // Returning true consumes the back press in every case, so the platform never closes
            // the popup on its own.
            return true;
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Closes the popup only when no Accept is in progress or cooling down.
            if (!ButtonClicked)
                PopupNavigation.Instance.PopAsync();
        }
    }
}
