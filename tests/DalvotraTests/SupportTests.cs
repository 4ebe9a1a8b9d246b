using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DalvotraTests
{
    // The support and content jobs (policies, contact form, manual, dealers, speed test) and the SmartWave setup's
    // update lookup, typed position and installation report, against the web APIs' stand-in.
    public class SupportTests : PhoneTest, IDisposable
    {
        public SupportTests() => WebApi.Internet = true;

        public void Dispose()
        {
            WebApi.Internet = true;
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", null);
        }

        // What the app opened (browser, dialler, mail) since the given count.
        static string[] OpenedSince(int count)
        {
            lock (HeadlessPlatform.Opened)
                return HeadlessPlatform.Opened.Skip(count).Select(u => u.ToString()).ToArray();
        }

        static int OpenedCount()
        {
            lock (HeadlessPlatform.Opened)
                return HeadlessPlatform.Opened.Count;
        }

        void WaitUntilOpened(int before, string uri, double seconds = 10)
        {
            for (double waited = 0; waited < seconds && !OpenedSince(before).Contains(uri); waited += 0.5)
                Phone.Wait(0.5);
            Assert.Contains(uri, OpenedSince(before));
        }

        void TapLine(string text, int nth)
        {
            var lines = Phone.Screen();
            Phone.Tap(lines.Select((l, i) => (l, i)).Where(x => x.l.Text == text).ElementAt(nth).i.ToString());
        }

        [Fact]
        public void OpensThePrivacyPolicyAndTheTermsOfUseFromTheTermsAndTheMenu()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");
            // The first run's two "here" links, before the app holds any token.
            int before = OpenedCount();
            TapLine("[here]", 0);
            WaitUntilOpened(before, "https://www.dalvotra.example/legal/privacy-policy");
            Phone.Wait(1);
            TapLine("[here]", 1);
            WaitUntilOpened(before, "https://www.dalvotra.example/legal/terms-of-use");

            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitFor("AccountPage", 30);
            OpenTheMenu();
            before = OpenedCount();
            Phone.Tap("Terms and Conditions");
            WaitUntilOpened(before, "https://www.dalvotra.example/legal/privacy-policy");
        }

        // A first run to the side menu's Support page (the account page that start-up leaves a new user on).
        void OpenSupport()
        {
            StartToTheSignInForm();
            OpenTheMenu();
            Phone.Tap("Support");
            WaitFor("Support", 10);
        }

        [Fact]
        public void SendsAHelpRequestFromTheSupportPageOnceTheFormIsComplete()
        {
            OpenSupport();
            int before = OpenedCount();
            Phone.Tap("1-800-555-0199");
            Phone.Wait(1.2);
            Phone.Tap("help@dalvotra.example");
            Assert.Equal(new[] { "tel:18005550199", "mailto:help@dalvotra.example" }, OpenedSince(before));

            Phone.Wait(1.2);
            Phone.Tap("Submit Help Request");
            WaitForText("Complete Help Request", 15);
            Phone.Type("Enter Name", "Ann Lee");
            Phone.Type("Enter Email Address", "ann.lee@example.com");
            Phone.Type("Enter Phone Number", "5551234567");
            // The form's own checks: with no category and no message, the last failing check's message shows.
            Phone.Tap("Submit");
            WaitForText("A message greater than 5 characters is required", 2);
            Phone.Type(Phone.Screen().FindIndex(l => l.Text.StartsWith("[editor")).ToString(), "My antenna finds no channels.");
            Phone.Wait(1);
            Phone.Tap("Submit");
            WaitForText("A product category must be selected", 2);
            Phone.Pick("Select Product Category", "TV Antennas");
            Phone.Pick("Select Country", "United States");
            Phone.Pick("Select State", "New York");
            Phone.Wait(1);
            Phone.Tap("Submit");
            WaitForText("Your request has been received! You should expect an email confirming that Dalvotra has received your request.", 15);
            lock (WebApi)
                Assert.Contains(WebApi.ContactRequests, c => c.Email == "ann.lee@example.com" && c.Name == "Ann Lee" && c.CategoryId == "2"
                    && c.StateId == "4" && c.Message == "My antenna finds no channels." && c.OriginatedFrom == "app.dalvotra.example");
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("Support", 5);
        }

        string[] Pins() => Phone.Screen().Where(l => l.Text.StartsWith("(pin ")).Select(l => l.Text).ToArray();

        void Reset()
        {
            Phone.Wait(1.2);
            Phone.Tap("Reset");
            WaitForText("[picker Select Search Type: ]", 2);
            Phone.Pick("Select Dealer Type", "RV Dealer");
        }

        [Fact]
        public void FindsDealersByStateNearThePhoneAndNearAnAddress()
        {
            StartToTheSignInForm();
            OpenTheMenu();
            Phone.Tap("Find a Dealer");
            WaitFor("DealerMapPage", 10);
            WaitForText("[picker Select Dealer Type: ]", 15);
            Phone.Pick("Select Dealer Type", "RV Dealer");

            // By state: the RV dealers in New York.
            Phone.Pick("Select Search Type", "Select State or Province");
            Phone.Pick("Select Country", "United States");
            Phone.Pick("picker Select State or Province:", "New York");
            Phone.Tap("Find Dealers");
            WaitForText("[Reset]", 10);
            Assert.Equal(new[] { "(pin Hudson RV Center: 120 West St New York, NY)", "(pin Queens Camping World: 88-10 Queens Blvd Queens, NY)",
                "(pin Capital Region RV: 9 Wolf Rd Albany, NY)" }, Pins());

            // Near the phone (its GPS, in Manhattan): those within 20 miles, nearest first.
            Reset();
            Phone.Pick("Select Search Type", "Use My Current Location");
            // The app sends the miles as typed; the server refuses what is not a number.
            Phone.Type("Within how many miles?", "ten");
            Phone.Tap("Find Dealers");
            WaitForText("There was an issue getting information from the server. Please try again", 10);
            Phone.Wait(1.2);
            Phone.Type("Within how many miles?", "20");
            Phone.Tap("Find Dealers");
            WaitForText("[Reset]", 10);
            Assert.Equal(new[] { "(pin Hudson RV Center: 120 West St New York, NY)", "(pin Queens Camping World: 88-10 Queens Blvd Queens, NY)" }, Pins());

            // Near an address: one the phone's geocoder can't place is refused; a position typed as one is used.
            Reset();
            Phone.Pick("Select Search Type", "Enter Address");
            Phone.Type("Enter address", "Wolf Road, Colonie");
            Phone.Type("Within how many miles?", "25");
            Phone.Tap("Find Dealers");
            WaitForText("A valid location could not be determined from the address entered", 5);
            Phone.Type("Enter address", "42.6526,-73.7562");
            WaitForText("Valid Address", 5);
            Phone.Wait(1.2);
            Phone.Tap("Find Dealers");
            WaitForText("[Reset]", 10);
            Assert.Equal(new[] { "(pin Capital Region RV: 9 Wolf Rd Albany, NY)" }, Pins());

            Reset();
            Phone.Pick("Select Search Type", "Enter Address");
            Assert.Empty(Pins());
            Phone.Tap("Cancel");
            WaitFor("AccountPage", 5);
        }

        [Fact]
        public void TestsTheInternetSpeedWithTheTenMegabytePicture()
        {
            StartToTheSignInForm();
            OpenTheMenu();
            Phone.Tap("Test Internet Speed");
            WaitForText("Would you like to test your internet download speed?", 10);
            Phone.Tap("Yes");
            WaitForText("Your internet download speed is ", 30);
            // The app times the 10 MB download: megabits per second over the time it took.
            var shown = Phone.Screen().First(l => l.Text.StartsWith("Your internet download speed is ")).Text;
            var speed = double.Parse(shown.Substring(32).Replace(" Mb/Sec.", ""), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(speed, 0.01, 1e6);
            Phone.Wait(1.2);
            Phone.Tap("Continue");
            Phone.Wait(1);
            Assert.False(Shows("Your internet download speed is "));
        }

        [Fact]
        public void OpensTheNewestManualOfAProductThatHasOne()
        {
            OpenSupport();
            Phone.Tap("Product Manual");
            WaitForText("[picker Select Product: ]", 15);
            Phone.Tap("Get Manual");
            WaitForText("You must select a product.", 2);

            int before = OpenedCount();
            Phone.Pick("Select Product", "TH-3000 (SmartWave)");
            Phone.Tap("Get Manual");
            WaitUntilOpened(before, "https://files.device-cloud.example/documents/th-3000-owners-manual-2.0.pdf");

            // The router has no manual: the server's list for it is empty, which the app takes as a failed lookup.
            Phone.Wait(1.2);
            WaitForText("[picker Select Product: TH-3000 (SmartWave)]", 5);
            Phone.Pick("Select Product", "CT-2100 (ConnecT)");
            Phone.Tap("Get Manual");
            WaitForText("There was an error communicating with the server. Please try again later.", 15);
            Assert.Single(OpenedSince(before));
            Phone.Wait(1.2);
            Phone.Tap("Continue");
            WaitFor("Support", 5);
        }

        const string SmartWaveOwner = "smartwave.setup@example.com";

        [Fact]
        public void TheSmartWavesSetupLooksUpItsUpdateTakesATypedPositionAndReportsTheInstallation()
        {
            int downloads, reports;
            lock (WebApi)
                (downloads, reports) = (WebApi.UpdateDownloads.Count, WebApi.Reports.Count);
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "smartwave");
            SignInToTheBluetoothScan(SmartWaveOwner);
            WaitForText("[row SmartWave | 00171A0B0C0D]", 5);
            Phone.Tap("SmartWave");
            WaitFor("QuickPointStartPage", 40);
            // The start page looks up the antenna's newest firmware update, its link and its file.
            for (double waited = 0; waited < 10 && !UpdateDownloaded(downloads); waited += 0.5)
                Phone.Wait(0.5);
            Assert.True(UpdateDownloaded(downloads));
            Phone.Wait(1);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("QuickPointSetupPage", 10);
            Phone.Wait(1);
            // A typed position is the address the phone's geocoder resolves; a street name it can't place is refused.
            Phone.Tap("Enter Address Instead");
            WaitFor("SettingsContainerPopup", 5);
            Phone.Tap("switch on");
            Phone.Type("Enter zip or Address", "Empire State Building");
            Phone.Tap("Save");
            WaitForText("The entered address did not provide valid GPS coordinates. Please try entering a valid address.", 5);
            Phone.Wait(1);
            Phone.Type("Enter zip or Address", "40.7484,-73.9857");
            Phone.Wait(0.5);
            Phone.Tap("Save");
            WaitForText("Your entered address (40.7484,-73.9857) will be used during installation.", 20);
            Phone.Wait(1);
            Phone.Tap("Dalvotra.images.NextButtonTextGreen.png");
            WaitFor("SWTabbedScanView", 10);
            // The towers are those around the typed position (two stand at it), and the first channel summary is
            // reported as the installation's.
            WaitForText("(pin ABC: 0.0miles)", 15);
            for (double waited = 0; waited < 10 && !InstallationReported(reports); waited += 0.5)
                Phone.Wait(0.5);
            Assert.True(InstallationReported(reports));
        }

        bool UpdateDownloaded(int since)
        {
            lock (WebApi)
                return WebApi.UpdateDownloads.Skip(since).Contains("th-3000-1.5.0.cyacd");
        }

        bool InstallationReported(int since)
        {
            lock (WebApi)
                return WebApi.Reports.Skip(since).Any(r => r.Kind == "installation" && r.SerialNumber == "00171A0B0C0D" && r.Data.Contains("\"CS\":\"WABC-TV\""));
        }
    }
}
