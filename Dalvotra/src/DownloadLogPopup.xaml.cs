/*
 * Shows a popup that asks whether to download the device log, fetches and saves it, then offers to
 * open a support request with the saved file. Everything is built in the constructor: controls are
 * created in code and added to the XAML-defined stack. The first Yes either sends a syslog command
 * and saves the file at the returned URL, or, when the API version is below 1 or unreadable, opens
 * a log page in the browser. A successful save sets filePath and shows a second question whose Yes
 * checks connectivity and then pushes ContactUsPage with that path. All button handlers share the
 * ButtonClicked flag, which ignores repeat taps until a one-second timer clears it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.Utility;

using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadLogPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// When false, the hardware back button closes this popup; when true, the press is
        /// swallowed and the popup stays open.
        /// </summary>
        public bool preventBackButton { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Tap guard shared by every handler. It is set when an action starts and cleared by a
        /// one-shot one-second timer. CancelButton_Clicked also checks it, so the popup cannot be
        /// closed while it is set.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Local path of the saved log, as returned by IFileSave.SaveLog. It stays null until a
        /// download succeeds and is the path handed to ContactUsPage.
        /// </summary>
        public string filePath { get; set; }

        /// <summary>
        /// All controls and handlers are wired here. If setup throws, the error is logged and
        /// reported, and the popup is left with whatever had been built so far.
        /// </summary>
        public DownloadLogPopup(ConnectInformation connectInformation)
        {
            try
            {

                // InitializeComponent must run first because stack and webView come from the XAML
                // and are used below.
                InitializeComponent();
                ButtonClicked = false;
                imagePath = "Dalvotra.images.";
                // apiVersion stays 0 when api_version is null or its second word does not parse.
                // Either case sends the first Yes down the browser fallback.
                double apiVersion = 0;
                if (connectInformation.api_version != null)
                {
                    // Takes the word after the first space, so "X 1.5" gives 1.5. A value with no
                    // space makes index 1 out of range, and that throw ends setup in the
                    // constructor's catch.
                    Double.TryParse(connectInformation.api_version.Split(' ')[1], out apiVersion);
                }
                Label LogLabel = new Label
                {
                    Text = "Would you like to download the log file?",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };
                stack.Children.Add(LogLabel);

                // YesButton (capital Y) answers the question shown after the download. yesButton
                // (lower case) below starts the download from the first question.
                var YesButton = new Button()
                {
                    Text = "Yes",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                var yesButton = new Button()
                {
                    Text = "Yes",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 0, 0, 10),
                };
                var CancelButton = new Button()
                {
                    Text = "Cancel",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true
                };
                // Cancel, No and Continue all share one handler, which closes the popup unless an
                // action is in progress.
                CancelButton.Clicked += CancelButton_Clicked;
                var NoButton = new Button()
                {
                    Text = "No",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true
                };
                NoButton.Clicked += CancelButton_Clicked;
                var ContinueButton = new Button()
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                ContinueButton.Clicked += CancelButton_Clicked;
                // First question row, shown at once: Cancel in column 0 and yesButton in column 1.
                Grid buttongrid = new Grid();
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(yesButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);
                stack.Children.Add(buttongrid);
                // Second row, with No and YesButton. It is only appended to stack after the log
                // has been saved.
                Grid buttongrid2 = new Grid();
                buttongrid2.Padding = new Thickness(20, 10, 20, 0);
                buttongrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid2.Children.Add(YesButton, 1, 0);
                buttongrid2.Children.Add(NoButton, 0, 0);

                // The progress label, time label and indicator are created here but only inserted
                // into stack when the download starts.
                Label PackagingLabel = new Label
                {
                    Text = "Packaging and downloading log file...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                Label TimeLabel = new Label
                {
                    Text = "This may take at least 30 seconds",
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

                var random = new Random();
                // Random id from 0 to 998, sent as resourceid with the command.
                string resourceID = random.Next(0, 999).ToString();
                // Credentials and host address are read from application properties stored
                // elsewhere. hostIP is also used to build the absolute log URL.
                string password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                string hostIP = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;
                CommandObject commandObject = new CommandObject
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = hostIP,
                    resourceid = resourceID,
                    admin_Password = password,
                };
                Label EmailLabel = new Label
                {
                    Text = "The log file has successfully downloaded. Would you like to fill out the support request to Dalvotra Support?",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                // When the web view navigates to a URL containing "savelogs" (case-insensitive),
                // the file is saved from that URL. The view then swaps the progress controls for
                // the support question.
                webView.Navigating += (sender, e) =>
                {
                    if (e.Url.ToLower().Contains("savelogs"))
                    {
                        filePath = DependencyService.Get<IFileSave>().SaveLog(e.Url);
                        PackagingLabel.IsVisible = false;
                        TimeLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        stack.Children.Add(EmailLabel);
                        stack.Children.Add(buttongrid2);
                    }
                };
                // Runs the same save-and-switch steps once a navigation has completed.
                webView.Navigated += (sender, e) =>
                {


                    if (e.Url.ToLower().Contains("savelogs"))
                    {

                        filePath = DependencyService.Get<IFileSave>().SaveLog(e.Url);
                        PackagingLabel.IsVisible = false;
                        TimeLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        stack.Children.Add(EmailLabel);
                        stack.Children.Add(buttongrid2);
                    }
                };


                // Runs after the log is saved. It checks connectivity, then opens ContactUsPage
                // with filePath or shows a no-connection message.
                YesButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // A tap within about a second of the last accepted one is ignored.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            if (await CheckForInternetConnection())
                            {
                                ContactUsPage requestPage = new ContactUsPage(connectInformation, filePath);
                                await PopupNavigation.Instance.PushAsync(requestPage, true);
                            }
                            else
                            {
                                PopupPage popup = new PopupPage(true);
                                popup.setLabelText("No internet connection. Check your network and try again.", false);
                                await PopupNavigation.Instance.PushAsync(popup, true);
                            }

                            // Returning false makes the timer fire only once, so the guard clears
                            // one second after the awaited pushes finish.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is always logged to Rollbar. The user popup only appears when
                        // displayErrorMSG is set, but the guard is reset either way.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                };

                // Starts the download from the first question. The Android branch and the
                // other-platform branch perform the same steps.
                yesButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                // Requesting the log by command needs API version 1 or higher;
                                // anything lower uses the browser fallback.
                                if (connectInformation.api_version != null && apiVersion >= 1)
                                {

                                    // Hides the question and its buttons and shows the progress
                                    // controls, which are appended to the end of stack.
                                    LogLabel.IsVisible = false;
                                    buttongrid.IsVisible = false;

                                    stack.Children.Add(PackagingLabel);
                                    stack.Children.Add(TimeLabel);
                                    stack.Children.Add(activityIndicator);
                                    // GetSyslog asks SendCommand for the log. The call runs on a
                                    // worker thread so the indicator keeps spinning while it
                                    // blocks.
                                    commandObject.GetSyslog = "true";
                                    var response = await Task.Run(() => DependencyService.Get<ISendCommand>().SendCommand(commandObject));


                                    if (response.task.Equals("success"))
                                    {
                                        filePath = DependencyService.Get<IFileSave>().SaveLog("http://" + hostIP + response.url);
                                        PackagingLabel.IsVisible = false;
                                        TimeLabel.IsVisible = false;
                                        activityIndicator.IsVisible = false;
                                        stack.Children.Add(EmailLabel);
                                        stack.Children.Add(buttongrid2);
                                    }
                                    else
                                    {
                                        // PopAllAsync clears every popup, this one included, so
                                        // the failure message replaces it. A failure there, such
                                        // as an already empty stack, is ignored.
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAllAsync(true);
                                        }
                                        catch { }
                                        PopupPage popup = new PopupPage(true);
                                        popup.setLabelText("There was an issue downloading the log file. Please try again later.", false);
                                        await PopupNavigation.Instance.PushAsync(popup, true);

                                    }



                                }
                                else
                                {
                                    // Hosts below API version 1 get the log through the device
                                    // browser instead. No file is saved, so filePath stays unset.
                                    Device.OpenUri(new Uri("http://" + hostIP + "/cgi-bin/luci/themes/dalvotra2/getlogs.htm?luci_username=admin&luci_password=" + password));
                                }
                            }
                            else
                            {
                                // Non-Android branch: the same version check, command and save
                                // steps as above.
                                if (connectInformation.api_version != null && apiVersion >= 1)
                                {
                                    LogLabel.IsVisible = false;
                                    buttongrid.IsVisible = false;

                                    stack.Children.Add(PackagingLabel);
                                    stack.Children.Add(TimeLabel);
                                    stack.Children.Add(activityIndicator);
                                    commandObject.GetSyslog = "true";
                                    var response = await Task.Run(() => DependencyService.Get<ISendCommand>().SendCommand(commandObject));


                                    if (response.task.Equals("success"))
                                    {
                                        filePath = DependencyService.Get<IFileSave>().SaveLog("http://" + hostIP + response.url);
                                        PackagingLabel.IsVisible = false;
                                        TimeLabel.IsVisible = false;
                                        activityIndicator.IsVisible = false;
                                        stack.Children.Add(EmailLabel);
                                        stack.Children.Add(buttongrid2);
                                    }
                                    else
                                    {
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAllAsync(true);
                                        }
                                        catch { }
                                        PopupPage popup = new PopupPage(true);
                                        popup.setLabelText("There was an issue downloading the log file. Please try again later.", false);
                                        await PopupNavigation.Instance.PushAsync(popup, true);

                                    }



                                }
                                else
                                {
                                    Device.OpenUri(new Uri("http://" + hostIP + "/cgi-bin/luci/themes/dalvotra2/getlogs.htm?luci_username=admin&luci_password=" + password));
                                }
                            }

                            // The guard is reset only after the whole branch has finished,
                            // including any awaited popup pushes.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        // If the indicator is still in stack and visible, the failure happened
                        // mid-download. It is then reported as a download failure after all popups
                        // are closed.
                        if (stack.Children.Contains(activityIndicator) && activityIndicator.IsVisible)
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAllAsync(true);
                            }
                            catch { }
                            PopupPage popup = new PopupPage(true);
                            popup.setLabelText("There was an issue downloading the log file. Please try again later.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        // When displayErrorMSG is set, the generic error popup is pushed on top of
                        // any download-failure message.
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        // The guard is cleared even after a failure, so the user can try again a
                        // second later.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                };
            }
            catch (Exception ex)
            {
                // A constructor cannot await, so the error popup's PushAsync is started without
                // waiting for it.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
        }
        /// <summary>
        /// Calls IDownloadFile.CheckForInternet up to three times, with arguments 3, 6 and 9, and
        /// stops at the first "success". A success on a retry is also reported through
        /// SendErrorData, with the device maker, model and retry argument, before returning true.
        /// Returns false when all three checks fail or anything throws.
        /// </summary>
        private static async Task<bool> CheckForInternetConnection()
        {
            try
            {


                // Task.Run keeps each blocking check off the UI thread. The result is compared as
                // a string, so only the exact text "success" counts.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else
                {
                    if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                    {
                        // The report text names the retry, for example "maker, model: First
                        // internet retry: 6". It is sent before returning true, so a slow send
                        // delays the page opening.
                        ErrorData ed = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6" };
                        await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(ed), "app.vendorhost.example"));
                        return true;
                    }
                    else
                    {
                        if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                        {
                            ErrorData ed = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9" };
                            await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(ed), "app.vendorhost.example"));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as offline. When displayErrorMSG is set, the exception text
                // is also sent and a popup is shown before returning false.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    ErrorData ed = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString() };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(Newtonsoft.Json.JsonConvert.SerializeObject(ed), "app.vendorhost.example"));
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
                return false;
            }
        }





        /// <summary>
        /// Shared by Cancel, No and Continue. It pops the top popup, normally this one. Taps are
        /// ignored while ButtonClicked is set, so a running download or page push is not
        /// interrupted, and pop failures are swallowed.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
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
        /// Both branches return true, so the back press is always consumed and the platform never
        /// handles it. The popup is popped only when preventBackButton is false, and that PopAsync
        /// is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (preventBackButton == false)
            {
                try
                {
                    PopupNavigation.Instance.PopAsync(true);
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
