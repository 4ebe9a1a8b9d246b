/*
 * Shows a confirmation popup for removing one product registration, building its controls in code
 * after InitializeComponent. Tapping Remove sets the ButtonClicked guard and checks connectivity
 * through CheckForInternetAsync. It then swaps the prompt and buttons for a waiting label and
 * spinner while IRegisterProduct.DeleteRegistration runs with the registration ID given to the
 * constructor. The returned string decides whether the success or the error label is shown, and
 * either one is followed by a Continue button. Cancel and Continue share one close handler, which
 * pops the popup and, if a successful removal set updateGPS, first sends an update message through
 * MessagingCenter.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Dalvotra.Utility;
using Rg.Plugins.Popup.Pages;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeleteRegistration : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Guards against overlapping taps. It is true from the moment Remove starts work until a
        /// one-second timer clears it, and while it is true both the Remove handler and the close
        /// handler ignore taps.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Set only after the service reports success; the close handler reads it to decide whether
        /// to send the update message before popping.
        /// </summary>
        public bool updateGPS { get; set; }

        public DeleteRegistration(string registrationID)
		{
            // Everything runs inside one try, so an exception while building the controls is
            // logged and, when App.displayErrorMSG is set, shown in an error popup, leaving
            // whatever was already added to stack.
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                updateGPS = false;
                title.TextColor = DalvotraColors.DalvotraBlue();

                //closes the popup; used by the cancel and continue buttons
                EventHandler OnButtonClickAsync = async (sender, e) =>
                {
                    // Ignored while a removal attempt is in progress, so Continue tapped less than
                    // a second after a result appears does nothing until the timer in the Remove
                    // handler resets the flag.
                    if (ButtonClicked == false)
                    {
                        if (updateGPS)
                        {
                            //Send a message that the GPS score should be updated
                            UpdateGPSDevicePage message = new UpdateGPSDevicePage
                            {
                                message = "update"
                            };
                            // The send is posted to the main thread, so subscribers to the
                            // UpdateGPSDevicePage key receive it there.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MessagingCenter.Send(message, "UpdateGPSDevicePage");
                            });
                        }

                        try
                        {
                            // Any exception from popping is swallowed, so this async void handler
                            // never throws out to the event source.
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                };

                var ForgetLabel = new Label { Text = "You are about to remove the registration for this product from this account? Are you sure you want to remove the registration?", FontSize = App.fontSize};
                // NoButton carries the Remove text and gets the deletion handler below; YesButton
                // carries the Cancel text and is wired only to the close handler.
                var NoButton = new Button { Text = "Remove", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), FontSize = App.fontSize, Margin = new Thickness(0, 0, 0, 10) };
                var YesButton = new Button { Text = "Cancel", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White, Margin = new Thickness(0, 0, 0, 10) };

                YesButton.Clicked += OnButtonClickAsync;

                // Created now but added to stack only once a result or an error is shown.
                var ContinueButton = new Button { Text = "Continue", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), FontSize = App.fontSize, Margin = new Thickness(0, 0, 0, 10) };
                ContinueButton.Clicked += OnButtonClickAsync;

                var buttongrid = new Grid();
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                // Cancel goes in column 0 and Remove in column 1 of the single row, which is 50
                // units high.
                buttongrid.Children.Add(NoButton, 1, 0);
                buttongrid.Children.Add(YesButton, 0, 0);


                // These four controls are held until Remove is tapped, and the handler below adds
                // them to stack as each state is reached.
                var WaitingLabel = new Label { Text = "Removing the registration...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };
                var activityIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DalvotraColors.DalvotraBlue(), IsEnabled = true };
                var SuccessLabel = new Label { Text = "The registration has been removed from your account.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };
                var ErrorLabel = new Label { Text = "There was an issue removing the registration. Please try again later.", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };


                stack.Children.Add(ForgetLabel);
                stack.Children.Add(buttongrid);

                //button to remove registration - triggers everything
                NoButton.Clicked += async (sender, e) =>
                 {
                     try
                     {
                         if (ButtonClicked == false)
                         {
                             // Set before the first await, so a second tap during the internet
                             // check or the service call is dropped.
                             ButtonClicked = true;
                             bool haveInternet = await CheckForInternetAsync();
                             if (haveInternet)
                             {
                                 //replace buttons with label
                                 ForgetLabel.IsVisible = false;
                                 // The prompt and buttons are hidden, not removed, and the catch
                                 // below relies on that to tell whether the waiting state was
                                 // reached.
                                 buttongrid.IsVisible = false;

                                 stack.Children.Add(WaitingLabel);
                                 stack.Children.Add(activityIndicator);

                                 // Runs the service call off the UI thread, with the
                                 // registrationID captured from the constructor as its only input.
                                 Task<string> task = Task.Run(() => DependencyService.Get<IRegisterProduct>().DeleteRegistration(registrationID));
                                 string r = await task;

                                 // Only the exact string success counts, and any other text takes
                                 // the error branch. A null result throws, and the catch then
                                 // shows the same error label.
                                 if (r.Equals("success"))
                                 {
                                     WaitingLabel.IsVisible = false;
                                     activityIndicator.IsVisible = false;

                                     stack.Children.Add(SuccessLabel);
                                     stack.Children.Add(ContinueButton);
                                     // Read by the close handler when Continue is tapped, which
                                     // triggers the update message.
                                     updateGPS = true;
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
                                 // Without a connection the prompt and buttons stay in place, so
                                 // the user can tap Remove again once the guard resets.
                                 var page = new PopupPage(true);
                                 page.setLabelText("No internet connection. Check your network and try again.", false);
                                 await PopupNavigation.Instance.PushAsync(page);
                             }
                             // One-shot timer: returning false stops it after the first tick. It
                             // clears the guard one second after the attempt ends, whatever the
                             // outcome.
                             Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                             {
                                 ButtonClicked = false;
                                 return false;
                             });
                         }
                     }
                     catch (Exception ex)
                     {
                         // The exception is always logged; the popup appears only when
                         // App.displayErrorMSG is set.
                         var rollbar = Rollbar.RollbarLocator.RollbarInstance;
                         rollbar.Log(Rollbar.ErrorLevel.Error, ex);
                         if (App.displayErrorMSG)
                         {
                             Console.WriteLine(ex.ToString());
                             var page = new PopupPage(true);
                             page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                             await PopupNavigation.Instance.PushAsync(page);
                         }
                         // Adds the error state only if the buttons were already hidden and
                         // Continue is not yet in stack. For example, a throw during the service
                         // call leaves the spinner up, so the spinner is hidden and ErrorLabel
                         // plus Continue are appended. A throw before the buttons were hidden
                         // leaves the prompt for another try.
                         if (!buttongrid.IsVisible && !stack.Children.Contains(ContinueButton))
                         {
                             WaitingLabel.IsVisible = false;
                             activityIndicator.IsVisible = false;

                             stack.Children.Add(ErrorLabel);
                             stack.Children.Add(ContinueButton);
                         }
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
                var rollbar = Rollbar.RollbarLocator.RollbarInstance;
                rollbar.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    var page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited because a constructor cannot await, so the push proceeds on its
                    // own.
                    PopupNavigation.Instance.PushAsync(page);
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

        //used to check for an internet connection before sending API requests.
        static async Task<bool> CheckForInternetAsync()
        {
            // Tries IDownloadFile.CheckForInternet up to three times in sequence, with arguments
            // 3.0, 6.0 and 9.0, and stops at the first try that returns success. A pass on the
            // second or third try still returns true, but it also sends an error report naming the
            // phone's manufacturer and model and which retry passed.
            try
            {
                //the point of this is to quickly call CheckForInternet three times, but, if the app has been opened after a long period of dormancy, usually the first few calls fail because they're too quick. We send a caught exception to server when fail because it's likely to be legit.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3.0))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6.0))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6" };
                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "service.example");
                    });
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9.0))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9" };
                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "service.example");
                    });
                    return true;
                }
                else
                {
                    // All three tries returned something other than success, and the Remove
                    // handler then shows its no-internet popup.
                    return false; //not connected
                }
            }

            catch (Exception ex)
            {
                var rollbar = Rollbar.RollbarLocator.RollbarInstance;
                rollbar.Log(Rollbar.ErrorLevel.Error, ex);
                // The error is sent to the server and shown only when App.displayErrorMSG is set.
                // In every case false is returned, so the Remove handler also pushes its
                // no-internet popup.
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString() };
                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "service.example");
                    });
                    var page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(page);
                }
                return false;
            }
        }
    }
}
