/*
 * Lets the user pick which internet source a connected device should use, sends that choice as a
 * command, and shows the outcome inside the same popup. The constructor builds all of its controls
 * in code and adds them to the XAML-defined stack: a picker whose entries depend on the device's
 * modem and model, Accept and Cancel buttons, and waiting, success and error views that are added
 * only later. Accept maps the picked entry to a command value and runs the platform ISendCommand
 * service off the UI thread. It then swaps the picker for a spinner, and the spinner for result
 * labels and a Continue button. Accept, Close and ResetButtonClicked share the ButtonClicked flag
 * to block repeated taps.
 */
using Rollbar;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchInternetPopup
    {
        /// <summary>
        /// The constructor sets this to true, and only OnBackButtonPressed reads it.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Holds the text of the picked entry, or "N/A" when nothing is picked. Accept will not
        /// send a command while it is "N/A".
        /// </summary>
        public string InternetSourceSelected { get; set; }
        public bool connectResult { get; set; }
        /// <summary>
        /// A tap guard that is set by Accept and Close. Only ResetButtonClicked clears it, so after
        /// Close it stays true.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public string imagePath { get; set; }

        /// <summary>
        /// Uses connectInformation for the modem, model and current_connection values. Any
        /// exception while building is logged to Rollbar and, when App.displayErrorMSG is set, also
        /// shown in an error popup; the controls added before the failure stay in place.
        /// </summary>
        public SwitchInternetPopup(ConnectInformation connectInformation)
        {
            try 
            {
                this.preventBackButton = true;
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                this.ButtonClicked = false;
                this.InternetSourceSelected = "N/A";
                // Still "N/A" when the labels below are built. The Accept handler overwrites it
                // and rewrites the label texts directly.
                var internetsource = "N/A";

                //Picker
                var InternetSourcePicker = new Picker
                {
                    Title = "Select Internet Source",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.fontSize
                };

                //Populate Picker
                InternetSourcePicker.Items.Add("No Internet");
                // Entries by index are 0 "No Internet" and 1 "WiFi", followed by optional ones.
                // For example, a model containing "AP" with a modem ICCID gives four entries: No
                // Internet, WiFi, 4G, Ethernet.
                InternetSourcePicker.Items.Add("WiFi");
                // 4G is offered only when both the modem object and its ICCID are present.
                if (connectInformation.auth.modem != null && connectInformation.auth.modem.iccid != null)
                {
                    InternetSourcePicker.Items.Add("4G");
                }
                
                // string.Contains is an ordinal, case-sensitive match, so only an uppercase "AP"
                // anywhere in the model adds Ethernet.
                if (connectInformation.model.Contains("AP")) 
                {
                    InternetSourcePicker.Items.Add("Ethernet");
                }

                // Stores the display text and not the index, because Accept branches on these
                // exact strings. An index of -1 (cleared selection) restores "N/A".
                InternetSourcePicker.SelectedIndexChanged += (object sender, EventArgs e) =>
                {
                    if (InternetSourcePicker.SelectedIndex == -1)
                    {
                        this.InternetSourceSelected = "N/A";

                    }
                    else {
                        this.InternetSourceSelected = InternetSourcePicker.Items[InternetSourcePicker.SelectedIndex];
                    }
                };

                //Add Picker
                stack.Children.Add(InternetSourcePicker);

                //Done Button
                var Doneheader = new Button
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // Cancel and Continue are both wired to Close, so each one depends on
                // ButtonClicked being false.
                var Cancelheader = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };

                //Events
                Cancelheader.Clicked += Close;
                var ContinueButton = new Button
                {
                    Text = "Continue",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                ContinueButton.Clicked += Close;


                //Grid
                var buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                };


                //Grid
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                // Children.Add with a column index creates the columns, which places Cancel on the
                // left (column 0) and Accept on the right (column 1).
                buttongrid.Children.Add(Doneheader, 1, 0);
                buttongrid.Children.Add(Cancelheader, 0, 0);
                
                //Add Button
                stack.Children.Add(buttongrid);

                var WaitingLabel = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize
                    
                };

                var activityIndicator = new ActivityIndicator
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IsRunning = true,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };

                // Built while internetsource is "N/A". Accept sets the final text before the label
                // is shown.
                var SuccessLabel = new Label
                {
                   
                    Text = "The internet source has been changed to " + internetsource + ".",
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize

                };

                var successlabel1 = new Label
                {
                  
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize

                };

                successlabel1.Text = "Your phone or tablet may have switched to a different WiFi network.";
                successlabel1.Margin = new Thickness(0, 10, 0 ,0);

                var successlabel2 = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                var successlabel3 = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                successlabel3.Text = "You may have to refresh the status screen.";


                // Shown for any response whose task is not "success", including the one made up
                // when SendCommand throws.
                var ErrorLabel = new Label
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.fontSize
                };

                //Send command
                if (Plugin.SecureStorage.CrossSecureStorage.Current.HasKey("ModelValue") && Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2")) 
                {
                    // When secure storage holds the model value "WF2-TH2", both texts use a
                    // different device name. The && makes sure GetValue is reached only after
                    // HasKey succeeds.
                    WaitingLabel.Text = "Please wait for Roadlink to switch the internet source to " + internetsource + "...";
                    successlabel2.Text = "Please make sure your phone or tablet WiFi is connected to the Roadlink network name " + connectInformation.current_connection + ".";
                } else {
                    WaitingLabel.Text = "Please wait for ConnecT to switch the internet source to " + internetsource + "...";
                    successlabel2.Text = "Please make sure your phone or tablet WiFi is connected to the ConnecT network name " + connectInformation.current_connection + ".";
                }

                
                // Random.Next excludes its upper bound, so the id is 0 to 998 in string form, for
                // example "417".
                var resourceid = new System.Random().Next(0, 999).ToString();
                // The indexer throws if the key is absent, and that exception lands in the outer
                // catch. A value that is not a string becomes null through "as".
                string admin_Password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                string connectIP = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;

                // One command object is reused for every Accept attempt. Only InternetSource is
                // set again on each attempt.
                var commandObject = new CommandObject
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = connectIP,
                    resourceid = resourceid,
                    admin_Password = admin_Password,
                };
                //Events
                Doneheader.Clicked += async (sender, e) =>
                {
                    // This flag is shared with Close and guards against double taps. ResetButtonClicked
                    // clears it one second after each Accept attempt, so the user can retry after
                    // picking a source.
                    try
                    {
                        if (this.ButtonClicked)
                        {
                            return;
                        }
                        this.ButtonClicked = true;

                        // With nothing picked, only the XAML error label is shown and the picker
                        // stays. The reset timer at the end still runs, so the user can pick and
                        // tap again.
                        if (this.InternetSourceSelected == "N/A")
                        {
                            InternetSourceError.IsVisible = true;
                        }
                        else
                        {
                            // Hides the picker and buttons before sending, so no second choice can
                            // be made while the command runs.
                            InternetSourcePicker.IsVisible = false;
                            buttongrid.IsVisible = false;
                            InternetSourceError.IsVisible = false;
                            stack.Children.Add(WaitingLabel);
                            stack.Children.Add(activityIndicator);

                            if (this.InternetSourceSelected == "WiFi")
                            {
                                internetsource = "WiFi";
                                WaitingLabel.Text = "Please wait for ConnecT to switch the internet source to WiFi...";
                                SuccessLabel.Text = "The internet source has been changed to WiFi.";
                                commandObject.InternetSource = "wifi";
                            }
                            else if (this.InternetSourceSelected == "4G")
                            {
                                internetsource = "4G";
                                WaitingLabel.Text = "Please wait for ConnecT to switch the internet source to 4G...";
                                SuccessLabel.Text = "The internet source has been changed to 4G.";
                                commandObject.InternetSource = "4g";
                            }
                            else if (this.InternetSourceSelected == "Ethernet")
                            {
                                internetsource = "Ethernet";
                                WaitingLabel.Text = "Please wait for ConnecT to switch the internet source to Ethernet...";
                                SuccessLabel.Text = "The internet source has been changed to Ethernet.";
                                commandObject.InternetSource = "ethernet";
                            }
                            else
                            {
                                // "No Internet" is the only other entry, so it lands here and
                                // sends "none".
                                internetsource = "None";
                                WaitingLabel.Text = "Please wait for ConnecT to switch the internet source to None...";
                                SuccessLabel.Text = "The internet source has been changed to None.";
                                commandObject.InternetSource = "none";
                            }

                            // Only the waiting text gets the device-name swap. SuccessLabel keeps
                            // the text set above.
                            if (Plugin.SecureStorage.CrossSecureStorage.Current.HasKey("ModelValue") && Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
                            {
                                var waitingText = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                                WaitingLabel.Text = waitingText;
                            }

                            // Runs the blocking SendCommand on the thread pool so the spinner
                            // keeps animating. The await brings the result back before the labels
                            // are touched.
                            var response = await Task.Run(() =>
                            {
                                try
                                {
                                    return DependencyService.Get<ISendCommand>().SendCommand(commandObject);

                                }
                                catch (Exception)
                                {
                                    // Turns any exception from the service into a "failed"
                                    // response, so the code below treats it like an error reply.
                                    var responseObjectError = new ResponseObject();
                                    responseObjectError.task = "failed";
                                    return responseObjectError;
                                }
                            });

                            // Only an exact "success" counts. Any other value, including null,
                            // goes to the error branch.
                            if (response.task == "success")
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                activityIndicator.IsRunning = false;
                                activityIndicator.IsEnabled = false;
                                stack.Children.Add(SuccessLabel);
                                stack.Children.Add(successlabel1);
                                stack.Children.Add(successlabel2);
                                stack.Children.Add(successlabel3);
                                // Continue is the only way out after a result. It becomes usable
                                // once ResetButtonClicked has cleared the flag.
                                stack.Children.Add(ContinueButton);
                            }
                            else
                            {
                                // Both branches hide and stop the spinner in the same way and
                                // differ only in which labels are added.
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                activityIndicator.IsRunning = false;
                                activityIndicator.IsEnabled = false;
                                stack.Children.Add(ErrorLabel);
                                stack.Children.Add(ContinueButton);
                            }
                        }

                        // A one-shot timer: ResetButtonClicked returns false, so it runs once,
                        // about a second later. Until then Close ignores taps on Continue.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }
                    catch (Exception exe)
                    {
                        // Any failure in the handler is logged. The flag reset is still scheduled
                        // below so Accept does not stay locked.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, exe);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(exe.ToString());
                            var errorPage = new PopupPage(true);
                            errorPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(errorPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }

                };

                // Moves focus to the picker 250 ms after construction. Returning false makes the
                // timer fire only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
                {
                    InternetSourcePicker.Focus();
                    return false;
                });
            } catch (Exception exe) 
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, exe);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(exe.ToString());
                    var errorPage = new PopupPage(true);
                    errorPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited, because the constructor cannot be async.
                    PopupNavigation.Instance.PushAsync(errorPage);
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
        /// Returns true on every path, which marks the back press as handled. The popup closes
        /// itself only when preventBackButton is false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!this.preventBackButton)
            {
               try 
               {
                    // Not awaited; exceptions thrown synchronously by the call are swallowed.
                    PopupNavigation.Instance.PopAsync(true);
                } catch {

               }
            return true;
            }

        return true;
           
        }

        /// <summary>
        /// Timer callback; returning false stops Device.StartTimer from repeating it.
        /// </summary>
        private bool ResetButtonClicked()
        {
            this.ButtonClicked = false;
            return false;
        }

        /// <summary>
        /// Sets the flag before popping, so a second tap during the close animation does nothing.
        /// While the flag is still set after an Accept attempt, the tap is ignored entirely.
        /// </summary>
        private async void Close(object sender, EventArgs e)
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                try
                {
                    // Any exception from the pop is swallowed, and the flag stays true.
                    await PopupNavigation.Instance.PopAsync(true);
                } catch {

                }
            }
        }

       
    }

}
