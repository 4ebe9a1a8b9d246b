/*
 * Code-behind handlers for the camera-permission check and the later setup screens (data plan,
 * help, support) of the scanner page, all of which rebuild the page by adding and removing views
 * in the shared `content` layout. Every button handler guards itself with the shared
 * `ButtonClicked` flag and then schedules `ResetButtonClicked` one second later, so repeated taps
 * inside that window do nothing. The handlers are `async void`, so each catches its own
 * exceptions: it logs them to Rollbar and shows an error popup only when `App.displayErrorMSG` is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.SimpleAudioPlayer;
using Rollbar;
using Rollbar.DTOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace Dalvotra {
    public partial class CodeScannerPage : ContentPage {

        /// <summary>
        /// Adds the scanner view to the page only once camera permission is granted, either because
        /// it already was or because the user grants it when asked.
        /// </summary>
        private async void CheckForPermission() {
            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted) {
                    // Asks for permission only when the current status is not Granted. If the
                    // returned dictionary has no Camera entry, `status` keeps its earlier
                    // non-granted value and the scanner is not shown.
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Camera))
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted) {
                    content.Children.Add(scanStack);
                }
            }
            catch (Exception ex)
            {
                // Logged at Info level rather than Error; the popup below is optional, but this
                // log always happens.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
            
        }

        /// <summary>
        /// Switches the page to the success view without buying a plan: it removes the plan options
        /// and shows a completion message for the unit type chosen by `TH2Unit`.
        /// </summary>
        private async void OnSkipDataPlanClicked() {
            try
            {
                // Taps ignored while `ButtonClicked` is true; the flag is cleared by the timer
                // scheduled below, about one second after a handled tap.
                if (!ButtonClicked) {
                    ButtonClicked = true;
                    // Removing a view that is not currently a child just returns false, so this is
                    // harmless if the layout was already changed.
                    content.Children.Remove(supportText);
                    content.Children.Remove(optionsStack);
                    content.Children.Remove(datagrid1);
                    topBlueLabel.Text = "Success!";
                    if (TH2Unit) {
                        secondaryLabel.Text = "You have finished setting up the Runs with Togo unit!";
                    } else {
                        secondaryLabel.Text = "You have finished setting up the ConnecT unit!";
                    }
                    content.Children.Add(ContinueButton1);
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
                // Scheduled here too so an exception does not leave the buttons locked for good.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        /// <summary>
        /// Opens a purchase page in the browser and then shows the same success view as skipping.
        /// With no internet connection it shows a popup instead and leaves the page unchanged.
        /// </summary>
        private async void OnPurchaseDataPlanClicked() {
            try
            {
                if (!ButtonClicked) {
                    ButtonClicked = true;
                    if (await CheckInternetConnection()) {
                        if (useTogoDataPlan) {
                            // `useTogoDataPlan` selects the purchase page. This one takes the
                            // `iccid` and `imei` fields, while the other takes the ICCID from
                            // `newConnectInformation`.
                            Device.OpenUri(new Uri("https://buyasession.att.com/sbd/unauth/InitiateSBD.action?ICCID=" + iccid + "&IMEI=" + imei + "&version=1.1"));
                        } else {
                            Device.OpenUri(new Uri("https://shop.example/Merchant5/merchant.mvc?Screen=dalvotra-connect&iccid=" + newConnectInformation.auth.modem.iccid));
                        }
                        // Waits three seconds after handing off to the browser before switching
                        // this page to the success view.
                        await Task.Delay(TimeSpan.FromSeconds(3));
                        content.Children.Remove(supportText);
                        content.Children.Remove(optionsStack);
                        content.Children.Remove(datagrid1);
                        topBlueLabel.Text = "Success!";
                        if (TH2Unit) {
                            secondaryLabel.Text = "You have finished setting up the Runs with Togo unit!";
                        } else {
                            secondaryLabel.Text = "You have finished setting up the ConnecT unit!";
                        }
                        content.Children.Add(ContinueButton1);
                    } else {
                        PopupPage popup = new PopupPage(true);
                        popup.setLabelText("No active internet connection detected.", false);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    }
                    // Runs whether or not a connection was found, so the flag is always released
                    // after a normal pass.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        /// <summary>
        /// Sends a support request when online and then shows the incomplete-setup view. When
        /// offline, it shows a popup telling the user to disconnect from the unit and try again.
        /// </summary>
        private async void OnContactSupportClicked() {
            try
            {
                if (!ButtonClicked) {
                    ButtonClicked = true;
                    if (await CheckInternetConnection()) {
                        // `SendSupportRequest` runs on a thread-pool thread through `Task.Run`, so
                        // the UI thread is not blocked while the request is sent.
                        string result = await Task.Run(() => SendSupportRequest());
                        if (result.Equals("success")) {
                            ShowIncompleteSetup();
                        } else {
                            ShowIncompleteSetup();
                        }
                    } else {
                        PopupPage popup = new PopupPage(true);
                        if (TH2Unit) {
                            popup.setLabelText("No internet connection. Disconnect your device from the Runs with Togo unit and try again.", false);
                        } else {
                            popup.setLabelText("No internet connection. Disconnect your device from the ConnecT unit and try again.", false);
                        }
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        /// <summary>
        /// Replaces the help content with the incomplete-setup view: it sets the labels, removes
        /// every help view, then adds back the contact details and a continue button.
        /// </summary>
        private void ShowIncompleteSetup() {
            topBlueLabel.Text = "Incomplete Setup";
            secondaryLabel.Text = "Cannot complete the setup of this device at this time";
            secondaryLabel.TextColor = Color.FromHex("#565656");
            // Removing all seven help views first means the three adds below can never duplicate a
            // child, whichever subset was on screen.
            content.Children.Remove(supportText);
            content.Children.Remove(supportPowerOn);
            content.Children.Remove(turnOffMobileData);
            content.Children.Remove(thisHelpedMe);
            content.Children.Remove(ContactSupport);
            content.Children.Remove(SupportNumberValueLabel);
            content.Children.Remove(supportContinue);
            // `ContactSupport` and `SupportNumberValueLabel` were removed just above. Adding them
            // again puts them at the end of the layout, in this order, followed by
            // `ContinueButton1`.
            content.Children.Add(ContactSupport);
            content.Children.Add(SupportNumberValueLabel);
            content.Children.Add(ContinueButton1);
        }

        /// <summary>
        /// Swaps the network-entry view (SSID, password, "not listed" option and continue button)
        /// for the help view with its troubleshooting steps and support options.
        /// </summary>
        private async void OnNeedHelpClicked() {
            try
            {
                if (!ButtonClicked) {
                    ButtonClicked = true;
                    // The secondary label is cleared rather than removed, so it keeps its place in
                    // the layout for later handlers that set its text again.
                    secondaryLabel.Text = "";
                    content.Children.Remove(ssidLabel);
                    content.Children.Remove(networkPasswordLabel);
                    content.Children.Remove(myUnitIsNotListed);
                    content.Children.Remove(ContinueButton);
                    topBlueLabel.Text = "Help with Device Setup";
                    content.Children.Add(supportText);
                    content.Children.Add(supportPowerOn);
                    content.Children.Add(turnOffMobileData);
                    content.Children.Add(thisHelpedMe);
                    content.Children.Add(ContactSupport);
                    content.Children.Add(SupportNumberValueLabel);
                    content.Children.Add(supportContinue);
                    // Inside the guarded block, so taps ignored by the `ButtonClicked` check do
                    // not schedule extra resets.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }
    }
}
