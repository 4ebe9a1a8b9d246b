/*
 * Handles the Menu page's taps that open the dealer map, the data calculator, the scanner, the
 * support page and the website. All five handlers share the btn.ButtonClicked flag as a debounce.
 * A handler does nothing while the flag is set, sets it before any awaited work, and clears it one
 * second later from a one-shot Device.StartTimer callback. Handlers that need the network call
 * IsInternetAvailable first and show a PopupPage message instead when it reports false. Every
 * handler except ScanTap logs exceptions to Rollbar, shows an error popup only when
 * App.displayErrorMSG is set, and clears the flag from its catch block.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using System.Threading.Tasks;
using Rollbar;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// The nearby click event handler. Checks the Internet connection and the location permission, then opens the dealer map (with or without the location).
        /// If no Internet connection, it displays an error pop up.
        /// </summary>
        /// <returns>returns nothing</returns>
        async void DealerTap(object sender, EventArgs args)
        {
            try {
                // A second tap while the flag is still set is ignored, so repeated taps cannot
                // push several map pages.
                if (!btn.ButtonClicked)
                {
                    btn.ButtonClicked = true;
                    if (await IsInternetAvailable())
                    {
                        // The user is asked only when the permission is not already granted. If
                        // the request's result has no Location entry, status keeps the value from
                        // the check. For example, a check returning Denied followed by a request
                        // returning Granted opens the map with location.
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                        if (status != PermissionStatus.Granted)
                        {
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                            if (results.ContainsKey(Permission.Location))
                            {
                                status = results[Permission.Location];
                            }
                        }

                        if (status == PermissionStatus.Granted)
                        {
                            // Closes a popup that may be showing. Any exception from the pop is
                            // swallowed, so the map is still pushed when no popup is open.
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch (Exception ex) { }

                            bool bo = true;
                            // Passing true tells DealerMapPage that location permission was
                            // granted. Setting IsPresented to false then hides the master pane so
                            // the pushed page is visible.
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new DealerMapPage(bo));
                            App.MasterDetailPage.IsPresented = false;

                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch (Exception ex) { }

                            bool bo = false;
                            // Without the permission the map still opens, but it is given false.
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new DealerMapPage(bo));
                            App.MasterDetailPage.IsPresented = false;
                        }
                    }
                    else
                    {
                        // When offline, no page is pushed and only the message is shown. The flag
                        // is still cleared by the timer below.
                        PopupPage newPop = new PopupPage(true);
                        newPop.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(newPop);
                    }
                    // Returning false makes the timer fire only once. The flag clears one second
                    // after the handler's awaited work finishes, not one second after the tap.
                    Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                    {
                        btn.ButtonClicked = false;
                        return false;
                    }));
                }


            } catch (Exception ex)
            {
                // Every caught exception is reported. The popup below is shown only when
                // App.displayErrorMSG is on.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage newPop = new PopupPage(true);
                    newPop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(newPop);
                }
                // An exception skips the timer inside the try block, so the flag is cleared here
                // instead; otherwise every later tap would be ignored.
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    btn.ButtonClicked = false;
                    return false;
                }));
            }
        }

        /// <summary>
        /// The data calculator click event handler. Go to the data calculator page.
        /// </summary>
        /// <returns>returns nothing</returns>
        async void CalcTap(object sender, EventArgs args)
        {
            try
            {
                if (!btn.ButtonClicked)
                {
                    btn.ButtonClicked = true;

                    // The push is awaited before the master pane is hidden. If the push throws,
                    // the pane stays as it was and the catch block handles the error.
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new DataCalculator());

                    App.MasterDetailPage.IsPresented = false;
                    Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                    {
                        btn.ButtonClicked = false;
                        return false;
                    }));
                }


            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage newPop = new PopupPage(true);
                    newPop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(newPop);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    btn.ButtonClicked = false;
                    return false;
                }));
            }
        }

        /// <summary>
        /// The scanner click event handler. Go to the barcode scanner.
        /// </summary>
        /// <returns>returns nothing</returns>
        async void ScanTap(object sender, EventArgs args)
        {
            if (!btn.ButtonClicked)
            {
                btn.ButtonClicked = true;

                // The scan runs through Task.Run, using the IQrScanningService implementation that
                // DependencyService resolves for the platform. A null or empty result shows no
                // popup.
                string result = await Task.Run(() => DependencyService.Get<IQrScanningService>().ScanAsync());
                if (result != null && result.Length > 0)
                {
                    // Split always returns at least one element, so parts[0] exists for any
                    // non-empty result. Remove starts at 0 at the least, so a first part shorter than two
                    // characters does not throw.
                    var parts = result.Split('#');
                    int num = parts[0].Length;
                    parts[0].Remove(Math.Max(num - 2, 0));

                    PopupPage currPop = new PopupPage(false);
                    // The popup shows the whole scanned text unchanged, including any '#'
                    // separators.
                    currPop.setLabelText(result, false);

                    await PopupNavigation.Instance.PushAsync(currPop);
                }
                // The flag is cleared whether or not a code was read.
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    btn.ButtonClicked = false;
                    return false;
                }));
            }
        }

        /// <summary>
        /// The support click event handler. Go to the support dialog page.
        /// </summary>
        /// <returns>returns nothing</returns>
        async void SupportTapped(object sender, EventArgs args)
        {
            try
            {
                if (!btn.ButtonClicked)
                {
                    btn.ButtonClicked = true;

                    // connectInfo is passed to the Support page as it stands. Unlike the other
                    // navigation handlers, this one does not change IsPresented.
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new Support(true, false, connectInfo, false));

                    Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                    {
                        btn.ButtonClicked = false;
                        return false;
                    }));
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage newPop = new PopupPage(true);
                    newPop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(newPop);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    btn.ButtonClicked = false;
                    return false;
                }));
            }
        }

        /// <summary>
        /// The website click event handler. Go to the website.
        /// </summary>
        /// <returns>returns nothing</returns>
        async void ShopTapped(object sender, EventArgs args)
        {
            try
            {
                if (!btn.ButtonClicked)
                {
                    btn.ButtonClicked = true;

                    //One last network check
                    if (await IsInternetAvailable())
                    {
                        // Device.OpenUri gives the address to the platform, which opens it outside
                        // the app. The handler does not wait for that to finish.
                        Device.OpenUri(new System.Uri("http://www.dalvotra.example/"));
                    }
                    else
                    {
                        // The offline case shows the same message as DealerTap and does not open
                        // the site.
                        var page = new PopupPage(true);
                        page.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(page);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                    {
                        btn.ButtonClicked = false;
                        return false;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Follows the same error path as the other handlers: report the exception, show
                // the popup only when App.displayErrorMSG is on, then clear the flag after one
                // second.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage newPop = new PopupPage(true);
                    newPop.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(newPop);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), new Func<bool>(() =>
                {
                    btn.ButtonClicked = false;
                    return false;
                }));
            }
        }
    }
}
