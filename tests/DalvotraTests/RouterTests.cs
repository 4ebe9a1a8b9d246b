using Xunit;

namespace DalvotraTests
{
    // The ConnecT router on the phone's Wi-Fi: these run in the LAN of stubs/Router/lan.sh (the router stand-in
    // at .1 of the phone's /24; the app finds it from the phone's own address).
    public class RouterTests : PhoneTest, System.IDisposable
    {
        // The phone's only network is the router's LAN, and the router, fresh from the factory, has no internet.
        public RouterTests() => WebApi.Internet = false;

        public void Dispose() => WebApi.Internet = true;

        // The admin password on the router's label (its factory state, stubs/Router/factory.json).
        const string AdminPassword = "connect2100";

        // The Wi-Fi scan finds the router; with no admin password saved yet, the app asks for it.
        void ScanForTheRouter()
        {
            OpenAddDevicePage();
            Phone.Tap("Dalvotra.images.WiFiScanButton.png");
            WaitFor("Login", 30);
        }

        void LogIn()
        {
            Phone.Type("Password", AdminPassword);
            Phone.Tap("Enter");
            WaitFor("GridPage");
            // A router with factory settings offers the quick setup; not now.
            WaitFor("QuickSetup", 5);
            Phone.Tap("No");
            WaitFor("GridPage", 5);
        }

        [Fact]
        public void LoggingInWithTheAdminPasswordSavesTheRouterAndAWrongOneIsRefused()
        {
            ScanForTheRouter();
            Assert.True(Shows("Success! A ConnecT device has been found on the WiFi network"));
            Assert.True(Shows("Please enter Admin Password for ConnecT"));
            Phone.Type("Password", "not-the-password");
            Phone.Tap("Enter");
            Phone.Wait(2);
            Assert.StartsWith("== Login", Page);
            Assert.True(Shows("Invalid Password. Please Try Again."));

            LogIn();
            Assert.True(Shows("WGC00171A002100"));
        }

        [Fact]
        public void TheRouterShowsItsStatus()
        {
            ScanForTheRouter();
            LogIn();
            Phone.Tap("WGC00171A002100");
            WaitFor("ConnectLaunchScreen");
            Assert.True(Shows("ConnecT 4G"));
            Assert.True(Shows("Dalvotra ConnecT WF/4G"));
            Assert.True(Shows("ConnecT: Dalvotra2ghz002100"));
            Assert.True(Shows("Data Remaining: 1.024 GB"));
            Assert.True(Shows("Ver: WGEX-BOTH-20190431"));
            // Out of the box its internet source is Wi-Fi, not yet joined to a network: no signal, and a
            // network scan is offered.
            Assert.True(Shows("Internet Source: WiFi"));
            Assert.True(Shows("Dalvotra.images.WifiSig0x.png"));
            Assert.True(Shows("Dalvotra.images.NetworkScanButton.png"));
        }

        [Fact]
        public void TheNextStartFindsTheSavedRouter()
        {
            ScanForTheRouter();
            LogIn();
            Phone.Stop();
            Phone.Start();
            WaitFor("StartUp");
            WaitFor("GridPage", 30);
            // Its row again shows it connected, with its internet source.
            Assert.True(Shows("[WGC00171A002100 Device Paired Internet WiFi]"));
        }
    }
}
