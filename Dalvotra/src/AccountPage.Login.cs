/*
 * Signs the user in on the account page in two ways: an OAuth browser flow against the identity
 * server, and a direct email-and-password form. The OAuth path builds a login URL that wraps an
 * authorize request, hands a CustomOAuth2Authenticator to a presenter, and on completion trades
 * the provider's access token for a server token through QueryServerWithLogin. The form path
 * validates the input, calls the platform IServerLogin service and rebuilds the form when the
 * server rejects it. Both paths share the ButtonClicked guard, which blocks repeat presses until
 * ResetButtonClicked runs on a timer. On success both store "userToken" in secure storage and
 * schedule ReloadAfterSignIn.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Rollbar;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using  Dalvotra.Utility;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Auth.Presenters;

namespace Dalvotra
{
    public partial class AccountPage : ContentPage
    {
        // togo.ButtonClicked, togo.rememberMe and togo.authenticator are this page's own.
        AccountPage togo => this;

        /// <summary>
        /// Starts the OAuth sign-in. It only runs while ButtonClicked is false, so taps made while
        /// a login is in flight do nothing until a timer clears the guard.
        /// </summary>
        async void OnButtonPressedTogoSignIn(Object sender, EventArgs args)
        {
            try
            {
                if(togo.ButtonClicked == false)
                {

                togo.ButtonClicked = true;
                
                string DalvotraURI = "https://id2.identity.example/identity";
                
                string state = GetState();
                string nonce = GetNonce();
                string endpoint = "/connect/authorize";
                string _clientId = "YOUR_CLIENT_ID";
                // Scopes are percent-encoded here, so the spaces between them become %20 inside
                // returnUrl.
                string escapedScopes = Uri.EscapeDataString("openid email profile cosmos offline_access");
                string redirectURI = "com.dalvotracompany.DalvotraDashboard:/oauth2redirect";

                string escapedRedirectURI = Uri.EscapeDataString(redirectURI);
                string responseType = Uri.EscapeDataString("id_token token");
                string returnUrl = $"{DalvotraURI}{endpoint}?client_id={_clientId}&nonce={nonce}&redirect_uri={escapedRedirectURI}&response_type={responseType}&scope={escapedScopes}&state={state}";
                // The whole authorize URL is escaped again so it fits in one ReturnUrl query
                // value. Because of this double encoding, the %20 in the scopes arrives as %2520,
                // and the authorize request's own parameters stay inside ReturnUrl instead of
                // becoming parameters of the login URL.
                string escapedReturnUrl = Uri.EscapeDataString(returnUrl);



                    // The authenticator's start URL is the login page with the togo profile. The
                    // authorize request travels only inside ReturnUrl.
                    string DalvotraBaseAddress = $"{DalvotraURI}/login?profile=togo&behaviourProfile=togo&ReturnUrl={escapedReturnUrl}";

                    // The authenticator gets the already escaped scopes and the unescaped redirect
                    // URI. That redirect must match the one encoded in the authorize request.
                    togo.authenticator = new CustomOAuth2Authenticator(_clientId, escapedScopes, new Uri(DalvotraBaseAddress), new Uri(redirectURI),null,false);

                    

                    var winepresenter = new OAuthLoginPresenter();

						// The handlers are attached before Login starts the presenter.
						// OnTogoAuthCompleted detaches them after a successful sign-in.
						togo.authenticator.Completed += OnTogoAuthCompleted;
						togo.authenticator.Error += OnAuthError;

						// The authenticator is also stored on AuthenticationState, where code
						// outside this method can reach it.
						AuthenticationState.Authenticator = togo.authenticator;

						winepresenter.Login(togo.authenticator);

						// ResetButtonClicked is scheduled after the presenter is launched; on
						// failure the catch block schedules it after 1 s instead.
						Device.StartTimer(TimeSpan.FromSeconds(2), ResetButtonClicked);
                }
            }
            catch (Exception x)
            {

                // Every failure is logged to Rollbar. The popup is shown only when
                // App.displayErrorMSG is set.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, x);
                if (App.displayErrorMSG)
                {
                   
                    Console.WriteLine(x.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", $"A message has been sent to Dalvotra support.", false);


                    await PopupNavigation.Instance.PushAsync(popup, true);
                }

               
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

       

        /// <summary>
        /// Runs when the authenticator reports completion. If the user was not authenticated,
        /// nothing happens here: the handlers stay attached, and the guard is left to the timer
        /// started at sign-in.
        /// </summary>
        async void OnTogoAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            try
            {
                if (e.IsAuthenticated)
                {

                    LoginInformation login = new LoginInformation();
                    // Detaching the button handler and both authenticator handlers stops a second
                    // tap or a repeated Completed event from starting another exchange while this
                    // one runs. The two failure branches below reattach only the button handler.
                    TogoLoginButton.Clicked -= OnButtonPressedTogoSignIn;
                    //2. unsubscribe event handler
                    togo.authenticator.Completed -= OnTogoAuthCompleted;
                    togo.authenticator.Error -= OnAuthError;

                    // If the account has no access_token property, the dictionary indexer throws
                    // and the outer catch handles it.
                    var account = e.Account;

                    //save some data to possibly use later
                    login.token = account.Properties["access_token"];
                    // client_id and client_secret are read from secure storage, with null as the
                    // default when a value is absent. They are passed to QueryServerWithLogin
                    // together with the token.
                    login.id = CrossSecureStorage.Current.GetValue("client_id",null);
                    login.secret = CrossSecureStorage.Current.GetValue("client_secret",null);

                    // Both login buttons are hidden while the "Signing you in..." popup is up, so
                    // neither flow can start during the exchange.
                    PopupPage loginDialog = new PopupPage(false);
                    TogoLoginButton.IsVisible = false;
					DalvotraLoginButton.IsVisible = false;
					loginDialog.setLabelText("Signing you in...",true);

					await PopupNavigation.Instance.PushAsync(loginDialog, true);

					try
					{
						// The exchange runs on a worker thread through Task.Run, and the await
						// resumes here so the UI can be updated.
						tokenResponse tokenOnly = await Task.Run(() => QueryServerWithLogin(login));


						// "failed" is a sentinel string in the access_token field, not a
						// token. A null reply or access_token is handled the same way as "failed".
						if (tokenOnly?.access_token == null || tokenOnly.access_token.Equals("failed"))
						{
							TogoLoginButton.IsVisible = true;
							DalvotraLoginButton.IsVisible = true;
							TogoLoginButton.Clicked += OnButtonPressedTogoSignIn;

							try
							{
								// PopAsync throws when there is no popup to pop. The empty catch
								// lets the error dialog still be shown.
								await PopupNavigation.Instance.PopAsync();
							}
							catch
							{

							}


							PopupPage credDialog = new PopupPage(true);
							credDialog.setLabelText("There was an issue associating with the Dalvotra Server. Please try again later.", false);

							await PopupNavigation.Instance.PushAsync(credDialog, true);
						}
						else
						{
							try
							{
								await PopupNavigation.Instance.PopAsync();
							}
							catch
							{

							}

							// Two values are stored: the server token under "userToken" and
							// the provider's access_token under "identityToken". The ReloadAfterSignIn
							// callback runs 200 ms later, after the popup has been popped.
							CrossSecureStorage.Current.SetValue("userToken", tokenOnly.access_token);

							CrossSecureStorage.Current.SetValue("identityToken", login.token);

							Device.StartTimer(TimeSpan.FromMilliseconds(200), ReloadAfterSignIn);
						}

					}
					catch
					{
						// An exception from the exchange lands here instead of in the outer catch.
						// It is therefore not logged to Rollbar, and the user sees the same server
						// message as in the "failed" branch.
						try
						{
							await PopupNavigation.Instance.PopAsync();
						}
						catch
						{

						}

						// The exception path shows the buttons and reattaches the button handler,
						// as the "failed" branch does.
						TogoLoginButton.IsVisible = true;
						DalvotraLoginButton.IsVisible = true;
						TogoLoginButton.Clicked += OnButtonPressedTogoSignIn;

						PopupPage credDialog = new PopupPage(true);
						credDialog.setLabelText("There was an issue associating with the Dalvotra Server. Please try again later.", false);

						await PopupNavigation.Instance.PushAsync(credDialog, true);


					}

					}
            }
            catch (Exception x)
            {

                // Reached by failures outside the exchange, such as a missing access_token. This
                // path does not change button visibility or reattach the button handler.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, x);
                if (App.displayErrorMSG)
                {
                   
                    Console.WriteLine(x.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", $"A message has been sent to Dalvotra support.", false);


                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
               
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        /// <summary>
        /// Handles the email-and-password form. The checks run in order: network, empty fields,
        /// email format, then the ButtonClicked guard. Each failed check before the guard shows a
        /// message and leaves the guard untouched.
        /// </summary>
        async void loginbutton_Clicked(object sender, EventArgs args)
        {
            try
            {
                var hasNetwork = await IsInternetAvailable();

                if (hasNetwork == true)
                {
                    if (string.IsNullOrEmpty(userEntry.Text) || string.IsNullOrEmpty(passwordEntry.Text))
                    {
                        LblErrorMsg.Text = "All of the fields are required. Please enter all the values";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }

                    string removed = userEntry.Text.Replace(" ", "");

                    userEntry.Text = removed;

                    if (ValidationHelper.IsValidEmailAddress(userEntry.Text) == false)
                    {

                        LblErrorMsg.Text = "Invalid Email address.";
                        LblErrorMsg.IsVisible = true;
                        return;
                    }

                    // The guard is set at this point and never cleared in this method. Repeat
                    // attempts depend on ResetButtonClicked, or other code, resetting it.
                    if (togo.ButtonClicked == false)
                    {
                        togo.ButtonClicked = true;
                        LblErrorMsg.IsVisible = false;

                        // The form is hidden and the waiting label and spinner are shown while the
                        // request runs.
                        signInLabel.IsVisible = false;
                        userEntry.IsVisible = false;
                        passwordEntry.IsVisible = false;
                        showPassword.IsVisible = false;
                        checkbox.IsVisible = false;
                        createAccount.IsVisible = false;
                        WaitingLabel.IsVisible = true;
                        activityIndicator.IsVisible = true;
                        buttongrid.IsVisible = false;
                        forgotLabel.IsVisible = false;


                        LoginServer newLogin = new LoginServer
                        {
                            email = userEntry.Text,
                            password = passwordEntry.Text
                        };

                        // remember_me is sent as the string "1" or "0", taken from the page's
                        // rememberMe flag.
                        if (togo.rememberMe == true)
                        {
                            newLogin.remember_me = "1";
                        }
                        else
                        {
                            newLogin.remember_me = "0";
                        }

                        loginstack.Children.Add(WaitingLabel);
                        loginstack.Children.Add(activityIndicator);

                        // Resolves the platform's IServerLogin implementation and runs it on a
                        // worker thread. A null result, or a null access_token, makes the checks
                        // below throw; the catch then restores the form.
                        tokenResponse tokenOnly = await Task.Run(() => DependencyService.Get<IServerLogin>().ServerLogin(newLogin));

                        // access_token holds either a token or one of two sentinels, "failed" and
                        // "not verified". Any other value is stored as the user token.
                        if (!tokenOnly.access_token.Equals("failed") && !tokenOnly.access_token.Equals("not verified"))
                        {
                            CrossSecureStorage.Current.SetValue("userToken", tokenOnly.access_token);

                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;

                            Device.StartTimer(TimeSpan.FromMilliseconds(500), ReloadAfterSignIn);

                        }
                        else if (tokenOnly.access_token.Equals("not verified"))
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            buttongrid.IsVisible = true;

                            LblErrorMsg.IsVisible = true;
                            LblErrorMsg.Text = "You must verify the account first before logging in.";
                            LblErrorMsg.TextColor = Color.Red;
                            // Removing views and adding them again moves them to the end of
                            // loginstack in the order added. In this branch the sign-in label,
                            // create-account and forgot links are neither added again nor shown,
                            // so they stay hidden.
                            loginstack.Children.Remove(userEntry);
                            loginstack.Children.Remove(passwordEntry);

                            loginstack.Children.Remove(buttongrid);
                            loginstack.Children.Remove(checkbox);
                            loginstack.Children.Remove(showPassword);
                            loginstack.Children.Add(userEntry);
                            loginstack.Children.Add(passwordEntry);
                            loginstack.Children.Add(showPassword);
                            loginstack.Children.Add(checkbox);

                            userEntry.IsVisible = true;
                            passwordEntry.IsVisible = true;
                            checkbox.IsVisible = true;
                            showPassword.IsVisible = true;
                            loginstack.Children.Add(buttongrid);
                        }
                        else
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            buttongrid.IsVisible = true;

                            LblErrorMsg.IsVisible = true;
                            LblErrorMsg.Text = "Could not login. Please check your username and password and try again.";
                            LblErrorMsg.TextColor = Color.Red;
                            // Same reordering as the previous branch, but every view hidden at the
                            // start is added again and made visible, which brings back the full
                            // form.
                            loginstack.Children.Remove(signInLabel);
                            loginstack.Children.Remove(userEntry);
                            loginstack.Children.Remove(passwordEntry);
                            loginstack.Children.Remove(buttongrid);
                            loginstack.Children.Remove(showPassword);
                            loginstack.Children.Remove(checkbox);
                            loginstack.Children.Remove(createAccount);
                            loginstack.Children.Remove(forgotLabel);
                            loginstack.Children.Add(signInLabel);
                            loginstack.Children.Add(userEntry);
                            loginstack.Children.Add(passwordEntry);
                            loginstack.Children.Add(showPassword);
                            loginstack.Children.Add(checkbox);
                            userEntry.IsVisible = true;
                            passwordEntry.IsVisible = true;
                            checkbox.IsVisible = true;
                            showPassword.IsVisible = true;
                            signInLabel.IsVisible = true;
                            loginstack.Children.Add(buttongrid);
                            loginstack.Children.Add(createAccount);
                            loginstack.Children.Add(forgotLabel);
                            createAccount.IsVisible = true;
                            forgotLabel.IsVisible = true;

                        }
                        // Scheduled after every server outcome, including success, so the guard
                        // clears 1 s later.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);

                    }
                }
                else
                {
                    // With no network only this popup is shown, and the guard is never set on this
                    // path.
                    PopupPage popup = new PopupPage(true);
                    popup.setLabelText("In order to continue using the app you will need internet access in order to sign in with your Dalvotra account or create one. Please check your internet connection.", false);

                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
            catch (Exception x)
            {

                // Logged to Rollbar in every case. The popup depends on App.displayErrorMSG.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, x);
                if (App.displayErrorMSG)
                {
                    
                    Console.WriteLine(x.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", $"A message has been sent to Dalvotra support.", false);


                    await PopupNavigation.Instance.PushAsync(popup, true);
                }


                // Only visibility is restored here. Children are not reordered, so the form keeps
                // whatever order it had when the exception was thrown.
                WaitingLabel.IsVisible = false;
                activityIndicator.IsVisible = false;
                signInLabel.IsVisible = true;
                userEntry.IsVisible = true;
                passwordEntry.IsVisible = true;
                showPassword.IsVisible = true;
                checkbox.IsVisible = true;
                createAccount.IsVisible = true;
                buttongrid.IsVisible = true;
                forgotLabel.IsVisible = true;

                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }


        }
    }
}
