/*
 * Drives the unit setup flow behind two buttons on the scanner page. OnContinueClicked guesses the
 * unit's address from the phone's own IP, queries the unit and logs in with the saved password. It
 * then rebuilds the page's `content` stack to show a password-failure help view, an out-of-date
 * popup, or the data-plan step. OnBuyDataClicked handles that next step: it opens the purchase
 * page in a browser when online, or lists offline options. Both handlers share the ButtonClicked
 * guard and schedule ChangeIsBusy one second after finishing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;
using Rollbar;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace Dalvotra {
    public partial class CodeScannerPage : ContentPage {
        /// <summary>
        /// ButtonClicked blocks repeat taps while a connection attempt is running; it is set before
        /// the first await, so a second tap during the popup push returns at once.
        /// </summary>
        public async void OnContinueClicked (object sender, EventArgs e) {
            if (ButtonClicked)
                return;

            ButtonClicked = true;
            // This "Connecting" popup stays up until one of the branches below pops it; every
            // branch pops before changing the page.
            PopupPage popupSaving = new PopupPage (false);
            popupSaving.setLabelText ("Connecting to the unit...", true);
            await PopupNavigation.Instance.PushAsync (popupSaving);

            try {
                // The IP lookup runs on the thread pool, and "Invalid" is the sentinel for no
                // usable address.
                string _hostIP = await Task.Run (() => DependencyService.Get<IIPAddressManager> ().GetIPAddress ());
                if (!_hostIP.Equals ("Invalid")) {
                    string[] res = _hostIP.Split ('.');
                    hostIP = res[0] + "." + res[1] + "." + res[2] + "." + "1";

                    if (!(await Task.Run (getInformation)).Equals ("Invalid")) {

                        // This test is the opposite of the one above: the password login runs when
                        // recieveDataInformation returns "Invalid". Any other value falls through
                        // to the connection-error popup.
                        if ((await Task.Run (recieveDataInformation)).Equals ("Invalid")) {
                            // Application.Properties throws on a missing "password" key, which
                            // sends control to the catch block. A value that is not a string
                            // becomes null here.
                            String _password = Application.Current.Properties["password"] as string;
                            ConnectInformation newUnit = await Task.Run (() => {
                                return DependencyService.Get<IConnectInformation> ().GetConnectInformation (hostIP, _password);
                            });
                            // The login result picks one of three views: a wrong-password help
                            // screen, the out-of-date popup, or the success screen.
                            if (newUnit.ValidPassword.Equals ("Invalid")) {
                                try {
                                    // A failed pop is swallowed so the page still gets updated
                                    // even if the popup is already gone.
                                    await PopupNavigation.Instance.PopAsync (true);
                                } catch {

                                }
                                // Replaces the network entry controls with troubleshooting text, a
                                // support contact and a continue button.
                                secondaryLabel.TextColor = Color.FromHex ("#565656");
                                content.Children.Remove (ssidLabel);
                                content.Children.Remove (networkPasswordLabel);
                                content.Children.Remove (myUnitIsNotListed);
                                content.Children.Remove (ContinueButton);
                                secondaryLabel.Text = "";
                                topBlueLabel.Text = "Invalid Password";

                                content.Children.Add (supportText);
                                content.Children.Add (supportPowerOn);
                                content.Children.Add (turnOffMobileData);
                                content.Children.Add (thisHelpedMe);
                                content.Children.Add (ContactSupport);
                                content.Children.Add (SupportNumberValueLabel);
                                content.Children.Add (supportContinue);

                            } else if (newUnit.outdated) {
                                try {
                                    await PopupNavigation.Instance.PopAsync (true);
                                } catch {

                                }
                                PopupPage popup = new PopupPage (true);
                                // outOfDate receives both the unit address and the login result.
                                popup.outOfDate (hostIP, newUnit);
                                await PopupNavigation.Instance.PushAsync (popup);

                            } else {
                                try {
                                    await PopupNavigation.Instance.PopAsync (true);
                                } catch {

                                }
                                // Keeps the login result on the page after the local newUnit is
                                // cleared further down.
                                newConnectInformation = newUnit;
                                // The data plan choice is made only when auth, modem and iccid are
                                // all present. It is false for a DALVOTRA provider whose ICCID
                                // starts with "89", and true for TH2. Any other case leaves
                                // useTogoDataPlan unchanged.
                                if (newConnectInformation.auth != null && newConnectInformation.auth.modem != null && newConnectInformation.auth.modem.iccid != null) {
                                    if (newConnectInformation.auth.modem.provider.Equals ("DALVOTRA")) {
                                        if (newConnectInformation.auth.modem.iccid.StartsWith ("89")) {
                                            useTogoDataPlan = false;
                                        }
                                    } else if (newConnectInformation.auth.modem.provider.Equals ("TH2")) {
                                        useTogoDataPlan = true;
                                    }
                                }
                                secondaryLabel.TextColor = Color.FromHex ("#565656");
                                content.Children.Remove (ssidLabel);
                                content.Children.Remove (myUnitIsNotListed);
                                content.Children.Remove (networkPasswordLabel);
                                content.Children.Remove (ContinueButton);
                                topBlueLabel.Text = "Success!";
                                // The `_password` of a LoginInformation built from hostIP is
                                // stored under the "ConnectIP" property key.
                                LoginInformation loginStuff = new LoginInformation (hostIP);
                                Application.Current.Properties["ConnectIP"] = loginStuff._password;
                                supportText.FontSize = App.fontSize;
                                // Both unit types end with the datagrid added. Only the TH2Unit
                                // path sets unitSetupSuccessful, adds supportText and renames the
                                // header.
                                if (TH2Unit) {
                                    secondaryLabel.Text = "Your Runs with Togo device has been registered and is now ready for use.";
                                    supportText.Text = "Visit the AT&T portal to purchase data using a Togo Roadlink 4G LTE Plan";
                                    content.Children.Add (supportText);
                                    unitSetupSuccessful = true;
                                    topBlueLabel.Text = "Roadlink 4G LTE Data";
                                } else {
                                    secondaryLabel.Text = "You have successfully logged into the ConnecT unit. You can now setup the data plan. You will need to have an internet connection to do so.";
                                }

                                content.Children.Add (datagrid);
                            }
                            // Only the local reference is cleared; newConnectInformation still
                            // holds the same object on the success path.
                            newUnit = null;
                        } else {
                            try {
                                await PopupNavigation.Instance.PopAsync (true);
                            } catch {

                            }
                            // This connection-error popup is the same one used in the two outer
                            // failure branches. Each of them also turns secondaryLabel red.
                            PopupPage popup = new PopupPage (true);
                            popup.setLabelText ("There was an issue connecting to the unit. Please turn off mobile data and try again.", true);
                            await PopupNavigation.Instance.PushAsync (popup);

                            secondaryLabel.TextColor = Color.Red;
                        }
                    } else {
                        try {
                            await PopupNavigation.Instance.PopAsync (true);
                        } catch {

                        }
                        PopupPage popup = new PopupPage (true);
                        popup.setLabelText ("There was an issue connecting to the unit. Please turn off mobile data and try again.", true);
                        await PopupNavigation.Instance.PushAsync (popup);

                        secondaryLabel.TextColor = Color.Red;
                    }
                } else {
                    try {
                        await PopupNavigation.Instance.PopAsync (true);
                    } catch {

                    }
                    PopupPage popup = new PopupPage (true);
                    popup.setLabelText ("There was an issue connecting to the unit. Please turn off mobile data and try again.", true);
                    await PopupNavigation.Instance.PushAsync (popup);

                    secondaryLabel.TextColor = Color.Red;
                }
                // Reached on every path that completes the try block. The catch schedules the same
                // one-second ChangeIsBusy timer, so both normal and failed runs end the same way.
                Device.StartTimer (TimeSpan.FromSeconds (1), ChangeIsBusy);

            } catch (Exception ex) {
                // Every exception is reported at Info level. The user sees an error popup only
                // when App.displayErrorMSG is set.
                Rollbar.RollbarLocator.RollbarInstance.Log (ErrorLevel.Info, ex);
                if (App.displayErrorMSG) {
                    Console.WriteLine (ex.ToString ());
                    PopupPage popup = new PopupPage (true);
                    popup.SetLabels ("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync (popup);
                }
                Device.StartTimer (TimeSpan.FromSeconds (1), ChangeIsBusy);
            }
        }

        /// <summary>
        /// Uses the same ButtonClicked guard as OnContinueClicked, so the two buttons cannot run at
        /// the same time.
        /// </summary>
        public async void OnBuyDataClicked (object sender, EventArgs e) {
            if (ButtonClicked)
                return;

            ButtonClicked = true;

            try {
                // The purchase page needs the internet, so the browser is opened only when
                // checkInternetConnection reports a connection.
                if (await checkInternetConnection ()) {
                    // The unit's iccid and imei fields are passed as query parameters to the
                    // external purchase page, which opens outside the app.
                    Device.OpenUri (new Uri ("https://buyasession.att.com/sbd/unauth/InitiateSBD.action?ICCID=" + iccid + "&IMEI=" + imei + "&version=1.1"));
                    // The three-second wait happens after the browser is launched, so the finished
                    // screen below is swapped in behind it.
                    await Task.Delay (TimeSpan.FromSeconds (3));

                    content.Children.Remove (supportText);
                    content.Children.Remove (datagrid);
                    topBlueLabel.Text = "Success!";
                    if (TH2Unit) {
                        secondaryLabel.Text = "You have finished setting up the Runs with Togo unit!";
                    } else {
                        secondaryLabel.Text = "You have finished setting up the ConnecT unit!";
                    }
                    // ContinueButton1 replaces the datagrid and supportText as the way forward
                    // once the purchase page has been opened.
                    content.Children.Add (ContinueButton1);
                } else {
                    // When offline, the datagrid is swapped for optionsStack and datagrid1, and
                    // supportText is turned into a left-aligned heading.
                    content.Children.Remove (datagrid);
                    secondaryLabel.Text = "No active internet connection detected. There must be an internet connection to buy data.";
                    supportText.FontSize = App.fontSize;
                    supportText.Text = "Options to Buy Data:";
                    supportText.HorizontalOptions = LayoutOptions.Start;
                    content.Children.Add (optionsStack);
                    content.Children.Add (datagrid1);
                }
                Device.StartTimer (TimeSpan.FromSeconds (1), ChangeIsBusy);

            } catch (Exception ex) {
                // Mirrors the error handling in OnContinueClicked: the exception is logged, the
                // popup appears only when App.displayErrorMSG is set, and ChangeIsBusy is still
                // scheduled.
                Rollbar.RollbarLocator.RollbarInstance.Log (ErrorLevel.Info, ex);
                if (App.displayErrorMSG) {
                    Console.WriteLine (ex.ToString ());
                    PopupPage popup = new PopupPage (true);
                    popup.SetLabels ("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync (popup);
                }
                Device.StartTimer (TimeSpan.FromSeconds (1), ChangeIsBusy);
            }
        }
    }
}
