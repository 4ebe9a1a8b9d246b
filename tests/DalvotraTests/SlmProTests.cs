using System;
using System.Linq;
using Dalvotra;
using Dalvotra.Peripherals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DalvotraTests
{
    // The SLM Pro's jobs past its home page, online and signed in, with the phone's position (DALVOTRA_GPS) among
    // the web-API stand-in's TV towers.
    public class SlmProTests : PhoneTest, IDisposable
    {
        public SlmProTests()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "slmpro,smartwave");
        }

        static Meter SlmPro => (Meter)Nearby.Device("slmpro");

        // The meter keeps its settings and the app its user settings for the run: both as they came.
        public void Dispose()
        {
            foreach (var setting in new[] { new byte[] { 0xFF }, new byte[] { 0x0A, 0xFF }, new byte[] { 0x0B, 0x01 }, new byte[] { 0x06, 0x00 }, new byte[] { 0x07, 0xDD } })
                SlmPro?.Write(Meter.SpectrumAnalyzer, Meter.ScanConfiguration, setting);
            SlmPro?.Write(Meter.Configuration, Meter.ScanConfiguration, new byte[] { 0x0A, 0x0E });
            Dalvotra.Models.User.UserSettings.instance = null;
        }

        // A first run, signed in, from start-up's code scanner to the Bluetooth scan, then the SLM Pro to its home page.
        void ConnectTheSlmPro(string email)
        {
            SignInToTheBluetoothScan(email);
            WaitForText("[row SLMPro]", 5);
            Phone.Tap("SLMPro");
            WaitFor("SPHomePage", 10);
            // The meter's page opens on connection; the app subscribes to its scan data once it has found its services.
            Phone.Wait(3);
        }

        // The line that shows the text (a list row), for what it says beside it.
        string LineWith(string text) => Phone.Screen().Select(l => l.Text).FirstOrDefault(t => t.Contains(text)) ?? "";

        [Fact]
        public void TheChannelScanListsTheChannelsTheMeterFoundOverTheTowersAroundThePhoneWithTheirLevels()
        {
            ConnectTheSlmPro("slmpro-scan@meter.example");
            Phone.Tap("Scan");
            // The towers within 70 miles of the phone are on RF channels 7, 13, 27, 33 (two channels) and 36.
            WaitForText("5 Channels Available", 10);

            Phone.Tap("Dalvotra.images.ScanResultsButton.png");
            WaitFor("SPScanResultsPage", 5);
            WaitForText("Total Channels: 5", 10);
            // Each with the level the meter reads on its RF channel (dB, as the meter sends tenths).
            Assert.EndsWith("| 48]", LineWith("| WABC-TV |"));
            Assert.EndsWith("| 43]", LineWith("| WNET |"));
            Assert.EndsWith("| 57]", LineWith("| WNYW |"));
            Assert.EndsWith("| 52]", LineWith("| WNBC |"));
            Assert.EndsWith("| 40]", LineWith("| WCBS-TV |"));

            // A channel opens its page, which follows the meter on that channel alone.
            Phone.Tap("WNET");
            WaitFor("SPSingleChannelPage", 5);
            WaitForText("43dBm", 10);
            Assert.True(Shows("WNET"));

            // The meter's 15 dB amplifier comes on meanwhile: back on the results, they follow the meter again.
            SlmPro.Write(Meter.SpectrumAnalyzer, Meter.ScanConfiguration, new byte[] { 0x08, 0x00 });
            Phone.Back();
            WaitFor("SPScanResultsPage", 5);
            for (double waited = 0; waited < 10 && !LineWith("| WNET |").EndsWith("| 58]"); waited += 0.5)
                Phone.Wait(0.5);
            Assert.EndsWith("| 58]", LineWith("| WNET |"));
        }

        // Scan, tapped before the phone has its position and so the towers around it, scans once they are in.
        [Fact]
        public void AScanTappedBeforeTheTowersAreInScansOnceTheyAre()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_GPS", null);
            ConnectTheSlmPro("slmpro-early@meter.example");
            Phone.Tap("Scan");
            Phone.Wait(2);
            Assert.False(Shows("Channels Available"));

            // The app's location code tries again every few seconds; Scan works once it has the towers.
            Environment.SetEnvironmentVariable("DALVOTRA_GPS", "40.7128,-74.0060");
            for (double waited = 0; waited < 30 && !Shows("5 Channels Available"); waited += 2)
            {
                Phone.Tap("Scan");
                Phone.Wait(2);
            }
            Assert.True(Shows("5 Channels Available"), Phone.Show());
        }

        [Fact]
        public void ViewTowersShowsTheTowersAroundThePhoneOnTheMapAndAboutTheMetersAddress()
        {
            ConnectTheSlmPro("slmpro-towers@meter.example");
            Phone.Tap("Dalvotra.images.ViewTowersButton.png");
            WaitFor("SPViewTowersPage", 5);
            WaitForText("70 mi", 5);
            // A pin per station with its place (the second channel of a station has none of its own) and the phone's.
            var pins = Phone.Screen().Select(l => l.Text).Where(t => t.StartsWith("(pin ")).OrderBy(t => t).ToList();
            Assert.Equal(new[] { "(pin ABC: 2.7miles)", "(pin CBS: 0.4miles)", "(pin FOX: 2.7miles)", "(pin NBC: 0.4miles)", "(pin PBS: 0.4miles)" },
                pins.Where(p => p.Contains("miles")));

            // About: the meter's Bluetooth address on the Mac Address row.
            Phone.Back();
            WaitFor("SPHomePage", 5);
            Phone.Wait(2);
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("SPAboutPage", 5);
            WaitForText("[row Mac Address | D0:5F:B8:4C:21:07]", 5);
        }
    
        [Fact]
        public void TheSpectrumAnalyzerChartsTheMetersWholeSweepAndFollowsItsSettings()
        {
            ConnectTheSlmPro("slmpro-spectrum@meter.example");
            Phone.Tap("Dalvotra.images.SpectrumAnalyzerButton.png");
            WaitFor("SPSpectrumAnalyzerPage", 5);
            // The meter sweeps 122 to 820 MHz in 6 MHz steps, two to a notification.
            WaitForText(" points, 122..824)", 10);
            // Each sweep is drawn over the last one: a few sweeps on, the chart still holds one sweep's points.
            Phone.Wait(3);
            Assert.True(Shows("(chart Spectrum: 118 points, 122..824)"), Phone.Show());

            // The settings popup: UHF's range, saved, and the next sweeps are of that range alone.
            Phone.Tap("Settings");
            WaitFor("SpectrumConfigPopup", 5);
            Phone.Pick("Quick Settings", "UHF");
            Assert.True(Shows("[picker Start: 450 MHz]"));
            Assert.True(Shows("[picker Stop: 696 MHz]"));
            Phone.Tap("Save");
            WaitFor("SPSpectrumAnalyzerPage", 5);
            WaitForText(" points, 450..696)", 10);
        }

        [Fact]
        public void QuickCompareAtTwoLocationsListsBothInTheSummary()
        {
            ConnectTheSlmPro("slmpro-compare@meter.example");
            Phone.Tap("Dalvotra.images.QuickCompareButton.png");
            WaitFor("SPQuickCompareSummaryPage", 5);
            Phone.Tap("Locations");
            WaitFor("SPQuickComparePage", 5);
            Phone.Type("Location Description", "Kitchen");
            Phone.Tap("Start Scan");
            WaitForText("5 Channels", 10);
            // A second location, scanned where the first was.
            Phone.Tap("New Location");
            Phone.Wait(1);
            Phone.Type("13", "Attic");
            Assert.True(Shows("[entry Location Description: Attic]"));
            Phone.Tap("15");
            Phone.Wait(2);
            Phone.Tap("Summary");
            WaitFor("SPQuickCompareSummaryPage", 5);
            WaitForText("[row Location: Kitchen, 5 Channels]", 5);
            Assert.True(Shows("[row Location: Attic, 5 Channels]"));
        }

        // Saves the settings popup's choices, then closes it (saving leaves it open).
        void SaveAndClose()
        {
            Phone.Tap("Save");
            Phone.Wait(0.5);
            Phone.Tap("Cancel");
            WaitFor("SPSettingsPage", 5);
        }

        [Fact]
        public void TheSettingsChangeWhatTheMeterDoesAndWhatThePagesShow()
        {
            ConnectTheSlmPro("slmpro-settings@meter.example");
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SPSettingsPage", 5);

            // The pre-amplifier and the LTE filter: the meter's amplifier and its filter.
            Phone.Tap("Preamplifier");
            WaitFor("SettingsContainerPopup", 5);
            Phone.Pick("Power pass-through", "High pre-am gain");
            Phone.Pick("No LTE Filters", "612 MHz LTE Filter");
            SaveAndClose();
            Assert.True(Shows("[row Preamplifier | High pre-amp gain]"));
            Assert.True(Shows("[row LTE Filtering | 612 MHz LTE Filter]"));
            Assert.StartsWith("amplifier 15 dB, filter 612 MHz, LTE filter in,", SlmPro.Settings);

            // Energy: 12 V to the antenna on the meter's output, and sleep after 5 minutes.
            Phone.Tap("Sleep When Inactive");
            WaitFor("SettingsContainerPopup", 5);
            Phone.Pick(": Off", "12V");
            Phone.Pick("15 mins", "5 mins");
            SaveAndClose();
            Assert.True(Shows("[row Antenna External Power | 12V]"));
            Assert.True(Shows("[row Sleep When Inactive | FIVE_MINUTES mins]"));
            Assert.EndsWith("antenna power 12 V, sleep code 0x05", SlmPro.Settings);

            // Units, the app's own: power in millivolts.
            Phone.Tap("row Power |");
            WaitFor("SettingsContainerPopup", 5);
            Phone.Pick("Milliwatts", "Millivolts");
            SaveAndClose();
            Assert.True(Shows("[row Power | mV]"));
        }

        [Fact]
        public void TheDashboardReopensASavedSlmProAndSmartWaveOnALaterStartAndListsEachOnce()
        {
            // A first run: the SLM Pro, then the SmartWave, connected from the finder; the dashboard lists each once.
            SignInToTheBluetoothScan("slmpro-dashboard@meter.example");
            WaitForText("[row SLMPro]", 5);
            Phone.Tap("SLMPro");
            WaitFor("SPHomePage", 10);
            Phone.Wait(2);
            Phone.Back();
            WaitFor("BTDeviceFinderPage", 5);
            WaitForText("[row SmartWave | 00171A0B0C0D]", 10);
            Phone.Tap("SmartWave");
            WaitFor("QuickPointStartPage", 40);
            Phone.Wait(1);
            Phone.Tap("Not now, I'll set this up later.");
            WaitFor("SWHomePage", 10);
            Phone.Wait(1);
            Phone.Back();
            WaitFor("GridPage", 5);
            Assert.Single(Phone.Screen(), l => l.Text.Contains("D0:5F:B8:4C:21:07"));
            Assert.Single(Phone.Screen(), l => l.Text.Contains("00171A0B0C0D"));

            // A later start lists both, saved; each opens from its card.
            Phone.Stop();
            Phone.Start();
            WaitFor("GridPage", 40);
            Phone.Tap("D0:5F:B8:4C:21:07");
            WaitFor("SPHomePage", 20);
            Phone.Wait(2);
            Phone.Back();
            WaitFor("GridPage", 5);
            Phone.Tap("00171A0B0C0D");
            WaitFor("QuickPointStartPage", 40);
            Phone.Wait(1);
            Phone.Tap("Not now, I'll set this up later.");
            WaitFor("SWHomePage", 10);
            Phone.Wait(1);
            Phone.Back();
            WaitFor("GridPage", 5);
            // Both connected at once, each listed once.
            Assert.Equal(2, App.deviceManager.GetConnectedDevices().Count);
            Assert.Single(Phone.Screen(), l => l.Text.Contains("D0:5F:B8:4C:21:07"));
            Assert.Single(Phone.Screen(), l => l.Text.Contains("00171A0B0C0D"));
            // The menu keeps the meter among the saved devices.
            OpenTheMenu();
            Assert.True(Shows("[SLM Pro]"));
        }

        [Fact]
        public void TheHdtvTowerFinderButtonOpensTheTowerFinderApp()
        {
            SignInToTheBluetoothScan("slmpro-towerfinder@meter.example");
            WaitForText("[row SLMPro]", 5);
            Phone.Tap("SLMPro");
            WaitFor("SPHomePage", 10);
            int before;
            lock (HeadlessPlatform.Opened)
                before = HeadlessPlatform.Opened.Count;
            Phone.Tap("Dalvotra.images.HDTVTowerFinderButton.png");
            Phone.Wait(1);
            lock (HeadlessPlatform.Opened)
                Assert.Equal(new[] { "wc-hdtv-tower-finder://welcome/" }, HeadlessPlatform.Opened.Skip(before).Select(u => u.ToString()));
            Assert.StartsWith("== SPHomePage", Page);
        }
    }
}
