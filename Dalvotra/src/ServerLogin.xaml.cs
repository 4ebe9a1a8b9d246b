/*
 * Builds a sign-in popup whose whole layout is made in code and placed into the XAML-declared
 * loginstack, with LblErrorMsg from the XAML used for validation and server errors. The user can
 * sign in, open account registration, or switch the same stack to a password-reset form; local
 * functions inside the constructor handle each step by hiding, removing and re-adding the same
 * views. Sign-in and reset requests go to an IServerLogin implementation from DependencyService on
 * a background task, and a successful login stores the returned token in secure storage. Most
 * handlers share the ButtonClicked flag to ignore repeat taps, clearing it one second after their
 * work ends.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Syncfusion.XForms.Buttons;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ServerLogin : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Repeat-tap guard shared by the handlers below: a handler sets it before acting and, in
        /// most cases, schedules a one-shot timer that clears it one second later, so taps during
        /// that window are ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Mirrors the Remember Me checkbox; BtnLogin_Clicked sends it to the server as the string
        /// "1" or "0".
        /// </summary>
        public bool rememberMe { get; set; }
        /// <summary>
        /// Becomes true only after a token has been stored. BtnContinue_Clicked reads it to decide
        /// whether to broadcast a token refresh, and code holding this instance can read it after
        /// the popup closes.
        /// </summary>
        public bool LoginSuccessful { get; set; }
        public ServerLogin ()
		{
            // This try only covers building the page and wiring its events. Handlers run later,
            // outside this block, so each one has its own try/catch.
            try
            {
                // Must run first, because it creates loginstack and LblErrorMsg from the XAML, and
                // everything below uses them.
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                LoginSuccessful = false;
                rememberMe = false;

                //Sign In
                Label signInLabel = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    Text = "Sign in to your account",
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize + 5
            };

                // Read by BtnLogin_Clicked and checked by ValidationHelper.IsValidEmailAddress.
                // Text prediction and spell check are off so the address is not altered as it is
                // typed.
                Entry userEntry = new Entry
                {
                    Placeholder = "Enter username (email address)",
                    IsPassword = false,
                    IsTextPredictionEnabled = false,
                    IsSpellCheckEnabled = false,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                Entry passwordEntry = new Entry
                {
                    Placeholder = "Enter account password",
                    IsPassword = true,
                    IsTextPredictionEnabled = false,
                    IsSpellCheckEnabled = false,
                    Keyboard = Keyboard.Default,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                // Starts unchecked, matching the rememberMe = false set above, so the flag and the
                // box agree before any tap.
                SfCheckBox checkbox = new SfCheckBox { Text = "Remember Me", IsChecked = false, IsVisible = true, CheckedColor = DalvotraColors.DalvotraBlue(), Margin = new Thickness(0, 5, 15, 0), HorizontalOptions = LayoutOptions.End, HorizontalTextAlignment = TextAlignment.Center };
                // Keeps rememberMe in sync on every toggle, so the value read at login is the
                // box's current state.
                checkbox.StateChanged += (sender, e) => {
                    if (e.IsChecked == true)
                    {
                        rememberMe = true;
                    }
                    else
                    {
                        rememberMe = false;
                    }
                };

                Label forgotLabel = new Label
                {
                    Text = "Forgot Password?",
                    TextColor = Color.Blue,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = App.fontSize - 6,
                };

                Label createAccount = new Label
                {
                    Text = "Don't have an account? Create one",
                    TextColor = Color.Blue,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextDecorations = TextDecorations.Underline,
                    FontSize = App.fontSize - 2,
                };

                // Pushes RegisterPage on top of this popup without closing it, so dismissing the
                // registration page returns to this sign-in form.
                var tapCreateAccount = new TapGestureRecognizer();
                tapCreateAccount.Tapped += async (sender, e) => {

                    RegisterPage registerPage = new RegisterPage();
                    await PopupNavigation.Instance.PushAsync(registerPage);

                };
                createAccount.GestureRecognizers.Add(tapCreateAccount);

                // Appended only after a successful login. Its handler closes the popup and,
                // because LoginSuccessful is then true, sends the refresh message.
                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize
                };
                // Resolves to the BtnContinue_Clicked local function declared further down in this
                // constructor. Local functions are in scope for the whole block, so they can be
                // referenced here before their declaration.
                ContinueButton.Clicked += BtnContinue_Clicked;

                // Appended after a password-reset attempt ends, whether it succeeded or failed.
                // Its handler, wired below, rebuilds the sign-in form.
                Button ContinueButton1 = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                Button BtnCancel = new Button
                {
                    Text = "Cancel",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize
                };
                // Cancel shares the Continue handler. Before any successful login LoginSuccessful
                // is false, so a tap only pops the popup without sending a refresh.
                BtnCancel.Clicked += BtnContinue_Clicked;

                // Its Clicked handler is attached after the layout is built, pointing at
                // BtnLogin_Clicked.
                Button BtnAccept = new Button
                {
                    Text = "Sign In",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize

                };

                // Sends the reset request through BtnReset_Clicked; BtnCancelReset returns to the
                // sign-in form.
                Button BtnReset = new Button
                {
                    Text = "Reset Password",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                Button BtnCancelReset = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // A single 50-unit row. Adding a child at column 1 makes the grid create a second
                // column, so Cancel sits on the left and Sign In on the right.
                Grid buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50) },
            }
                };
                buttongrid.Children.Add(BtnAccept, 1, 0);
                buttongrid.Children.Add(BtnCancel, 0, 0);

                // Same layout for the reset form: Cancel on the left, Reset Password on the right.
                Grid buttongrid1 = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50) },
            }
                };
                buttongrid1.Children.Add(BtnReset, 1, 0);
                buttongrid1.Children.Add(BtnCancelReset, 0, 0);


                //And adding these labels
                Label enterEmailResetLabel = new Label
            {
                TextColor = Color.FromHex("#565656"),
                Text = "Enter email to reset your password",
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = App.fontSize + 5
            };

            // Holds the address for the reset request and is validated the same way as the sign-in
            // username.
            Entry forgotEmailEntry = new Entry
            {
                Placeholder = "Enter username (email address)",
                IsPassword = false,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
                FontSize = App.fontSize
            };

            // The reset path overwrites this text before showing it. The login path shows it
            // without changing the text, so it displays whatever was last set.
            Label WaitingLabel = new Label()
            {
                Text = "Signing in...",
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize

            };

            // Created running, so showing or hiding it is the only control over the spinner; both
            // request handlers toggle IsVisible and never IsRunning.
            ActivityIndicator activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            Label SuccessLabel = new Label()
            {
                Text = "You have successfully signed in!",
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize

            };
                
                //Adding back to the stacklayout
                loginstack.Children.Add(signInLabel);
                // This order sets the initial on-screen order. Later code re-appends these views
                // to keep them in this sequence after the waiting and success views.
                loginstack.Children.Add(userEntry);
                loginstack.Children.Add(passwordEntry);
                loginstack.Children.Add(checkbox);
                loginstack.Children.Add(buttongrid);
                loginstack.Children.Add(createAccount);
                loginstack.Children.Add(forgotLabel);

                // BtnLogin_Clicked is a local function, so it captures the views above directly
                // instead of using fields.
                BtnAccept.Clicked += BtnLogin_Clicked;

                var tapForgotPassword = new TapGestureRecognizer();
                // Tapping the label switches the popup to the reset form rather than navigating to
                // another page.
                tapForgotPassword.Tapped += BtnSignIn_Clicked;
                forgotLabel.GestureRecognizers.Add(tapForgotPassword);

                BtnReset.Clicked += BtnReset_Clicked;
                // The continue button after a reset and the reset form's Cancel both restore the
                // sign-in layout through the same handler.
                ContinueButton1.Clicked += BtnBackAccept_Clicked;
                BtnCancelReset.Clicked += BtnBackAccept_Clicked;

                //Email method
                void BtnSignIn_Clicked(object sender, EventArgs e)
            {
                try
                {
                    // Guarded so a double tap cannot append the reset views twice.
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        // The sign-in views stay in loginstack but are hidden.
                        // BtnBackAccept_Clicked later removes and re-adds them.
                        LblErrorMsg.IsVisible = false;
                        signInLabel.IsVisible = false;
                        userEntry.IsVisible = false;
                        passwordEntry.IsVisible = false;
                        checkbox.IsVisible = false;
                        buttongrid.IsVisible = false;
                        createAccount.IsVisible = false;
                        forgotLabel.IsVisible = false;
                        // Appended after the hidden sign-in views, so they are the only visible
                        // content below any error label from the XAML.
                        loginstack.Children.Add(enterEmailResetLabel);
                        loginstack.Children.Add(forgotEmailEntry);
                        loginstack.Children.Add(buttongrid1);

                        // One-shot timer: returning false stops it after its first tick, so the
                        // guard clears about one second after the switch.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }

                }
                catch (Exception ex)
                {
                    // Sends the exception to Rollbar, and only shows a dialog when
                    // App.displayErrorMSG is set.
                    Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error,ex);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        // PopupPage here is the type in the Dalvotra namespace, which takes
                        // precedence over the imported Rg type; that is why the base class is
                        // written with its full name.
                        PopupPage errorMSGPopup = new PopupPage(true);
                        errorMSGPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        // Not awaited, because this is a synchronous local function; the push is
                        // started and the handler returns.
                        PopupNavigation.Instance.PushAsync(errorMSGPopup);
                    }
                }
            }

            async void BtnBackAccept_Clicked(object sender, EventArgs e)
            {
                try
                {
                    // Equivalent to !ButtonClicked, the same guard as the other handlers.
                    if (!ButtonClicked == true)
                    {
                        ButtonClicked = true;
                        // Clears every view this popup ever adds, whichever form it came from.
                        // Removing a view that is not in the collection simply returns false, so
                        // the same list works for any state.
                        loginstack.Children.Remove(signInLabel);
                        loginstack.Children.Remove(userEntry);
                        loginstack.Children.Remove(passwordEntry);
                        loginstack.Children.Remove(checkbox);
                        loginstack.Children.Remove(buttongrid);
                        loginstack.Children.Remove(createAccount);
                        loginstack.Children.Remove(forgotLabel);
                        loginstack.Children.Remove(enterEmailResetLabel);
                        loginstack.Children.Remove(forgotEmailEntry);
                        loginstack.Children.Remove(buttongrid1);
                        loginstack.Children.Remove(SuccessLabel);
                        loginstack.Children.Remove(ContinueButton1);
                        loginstack.Children.Remove(WaitingLabel);
                        loginstack.Children.Remove(activityIndicator);
                        LblErrorMsg.IsVisible = false;

                        // Re-adds the sign-in views in their original construction order, putting
                        // the form back as first shown.
                        loginstack.Children.Add(signInLabel);
                        loginstack.Children.Add(userEntry);
                        loginstack.Children.Add(passwordEntry);
                        loginstack.Children.Add(checkbox);
                        loginstack.Children.Add(buttongrid);
                        loginstack.Children.Add(createAccount);
                        loginstack.Children.Add(forgotLabel);

                        signInLabel.IsVisible = true;
                        userEntry.IsVisible = true;
                        passwordEntry.IsVisible = true;
                        checkbox.IsVisible = true;
                        buttongrid.IsVisible = true;
                        createAccount.IsVisible = true;
                        forgotLabel.IsVisible = true;
                        // The reset, waiting and spinner views are no longer in the stack but are
                        // made visible here. BtnReset_Clicked later appends WaitingLabel without
                        // touching its visibility, so it relies on this.
                        enterEmailResetLabel.IsVisible = true;
                        forgotEmailEntry.IsVisible = true;
                        buttongrid1.IsVisible = true;
                        WaitingLabel.IsVisible = true;
                        activityIndicator.IsVisible = true;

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
                    if (App.displayErrorMSG)
                    {

                        Console.WriteLine(ex.ToString());
                        PopupPage errorMSGPopup = new PopupPage(true);

                        errorMSGPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(errorMSGPopup);
                    }
                    // Unlike the success path, this runs after a possibly awaited error dialog, so
                    // the guard clears one second after the dialog is pushed.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }

            async void BtnReset_Clicked(object sender, EventArgs e)
            {
                try
                {
                    // Validation runs before the ButtonClicked guard, so an empty or bad address
                    // always shows a message, even inside the one-second lock.
                    if (string.IsNullOrEmpty(forgotEmailEntry.Text))
                    {
                        LblErrorMsg.Text = "Email address requited.";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }
                    if (!ValidationHelper.IsValidEmailAddress(forgotEmailEntry.Text))
                    {
                        LblErrorMsg.Text = "Invalid Email address.";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        LblErrorMsg.IsVisible = false;

                        // Only the email is set; no password goes into a reset request.
                        LoginServer forgotLogin = new LoginServer
                        {
                            email = forgotEmailEntry.Text

                        };
                        //Hide this label until server replies
                        enterEmailResetLabel.IsVisible = false;
                        // The reset form is hidden, not removed, so BtnBackAccept_Clicked's remove
                        // list still finds it.
                        forgotEmailEntry.IsVisible = false;
                        buttongrid1.IsVisible = false;

                        // The text is changed here and left as is, so a later login shows this
                        // reset wording until it is reassigned.
                        WaitingLabel.Text = "Waiting for a response from the server...";
                        loginstack.Children.Add(WaitingLabel);
                        loginstack.Children.Add(activityIndicator);

                        // The blocking call runs on the thread pool. The await returns to the UI
                        // context, so the view changes below run on the main thread.
                        RegisterUserErrorMsg reply = await Task.Run(() =>
                        {
                            return DependencyService.Get<IServerLogin>().ForgotPassword(forgotLogin);
                        });

                        // A null message is treated as the server being unreachable; any non-null
                        // text is either "ok" or an error to show.
                        if (reply.message != null)
                        {

                            // Only the exact string "ok" counts as success; the comparison is
                            // case-sensitive.
                            if ((reply.message).Equals("ok"))
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                SuccessLabel.Text = "Success! You should be receiving an email shortly with a link to reset your password.";
                                loginstack.Children.Add(SuccessLabel);
                                loginstack.Children.Add(ContinueButton1);

                            }
                            else
                            {
                                // Shows the server's own message text in red. The layout is not
                                // reset here, so the only way back is ContinueButton1.
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                LblErrorMsg.TextColor = Color.Red;
                                LblErrorMsg.Margin = new Thickness(0, 0, 0, 10);
                                LblErrorMsg.Text = reply.message;
                                LblErrorMsg.IsVisible = true;
                                loginstack.Children.Add(ContinueButton1);
                            }


                        }
                        else
                        {
                            // Every outcome appends ContinueButton1, so the user always has a way
                            // back to the sign-in form.
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            LblErrorMsg.TextColor = Color.Red;
                            LblErrorMsg.Margin = new Thickness(0, 0, 0, 10);
                            LblErrorMsg.IsVisible = true;
                            LblErrorMsg.Text = "Couldn't reach the server to reset password. Please try again later.";
                            loginstack.Children.Add(ContinueButton1);
                        }

                        // Clearing is scheduled only after the server reply, so the guard covers
                        // the whole request plus one second.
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
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage errorMSGPopup = new PopupPage(true);

                        errorMSGPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(errorMSGPopup);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }

            async void BtnLogin_Clicked(object sender, EventArgs e)
            {
                try
                {

                    // Both fields must be non-empty before the email format is checked.
                    // Whitespace-only input passes this check and is left to the validator.
                    if (string.IsNullOrEmpty(userEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text))
                    {
                        LblErrorMsg.Text = "All of the fields are required. Please enter all the values";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }

                    if (!ValidationHelper.IsValidEmailAddress(userEntry.Text))
                    {
                        LblErrorMsg.Text = "Invalid Email address.";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }

                    // Validation above runs on every tap; only the network part is guarded against
                    // repeats.
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        LblErrorMsg.IsVisible = false;

                        // The sign-in views are hidden in place, and the Waiting label and spinner
                        // are made visible before being moved to the end of the stack.
                        signInLabel.IsVisible = false;
                        userEntry.IsVisible = false;
                        passwordEntry.IsVisible = false;
                        checkbox.IsVisible = false;
                        createAccount.IsVisible = false;
                        WaitingLabel.IsVisible = true;
                        activityIndicator.IsVisible = true;
                        buttongrid.IsVisible = false;
                        forgotLabel.IsVisible = false;

                        // The password is sent exactly as typed, with no trimming.
                        LoginServer loginserver = new LoginServer
                        {
                            email = userEntry.Text,
                            password = passwordEntry.Text
                        };

                        if (this.rememberMe)
                        {
                            loginserver.remember_me = "1";
                        }
                        else
                        {
                            loginserver.remember_me = "0";
                        }

                        // Removing then re-adding moves the two views to the end of the stack and
                        // keeps each one in it at most once across repeated attempts.
                        loginstack.Children.Remove(WaitingLabel);
                        loginstack.Children.Remove(activityIndicator);
                        loginstack.Children.Add(WaitingLabel);
                        loginstack.Children.Add(activityIndicator);

                        // The call is wrapped in Task.Run so the dependency-service call blocks a
                        // pool thread rather than the UI.
                        tokenResponse reply = await Task.Run(() =>
                        {
                            return DependencyService.Get<IServerLogin>().ServerLogin(loginserver);
                        });

                        // "failed" and "not verified" are reserved values; any other access_token
                        // counts as a real token. If reply or access_token were null, Equals would
                        // throw and the catch below would restore the form.
                        if (!(reply.access_token).Equals("failed") && !(reply.access_token).Equals("not verified"))
                        {
                            // Stored under "userToken" before any view change, so the token
                            // persists even if later UI updates fail.
                            Plugin.SecureStorage.CrossSecureStorage.Current.SetValue("userToken", reply.access_token);
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            SuccessLabel.Text = "You have successfully signed in!";
                            loginstack.Children.Add(SuccessLabel);
                            loginstack.Children.Add(ContinueButton);
                            // Set last, after the success views are appended; ContinueButton
                            // checks it to decide whether to broadcast a refresh.
                            LoginSuccessful = true;

                        }
                        else
                        {
                            // Same layout restore as a plain failure; only the message differs,
                            // telling the user to verify the account.
                            if ((reply.access_token).Equals("not verified"))
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            buttongrid.IsVisible = true;
                            LblErrorMsg.IsVisible = true;
                            LblErrorMsg.Text = "You must verify the account first before logging in.";
                            LblErrorMsg.TextColor = Color.Red;

                            //Remove them and add them back
                            loginstack.Children.Remove(userEntry);
                            // Re-appending moves the form after the hidden Waiting label and
                            // spinner, which stay in the stack, so the inputs appear right under
                            // any error.
                            loginstack.Children.Remove(passwordEntry);
                            loginstack.Children.Remove(buttongrid);
                            loginstack.Children.Remove(checkbox);
                            loginstack.Children.Add(userEntry);
                            loginstack.Children.Add(passwordEntry);
                            loginstack.Children.Add(checkbox);
                            userEntry.IsVisible = true;
                            passwordEntry.IsVisible = true;
                            checkbox.IsVisible = true;
                            // buttongrid is appended after the checkbox, keeping Cancel and Sign
                            // In below the inputs as in the original order.
                            loginstack.Children.Add(buttongrid);
                            loginstack.Children.Remove(createAccount);
                            loginstack.Children.Remove(forgotLabel);
                            // Links are moved last so they stay under the buttons; signInLabel is
                            // not moved and stays at the top.
                            loginstack.Children.Add(createAccount);
                            loginstack.Children.Add(forgotLabel);
                            signInLabel.IsVisible = true;
                            createAccount.IsVisible = true;
                            forgotLabel.IsVisible = true;

                        }
                        else
                        {
                            // Generic failure for "failed", with the inputs kept so the user can
                            // correct and retry.
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            buttongrid.IsVisible = true;
                            LblErrorMsg.IsVisible = true;
                            LblErrorMsg.Text = "Could not login. Please check your username and password and try again.";
                            LblErrorMsg.TextColor = Color.Red;

                            //Remove them and add them back
                            loginstack.Children.Remove(userEntry);
                            loginstack.Children.Remove(passwordEntry);
                            loginstack.Children.Remove(buttongrid);
                            loginstack.Children.Remove(checkbox);
                            loginstack.Children.Add(userEntry);
                            loginstack.Children.Add(passwordEntry);
                            loginstack.Children.Add(checkbox);
                            userEntry.IsVisible = true;
                            passwordEntry.IsVisible = true;
                            checkbox.IsVisible = true;
                            loginstack.Children.Add(buttongrid);
                            loginstack.Children.Remove(createAccount);
                            loginstack.Children.Remove(forgotLabel);
                            loginstack.Children.Add(createAccount);
                            loginstack.Children.Add(forgotLabel);
                            signInLabel.IsVisible = true;
                            createAccount.IsVisible = true;
                            forgotLabel.IsVisible = true;
                        }
                        }

                        // Reached on every non-throwing path after the reply, so the guard covers
                        // the server call plus one second.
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
                    // Only visibility is restored; views are not reordered, so the spinner and any
                    // appended views keep their positions.
                    WaitingLabel.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    signInLabel.IsVisible = true;
                    userEntry.IsVisible = true;
                    passwordEntry.IsVisible = true;
                    checkbox.IsVisible = true;
                    buttongrid.IsVisible = true;
                    createAccount.IsVisible = true;
                    forgotLabel.IsVisible = true;
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage errorMSGPopup = new PopupPage(true);

                        errorMSGPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(errorMSGPopup);
                    }
                    // Clears the guard on the error path too, so a thrown exception does not lock
                    // the form.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            }

            // Used by the success Continue button and by Cancel; it sends a refresh only after a
            // successful login, then closes the popup.
            async void BtnContinue_Clicked(object sender, EventArgs e)
            {
                // This handler never schedules a reset of ButtonClicked, so after one tap the
                // guarded controls of this instance stay inert while the popup closes.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    if (LoginSuccessful)
                    {
                        UserTokenMessage message = new UserTokenMessage
                        {
                            message = "refresh"
                        };
                        // MessagingCenter.Send is run on the main thread with the key
                        // "UserTokenMessage" and message "refresh", so subscribers can update UI
                        // directly.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send(message, "UserTokenMessage");
                        });
                    }
                    try
                    {
                        // Pops the top popup with animation. The empty catch swallows any failure
                        // from popping, for example when the popup stack is already empty.
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }

            }


            }
            catch (Exception ex)
            {
                // Reports errors raised while building the page; the constructor cannot await, so
                // the dialog push below is started without waiting.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage errorMSGPopup = new PopupPage(true);
                    errorMSGPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(errorMSGPopup);  
                }
            }
        }

        void BtnAccept_Clicked(object sender, EventArgs e)
        {

        }

        void BtnCancel_Clicked(object sender, EventArgs e)
        {

        }

        void BtnContinue_Clicked(object sender, EventArgs e)
        {

        }
    }
}
