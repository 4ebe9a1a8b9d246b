using System;
using System.Threading.Tasks;
using Dalvotra.BluetoothViews;
using Dalvotra.SmartWaveViews;
using Dalvotra.Views;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Xamarin.Forms;

namespace Dalvotra
{
    /// <summary>
    /// Joins the Menu parts: Menu.cs (the built constructor) wires tap handlers under names that
    /// the other Menu copies give other names. The handlers below were moved here from the copies
    /// that stay out of the build: Menu.2.xaml.cs (it repeats the Menu(ConnectInformation, string)
    /// constructor) and Menu.5.xaml.cs (a Menu() constructor built on another app's types:
    /// NameValuePair, Helper, DataAccess). The handlers of Menu.3 and Menu.4 are built in place
    /// under the names Menu.cs wires.
    /// </summary>
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// The values the constructor was given; the tap handlers, OnAppearing and RefreshMenu use
        /// them, and a rebuilt Menu gets the same ones.
        /// </summary>
        ConnectInformation connectInfo;
        string hostIP;

        /// <summary>
        /// One lock per Menu instance, shared by all its entries, so a tap on any of them blocks
        /// the others for one second. A rebuilt Menu starts with the lock cleared.
        /// (From Menu.2.xaml.cs.)
        /// </summary>
        bool ButtonClicked = false;

        // The handlers of Menu.3 (btn_connect/btn_products/btn_logout/btn_account.ButtonClicked,
        // released by ResetButtonClicked) and Menu.4 (btn.ButtonClicked) guard their taps with the same
        // one lock, ButtonClicked.
        Menu btn => this;
        Menu btn_connect => this;
        Menu btn_products => this;
        Menu btn_logout => this;
        Menu btn_account => this;

        // The internet check of the menu (CheckInternetConnection, Menu.Layout.cs), under the
        // names the handlers of Menu.3 (IsConnected), Menu.4 (IsInternetAvailable) and Menu.5
        // (CheckConnectivity) call it.
        Task<bool> IsConnected() => CheckInternetConnection();
        Task<bool> IsInternetAvailable() => CheckInternetConnection();
        Task<bool> CheckConnectivity() => CheckInternetConnection();

        /// <summary>
        /// Runs every 200 ms (Menu.cs). connectInfo is the object the pages share, so when a page
        /// marks the ConnecT outdated later, My Tools is hidden as Menu.cs hides it for a ConnecT
        /// that is outdated when the menu is built.
        /// </summary>
        void CheckOutdatedConnecT()
        {
            if (connectInfo.outdated)
            {
                My_Tools.IsVisible = false;
                toolsgrid.IsVisible = false;
            }
        }

        /// <summary>
        /// Whether the menu may call the Dalvotra web service in OnAppearing (Menu.Appearing.cs): the
        /// app's client credentials, which every token renewal there sends, are stored.
        /// </summary>
        Task<bool> member_category()
        {
            return Task.FromResult(CrossSecureStorage.Current.HasKey("client_id") && CrossSecureStorage.Current.HasKey("client_secret"));
        }

