/*
 * Drives the account page's sign-in panel: it rebuilds the login form, runs the forgot-password
 * request, and reacts to user token messages after sign-in or logout. The token handlers
 * unsubscribe from "UserTokenMessage" and start a one-shot timer into OnTokenTimer. OnTokenTimer
 * reads the codeScan, bluetooth and startUp flags to choose between applying the app theme and
 * showing the not-logged-in layout. ButtonClicked guards the button flows against repeated taps;
 * OnTokenTimer clears it on each path that adds the not-logged-in layout. Most UI changes end by
 * scheduling RefreshLayout one second later.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.DeviceOrientation;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Syncfusion.Licensing;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using static Dalvotra.Utility.ValidationHelper;

namespace Dalvotra
{
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Returns loginstack to the sign-in form. Every control the sign-in, reset and result
        /// views can add is removed first, then the sign-in controls are appended again, so they
        /// end up in a fixed order and none appears twice.
        /// </summary>
        private async void CancelCreateClickedMethod(object sender, EventArgs e)
        {
            try
            {
                // While ButtonClicked is true, a tap does nothing.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Children.Remove returns false for a control that is not in the stack, so
                    // removing controls from views that were never shown is harmless.
                    loginstack.Children.Remove(signInLabel);
                    loginstack.Children.Remove(userEntry);
                    loginstack.Children.Remove(passwordEntry);
                    loginstack.Children.Remove(showPassword);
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

                    WaitingLabel.IsVisible = false;
                    activityIndicator.IsVisible = false;
                    LblErrorMsg.IsVisible = false;

                    // The order of these Add calls sets the top-to-bottom order of the sign-in
                    // form.
                    loginstack.Children.Add(signInLabel);
                    loginstack.Children.Add(userEntry);
                    loginstack.Children.Add(passwordEntry);
                    loginstack.Children.Add(showPassword);
                    loginstack.Children.Add(checkbox);
                    loginstack.Children.Add(buttongrid);
                    loginstack.Children.Add(createAccount);
                    loginstack.Children.Add(forgotLabel);
                    signInLabel.IsVisible = true;
                    userEntry.IsVisible = true;
                    passwordEntry.IsVisible = true;
                    showPassword.IsVisible = true;
                    checkbox.IsVisible = true;
                    buttongrid.IsVisible = true;
                    createAccount.IsVisible = true;
                    forgotLabel.IsVisible = true;

                    // These reset controls stay out of the stack here. Only their visibility is
                    // restored, undoing what accountResetButtonClicked turned off.
                    enterEmailResetLabel.IsVisible = true;
                    forgotEmailEntry.IsVisible = true;
                    buttongrid1.IsVisible = true;

                    // WaitingLabel and activityIndicator were hidden above and removed from the
                    // stack. They are made visible again so that they appear when
                    // accountResetButtonClicked re-adds them.
                    WaitingLabel.IsVisible = true;
                    activityIndicator.IsVisible = true;

                    Device.StartTimer(TimeSpan.FromSeconds(1), RefreshLayout);
                }
            }
            catch (Exception outer_x)
            {
                // Any failure is logged to Rollbar. The popup appears only when
                // App.displayErrorMSG is set, and the layout refresh is scheduled in both cases.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, outer_x);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(outer_x.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), RefreshLayout);
            }
        }

        /// <summary>
        /// Forwards to forgotPass with findLabel as the sender and empty event args.
        /// </summary>
        private void OnFindLabelTapped()
        {
            forgotPass(findLabel, new EventArgs());
        }

        /// <summary>
        /// Forwards to OnRegisterLabelClicked with registerLabel as the sender.
        /// </summary>
        private void Button_Clicked1()
        {
            OnRegisterLabelClicked(registerLabel, new EventArgs());
        }

        /// <summary>
        /// Forwards to OnLogoutLabelClicked with logoutLabel as the sender.
        /// </summary>
        private void Button_Clicked3()
        {
            OnLogoutLabelClicked(logoutLabel, new EventArgs());
        }

        /// <summary>
        /// MessagingCenter may call this off the UI thread, so the work is marshalled to the main
        /// thread before any view is touched.
        /// </summary>
        private void OnSignInTokenMessage(UserTokenMessage message)
        {
            Device.BeginInvokeOnMainThread(OnSignInTokenReceived);
        }

        private void OnSignInTokenReceived()
        {
            // Unsubscribing here means only the first token message is handled. OnTokenTimer then
            // runs once after 200 ms.
            MessagingCenter.Unsubscribe<UserTokenMessage>(this, "UserTokenMessage");
            Device.StartTimer(TimeSpan.FromMilliseconds(200), OnTokenTimer);
        }

        /// <summary>
        /// Every branch returns false, so each Device.StartTimer that targets this method fires
        /// exactly once.
        /// </summary>
        private bool OnTokenTimer()
        {
            // With no scan, Bluetooth or startup flow pending, only the theme is applied and the
            // layout is left as it is.
            if (!codeScan && !bluetooth && !startUp)
            {
                applyAppTheme();
                return false;
            }
            else if (startUp)
            {
                // During startup, internetPopup selects between showing the connectivity popup and
                // dismissing the popup that is currently on top. Either way, the login button and
                // the not-logged-in layout are shown.
                if (internetPopup)
                {
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.setLabelText("In order to continue using the app you will need internet access in order to sign in with your Dalvotra account" +
                        " or create one. Please check your internet connection.", false);
                    _ = PopupNavigation.Instance.PushAsync(popupPage);
                    DalvotraLoginButton.IsVisible = true;
                    // Clearing startUp means a later pass through this timer takes a different
                    // branch.
                    startUp = false;
                    contentstack.Children.Add(notLoggedInLayout);
                    ButtonClicked = false;
                    return false;
                }
                else
                {
                    DalvotraLoginButton.IsVisible = true;
                    startUp = false;
                    try
                    {
                        // The PopAsync task is discarded, so this catch only sees exceptions
                        // thrown synchronously by the call.
                        _ = PopupNavigation.Instance.PopAsync(true);
                    }
                    catch (Exception)
                    {
                    }
                    contentstack.Children.Add(notLoggedInLayout);
                    ButtonClicked = false;
                    return false;
                }

            }
            else
            {
                // Reached when codeScan or bluetooth is set. The login button is shown only for
                // the Bluetooth case, and both flags are cleared before the layout is added.
                if (bluetooth)
                {
                    DalvotraLoginButton.IsVisible = true;
                }
                codeScan = false;
                bluetooth = false;
                try
                {
                    _ = PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception)
                {
                }
                contentstack.Children.Add(notLoggedInLayout);
                ButtonClicked = false;
                return false;
            }
        }

        /// <summary>
        /// Subscribes before pushing the ServerLogin popup, so a token message sent from that popup
        /// is caught. The handler unsubscribes and runs OnTokenTimer after 1000 ms.
        /// </summary>
        private async void dalvotraLogin_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Subscribe<UserTokenMessage>(this, "UserTokenMessage", (message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Unsubscribe<UserTokenMessage>(this, "UserTokenMessage");
                    Device.StartTimer(TimeSpan.FromMilliseconds(1000), OnTokenTimer);
                });
            });
            // Waits half a second before the ServerLogin popup is pushed.
            await Task.Delay(TimeSpan.FromSeconds(0.5));
            await PopupNavigation.Instance.PushAsync(new ServerLogin());
            Device.StartTimer(TimeSpan.FromSeconds(1), RefreshLayout);
        }

        private void OnLogoutTokenMessage(UserTokenMessage message)
        {
            Device.BeginInvokeOnMainThread(OnLogoutTokenReceived);
        }

        /// <summary>
        /// Logout path: same one-shot unsubscribe as sign-in, but OnTokenTimer waits 1000 ms
        /// instead of 200 ms.
        /// </summary>
        private void OnLogoutTokenReceived()
        {
            MessagingCenter.Unsubscribe<UserTokenMessage>(this, "UserTokenMessage");
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), OnTokenTimer);
        }

        private void userTokenMessageReceived(UserTokenMessage message)
        {
            Device.BeginInvokeOnMainThread(OnUserTokenReceived);
        }

        /// <summary>
        /// Same sequence as OnSignInTokenReceived: unsubscribe, then a single OnTokenTimer pass
        /// after 200 ms.
        /// </summary>
        private void OnUserTokenReceived()
        {
            MessagingCenter.Unsubscribe<UserTokenMessage>(this, "UserTokenMessage");
            Device.StartTimer(TimeSpan.FromMilliseconds(200), OnTokenTimer);
        }

        /// <summary>
        /// Checking the box shows the password as plain text; unchecking masks it again.
        /// </summary>
        private void StateChanged1(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            passwordEntry.IsPassword = !e.IsChecked.Value;

        }

        /// <summary>
        /// Forgot-password flow: check the connection, validate the email, send the request off the
        /// UI thread, then show success or an error with a Continue button.
        /// </summary>
        private async void accountResetButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // When IsConnectedAsync reports no connection, only the popup is shown and no
                // request is made.
                if (!await IsConnectedAsync())
                {
                    PopupPage popup = new PopupPage(true);
                    popup.setLabelText("In order to continue using the app you will need internet access in order to sign in with your Dalvotra account" +
                        " or create one. Please check your internet connection.", false);
                    await PopupNavigation.Instance.PushAsync(popup);
                    return;
                }
                // Validation runs before the ButtonClicked check, so input errors still appear
                // while a request is pending.
                if (string.IsNullOrEmpty(forgotEmailEntry.Text))
                {
                    LblErrorMsg.Text = "Email address required.";
                    LblErrorMsg.IsVisible = true;
                    return;
                }
                string eml = forgotEmailEntry.Text.Replace(" ", "");
                forgotEmailEntry.Text = eml;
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
                    LoginServer forgotLogin = new LoginServer
                    {
                        email = forgotEmailEntry.Text
                    };
                    // The input controls are hidden and the waiting label and spinner are appended
                    // below them while the request runs.
                    enterEmailResetLabel.IsVisible = false;
                    forgotEmailEntry.IsVisible = false;
                    buttongrid1.IsVisible = false;
                    WaitingLabel.Text = "Waiting for a response from the server...";
                    loginstack.Children.Add(WaitingLabel);
                    loginstack.Children.Add(activityIndicator);
                    // ForgotPassword is called synchronously through the platform service, so
                    // Task.Run keeps it off the UI thread. The continuation resumes on the UI
                    // context to update views.
                    RegisterUserErrorMsg forgotResponse = await Task.Run(() =>
                    {
                        return DependencyService.Get<IServerLogin>().ForgotPassword(forgotLogin);
                    });
                    // A null message is treated as an unreachable server. "ok" means the reset
                    // email was sent, and any other text is shown to the user verbatim as the
                    // error.
                    if (forgotResponse.message != null)
                    {
                        if (forgotResponse.message.Equals("ok"))
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            SuccessLabel.Text = "Success! You should be receiving an email shortly with a link to reset your password.";
                            loginstack.Children.Add(SuccessLabel);
                            loginstack.Children.Add(ContinueButton1);
                        }
                        else
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            LblErrorMsg.TextColor = Color.Red;
                            LblErrorMsg.Margin = new Thickness(0, 0, 0, 10);
                            LblErrorMsg.Text = forgotResponse.message;
                            LblErrorMsg.IsVisible = true;
                            loginstack.Children.Add(ContinueButton1);
                        }
                    }
                    else
                    {
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        LblErrorMsg.TextColor = Color.Red;
                        LblErrorMsg.Margin = new Thickness(0, 0, 0, 10);
                        LblErrorMsg.IsVisible = true;
                        LblErrorMsg.Text = "Couldn't reach the server to reset password. Please try again later.";
                        loginstack.Children.Add(ContinueButton1);
                    }
                    // Schedules RefreshLayout after any of the three outcomes.
                    Device.StartTimer(TimeSpan.FromSeconds(1), RefreshLayout);
                }
            }
            catch (Exception outer_x)
            {
                // Same error handling as CancelCreateClickedMethod: log to Rollbar, show the popup
                // only if App.displayErrorMSG is set, then refresh the layout.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, outer_x);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(outer_x.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), RefreshLayout);
            }
        }
    }
}
