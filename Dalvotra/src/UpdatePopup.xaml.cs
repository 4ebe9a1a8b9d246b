/*
 * Shows a popup that walks the user through checking for and installing a software update, for the
 * system or, when isModem is true, for the modem. The constructor builds every label, button and
 * spinner up front, puts only the first question into stack, and wires two local async handlers
 * that append the next step's views as the user answers. Each step sends a CommandObject through
 * the ISendCommand dependency service on a worker thread and picks the next message from the
 * response's task string. The ButtonClicked flag is shared by every handler as a guard against
 * repeated taps, and every button other than the two Yes buttons closes the popup.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Dalvotra.Utility;
using Rg.Plugins.Popup.Services;
using Rollbar;

namespace Dalvotra
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class UpdatePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Read only by OnBackButtonPressed; the constructor sets it to true.
        /// </summary>
        public bool preventBackButton { get; set; }
        public string imagePath { get; set; }

        /// <summary>
        /// Shared tap guard: every handler does nothing while it is true. The check and install
        /// handlers clear it one second after they finish; CancelButton_Clicked leaves it set
        /// because the popup is closing.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// If any setup step throws, the rest of the setup is skipped, the error is logged to
        /// Rollbar and, when App.displayErrorMSG is set, an error popup is pushed. A missing
        /// "password" or "ConnectIP" key in Application.Current.Properties lands there, because the
        /// dictionary indexer throws for an absent key.
        /// </summary>
        public UpdatePopup(ConnectInformation connectInformation, bool isModem)
        {
            try
            {
                // Builds the page from its XAML; stack is used below only after this call.
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                ButtonClicked = false;

                preventBackButton = true;

                // All messages are built now and appended to stack only when a step reaches them.
                // These texts are the system wording and are replaced below for the modem case.
                Label CheckForUpdateLabel = new Label { Text = "Would you like to check for a software update?", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                CheckForUpdateLabel.HorizontalOptions = LayoutOptions.Center;

                Label UpdateAvailableLabel = new Label { Text = "There is an update available. Would you like to update?", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                UpdateAvailableLabel.HorizontalOptions = LayoutOptions.Center;

                Label NoUpdateAvailbleLabel = new Label { Text = "Your system is up to date. No updates available.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                NoUpdateAvailbleLabel.HorizontalOptions = LayoutOptions.Center;

                Label UpdateErrorAvailableLabel = new Label { Text = "There was an issue communicating to the update server. Please check your internet connection and try again.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                UpdateErrorAvailableLabel.HorizontalOptions = LayoutOptions.Center;

                Label UpdateSuccessLabel = new Label { Text = "Your system is updating and will reboot with new software.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                UpdateSuccessLabel.HorizontalOptions = LayoutOptions.Center;

                Label UpdateFailLabel = new Label { Text = "There was an issue downloading the new software. Please check your network and try again.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                UpdateFailLabel.HorizontalOptions = LayoutOptions.Center;

                // Yes on the first question; its Clicked handler, attached at the end of the
                // constructor, starts the update check.
                Button CancelButton2 = new Button
                {
                    Text = "Yes",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };

                // Yes on the second question; confirms that the available update should be
                // installed.
                Button StartButton = new Button
                {
                    Text = "Yes",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize,
                };

                // Cancel, No and Continue all share CancelButton_Clicked, which only closes the
                // popup.
                Button CancelButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true,
                };
                CancelButton.Clicked += CancelButton_Clicked;

                Button NoButton = new Button
                {
                    Text = "No",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true,
                };
                NoButton.Clicked += CancelButton_Clicked;

                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                ContinueButton.Clicked += CancelButton_Clicked;

                // Row for the first question: Children.Add(view, left, top) puts Cancel in column
                // 0 and Yes in column 1 of a single row 50 units high, and the grid adds the
                // columns as needed.
                Grid buttongrid = new Grid();
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(CancelButton2, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);

                // Same layout for the second question, with No on the left and Yes on the right.
                Grid buttongrid2 = new Grid();
                buttongrid2.Padding = new Thickness(20, 10, 20, 0);
                buttongrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid2.Children.Add(StartButton, 1, 0);
                buttongrid2.Children.Add(NoButton, 0, 0);

                Label WaitingLabel = new Label { Text = "Checking for ConnecT software update...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                WaitingLabel.HorizontalOptions = LayoutOptions.Center;

                // Spinner shown while the check request runs; DownloadingIndicator plays the same
                // role during the install request.
                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };

                Label DownloadingLabel = new Label { Text = "Downloading new software...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
                DownloadingLabel.HorizontalOptions = LayoutOptions.Center;

                ActivityIndicator DownloadingIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };

                // Each request's resourceid is a random number as text. Random.Next(0, 999)
                // excludes its upper bound, so the values run from 0 to 998.
                string resourceValue;
                Random rand1 = new Random();
                resourceValue = rand1.Next(0, 999).ToString();
                // Read once here and reused by both requests. The as casts yield null for a stored
                // value that is not a string.
                string password = Application.Current.Properties["password"] as string;
                string hostIP = Application.Current.Properties["ConnectIP"] as string;
                // Captured by the check handler, which adds one check flag to it before sending.
                CommandObject commandObject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = hostIP, resourceid = resourceValue, admin_Password = password };

                // HasKey is tested first so Equals is only called when a stored value exists. Only
                // the system wording keeps this substitution: for a modem, the text set below
                // overwrites WaitingLabel.Text.
                if (Plugin.SecureStorage.CrossSecureStorage.Current.HasKey("ModelValue") && Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
                {
                    string str = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                    WaitingLabel.Text = str;
                }

                // Swaps every message to modem wording; UpdateAvailableLabel,
                // UpdateErrorAvailableLabel and UpdateFailLabel receive the same text they already
                // had.
                if (isModem == true)
                {
                    CheckForUpdateLabel.Text = "Would you like to check for a modem software update?";
                    UpdateAvailableLabel.Text = "There is an update available. Would you like to update?";
                    NoUpdateAvailbleLabel.Text = "Your modem is up to date. No updates available.";
                    UpdateErrorAvailableLabel.Text = "There was an issue communicating to the update server. Please check your internet connection and try again.";
                    UpdateSuccessLabel.Text = "Your modem is updating to the newest software.";
                    UpdateFailLabel.Text = "There was an issue downloading the new software. Please check your network and try again.";
                    WaitingLabel.Text = "Checking for modem software update...";
                    DownloadingLabel.Text = "Downloading new modem software...";
                }

                // Initial state: only the first question and its buttons are shown. Later steps
                // append further views below these.
                stack.Children.Add(CheckForUpdateLabel);
                stack.Children.Add(buttongrid);

                // A local function, so it can capture the views, commandObject and isModem.
                // Finished steps are hidden with IsVisible instead of removed, so stack only
                // grows: the waiting label and spinner are appended, then the result message and
                // its buttons.
                async void CancelButton2_Clicked(object sender, EventArgs e)
                {
                    try
                    {
                        // Drops taps that arrive while a step is running or within one second of
                        // its end.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            CheckForUpdateLabel.IsVisible = false;
                            buttongrid.IsVisible = false;
                            stack.Children.Add(WaitingLabel);
                            stack.Children.Add(activityIndicator);

                            // Only the check flag that matches isModem is set; the other fields of
                            // commandObject come from the constructor.
                            if (isModem == true)
                            {
                                commandObject.CheckForModemSoftware = "yes";
                            }
                            else
                            {
                                commandObject.CheckForSoftware = "yes";
                            }

                            // SendCommand runs on a thread-pool thread so the UI can keep
                            // animating the spinner. Any exception it throws becomes a response
                            // with task "failed", which takes the error branch below.
                            var task1 = Task.Run(() =>
                            {
                                ResponseObject result;
                                try
                                {
                                    result = DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                    return result;

                                }
                                catch (Exception)
                                {
                                    result = new ResponseObject { task = "failed" };
                                    return result;
                                }

                            });

                            // After the await, the handler continues on the UI thread, where
                            // changing stack is allowed. A null response would throw on
                            // taskResult.task and be handled by the catch below.
                            ResponseObject taskResult = await task1;

                            // "success" means an update exists and leads to the install question.
                            // "none" means up to date, and any other value, "failed" included,
                            // shows the connection error. Both of those cases offer only Continue,
                            // which closes the popup.
                            if (taskResult.task == "success")
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                activityIndicator.IsRunning = false;
                                activityIndicator.IsEnabled = false;
                                stack.Children.Add(UpdateAvailableLabel);
                                stack.Children.Add(buttongrid2);

                            }
                            else if (taskResult.task == "none")
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                activityIndicator.IsRunning = false;
                                activityIndicator.IsEnabled = false;
                                stack.Children.Add(NoUpdateAvailbleLabel);
                                stack.Children.Add(ContinueButton);
                            }
                            else
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                activityIndicator.IsRunning = false;
                                activityIndicator.IsEnabled = false;
                                stack.Children.Add(UpdateErrorAvailableLabel);
                                stack.Children.Add(ContinueButton);
                            }

                            // Clears the tap guard one second later; returning false makes
                            // Device.StartTimer fire just once. Until then, a tap on the newly
                            // shown buttons is ignored.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });

                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error and, if enabled, shows an error popup. It still clears
                        // the guard so the user can tap again. Views that were already hidden stay
                        // hidden.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage PopupPage = new PopupPage(true);
                            PopupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(PopupPage, true);
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }


                }

                // Reachable only after the check reported "success", because StartButton is shown
                // only then. Follows the same steps as the check handler, using the install
                // request.
                async void StartButton_Clicked(object sender, EventArgs e)
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            UpdateAvailableLabel.IsVisible = false;
                            buttongrid2.IsVisible = false;
                            stack.Children.Add(DownloadingLabel);
                            stack.Children.Add(DownloadingIndicator);

                            // Draws a new resourceid for the install request. It is stored in the
                            // captured resourceValue before the new CommandObject reads it.
                            resourceValue = rand1.Next(0, 999).ToString();

                            // commandObject is replaced, not changed, so the check flag set by the
                            // first step is not sent again; only the install flag that matches
                            // isModem is set.
                            if (isModem == true)
                            {
                                commandObject =
                                    new CommandObject { CommandDestination = "ConnecT", DestinationIP = hostIP, resourceid = resourceValue, admin_Password = password, UpdateModemSoftware = "yes" };
                            }
                            else
                            {
                                commandObject =
                                    new CommandObject { CommandDestination = "ConnecT", DestinationIP = hostIP, resourceid = resourceValue, admin_Password = password, UpdateSoftware = "yes" };
                            }

                            // Same thread-pool call as the check. The lambda reads commandObject
                            // when it runs, and by then it already holds the new object.
                            var task2 = Task.Run(() =>
                            {

                                ResponseObject result;
                                try
                                {
                                    result = DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                    return result;
                                }
                                catch (Exception)
                                {
                                    result = new ResponseObject() { task = "failed" };
                                    return result;
                                }
                            });

                            ResponseObject taskResult = await task2;

                            // Only "success" counts as a started update; every other task string,
                            // "failed" included, shows the download failure. In both cases
                            // Continue is the only button offered.
                            if (taskResult.task == "success")
                            {
                                DownloadingIndicator.IsEnabled = false;
                                DownloadingIndicator.IsRunning = false;
                                DownloadingIndicator.IsVisible = false;
                                DownloadingLabel.IsVisible = false;
                                stack.Children.Add(UpdateSuccessLabel);
                                stack.Children.Add(ContinueButton);
                            }
                            else
                            {
                                DownloadingIndicator.IsEnabled = false;
                                DownloadingIndicator.IsRunning = false;
                                DownloadingIndicator.IsVisible = false;
                                DownloadingLabel.IsVisible = false;
                                stack.Children.Add(UpdateFailLabel);
                                stack.Children.Add(ContinueButton);
                            }

                            // Same one-shot, one-second release of the tap guard as in the check
                            // handler.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same handling as the check handler's catch: log the error, optionally
                        // show the error popup, then release the guard after one second.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage PopupPage = new PopupPage(true);
                            PopupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(PopupPage, true);
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }

                }

                // Handlers are attached last, after the local functions and every view they touch
                // exist.
                CancelButton2.Clicked += CancelButton2_Clicked;

                StartButton.Clicked += StartButton_Clicked; //Yes
            }
            catch (Exception e)
            {
                // Only the error popup is shown on top; this popup stays open with whatever setup
                // finished. PushAsync is not awaited because a constructor cannot await.
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage PopupPage = new PopupPage(true);
                    PopupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(PopupPage, true);
                }
            }
        }

        /// <summary>
        /// Shared by Cancel, No and Continue. It sets ButtonClicked and never clears it, since the
        /// popup is closing. A tap within one second of a result appearing is ignored because the
        /// guard is still set, and errors from PopAsync are swallowed.
        /// </summary>
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {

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
        /// Both branches return true, which marks the back press as handled, so the platform's
        /// default back action never closes the page. While preventBackButton is true, as the
        /// constructor sets it, a back press does nothing; otherwise the popup is popped without
        /// awaiting.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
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
            else
            {
                return true;
            }
        }
    }
}
