/*
 * Builds the side menu's tap actions and wires each one to the menu's labels and images. One
 * `connectInfo` object with blank fields and one `hostIP`, both read once at construction, are
 * captured by every handler and passed to the pages they open. Each handler shares one debounce
 * scheme: it sets `ButtonClicked`, runs its action, then clears the flag one second later through
 * a one-shot timer. Failures are logged to Rollbar, optionally shown in a popup, and still release
 * the lock. A messaging subscription refreshes the cloud link label and icon when a
 * `UserTokenMessage` arrives.
 */
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Clipboard;
using Rg.Plugins.Popup.Services;
using Rollbar;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Dalvotra.DAL;
using Dalvotra.Model;
using Dalvotra.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CarouselView.FormsPlugin.Abstractions.CarouselViewControl;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        public Menu()
        {
            InitializeComponent();

            // Every handler below captures this same instance, so a change a pushed page makes to
            // it is seen by later taps. For example, the cloud link handler reads `outdated` from
            // it.
            NameValuePair connectInfo = new NameValuePair
            {
                ProductSKU = "",
                Firmware = "",
                Name = "",
                MAC = ""
            };
            // Read once here, so every later cloud link tap uses the address known when the menu
            // was built.
            var hostIP = Helper.GetIDUIpAddress();

            //Button clicked debounce lock is released one second after the action
            bool ResetButtonClicked()
            {
                // Returning false stops the timer after this single tick, so the lock is released
                // once rather than every second.
                ButtonClicked = false;
                return false;
            }

            // The same recognizer is attached to both the image and the label below, so a tap on
            // either runs this one handler.
            var findDeviceTapGestureRecognizer = new TapGestureRecognizer();
            findDeviceTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                try
                {
                    // While the lock is held, a tap does nothing and shows no feedback, so a
                    // double tap cannot push the page twice.
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        // The menu closes before the connectivity check, so the drawer is already
                        // gone when the next page appears.
                        App.MasterDetailPage.IsPresented = false;
                        // The connectivity result picks the first step: with a connection the user
                        // goes to the code scanner, and without one to the add device page, which
                        // is given false.
                        if (await CheckConnectivity() == true)
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new CodeScannerPage(connectInfo));
                        }
                        else
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new AddDevicePage(false, connectInfo));
                        }
                        // Runs only after the push returns; if the push throws, the catch block
                        // starts this timer instead.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                    }
                }
                catch (Exception exc)
                {
                    // Catch all exceptions. Log to Rollbar and show a popup.
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                    // The error is always logged to Rollbar above, but the popup only appears when
                    // `App.displayErrorMSG` is true.
                    if (App.displayErrorMSG == true)
                    {
                        Console.WriteLine(exc.ToString());
                        PopupPage popPage = new PopupPage(true);
                        popPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popPage, true);
                    }
                    // The try path never reached its own timer, so without this line the lock
                    // would stay set and every later tap would be ignored.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            };
            findDeviceImage.GestureRecognizers.Add(findDeviceTapGestureRecognizer);
            findDeviceLabel.GestureRecognizers.Add(findDeviceTapGestureRecognizer);

            var quickStartTapGestureRecognizer = new TapGestureRecognizer();
            quickStartTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // Opens quick setup as a popup over the menu rather than pushing it
                            // onto the detail stack, and passes it the shared `connectInfo`.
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
            };
            quickStartLabel.GestureRecognizers.Add(quickStartTapGestureRecognizer);
            quickStartImage.GestureRecognizers.Add(quickStartTapGestureRecognizer);

            var cloudLinkTapGestureRecognizer = new TapGestureRecognizer();
            cloudLinkTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        // `outdated` is never set in this constructor, so the branch depends on
                        // whatever other code has written to the shared `connectInfo`.
                        if (!connectInfo.outdated)
                        {
                            // With the flag unset, the launch screen is pushed with the cached
                            // host address and both trailing flags false.
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new ConnectLaunchScreen(connectInfo, hostIP, false, false));
                            App.MasterDetailPage.IsPresented = false;
                            Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                        }
                        else
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new DalvotraConnect($"http://{hostIP}", hostIP, connectInfo));
                            // Here the menu closes after the push completes, while the find device
                            // handler closes it before navigating.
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
            };
            cloudLinkLabel.GestureRecognizers.Add(cloudLinkTapGestureRecognizer);
            cloudLinkImage.GestureRecognizers.Add(cloudLinkTapGestureRecognizer);

            var testInternetSpeedTapGestureRecognizer = new TapGestureRecognizer();
            testInternetSpeedTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        // The speed test popup only opens with a connection; otherwise a plain
                        // message popup explains why nothing ran.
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
            };
            testInternetSpeedLabel.GestureRecognizers.Add(testInternetSpeedTapGestureRecognizer);
            testInternetSpeedImage.GestureRecognizers.Add(testInternetSpeedTapGestureRecognizer);

            var privacyTapGestureRecognizer = new TapGestureRecognizer();
            privacyTapGestureRecognizer.Tapped += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        if (await CheckConnectivity())
                        {
                            // The policy lookup runs on a worker thread through `Task.Run`, so the
                            // UI thread is not blocked while the service is queried.
                            PolicyURL policy = await Task.Run(() => DependencyService.Get<IOTAUpdate>().GetPolicyURL("privacy-policy", "url"));
                            // A null `error` counts as success; `policy.url` is then handed to
                            // `Uri`, and a malformed or null URL throws into the catch block
                            // below.
                            if (policy.error == null)
                            {
                                Device.OpenUri(new Uri(policy.url));
                            }
                            else
                            {
                                var popUpPage = new PopupPage(true);
                                // A server-side error is reported as a retry message instead of
                                // being logged, because no exception is involved.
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
                        // The lock is released the same way on all three outcomes: opened, server
                        // issue or no connection.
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
            };
            // Unlike the other actions, privacy is bound only to its label, so there is no image
            // to tap for it.
            privacyLabel.GestureRecognizers.Add(privacyTapGestureRecognizer);

            void UpdateCloudLinkIcon()
            {
                // Only the first stored entry is used; any later entries in the list are ignored.
                var menuCloudLinkIcons = DataAccess.GetCloudLinkIconState();
                // An empty list leaves the label and image as they are, so the menu keeps its
                // current text and icon.
                if (menuCloudLinkIcons.Count != 0)
                {
                    cloudLinkLabel.Text = menuCloudLinkIcons[0].CloudLinkText;
                    cloudLinkImage.Source = menuCloudLinkIcons[0].CloudLinkIcon;
                }
            }

            // Only the message type and name are used; the message's contents are never read.
            MessagingCenter.Subscribe<UserTokenMessage>(this, nameof(UserTokenMessage), (message) => {
                // Messages may be sent from a background thread, so the update is moved to the
                // main thread before it touches the controls.
                Device.BeginInvokeOnMainThread(() => {
                    // The update runs once, 200 ms after the message, because the callback returns
                    // false; presumably this gives the stored icon state time to change first.
                    Device.StartTimer(TimeSpan.FromMilliseconds(200), () => {
                        UpdateCloudLinkIcon();
                        return false;
                    });
                });
            });

        }
    }
}
