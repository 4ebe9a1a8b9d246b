/*
 * Decides whether a scanned unit is already registered with the Dalvotra server, then shows its
 * WiFi network name and password or reports why it could not. The serial number in
 * bit.registerProductClass is matched against the full registration list. On a match, QR code
 * details are fetched for that registration. With no match, bit.getDalvotraAPIInformation is asked
 * to create one and its first QR code entry is used. The registration ID, IMEI, ICCID, model
 * number and admin password are copied onto bit, which also holds the content layout and
 * navigation. Success and exception both start a one-second timer that calls
 * bit.connectingtobluetooth.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.Clipboard;
using Plugin.Connectivity;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Plugin.SimpleAudioPlayer;
using Plugin.SecureStorage;

using ZXing;
using ZXing.Common;
using ZXing.Net.Mobile.Forms;
using Rollbar;
using Newtonsoft.Json;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {
        /// <summary>
        /// Each awaited popup push and pop runs on the calling context, and the server calls run on
        /// the thread pool, so the page stays responsive while the progress popup shows.
        /// </summary>
        private async Task getProductInformation()
        {
            try
            {
                // ButtonClicked gates the whole flow and is set before any await, so a second tap
                // during the first run does nothing; nothing in this method clears it again.
                if (!bit.ButtonClicked)
                {
                    var info = new RegisteredInformation();

                    bit.ButtonClicked = true;
                    bool registeredAlerdy = false;
                    PopupPage pagea = new PopupPage(false);
                    pagea.setLabelText("Getting Registered Products...", true);
                    await PopupNavigation.Instance.PushAsync(pagea, true);


                    // The lookup runs through Task.Run on the platform implementation from
                    // DependencyService. The query asks for paginated=false so every registration
                    // arrives in one response to search.
                    DalvotraWebServer wbs = await Task.Run(() =>
                    {
                        return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.devicecloud.example/v2/products/registrations?paginated=false");
                    });
                    // A null or empty list leaves registeredAlerdy false, which sends control down
                    // the register-new-unit branch.
                    if (wbs.registrations != null && wbs.registrations.Length != 0)
                    {
                        // The loop has no break, so if several registrations share the serial, the
                        // last one in the list is the one kept in info.
                        foreach (var cg in wbs.registrations)
                        {
                            // The match ignores case, so a scanned "ab12" finds a stored "AB12".
                            if (cg.serial_number.Equals(bit.registerProductClass.serial_number, StringComparison.OrdinalIgnoreCase))
                            {
                                registeredAlerdy = true;
                                info = cg;
                            }
                        }
                    }

                    if (registeredAlerdy)
                    {
                        // getQRCodeInformation runs off the UI thread with the registration ID
                        // found above and the scanned product.
                        QRCodes qrworked = await Task.Run(() => getQRCodeInformation(info.id, bit.registerProductClass));
                        // Each PopAsync is wrapped in an empty catch so a popup that is already
                        // gone does not abort the rest of the flow.
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }

                        // Labels and buttons are added only when both content and admin_password
                        // came back. Otherwise the page is left unchanged and control goes
                        // straight to the Bluetooth timer.
                        if (qrworked.content != null)
                        {
                            if (qrworked.content.admin_password != null)
                            {
                                topBlueLabel.Text = "Device Information";
                                // TH2Unit only changes which network name the instruction text
                                // mentions; the rest of the display is the same.
                                if (bit.TH2Unit)
                                {
                                    secondaryLabel.Text = "Connect your phone or tablet WiFi to the Runs with Togo network with the following information";
                                }
                                else
                                {
                                    secondaryLabel.Text = "Connect your phone or tablet WiFi to the ConnecT network with the following information";
                                }
                                bit.registrationID = info.id;

                                // The registration ID is kept under the key "ID" in the plugin's
                                // secure storage, so it outlives this page.
                                CrossSecureStorage.Current.SetValue("ID", bit.registrationID);

                                bit.imei = qrworked.content.imei;
                                bit.iccid = qrworked.content.iccid;
                                bit.modeltype = info.product.model_number;

                                ssidLabel.Text = "Network Name: " + qrworked.content.ssid;
                                networkPasswordLabel.Text = "Network Password: " + qrworked.content.network_password;

                                // The raw admin password goes through LoginInformation. Its
                                // _password value is what is stored on bit and in the app-wide
                                // Properties dictionary under "password".
                                var login = new LoginInformation(qrworked.content.admin_password);
                                bit.adminPassword = login._password;
                                Application.Current.Properties["password"] = login._password;
                                // Children are appended in this order, so the page shows network
                                // name, network password, the unit-not-listed control, then
                                // Continue.
                                bit.content.Children.Add(ssidLabel);
                                bit.content.Children.Add(networkPasswordLabel);


                                bit.content.Children.Add(myUnitIsNotListed);

                                bit.content.Children.Add(ContinueButton);
                            }

                        }
                        qrworked = null;

                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                        // The first popup is removed before this one is pushed, so only one
                        // progress popup is on the stack at a time.
                        PopupPage page = new PopupPage(false);
                        page.setLabelText("Getting information for unit...", true);

                        await PopupNavigation.Instance.PushAsync(page, true);
                        // The unit is not yet registered, so bit.getDalvotraAPIInformation is
                        // asked to register it. A non-empty comment means the server answered.
                        // Only the exact, case-sensitive "created" counts as success.
                        var qrworked = await Task.Run(bit.getDalvotraAPIInformation);
                        if (qrworked.comment != null && qrworked.comment.Length > 0)
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }
                            if (qrworked.comment.Equals("created"))
                            {
                                // Only this newly-created branch sets the secondary label's
                                // colour; the already-registered branch keeps the existing colour.
                                secondaryLabel.TextColor = Color.FromHex("#565656");

                                topBlueLabel.Text = "Device Information";
                                if (bit.TH2Unit)
                                {
                                    secondaryLabel.Text = "Connect your phone or tablet WiFi to the Runs with Togo network with the following information";
                                }
                                else
                                {
                                    secondaryLabel.Text = "Connect your phone or tablet WiFi to the ConnecT network with the following information";
                                }
                                bit.registrationID = qrworked.id;
                                CrossSecureStorage.Current.SetValue("ID", bit.registrationID);

                                // For a new registration, IMEI, ICCID, network name, network
                                // password and admin password are all read from the first entry of
                                // qrCodes.
                                bit.imei = qrworked.qrCodes[0].content.imei;
                                bit.iccid = qrworked.qrCodes[0].content.iccid;
                                bit.modeltype = qrworked.product.model_number;

                                ssidLabel.Text = "Network Name: " + qrworked.qrCodes[0].content.ssid;
                                networkPasswordLabel.Text = "Network Password: " + qrworked.qrCodes[0].content.network_password;

                                var login = new LoginInformation(qrworked.qrCodes[0].content.admin_password);
                                bit.adminPassword = login._password;
                                Application.Current.Properties["password"] = login._password;
                                bit.content.Children.Add(ssidLabel);
                                bit.content.Children.Add(networkPasswordLabel);

                                bit.content.Children.Add(myUnitIsNotListed);

                                bit.content.Children.Add(ContinueButton);
                            }
                            else
                            {
                                // Error text is chosen in order of preference: the first
                                // serial_number error, else the server's message, else a generic
                                // connection message when message is null.
                                if (qrworked.message != null)
                                {
                                    PopupPage page8 = new PopupPage(true);
                                    if (qrworked.errors != null)
                                    {
                                        if (qrworked.errors.serial_number != null && qrworked.errors.serial_number[0] != null)
                                        {
                                            page8.setLabelText(qrworked.errors.serial_number[0], false);
                                        }
                                        else { page8.setLabelText(qrworked.message, false); }

                                    }
                                    else
                                    {
                                        page8.setLabelText(qrworked.message, false);

                                    }
                                    await PopupNavigation.Instance.PushAsync(page8, true);
                                }
                                else
                                {
                                    PopupPage page8 = new PopupPage(true);
                                    page8.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                    await PopupNavigation.Instance.PushAsync(page8, true);
                                }

                                //scan again
                                ConnectInformation co1 = new ConnectInformation();
                                App.displayBLECodeScanError = false;
                                // The new AddDevicePage is inserted beneath the current page, then
                                // the current page is popped. The user lands on the scan page and
                                // Back does not return here.
                                bit.Navigation.InsertPageBefore(new AddDevicePage(false, co1), bit);
                                await bit.Navigation.PopAsync();
                            }
                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }
                            if (qrworked.message != null)
                            {
                                PopupPage page8 = new PopupPage(true);
                                if (qrworked.errors != null)
                                {
                                    if (qrworked.errors.serial_number != null && qrworked.errors.serial_number[0] != null)
                                    {
                                        page8.setLabelText(qrworked.errors.serial_number[0], false);
                                    }
                                    else { page8.setLabelText(qrworked.message, false); }

                                }
                                else
                                {
                                    page8.setLabelText(qrworked.message, false);
                                }
                                await PopupNavigation.Instance.PushAsync(page8, true);
                            }
                            else
                            {
                                PopupPage page8 = new PopupPage(true);
                                page8.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                await PopupNavigation.Instance.PushAsync(page8, true);
                            }

                            //scan again
                            ConnectInformation co1 = new ConnectInformation();
                            App.displayBLECodeScanError = false;
                            bit.Navigation.InsertPageBefore(new AddDevicePage(false, co1), bit);
                            await bit.Navigation.PopAsync();
                        }

                        qrworked = null;

                    }
                    // Device.StartTimer repeats the callback every second for as long as
                    // connectingtobluetooth returns true. The timer starts on every path through
                    // the branches above, including the error ones.
                    Device.StartTimer(TimeSpan.FromSeconds(1), bit.connectingtobluetooth);

                }
            }
            catch (Exception ex)
            {
                // Exceptions are sent to Rollbar at Info level, then any popup still showing is
                // dismissed.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, ex);
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }
                // App.displayErrorMSG controls both the console dump and the error popup; with it
                // off, the failure is only logged.
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage page82 = new PopupPage(true);
                    page82.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(page82, true);
                }
                // The Bluetooth timer still starts after an exception, so the next step runs
                // whether or not the lookup worked.
                Device.StartTimer(TimeSpan.FromSeconds(1), bit.connectingtobluetooth);

            }
        }
    }
}
