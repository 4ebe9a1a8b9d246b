/*
 * Turns a barcode scan into the next onboarding step. A code of "backed out", or an empty one,
 * sends the user back to an add-device page. Any other code is split into a serial number and a
 * product code, and the product code is matched against bit.webServerInfo.types to choose an
 * onboarding process. That choice leads to one of four paths: fill registration fields and swap
 * the view, check location permission and start a device search for one of two products, or report
 * an unrecognized code. Small helpers resolve platform services through DependencyService for
 * server data and the device IP address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using WDAL = Dalvotra.Models.Dalvotra.WDAL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;

namespace Dalvotra
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {
        public async void Scanner_OnScanResult(ZXing.Result result)
        {
            // The handler returns at once, and the body runs later on the main thread because it
            // drives navigation, popups and view elements.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var code = result.ToString();

                if(code != null && code.Length > 0)
                {
                    // This sentinel is handled the same way as an empty code.
                    if(code.Equals("backed out"))
                    {
                        ConnectInformation addDeviceConnectInformation = new ConnectInformation();
                        App.displayBLECodeScanError = false;
                        // Inserting AddDevicePage below the current page and then popping leaves
                        // AddDevicePage on top, without the scanner page behind it. The scan-error
                        // flag is cleared first.
                        bit.Navigation.InsertPageBefore(new AddDevicePage(false, addDeviceConnectInformation), bit);
                        await bit.Navigation.PopAsync();
                    }
                    else
                    {
                        var serialNumber = "nothing";
                        var productCode = "";

                        try
                        {
                            // "ABC123 XY" gives serial "ABC123" and product "XY". "ABC123" has no
                            // space, so arr[1] throws and the catch keeps the whole code as the
                            // serial with productCode "". Any parts after the second are ignored.
                            var arr = code.Split(' ');
                            serialNumber = arr[0];
                            productCode = arr[1];
                        }
                        catch
                        {
                            serialNumber = code;
                        }

                        //qr code scanned. determine connection type
                        foreach (Types type in bit.webServerInfo.types)
                        {
                            // The match ignores case, and the loop does not break, so the last
                            // matching type wins. Only the first onboarding process of that type
                            // is used. connectionType is a field, so if nothing matches it keeps
                            // its value from earlier.
                            if (type.identifier.Equals(productCode, StringComparison.OrdinalIgnoreCase))
                            {
                                connectionType = type.description.onboarding_processes[0];
                            }
                        }

                        // The order of the checks matters. A value containing both "TOGO" and
                        // "BLE" takes this branch. These two checks are case-sensitive substring
                        // tests, while the "travler" check further down is an exact match that
                        // ignores case.
                        if (connectionType.Contains("TOGO"))
                        {
                            bit.TH2Unit = true;

                            // Every registration field is set as a string, including the flag and
                            // the numeric ids.
                            bit.registerProductClass.serial_number = serialNumber;
                            bit.registerProductClass.receive_offers = "0";
                            bit.registerProductClass.retailer_id = "8";
                            bit.registerProductClass.provider_id = "11";
                            bit.registerProductClass.originated_from = "app.vendor.example";
                            bit.registerProductClass.qr_code_initiated = "true";

                            // Both stored values are one comma-separated string under the same
                            // key, and they differ only in the third field.
                            if (Device.RuntimePlatform.Equals("iOS"))
                            {
                                CrossSecureStorage.Current.SetValue("RVType", "Togo - Default,th2-abe,https://apps.apple.com/us/app/rv-companion/id0000000000,TogoButton.png,TogoSmall.png");
                            }
                            else
                            {
                                CrossSecureStorage.Current.SetValue("RVType", "Togo - Default,th2-abe,https://play.google.com/store/apps/details?id=com.example.rvcompanion,TogoButton.png,TogoSmall.png");
                            }

                            // Removes the scanner view from bit.content and reveals the labels.
                            // The margin is set after typeLower runs.
                            bit.content.Children.Remove(scanStack);
                            topBlueLabel.IsVisible = true;
                            secondaryLabel.IsVisible = true;
                            typeLower();
                            secondaryLabel.Margin = new Thickness(0, 20, 0, 0);
                        }
                        else if (connectionType.Contains("BLE"))
                        {
                            // Permission is requested only when the check does not return Granted.
                            // If the result dictionary has no Location entry, the checked status
                            // stands.
                            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                            if (permissionStatus != PermissionStatus.Granted)
                            {
                                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });

                                if (results.ContainsKey(Permission.Location))
                                    permissionStatus = results[Permission.Location];
                            }

                            if (permissionStatus == PermissionStatus.Granted)
                            {
                                // The flags are set and the popup is shown before
                                // SearchAndConnectTo, so the connecting popup is already up when
                                // the search begins.
                                BLECodeScanned = true;
                                var connectingPopup = new PopupPage(false);
                                connectingPopup.setLabelText("Connecting to device...", true);
                                await PopupNavigation.Instance.PushAsync(connectingPopup);

                                bit.BLECallbackCalled = false;

                                // bit.Iid is wrapped as the delegate to call when the target
                                // device connects, and the search is aimed at the Smartwave
                                // product.
                                App.deviceManager.SearchAndConnectTo(serialNumber, new WDAL.ConnectedToTargetDevice(bit.Iid), WDAL.TargettedProduct.Smartwave);
                            }
                            else
                            {
                                var permissionPopup = new PopupPage(true);
                                permissionPopup.setLabelText("Location permission is required to use this product. Make sure that the Dalvotra Connected app has access to your device’s location. You can verify this on your phone in the device's settings.", false);
                                await PopupNavigation.Instance.PushAsync(permissionPopup);

                                // Device.StartTimer calls bit.timerCallBackBLE every second for as
                                // long as the callback returns true.
                                Device.StartTimer(TimeSpan.FromSeconds(1), bit.timerCallBackBLE);
                            }
                        }
                        else if (connectionType.Equals("travler", StringComparison.OrdinalIgnoreCase))
                        {
                            // This is the same permission and connect flow as the BLE branch. Only
                            // the callback (bit.TravlerConnected) and the target product differ.
                            var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                            if (permissionStatus != PermissionStatus.Granted)
                            {
                                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });

                                if (results.ContainsKey(Permission.Location))
                                    permissionStatus = results[Permission.Location];
                            }

                            if (permissionStatus == PermissionStatus.Granted)
                            {
                                BLECodeScanned = true;
                                var connectingPopup = new PopupPage(false);
                                connectingPopup.setLabelText("Connecting to device...", true);
                                await PopupNavigation.Instance.PushAsync(connectingPopup);

                                bit.BLECallbackCalled = false;

                                App.deviceManager.SearchAndConnectTo(serialNumber, new WDAL.ConnectedToTargetDevice(bit.TravlerConnected), WDAL.TargettedProduct.Travler);
                            }
                            else
                            {
                                var permissionPopup = new PopupPage(true);
                                permissionPopup.setLabelText("Location permission is required to use this product. Make sure that the Dalvotra Connected app has access to your device’s location. You can verify this on your phone in the device's settings.", false);
                                await PopupNavigation.Instance.PushAsync(permissionPopup);

                                Device.StartTimer(TimeSpan.FromSeconds(1), bit.timerCallBackBLE);
                            }
                        }
                        else
                        {
                            // The error popup appears only while App.displayBLECodeScanError is
                            // true, but the one-second timer starts either way.
                            if (App.displayBLECodeScanError)
                            {
                                var errorPopup = new PopupPage(true);
                                errorPopup.setLabelText("The code that was scanned was not recognized. Please double check that the code is a Dalvotra code and try again.", false);
                                await PopupNavigation.Instance.PushAsync(errorPopup);
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), bit.timerCallBackBLE);
                        }
                    }
                }
                else
                {
                    // A null or empty code is treated like the "backed out" sentinel and returns
                    // to a fresh AddDevicePage.
                    ConnectInformation addDeviceConnectInformation = new ConnectInformation();
                    App.displayBLECodeScanError = false;
                    bit.Navigation.InsertPageBefore(new AddDevicePage(false, addDeviceConnectInformation), bit);
                    await bit.Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// This method and GetDalvotraQRCodeInformation use the same platform service, which is
        /// resolved through DependencyService at each call. Only the endpoint differs between them.
        /// </summary>
        DalvotraWebServer GetDalvotraServerInformation() =>
            DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/products/registrations?paginated=false");

        /// <summary>
        /// The IIPAddressManager implementation is resolved anew on each call and returns its
        /// address as a string.
        /// </summary>
        string getDeviceIPAddress() =>
            DependencyService.Get<IIPAddressManager>().GetIPAddress();

        DalvotraWebServer GetDalvotraQRCodeInformation() =>
            DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/qr-codes/types");
    }
}
