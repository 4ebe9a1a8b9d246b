/*
 * Handles four account-related menu taps: register a product, list registered products, log out
 * and open the account page. Each handler sets its button's ButtonClicked flag to ignore further
 * taps, then clears it through ResetButtonClicked on a one-second Device timer. Server calls go
 * through the IGetDalvotraServerInformation dependency service inside Task.Run, so the UI thread
 * stays free while a loading popup is shown. The register, products and account handlers catch
 * failures, log them to Rollbar and show an error popup only when App.displayErrorMSG is true.
 * Navigation pushes pages onto App.MasterDetailPage.Detail.
 */
using System;
using System.Threading.Tasks;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Being async void, the handler hands control back to the tap at the first await, so this
        /// method's own catch block is the only place its failures are reported.
        /// </summary>
        public async void RegisterTap(object sender, EventArgs args)
        {
            try
            {
                // ButtonClicked acts as a re-entry guard: a second tap before ResetButtonClicked runs
                // does nothing, so the popup is not pushed twice.
                if (btn_connect.ButtonClicked == false)
                {
                    btn_connect.ButtonClicked = true;
                    await PopupNavigation.Instance.PushAsync(new RegisterProduct(), true);
                    // The guard is cleared only through ResetButtonClicked, so every path that sets
                    // ButtonClicked must also start this timer or the button stays locked.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception e)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                // If PushAsync threw, the timer in the try block never started; starting it here
                // releases the guard on the failure path too.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        public async void FindDeviceTap(object sender, EventArgs args)
        {
            try
            {
                // Connectivity is checked before the guard is set, so the offline branch leaves
                // ButtonClicked untouched and needs no timer.
                if (await IsConnected() == true)
                {
                    if (btn_products.ButtonClicked == false)
                    {
                        btn_products.ButtonClicked = true;

                        PopupPage popup = new PopupPage(false);
                        popup.setLabelText("Getting Registered Products...", true);
                        await PopupNavigation.Instance.PushAsync(popup, true);

                        // The blocking fetch runs on a thread-pool thread while the loading popup
                        // stays on screen; the returned object carries the registrations array
                        // used below.
                        DalvotraWebServer testALL = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.service.example/v2/products/registrations?paginated=false");
                        });
                       
                        // A null or zero-length registrations array takes the else branch: the
                        // loading popup is replaced by a dismissible "No Products Registered"
                        // popup and no page is pushed.
                        if (testALL.registrations != null && testALL.registrations.Length > 0)
                        {
                            // Location permission is checked, then requested if not yet granted;
                            // if the request result has no Location entry, status keeps the value
                            // from the check.
                            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                            if (status != PermissionStatus.Granted)
                            {
                                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                                if (results.ContainsKey(Permission.Location))
                                    status = results[Permission.Location];
                            }

                            // Both outcomes run the same steps: pop the loading popup, push
                            // MyRegisteredProducts with connectInfo and the fetched data, and
                            // close the master pane.
                            if (status == PermissionStatus.Granted)
                            {
                                try { await PopupNavigation.Instance.PopAsync(true); } catch { }
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new MyRegisteredProducts(connectInfo, testALL));
                                App.MasterDetailPage.IsPresented = false;
                            }
                            else
                            {
                                try { await PopupNavigation.Instance.PopAsync(true); } catch { }
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new MyRegisteredProducts(connectInfo, testALL));
                                App.MasterDetailPage.IsPresented = false;
                            }
                        }
                        else
                        {
                            try { await PopupNavigation.Instance.PopAsync(true); } catch { }
                            popup = new PopupPage(true);
                            popup.setLabelText("No Products Registered", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }

                        // This timer covers every normal exit from the guarded block, whether a
                        // page was pushed or the empty-list popup was shown.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                        testALL = null;
                    }
                }
                else
                {
                    PopupPage popup = new PopupPage(true);
                    popup.setLabelText("No internet connection. Check your network and try again.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
            catch (Exception e)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                // The loading popup can't be closed by the user; a failed pop is swallowed.
                try { await PopupNavigation.Instance.PopAsync(true); } catch { }
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                // Starts the guard reset when the try block threw before reaching its own timer.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        public async void LogoutTapped(object sender, EventArgs args)
        {
            if (btn_logout.ButtonClicked == false)
            {
                btn_logout.ButtonClicked = true;

                string logoutString = await Task.Run(() =>
                {
                    return DependencyService.Get<IGetDalvotraServerInformation>().LogoutServer("https://api.service.example/auth/logout");
                });
                // Only the exact reply "success" counts as a logout; any other string leaves the
                // stored token in place, though the guard is still reset below.
                if (logoutString.Equals("success"))
                {
                    // The token is deleted before the message goes out, so any subscriber that
                    // reacts to "refresh" no longer finds a "userToken" key in secure storage.
                    Plugin.SecureStorage.CrossSecureStorage.Current.DeleteKey("userToken");
                    UserTokenMessage message = new UserTokenMessage() { message = "refresh" };
                    // MessagingCenter.Send calls subscribers synchronously, so sending on the main
                    // thread makes their handlers run on the UI thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send(message, "UserTokenMessage");
                    });
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        public async void AccountTapped(object sender, EventArgs args)
        {
            try
            {
                // Here the guard is set before the connectivity check, so the timer at the end of
                // the block resets it on both the online and offline paths.
                if (btn_account.ButtonClicked == false)
                {
                    btn_account.ButtonClicked = true;
                    if (await IsConnected() == true)
                    {
                        // The two false arguments are passed to AccountPage as given; only
                        // connectInfo comes from this page's state.
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(connectInfo, false, false));
                    }
                    else
                    {
                        PopupPage popup = new PopupPage(true);
                        popup.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception e)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }
    }
}
