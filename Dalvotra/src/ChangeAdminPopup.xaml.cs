/*
 * Shows a popup that takes a new admin password, sends it as a command to the device at the stored
 * connection IP, and reports the outcome. The constructor builds every control in code, adds only
 * the entry and the Cancel/Accept grid at first, and wires handlers that later add a waiting state
 * and then a success or error state to the stack from the XAML. The ButtonClicked flag is shared
 * by all three button handlers, so clicks are ignored while Accept is being handled and for one
 * second after. On success the new password goes into the app properties and into every local
 * product row whose serial number matches the connected board.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Plugin.SecureStorage;
using Rollbar;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeAdminPopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// OnBackButtonPressed reads this flag. The constructor sets it to true, so by default the
        /// hardware back button does nothing and only Cancel or Continue can close the popup.
        /// </summary>
        public bool preventBackButton { get; set; }

        /// <summary>
        /// Shared busy flag. Accept sets it when it starts, and a one-shot timer clears it one
        /// second after the handler finishes. Cancel and Continue do nothing while it is set.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public string imagePath { get; set; }


        /// <summary>
        /// connectInformation is captured by the Accept handler. It is used only after a successful
        /// send, to find the product rows by board serial number.
        /// </summary>
        public ChangeAdminPopup(ConnectInformation connectInformation)
        {

            try
            {
                // This must run before the code below touches stack and PasswordError, which are
                // defined in the XAML.
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                preventBackButton = true;
                ButtonClicked = false;

                //create change password entry
                Entry passwordEntry = new Entry
                {
                    Placeholder = "Enter new admin password",
                    IsPassword = false,
                    FontSize = App.fontSize,
                    IsTextPredictionEnabled = false,
                    IsSpellCheckEnabled = false,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    BackgroundColor = Color.White
                };

                //create buttons
                Button AcceptButton = new Button
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                Button CancelButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                // The guard stops Cancel from popping the page while an Accept click is still
                // being handled.
                CancelButton.Clicked += (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        PopupNavigation.Instance.PopAsync(true);
                    }
                };

                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                // Continue is added only after a send finishes, while ButtonClicked is still set.
                // Taps in its first second on screen are therefore ignored.
                ContinueButton.Clicked += (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        PopupNavigation.Instance.PopAsync(true);
                    }
                };

                //create other labels
                Label WaitingLabel = new Label
                {
                    Text = "Please wait for ConnecT to change the admin password...",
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
                    Text = "The admin password has been changed.",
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

                //update page if using roadlink
                if (CrossSecureStorage.Current.HasKey("ModelValue"))
                {

                    // When the stored model value equals this string, only the waiting label's
                    // wording is swapped. The command below still uses the same destination
                    // string.
                    if (CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
                    {
                        string waitingStr = WaitingLabel.Text;
                        string newString = waitingStr.Replace("ConnecT", "Roadlink");
                        WaitingLabel.Text = newString;
                    }
                }

                //create command object
                string resourceId = new Random().Next(0, 999).ToString();
                string adminPassword = Application.Current.Properties["password"] as string;
                string connectIP = Application.Current.Properties["ConnectIP"] as string;

                // A single command object is built for each popup and reused. Each Accept attempt
                // sets only ChangeAdminPassword, so resourceid and the current password and IP
                // keep the values they had when the popup opened. resourceid is a random number
                // from 0 to 998 as text, such as "417".
                CommandObject commandObject = new CommandObject
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = connectIP,
                    resourceid = resourceId,
                    admin_Password = adminPassword,
                };

                //add to layout
                stack.Children.Add(passwordEntry);

                // Cancel goes in column 0 and Accept in column 1, which puts Cancel on the left.
                // The single row has a fixed height of 50.
                Grid buttongrid = new Grid();
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });//button row
                buttongrid.Children.Add(AcceptButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);



                stack.Children.Add(buttongrid);

                //process button
                AcceptButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            string newPassword = passwordEntry.Text;

                            // Rejects empty input, whitespace-only input and anything shorter than
                            // 4 characters: "abc" fails and "abcd" passes. On failure the entry is
                            // cleared and the XAML error label is shown. The timer below then
                            // re-enables Accept after a second so the user can try again.
                            if (String.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 4)
                            {
                                PasswordError.IsVisible = true;
                                passwordEntry.Text = "";
                            }

                            else
                            {

                                PasswordError.IsVisible = false;

                                // The entry and buttons are hidden rather than removed. The
                                // waiting label and spinner are appended below them.
                                passwordEntry.IsVisible = false;
                                buttongrid.IsVisible = false;
                                AcceptButton.IsVisible = false;
                                CancelButton.IsVisible = false;

                                stack.Children.Add(WaitingLabel);
                                stack.Children.Add(activityIndicator);

                                commandObject.ChangeAdminPassword = newPassword;

                                //send command
                                ResponseObject responseObject = await Task.Run(() =>
                                {
                                    // SendCommand, resolved through DependencyService, runs on a
                                    // worker thread so the UI stays responsive. An exception from
                                    // the lookup or from the call becomes a "failed" response,
                                    // which leads to the error state rather than the outer catch.
                                    try
                                    {
                                        return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                    }
                                    catch (Exception)
                                    {
                                        return new ResponseObject { task = "failed" };
                                    }
                                });

                                // Only the exact text "success" counts as success. Any other task
                                // value, including the "failed" set above, takes the error branch.
                                if (responseObject.task == "success")
                                {
                                    // The app property and each matching database row get the same
                                    // _password value, which keeps the session and the stored
                                    // product in step.
                                    LoginInformation loginInformation = new LoginInformation(newPassword);
                                    Application.Current.Properties["password"] = loginInformation._password;

                                    //update admin password locally
                                    foreach (DalvotraProduct prod in App.connection.Table<DalvotraProduct>())
                                    {
                                        // Every row whose SerialNumber equals the board's serial
                                        // is rewritten, so duplicate rows for one device all get
                                        // the new password.
                                        if (connectInformation.board.serial_no.Equals(prod.SerialNumber))
                                        {
                                            // Each field is copied from the stored row, and only
                                            // AdminPassword changes. A column added to
                                            // DalvotraProduct must be copied here too, or it will
                                            // be reset.
                                            App.connection.InsertOrReplace(new DalvotraProduct
                                            {
                                                Id = prod.Id,
                                                SerialNumber = prod.SerialNumber,
                                                ModelImageFileName = prod.ModelImageFileName,
                                                AdminPassword = loginInformation._password,
                                                nickname = prod.nickname
                                            });
                                        }
                                    }

                                    // The waiting label and spinner are hidden, not removed. The
                                    // result label and Continue are appended after them.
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

                            // Returning false stops the timer after its first tick. ButtonClicked
                            // is therefore cleared once, one second after either a validation
                            // failure or a finished send.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception inside this async handler would otherwise escape the event.
                        // It is logged to Rollbar here and, when App.displayErrorMSG is set, also
                        // written to the console and shown in a popup.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage errorPopup = new PopupPage(true);
                            errorPopup.SetLabels("An error has occurred.",
                                "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(errorPopup, true);
                        }

                        // The same one-second reset as on the normal path, so a failure does not
                        // leave every button ignored.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };


            }
            catch (Exception e)
            {
                // A failure while building the page is logged and optionally shown. The popup
                // object is still created, but it may lack the controls or handlers that come
                // after the failing step.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage errorPopup = new PopupPage(true);
                    errorPopup.SetLabels("An error has occurred.",
                        "A message has been sent to Dalvotra support.", false);
                    // This is not awaited, because a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(errorPopup, true);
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
        /// Returning true marks the back press as handled, so the platform does not close the page
        /// itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Prevent hardware button from closing the modal page
            if (preventBackButton)
            {
                return true;
            }
            // Do not prevent closing
            else
            {
                // When back is allowed, the popup pops itself and still returns true. The empty
                // catch covers only exceptions thrown synchronously by PopAsync, because the
                // returned task is not awaited.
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
}
