/*
 * Runs a five-step quick start wizard inside one popup that lets the user change the extender's
 * administrator password, network name and network password, then sends the changes to the device
 * in a single command. The constructor styles the controls, shows page1 and wires the buttons; the
 * pageN methods show or hide one step's controls, and their show branch records the step in
 * pageState, which the swipe handlers read. Values accepted on each step are kept in
 * adminPassword, networkName and networkPassword, put back into the entries when a step is shown
 * again, and listed on page5 for confirmation. Confirming builds a CommandObject, sends it on a
 * worker thread through ISendCommand, and shows a success or failure screen. The ButtonClicked
 * flag and a one-second one-shot timer stop a burst of taps from running a handler twice.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Dalvotra.Utility;
using Rollbar;
using Plugin.Connectivity;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickSetup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// pageState holds "page1" to "page5" and drives the swipe navigation.
        /// </summary>
        public string pageState { get; set; }
        /// <summary>
        /// adminPassword, networkName and networkPassword stay null until a step accepts a
        /// non-empty value. Null means the setting is left unchanged.
        /// </summary>
        public String adminPassword { get; set; }
        public String networkName { get; set; }
        public String networkPassword { get; set; }
        /// <summary>
        /// Shared tap guard for all the button handlers: true from an accepted tap until
        /// ResetButtonClicked clears it. ContinueButton reads it but never sets it, and
        /// OnNoOrCancelClicked sets it without clearing it.
        /// </summary>
        public Boolean ButtonClicked { get; set; }
        /// <summary>
        /// Only factory_settings is read from this object in this class, by the constructor and by
        /// page1.
        /// </summary>
        public ConnectInformation information { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Builds the whole wizard in one layout: every step's controls already exist in the XAML
        /// and are only shown or hidden. The wizard starts on page1, which asks whether to run the
        /// setup.
        /// </summary>
        public QuickSetup(ConnectInformation connectInformation)
        {
            // A failure anywhere in this block skips the rest of it, so controls styled later keep
            // their XAML look and handlers attached later are never wired; the catch only logs and
            // optionally shows the error popup.
            try
            {
                // Creates the named XAML elements used below; before this call those fields are
                // null and any property access on them would throw.
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                // Starts cleared so the first tap on any button is accepted.
                ButtonClicked = false;
                information = connectInformation;
                // Matches the page1 controls made visible below, so a swipe before any navigation
                // sees the first step and does nothing.
                pageState = "page1";
                // The error labels only get a font size here; their IsVisible is toggled later by
                // the step handlers and by the hide branches of the pageN methods.
                SSIDError.FontSize = App.fontSize;
                PasswordError.FontSize = App.fontSize;
                PasswordNetworkError.FontSize = App.fontSize;

                // page1 text: the prompt asking whether to run the wizard, with Yes and No below
                // it.
                startQuickSetup.Text = "Would you like to run the Quick Start guide to help with the initial setup?";
                startQuickSetup.IsVisible = true;
                startQuickSetup.HorizontalOptions = LayoutOptions.Start;
                startQuickSetup.TextColor = Color.FromHex("#565656");
                startQuickSetup.FontSize = App.fontSize;


                // Hidden by default and turned on below only when the device reports factory
                // defaults.
                factoryLabel.Text = "Your ConnecT system is using the factory defaults.";
                factoryLabel.HorizontalOptions = LayoutOptions.Start;
                factoryLabel.TextColor = Color.FromHex("#565656");
                factoryLabel.FontSize = App.fontSize;
                factoryLabel.IsVisible = false;


                // Only page1's controls are made visible in the constructor; the other steps stay
                // as the XAML declares them until a pageN show call.
                AcceptButton.IsVisible = true;
                AcceptButton.Text = "Yes";
                AcceptButton.TextColor = Color.White;
                AcceptButton.BackgroundColor = Color.FromHex("#008bce");
                AcceptButton.Margin = new Thickness(0, 0, 0, 10);
                AcceptButton.FontSize = App.fontSize;

                CancelButton.IsVisible = true;
                CancelButton.Text = "No";
                CancelButton.TextColor = Color.White;
                CancelButton.BackgroundColor = Color.FromHex("#008bce");
                CancelButton.Margin = new Thickness(0, 0, 0, 10);
                CancelButton.FontSize = App.fontSize;

                // The same padding and single 50-unit row pattern is repeated for each step's
                // button grid further down.
                buttongrid.Padding = new Thickness(20, 10, 20, 0);
                // Each button grid gets one fixed 50-unit row. The constructor runs once, so each
                // grid gets only one row.
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.IsVisible = true;

                // connectInformation must not be null. It is kept in information because page1
                // reads it again when the user returns to the first page.
                if (connectInformation.factory_settings != null && connectInformation.factory_settings.Equals("yes"))
                {
                    factoryLabel.IsVisible = true;
                }

                // The StepN controls belong to page N+1: Step1 is the admin password on page2,
                // Step2 the network name on page3, Step3 the network password on page4, and Step4
                // the summary on page5.
                Step1Label.Text = "ConnecT Adminstrator Password";
                Step1Label.FontAttributes = FontAttributes.Bold;
                Step1Label.HorizontalOptions = LayoutOptions.Start;
                Step1Label.TextColor = Color.FromHex("#565656");
                Step1Label.FontSize = App.fontSize;

                AdminDescription.Text = "Change the administrator password to enhance the security of your ConnecT extender. Your ConnecT device uses this password to safeguard features such as scanning for available WiFi networks and updating ConnecT software. It is HIGHLY RECOMMENDED to change this password from the factory default.";
                AdminDescription.HorizontalOptions = LayoutOptions.Start;
                AdminDescription.TextColor = Color.FromHex("#565656");
                AdminDescription.FontSize = App.fontSize;

                EnterAdmin.Text = "Enter your new, administrator password below (or leave blank to keep the current password)";
                EnterAdmin.HorizontalOptions = LayoutOptions.Start;
                EnterAdmin.TextColor = Color.FromHex("#565656");
                EnterAdmin.FontSize = App.fontSize;

                // The placeholder only shows while the entry is empty, which is also the case
                // treated as keep the current password.
                passwordEntry.Placeholder = "Enter new admin password";
                // The entries show plain text so the user can check what they typed. The summary
                // repeats the values in clear text too.
                passwordEntry.IsPassword = false;
                passwordEntry.Keyboard = Keyboard.Default;
                passwordEntry.TextColor = Color.FromHex("#565656");
                passwordEntry.BackgroundColor = Color.White;
                passwordEntry.FontSize = App.fontSize;

                // The 4-character minimum shown here is the one Step1AcceptButton checks before
                // storing adminPassword.
                adminRequirement.Text = "* must be at least 4 characters";
                adminRequirement.HorizontalOptions = LayoutOptions.Start;
                adminRequirement.TextColor = Color.FromHex("#565656");
                adminRequirement.FontSize = App.fontSize;

                // Next and Back on this step are handled by Step1AcceptButton and Step1BackButton
                // below.
                Step1AcceptButton.Text = "Next";
                Step1AcceptButton.TextColor = Color.White;
                Step1AcceptButton.BackgroundColor = Color.FromHex("#008bce");
                Step1AcceptButton.Margin = new Thickness(0, 0, 0, 10);
                Step1AcceptButton.FontSize = App.fontSize;

                Step1BackButton.Text = "Back";
                Step1BackButton.TextColor = Color.White;
                Step1BackButton.BackgroundColor = Color.FromHex("#008bce");
                Step1BackButton.Margin = new Thickness(0, 0, 0, 10);
                Step1BackButton.FontSize = App.fontSize;


                // Holds Step1's Next and Back buttons; page2 shows and hides it as one unit.
                buttongridstep1.Padding = new Thickness(20, 10, 20, 0);
                buttongridstep1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                // Title for page3, where the new network name is entered.
                Step2Label.Text = "ConnecT Network Name (aka SSID and ConnecT Name)";
                Step2Label.FontAttributes = FontAttributes.Bold;
                Step2Label.HorizontalOptions = LayoutOptions.Start;
                Step2Label.TextColor = Color.FromHex("#565656");
                Step2Label.FontSize = App.fontSize;

                SSIDDescription.Text = "Change the network name of your ConnecT extender to uniquely identify your network. Your phone, tablet, or computer connects to this network name to gain access to the internet.";
                SSIDDescription.HorizontalOptions = LayoutOptions.Start;
                SSIDDescription.TextColor = Color.FromHex("#565656");
                SSIDDescription.FontSize = App.fontSize;

                EnterSSID.Text = "Enter your new, unique network name below (or leave blank to keep the current name)";
                EnterSSID.HorizontalOptions = LayoutOptions.Start;
                EnterSSID.TextColor = Color.FromHex("#565656");
                EnterSSID.FontSize = App.fontSize;

                // The 4 to 32 range here matches the check in the Step2AcceptButton handler.
                SSIDRequirement.Text = "* must be between 4 and 32 characters";
                SSIDRequirement.HorizontalOptions = LayoutOptions.Start;
                SSIDRequirement.TextColor = Color.FromHex("#565656");
                SSIDRequirement.FontSize = App.fontSize;

                // SSIDEntry.Text becomes networkName when Step2 accepts it and is refilled from
                // networkName when page3 is shown again.
                SSIDEntry.Placeholder = "Enter new network name (SSID)";
                SSIDEntry.IsPassword = false;
                SSIDEntry.Keyboard = Keyboard.Default;
                SSIDEntry.TextColor = Color.FromHex("#565656");
                SSIDEntry.BackgroundColor = Color.White;
                SSIDEntry.FontSize = App.fontSize;

                Step2AcceptButton.Text = "Next";
                Step2AcceptButton.TextColor = Color.White;
                Step2AcceptButton.BackgroundColor = Color.FromHex("#008bce");
                Step2AcceptButton.Margin = new Thickness(0, 0, 0, 10);
                Step2AcceptButton.FontSize = App.fontSize;

                Step2BackButton.Text = "Back";
                Step2BackButton.TextColor = Color.White;
                Step2BackButton.BackgroundColor = Color.FromHex("#008bce");
                Step2BackButton.Margin = new Thickness(0, 0, 0, 10);
                Step2BackButton.FontSize = App.fontSize;

                buttongridstep2.Padding = new Thickness(20, 10, 20, 0);
                buttongridstep2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                // Title for page4, the network password step.
                Step3Label.Text = "ConnecT Network Password";
                Step3Label.FontAttributes = FontAttributes.Bold;
                Step3Label.HorizontalOptions = LayoutOptions.Start;
                Step3Label.TextColor = Color.FromHex("#565656");
                Step3Label.FontSize = App.fontSize;

                passwordDescription.Text = "Change the network password of your ConnecT extender to make it easier to remember. Your phone, tablet, or computer uses this password when connecting to the ConnecT network.";
                passwordDescription.HorizontalOptions = LayoutOptions.Start;
                passwordDescription.TextColor = Color.FromHex("#565656");
                passwordDescription.FontSize = App.fontSize;

                enterPassword.Text = "Enter your new, easy-to-remember network password below (or leave blank to keep the current password)";
                enterPassword.HorizontalOptions = LayoutOptions.Start;
                enterPassword.TextColor = Color.FromHex("#565656");
                enterPassword.FontSize = App.fontSize;

                // The 8-character minimum matches the Step3AcceptButton check and the left-swipe
                // check on page4.
                passwordRequirement.Text = "* must be at least 8 characters";
                passwordRequirement.HorizontalOptions = LayoutOptions.Start;
                passwordRequirement.TextColor = Color.FromHex("#565656");
                passwordRequirement.FontSize = App.fontSize;

                // Entry that feeds networkPassword once it passes the 8-character check.
                passwordNetworkEntry.Placeholder = "Enter new network password";
                passwordNetworkEntry.IsPassword = false;
                passwordNetworkEntry.Keyboard = Keyboard.Default;
                passwordNetworkEntry.TextColor = Color.FromHex("#565656");
                passwordNetworkEntry.BackgroundColor = Color.White;
                passwordNetworkEntry.FontSize = App.fontSize;

                Step3AcceptButton.Text = "Next";
                Step3AcceptButton.TextColor = Color.White;
                Step3AcceptButton.BackgroundColor = Color.FromHex("#008bce");
                Step3AcceptButton.Margin = new Thickness(0, 0, 0, 10);
                Step3AcceptButton.FontSize = App.fontSize;

                Step3BackButton.Text = "Back";
                Step3BackButton.TextColor = Color.White;
                Step3BackButton.BackgroundColor = Color.FromHex("#008bce");
                Step3BackButton.Margin = new Thickness(0, 0, 0, 10);
                Step3BackButton.FontSize = App.fontSize;

                buttongridstep3.Padding = new Thickness(20, 10, 20, 0);
                buttongridstep3.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                // Title for page5, the summary screen reached after the network password step.
                Step4Label.Text = "Verify Changes";
                Step4Label.FontAttributes = FontAttributes.Bold;
                Step4Label.HorizontalOptions = LayoutOptions.Start;
                Step4Label.TextColor = Color.FromHex("#565656");
                Step4Label.FontSize = App.fontSize;

                // adminLabel, nameLabel and passwordLabel get no text here; page5's show branch
                // fills them from the stored values each time the summary appears.
                adminLabel.HorizontalOptions = LayoutOptions.Start;
                adminLabel.TextColor = Color.FromHex("#565656");
                adminLabel.FontSize = App.fontSize;

                nameLabel.HorizontalOptions = LayoutOptions.Start;
                nameLabel.TextColor = Color.FromHex("#565656");
                nameLabel.FontSize = App.fontSize;

                passwordLabel.HorizontalOptions = LayoutOptions.Start;
                passwordLabel.TextColor = Color.FromHex("#565656");
                passwordLabel.FontSize = App.fontSize;

                // Question shown above the Yes, Back and Cancel buttons of the summary.
                confirmationLabel.Text = "Are these ConnecT settings correct?";
                confirmationLabel.FontAttributes = FontAttributes.Bold;
                confirmationLabel.HorizontalOptions = LayoutOptions.Start;
                confirmationLabel.TextColor = Color.FromHex("#565656");
                confirmationLabel.FontSize = App.fontSize;

                // Yes on the summary runs the AcceptButton2 handler, which sends the command to
                // the device.
                AcceptButton2.Text = "Yes";
                AcceptButton2.TextColor = Color.White;
                AcceptButton2.BackgroundColor = Color.FromHex("#008bce");
                AcceptButton2.Margin = new Thickness(0, 0, 0, 10);
                AcceptButton2.FontSize = App.fontSize;

                Step4BackButton.Text = "Back";
                Step4BackButton.TextColor = Color.White;
                Step4BackButton.BackgroundColor = Color.FromHex("#008bce");
                Step4BackButton.Margin = new Thickness(0, 0, 0, 10);
                Step4BackButton.FontSize = App.fontSize;

                // Cancel shares OnNoOrCancelClicked with the No button on page1, so it stores the
                // same reminder value and closes the popup.
                CancelButton2.Text = "Cancel";
                CancelButton2.TextColor = Color.White;
                CancelButton2.BackgroundColor = Color.FromHex("#008bce");
                CancelButton2.Margin = new Thickness(0, 0, 0, 10);
                CancelButton2.FontSize = App.fontSize;

                // Holds the summary buttons; page5 shows and hides it as one unit.
                buttongrid2.Padding = new Thickness(20, 10, 20, 0);
                buttongrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                // The waiting label and spinner are made visible only while the command is in
                // flight, in the AcceptButton2 handler.
                WaitingLabel.Text = "Waiting for ConnecT to respond...";
                WaitingLabel.TextColor = Color.FromHex("#565656");
                WaitingLabel.FontSize = App.fontSize;
                WaitingLabel.HorizontalOptions = LayoutOptions.Center;

                // The indicator is set running from the start, so whether it is seen depends only
                // on its IsVisible, which the confirm handler toggles.
                activityIndicator.IsRunning = true;
                activityIndicator.HorizontalOptions = LayoutOptions.Center;
                activityIndicator.VerticalOptions = LayoutOptions.Center;
                activityIndicator.Color = DalvotraColors.DalvotraBlue();
                activityIndicator.IsEnabled = true;

                // Success screen text, shown together with the write-down notice, the three result
                // labels and Continue.
                SuccessLabel.Text = "Congrats! Your Dalvotra ConnecT is now ready to keep you connected!";
                SuccessLabel.FontAttributes = FontAttributes.Bold;
                SuccessLabel.TextColor = Color.FromHex("#565656");
                SuccessLabel.FontSize = App.fontSize;
                SuccessLabel.HorizontalOptions = LayoutOptions.Start;

                // Continue is shown after both success and failure and only closes the popup.
                ContinueButton.Text = "Continue";
                ContinueButton.TextColor = Color.White;
                ContinueButton.BackgroundColor = Color.FromHex("#008bce");
                ContinueButton.Margin = new Thickness(0, 0, 0, 10);
                ContinueButton.FontSize = App.fontSize;

                // Failure screen text, shown with Continue when the device does not answer with
                // "success".
                FailureLabel.Text = "There was an error communicating to the device. Please try again later.";
                FailureLabel.TextColor = Color.FromHex("#565656");
                FailureLabel.FontSize = App.fontSize;
                FailureLabel.HorizontalOptions = LayoutOptions.Center;

                // Heading above AdmLabel, NetwLabel and NetwpLabel on the success screen.
                WriteDownLabel.TextColor = Color.FromHex("#565656");
                WriteDownLabel.FontAttributes = FontAttributes.Bold;
                WriteDownLabel.FontSize = App.fontSize;
                WriteDownLabel.HorizontalOptions = LayoutOptions.Start;
                WriteDownLabel.Text = "Please write down or take a screenshot of your new settings";
                WriteDownLabel.Margin = new Thickness(0, 10, 0, 0);

                // AdmLabel, NetwLabel and NetwpLabel get their text in page5 alongside the summary
                // labels, so the success screen repeats the confirmed values.
                AdmLabel.TextColor = Color.FromHex("#565656");
                // These three final labels use a fixed font size of 18 instead of App.fontSize.
                AdmLabel.FontSize = 18;
                AdmLabel.HorizontalOptions = LayoutOptions.Start;
                AdmLabel.Margin = new Thickness(0, 10, 0, 0);

                NetwLabel.TextColor = Color.FromHex("#565656");
                NetwLabel.FontSize = 18;
                NetwLabel.HorizontalOptions = LayoutOptions.Start;
                NetwLabel.Margin = new Thickness(0, 10, 0, 0);

                NetwpLabel.TextColor = Color.FromHex("#565656");
                NetwpLabel.FontSize = 18;
                NetwpLabel.HorizontalOptions = LayoutOptions.Start;
                NetwpLabel.Margin = new Thickness(0, 10, 0, 10);

                // Yes on page1: leaves the start prompt and opens the admin password step.
                AcceptButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        // ButtonClicked blocks repeated taps. Each handler sets it, and a
                        // one-second timer clears it through ResetButtonClicked, so every path that sets it must
                        // also start that timer.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // Hide runs before show because only the show branch writes pageState,
                            // which must end up naming the new page.
                            page1("hide");
                            page2("show");
                            // Returning false from ResetButtonClicked makes Device.StartTimer fire only once.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());

                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the handlers are reported at Info level, not as errors.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        // The error popup appears only when App.displayErrorMSG is on; otherwise
                        // the failure is only logged.
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            // The push is not awaited, so the handler returns without waiting for
                            // the error popup to appear.
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        // The timer is restarted in the catch as well, so an exception cannot
                        // leave ButtonClicked set and lock every button.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Next on the admin password step: checks the entry and either advances to page3
                // or shows adminError.
                Step1AcceptButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // An empty or null entry means keep the current admin password: the
                            // step advances and adminPassword is left unchanged. With 1 to 3
                            // characters the error shows and the page stays.
                            if (passwordEntry.Text != null && passwordEntry.Text.Length != 0)
                            {
                                // Worked case: "abc" has length 3, fails this test and shows
                                // adminError; "abcd" has length 4 and is stored.
                                if (passwordEntry.Text.Length >= 4)
                                {
                                    adminError.IsVisible = false;
                                    // The only place in the button flow that writes adminPassword;
                                    // it is then shown on page5 and sent as AdminPassword.
                                    adminPassword = passwordEntry.Text;
                                    page2("hide");
                                    page3("show");
                                }
                                else
                                {
                                    // The page does not change and adminPassword keeps whatever it
                                    // held before.
                                    adminError.IsVisible = true;
                                }
                            }
                            else
                            {
                                // An empty entry leaves adminPassword as it was, so a value
                                // accepted on an earlier pass through this step is still the one
                                // summarised and sent.
                                adminError.IsVisible = false;
                                page2("hide");
                                page3("show");
                            }
                            // The timer starts on every path, including the error path, so the
                            // user can retry after fixing the entry.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Back on the admin password step returns to the page1 prompt.
                Step1BackButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            page2("hide");
                            // page1's show branch re-reads information to decide whether the
                            // factory notice is shown again.
                            page1("show");
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Next on the network name step: checks the entry length and either advances to
                // page4 or shows SSIDError.
                Step2AcceptButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // An empty name keeps the current SSID. Otherwise it must be 4 to 32
                            // characters inclusive, so "abcd" passes and "abc" does not.
                            if (SSIDEntry.Text != null && SSIDEntry.Text.Length != 0)
                            {
                                // Worked case: a 33-character name fails and shows SSIDError; a
                                // 32-character name passes.
                                if (SSIDEntry.Text.Length >= 4 && SSIDEntry.Text.Length <= 32)
                                {
                                    // Stored before the page switch so page5 and the command both
                                    // see the accepted name.
                                    networkName = SSIDEntry.Text;
                                    SSIDError.IsVisible = false;
                                    page3("hide");
                                    page4("show");
                                }
                                else
                                {
                                    // The page stays on page3 and networkName keeps its earlier
                                    // value.
                                    SSIDError.IsVisible = true;
                                }
                            }
                            else
                            {
                                // As with the admin step, an empty entry leaves networkName
                                // unchanged rather than clearing it.
                                SSIDError.IsVisible = false;
                                page3("hide");
                                page4("show");
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Back on the network name step returns to the admin password step; page2's show
                // branch refills passwordEntry from adminPassword if it is set.
                Step2BackButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            page3("hide");
                            page2("show");
                            // The SSID error is cleared when leaving the step so it is not still
                            // showing when the user comes back.
                            SSIDError.IsVisible = false;
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Next on the network password step: checks the length and either opens the
                // summary or shows PasswordNetworkError.
                Step3AcceptButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // An empty password keeps the current one. Otherwise at least 8
                            // characters are needed, so "abcdefgh" passes.
                            if (passwordNetworkEntry.Text != null && passwordNetworkEntry.Text.Length != 0)
                            {
                                // Worked case: a 7-character password fails; with 8 it is stored
                                // and page5 is built from the three stored values.
                                if (passwordNetworkEntry.Text.Length >= 8)
                                {
                                    // Stored before page5("show") runs, because that call reads
                                    // networkPassword to fill the summary labels.
                                    networkPassword = passwordNetworkEntry.Text;
                                    PasswordNetworkError.IsVisible = false;
                                    page4("hide");
                                    page5("show");
                                }
                                else
                                {
                                    // Uses PasswordNetworkError, the label this step's handlers
                                    // show and clear.
                                    PasswordNetworkError.IsVisible = true;
                                }
                            }
                            else
                            {
                                // An empty entry goes straight to the summary with networkPassword
                                // as it was.
                                PasswordNetworkError.IsVisible = false;
                                page4("hide");
                                page5("show");
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Back on the network password step returns to the network name step.
                Step3BackButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            page4("hide");
                            page3("show");
                            // Clears this step's error label on the way out, the same way
                            // Step2BackButton clears SSIDError.
                            PasswordNetworkError.IsVisible = false;
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Back on the summary returns to the network password step; page4's show branch
                // refills the entry from networkPassword.
                Step4BackButton.Clicked += (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            page5("hide");
                            page4("show");
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // Yes on the summary: sends the collected changes to the device and switches to
                // the waiting, success or failure view.
                AcceptButton2.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            // The flag stays set for the whole await below, so taps on other
                            // buttons during the send are ignored.
                            ButtonClicked = true;
                            String resourceid;
                            // A new Random is made for each confirmation and is used only for the
                            // resource id.
                            Random rnd = new Random();
                            // The id is a random whole number from 0 to 998 (upper bound
                            // exclusive), sent as text, for example "417".
                            resourceid = rnd.Next(0, 999).ToString();
                            // The device is addressed with the admin password stored before this
                            // run, not the new one, because the change has not been applied yet.
                            String savedpassword = Application.Current.Properties["password"] as string;

                            // Device address read from the app's stored properties; the as-casts
                            // give null for any stored value that is not a string.
                            String ip = Application.Current.Properties["ConnectIP"] as string;

                            // Values the user kept unchanged are null here, for example skipping
                            // the name step sends SSID = null while AdminPassword may still carry
                            // a new password; admin_Password holds the currently stored password
                            // and AdminPassword the requested one.
                            CommandObject commandObject = new CommandObject()
                            {
                                CommandDestination = "ConnecT",
                                DestinationIP = ip,
                                resourceid = resourceid,
                                admin_Password = savedpassword,
                                AdminPassword = adminPassword,
                                SSID = networkName,
                                Key = networkPassword,
                                QuickSetup = "yes"
                            };

                            // The stored "ssid" property is replaced before the command is sent,
                            // so it changes even if the device later reports failure.
                            if (commandObject.SSID != null && commandObject.SSID.Length > 0)
                            {
                                // The value stored under "ssid" is the _password of a
                                // LoginInformation built from the new name, not the name text.
                                LoginInformation lgi = new LoginInformation(commandObject.SSID);
                                Application.Current.Properties["ssid"] = lgi._password;
                            }

                            // The summary is hidden before the send so the waiting label and
                            // spinner take its place.
                            page5("hide");
                            WaitingLabel.IsVisible = true;
                            activityIndicator.IsVisible = true;

                            // SendCommand runs on a worker thread so the spinner keeps animating.
                            // Any exception it throws becomes a "failed" response, so the failure
                            // branch below covers both a refusal and a transport error.
                            ResponseObject responseObject = await Task.Run(() => {
                                try
                                {
                                    // A null service from DependencyService.Get also ends in the
                                    // catch below and is reported as "failed".
                                    return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                                }
                                catch (Exception)
                                {
                                    return new ResponseObject()
                                    {
                                        task = "failed"
                                    };
                                }
                            });
                            // Only the exact text "success" counts as success; any other task
                            // value, including null, shows the failure message.
                            if (responseObject.task == "success")
                            {
                                // The stored admin password is replaced only after the device
                                // confirms success, so later commands still use the password the
                                // device accepts. An empty or unchanged admin password leaves it
                                // as it was.
                                if (commandObject.AdminPassword != null && commandObject.AdminPassword.Length > 0)
                                {
                                    LoginInformation lgi = new LoginInformation(commandObject.AdminPassword);
                                    Application.Current.Properties["password"] = lgi._password;
                                }

                                // Switches from the waiting view to the success screen, whose
                                // result labels were already filled when page5 was shown.
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                SuccessLabel.IsVisible = true;
                                WriteDownLabel.IsVisible = true;
                                AdmLabel.IsVisible = true;
                                NetwLabel.IsVisible = true;
                                NetwpLabel.IsVisible = true;
                                ContinueButton.IsVisible = true;
                            }
                            else
                            {
                                // On failure "password" keeps its old value while "ssid" has
                                // already been replaced above.
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                FailureLabel.IsVisible = true;
                                ContinueButton.IsVisible = true;
                            }
                            // The one-shot timer clears ButtonClicked a second after the command
                            // returns, not when it starts, so taps during the wait are ignored.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions thrown after the await land here too, because the whole
                        // handler body is inside this try.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                        if (App.displayErrorMSG)
                        {

                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        // Starting the timer here keeps an exception during the send from leaving
                        // every button blocked.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => ResetButtonClicked());
                    }
                };

                // No on page1 and Cancel on the summary share one handler.
                CancelButton.Clicked += OnNoOrCancelClicked;

                CancelButton2.Clicked += OnNoOrCancelClicked;

                // Continue only closes the popup. The result of the command was already handled
                // before this button became visible.
                ContinueButton.Clicked += async (sender, e) =>
                {
                    // This handler only checks the flag and never sets it, so Continue is ignored
                    // until the one-shot timer started by the confirm handler fires, about one
                    // second after the result appears.
                    if (!ButtonClicked)
                    {
                        try
                        {
                            // Errors from PopAsync are swallowed, for example when no popup is
                            // left on the stack.
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }
                    }

                };

            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
        }
        /// <summary>
        /// Timer callback that re-enables the buttons. It returns false so the timer does not
        /// repeat.
        /// </summary>
        private bool ResetButtonClicked()
        {
            // Clearing the flag lets the next tap on any button run its handler.
            ButtonClicked = false;
            // A false return ends Device.StartTimer's callback, so each StartTimer call clears the
            // flag exactly once.
            return false;
        }
        /// <summary>
        /// Handler for both No and Cancel. It stores a "reminder" value built from "dont" before
        /// closing the popup. It uses the same ButtonClicked guard as the other buttons, but never
        /// clears it because the page closes.
        /// </summary>
        private async void OnNoOrCancelClicked(object sender, EventArgs e)
        {
            // A tap that arrives while another handler's guard is still set is dropped.
            if (!ButtonClicked)
            {
                // Not cleared on any path, so after this tap no button handler that checks the
                // flag runs again on this page instance.
                ButtonClicked = true;
                // The stored value is the _password of a LoginInformation built from the literal
                // "dont".
                LoginInformation copy = new LoginInformation("dont");
                // Written under the "reminder" key of the app's stored properties before the popup
                // is closed.
                Application.Current.Properties["reminder"] = copy._password;
                try
                {
                    // Removes the top popup from the Rg popup stack; any exception from that is
                    // discarded.
                    await PopupNavigation.Instance.PopAsync();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Vertical swipes are accepted and ignored, so only left and right swipes change the step.
        /// </summary>
        public void onBottomSwipe(View view) { }
        public void onTopSwipe(View view) { }

        /// <summary>
        /// A touch that is not a swipe has no effect on the wizard.
        /// </summary>
        public void onNothingSwiped(View view) { }

        /// <summary>
        /// Left swipe moves forward one step. It does nothing on the first page and on the
        /// confirmation page. Each step advances only when its entry passes the check below, and
        /// page2 advances for empty text or text of at least 4 characters.
        /// </summary>
        public void onLeftSwipe(View view)
        {
            // pageState is one of "page1" to "page5". It is set only by the show branch of each
            // pageN method.
            if (!pageState.Equals("page1") && !pageState.Equals("page5"))
            {
                // On page2 a swipe applies a looser rule than Next: a null entry does not advance,
                // while an empty one does.
                if (pageState.Equals("page2"))
                {
                    // Worked case: "" passes through the Length == 0 test and "abcd" through the
                    // >= 4 test; "abc" fails both and the swipe does nothing, with no error label
                    // shown.
                    if (passwordEntry.Text != null && (passwordEntry.Text.Length == 0 || passwordEntry.Text.Length >= 4))
                    {
                        // An empty entry stores an empty string here, not null; page5 and the
                        // success branch test the length, so it still reads as Unchanged there,
                        // but the command carries "" in AdminPassword.
                        adminPassword = passwordEntry.Text;
                        page2("hide");
                        page3("show");
                    }
                }
                else if (pageState.Equals("page3"))
                {
                    // For the swipe, the SSID length must be strictly between 4 and 32, so 5 to 31
                    // characters.
                    if (SSIDEntry.Text != null && SSIDEntry.Text.Length > 4 && SSIDEntry.Text.Length < 32)
                    {
                        // Worked case: "abcde" (5) passes and is stored; "abcd" (4) and an empty
                        // entry do nothing, so skipping the name step needs the Next button.
                        networkName = SSIDEntry.Text;
                        page3("hide");
                        page4("show");
                    }
                }
                else if (pageState.Equals("page4"))
                {
                    // An empty entry does not advance on a swipe, so keeping the current network
                    // password needs the Next button.
                    if (passwordNetworkEntry.Text != null && passwordNetworkEntry.Text.Length >= 8)
                    {
                        networkPassword = passwordNetworkEntry.Text;
                        page4("hide");
                        page5("show");
                    }
                }
            }
        }

        /// <summary>
        /// Right swipe moves back one step from page3, page4 or page5. It has no effect on page1 or
        /// page2.
        /// </summary>
        public void onRightSwipe(View view)
        {
            // Back-swipes are allowed only where a previous step exists inside the wizard; page2's
            // Back button returns to page1, but a swipe does not.
            if (!pageState.Equals("page1") && !pageState.Equals("page2"))
            {
                if (pageState.Equals("page3"))
                {
                    // Unlike the Back buttons, a swipe back does not touch ButtonClicked or the
                    // error labels beyond what the hide branches clear.
                    page3("hide");
                    page2("show");
                }
                else if (pageState.Equals("page4"))
                {
                    page4("hide");
                    page3("show");
                }
                else if (pageState.Equals("page5"))
                {
                    page5("hide");
                    page4("show");
                }
            }
        }


        /// <summary>
        /// Each pageN method takes "hide" or "show". Any text other than "hide" is treated as show.
        /// Only the show branch updates pageState, so a transition must call hide on the old page
        /// and then show on the new one.
        /// </summary>
        public void page1(string hideORshow)
        {
            // A null argument throws here, because Equals is called on the argument itself.
            if (hideORshow.Equals("hide"))
            {
                // Hiding covers the factory notice too, so it cannot stay visible on later steps.
                factoryLabel.IsVisible = false;
                startQuickSetup.IsVisible = false;
                buttongrid.IsVisible = false;
            }
            else
            {
                // Written first so pageState names this page even if a later line in the branch
                // throws.
                pageState = "page1";
                startQuickSetup.IsVisible = true;
                buttongrid.IsVisible = true;
                // The factory notice appears only when factory_settings is exactly "yes". A null
                // value keeps it hidden.
                if (information.factory_settings != null && information.factory_settings.Equals("yes"))
                {
                    factoryLabel.IsVisible = true;
                }
            }
        }
        /// <summary>
        /// Shows or hides the admin password step, whose controls are the Step1 set.
        /// </summary>
        public void page2(string hideORshow)
        {
            if (hideORshow.Equals("hide"))
            {
                // adminError is not touched by this branch; the Step1 handlers set it.
                Step1Label.IsVisible = false;
                AdminDescription.IsVisible = false;
                adminRequirement.IsVisible = false;
                EnterAdmin.IsVisible = false;
                passwordEntry.IsVisible = false;
                buttongridstep1.IsVisible = false;
            }
            else
            {
                // Marks the admin password step as current for the swipe handlers.
                pageState = "page2";
                Step1Label.IsVisible = true;
                AdminDescription.IsVisible = true;
                EnterAdmin.IsVisible = true;
                adminRequirement.IsVisible = true;
                passwordEntry.IsVisible = true;
                buttongridstep1.IsVisible = true;
                // Puts back the value accepted earlier so that going Back and then forward keeps
                // what was typed. The entry is left as is when nothing was accepted yet.
                if (adminPassword != null)
                {
                    passwordEntry.Text = adminPassword;
                }
            }
        }

        /// <summary>
        /// Shows or hides the network name step, whose controls are the Step2 set.
        /// </summary>
        public void page3(string hideORshow)
        {
            if (hideORshow.Equals("hide"))
            {
                // Hiding also clears SSIDError, so a pending length error disappears whichever way
                // the user leaves this step.
                SSIDError.IsVisible = false;
                Step2Label.IsVisible = false;
                SSIDDescription.IsVisible = false;
                EnterSSID.IsVisible = false;
                SSIDRequirement.IsVisible = false;
                SSIDEntry.IsVisible = false;
                buttongridstep2.IsVisible = false;

            }
            else
            {
                // Marks the network name step as current for the swipe handlers.
                pageState = "page3";
                Step2Label.IsVisible = true;
                SSIDDescription.IsVisible = true;
                EnterSSID.IsVisible = true;
                SSIDRequirement.IsVisible = true;
                SSIDEntry.IsVisible = true;
                buttongridstep2.IsVisible = true;
                // A name accepted earlier is written back into the entry; with nothing accepted
                // yet the entry keeps its current text.
                if (networkName != null)
                {
                    SSIDEntry.Text = networkName;
                }
            }
        }

        /// <summary>
        /// Shows or hides the network password step, whose controls are the Step3 set.
        /// </summary>
        public void page4(string hideORshow)
        {
            if (hideORshow.Equals("hide"))
            {
                Step3Label.IsVisible = false;
                passwordDescription.IsVisible = false;
                enterPassword.IsVisible = false;
                // Hide clears PasswordError; PasswordNetworkError, the label this step's check
                // shows, is cleared by the Step3 handlers.
                PasswordError.IsVisible = false;
                passwordRequirement.IsVisible = false;
                passwordNetworkEntry.IsVisible = false;
                buttongridstep3.IsVisible = false;

            }
            else
            {
                // Marks the network password step as current for the swipe handlers.
                pageState = "page4";
                Step3Label.IsVisible = true;
                passwordDescription.IsVisible = true;
                enterPassword.IsVisible = true;
                passwordRequirement.IsVisible = true;
                passwordNetworkEntry.IsVisible = true;
                buttongridstep3.IsVisible = true;
                // Restores an earlier accepted password into the entry, as page2 and page3 do for
                // their values.
                if (networkPassword != null)
                {
                    passwordNetworkEntry.Text = networkPassword;
                }
            }
        }

        /// <summary>
        /// Shows or hides the summary, and on show rebuilds its text from the three stored values.
        /// </summary>
        public void page5(string hideORshow)
        {
            if (hideORshow.Equals("hide"))
            {
                Step4Label.IsVisible = false;
                adminLabel.IsVisible = false;
                nameLabel.IsVisible = false;
                passwordLabel.IsVisible = false;
                confirmationLabel.IsVisible = false;
                buttongrid2.IsVisible = false;

            }
            else
            {
                // Marks the summary as current; the left-swipe handler does nothing on this page,
                // so leaving forward needs the Yes button.
                pageState = "page5";
                Step4Label.IsVisible = true;
                adminLabel.IsVisible = true;
                nameLabel.IsVisible = true;
                passwordLabel.IsVisible = true;
                confirmationLabel.IsVisible = true;
                buttongrid2.IsVisible = true;
                // Summary labels and the final labels Adm/Netw/Netwp are filled together here, so
                // the success screen shows exactly what was confirmed. A null or empty value is
                // shown as Unchanged.
                if (adminPassword != null && adminPassword.Length != 0)
                {
                    // The confirmed value is shown in plain text on both the summary and the
                    // success screen.
                    adminLabel.Text = "ConnecT Administrator Passsword: " + adminPassword;
                    AdmLabel.Text = "ConnecT Administrator Passsword: " + adminPassword;
                }
                else
                {
                    adminLabel.Text = "ConnecT Administrator Password: Unchanged";
                    AdmLabel.Text = "ConnecT Administrator Password: Unchanged";
                }
                // A name entered and then cleared on a later pass is still shown here, because the
                // empty path leaves networkName set.
                if (networkName != null && networkName.Length != 0)
                {
                    nameLabel.Text = "ConnecT Network Name: " + networkName;
                    NetwLabel.Text = "ConnecT Network Name: " + networkName;
                }
                else
                {
                    nameLabel.Text = "ConnecT Network Name: Unchanged";
                    NetwLabel.Text = "ConnecT Network Name: Unchanged";
                }
                // Same null-or-empty test as the other two fields, so an empty string and null
                // both show Unchanged.
                if (networkPassword != null && networkPassword.Length != 0)
                {
                    passwordLabel.Text = "ConnecT Network Password: " + networkPassword;
                    NetwpLabel.Text = "ConnecT Network Password: " + networkPassword;
                }
                else
                {
                    passwordLabel.Text = "ConnecT Network Password: Unchanged";
                    NetwpLabel.Text = "ConnecT Network Password: Unchanged";
                }
            }
        }
        /// <summary>
        /// Only forwards to the base popup page; no step state is reset when the popup appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Only forwards to the base popup page; stored values and pageState are left as they are
        /// when the popup closes.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
