using System;
using Xunit;

namespace DalvotraTests
{
    // The dashboard (GridPage): a card per saved device, opened by a tap on it; a pull looks for the ConnecT
    // router on the LAN again and shows the dashboard afresh.
    public class DashboardTests : PhoneTest, IDisposable
    {
        public DashboardTests() => Environment.SetEnvironmentVariable("DALVOTRA_BLE", "slmpro,smartwave,traveler");

        public void Dispose() => WebApi.Internet = true;

        // A pull on the dashboard finds the saved router on the LAN again (its saved admin password still valid)
        // and shows a new dashboard with it connected.
        [Fact]
        public void PullingTheDashboardFindsTheRouterAgain()
        {
            // The router, fresh from the factory, has no internet.
            WebApi.Internet = false;
            OpenAddDevicePage();
            Phone.Tap("Dalvotra.images.WiFiScanButton.png");
            WaitFor("Login", 30);
            Phone.Type("Password", "connect2100");
            Phone.Tap("Enter");
            WaitFor("QuickSetup", 20);
            Phone.Tap("No");
            WaitFor("GridPage", 5);
            var pulled = Phone.Current;

            Phone.Pull("1");
            for (int waited = 0; waited < 20 && Phone.Current == pulled; waited++)
                Phone.Wait(0.5);
            Assert.NotSame(pulled, Phone.Current);
            WaitFor("GridPage", 1);
            Assert.True(Shows("[WGC00171A002100 Device Paired Internet WiFi]"));
            Assert.False(Shows("(refreshing)"));
        }
    }
}
