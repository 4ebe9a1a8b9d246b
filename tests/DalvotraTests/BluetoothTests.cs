using System;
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
        public void TheBluetoothScanFindsTheSlmProAndItsHomePageShowsWhatTheMeterReports()
        {
            ConnectTheSlmPro();

            // The app reads the meter's device information a second after finding its services; About shows what was
            // read by the time it opens, so it is opened again until the reads are in.
            for (int tries = 0; ; tries++)
            {
                Phone.Wait(1);
                Phone.Tap("Dalvotra.images.AboutButton.png");
                WaitFor("SPAboutPage", 5);
                if (Shows("[row Model# | SLM-PRO]") || tries == 10)
                    break;
                Phone.Back();
                WaitFor("SPHomePage", 5);
            }
            Assert.True(Shows("[row Model# | SLM-PRO]"));
            Assert.True(Shows("[row Serial# | SP20417]"));
            Assert.True(Shows("[row Software Version | 1.4.0]"));
            Phone.Back();
            WaitFor("SPHomePage", 5);
        }

        [Fact]
        public void TheBluetoothScanFindsTheSmartWaveWhichIsRegisteredAndItsHomePageShowsWhatItReads()
        {
            // The SmartWave and the Traveler are set up online: a signed-in user, from start-up's code scanner, adds one
            // by hand; the web API tells them apart by the MAC they advertise.
            WebApi.Internet = true;
            SignInToTheBluetoothScan("smartwave@example.com");
            WaitForText("[row SmartWave | 00171A0B0C0D]", 5);
            Phone.Tap("SmartWave");
            WaitFor("BluetoothRegistration", 10);
            // The registration page registers the new antenna, then gets the TV stations around the phone.
            WaitFor("QuickPointStartPage", 40);
            // The antenna's pointing is left for later.
            Phone.Wait(1);
            Phone.Tap("Not now, I'll set this up later.");
            WaitFor("SWHomePage", 10);
            Phone.Wait(1);
            // Its About shows what the app read from the antenna's device information.
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("SWAboutPage", 5);
            WaitForText("[row Software Version | 1.4.0]", 5);
            Assert.True(Shows("Dalvotra TH-3000: Connected"));
            Phone.Back();
            WaitFor("SWHomePage", 5);
            lock (WebApi)
                Assert.Contains(WebApi.Registrations, g => g.Email == "smartwave@example.com" && g.SerialNumber == "00171A0B0C0D");
        }

        [Fact]
        public void TheBluetoothScanFindsTheTravelerWhichIsRegisteredAndItsHomePageShowsTheDishsState()
        {
            WebApi.Internet = true;
            RegisterTheTravelerToItsHomePage("traveler@example.com");
            WaitForText("AZ: 0.00, EL: 0.00, SK: 0.00", 5);
            lock (WebApi)
                Assert.Contains(WebApi.Registrations, g => g.Email == "traveler@example.com" && g.SerialNumber == "00171A0E0F10");
        }
    }
}
