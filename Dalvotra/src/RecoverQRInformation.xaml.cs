/*
 * Shows a popup that asks whether to recover the admin password for the device behind a QR code
 * ID, and builds all of its views in code inside the XAML-defined `stack`. Tapping Yes first
 * confirms internet access through checkRecoveryForNetwork, which tries up to three times. It then
 * calls recoverQR on a background thread and stores the returned admin password in
 * Application.Current.Properties. The question is replaced by a success or error message, followed
 * by a Continue button that closes the popup. All three buttons share the ButtonClicked flag,
 * which blocks taps while a request runs and for one second after it ends.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Dalvotra.Utility;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
 
    public partial class RecoverQRInformation : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Re-entry guard shared by every button handler. Only the Yes handler sets it, and only a
        /// one-shot timer clears it, so Cancel and Continue do nothing while it is true.
        /// </summary>
        public bool ButtonClicked { get; set; }
         public string imagePath { get; set; }


        /// <summary>
        /// qrcodeID is captured by the Yes handler and passed unchanged to recoverQR; nothing is
        /// requested until Yes is tapped. An exception here is logged and may be shown, which
        /// leaves the popup partly built.
        /// </summary>
        public RecoverQRInformation(string qrcodeID)
        {
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;


                // The title color is set here rather than in the XAML, so it matches the shared
                // DalvotraBlue used by the spinner.
                title.TextColor = DalvotraColors.DalvotraBlue();
                // Only this label and the button grid are added to `stack` at first. The waiting,
                // spinner, success, error and Continue views are created now but added later by
                // the Yes handler.
                var ForgetLabel = new Label {Text = "Would you like to recover the admin password for this device?",
                FontSize = App.fontSize
                };

                var okButton = new Button { Text = "Yes", FontSize = App.fontSize, TextColor = Color.White };
                okButton.BackgroundColor = Color.FromHex("#008bce");

                okButton.Margin = new Thickness(0, 0, 0,10);
                var cancelButton = new Button { Text = "Cancel", FontSize = App.fontSize, TextColor = Color.White };
                cancelButton.BackgroundColor = Color.FromHex("#008bce");

                cancelButton.Margin = new Thickness(0, 0, 0, 10);

                // Closes the topmost popup with animation unless a recovery is in progress. An
                // exception from the pop is swallowed, so the tap simply has no effect.
                cancelButton.Clicked += async (sender, e) =>
                {

                    if (ButtonClicked == false)
                    {
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                    }


                };

                var ContinueButton = new Button { Text = "Continue", FontSize = App.fontSize, TextColor = Color.White};
                ContinueButton.BackgroundColor = Color.FromHex("#008bce");

                ContinueButton.Margin = new Thickness(0, 0, 0, 10);

                // Continue is appended after either outcome. The guard is cleared only one second
                // after the Yes handler finishes, so a tap within that second is ignored.
                ContinueButton.Clicked += async (sender, e) =>
                {

                    if (ButtonClicked == false)
                    {
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                    }


                };

                // The grid gets a single 50-unit row, with Cancel in column 0 on the left and Yes
                // in column 1 on the right. The padding keeps both buttons off the popup edges.
                var buttongrid = new Grid();
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(okButton, 1, 0);
                buttongrid.Children.Add(cancelButton, 0, 0);

                var WaitingLabel = new Label { Text="Getting the information...", TextColor=Color.FromHex("#565656"), FontSize=App.fontSize, HorizontalOptions=LayoutOptions.Center };
                var activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = Utility.DalvotraColors.DalvotraBlue(),
                    IsEnabled = true
                };

                var SuccessLabel = new Label { Text = "The password has been recovered for this unit.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

                var ErrorLabel = new Label { Text = "There was an issue getting the information. Please try again later.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };

                stack.Children.Add(ForgetLabel);
                stack.Children.Add(buttongrid);

                // The flag is set before the first await, so a second tap during the network check
                // or the request is dropped.
                okButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;

                        
                            // If every connection attempt fails, an alert is pushed and the
                            // question and buttons stay visible. The user can try again once the
                            // timer below clears the flag.
                            if (await checkRecoveryForNetwork() == true)
                            {

                                // Hiding these views, rather than removing them, keeps the
                                // question out of view while the spinner and the result are
                                // appended beneath it.
                                ForgetLabel.IsVisible = false;
                         

                                buttongrid.IsVisible = false;

                                stack.Children.Add(WaitingLabel);
                                stack.Children.Add(activityIndicator);

                                // recoverQR is a blocking platform call, so it runs through
                                // Task.Run. The await resumes in the handler's UI context, and
                                // that is what lets the stack be modified afterwards.
                                var recoverPasswordTask = 
                                Task.Run(() =>
                                {


                                    return Xamarin.Forms.DependencyService.Get<IRegisterProduct>().recoverQR(qrcodeID);
                                
                                });
                                 
                                QRCodes recoverPasswordFromQR = await recoverPasswordTask; 

                                // A non-null id is the only success test. If the result object
                                // itself is null, the exception goes to the catch below, and
                                // because the waiting label is visible at that point, the catch
                                // shows the same error view.
                                if(recoverPasswordFromQR.id != null)
                                {
                                    // The raw admin_password goes through LoginInformation, and
                                    // its _password value is what gets stored under the "password"
                                    // key.
                                    LoginInformation LI = new LoginInformation(recoverPasswordFromQR.content.admin_password);
                                    Application.Current.Properties["password"] = LI._password;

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
                            else
                            {
                                var alert = new PopupPage(true);
                                alert.setLabelText("No internet connection. Check your network and try again.", false);
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert, true);
                            }
                            // Returning false makes the timer fire only once, so one second after
                            // the outcome is shown the buttons respond again.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);

                        // The error view is swapped in only if the failure happened while the
                        // waiting label was showing, that is, during the request. Failures before
                        // that point leave the original question on screen.
                        if (stack.Children.Contains(WaitingLabel) && WaitingLabel.IsVisible)
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;

                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }

                        // When displayErrorMSG is set, an error popup is pushed on top of this
                        // one, and this popup stays open underneath it.
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var alert = new PopupPage(true);
                            alert.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }

                };
            }
            catch(Exception e)
            {
                // Construction failures are logged, and the alert push here is not awaited,
                // because a constructor cannot await.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);

                if(App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    var alert = new PopupPage(true);
                    alert.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert, true);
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
        /// Calls CheckForInternet up to three times, passing 3, then 6, then 9, and stops at the
        /// first call that returns "success". A success on the second or third try also sends a
        /// diagnostic message naming the device and the retry before true is returned. If all three
        /// calls fail it returns false.
        /// </summary>
        internal static async Task<bool> checkRecoveryForNetwork()
        {
            try
            {
                // The platform check may block, so each attempt runs on a worker thread. Only the
                // exact string "success" counts as connected.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else
                {

                    if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                    {
                        // The ErrorData description names the phone maker, the model and which
                        // retry succeeded. It is serialized to JSON and passed to SendErrorData.
                        ErrorData errorData = new ErrorData();
                        errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";

                        await Task.Run(() =>
                        {
                            var json2 = Newtonsoft.Json.JsonConvert.SerializeObject(errorData);
                            DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json2, "app.service.example");
                        });
                        return true;
                    }
                    else
                    {
                        if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                        {
                            ErrorData errorData = new ErrorData();
                            errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9";

                            await Task.Run(() =>
                            {
                                var json2 = Newtonsoft.Json.JsonConvert.SerializeObject(errorData);
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json2, "app.service.example");
                            });

                            return true;
                        }
                        return false;

                    }

                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the diagnostic send above, ends up here.
                // It is logged, reported and shown only when displayErrorMSG is set, and the
                // method returns false, which the caller treats the same as having no network.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);

                if(App.displayErrorMSG) 
                {
                Console.WriteLine(e.ToString());
                ErrorData errorData = new ErrorData();
                errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();

                await Task.Run(() =>
                {
                    var json2 = Newtonsoft.Json.JsonConvert.SerializeObject(errorData);
                    DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json2, "app.service.example");
                });

                var alert = new PopupPage(true);
                alert.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(alert, true);

                }
                return false;
            }

        }
    }
}
