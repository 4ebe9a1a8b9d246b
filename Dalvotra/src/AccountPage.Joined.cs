using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Syncfusion.XForms.Buttons;
using Xamarin.Auth;
using Xamarin.Forms;

namespace Dalvotra
{
    /// <summary>
    /// Joins the AccountPage parts. The constructor (AccountPage.xaml.g.cs) wires handlers under
    /// names that the other parts give other names; the parts that are built (.2, .3, .4, .6) carry
    /// them under the wired names now. Below are the members that those parts call and that no
    /// built part has: the sign-out moved from AccountPage.5.xaml.cs (left out: another app's page,
    /// with buttonViewModel, TabbedMenu, AppResource), and small members written from their callers.
    /// </summary>
    public partial class AccountPage : ContentPage
    {
        // "Keep Me Signed In" (checkbox.StateChanged), as the sign-in popup ServerLogin mirrors its
        // "Remember Me" box into rememberMe.
        void StateChanged(object sender, StateChangedEventArgs e)
        {
            if (e.IsChecked == true)
            {
                rememberMe = true;
            }
            else
            {
                rememberMe = false;
            }
        }

        // "Don't have an account? Create one" (createAccount): the registration popup, as in
        // ServerLogin.
        async void loginClick(object sender, EventArgs e)
        {
            RegisterPage registerPage = new RegisterPage();
            await PopupNavigation.Instance.PushAsync(registerPage);
        }

        // Runs once, 500 ms after the constructor: takes the "Keep Me Signed In" choice into
        // rememberMe.
        bool checkPreference()
        {
            rememberMe = checkbox.IsChecked == true;
            return false;
        }

        // "Register New Device" (Button_Clicked1 in AccountPage.Tokens.cs): the product
        // registration popup, as "Register New Device" on MyRegisteredProducts opens it.
        async void OnRegisterLabelClicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    if (await CheckInternetConnection())
                    {
                        await PopupNavigation.Instance.PushAsync(new RegisterProduct());
                    }
                    else
                    {
                        var popup = new PopupPage(true);
                        popup.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    var popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // "Sign Out" (Button_Clicked3 in AccountPage.Tokens.cs). Moved from
        // AccountPage.5.xaml.cs (OnLogoutButtonClicked), with this page's tap lock in place of
        // that page's view model lock and this app's internet check.
        async void OnLogoutLabelClicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    if (await CheckInternetConnection())
                    {
                        PopupPage popup = new PopupPage(false);
                        popup.setLabelText("Signing out...", true);
                        await PopupNavigation.Instance.PushAsync(popup);

                        
                        // The server call runs on a worker thread so the UI thread stays free
                        // while the "Signing out..." popup is shown.
                        string response = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().LogoutServer("https://api.dalvotra.example/v2/auth/logout");
                        });


                        // Only the exact string "success" counts as signed out; any other reply
                        // leaves the stored tokens in place.
                        if (response.Equals("success")) //Successful logout
                        {
                            try
                            {
                                // The "Signing out..." popup is popped before the result popup is
                                // pushed, so the two never stack.
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }//If there is no popup to pop, then ignore

                            popup = new PopupPage(true);
                            popup.setLabelText("You have successfully signed out.", false);
                            await PopupNavigation.Instance.PushAsync(popup);

                            
                            // Tokens are deleted only after the server confirms the sign-out,
                            // never on a failed request.
                            Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey("userToken");
                            Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey("identityToken");
                            
                            // This delay keeps the confirmation popup visible for two seconds
                            // before it is closed and the menu is rebuilt.
                            await Task.Delay(TimeSpan.FromSeconds(2));

                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }//If there is no popup to pop, then ignore

                            
                            // The refresh is deferred briefly so it happens after the popup has
                            // closed. The flag is cleared here as well as by the one-second timer
                            // below; clearing twice is harmless. (The copy this comes from rebuilt
                            // another app's tabbed main page here; in this app the signed-out
                            // state is announced with a "refresh" UserTokenMessage, as the menu's
                            // logout does, and this page lays itself out again on it.)
                            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                            {
                                MessagingCenter.Send(new UserTokenMessage { message = "refresh" }, "UserTokenMessage");

                                ButtonClicked = false;
                                return false;
                            });
                        }
                        else //Response is not success... Show error message
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }//If there is no popup to pop, then ignore

                            popup = new PopupPage(true);
                            popup.setLabelText("Unable to sign out. Please try again later.", false);
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                    else //No internet connection
                    {
                        var popup = new PopupPage(true);
                        popup.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }

                    // This timer runs on the success, failure and no-internet paths alike, so the
                    // button always unlocks after one second.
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
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup);
                }

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }
        // The sign-in state of the page changed (a UserTokenMessage with no NavigateTo flag set,
        // AccountPage.Tokens.cs): lay the page out again for it, as on appearing.
        void applyAppTheme()
        {
            OnAppearing();
        }

        // One second after the sign-in form was rebuilt (AccountPage.Tokens.cs): the layout is
        // drawn again and the tap lock released.
        bool RefreshLayout()
        {
            loginstack.ForceLayout();
            ButtonClicked = false;
            return false;
        }

        // Releases the tap lock of the sign-in buttons (AccountPage.Login.cs).
        bool ResetButtonClicked()
        {
            ButtonClicked = false;
            return false;
        }

        // The page's internet check (AccountPage.xaml.cs) under the names the parts call it.
        Task<bool> IsConnectedAsync() => CheckInternetConnection();
        Task<bool> IsInternetAvailable() => CheckInternetConnection();
        Task<bool> CheckNetwork() => CheckInternetConnection();

        // state and nonce of the provider sign-in request: the page's random token
        // (AccountPage.xaml.cs).
        string GetState() => CreateToken();
        string GetNonce() => CreateToken();

        // The provider sign-in failed (authenticator.Error): it is logged, and the buttons are
        // released so the user can try again.
        void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e.Message);
            Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
        }

        // Exchanges the provider's access token for a Dalvotra user token (IAuth.identityAuth,
        // grant type "social").
        tokenResponse QueryServerWithLogin(LoginInformation login)
        {
            return DependencyService.Get<IAuth>().identityAuth(login.id, login.secret, login.token);
        }

        // After a sign-in on this page stored the user token: the page goes on as OnAppearing
        // does for a signed-in user (the signed-in layout, or the page the NavigateTo flags name).
        bool ReloadAfterSignIn()
        {
            OnAppearing();
            return false;
        }

        // Started one second after OnAppearing failed: runs the sign-in check again.
        bool NetworkTimer()
        {
            OnAppearing();
            return false;
        }
    }
}