        /// <summary>
        /// UpdateMenuMessage (Menu.cs): replaces this menu with a new one for the same connectInfo
        /// and hostIP. From Menu.2.xaml.cs, where it was the body of that subscription.
        /// </summary>
        void RefreshMenu()
        {
            // Unsubscribe first so this instance handles the message once. The Menu built
            // below subscribes itself in its own constructor, so only the newest menu keeps
            // listening.
            MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
            // The message may arrive off the UI thread, and Master must be replaced on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
            });
        }

        // From Menu.2.xaml.cs: the Clicked handlers of BtnHomePage (SWHomePage), BtnHomePageTravVstar
        // (TravHomePage(false)) and BtnHomePagePortable (SPHomePage).
        void WaveTap(object sender, EventArgs e) => OpenHomePage(() => new SWHomePage());

        void TravelerTap(object sender, EventArgs e) => OpenHomePage(() => new TravHomePage(false));

        void SLMProTap(object sender, EventArgs e) => OpenHomePage(() => new SPHomePage());

        // The three home entries share one pattern: a tap lock, push the device page if any
        // device is connected, otherwise rebuild the menu.
        async void OpenHomePage(Func<Page> createHomePage)
        {
            try
            {
                // Ignore taps while an earlier tap still holds the lock. This return leaves
                // the lock as it is, because the earlier tap's timer releases it.
                if (ButtonClicked)
                    return;
                ButtonClicked = true;

                try
                {
                    // An empty connected-device list leads to the menu rebuild, not to the
                    // home page.
                    if (App.deviceManager.GetConnectedDevices().Count > 0)
                    {
                        // try to navigate to home page
                        try
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(createHomePage());
                            // Closing the side menu happens only after the push succeeds, so
                            // the new page is what shows.
                            App.MasterDetailPage.IsPresented = false;
                        }
                        catch
                        {
                            // load menu
                            App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                            MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
                            // If creating or pushing the page throws, a fresh menu replaces
                            // the current one and the drawer closes.
                            App.MasterDetailPage.IsPresented = false;
                        }
                    }
                    else
                    {
                        // load menu
                        App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                        MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
                        App.MasterDetailPage.IsPresented = false;
                    }
                }
                catch
                {
                    // load menu
                    App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                    MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
                    // This catch also covers the device query failing, for example when
                    // deviceManager is null, and ends in the same menu rebuild.
                    App.MasterDetailPage.IsPresented = false;
                }

                // Set a timer to lift the bool lock after 1 second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    // Returning false makes the timer fire once only.
                    return false;
                });
            }
            catch (Exception ex)
            {
                // This catch runs when the fallback rebuild itself throws. The error is always
                // logged, and the popup appears only when the flag is set.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }

                // Set a timer to lift the bool lock after 1 second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        // From Menu.5.xaml.cs, like the five handlers after it (there they were lambdas).
        //Button clicked debounce lock is released one second after the action
        bool ResetButtonClicked()
        {
            ButtonClicked = false;
            return false;
        }

        // Menu.5: the find-device entry (Add Device).
        async void AddAntennaTap(object sender, EventArgs e)
        {
            try
            {
                // Taps that arrive while the flag is set are dropped silently, which stops a
                // double tap from pushing the same page twice.
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    // The menu is closed before the connectivity check is awaited, so it hides
                    // even if navigation later fails.
                    App.MasterDetailPage.IsPresented = false;
                    // Online users get the code scanner; offline users fall back to manual
                    // entry, with false passed to AddDevicePage.
                    if (await CheckConnectivity() == true)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new CodeScannerPage(connectInfo));
                    }
                    else
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new AddDevicePage(false, connectInfo));
                    }
                    // The release timer is only started after the awaited push completes, so
                    // the lock lasts for the whole navigation plus one second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception exc)
            {
                // Catch all exceptions. Log to Rollbar and show a popup.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                // The error is always sent to Rollbar; the popup and console output only
                // appear when displayErrorMSG is true.
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    PopupPage popPage = new PopupPage(true);
                    popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                // The catch path must also start the release timer, or one exception would
                // leave every menu entry blocked for good.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // Menu.5: the quick-start entry.
        async void QuickStartTapped(object sender, EventArgs e)
        {
            try
            {
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    // Both branches push the same QuickSetup popup, so the platform check has
                    // no effect on what is shown.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await PopupNavigation.Instance.PushAsync(new QuickSetup(connectInfo), true);
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new QuickSetup(connectInfo), true);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception exc)
            {
                // Catch all exceptions. Log to Rollbar and show a popup.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    PopupPage popPage = new PopupPage(true);
                    popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // Menu.5: the cloud-link entry, the ConnecT.
        async void ConnectTap(object sender, EventArgs e)
        {
            try
            {
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    if (!connectInfo.outdated)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new ConnectLaunchScreen(connectInfo, hostIP, false, false));
                        // Here the menu is closed only after the push finishes, unlike the add
                        // device entry, so it stays open if the push throws.
                        App.MasterDetailPage.IsPresented = false;
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }
                    else
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new DalvotraConnect($"http://{hostIP}", hostIP, connectInfo));
                        App.MasterDetailPage.IsPresented = false;
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }
                }
            }
            catch (Exception exc)
            {
                // Catch all exceptions. Log to Rollbar and show a popup.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    PopupPage popPage = new PopupPage(true);
                    popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // Menu.5: the test-internet-speed entry.
        async void GetSpeedTapped(object sender, EventArgs e)
        {
            try
            {
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    // The speed test popup only opens when a connection is found; without one,
                    // a message asks the user to check the network.
                    if (await CheckConnectivity())
                    {
                        var popUpPage = new TestInternetSpeed();
                        await PopupNavigation.Instance.PushAsync(popUpPage, true);
                    }
                    else
                    {
                        var popUpPage = new PopupPage(true);
                        popUpPage.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popUpPage, true);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception exc)
            {
                // Catch all exceptions. Log to Rollbar and show a popup.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    PopupPage popPage = new PopupPage(true);
                    popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // Menu.5: the privacy entry (Terms and Conditions).
        async void TermsTapped(object sender, EventArgs e)
        {
            try
            {
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    if (await CheckConnectivity())
                    {
                        // The policy URL is fetched on a background thread with Task.Run so
                        // the UI thread is not blocked while the service is called.
                        PolicyURL policy = await Task.Run(() => DependencyService.Get<IOTAUpdate>().GetPolicyURL("privacy-policy", "url"));
                        // A null error is the only success signal here; policy.url is passed
                        // to new Uri without further checks, so a malformed URL throws and
                        // ends up in the catch below.
                        if (policy.error == null)
                        {
                            Device.OpenUri(new Uri(policy.url));
                        }
                        else
                        {
                            var popUpPage = new PopupPage(true);
                            popUpPage.setLabelText("There was an issue with the server. Please try again.", false);
                            await PopupNavigation.Instance.PushAsync(popUpPage, true);
                        }
                    }
                    else
                    {
                        var popUpPage = new PopupPage(true);
                        popUpPage.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popUpPage, true);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception exc)
            {
                // Catch all exceptions. Log to Rollbar and show a popup.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    PopupPage popPage = new PopupPage(true);
                    popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popPage, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }
    }
}
