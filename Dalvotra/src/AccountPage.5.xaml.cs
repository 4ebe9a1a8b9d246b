/*
 * Handles two buttons on the account page: one opens a server login popup and the other signs the
 * user out. Both handlers share the ButtonClicked flag on the bound ButtonViewModel as a tap
 * guard: it is set on entry, and a one-shot timer clears it again on every path, including when an
 * exception is thrown. Connectivity is checked first through DisplayInternet, and all feedback is
 * shown as popups pushed on PopupNavigation. Logout calls the server on a background task, deletes
 * the stored tokens only after a "success" reply, and then rebuilds the tabbed menu on the Account
 * tab.
 */
using System;
using Rollbar;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        async void OnServerLoginButtonClicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A tap that arrives while the flag is still set is ignored completely, so a
                // double tap opens only one login popup.
                if (!((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked)
                {
                    ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = true;
                    
                    if (await DisplayInternet())
                    {
                        
                        // The subscription is made before the popup is pushed, so a
                        // UserTokenMessage sent from the login popup is caught. Each message that
                        // arrives overwrites UserToken.
                        MessagingCenter.Subscribe<UserTokenMessage>((buttonViewModel.ButtonViewModel)BindingContext, "UserTokenMessage", (thisMsg) =>
                        {
                            UserToken = thisMsg.userToken;
                        });
                        await PopupNavigation.Instance.PushAsync(new ServerLogin());
                    }
                    else
                    {
                        PopupPage popup = new PopupPage(true);
                        popup.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }

                    // Returning false makes the timer fire once. The flag is cleared one second
                    // after the popup is shown, so further taps are ignored during that second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = false;
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged to Rollbar. The error popup and the console output
                // appear only when App.displayErrorMSG is true.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup);
                }

                // The flag is still cleared on failure; without this the button would stay
                // unresponsive for the rest of the page's life.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = false;
                    return false;
                });
            }
        }

        async void OnLogoutButtonClicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked)
                {
                    ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = true;

                    if (await DisplayInternet())
                    {
                        // This progress popup stays on screen while the sign-out request runs, and
                        // it is popped before the result message is shown.
                        PopupPage popup = new PopupPage(false);
                        popup.setLabelText("Signing out...", true);
                        await PopupNavigation.Instance.PushAsync(popup);

                        
                        // Task.Run keeps the synchronous LogoutServer call off the UI thread while
                        // the await keeps the handler responsive.
                        string response = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().LogoutServer("https://api.dalvotra.example/v2/auth/logout");
                        });


                        // Only the exact string "success" counts as a logout; any other reply goes
                        // to the error branch. A null reply throws here and ends in the outer
                        // catch.
                        if (response.Equals("success")) //Successful logout
                        {
                            try
                            {
                                // The empty catch lets the flow continue when there is no popup
                                // left to remove.
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }//If there is no popup to pop, then ignore

                            popup = new PopupPage(true);
                            popup.setLabelText("You have successfully signed out.", false);
                            await PopupNavigation.Instance.PushAsync(popup);

                            
                            // Both stored tokens are removed only after the server has confirmed
                            // the logout, so a failed request leaves the user signed in locally.
                            Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey("userToken");
                            Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey("identityToken");
                            
                            // The success message stays visible for two seconds before it is
                            // popped.
                            await Task.Delay(TimeSpan.FromSeconds(2));

                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }//If there is no popup to pop, then ignore

                            
                            // After 200 ms the main page is replaced by a new TabbedMenu, the
                            // Account tab is selected, and its navigation stack is reset to the
                            // root page. Returning false makes this run once.
                            Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                            {
                                Page page;

                                page = new AccountPage();
                                page.Title = AppResource.LoggedOut;

                                Application.Current.MainPage = new TabbedMenu();
                                TabbedMenu.GoToTab(ViewType.Account);
                                var currentPage = TabbedMenu.GetCurrentPage();
                                var navigationPage = (NavigationPage)currentPage;
                                // The cast assumes the current tab is a NavigationPage; the pop is
                                // not awaited inside the timer callback.
                                navigationPage.Navigation.PopToRootAsync(false);
                                
                                ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = false;
                                return false;
                            });
                        }
                        else //Response is not success... Show error message
                        {
                            // The progress popup is removed before the error message is shown, so
                            // the two popups do not stack.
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

                    // This timer is started on every path that does not throw, including the
                    // success path, where the 200 ms timer also clears the flag.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = false;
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
                    ((buttonViewModel.ButtonViewModel)BindingContext).ButtonClicked = false;
                    return false;
                });
            }
        }

    }
}
