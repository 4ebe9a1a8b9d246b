using System;
using System.Globalization;
using System.Linq;
using Dalvotra.Peripherals;
using Xunit;

namespace DalvotraTests
{
    // The Traveler's jobs past its home page, on the Traveler stand-in (stubs/Peripherals/Traveler.cs), which is one
    // unit for the whole run: each test starts from a unit as it left the factory, registered to no one. (Its PIN step,
    // for a Traveler another account registered, is RegisteredProductsTests'.)
    public class TravelerTests : PhoneTest, IDisposable
    {
        static readonly Traveler Unit = (Traveler)Nearby.Device("traveler");

        public TravelerTests()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "traveler");
            Unit.Restore();
        }

        // The Traveler is left as new.
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_TRAVELER_FIRMWARE", null);
            Unit.Restore();
        }

        void OpenSettings()
        {
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("TravSettingsPage", 5);
        }

        // Taps the n-th (from 0) tappable line that shows the text.
        void TapNth(string text, int n)
        {
            var lines = Phone.Screen();
            var matching = lines.FindAll(l => l.Tap != null && l.Text.Contains(text));
            Phone.Tap(lines.IndexOf(matching[n]).ToString());
        }

        // The elevation the home page shows for the stand-in's dish.
        static string Elevation() => "EL: " + (Unit.Angles[1] / 100.0).ToString("0.00", CultureInfo.InvariantCulture);

        // Searches from the home page with the phone's position: the dish points at the primary target satellite.
        void Search(string targets)
        {
            Phone.Tap("Dalvotra.images.SearchButton.png");
            WaitFor("TravSearchPopup", 5);
            Assert.True(Shows("Target Satellites: " + targets));
            Phone.Tap("Search");
            WaitFor("TravHomePage", 10);
            WaitForText("Antenna Raised", 10);
            Assert.NotEqual(0, Unit.Angles[1]);
            WaitForText(Elevation(), 5);
        }

        [Fact]
        public void RaiseTheDishToAnElevation()
        {
            RegisterTheTravelerToItsHomePage("trav-raise@example.com");
            OpenSettings();
            Phone.Tap("Raise");
            WaitFor("TravInstallAntennaPopup", 5);
            Assert.True(Shows("13 degrees"));
            // The slider's middle tick is 45 degrees.
            var slider = Phone.Screen().FindIndex(l => l.Text.StartsWith("[slider"));
            Phone.Type(slider.ToString(), "40");
            WaitForText("45 degrees", 2);
            // The popup waits while the ODU reports the command in progress, then checks where the dish ended up.
            Phone.Tap("Adjust");
            WaitForText("Adjusting elevation to 45 degrees...", 2);
            WaitForText("The elevation has been adjusted to 45 degrees", 20);
            Assert.Equal(new[] { 0, 4500, 0 }, Unit.Angles);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("TravSettingsPage", 5);
            Phone.Back();
            WaitFor("TravHomePage", 5);
            WaitForText("EL: 45.00", 5);
            WaitForText("Antenna Raised", 5);
        }

        [Fact]
        public void CalibrateTheElevation()
        {
            RegisterTheTravelerToItsHomePage("trav-elcal@example.com");
            OpenSettings();
            Phone.Tap("Go");
            WaitFor("TravElCalPopup", 5);
            Phone.Tap("Calibrate");
            WaitForText("Calibrating the elevation...", 2);
            // The dish rises to its backstop; the user confirms it is there, and the ODU takes it as its reference.
            WaitForText("Is the antenna in the backstop position?", 15);
            Assert.Equal(7000, Unit.Angles[1]);
            Assert.False(Unit.ElevationCalibrated);
            Phone.Wait(1);
            Phone.Tap("Yes");
            WaitForText("Confirming...", 2);
            WaitFor("TravSettingsPage", 10);
            Assert.True(Unit.ElevationCalibrated);
            // Then it stows.
            Phone.Back();
            WaitFor("TravHomePage", 5);
            WaitForText("EL: 0.00", 10);
            WaitForText("Stowed", 5);
        }

        [Fact]
        public void ChangeTheAntennaType()
        {
            RegisterTheTravelerToItsHomePage("trav-antenna@example.com");
            OpenSettings();
            TapNth("Dalvotra.images.Edit.png", 0);
            WaitFor("TravChangeAntennaPopup", 5);
            Phone.Pick("Select Antenna Type", "DISH WESTERN ARC");
            Phone.Tap("Save");
            WaitForText("Changing the Antenna Type...", 2);
            // The ODU restarts as the new type; the popup reads it back.
            WaitForText("The antenna type has been changed.", 40);
            Assert.Equal(0xC, Unit.AntennaId);
            WaitFor("TravSettingsPage", 10);
            Assert.True(Shows("DISH WESTERN ARC"));
            Assert.True(Shows("Dish 110, 119, 129"));
            Phone.Back();
            WaitFor("TravHomePage", 5);
            Assert.Equal("DISH WESTERN ARC", Phone.Screen()[1].Text);
            Assert.True(Shows("SK2DISH WA - Multi-Sat"));
            // The next search is for the new type's satellites.
            Search("119, 110, 129");
            Assert.Equal(new[] { 11900, 11000, 12900 }, Unit.Satellites);
        }

        [Fact]
        public void SaveASearchModeForTheNextSearch()
        {
            RegisterTheTravelerToItsHomePage("trav-searchmode@example.com");
            OpenSettings();
            TapNth("Dalvotra.images.Edit.png", 1);
            WaitFor("TravSearchModePopup", 5);
            Phone.Pick("Select Search Mode", "Manual Satellite Search");
            Phone.Pick("Select Target Satellite(s)", "DISH 129 MANUAL SEARCH");
            Phone.Tap("Accept");
            WaitForText("Changing the Search Mode...", 2);
            WaitFor("TravSettingsPage", 10);
            Assert.True(Shows("Manual Satellite Search"));
            Assert.True(Shows("Dish 129"));
            // The unit keeps the satellites; the dish stays stowed until the next search.
            Assert.Equal(new[] { 12900, 0, 0 }, Unit.Satellites);
            Assert.Equal(new[] { 0, 0, 0 }, Unit.Angles);
            Phone.Back();
            WaitFor("TravHomePage", 5);
            WaitForText("Stowed", 5);
            Search("129");
            Assert.Equal(12900, Unit.Satellites[0]);
            Assert.True(Shows("SK2SWM3 - Manual 129"));
        }

        [Fact]
        public void JoinAProtectedNetworkThenAnOpenOne()
        {
            RegisterTheTravelerToItsHomePage("trav-wifi@example.com");
            Phone.Tap("Dalvotra.images.SetupWiFiButton.png");
            WaitFor("TravWifiSetupOverviewPage", 5);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("TravWifiSetupPage", 5);
            WaitForText("[row 31 | Cabin 12 | WPA2 AES]", 10);
            Assert.True(Shows("[row 47 | Marina Guest | Open]"));
            Phone.Tap("Cabin 12");
            WaitForText("Network: Cabin 12", 2);
            Phone.Wait(1);
            // A wrong password is refused.
            Phone.Type("Enter network password", "southwoods");
            Phone.Tap("Accept");
            WaitForText("There was an issue connecting to the network. Please check the password and try again.", 10);
            Assert.Null(Unit.Joined);
            Phone.Wait(1);
            Phone.Tap("Back to WiFi");
            Phone.Wait(1);
            Phone.Type("Enter network password", "northwoods");
            Phone.Tap("Accept");
            WaitFor("TravWifiSetupCheckPage", 10);
            WaitForText("Your device is connected to the Cloud.", 10);
            Assert.Equal("Cabin 12", Unit.Joined);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("TravHomePage", 5);

            // An open network has no password box, and joins without one.
            Phone.Tap("Dalvotra.images.SetupWiFiButton.png");
            WaitFor("TravWifiSetupOverviewPage", 5);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("TravWifiSetupPage", 5);
            WaitForText("Select a WiFi network", 10);
            Phone.Tap("Marina Guest");
            WaitForText("Network: Marina Guest", 2);
            Assert.False(Shows("Enter network password"));
            Phone.Wait(1);
            Phone.Tap("Accept");
            WaitFor("TravWifiSetupCheckPage", 10);
            WaitForText("Your device is connected to the Cloud.", 10);
            Assert.Equal("Marina Guest", Unit.Joined);
        }

        [Fact]
        public void ChangeThePowerMode()
        {
            RegisterTheTravelerToItsHomePage("trav-power@example.com");
            Phone.Tap("Dalvotra.images.PowerModeButton2.png");
            WaitFor("TravPowerOffPopup", 5);
            Assert.True(Shows("[picker Select Power Mode: Normal Mode]"));
            Phone.Pick("Select Power Mode", "Travel Mode");
            Phone.Tap("Accept");
            WaitForText("Changing the power mode...", 2);
            WaitFor("TravHomePage", 10);
            Assert.Equal(2, Unit.PowerMode);
        }

        [Fact]
        public void UpdateTheIduAndOduFirmware()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_TRAVELER_FIRMWARE", "3.3.0,2.4.0");
            RegisterTheTravelerToItsHomePage("trav-update@example.com");
            // Stowed first, as the update check asks.
            Phone.Tap("Dalvotra.images.StowButton.png");
            WaitFor("TravStowPopup", 5);
            Phone.Tap("Stow");
            WaitFor("TravHomePage", 10);
            WaitForText("App: Stow", 5);
            // The unit learns of updates over its own Wi-Fi, which has joined no network yet.
            Phone.Tap("Dalvotra.images.UpdateButton.png");
            WaitFor("TravUpdateCheckPage", 5);
            WaitForText("Unable to connect to Cloud and AWS", 25);
            Phone.Tap("Configure WiFi");
            WaitFor("TravWifiSetupOverviewPage", 5);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("TravWifiSetupPage", 5);
            WaitForText("Lakeside RV Park", 10);
            Phone.Tap("Lakeside RV Park");
            Phone.Wait(1);
            Phone.Type("Enter network password", "campfire42");
            Phone.Tap("Accept");
            // Joined, the setup goes back to the update check, which knows the dish is stowed (no warning popup).
            WaitFor("TravUpdateCheckPage", 20);
            WaitForText("Update available. Press continue to configure update.", 25);
            Assert.Equal("== TravUpdateCheckPage", Page);
            Assert.True(Shows("IDU Update Available"));
            Assert.True(Shows("ODU Update Available"));
            Phone.Tap("Continue");
            WaitFor("TravUpdateConfigurePage", 5);
            Assert.True(Shows("IDU: 3.2.1 -> 3.3.0"));
            Phone.Wait(1);
            // The IDU's check box, then Continue: it downloads, installs and restarts, and the app reconnects.
            Phone.Tap("Update IDU Only");
            Assert.True(Shows("[check Update IDU Only: on]"));
            Phone.Tap("Continue");
            WaitFor("TravUpdatePage", 5);
            WaitForText("Downloading IDU update...", 10);
            WaitForText("Waiting for IDU to reboot...", 20);
            WaitForText("Update completed.", 60);
            Assert.Equal("3.3.0", Unit.IduVersion);
            Phone.Tap("Done");
            WaitFor("TravHomePage", 5);

            // Then the ODU: the home page checks for updates a moment after it shows.
            WaitForText("App: Stow", 10);
            WaitForText("[image Dalvotra.images.UpdateNeededButton.png]", 10);
            Phone.Tap("Dalvotra.images.UpdateNeededButton.png");
            WaitFor("TravUpdateCheckPage", 5);
            WaitForText("ODU Update Available", 25);
            Assert.True(Shows("IDU is up-to-date"));
            Assert.True(Shows("Current Version: 3.3.0"));
            Phone.Tap("Continue");
            WaitFor("TravUpdateConfigurePage", 5);
            Assert.True(Shows("ODU: 2.3.14 -> 2.4.0"));
            Phone.Wait(1);
            Phone.Tap("Update ODU Only");
            Phone.Tap("Continue");
            WaitFor("TravUpdatePage", 5);
            WaitForText("Downloading ODU update...", 10);
            WaitForText("Update completed. Waiting for ODU to reboot...", 20);
            WaitForText("[Done]", 20);
            Assert.Equal("2.4.0", Unit.OduVersion);
            Phone.Tap("Done");
            WaitFor("TravHomePage", 5);
        }

        [Fact]
        public void AboutShowsWhatTheUnitReports()
        {
            RegisterTheTravelerToItsHomePage("trav-about@example.com");
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("TravAboutPage", 5);
            var lines = Phone.Screen().Select(l => l.Text.Trim()).ToList();
            string Row(string name) => lines[lines.IndexOf(name) + 1];
            Assert.Equal("00171A0E0F10", Row("Serial #"));
            Assert.Equal("101, 99, 103", Row("Satellites"));
            Assert.Equal(Unit.IduVersion, Row("IDU Application Software Version"));
            Assert.Equal(Unit.OduVersion, Row("ODU Application Software Version"));
            Assert.Equal("DIRECTV", Row("Antenna ID"));
            Phone.Tap("Dalvotra.images.BackButtonWhite.png");
            WaitFor("TravHomePage", 5);
        }

        [Fact]
        public void AdjustTheDishWithTheArrows()
        {
            RegisterTheTravelerToItsHomePage("trav-adjust@example.com");
            OpenSettings();
            TapNth("Adjust", 0);
            // The stowed dish is below the safe angle.
            WaitForText("The unit is below the safe angle!", 5);
            Phone.Tap("Adjust Anyway");
            WaitFor("TravAdjustPage", 5);
            Phone.Pick("Select movement increment in degrees", "5");
            Phone.Wait(1);
            // Up raises the elevation by the increment; the page waits until the angles stop changing.
            Phone.Tap("Dalvotra.images.Arrow.png");
            WaitForText("Adjusting antenna...", 2);
            WaitFor("TravAdjustPage", 20);
            Assert.Equal(new[] { 0, 500, 0 }, Unit.Angles);
            WaitForText("5.00", 5);
        }

        [Fact]
        public void DisconnectFromTheHomePage()
        {
            RegisterTheTravelerToItsHomePage("trav-disconnect@example.com");
            Phone.Tap("Dalvotra.images.DisconnectButton.png");
            WaitForText("Device Disconnected", 5);
            WaitFor("GridPage", 10);
            Assert.True(Shows("[00171A0E0F10 Device Paired]"));
            Assert.True(Unit.Advertising);
        }
    }
}
