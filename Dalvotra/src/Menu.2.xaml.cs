/*
 * Builds the side menu whose three buttons open a device home page in the detail area of the app's
 * master-detail page, but only when the device manager reports at least one connected device. When
 * no device is connected, or the navigation fails, a handler swaps in a fresh Menu as the master
 * page and closes the drawer. Each Menu listens for "UpdateMenuMessage" and replaces itself when
 * the message arrives, unsubscribing first so that each instance answers it at most once. A
 * per-instance flag, cleared by a one-second timer, drops repeated clicks across all three
 * buttons.
 */
using Rg.Plugins.Popup.Services;
using Rollbar;
using System;
using Dalvotra.BluetoothViews;
using Dalvotra.SmartWaveViews;
using Dalvotra.Views;
using DalvotraWebAPI.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Dalvotra.CommonUtils;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {

         
        /// <summary>
        /// connectInfo and hostIP are used only to pass them unchanged to each replacement Menu, so
        /// every rebuilt menu carries the same values.
        /// </summary>
        public Menu(ConnectInformation connectInfo, string hostIP)
        {
            InitializeComponent();

            // Subscribe to MessagingCenter
            MessagingCenter.Subscribe<UpdateMenuMessage>(this, "UpdateMenuMessage", (message) =>
            {
                // Unsubscribing before the rebuild means this instance handles the message once; a
                // later message reaches only the replacement, which subscribes in its own
                // constructor.
                MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                });
            });

            // All three handlers follow one pattern: guard against repeated clicks, navigate or
            // rebuild the menu, then schedule the lock release; they differ only in the page they
            // push.
            BtnHomePage.Clicked += async (sender, e) =>
            {
                try
                {
                    // A click that arrives while the lock is held returns at once without starting
                    // a timer; the timer from the click that took the lock releases it.
                    if (ButtonClicked)
                        return;
                    ButtonClicked = true;

                    try
                    {
                        // With one or more connected devices the home page is pushed; with zero
                        // the menu is rebuilt instead. If the device manager is null this call
                        // throws, and the surrounding catch rebuilds the menu the same way.
                        if (App.deviceManager.GetConnectedDevices().Count > 0)
                        {
                            // try to navigate to home page
                            try
                            {
                                SWHomePage swHome = new SWHomePage();
                                // The page is pushed onto the Detail navigation stack, so the
                                // previous detail page stays underneath; the drawer closes only
                                // after the push completes, and a throw here goes to the menu
                                // rebuild.
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(swHome);
                                App.MasterDetailPage.IsPresented = false;
                            }
                            catch
                            {
                                // load menu
                                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                                // The new Menu has already subscribed in its constructor, and this
                                // Unsubscribe removes only this instance's registration, so the
                                // replacement keeps listening while this one stops.
                                MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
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
                        App.MasterDetailPage.IsPresented = false;
                    }

                    // Set a timer to lift the bool lock after 1 second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        // Returning false makes Device.StartTimer run the callback once, so the
                        // lock lifts one second after the click instead of repeatedly.
                        return false;
                    });
                }
                catch (Exception ex)
                {
                    // Reached when a fallback rebuild or the timer setup throws, because the inner
                    // catches absorb navigation and device-check failures; the error is reported
                    // to Rollbar first.
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                    // The console trace and popup appear only when App.displayErrorMSG is set;
                    // otherwise the user sees nothing and only Rollbar receives the error.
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
                        // The lock is released on this path too, so a failure in the main path
                        // does not leave the buttons of this Menu instance blocked.
                        ButtonClicked = false;
                        return false;
                    });
                }
            };

            // Same flow as the home button, but it opens TravHomePage, passing false to its
            // constructor.
            BtnHomePageTravVstar.Clicked += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked)
                        return;
                    ButtonClicked = true;

                    try
                    {
                        if (App.deviceManager.GetConnectedDevices().Count > 0)
                        {
                            // try to navigate to TRAV Home Page
                            try
                            {
                                TravHomePage homePage = new TravHomePage(false);
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(homePage);
                                App.MasterDetailPage.IsPresented = false;
                            }
                            catch
                            {
                                // load menu
                                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                                MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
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
                        App.MasterDetailPage.IsPresented = false;
                    }

                    // Set a timer to lift the bool lock after 1 second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
                catch (Exception ex)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popup = new PopupPage(true);
                        popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        // The popup is awaited before the lock timer starts, so the one-second
                        // window begins only after the popup has been pushed.
                        await PopupNavigation.Instance.PushAsync(popup, true);
                    }

                    // Set a timer to lift the bool lock after 1 second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };

            // Same flow again, opening SPHomePage; all three buttons share the ButtonClicked
            // field, so clicking one blocks the others for the lock period.
            BtnHomePagePortable.Clicked += async (sender, e) =>
            {
                try
                {
                    if (ButtonClicked)
                        return;
                    ButtonClicked = true;

                    try
                    {
                        if (App.deviceManager.GetConnectedDevices().Count > 0)
                        {
                            // try to navigate to Super Pro Home Page
                            try
                            {
                                SPHomePage spHome = new SPHomePage();
                                // If constructing SPHomePage or pushing it throws, the catch below
                                // rebuilds the menu and closes the drawer instead of surfacing the
                                // error.
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(spHome);
                                App.MasterDetailPage.IsPresented = false;
                            }
                            catch
                            {
                                // load menu
                                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                                MessagingCenter.Unsubscribe<UpdateMenuMessage>(this, "UpdateMenuMessage");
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
                        App.MasterDetailPage.IsPresented = false;
                    }

                    // Set a timer to lift the bool lock after 1 second.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
                catch (Exception ex)
                {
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
            };

        }

        /// <summary>
        /// Does no work; the message subscription and the button wiring happen once in the
        /// constructor, not each time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {

        }

        /// <summary>
        /// Click lock for this instance, shared by all three buttons; a replacement Menu starts
        /// with it false, so a rebuild does not carry a pending lock over to the new page.
        /// </summary>
        bool ButtonClicked = false;
    }
}
