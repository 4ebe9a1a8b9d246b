using System;
using System.Linq;
using Dalvotra.Peripherals;
using Xunit;

namespace DalvotraTests
{
    // The SmartWave's jobs past its home page, online and signed in, with the phone's position among the web-API
    // stand-in's TV towers.
    public class SmartWaveTests : PhoneTest, IDisposable
    {
        public SmartWaveTests()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "smartwave");
        }

        public void Dispose()
        {
            // The antenna keeps its amplifier for the run: off, as it came.
            TheSmartWave?.Write(Meter.SpectrumAnalyzer, Meter.ScanConfiguration, new byte[] { 0xFF });
        }

        // Signed in, from start-up's code scanner to the Bluetooth scan and the SmartWave, registered, to the start
        // of its QuickPoint setup.
        void ConnectTheSmartWave(string email)
        {
            SignInToTheBluetoothScan(email);
            WaitForText("[row SmartWave | 00171A0B0C0D]", 10);
            Phone.Tap("SmartWave");
            WaitFor("QuickPointStartPage", 40);
            Phone.Wait(1);
        }

        static Meter TheSmartWave => (Meter)Nearby.Device("smartwave");

        [Fact]
        public void QuickPointSetupScansTheChannelsOfTheTowersAroundThePhoneToTheSuccessPage()
        {
            ConnectTheSmartWave("smartwave-quickpoint@meter.example");
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("QuickPointSetupPage", 10);
            WaitForText("Your GPS location will be used during installation.", 10);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            // The antenna's scan over the towers' channels, with the levels it reads.
            WaitFor("SWTabbedScanView", 20);
            WaitForText("[row 13.1 | WNET | 43]", 20);
            foreach (var row in new[] { "2.1 | WCBS-TV | 40", "4.1 | WNBC | 52", "4.2 | WNBC | 52", "5.1 | WNYW | 57", "7.1 | WABC-TV | 48" })
                Assert.True(Shows($"[row {row}]"), row);
            // Next shows once the scan has its channels.
            WaitForText("[image Dalvotra.images.NextButtonTextGreen.png]", 20);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("QuickPointSuccessPage", 10);
            Assert.True(Shows("Success!"));
        }

        [Fact]
        public void AboutShowsTheAntennaAndTheDistributionAmplifierSwitchesItsAmplifier()
        {
            ConnectTheSmartWave("smartwave-amp@meter.example");
            Phone.Tap("Not now, I'll set this up later.");
            WaitFor("SWHomePage", 10);
            Phone.Wait(1);
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("SWAboutPage", 5);
            WaitForText("[row Mac Address | 00171A0B0C0D]", 5);
            Phone.Back();
            WaitFor("SWHomePage", 5);
            // Its buttons take taps again a moment after it reappears.
            Phone.Wait(2);

            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SWSettingsPage", 5);
            WaitForText("Disabled", 5);
            Assert.True(Shows("[switch off]"));
            Assert.StartsWith("amplifier off,", TheSmartWave.Settings);
            Phone.Tap("switch off");
            WaitForText("Enabled", 5);
            Assert.StartsWith("amplifier 15 dB,", TheSmartWave.Settings);
        }
    }
}
