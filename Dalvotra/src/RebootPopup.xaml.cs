/*
 * Builds a reboot confirmation popup in code by adding a title, a prompt and Cancel/Reboot buttons
 * to the XAML-declared `stack`. Pressing Reboot hides the prompt and shows a waiting label and
 * spinner. It then sends a command object flagged with `RestartUnit` to the device address read
 * from application properties, through the platform `ISendCommand` service on a background thread.
 * The result replaces the spinner with a success or error message and a Continue button. Cancel
 * and Continue both close the popup through `OkButton_click`, which the `ButtonClicked` flag
 * blocks while a send is in progress, and exceptions are logged to Rollbar.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SecureStorage;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RebootPopup
    {
        /// <summary>
        /// Set to true by the constructor and read only by `OnBackButtonPressed`.
        /// </summary>
        public bool preventBackButton { get; set; }
        public ConnectInformation connectInformation { get; set; }

        public object permissionChecked { get; }
        /// <summary>
        /// Set to true when a reboot send starts and cleared by a one-shot timer one second after
        /// the result is shown. While it is true, `OkButton_click` ignores presses, so the popup
        /// cannot be closed mid-send.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }
        public RebootPopup(ConnectInformation connect)
        {

            try
            {
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                preventBackButton = true;
                ButtonClicked = false;

                Label TitleLabel = new Label()
                {
                    Text = "Reboot",
                    FontSize = App.fontSize,
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 0, 60),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                Label mainText = new Label()
                {
                    Text = "This will reboot your ConnecT. Do you wish to reboot your ConnecT now?",
                    FontSize = App.fontSize,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(0, 0, 0, 90),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // The star weights 0.45/0.1/0.45 split the width so the two buttons sit in columns
                // 0 and 2 with a 10% gap between them. A single row has a fixed height of 40
                // units.
                Grid buttons = new Grid { BackgroundColor = Color.White };
                buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) });
                buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.45, GridUnitType.Star) });
                buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                Button CancelButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // Cancel shares the closing handler with Continue, so it too is ignored while
                // `ButtonClicked` is true.
                CancelButton.Clicked += OkButton_click;

                Button okButton = new Button
                {
                    Text = "Reboot",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // Built now but added to the stack only after the send result is known.
                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };
                ContinueButton.Clicked += OkButton_click;

                // The waiting, success and error views are created up front and appended to
                // `stack` later by the Reboot handler.
                Label WaitingLabel = new Label
                {
                    Text = "Please wait for ConnecT to respond...",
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
                    IsEnabled = true,
                };

                Label SuccessLabel = new Label
                {
                    Text = "Please wait while your ConnecT reboots. You will need to reconnect your smartphone or tablet to the ConnecT's network.",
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


                // The key is checked before its value is read. Only for the stored model "WF2-TH2"
                // are the waiting and prompt texts renamed; the success and error labels keep
                // their wording.
                if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue").Equals("WF2-TH2"))
                {
                    WaitingLabel.Text = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                    mainText.Text = mainText.Text.Replace("ConnecT", "Roadlink");
                }

                // `Random.Next` excludes its upper bound, so the id is a string from "0" to "998",
                // for example "417".
                string resourceId = (new Random()).Next(0, 999).ToString();
                // `Properties` is a dictionary, so a missing key throws and lands in the outer
                // catch. A non-string value becomes null through `as`.
                string password = Application.Current.Properties["password"] as string;
                string ConnectIP = Application.Current.Properties["ConnectIP"] as string;


                // The click handler captures this object and only sets `RestartUnit` when Reboot
                // is pressed.
                CommandObject commandObject = new CommandObject
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = ConnectIP,
                    resourceid = resourceId,
                    admin_Password = password
                };




                // `Grid.Children.Add(view, column, row)`, so Cancel goes in the left column and
                // Reboot in the right one, both in row 0.
                buttons.Children.Add(CancelButton, 0, 0);
                buttons.Children.Add(okButton, 2, 0);


                // `stack` comes from the XAML part of this class; later views are appended below
                // these three.
                stack.Children.Add(TitleLabel);
                stack.Children.Add(mainText);
                stack.Children.Add(buttons);


                okButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Drops repeat taps while a send is running or during the one-second
                        // cooldown after it.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            commandObject.RestartUnit = "yes";

                            // Hiding the button grid also stops Reboot from being pressed again
                            // once a result has been shown.
                            mainText.IsVisible = false;
                            buttons.IsVisible = false;
                            stack.Children.Add(WaitingLabel);
                            stack.Children.Add(activityIndicator);

                            // `Task.Run` keeps the blocking `SendCommand` call off the UI thread,
                            // and the await resumes on the UI context so `stack` can be changed.
                            // Any exception inside, including a missing service, becomes a
                            // "failed" response instead of reaching the outer catch.
                            ResponseObject rObject = await Task.Run(() => {
                                try
                                {
                                    return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                }
                                catch (Exception)
                                {
                                    return new ResponseObject { task = "failed" };
                                }
                            });


                            // Only the exact text "success" counts as success; any other value
                            // shows the error message. A null `task` would throw here and be
                            // handled by the catch below.
                            if (rObject.task.Equals("success"))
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
                            
                            // Returning false makes this a one-shot timer. After one second
                            // `ButtonClicked` is cleared so Continue can close the popup.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are always logged as critical; the popup message is shown only
                        // when `App.displayErrorMSG` is set.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());

                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        // The flag is also cleared after a failure, otherwise Cancel and Continue
                        // would stay blocked for good.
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
                // Handles failures while building the view, for example a missing application
                // property. `PushAsync` is not awaited because a constructor cannot await.
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    PopupNavigation.Instance.PushAsync(page, true);
                }
            }
        }

        /// <summary>
        /// Pops the topmost popup, which is this one when it is showing. Exceptions from the pop
        /// are swallowed so a failed close does not crash the event handler.
        /// </summary>
        async void OkButton_click(object sender, EventArgs e)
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
        /// Keeps the default behavior of the popup library for taps outside the popup.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();

        }

        /// <summary>
        /// Both paths return true, so the hardware back press is always reported as handled and the
        /// popup stays open. It can only be closed with Cancel or Continue.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (preventBackButton)
                return true;

            return true;
        }
    }
}
