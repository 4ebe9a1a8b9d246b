using System;
using Dalvotra;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DalvotraTests
{
    // The Bluetooth LE devices: stand-in peripherals (stubs/Peripherals) within the phone's reach by DALVOTRA_BLE.
    public class BluetoothTests : PhoneTest, IDisposable
    {
        // The SLM Pro needs no network: these run where the phone has no internet.
        public BluetoothTests()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "slmpro,smartwave,traveler");
            WebApi.Internet = false;
        }

        public void Dispose() => WebApi.Internet = true;

        // A first run to the add-device page: the terms, then start-up ends on the account page, whose menu's Add Device
        // opens the add-device page when there is no internet.
        void OpenAddDevicePage()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");
            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitFor("AccountPage");
            // That account page has no menu button and turns the menu's swipe off, so the menu is opened here.
            HeadlessPlatform.BeginInvokeOnMainThread(() => App.MasterDetailPage.IsPresented = true);
            Phone.Wait(0.5);
            Phone.Tap("Add Device");
            WaitFor("AddDevicePage");
        }

        // The Bluetooth scan lists the SLM Pro (the SmartWave and the Traveler are listed only when the web API
        // knows them); choosing it connects and opens its home page.
        void ConnectTheSlmPro()
        {
            OpenAddDevicePage();
            Phone.Tap("Dalvotra.images.BTScanButton.png");
            WaitFor("BTDeviceFinderPage", 2);
            WaitForText("[row SLMPro]", 5);
            Phone.Tap("SLMPro");
            WaitFor("SPHomePage", 10);
            Assert.True(Shows("SLMPro: Connected"));
        }

        [Fact]
        public void TheDashboardListsTheConnectedSlmPro()
        {
            ConnectTheSlmPro();
            // Leaving its home page updates the menu, which keeps the connected meter among the saved devices.
            Phone.Back();
            WaitFor("BTDeviceFinderPage", 5);
            HeadlessPlatform.BeginInvokeOnMainThread(() => App.MasterDetailPage.IsPresented = true);
            Phone.Wait(0.5);
            Assert.True(Shows("[SLM Pro]"));
            Phone.Tap("Add Device");
            WaitFor("AddDevicePage");
            Phone.Tap("Cancel");
            WaitFor("GridPage", 5);
            Assert.True(Shows("[Device Paired]"));

            Phone.Tap("Device Paired");
            WaitFor("SPHomePage", 5);
        }
    }
}
