/*
 * Shows a popup where the user picks a GPS reporting rate, sends that rate to a device through the
 * ISendCommand dependency service, and reports the result in the same popup. The constructor
 * builds all the controls in code and wires three handlers to them. The picker handler fills in
 * the shared CommandObject and reportLabel. The Accept handler sends that object on a background
 * task and swaps the visible controls to a waiting view, then to a success or error view.
 * ButtonClicked is shared by Accept, Cancel and Continue, and a one-second timer clears it after
 * each Accept tap. On success, an UpdateGPSReportingMessage carrying reportLabel is broadcast
 * through MessagingCenter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rollbar;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPSRatePopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Set while an Accept tap is being handled and cleared by ResetButtonClicked; Cancel and
        /// Continue do nothing while it is true.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Text for the chosen rate, set by the picker handler and sent in the success message, for
        /// example "Report every 5 minutes".
        /// </summary>
        public string reportLabel { get; set; }

        public GPSRatePopup()
        {
            try
            {
                // This must run before title and stack are used below, because both come from the
                // XAML layout.
                InitializeComponent();

                imagePath = "Dalvotra.images.";

                
                this.title.TextColor = Dalvotra.Utility.DalvotraColors.DalvotraBlue();

                ButtonClicked = false;

                var ReportingLabel = new Label()
                {
                    Text = "GPS Reporting Rate",
                    FontSize = App.fontSize
                };

                var frequencyPicker = new Picker
                {
                    Title = "Select Reporting Rate",
                    FontSize = App.fontSize
                };


                Random rnd = new Random();
                string ResourceID = rnd.Next(0, 999).ToString();
                // The Properties indexer throws if the "password" or "ConnectIP" key has never
                // been stored; that exception reaches the outer catch, and the popup is left
                // without its controls.
                string admin_Password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                string ConnectIP = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;

                // These strings are shown in the picker and are also the lookup keys for
                // frequencyDictionary and the branches in the picker handler, so a new option
                // needs a matching entry in all three places.
                List<string> options = new List<string>();
                options.Add("Turn off");
                options.Add("Every 30 Seconds");
                options.Add("Each Minute");
                options.Add("Every 5 Minutes");
                options.Add("Every 10 Minutes");
                options.Add("Each Hour");
                options.Add("Each Day");

                frequencyPicker.ItemsSource = options;

                // Maps each label to its interval in seconds as a string, for example "Each Hour"
                // gives 3600 = 60 × 60 and "Each Day" gives 86400 = 24 × 3600; "0" is used for
                // turning reporting off.
                var frequencyDictionary = new Dictionary<string, string>();
                frequencyDictionary.Add("Turn off", "0");
                frequencyDictionary.Add("Every 30 Seconds", "30");
                frequencyDictionary.Add("Each Minute", "60");
                frequencyDictionary.Add("Every 5 Minutes", "300");
                frequencyDictionary.Add("Every 10 Minutes", "600");
                frequencyDictionary.Add("Each Hour", "3600");
                frequencyDictionary.Add("Each Day", "86400");

                // A single instance is captured by both the picker and Accept handlers, so the
                // rate picked last is the one that gets sent.
                var commandObject = new CommandObject() { CommandDestination = "ConnecT", DestinationIP = ConnectIP, resourceid = ResourceID, admin_Password = admin_Password };
                var AcceptButton = new Button()
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                var CancelButton = new Button()
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                CancelButton.Clicked += OnCancelOrContinueClicked;

                var ContinueButton = new Button()
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                ContinueButton.Clicked += OnCancelOrContinueClicked;

                var WaitingLabel = new Label()
                {
                    Text = "Please wait for ConnecT to change the rate...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };
                var activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = Dalvotra.Utility.DalvotraColors.DalvotraBlue(),
                    IsEnabled = true
                };
                var SuccessLabel = new Label()
                {
                    Text = "The GPS reporting rate has been changed.",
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

                // Only a row is defined; adding Cancel at column 0 and Accept at column 1 makes
                // the Grid create the two columns itself.
                var buttongrid = new Grid() { Padding = new Thickness(20, 10, 20, 20) };
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(AcceptButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);
                stack.Children.Add(ReportingLabel);
                stack.Children.Add(frequencyPicker);
                stack.Children.Add(buttongrid);
                // Runs on each selection, for example picking "Every 5 Minutes" sets GpsRate to
                // "300" and reportLabel to "Report every 5 minutes".
                frequencyPicker.SelectedIndexChanged += (sender, args) =>
                {
                    try
                    {
                        string selectedOption = frequencyPicker.Items[frequencyPicker.SelectedIndex];
                        commandObject.GpsRate = frequencyDictionary[selectedOption];
                        if (selectedOption.Equals("Turn off"))
                        {
                            this.reportLabel = "GPS Reporting: Off";
                        }
                        else if (selectedOption.Equals("Every 30 Seconds"))
                        {
                            this.reportLabel = "Report every 30 seconds";
                        }
                        else if (selectedOption.Equals("Each Minute"))
                        {
                            this.reportLabel = "Report every minute";
                        }
                        else if (selectedOption.Equals("Every 5 Minutes"))
                        {
                            this.reportLabel = "Report every 5 minutes";
                        }
                        else if (selectedOption.Equals("Every 10 Minutes"))
                        {
                            this.reportLabel = "Report every 10 minutes";
                        }
                        else if (selectedOption.Equals("Each Hour"))
                        {
                            this.reportLabel = "Report every hour";
                        }
                        else if (selectedOption.Equals("Each Day"))
                        {
                            this.reportLabel = "Report every day";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception to Rollbar, and when App.displayErrorMSG is set also
                        // prints it and shows a generic error popup.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());

                            PopupPage pop = new PopupPage(true);
                            pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pop); ;
                        }
                    }
                };

                // Declared as null first so the lambda can refer to itself and unsubscribe from
                // AcceptButton.
                EventHandler acceptClicked = null;
                acceptClicked = async (object sender, EventArgs e) =>
                {
                    try {
                        // Blocks taps that land while a send is running. Cancel and Continue also
                        // check this flag through OnCancelOrContinueClicked, so neither can close the popup mid-send.
                        if (!ButtonClicked) {
                            ButtonClicked = true;
                            // Nothing is sent until the picker handler has written a rate, so
                            // tapping Accept with no selection only sets the flag and starts the
                            // reset timer.
                            if (commandObject.GpsRate != null) {
                                // Detaching the handler here means only one send can happen per
                                // popup, even after the flag is reset.
                                AcceptButton.Clicked -= acceptClicked;
                                ReportingLabel.IsVisible = false;
                                buttongrid.IsVisible = false;
                                frequencyPicker.IsVisible = false;
                                stack.Children.Add(WaitingLabel);
                                stack.Children.Add(activityIndicator);

                                // This marks the command as a rate change, together with GpsRate
                                // set by the picker.
                                commandObject.SetGpsRate = "yes";

                                // SendCommand runs on a thread-pool task so the UI thread can keep
                                // the activity indicator animating, and the code after the await
                                // goes on to change the stack's children.
                                var response = await Task.Run(() => DependencyService.Get<ISendCommand>().SendCommand(commandObject));
                                // Any task value other than "success" shows the error text. Both
                                // outcomes add Continue, which closes the popup through OnCancelOrContinueClicked.
                                if (response.task.Equals("success")) {

                                    WaitingLabel.IsVisible = false;
                                    activityIndicator.IsVisible = false;
                                    stack.Children.Add(SuccessLabel);
                                    stack.Children.Add(ContinueButton);

                                    UpdateGPSReportingMessage message = new UpdateGPSReportingMessage { message = reportLabel };

                                    // The message is marshalled to the main thread so that
                                    // subscribers can update their UI directly.
                                    Device.BeginInvokeOnMainThread(() => {
                                        MessagingCenter.Send(message, "UpdateGPSReportingMessage");
                                    });

                                }
                                else {
                                    WaitingLabel.IsVisible = false;
                                    activityIndicator.IsVisible = false;
                                    stack.Children.Add(ErrorLabel);
                                    stack.Children.Add(ContinueButton);
                                }
                            }
                            // Runs once, because ResetButtonClicked returns false. After one second it clears
                            // ButtonClicked, so Accept responds again. This matters when no rate
                            // was picked, since the handler is still attached in that case.
                            Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());

                            PopupPage pop = new PopupPage(true);
                            pop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pop); ;
                        }
                        // This only runs if the failure came after the waiting view was shown and
                        // before a result view was added, so the user still gets the error text
                        // and a Continue button instead of an endless spinner.
                        if (stack.Children.Contains(WaitingLabel) && !stack.Children.Contains(ContinueButton))
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }
                        // The flag is cleared here as well, so a failed tap does not leave Cancel
                        // and Accept locked.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }
                };
                AcceptButton.Clicked += acceptClicked;
            }
            catch (Exception ex)
            {
                // A failure while the controls are being built ends up here, and the popup stays
                // open with whatever was added before the exception.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
 
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    PopupPage x = new PopupPage(true);
                    x.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(x); ;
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
        /// Returning true stops the platform from handling Back any further; the popup closes
        /// itself instead. Unlike Cancel, this does not check ButtonClicked, and any error from the
        /// pop is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Used as a Device.StartTimer callback; returning false stops the timer after its first
        /// tick.
        /// </summary>
        bool ResetButtonClicked()
        {
            ButtonClicked = false;
            return false;
        }

        /// <summary>
        /// Shared by Cancel and Continue: it closes the topmost popup unless an Accept tap is still
        /// being handled, and it swallows any error from the pop.
        /// </summary>
        async void OnCancelOrContinueClicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    
                }
                catch { }
            }

        }
    }
}
