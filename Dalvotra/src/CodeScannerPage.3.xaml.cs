/*
 * Finishes adding a unit after a code scan or a manual choice. ContinueButton_ClickedAsync works
 * out an image type from the unit's product and model strings, saves the unit to the local
 * DalvotraProduct table and to secure storage, then puts GridPage in this page's place. The
 * Bluetooth callbacks open a registration page for a found device or show a connection error,
 * gated by BLECallbackCalled and the static BLECodeScanned flag. Several tap handlers share the
 * ButtonClicked guard and schedule ResetTapBool on a one-second timer. An OAuth2 login flow stores
 * the returned access token in Settings, and most handlers report exceptions to Rollbar and show
 * an error popup when App.displayErrorMSG is set.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalvotra.Models;
using Dalvotra.Models.Algorithm;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Connectivity;
using Dalvotra.Models.HttpClass;
using Dalvotra.Models.Models.Network;
using Dalvotra.Models.Network;
using Dalvotra.Views;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {
        /// <summary>
        /// All work runs inside one try, so a failure at any step, database or navigation included,
        /// ends in the Rollbar report and optional error popup below.
        /// </summary>
        async void ContinueButton_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            try
            {
                // ButtonClicked is set before any await, so a second tap while the save and
                // navigation run is ignored; only the catch path schedules ResetTapBool here,
                // since the success paths leave this page.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Three outcomes: a TH2 unit that set up is saved to the database and secure
                    // storage before navigating; any other unit that set up stores only
                    // ModelValue; a failed setup goes back to AddDevicePage.
                    if (TH2Unit && unitSetupSuccessful)
                    {
                        // type stays empty when model is null or no test below matches, and that
                        // empty string is then saved as ModelImageFileName.
                        string type = "";
                        if (newConnectInformation.model != null)
                        {
                            // Product codes are checked before model text, so a product containing
                            // "WF2-TH2" gives ConnecT20 and one starting with "GW" gives Gateway
                            // whatever the model says; otherwise the same model chain as the
                            // product-less branch decides.
                            if (newConnectInformation.product != null)
                            {
                                if (newConnectInformation.product.Contains("WF2-TH2"))
                                {
                                    type = "ConnecT20";
                                }
                                else if (newConnectInformation.product.StartsWith("GW"))
                                {
                                    type = "Gateway";
                                }
                                else if (newConnectInformation.model.Equals("Dalvotra Connect 2.0") || (newConnectInformation.model.Contains("ConnecT") && newConnectInformation.model.Contains("2")))
                                {
                                    type = "ConnecT20";
                                }
                                else if (newConnectInformation.model.Equals("Dalvotra ConnecT 4G") || (newConnectInformation.model.Contains("ConnecT") && newConnectInformation.model.Contains("4G")) || newConnectInformation.model.Contains("Marine"))
                                {
                                    type = "ConnecT4G1";
                                }
                                else if (newConnectInformation.model.Equals("Dalvotra ConnecT WF1") || (newConnectInformation.model.Contains("ConnecT")))
                                {
                                    type = "ConnecTWF1";
                                }
                            }
                            else if (newConnectInformation.model.Equals("Dalvotra Connect 2.0") || (newConnectInformation.model.Contains("ConnecT") && newConnectInformation.model.Contains("2")))
                            {
                                type = "ConnecT20";
                            }
                            else if (newConnectInformation.model.Equals("Dalvotra ConnecT 4G") || (newConnectInformation.model.Contains("ConnecT") && newConnectInformation.model.Contains("4G")) || newConnectInformation.model.Contains("Marine"))
                            {
                                type = "ConnecT4G1";
                            }
                            else if (newConnectInformation.model.Equals("Dalvotra ConnecT WF1") || (newConnectInformation.model.Contains("ConnecT")))
                            {
                                type = "ConnecTWF1";
                            }
                        }

                        // If a stored row has the same serial number, its Id and nickname are kept
                        // so the save replaces that row instead of adding a second one; with no
                        // match savePasswordId stays 0 and is not used.
                        int savePasswordId = 0;
                        bool changeNickname = true;
                        string currentNickname = "";

                        // Reads every stored product without stopping early, so if several rows
                        // share the serial the last one read wins. A null board or serial_no
                        // throws here and lands in the catch below.
                        foreach (DalvotraProduct p in App.connection.Table<DalvotraProduct>())
                        {
                            if (newConnectInformation.board.serial_no.Equals(p.SerialNumber))
                            {
                                savePasswordId = p.Id;
                                currentNickname = p.nickname;
                                changeNickname = false;
                            }
                        }

                        // changeNickname still true means no row matched, so a new row is inserted
                        // with no nickname and no explicit Id.
                        if (changeNickname)
                        {
                            var wp = new DalvotraProduct()
                            {
                                AdminPassword = adminPassword,
                                SerialNumber = newConnectInformation.board.serial_no,
                                ModelImageFileName = type,
                            };

                            App.connection.Insert(wp);
                        }
                        else
                        {
                            var wp = new DalvotraProduct()
                            {
                                AdminPassword = adminPassword,
                                SerialNumber = newConnectInformation.board.serial_no,
                                Id = savePasswordId,
                                ModelImageFileName = type,
                                nickname = currentNickname
                            };

                            // InsertOrReplace keyed on the kept Id overwrites the existing row,
                            // refreshing the admin password and image type while carrying the
                            // nickname over.
                            App.connection.InsertOrReplace(wp);
                        }

                        CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                        CrossSecureStorage.Current.SetValue("Variant", "TH2");
                        CrossSecureStorage.Current.SetValue("ModelValue", modeltype);

                        App.displayBLECodeScanError = false;

                        // Inserting GridPage under this page and then popping leaves GridPage on
                        // the stack in this page's place, so Back does not return to the scanner.
                        // The menu is rebuilt from the same connection info and host IP.
                        Navigation.InsertPageBefore(new GridPage(newConnectInformation, hostIP, false), this);
                        App.MasterDetailPage.Master = new Menu(newConnectInformation, hostIP);
                        await Navigation.PopAsync();
                    }
                    else if (unitSetupSuccessful)
                    {
                        CrossSecureStorage.Current.SetValue("ModelValue", modeltype);
                        App.displayBLECodeScanError = false;

                        Navigation.InsertPageBefore(new GridPage(newConnectInformation, hostIP, false), this);
                        App.MasterDetailPage.Master = new Menu(newConnectInformation, hostIP);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        //Returns us to the AddDevicePage if the password changes were unsuccessful
                        ConnectInformation c = new ConnectInformation();
                        App.displayBLECodeScanError = false;
                        // A fresh, empty ConnectInformation is passed, so AddDevicePage starts
                        // without the failed unit's details.
                        Navigation.InsertPageBefore(new AddDevicePage(false, c), this);
                        await Navigation.PopAsync();
                    }

                }
            }
            catch (Exception ex)
            {
                // Logs the exception object at Error level. The popup appears only when
                // App.displayErrorMSG is set, and ResetTapBool is scheduled after one second
                // either way.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        /// <summary>
        /// Public view references. ThisHelpedMe_Tapped swaps supportText out of the content layout
        /// and ContinueButton1 in, and SupportNumberValueLabel is recoloured when tapped.
        /// </summary>
        public Label SupportNumberValueLabel;
        public Label supportText;
        public StackLayout optionsStack;
        public Grid datagrid1;
        public Label topBlueLabel;
        public Label secondaryLabel;
        public Button ContinueButton1;
        public Label supportPowerOn;
        public Label turnOffMobileData;
        public Label thisHelpedMe;
        public Label ContactSupport;
        public Button supportContinue;
        public Label ssidLabel;
        public Label networkPasswordLabel;
        public Label myUnitIsNotListed;
        public Button ContinueButton;
        public Label permissionsLabel;

        /// <summary>
        /// Opens the phone dialler with the support number through a tel: URI and recolours the
        /// label, guarded by ButtonClicked, with ResetTapBool scheduled a second later.
        /// </summary>
        void SupportNumberValueLabel_Tapped()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                SupportNumberValueLabel.TextColor = Color.Purple;
                Device.OpenUri(new Uri("tel:18005550100"));
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        /// <summary>
        /// Returning false means that, when used as a Device.StartTimer callback, it fires once and
        /// the timer stops; DelayedSetupAsync is started without being awaited.
        /// </summary>
        bool DelayedSetupTimer()
        {
            DelayedSetupAsync();
            return false;
        }

        /// <summary>
        /// Turns the troubleshooting view into a success screen: it removes the support text and
        /// grid from content, sets the heading, picks the message by TH2Unit, and adds
        /// ContinueButton1.
        /// </summary>
        void ThisHelpedMe_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    // Removing a view that is not a child does not throw; the call just returns
                    // false.
                    content.Children.Remove(supportText);
                    content.Children.Remove(datagrid);
                    topBlueLabel.Text = "Success!";
                    if (TH2Unit)
                    {
                        secondaryLabel.Text = "You have finished setting up the Runs with Togo unit!";
                    }
                    else
                    {
                        secondaryLabel.Text = "You have finished setting up the ConnecT unit!";
                    }
                    content.Children.Add(ContinueButton1);
                    Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    // Not awaited because this handler is synchronous, so the popup push goes on
                    // after the catch returns.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        //Bluetooth

        Grid datagrid;

        /// <summary>
        /// Starts as an empty instance. ContinueButton_ClickedAsync reads its model, product and
        /// board, and ContinueWOScanningButton_ClickedAsync replaces it before passing it on.
        /// </summary>
        ConnectInformation newConnectInformation = new ConnectInformation();
        StackLayout scanStack;
        Grid scannergrid;
        Image barcodeImage;
        Label scanLabel;
        Label manualLabel;
        Button ContinueWOScanningButton;

        /// <summary>
        /// Once set, both Bluetooth setup methods skip their body, so only the first callback acts
        /// until the flag is cleared.
        /// </summary>
        public bool BLECallbackCalled = false;
        /// <summary>
        /// Static, so it is shared by every CodeScannerPage. Together with
        /// App.displayBLECodeScanError it decides whether a failed connection shows an error, and a
        /// successful connection clears both.
        /// </summary>
        public static bool BLECodeScanned = false;

        /// <summary>
        /// Callback after a Bluetooth lookup: with a device it opens TravRegistration for that
        /// device's MAC address; with null it may show a connection error.
        /// </summary>
        public async void setupBluetoothFromManualWithMac(IDalvotraDevice device)
        {
            try
            {
                //Prior to making a new connection, see if any existing PopupPages exist and remove it
                //if it exists
                try
                {
                    // Any exception from PopAsync, such as when no popup is open, is swallowed by
                    // the empty catch, so this step never stops the setup.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                catch
                {

                }

                // if we are physically scanning the code, we need to handle the setup the bluetooth connection
                if (!BLECallbackCalled)
                {
                    BLECallbackCalled = true;
                    if (device != null)
                    {
                        // Uses App.MasterDetailPage.Detail.Navigation rather than this page's
                        // Navigation, so the registration page goes onto the app's detail stack.
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new TravRegistration(device.MacAddress.ToString()));
                        App.displayBLECodeScanError = false;
                        BLECodeScanned = false;
                    }
                    else
                    {
                        // The error appears only when a code was actually scanned and errors are
                        // enabled; if either flag is false, the failure shows nothing and only the
                        // timer below runs.
                        if (App.displayBLECodeScanError && BLECodeScanned)
                        {
                            PopupPage bluetoothError = new PopupPage(true);
                            bluetoothError.setLabelText("The device that was scanned could not be connected to. Please make sure the device is powered on and try again.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(bluetoothError);
                        }

                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs ex.ToString() at Critical level, unlike ContinueButton_ClickedAsync, which
                // logs the exception object at Error level.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }

                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }

        }

        /// <summary>
        /// Same flow as setupBluetoothFromManualWithMac, but a found device opens
        /// BluetoothRegistration with its MAC address, the fixed model string "TH-3000" and false.
        /// </summary>
        public async void setupBluetoothFromManual(IDalvotraDevice device)
        {
            try
            {
                //Prior to making a new connection, see if any existing PopupPages exist and remove it
                //if it exists
                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                catch
                {

                }

                // if we are physically scanning the code, we need to handle the setup the bluetooth connection
                if (!BLECallbackCalled)
                {
                    BLECallbackCalled = true;
                    if (device != null)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new BluetoothRegistration(device.MacAddress.ToString(), "TH-3000", false));
                        App.displayBLECodeScanError = false;
                        BLECodeScanned = false;
                    }
                    else
                    {
                        if (App.displayBLECodeScanError && BLECodeScanned)
                        {
                            PopupPage bluetoothError = new PopupPage(true);
                            bluetoothError.setLabelText("The device that was scanned could not be connected to. Please make sure the device is powered on and try again.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(bluetoothError);
                        }

                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
                    }
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }

                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }

        }

        /// <summary>
        /// Raises and immediately catches an exception, so each click goes straight to the catch: a
        /// Critical Rollbar entry carrying "Scan again", the error popup when enabled, and
        /// ResetTapBool after a second.
        /// </summary>
        public void ScanAgainButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                throw new Exception("Scan again");
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }
        void ScannerView_Released(System.Object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Leaves the scan behind: it resets the connection info and puts AddDevicePage in this
        /// page's place with the same insert-then-pop step used in ContinueButton_ClickedAsync.
        /// </summary>
        async void ContinueWOScanningButton_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                newConnectInformation = new ConnectInformation();
                App.displayBLECodeScanError = false;
                Navigation.InsertPageBefore(new AddDevicePage(false, newConnectInformation), this);
                await Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Behaves like ScanAgainButton_Clicked, with "Manual Entry" as the logged message.
        /// </summary>
        void ManualButton_Clicked(object sender, EventArgs e)
        {
            try
            {

                throw new Exception("Manual Entry");
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }

        }
        /// <summary>
        /// Setting IsAnalyzing to false first stops the scanner from reporting the same code again
        /// while this result is handled.
        /// </summary>
        void ScannerView_OnScanResult(ZXing.Result result)
        {
            try
            {
                scannerView.IsAnalyzing = false;
                string connectionType = "none selected";

                // The lambda runs later on the main thread, where App.ddns is cleared, so an
                // exception inside it is not caught by this try; the try only covers queuing it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    App.ddns = "";
                });
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
            }

        }


        //Active Directory Login Code 
        public async void loginAsync()
        {
            // Each call creates a new authenticator and replaces
            // AuthenticationState.Authenticator. The handlers are attached before Login so no
            // completion or error is missed, and the result comes back later through
            // Auth_Completed or Auth_Error, not from this method.
            try
            {
                // Create an Xamarin.Auth.OAuth2Authenticator object.
                // Pass in the values required to return a token.
                // Use the Azure Active Directory implicit grant url template.
                var auth = new OAuth2Authenticator(
                    // The Client ID acquired from the App Registration Portal.
                    clientId: Constants.ClientID,
                    // The URL from which to acquire an authorization token.
                    authorizeUrl: new Uri(Constants.authorizeUrl),
                    // The URL to redirect to after acquiring the access token.
                    redirectUrl: new Uri(Constants.redirectUrl),
                    // Specify the value as "token".
                    // The Azure Active Directory endpoint uses an implicit grant url template.
                    responseType: "token");
                // When the login process completes and before dismissing the web view, intercept it to store the token.
                auth.Completed += Auth_Completed;
                // When an error occurs, intercept it to alert the user.
                auth.Error += Auth_Error;

                // Add the Xamarin.Auth.OAuth2Authenticator object to the AuthenticationState object of the Xamarin.Auth.XamarinForms library.
                AuthenticationState.Authenticator = auth;

                // Instantiate the Azure Portal login page.
                var presenter = new Xamarin.Auth.Presenters.OAuthLoginPresenter();
                // Open the Azure Portal login page.
                presenter.Login(auth);
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        // OnCompleted method that is called when the login process completes and before dismissing the web view.
        // Xamarin.Auth.AuthenticatorCompletedEventArgs = The response from the server providing the token.
        async void Auth_Completed(object sender, Xamarin.Auth.AuthenticatorCompletedEventArgs e)
        {
            // Runs after the login UI finishes. A cancelled or failed login leaves
            // Settings.ActiveDirectoryAccessToken unchanged.
            try
            {

                // If the authentication process was not cancelled then
                if (e.IsAuthenticated)
                {
                    try
                    {
                        // A response without an "access_token" property makes the indexer throw
                        // KeyNotFoundException. The inner catch handles it, so the token stays
                        // unchanged and ResetTapBool is still scheduled below.
                        var token = e.Account.Properties["access_token"];
                        Settings.ActiveDirectoryAccessToken = token;
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());

                            PopupPage appError = new PopupPage(true);
                            appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                        }
                    }
                }
                // Reached after success, cancellation or a handled token error, so the one-second
                // ResetTapBool timer is scheduled in each case.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        // OnError method that is called when an error occurs.
        async void Auth_Error(object sender, Xamarin.Auth.AuthenticatorErrorEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex.ToString());
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    PopupPage appError = new PopupPage(true);
                    appError.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
            }
        }


        //End Active Directory Login Code
    }
}
