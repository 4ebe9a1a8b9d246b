/*
 * Shows a full-screen splash image for five seconds and then replaces itself with the first real
 * page. If the connect information already carries a model, a grid page is opened for it;
 * otherwise the local database decides between the grid page, when any product row is stored, and
 * the add-device page. Errors in either step are caught and, when App.displayErrorMSG is set,
 * shown in a popup.
 */
using System;
using System.Linq;
using Plugin.SecureStorage;
using Dalvotra.CustomViews;
using Dalvotra.Models.Dalvotra.Device;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.ViewModels;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using Rollbar;
using Plugin.Clipboard;
using Xamarin.Forms.Maps;
using Newtonsoft.Json.Linq;

[assembly:XamlCompilation(XamlCompilationOptions.Compile)]
namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DalvotraTOGOSplash : ContentPage
    {
        public DalvotraTOGOSplash(ConnectInformation connectInformation, String hostIP)
        {
            try
            {
                InitializeComponent();
                Image splashImage = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.SplashTogo.png"),
                    Aspect = Aspect.AspectFill
                };
                Content = splashImage;

                // Returning false makes the timer run only once, so the start page is shown a
                // single time after the five-second delay.
                Device.StartTimer (TimeSpan.FromSeconds(5), () =>
                {
                    ShowStartPage(connectInformation, hostIP);
                    return false;
                });
            }
            catch (Exception e)
            {
                if(App.displayErrorMSG){
                    Console.WriteLine(e.ToString());

                    var popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited, since a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(popupPage, true);
                }
            }
        }

        async void ShowStartPage(ConnectInformation connectInformation, String hostIP)
        {
            try
            {
                // A null connectInformation throws here and is handled by the catch below.
                if (connectInformation.model != null)
                {
                    App.MasterDetailPage.IsGestureEnabled = true;
                    // InsertPageBefore followed by PopAsync swaps the splash out of the navigation
                    // stack, so Back cannot return to it.
                    Navigation.InsertPageBefore(new GridPage(connectInformation, hostIP, false), this);
                    await Navigation.PopAsync();
                }
                else
                {
                    App.MasterDetailPage.IsGestureEnabled = true;
                    // Loads every DalvotraProduct row only to test whether any exists; the
                    // GridPage flag is true on this route and false when a model was supplied.
                    if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
                    {
                        Navigation.InsertPageBefore(new GridPage(connectInformation, hostIP, true), this);
                    }
                    else
                    {
                        Navigation.InsertPageBefore(new AddDevicePage(true, connectInformation), this);
                    }
                    await Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());

                    var popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                }
            }
        }
    }
}
