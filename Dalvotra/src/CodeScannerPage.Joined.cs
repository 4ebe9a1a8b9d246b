using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SecureStorage;
using Rollbar;
using Xamarin.Forms;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Views;
using WDAL = Dalvotra.Models.Dalvotra.WDAL;

namespace Dalvotra
{
    /// <summary>
    /// Joins the CodeScannerPage parts. The constructor (CodeScannerPage.xaml.cs) builds the page
    /// in code on the layout of InitializeComponent (CodeScannerPage.Helpers.cs) and wires handlers
    /// under names the other parts give other names. CodeScannerPage.Continue.cs carries two of them
    /// under the wired names now; the others were moved here from copies that stay out of the
    /// build: CodeScannerPage.3.xaml.cs (another app's Active Directory sign-in, and it repeats
    /// members of CodeScannerPage.xaml.cs) and CodeScannerPage.4.xaml.cs (its other members are
    /// wired by nothing, and one calls SendSupportRequest, which exists nowhere), with the placement
    /// of the scan view the constructor builds, which stood in CodeScannerPage.4.xaml.cs and
    /// CodeScannerPage.8.xaml.cs (after another app's sign-in, on a page object that does not exist).
    /// The constructor's scan handler reads a ConnecT's code; the lookup of every other code by its
    /// product type, with the TOGO, SmartWave and Traveler set-ups it leads to, stood in
    /// CodeScannerPage.9.xaml.cs (on that page object) and CodeScannerPage.3.xaml.cs, and is joined
    /// below, with the placement of the network labels and Continue that CodeScannerPage.xaml lays out.
    /// </summary>
    public partial class CodeScannerPage : ContentPage
    {
        // Created by InitializeComponent (CodeScannerPage.Helpers.cs).
        StackLayout layout;
        Grid grid;
        StackLayout content;

        // The constructor switches between the scan, support and connect-type views by hiding
        // and showing these stacks; it places neither of them.
        StackLayout supportStack = new StackLayout();
        StackLayout connectTypeStack = new StackLayout();

        // Created by the constructor; the handlers add and remove them on content.
        Label topBlueLabel;
        Label secondaryLabel;
        Label ssidLabel;
        Label networkPasswordLabel;
        Label myUnitIsNotListed;
        Button ContinueButton;
        Label supportText;
        Label supportPowerOn;
        Label turnOffMobileData;
        Label thisHelpedMe;
        Label ContactSupport;
        Label SupportNumberValueLabel;
        Button supportContinue;
        Grid datagrid;
        Button ContinueButton1;
        StackLayout optionsStack;
        Grid datagrid1;

        // Created by the constructor; CheckForPermission places them.
        StackLayout scanStack;
        Grid scannergrid;
        Label permissionsLabel;
        Image barcodeImage;
        Label scanLabel;
        Label manualLabel;
        Button ContinueWOScanningButton;

        /// <summary>
        /// Places the scan view on the page once the camera permission is known: the scanner when
        /// it is granted, the permission message in its place when not. The constructor calls it.
        /// Moved from CodeScannerPage.4.xaml.cs (CheckForPermission) with the placement of
        /// CodeScannerPage.8.xaml.cs (load_device_list).
        /// </summary>
        async void CheckForPermission()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    if (results.ContainsKey(Permission.Camera))
                        status = results[Permission.Camera];
                }

