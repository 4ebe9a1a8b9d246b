using System;
using Xunit;

namespace DalvotraTests
{
    // Adding a device by its code: signed in with no devices, start-up opens the code scanner, and the camera sees
    // DALVOTRA_CAMERA_CODE (the codes of the data file's qr_codes).
    public class CodeScannerTests : PhoneTest, IDisposable
    {
        // A first run is a fresh process: no earlier page's Bluetooth scan is still marked as going on.
        public CodeScannerTests() => Dalvotra.CodeScannerPage.BLECodeScanned = false;

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_CAMERA_CODE", null);
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", null);
            WebApi.Internet = true;
        }

        void ScanFromTheStart(string email, string code, string devices = null)
        {
            Environment.SetEnvironmentVariable("DALVOTRA_CAMERA_CODE", code);
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", devices);
            Registered(email, "secret123");
            StartToTheSignInForm();
            SignIn(email, "secret123");
        }

        bool RegisteredFor(string email, string serial)
        {
            lock (WebApi)
                return WebApi.Registrations.Exists(g => g.Email == email && g.SerialNumber == serial);
        }

        // A ConnecT's code: the network to join and the admin password are read from it; the phone then is on the
        // router's Wi-Fi (the router stand-in at .1, no internet), and Continue logs in to it with that password.
        // It is not a TOGO unit: nothing registers it, and Close goes back to adding a device.
        [Fact]
        public void AConnecTsCodeShowsItsNetworkAndContinueLogsInToTheRouter()
        {
            ScanFromTheStart("scan-connect@example.com", "dpm=dsn=WGC00171A002100#SSID=Dalvotra 2GHZ002100|/pwd.html?pwd=connect2100");
            WebApi.Internet = false;
            WaitForText("Device Network Dalvotra2ghz002100", 10);
            // The admin password read from the code, shown by its first four characters.
            Assert.True(Shows("Administrator Password |CONN"));
            Assert.False(Shows("Continue without scanning"));

            Phone.Tap("Continue");
            WaitForText("You have successfully logged into the ConnecT unit.", 20);
            Assert.False(Shows("Roadlink 4G LTE Data"));
            // Each button of the page ignores taps for a second after the last one.
            Phone.Wait(1.5);
            Phone.Tap("Not Now");
            WaitForText("You have finished setting up the ConnecT unit!", 5);
            Phone.Wait(1.5);
            Phone.Tap("Close");
            WaitFor("AddDevicePage", 10);
        }

        // A ConnecT whose network name is one word: the name is shown as the code has it.
        [Fact]
        public void AConnecTsCodeWithAOneWordNetworkNameShowsThatName()
        {
            ScanFromTheStart("scan-connect-name@example.com", "dpm=dsn=WGC00171A002100#SSID=Dalvotra2GHZ002100|/pwd.html?pwd=connect2100");
            WaitForText("Device Network Dalvotra2GHZ002100", 10);
        }

        // A SmartWave's code names its MAC and type: the app connects to it and registers it as the Bluetooth
        // scan does, then its home page.
        [Fact]
        public void ASmartWavesCodeOpensItsRegistrationAndThenItsHomePage()
        {
            ScanFromTheStart("scan-smartwave@example.com", "00171A0B0C0D smartwave", "smartwave");
            // The registration page registers it (its popups cover the page while it works).
            WaitForText("Product has been successfully registered!", 40);
            WaitFor("QuickPointStartPage", 40);
            Phone.Wait(1);
            Phone.Tap("Not now, I'll set this up later.");
            WaitFor("SWHomePage", 10);
            Assert.True(RegisteredFor("scan-smartwave@example.com", "00171A0B0C0D"));
        }

        [Fact]
        public void ATravelersCodeOpensItsRegistrationAndThenItsHomePage()
        {
            ScanFromTheStart("scan-traveler@example.com", "00171A0E0F10 traveler", "traveler");
            WaitFor("TravRegistration", 20);
            WaitForText("[Continue]", 20);
            Phone.Tap("Continue");
            WaitFor("TravHomePage", 30);
            WaitForText("Stowed", 10);
            Assert.True(RegisteredFor("scan-traveler@example.com", "00171A0E0F10"));
        }

        // A code of no known type: the app says so and the camera looks again; the user can go on without scanning.
        [Fact]
        public void AnUnknownCodeIsNotRecognisedAndTheUserScansAgainOrGoesOnWithoutScanning()
        {
            const string NotRecognised = "The code that was scanned was not recognized. Please double check that the code is a Dalvotra code and try again.";
            ScanFromTheStart("scan-unknown@example.com", "00171A999999 toaster");
            WaitForText(NotRecognised, 15);
            Phone.Tap(NotRecognised);
            WaitFor("CodeScannerPage", 5);
            // The camera looks again and sees the same code.
            WaitForText(NotRecognised, 10);
            Environment.SetEnvironmentVariable("DALVOTRA_CAMERA_CODE", null);
            Phone.Tap(NotRecognised);
            WaitFor("CodeScannerPage", 5);
            Assert.True(Shows("Scan the Code"));
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 10);
        }
    }
}
