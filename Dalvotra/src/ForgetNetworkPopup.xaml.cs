/*
 * Shows a confirmation popup for forgetting a saved Wi-Fi network, sends a delete command to the
 * device, and reports the result in the same popup. The constructor builds every view up front but
 * first shows only the prompt and a Forget/Cancel row; the rest is appended to the XAML `stack` as
 * the flow moves on. Forget hides the prompt, shows a waiting label and spinner, fills the shared
 * `CommandObject` with the SSID and delete flag, and sends it through the platform `ISendCommand`
 * service. A success or error label and a Continue button then follow. `ButtonClicked` is the one
 * flag shared by all button handlers to reject taps while a command is in flight, and exceptions
 * go to Rollbar and, when enabled, to an error popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rollbar;
using System;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgetNetworkPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Set to true when the forget flow starts, and set back to false by a one-second timer
        /// after it ends. While it is true, Cancel and Continue do nothing and Forget ignores taps.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Reads "password" and "ConnectIP" from Application.Current.Properties with the indexer,
        /// which throws if a key is absent. That throw, or a null savedNetwork, lands in the outer
        /// catch and leaves the page only partly built.
        /// </summary>
        public ForgetNetworkPopup(SavedNetworks savedNetwork)
		{
			try
			{
				// Must run first, because `title` and `stack` are elements defined in XAML and are
				// null until it runs.
				InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                title.TextColor = DalvotraColors.DalvotraBlue();

                Label ForgetLabel = new Label
                {
                    Text = "You are about to forget the " + savedNetwork.ssid + " network. Are you sure you want to forget this network?",
                    FontSize = App.fontSize,
                };
                Button AcceptButton = new Button
                {
                    Text = "Forget",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                Button DeclineButton = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                // Cancel only closes the popup. Exceptions from PopAsync, such as when no popup is
                // on the stack, are swallowed.
                DeclineButton.Clicked += async (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                };
                // Continue is added to the page only after the command finishes, on either
                // outcome, and then closes the popup just as Cancel does.
                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                ContinueButton.Clicked += async (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                };

                // This label, the spinner and the result labels are created now but join `stack`
                // only inside the Forget handler.
                Label WaitingLabel = new Label
                {
                    Text = "Please wait for ConnecT to forget the network...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,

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
                    Text = "The network has been forgotten.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };

                Label ErrorLabel = new Label
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };

                // HasKey is checked first because GetValue with a null default would return null
                // for a missing key, and calling Equals on that would throw. Only the one matching
                // model string changes the device name in the waiting text.
                if (Plugin.SecureStorage.CrossSecureStorage.Current.HasKey("ModelValue")
                    && (Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("ModelValue", null)).Equals("WF2-TH2"))
                {
                    var WaitingLabelText = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
                    WaitingLabel.Text = WaitingLabelText;
                }

                // Next's upper bound is exclusive, so the id is a string from "0" to "998", for
                // example "417".
                string resourceId = (new Random()).Next(0, 999).ToString();
                string admin_Password = Xamarin.Forms.Application.Current.Properties["password"] as string;
                var connect_ip = Xamarin.Forms.Application.Current.Properties["ConnectIP"] as string;
                // Built once here. DeleteSavedNetwork and ssid are added only when Forget is
                // tapped, just before sending.
                CommandObject commandObject = new CommandObject()
                {
                    CommandDestination = "ConnecT",
                    DestinationIP = connect_ip,
                    resourceid = resourceId,
                    admin_Password = admin_Password,
                };

                // One 50-unit row; the columns come from the child positions, so Cancel sits in
                // column 0 on the left and Forget in column 1 on the right.
                Grid buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(50) }
                        }
                };
                buttongrid.Children.Add(AcceptButton, 1, 0);
                buttongrid.Children.Add(DeclineButton, 0, 0);

                stack.Children.Add(ForgetLabel);
                stack.Children.Add(buttongrid);

                // Declared as null first so the lambda can refer to its own delegate when it
                // unsubscribes, which a single declaration with an initializer would not allow.
                EventHandler AcceptButton_Clicked = null;
                AcceptButton_Clicked = async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            // Set before any await so a second tap during the send is rejected.
                            // Unsubscribing means Forget cannot run again even after the flag is
                            // cleared.
                            ButtonClicked = true;
                            AcceptButton.Clicked -= AcceptButton_Clicked;
                            // Hidden rather than removed; the new views are appended below them in
                            // `stack`.
                            ForgetLabel.IsVisible = false;
                            buttongrid.IsVisible = false;

                            stack.Children.Add(WaitingLabel);
                            stack.Children.Add(activityIndicator);

                            commandObject.DeleteSavedNetwork = "yes";
                            commandObject.ssid = savedNetwork.ssid;
                            // SendCommand runs on a thread-pool thread so the UI does not freeze,
                            // and the await resumes on the UI context before views are changed. A
                            // null response or null `task` throws and goes to the catch below.
                            ResponseObject response = await Task.Run(() => DependencyService.Get<ISendCommand>().SendCommand(commandObject));

                            // Any other value, such as "failed", takes the error branch; both
                            // branches end by showing Continue.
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

                            // Returning false makes the timer fire only once, so for one second
                            // after the result appears a tap on Continue is ignored.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            PopupPage ErrorPopup = new PopupPage(true);
                            ErrorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(ErrorPopup);
                        }
                        // Adds the error views only if the waiting views were shown and no result
                        // was shown yet, so an exception thrown after the result appeared does not
                        // add a second Continue button.
                        if (stack.Children.Contains(WaitingLabel) && !stack.Children.Contains(ContinueButton))
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }
                        // The flag is also released on failure so the Continue or Cancel button
                        // works again. Accept stays unsubscribed, so the user can only close the
                        // popup.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };
                AcceptButton.Clicked += AcceptButton_Clicked;
            }
            catch (Exception ex)
            {
                // Catches failures while the page is being built, such as missing application
                // properties, so opening the popup does not crash.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    PopupPage ErrorPopup = new PopupPage(true);
                    ErrorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited, because a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(ErrorPopup);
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
        /// Returning true marks the back press as handled, so the page behind is not navigated. The
        /// popup is closed without checking ButtonClicked, so back still works while a command is
        /// in flight.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //close the current popup
            PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}