                // Both branches add the same controls except the first one.
                if (status == PermissionStatus.Granted)
                {
                    scanStack.Children.Add(scannergrid);
                }
                else
                {
                    scanStack.Children.Add(permissionsLabel);
                }
                scanStack.Children.Add(barcodeImage);
                scanStack.Children.Add(scanLabel);
                scanStack.Children.Add(manualLabel);
                scanStack.Children.Add(ContinueWOScanningButton);
                content.Children.Add(scanStack);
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
            }
        }

        // The tap lock (ButtonClicked) is released one second after a handler; the parts name
        // the timer callback differently.
        bool ResetButtonClicked()
        {
            ButtonClicked = false;
            return false;
        }

        bool ResetTapBool() => ResetButtonClicked();
        bool ChangeIsBusy() => ResetButtonClicked();

        // The page's internet check (CodeScannerPage.Helpers.cs) under the name
        // CodeScannerPage.Continue.cs calls.
        Task<bool> checkInternetConnection() => CheckInternetConnectionAsync();

        // Continue (CodeScannerPage.Continue.cs) looks for the unit at hostIP the way the device
        // search of AddDevicePage does: the unit answers hostIP/dalvotra.ico ...
        Task<string> getInformation()
        {
            return DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico");
        }

        // ... and does not answer hostIP/models/ifthisworksthisisntus.html ("Invalid").
        Task<string> recieveDataInformation()
        {
            return DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html");
        }

        // "Close" after the setup (ContinueButton1). Moved from CodeScannerPage.3.xaml.cs
        // (ContinueButton_ClickedAsync).
        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Only a successful setup of a TH2 unit writes the product row and the
                    // secure-storage flags; a plain successful setup only stores ModelValue before
                    // moving on.
                    if (TH2Unit && unitSetupSuccessful)
                    {
                        // type stays empty when model is null or when no rule matches, and that
                        // empty string is then saved as ModelImageFileName.
                        string type = "";
                        if (newConnectInformation.model != null)
                        {
                            // The product string is checked before the model name, so a product
                            // containing "WF2-TH2" or starting with "GW" wins over any model
                            // match.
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

                        // Id 0 and changeNickname true mean no stored row has this serial number
                        // yet.
                        int savePasswordId = 0;
                        bool changeNickname = true;
                        string currentNickname = "";

                        // Every row is scanned with no break, so if several rows share the serial
                        // number, the last match gives the Id and nickname that are kept.
                        foreach (DalvotraProduct p in App.connection.Table<DalvotraProduct>())
                        {
                            if (newConnectInformation.board.serial_no.Equals(p.SerialNumber))
                            {
                                savePasswordId = p.Id;
                                currentNickname = p.nickname;
                                changeNickname = false;
                            }
                        }

                        // A unit that is new to the list gets a fresh row with no nickname; a
                        // known unit keeps its Id and nickname and gets a new password and image
                        // type.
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

                            // The row is matched by Id, so it is replaced in place and no
                            // duplicate is added for a serial number that is already stored.
                            App.connection.InsertOrReplace(wp);
                        }

                        CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                        CrossSecureStorage.Current.SetValue("Variant", "TH2");
                        CrossSecureStorage.Current.SetValue("ModelValue", modeltype);

                        App.displayBLECodeScanError = false;

                        // The main screen is put beneath this page before it is popped, so Back
                        // never returns to the scanner.
                        Navigation.InsertPageBefore(new GridPage(newConnectInformation, hostIP, false), this);
                        // The menu is rebuilt around the new connection so that it points at the
                        // same unit and host as the main screen.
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
                        Navigation.InsertPageBefore(new AddDevicePage(false, c), this);
                        await Navigation.PopAsync();
                    }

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

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                // ButtonClicked is cleared only by the timer: on a successful path this handler
                // never resets it, and the page is popped instead.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        // "Continue without scanning" (ContinueWOScanningButton), beside the connect-type choice it
        // also records. Moved from CodeScannerPage.3.xaml.cs.
        /// <summary>
        /// Skipping the scan drops any scanned data and opens the add-device page in place of this
        /// one.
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

        // "Not Now" to buying data (datagrid). Moved from CodeScannerPage.3.xaml.cs
        // (ThisHelpedMe_Tapped).
        /// <summary>
        /// This replaces the troubleshooting help with a success message and the continue button;
        /// the wording depends on TH2Unit.
        /// </summary>
        void OnNotNowClicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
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
                    // ContinueButton1 is added only here, after the help panel has been removed.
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

                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(appError);
                }
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ResetTapBool);
            }
        }

        // "Skip" on the buy-data options (datagrid1). Moved from CodeScannerPage.4.xaml.cs
        // (OnSkipDataPlanClicked).
        /// <summary>
        /// ButtonClicked guards against repeated taps; every path that sets it must start the
        /// one-second ResetButtonClicked timer or all guarded buttons stay disabled.
        /// </summary>
        async void OnSkipClicked(object sender, EventArgs e) {
            try
            {
                // A tap while ButtonClicked is set does nothing, so taps within about a second of
                // the last handled one are ignored.
                if (!ButtonClicked) {
                    ButtonClicked = true;
                    content.Children.Remove(supportText);
                    content.Children.Remove(optionsStack);
                    content.Children.Remove(datagrid1);
                    topBlueLabel.Text = "Success!";
                    if (TH2Unit) {
                        secondaryLabel.Text = "You have finished setting up the Runs with Togo unit!";
                    } else {
                        secondaryLabel.Text = "You have finished setting up the ConnecT unit!";
                    }
                    // The same success layout is built after a purchase; the two must be kept in
                    // step.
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
                // The catch also starts the reset timer, because the exception may come after
                // ButtonClicked was set and would otherwise leave it stuck true.
                Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
            }
        }

        // The connection type of the last code looked up (CodeScannerPage.9.xaml.cs).
        string connectionType = "";

        /// <summary>
        /// A scanned code that is not a ConnecT's: "serial type", looked up in the server's product
        /// types (qr-codes/types, loaded on the first such scan as CodeScannerPage.8.xaml.cs loads
        /// them). TOGO sets up a router, BLE connects to the SmartWave with that MAC and opens its
        /// registration, Travler the same for a Traveler; any other code is not recognised and the
        /// camera looks again. The scan handler of the constructor hands it every code but a
        /// ConnecT's. Moved from CodeScannerPage.9.xaml.cs (written there against a page object
        /// `bit`, which is this page).
        /// </summary>
        public void Scanner_OnScanResult(ZXing.Result result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var code = result.ToString();

                // "backed out" is a sentinel text, not a device code. It returns to
                // AddDevicePage with the scan error popup turned off.
                if (code.Equals("backed out"))
                {
                    App.displayBLECodeScanError = false;
                    Navigation.InsertPageBefore(new AddDevicePage(false, new ConnectInformation()), this);
                    await Navigation.PopAsync();
                    return;
                }

                var serialNumber = "nothing";
                var productCode = "";
                try
                {
                    // "serial product", for example "ABC123 th2". With no space, arr[1] throws and
                    // the whole text becomes the serial, leaving productCode empty.
                    var arr = code.Split(' ');
                    serialNumber = arr[0];
                    productCode = arr[1];
                }
                catch
                {
                    serialNumber = code;
                }

                if (webServerInfo.types == null)
                {
                    var server = await Task.Run(GetDalvotraQRCodeInformation);
                    if (server.types == null)
                    {
                        PopupPage popup = new PopupPage(true);
                        popup.setLabelText("There was an issue communicating with the server. Please check your internet connection and try again.", false);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                        Device.StartTimer(TimeSpan.FromSeconds(1), timerCallBackBLE);
                        return;
                    }
                    webServerInfo = server;
                }

                // If several types share the identifier, the last match wins; only the first
                // onboarding process of the matched type decides the connection path.
                foreach (Types type in webServerInfo.types)
                {
                    if (type.identifier.Equals(productCode, StringComparison.OrdinalIgnoreCase))
                    {
                        connectionType = type.description.onboarding_processes[0];
                    }
                }

                if (connectionType.Contains("TOGO"))
                {
                    SetUpRouter(serialNumber);
                }
                else if (connectionType.Contains("BLE"))
                {
                    ConnectToScannedDevice(serialNumber, new WDAL.ConnectedToTargetDevice(Iid), WDAL.TargettedProduct.Smartwave);
                }
                else if (connectionType.Equals("travler", StringComparison.OrdinalIgnoreCase))
                {
                    ConnectToScannedDevice(serialNumber, new WDAL.ConnectedToTargetDevice(TravlerConnected), WDAL.TargettedProduct.Travler);
                }
                else
                {
                    // The error popup is skipped when a back-out has cleared
                    // displayBLECodeScanError. The timer still starts either way.
                    if (App.displayBLECodeScanError)
                    {
                        var errorPopup = new PopupPage(true);
                        errorPopup.setLabelText("The code that was scanned was not recognized. Please double check that the code is a Dalvotra code and try again.", false);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopup);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), timerCallBackBLE);
                }
            });
        }

        /// <summary>
        /// The TOGO process: a router's registration fields, then the page shows the unit's
        /// network in place of the scan view. Moved from CodeScannerPage.9.xaml.cs (its TOGO
        /// branch).
        /// </summary>
        void SetUpRouter(string serialNumber)
        {
            // TH2Unit makes Continue mark the unit set up and Close save it.
            TH2Unit = true;

            registerProductClass.serial_number = serialNumber;
            registerProductClass.receive_offers = "0";
            registerProductClass.retailer_id = "8";
            registerProductClass.provider_id = "11";
            registerProductClass.originated_from = "app.vendor.example";
            registerProductClass.qr_code_initiated = "true";

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                CrossSecureStorage.Current.SetValue("RVType", "Togo - Default,th2-abe,https://apps.apple.com/us/app/rv-companion/id0000000000,TogoButton.png,TogoSmall.png");
            }
            else
            {
                CrossSecureStorage.Current.SetValue("RVType", "Togo - Default,th2-abe,https://play.google.com/store/apps/details?id=com.example.rvcompanion,TogoButton.png,TogoSmall.png");
            }

            ShowUnitNetwork();
        }

        /// <summary>
        /// The unit's network in place of the scan view, for a TOGO code and (from the scan handler
        /// of the constructor) a ConnecT's code.
        /// </summary>
        void ShowUnitNetwork()
        {
            content.Children.Remove(scanStack);
            topBlueLabel.IsVisible = true;
            secondaryLabel.IsVisible = true;
            // In place of typeLower, which exists nowhere: the network name and password the scan
            // handler set, the not-listed link and Continue, in the order CodeScannerPage.xaml lays
            // them out (as CodeScannerPage.5/.6.xaml.cs add them); Continue's handlers remove them.
            foreach (View view in new View[] { ssidLabel, networkPasswordLabel, myUnitIsNotListed, ContinueButton })
            {
                if (!content.Children.Contains(view))
                    content.Children.Add(view);
            }
            secondaryLabel.Margin = new Thickness(0, 20, 0, 0);
        }

        /// <summary>
        /// BLE and Travler: with the location permission, connects to the device with the scanned
        /// MAC, whose connection (or null after the search's timeout) goes to the callback. Moved
        /// from CodeScannerPage.9.xaml.cs (its two branches differ only in these arguments).
        /// </summary>
        async void ConnectToScannedDevice(string serialNumber, WDAL.ConnectedToTargetDevice connected, WDAL.TargettedProduct product)
        {
            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

            if (permissionStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });

                if (results.ContainsKey(Permission.Location))
                    permissionStatus = results[Permission.Location];
            }

            if (permissionStatus == PermissionStatus.Granted)
            {
                // The flag is set and the callback marker is cleared before SearchAndConnectTo
                // starts, so the result handler sees this attempt as new.
                BLECodeScanned = true;
                var connectingPopup = new PopupPage(false);
                connectingPopup.setLabelText("Connecting to device...", true);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(connectingPopup);

                BLECallbackCalled = false;

                App.deviceManager.SearchAndConnectTo(serialNumber, connected, product);
            }
            else
            {
                var permissionPopup = new PopupPage(true);
                permissionPopup.setLabelText("Location permission is required to use this product. Make sure that the Dalvotra Connected app has access to your device’s location. You can verify this on your phone in the device's settings.", false);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(permissionPopup);

                Device.StartTimer(TimeSpan.FromSeconds(1), timerCallBackBLE);
            }
        }

        // The product types (CodeScannerPage.9.xaml.cs).
        DalvotraWebServer GetDalvotraQRCodeInformation() =>
            DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/qr-codes/types");

        // The callbacks CodeScannerPage.9.xaml.cs names for a SmartWave and a Traveler are
        // setupBluetoothFromManual and setupBluetoothFromManualWithMac (below).
        void Iid(IDalvotraDevice device) => setupBluetoothFromManual(device);
        void TravlerConnected(IDalvotraDevice device) => setupBluetoothFromManualWithMac(device);

        // After a code that was not recognised (or no permission) the camera looks again, as the
        // scan handler of the constructor resumes it after an empty code. CodeScannerPage.9.xaml.cs
        // names it; no copy has it.
        bool timerCallBackBLE()
        {
            scannerView.IsAnalyzing = true;
            return false;
        }

        // A Traveler and a SmartWave connected after a scan. Moved from CodeScannerPage.3.xaml.cs.
        /// <summary>
        /// This handles the Bluetooth lookup result by opening TravRegistration for the device's
        /// MAC address.
        /// </summary>
        public async void setupBluetoothFromManualWithMac(IDalvotraDevice device)
        {
            try
            {
                //Prior to making a new connection, see if any existing PopupPages exist and remove it
                //if it exists
                try
                {
                    // PopAsync throws when no popup is open; the empty catch lets setup go on in
                    // that case.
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
                        // Navigation uses the master-detail page's stack, not this page's own
                        // stack.
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new TravRegistration(device.MacAddress.ToString()));
                        App.displayBLECodeScanError = false;
                        // After a successful hand-off the flags are cleared, so a later failure
                        // does not show a stale scan error.
                        BLECodeScanned = false;
                    }
                    else
                    {
                        // The error popup appears only when a code was really scanned and the
                        // error display is still enabled; a null device that comes from manual
                        // entry stays silent.
                        if (App.displayBLECodeScanError && BLECodeScanned)
                        {
                            PopupPage bluetoothError = new PopupPage(true);
                            bluetoothError.setLabelText("The device that was scanned could not be connected to. Please make sure the device is powered on and try again.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(bluetoothError);
                        }

                        // BLECallbackCalled is not cleared here, so another callback on this page
                        // is still ignored after a failure.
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
        /// This is the same flow as setupBluetoothFromManualWithMac, but it opens
        /// BluetoothRegistration with the "TH-3000" model name.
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
    }
}
