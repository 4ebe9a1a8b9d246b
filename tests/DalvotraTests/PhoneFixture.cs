using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalvotra;
using Dalvotra.WebApi;
using Xamarin.Forms.Platform.Android;
using Xunit;

// The app keeps process-wide state (the main-thread queue, App's statics), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalvotraTests
{
    // A phone with fresh app data (HOME) and a GPS fix, as a user's first run.
    public abstract class PhoneTest
    {
        // The web APIs' stand-in, one for the whole run, started before the first phone: the app's HTTPS clients
        // take the proxy and the trusted CA once per process.
        protected static readonly WebApiServer WebApi;

        static PhoneTest()
        {
            var ca = Path.Combine(Path.GetTempPath(), $"dalvotra-test-webapi-{Environment.ProcessId}.pem");
            WebApi = new WebApiServer(ca).Start().UseInThisProcess();
        }

        protected readonly Dalvotra.Phone.Phone Phone = new Dalvotra.Phone.Phone();

        protected PhoneTest()
        {
            var home = Path.Combine(Path.GetTempPath(), "dalvotra-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("DALVOTRA_GPS", "40.7128,-74.0060");
            // A first run is a fresh process: no page of an earlier test's app still listens for the app's messages
            // (an account page left from an offline start would answer a sign-out with its offline notice).
            typeof(Xamarin.Forms.MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // nor an address an earlier test typed for the SmartWave's setup (the app keeps it in a static).
            Dalvotra.SmartWaveViews.QuickPointBasePage.titanTVMethod = "USEGPS";
            // nor the connection of an earlier test's router, which the dashboard would reopen on a Bluetooth unit's disconnect.
            GridPage.currentConnectInformation = new ConnectInformation();
            // The devices are out of their boxes: registered to no one (a serial is one account's) on the one server of the run.
            lock (WebApi)
            {
                WebApi.Registrations.Clear();
                WebApi.UserRegistrations.Clear();
            }
        }

        protected string Page => Phone.Screen()[0].Text;

        protected bool Shows(string text) => Phone.Screen().Any(l => l.Text.Contains(text));

        // Waits (up to the given seconds) until the screen is the named page.
        protected void WaitFor(string page, double seconds = 20)
        {
            for (double waited = 0; waited < seconds && !Page.StartsWith("== " + page); waited += 0.5)
                Phone.Wait(0.5);
            Assert.True(Page.StartsWith("== " + page), $"not on {page}:\n{Phone.Show()}");
        }

        // Waits (up to the given seconds) until the screen shows the text.
        protected void WaitForText(string text, double seconds = 20)
        {
            for (double waited = 0; waited < seconds && !Shows(text); waited += 0.5)
                Phone.Wait(0.5);
            Assert.True(Shows(text), $"not on screen: {text}\n{Phone.Show()}");
        }

        // A first run up to the account page that start-up leaves a user on who is not signed in.
        protected void StartToTheSignInForm()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");
            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitFor("AccountPage", 30);
            WaitForText("[Sign In]");
        }

        // An account the web API knows, as one registered earlier (each test its own: one server serves the run).
        protected void Registered(string email, string password)
        {
            lock (WebApi)
                WebApi.Accounts[email] = new Account { Name = "Ann Lee", Email = email, Phone = "5551234567", Password = password };
        }

        // Signs in on the sign-in form; signed in from start-up with no devices, the app goes on to add one.
        protected void SignIn(string email, string password)
        {
            Phone.Type("Enter username (email address):", email);
            Phone.Type("Enter account password:", password);
            Phone.Tap("Sign In");
            WaitFor("CodeScannerPage", 20);
        }

        // A signed-in user's first run, from start-up's code scanner ("Continue without scanning") to the add-device page.
        protected void SignInToTheAddDevicePage(string email)
        {
            Registered(email, "secret123");
            StartToTheSignInForm();
            SignIn(email, "secret123");
            WaitForText("[Continue without scanning]", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
        }

        // ... and on to the Bluetooth scan.
        protected void SignInToTheBluetoothScan(string email)
        {
            SignInToTheAddDevicePage(email);
            Phone.Tap("Dalvotra.images.BTScanButton.png");
            WaitFor("BTDeviceFinderPage", 5);
        }

        // ... and the Traveler it finds: Continue registers it with the signed-in account, then asks it for its network;
        // its home page shows the dish stowed.
        protected void RegisterTheTravelerToItsHomePage(string email)
        {
            SignInToTheBluetoothScan(email);
            WaitForText("[row Traveler | 00171A0E0F10]", 5);
            Phone.Tap("Traveler");
            WaitFor("TravRegistration", 10);
            WaitForText("[Continue]", 20);
            Phone.Tap("Continue");
            WaitFor("TravHomePage", 30);
            WaitForText("Stowed", 10);
        }

        // The account page that start-up ends on with no internet has no menu button and turns the menu's swipe off,
        // so the side menu is opened in code.
        protected void OpenTheMenu()
        {
            HeadlessPlatform.BeginInvokeOnMainThread(() => App.MasterDetailPage.IsPresented = true);
            Phone.Wait(0.5);
        }

        // A first run to the add-device page: the terms, then start-up (no internet, no devices) ends on the
        // account page, and the side menu's Add Device opens the add-device page when there is no internet.
        protected void OpenAddDevicePage()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");
            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitFor("AccountPage");
            OpenTheMenu();
            Phone.Tap("Add Device");
            WaitFor("AddDevicePage");
        }
    }
}
