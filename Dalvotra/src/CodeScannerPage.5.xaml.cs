/*
 * Handles the scanner button tap by replacing the support views with the network connection
 * details once, then starting a one-second timer, with any failure logged and optionally shown in
 * a popup.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {  
        async void ScannerButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // ButtonClicked is set before the layout changes, so later taps skip the whole
                // block and the views are not swapped again.
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;
                    topBlueLabel.Text = "Device Information";
                    secondaryLabel.Text = "Connect your phone or tablet to the network with the following information";
                    content.Children.Remove(supportText);
                    content.Children.Remove(supportPowerOn);
                    content.Children.Remove(turnOffMobileData);
                    content.Children.Remove(thisHelpedMe);
                    content.Children.Remove(ContactSupport);
                    content.Children.Remove(SupportNumberValueLabel);
                    content.Children.Remove(supportContinue);

                    // Children.Add appends, so these four views appear after the remaining
                    // children, in this order.
                    content.Children.Add(ssidLabel);
                    content.Children.Add(networkPasswordLabel);
                    content.Children.Add(myUnitIsNotListed);
                    content.Children.Add(ContinueButton);

                    // Device.StartTimer calls OnTimerTick every second for as long as it returns
                    // true.
                    Device.StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged as Critical, whether or not the user sees a popup.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);

                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(ex.ToString());
                    var errorPopup = new PopupPage(true);
                    errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(errorPopup, true);
                }

                // The timer is also started here, so OnTimerTick still runs after a failure in the
                // block above.
                Device.StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
            }
        }
    }
}
