/*
 * Decides, each time the account page appears, whether the user counts as signed in. It does this
 * by asking the server for the countries list while a user token is stored. If the list comes
 * back, it shows the logged-in layout and may replace this page with the scanner, Bluetooth
 * registration or start-up flow. Otherwise it shows the signed-out layout, clears stored user
 * tokens and tries to refresh the stored auth token. The waiting popup, the two layouts in
 * contentstack and the ButtonClicked flag are shared across all branches. Any unhandled exception
 * is sent to Rollbar and starts a one-second timer.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Plugin.SecureStorage;

using System.Linq;
using SQLite;
using Rollbar;

namespace Dalvotra
{
    public partial class AccountPage : ContentPage
    {
        #region Lifecycle Methods

        /// <summary>
        /// Runs as async void, so the outer catch is the one place where exceptions from any await
        /// in the flow are logged and handled. Each branch below waits for its network and popup
        /// work before the buttons are wired at the end.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                // If any popup is already on the stack, the whole body is skipped. That includes
                // the layout choice, the token work and the button wiring.
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    // When CheckNetwork reports no connection, control jumps to the final else.
                    // That branch only shows the signed-out layout, with no token requests.
                    if (await CheckNetwork())
                    {
                        try
                        {
                            // This waiting popup is pushed before any server call. Each later
                            // branch pops it before showing its own popups, so the next popup is
                            // not stacked on top of it.
                            PopupPage WaitingForAnswer = new PopupPage(false);
                            WaitingForAnswer.setLabelText("Waiting for a response from the server...", true);
                            await PopupNavigation.Instance.PushAsync(WaitingForAnswer, true);

                            // Both layouts are removed first so that each branch adds back exactly
                            // one. Without this, repeated appearances would stack layouts in
                            // contentstack. The empty catch lets the flow go on even if the push
                            // or the removals throw.
                            contentstack.Children.Remove(notLoggedInLayout);
                            contentstack.Children.Remove(loggedInLayout);


                        }
                        catch
                        {
                        }

                        // A stored user token is only trusted if the countries list comes back
                        // for it; a null list or any exception counts as signed out.
                        if (CrossSecureStorage.Current.HasKey("userToken"))
                        {
                            // Any exception from the countries request, or from the navigation
                            // below it, lands in the catch further down. That catch repeats the
                            // same signed-out handling as a null list.
                            try
                            {
                                // The countries are asked for on a worker thread so the network
                                // call does not block the UI thread, and the layout work below
                                // resumes on the UI context.
                                if ((await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); })).countries != null)
                                {
                                    // A non-null countries list is the only signal that the stored
                                    // userToken is still good. Only then does the logged-in layout
                                    // go back into contentstack.
                                    contentstack.Children.Add(loggedInLayout);

                                    // The label is hidden only when one of the flags below is
                                    // about to move the user to another page.
                                    if (NavigateToBluetooth || NavigateToCodeScan || NavigateToStartUp)
                                    {
                                        LoggedInLabel.IsVisible = false;
                                    }

                                    // The waiting popup is closed before the success popup
                                    // appears. An exception from the pop is ignored.
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {
                                    }
                                    // ButtonClicked is reset on every branch that finishes the
                                    // token check, signed in or not, so the login buttons can be
                                    // used again.
                                    ButtonClicked = false;

                                    // If more than one flag is set, CodeScan wins over Bluetooth,
                                    // and Bluetooth wins over StartUp.
                                    if (NavigateToCodeScan)
                                    {
                                        PopupPage LoggedIn = new PopupPage(false);
                                        LoggedIn.setLabelText("You have successfully signed in!", false);
                                        await PopupNavigation.Instance.PushAsync(LoggedIn, true);

                                        // The success popup stays up for 3000 ms (three seconds)
                                        // before it is popped and navigation happens.
                                        await Task.Delay(3000);

                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync(true);
                                        }
                                        catch
                                        {
                                        }


                                        // Inserting the scanner page before this page and then
                                        // popping this page replaces the account page on the
                                        // stack. Back navigation from the scanner therefore skips
                                        // the account page.
                                        Navigation.InsertPageBefore(new CodeScannerPage(), this);
                                        await Navigation.PopAsync();

                                    }
                                    else if (NavigateToBluetooth)
                                    {
                                        PopupPage LoggedIn = new PopupPage(false);
                                        LoggedIn.setLabelText("You have successfully signed in!", false);
                                        await PopupNavigation.Instance.PushAsync(LoggedIn, true);

                                        await Task.Delay(3000);

                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync(true);
                                        }
                                        catch
                                        {
                                        }

                                        // The same replace-then-pop pattern is used here, with the
                                        // MacAddress and model fields passed on to the
                                        // registration page.
                                        Navigation.InsertPageBefore(new BluetoothRegistration(MacAddress, model, false), this);
                                        await Navigation.PopAsync();

                                    }
                                    else if(NavigateToStartUp)
                                    {
                                        //Checking to see if Products have been stored inside of their sqlite database or not
                                        List<DalvotraProduct> Inventory = App.connection.Table<DalvotraProduct>().Select(product => product).ToList();

                                        PopupPage LoggedIn = new PopupPage(false);
                                        LoggedIn.setLabelText("You have successfully signed in!", false);
                                        await PopupNavigation.Instance.PushAsync(LoggedIn, true);

                                        await Task.Delay(3000);

                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync(true);
                                        }
                                        catch
                                        {
                                        }

                                        // Three outcomes follow. Stored products plus a HasConnecT
                                        // key replace this page with StartUp. Products without
                                        // that key swap the master menu and push a GridPage on the
                                        // detail stack. An empty product table pushes the scanner
                                        // on top of this page.
                                        if (Inventory.Count > 0 && CrossSecureStorage.Current.HasKey("HasConnecT") == true)
                                        {
                                            Navigation.InsertPageBefore(new StartUp(), this);
                                            await Navigation.PopAsync();
                                        }

                                        else if (Inventory.Count > 0)
                                        {
                                            // The master menu is rebuilt with the "Invalid"
                                            // argument before the GridPage is pushed onto the
                                            // detail page's navigation, not this page's.
                                            App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(new ConnectInformation(), "Invalid", false), false);
                                        }
                                        else
                                        {
                                            // In the empty-inventory case the scanner is pushed
                                            // first and the master menu is replaced afterwards.
                                            // This page stays underneath on the stack.
                                            await Navigation.PushAsync(new CodeScannerPage());
                                            App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                                        }

                                        Inventory = null;
                                    }
                                    else
                                    {
                                        PopupPage LoggedIn = new PopupPage(true);
                                        LoggedIn.setLabelText("You have successfully signed in!", false);
                                    }
                                }
                                else
                                {
                                    // The countries request answered but with a null list. The
                                    // stored user token is treated as expired and the signed-out
                                    // layout is shown.
                                    contentstack.Children.Add(notLoggedInLayout);
                                    ButtonClicked = false;


                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {
                                    }


                                    // Deleting userToken means the next appearance skips the
                                    // countries check and goes straight to the no-token branch.
                                    CrossSecureStorage.Current.DeleteKey("userToken");


                                    //Checking to see if user has a token from the Public API
                                    if (CrossSecureStorage.Current.HasKey("identityToken") == true)
                                    {
                                        // The identity token is deleted along with the user token,
                                        // so neither survives a failed check.
                                        CrossSecureStorage.Current.DeleteKey("identityToken");
                                    }


                                    //Get New User Token
                                    if (CrossSecureStorage.Current.HasKey("authToken"))
                                    {
                                        // The auth token is refreshed in one of three ways. A
                                        // second null countries result leads to ResetTogoToken. An
                                        // exception leads to ResetDalvotraToken. No stored
                                        // authToken at all leads to TestDalvotraEndPoint.
                                        try
                                        {
                                            if ((await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); })).countries == null)
                                            {
                                                // Client id and secret come from secure storage with
                                                // a null default, so missing keys reach the token
                                                // call as nulls.
                                                workingIDs newWebSite = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                                tokenResponse tempToken = await Task.Run(newWebSite.ResetTogoToken);

                                                // A token is stored only if access_token is non-null
                                                // and is not the literal "failed". Otherwise the old
                                                // authToken stays unchanged.
                                                if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                                {
                                                    CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // If the check throws, the fallback is
                                            // ResetDalvotraToken instead of ResetTogoToken.
                                            workingIDs workingID = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                            tokenResponse tempToken = await Task.Run(workingID.ResetDalvotraToken);

                                            if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                            {
                                                CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Without any auth token, TestDalvotraEndPoint is used to
                                        // get the first one.
                                        workingIDs workingID = new workingIDs();
                                        // The credentials are read the same way as in the other
                                        // two paths, but assigned after construction instead of
                                        // through an initializer.
                                        workingID.id = CrossSecureStorage.Current.GetValue("client_id", null);
                                        workingID.secret = CrossSecureStorage.Current.GetValue("client_secret", null);

                                        // TestDalvotraEndPoint runs on a worker thread. Its result
                                        // passes the same null and "failed" check before it is
                                        // saved.
                                        tokenResponse tempToken = await Task.Run(workingID.TestDalvotraEndPoint);

                                        if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                        {
                                            CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                        }

                                    }
                                }


                            }
                            catch
                            {
                                // Reached when the countries request or anything after it throws.
                                // It gives the same result as a null list: signed-out layout,
                                // reset flag, popup closed and tokens cleared.
                                contentstack.Children.Add(notLoggedInLayout);
                                ButtonClicked = false;

                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {
                                }


                                // As in the null-list branch, the user token is removed so later
                                // appearances stop retrying it.
                                CrossSecureStorage.Current.DeleteKey("userToken");


                                //Checking to see if user has a token from the Public API
                                if (CrossSecureStorage.Current.HasKey("identityToken") == true)
                                {
                                    // The identity token is removed here too, so no user-level
                                    // token outlives the failure.
                                    CrossSecureStorage.Current.DeleteKey("identityToken");
                                }


                                //Get New User Token
                                if (CrossSecureStorage.Current.HasKey("authToken"))
                                {
                                    // This is the same three-way auth token refresh as above. A
                                    // second null countries result resets with ResetTogoToken, and
                                    // an exception here falls back to ResetDalvotraToken.
                                    try
                                    {
                                        if ((await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); })).countries == null)
                                        {
                                            workingIDs newWebSite = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                            tokenResponse tempToken = await Task.Run(newWebSite.ResetTogoToken);

                                            // An access_token of "failed" marks an unsuccessful
                                            // reset. Only other non-null values overwrite
                                            // authToken.
                                            if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                            {
                                                CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        workingIDs workingID = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                        tokenResponse tempToken = await Task.Run(workingID.ResetDalvotraToken);

                                        if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                        {
                                            CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                        }
                                    }
                                }
                                else
                                {
                                    // With no stored authToken there is nothing to reset, so
                                    // TestDalvotraEndPoint is asked for a first one.
                                    workingIDs workingID = new workingIDs();
                                    workingID.id = CrossSecureStorage.Current.GetValue("client_id", null);
                                    workingID.secret = CrossSecureStorage.Current.GetValue("client_secret", null);

                                    tokenResponse tempToken = await Task.Run(workingID.TestDalvotraEndPoint);

                                    if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                    {
                                        CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                    }
                                }
                            }
                        }

                        else
                        {
                            // No user token is stored, so the user is signed out without a server
                            // check. The signed-out layout is shown and the waiting popup is
                            // closed.
                            contentstack.Children.Add(notLoggedInLayout);
                            ButtonClicked = false;

                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch
                            {
                            }


                            //Get New User Token
                            if (CrossSecureStorage.Current.HasKey("authToken"))
                            {
                                try
                                {
                                    // The countries request is still made here, but only to decide
                                    // whether the stored authToken needs ResetTogoToken. It does
                                    // not affect which layout is shown.
                                    if ((await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); })).countries == null)
                                    {
                                        workingIDs newWebSite = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                        tokenResponse tempToken = await Task.Run(newWebSite.ResetTogoToken);

                                        if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                        {
                                            CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                        }
                                    }
                                }
                                catch
                                {
                                    // If the check itself throws, the credentials are used with
                                    // ResetDalvotraToken instead.
                                    workingIDs workingID = new workingIDs { id = CrossSecureStorage.Current.GetValue("client_id", null), secret = CrossSecureStorage.Current.GetValue("client_secret", null) };
                                    tokenResponse tempToken = await Task.Run(workingID.ResetDalvotraToken);

                                    if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                    {
                                        CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                    }
                                }

                            }
                            else
                            {
                                // With neither a user token nor an auth token,
                                // TestDalvotraEndPoint is the only source of a new auth token.
                                workingIDs workingID = new workingIDs();
                                workingID.id = CrossSecureStorage.Current.GetValue("client_id", null);
                                workingID.secret = CrossSecureStorage.Current.GetValue("client_secret", null);

                                // The call runs through Task.Run so the request does not occupy
                                // the UI thread while it waits.
                                tokenResponse tempToken = await Task.Run(workingID.TestDalvotraEndPoint);

                                if (tempToken.access_token != null && !tempToken.access_token.Equals("failed"))
                                {
                                    CrossSecureStorage.Current.SetValue("authToken", tempToken.access_token);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No network: no waiting popup was pushed on this path. The signed-out
                        // layout is shown, and any failure from the pop is ignored.
                        contentstack.Children.Add(notLoggedInLayout);
                        ButtonClicked = false;

                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {
                        }
                    }

                    MessagingCenter.Subscribe<UserTokenMessage>(this, "UserTokenMessage", (obj) =>
                    {
                    });


                    // The sign-in handler is attached and both login buttons are shown only after
                    // the branch above has finished. This holds whether or not the user ended up
                    // signed in.
                    TogoLoginButton.Clicked+=OnButtonPressedTogoSignIn;

                    TogoLoginButton.IsVisible = true;
                    DalvotraLoginButton.IsVisible = true;
                }
            }
            catch(Exception ex)
            {

                // Every exception that escapes the inner handlers is logged to Rollbar at Error
                // level before anything is shown to the user.
                Rollbar.RollbarLocator.RollbarInstance
                    .Log(ErrorLevel.Error, ex);


                // The console output and the error popup depend on App.displayErrorMSG. When it is
                // false, the failure is only logged.
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage GenericError = new PopupPage(true);
                    GenericError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(GenericError, true);
                }

                // After a failure, NetworkTimer is scheduled every second. Device.StartTimer keeps
                // calling it for as long as it returns true.
                Device.StartTimer(
                        TimeSpan.FromSeconds(1),
                        NetworkTimer
                );
            }

        }




        #endregion
    }
}
