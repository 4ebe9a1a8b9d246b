/*
 * Tests of the router's settings, updates, shop, support and network pages, each started from a
 * phone that saved the router earlier. The router's server runs on the test network and keeps its
 * state across tests, so the constructor and Dispose both post to its reset endpoint, and
 * RouterCommand changes it before the phone starts. The web API's internet is off, as on the
 * router's Wi-Fi, and only tests that need it turn it on. LaterStartWithTheSavedRouter builds the
 * saved phone's app data once per run and copies it into HOME for each later test. Checks read the
 * router's JSON state, and TapUntilGone and TapUntilShown retry taps that the app ignores in the
 * first second after a popup step.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace DalvotraTests
{
    // The ConnecT router's jobs past its status screen, each from a later start of a phone that saved the router
    // (the nearest start a user has). They run in the LAN of stubs/Router/lan.sh; the one router stand-in serves the
    // whole run, so each test starts it from its factory state and leaves it there (POST /stand-in/factory).
    public class RouterJobsTests : PhoneTest, IDisposable
    {
        /// <summary>
        /// The router's factory admin password: the saved phone logged in with it and RouterCommand
        /// sends it. A test that changes it relies on the reset in Dispose to bring it back.
        /// </summary>
        const string AdminPassword = "connect2100";
        /// <summary>
        /// The serial is the dashboard row's text and part of the log file names below.
        /// </summary>
        const string Serial = "WGC00171A002100";

        /// <summary>
        /// One client for every call to the router; the 10 s timeout makes an unreachable router
        /// fail a test instead of hanging it.
        /// </summary>
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        // The router's address: .1 of the phone's /24 (the LAN lan.sh makes).
        static readonly string Router = "http://" + string.Join(".", NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(a => a.Address).First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString().Split('.').Take(3)) + ".1";

        // The app data of a phone that found the router with the Wi-Fi scan and saved it (made once per run).
        static string savedPhone;

        /// <summary>
        /// The phone is on the router's network with no internet, and the router starts from its
        /// factory state.
        /// </summary>
        public RouterJobsTests()
        {
            WebApi.Internet = false;
            Factory();
        }

        /// <summary>
        /// Puts the internet back for the next test class and leaves the router reset, as the next
        /// test expects.
        /// </summary>
        public void Dispose()
        {
            WebApi.Internet = true;
            Factory();
        }

        // The router stand-in back to its factory state, with another firmware build installed if one is given.
        static void Factory(string firmware = null) =>
            Http.PostAsync(Router + "/stand-in/factory" + (firmware == null ? "" : "?firmware=" + firmware), new StringContent("")).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// The router's full state as JSON; tests index into it by keys such as status,
        /// saved_networks and admin_password.
        /// </summary>
        static JsonNode RouterState() => JsonNode.Parse(Http.GetStringAsync(Router + "/stand-in/state").Result);

        // A command as the router's own API takes it (what a phone did to it earlier).
        static void RouterCommand(string json)
        {
            // The credentials go in the query string, and the router answers a JSON object whose
            // "task" must be "success" or the test fails here.
            var answer = Http.PostAsync(Router + "/cgi-bin/luci/sys_request?luci_username=admin&luci_password=" + AdminPassword,
                new StringContent(json, Encoding.UTF8, "application/json")).Result;
            Assert.Equal("success", (string)JsonNode.Parse(answer.Content.ReadAsStringAsync().Result)["task"]);
        }

        // A later start of a phone that saved the router: the first test of the run makes that phone (its user signed
        // in, then the Wi-Fi scan, the admin password, no quick setup now), the others start from a copy of its app data. What was done to the
        // router meanwhile is done before the start.
        void LaterStartWithTheSavedRouter(Action meanwhile = null, bool toTheDashboard = true)
        {
            // HOME holds the app's data for the phone, so copying it saves or restores the phone's
            // state.
            string home = Environment.GetEnvironmentVariable("HOME");
            // Only the first test that needs the saved phone pays for the sign-in and Wi-Fi scan;
            // savedPhone is static, so later tests in the run reuse it.
            if (savedPhone == null)
            {
                // Signed in at home, then on the router's Wi-Fi (no internet): Continue without scanning, the Wi-Fi scan.
                Registered("router.owner@example.com", "Owner-pass-1");
                // Sign-in needs the web API, so the internet is on for it only and off again
                // before the Wi-Fi scan.
                WebApi.Internet = true;
                StartToTheSignInForm();
                SignIn("router.owner@example.com", "Owner-pass-1");
                WebApi.Internet = false;
                Phone.Tap("Continue without scanning");
                WaitFor("AddDevicePage");
                Phone.Tap("Dalvotra.images.WiFiScanButton.png");
                // The Wi-Fi scan finds the router and asks for its admin password on the Login
                // page.
                WaitFor("Login", 30);
                Phone.Type("Password", AdminPassword);
                Phone.Tap("Enter");
                WaitFor("QuickSetup", 20);
                // Declining quick setup leaves the router in its factory settings with the phone's
                // pairing saved.
                Phone.Tap("No");
                WaitFor("GridPage", 5);
                // The app is stopped before its data is copied, so the copy holds what it saved.
                Phone.Stop();
                // The copy sits next to HOME: a HOME of /x/home is saved to /x/home-saved.
                savedPhone = home + "-saved";
                Copy(home, savedPhone);
            }
            else
                Copy(savedPhone, home);
            // Changes to the router happen before the start, so the app finds them when it first
            // reads the router.
            meanwhile?.Invoke();
            Phone.Start();
            // A caller expecting a popup at start, as the outdated-build test does, stops here
            // instead of waiting for the dashboard.
            if (!toTheDashboard)
                return;
            WaitFor("GridPage", 30);
            // The row reads as paired only after the app reached the router with the saved
            // password.
            WaitForText("[" + Serial + " Device Paired");
        }

        /// <summary>
        /// Mirrors a directory tree by swapping the path prefix and overwrites files that exist.
        /// Files found only in the target stay.
        /// </summary>
        static void Copy(string from, string to)
        {
            foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(from, to));
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(from, to), true);
        }

        // The dashboard row opens the router's status screen.
        void OpenTheRouter(Action meanwhile = null)
        {
            LaterStartWithTheSavedRouter(meanwhile);
            Phone.Tap(Serial);
            // The status screen can take up to 20 s, as it loads the router's status first.
            WaitFor("ConnectLaunchScreen", 20);
            // "Ver: " shows once the router's version is loaded, which means the status has
            // arrived.
            WaitForText("Ver: ");
        }

        // A popup's button that answers only a second after the popup's last step (the app's double-tap guard).
        void TapUntilGone(string button, string page, double seconds = 5)
        {
            // Every pass adds 0.5 s to the budget whether it tapped or waited, so 5 s allows at
            // most 10 passes. Buttons match by prefix, so a label such as "[Continue]" matches
            // "Continue".
            for (double waited = 0; waited < seconds && !Page.StartsWith("== " + page); waited += 0.5)
            {
                if (Phone.Screen().Any(l => l.Text.StartsWith("[" + button)))
                    Phone.Tap(button);
                else
                    Phone.Wait(0.5);
            }
            // Fails the test with the current page when the popup never closed within the budget.
            Assert.StartsWith("== " + page, Page);
        }

        // The router's Advanced Settings page, from its Settings page.
        void OpenAdvancedSettings(Action meanwhile = null)
        {
            OpenTheRouter(meanwhile);
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SettingsPopup");
            Phone.Tap("Dalvotra.images.AdvancedSettings.png");
            WaitFor("AdvancedSettings");
        }

        [Fact]
        public void SavedNetworksAreJoinedEditedAndForgotten()
        {
            // The router joined two networks earlier; it is on the second.
            OpenAdvancedSettings(() =>
            {
                // Two joins with their own resource ids leave two saved networks, and the router
                // on the second.
                RouterCommand("{\"resourceid\":\"1\",\"ConnectToWifi\":{\"SSID\":\"Lakeside Cabin\",\"Key\":\"cabin-porch-7\"}}");
                RouterCommand("{\"resourceid\":\"2\",\"ConnectToWifi\":{\"SSID\":\"Marina Guest\",\"Key\":\"harbor-2024\"}}");
            });
            // The tappable control is the line right below the section's label.
            Phone.Tap(Line("Saved WiFi Networks") + 1 + "");
            WaitFor("SavedNetworkPopup");
            WaitForText("Lakeside Cabin");
            Assert.True(Shows("Marina Guest"));
            // Connect acts on the first saved network, which is why the router then reports it as
            // the one it joins.
            Phone.Tap("Connect");
            WaitForText("The ConnecT is attempting to connect to Lakeside Cabin.");
            Assert.Equal("Lakeside Cabin", (string)RouterState()["status"]["auth"]["sta2ghz"]["ssid"]);
            Phone.Wait(1);
            // Tapping the message's own line dismisses that popup.
            Phone.Tap("The ConnecT is attempting to connect to Lakeside Cabin.");
            WaitFor("SavedNetworkPopup", 5);

            // The second row's edit and delete images.
            int marina = Line("Marina Guest");
            // Searching from the row's line finds that row's edit image, not the first row's.
            Phone.Tap(Phone.Screen().FindIndex(marina, l => l.Text == "[image Dalvotra.images.Edit.png]") + "");
            WaitFor("UpdateWiFiPopup");
            Phone.Type("Update Network Password", "harbor-2025");
            // The priority is stored as the picker's text, which is checked below as
            // "autoconnect".
            Phone.Pick("Select Priority", "SECOND CHOICE");
            Phone.Tap("Accept");
            WaitForText("The network has been updated.");
            TapUntilGone("Continue", "SavedNetworkPopup");
            var saved = RouterState()["saved_networks"].AsArray().First(n => (string)n["ssid"] == "Marina Guest");
            Assert.Equal("harbor-2025", (string)saved["key"]);
            Assert.Equal("SECOND CHOICE", (string)saved["autoconnect"]);

            // The line is found again, because the list was redrawn after the update.
            Phone.Tap(Phone.Screen().FindIndex(Line("Marina Guest"), l => l.Text == "[image Dalvotra.images.Delete.png]") + "");
            WaitFor("ForgetNetworkPopup");
            Phone.Tap("Forget");
            WaitForText("The network has been forgotten.");
            TapUntilGone("Continue", "SavedNetworkPopup");
            // Only the first network remains on the router after forgetting the second.
            Assert.Equal(new[] { "Lakeside Cabin" }, RouterState()["saved_networks"].AsArray().Select(n => (string)n["ssid"]));
            Phone.Tap("Close");
            WaitFor("AdvancedSettings");
            // Reopening the popup proves the app reloads the list and no longer shows the
            // forgotten network.
            Phone.Tap(Line("Saved WiFi Networks") + 1 + "");
            WaitForText("Lakeside Cabin");
            Assert.False(Shows("Marina Guest"));
        }

        [Fact]
        public void TheGpsRateAndReportingOnWiFiOnlyAreSet()
        {
            OpenAdvancedSettings();
            // The factory rate is 300 s, which the page shows as every 5 minutes.
            Assert.True(Shows("Report every 5 minutes"));
            Phone.Tap(Line("GPS") + 1 + "");
            WaitFor("GPSRatePopup");
            Phone.Pick("Select Reporting Rate", "Every 30 Seconds");
            Phone.Tap("Accept");
            WaitForText("The GPS reporting rate has been changed.");
            TapUntilGone("Continue", "AdvancedSettings");
            // The page shows the new rate only after it reloads, which is why this waits up to 10
            // s.
            WaitForText("Report every 30 seconds", 10);

            // The switch for this setting sits on the line above its label, and a single tap on it
            // saves at once.
            Phone.Tap(Line("Report data on Wifi only") - 1 + "");
            WaitForText("The settings have been updated!");
            var gps = RouterState()["status"]["gps"];
            // The router stores the rate in seconds as text: "30" for the picker's 30 seconds.
            Assert.Equal("30", (string)gps["gpsrate"]);
            Assert.Equal("true", (string)gps["wifi_only"]);
        }

        [Fact]
        public void TheRouterReboots()
        {
            OpenAdvancedSettings();
            Phone.Tap("Reboot");
            WaitFor("RebootPopup");
            // Both the page and the popup have a Reboot button; the popup's is the last one on
            // screen.
            Phone.Tap(Phone.Screen().FindLastIndex(l => l.Text == "[Reboot]") + "");
            WaitForText("Please wait while your ConnecT reboots.");
            // The reset before each test puts the router's boot counter at 0, so one reboot reads
            // 1.
            Assert.Equal(1, (int)RouterState()["boots"]);
            TapUntilGone("Continue", "AdvancedSettings");
        }

        [Fact]
        public void AFactoryResetPutsTheSettingsBack()
        {
            // The router joined a network and reports every 30 s.
            OpenAdvancedSettings(() =>
            {
                RouterCommand("{\"resourceid\":\"1\",\"ConnectToWifi\":{\"SSID\":\"Marina Guest\",\"Key\":\"harbor-2024\"}}");
                // A rate of 30 s, so the reset must put it back to 300.
                RouterCommand("{\"resourceid\":\"2\",\"SetGpsRate\":\"yes\",\"GpsRate\":\"30\"}");
            });
            Phone.Tap("Reset");
            WaitFor("FactoryReset");
            // As with Reboot, the last Reset on screen is the popup's confirm button.
            Phone.Tap(Phone.Screen().FindLastIndex(l => l.Text == "[Reset]") + "");
            WaitForText("Please wait while your ConnecT factory resets.");
            var state = RouterState();
            Assert.Empty(state["saved_networks"].AsArray());
            Assert.Equal("300", (string)state["status"]["gps"]["gpsrate"]);
            // The router flags that it is back in its factory settings.
            Assert.Equal("yes", (string)state["status"]["factory_settings"]);
            TapUntilGone("Continue", "AdvancedSettings");
            Phone.Back();
            WaitFor("SettingsPopup");
            Phone.Back();
            WaitFor("ConnectLaunchScreen");
            // The status screen shows the network scan button and no longer the joined network.
            WaitForText("Dalvotra.images.NetworkScanButton.png");
            Assert.False(Shows("Connected to Marina Guest"));
        }

        [Fact]
        public void TheQuickSetupFromTheMenuSetsTheAdminPasswordAndTheNetwork()
        {
            LaterStartWithTheSavedRouter();
            OpenTheMenu();
            Phone.Tap("Quick Setup (ConnecT)");
            WaitFor("QuickSetup");
            Phone.Tap("Yes");
            WaitForText("ConnecT Adminstrator Password");
            Phone.Type("Enter new admin password", "porch-light-7");
            // Next ignores taps for a moment after each step, so this taps until the next page's
            // entry appears.
            TapUntilShown("Next", "[entry Enter new network name (SSID): ]");
            Phone.Type("Enter new network name (SSID)", "Camper Van");
            TapUntilShown("Next", "[entry Enter new network password: ]");
            Phone.Type("Enter new network password", "camper-van-2024");
            TapUntilShown("Next", "Are these ConnecT settings correct?");
            Assert.True(Shows("ConnecT Network Name: Camper Van"));
            // The last step writes everything to the router, which can take up to 20 s.
            TapUntilShown("Yes", "Congrats! Your Dalvotra ConnecT is now ready to keep you connected!", 20);
            var state = RouterState();
            Assert.Equal("porch-light-7", (string)state["admin_password"]);
            Assert.Equal("Camper Van", (string)state["status"]["auth"]["wifi2ghz"]["ssid"]);
            Assert.Equal("camper-van-2024", (string)state["keys"]["wifi2ghz"]);
            // Finishing quick setup clears the router's factory flag.
            Assert.Equal("no", (string)state["status"]["factory_settings"]);
        }

        [Fact]
        public void TheSoftwareAndTheModemAreUpdated()
        {
            // The router is online through its modem, and so is the phone through the router.
            OpenTheRouter(() => RouterCommand("{\"resourceid\":\"1\",\"InternetSource\":\"4g\"}"));
            WebApi.Internet = true;
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("About");
            // The build string of the router's factory firmware, read from the router before any
            // update.
            WaitForText("WGEX-20190431 #3 Fri Jun 28 12:34:56 CDT 2019");
            Phone.Tap("Check for update");
            WaitFor("UpdatePopup");
            Phone.Tap("Yes");
            WaitForText("There is an update available. Would you like to update?");
            Phone.Wait(1);
            Phone.Tap("Yes");
            WaitForText("Your system is updating and will reboot with new software.");
            // The router shows the new software on the About page only after the popup closes.
            TapUntilGone("Continue", "About");

            Phone.Tap("Check for modem update");
            WaitFor("UpdatePopup");
            Phone.Tap("Yes");
            WaitForText("There is an update available. Would you like to update?");
            Phone.Wait(1);
            Phone.Tap("Yes");
            WaitForText("Your modem is updating to the newest software.");
            TapUntilGone("Continue", "About");

            // The status screen, then About again, show the new versions.
            Phone.Back();
            WaitFor("ConnectLaunchScreen");
            // The status screen's version line changes once both updates are in.
            WaitForText("Ver: WGEX-BOTH-20200115");
            Phone.Tap("Dalvotra.images.AboutButton.png");
            WaitFor("About");
            WaitForText("WGEX-20200115 #1 Wed Jan 15 10:20:30 CST 2020");
            Assert.True(Shows("RHL75xx.A.2.15.151600.201809201422.x7160_3"));
        }

        [Fact]
        public void BuyDataOpensTheShopForTheRoutersSim()
        {
            OpenTheRouter();
            // Counts the links the app asked the platform to open; the list is shared with the
            // app's threads, so it is read under its own lock.
            int Opened()
            {
                lock (Xamarin.Forms.Platform.Android.HeadlessPlatform.Opened)
                    return Xamarin.Forms.Platform.Android.HeadlessPlatform.Opened.Count;
            }
            int before = Opened();
            // Not online yet: the shop needs the internet.
            Phone.Tap("Dalvotra.images.ShopButton.png");
            // With no internet, the shop button shows this error and opens nothing.
            WaitForText("No internet connection. Check your network and try again.");
            Phone.Back();
            WaitFor("ConnectLaunchScreen", 5);
            // The count is unchanged, so no link was opened for the first tap.
            Assert.Equal(before, Opened());

            // On its 4G link, the phone has internet through the router.
            RouterCommand("{\"resourceid\":\"1\",\"InternetSource\":\"4g\"}");
            WebApi.Internet = true;
            Phone.Wait(1);
            Phone.Tap("Dalvotra.images.ShopButton.png");
            // Polls up to 10 s for the app to open the shop link.
            for (int waited = 0; waited < 20 && Opened() == before; waited++)
                Phone.Wait(0.5);
            // Skip(before) leaves only the links opened by this tap; Single requires exactly one,
            // which carries the router's SIM number.
            lock (Xamarin.Forms.Platform.Android.HeadlessPlatform.Opened)
                Assert.Equal("https://shop.example/Merchant5/merchant.mvc?Screen=connect&iccid=8901260000000021001",
                    Xamarin.Forms.Platform.Android.HeadlessPlatform.Opened.Skip(before).Single().ToString());
        }

        [Fact]
        public void TheHintsCarouselGoesBackToTheStatusScreen()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.InfoButtonWhite.png");
            WaitFor("CarouselHints");
            // Six hints, each with its back button; the last one's goes back.
            var backs = Phone.Screen().Select((l, i) => (l, i)).Where(x => x.l.Text == "[image Dalvotra.images.BackButtonWhite.png]").ToList();
            // Each of the six hint pages has its own back image, all on screen at once.
            Assert.Equal(6, backs.Count);
            // The last back image is the one that returns to the status screen.
            Phone.Tap(backs.Last().i + "");
            WaitFor("ConnectLaunchScreen");
            // The factory version string shows that the status screen was reloaded.
            WaitForText("Ver: WGEX-BOTH-20190431");
        }

        [Fact]
        public void TheHealthCheckDownloadsTheRoutersLogAndSendsItWithAHelpRequest()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.SupportButton.png");
            WaitFor("Support");
            Phone.Tap("Health Check");
            WaitFor("HealthCheck");
            Phone.Tap("Download Logs");
            WaitFor("DownloadLogPopup");
            Phone.Tap("Yes");
            WaitForText("The log file has successfully downloaded. Would you like to fill out the support request to Dalvotra Support?");
            // The download lands in the phone's Download folder under HOME, named after the
            // router's serial.
            string log = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "sdcard", "Download", "syslog-" + Serial + ".log");
            // The router's log records the status request the app made while opening it.
            Assert.Contains("GET /cgi-bin/luci/sys_status", File.ReadAllText(log));
            // The help request goes over the phone's internet.
            WebApi.Internet = true;
            Phone.Wait(1);
            Phone.Tap("Yes");
            WaitFor("ContactUsPage");
            WaitForText("Complete Help Request");
            Phone.Type("Enter Name", "Ann Lee");
            Phone.Type("Enter Email Address", "router.owner@example.com");
            Phone.Type("Enter Phone Number", "5551234567");
            // The message box has no label to tap by, so it is found by its "[editor" line.
            Phone.Type(Phone.Screen().FindIndex(l => l.Text.StartsWith("[editor")).ToString(), "My ConnecT drops its 4G link.");
            Phone.Pick("Select Product Category", "ConnecT Wi-Fi/4G Router");
            Phone.Wait(1);
            Phone.Tap("Submit");
            WaitForText("Your request has been received!", 15);
            lock (WebApi)
            {
                // The last request from this email is the one just sent.
                var sent = WebApi.ContactRequests.Last(c => c.Email == "router.owner@example.com");
                Assert.StartsWith("My ConnecT drops its 4G link.", sent.Message);
                // The log is attached under a .bin name, while the file on the phone ends in .log.
                Assert.Contains("GET /cgi-bin/luci/sys_status", sent.Attachments["syslog-" + Serial + ".bin"]);
            }
        }

        [Fact]
        public void AnOutdatedRouterOpensItsOwnWebPage()
        {
            // The router has one of the builds the app knows as outdated.
            LaterStartWithTheSavedRouter(() => Factory("WGEX-BOTH-20181031"), toTheDashboard: false);
            WaitForText("Your ConnecT software is out of date and needs to be updated.", 30);
            // Tapping the warning's text dismisses it and leaves the dashboard.
            TapUntilGone("Your ConnecT software is out of date and needs to be updated.", "GridPage");
            Phone.Tap(Serial);
            // An outdated router opens a page with the router's own web UI instead of the app's
            // status screen.
            WaitFor("DalvotraConnect");
            // The page shows the router's web UI in its web view.
            Assert.True(Shows($"(web {Router})"), Phone.Show());
        }

        /// <summary>
        /// Taps the button until the text shows, at most 5 s by default. The button must match its
        /// label exactly, unlike TapUntilGone's prefix match.
        /// </summary>
        void TapUntilShown(string button, string text, double seconds = 5)
        {
            for (double waited = 0; waited < seconds && !Shows(text); waited += 0.5)
            {
                if (Phone.Screen().Any(l => l.Text == "[" + button + "]"))
                    Phone.Tap(button);
                else
                    Phone.Wait(0.5);
            }
            Assert.True(Shows(text), $"not on screen: {text}\n{Phone.Show()}");
        }

        /// <summary>
        /// Index of the first line with exactly this text, or -1 if the screen has none.
        /// </summary>
        int Line(string text) => Phone.Screen().FindIndex(l => l.Text == text);

        [Fact]
        public void JoiningAHotspotTakesItsKeyAndTheStatusShowsTheConnection()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.NetworkScanButton.png");
            WaitForText("[picker Select WiFi Network: ]", 20);
            // Picker items show the signal strength, the name and a lock for a secured network.
            Phone.Pick("Select WiFi Network", "81%  Marina Guest  🔒");
            Phone.Type("Enter network password", "not-the-key");
            Phone.Tap("Accept");
            WaitForText("There was an error communicating to the device. Please try again later.");
            // A wrong key leaves the router's station network name empty.
            Assert.Equal("", (string)RouterState()["status"]["auth"]["sta2ghz"]["ssid"]);
            TapUntilGone("Continue", "ConnectLaunchScreen");

            Phone.Tap("Dalvotra.images.NetworkScanButton.png");
            WaitForText("[picker Select WiFi Network: ]", 20);
            Phone.Pick("Select WiFi Network", "81%  Marina Guest  🔒");
            Phone.Type("Enter network password", "harbor-2024");
            Phone.Tap("Accept");
            WaitForText("Your device has connected to Marina Guest.", 30);
            TapUntilGone("Continue", "ConnectLaunchScreen");
            WaitForText("Connected to Marina Guest");
            Assert.True(Shows("Internet Source: WiFi"));
            Assert.True(Shows("Dalvotra.images.WifiSig3.png"));
            var state = RouterState();
            Assert.Equal("Marina Guest", (string)state["status"]["auth"]["sta2ghz"]["ssid"]);
            // The first saved network holds the key that worked.
            Assert.Equal("harbor-2024", (string)state["saved_networks"][0]["key"]);
        }

        [Fact]
        public void SwitchingTheInternetSourceTo4GConnectsThroughTheModem()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.InternetSourceButton.png");
            WaitForText("[picker Select Internet Source: ]");
            Phone.Pick("Select Internet Source", "4G");
            Phone.Tap("Accept");
            WaitForText("The internet source has been changed to 4G.");
            // Choosing 4G sets the router's policy to its modem only.
            Assert.Equal("wwan_only", (string)RouterState()["status"]["policy"]);
            TapUntilGone("Continue", "ConnectLaunchScreen");
            WaitForText("Internet Source: 4G");
            Assert.True(Shows("Connected to Dalvotra FreedomGO"));
            // The status screen shows the modem's network and its signal image.
            Assert.True(Shows("Dalvotra.images.4gSig3.png"));
        }

        [Fact]
        public void The24GHzNetworkGetsANewNameAndTheGuestNetworkIsTurnedOn()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SettingsPopup");
            Phone.Tap(Line("2.4 GHz Network") + 1 + "");
            WaitFor("ChangeNetworkInfoPopup");
            // A name of three letters is refused.
            Phone.Type("Enter new network name (SSID)", "Abc");
            Phone.Tap("Accept");
            WaitForText("SSID must be at least 4 characters.", 5);
            Phone.Wait(1);
            Phone.Type("Enter new network name (SSID)", "Camper Van");
            Phone.Tap("Accept");
            WaitForText("The network information has been changed.");
            TapUntilGone("Continue", "SettingsPopup");

            Phone.Tap(Line("2.4 GHz Guest Network") + 1 + "");
            WaitFor("ChangeNetworkInfoPopup");
            // The guest network starts off; tapping its switch turns it on.
            Phone.Tap(Phone.Screen().FindIndex(l => l.Text == "[switch off]") + "");
            Phone.Tap("Accept");
            WaitForText("The network information has been changed.");
            TapUntilGone("Continue", "SettingsPopup");
            var auth = RouterState()["status"]["auth"];
            Assert.Equal("Camper Van", (string)auth["wifi2ghz"]["ssid"]);
            // The router stores the guest network as not disabled.
            Assert.Equal("false", (string)auth["guest2ghz"]["disabled"]);
            Phone.Back();
            WaitFor("ConnectLaunchScreen");
            // The status screen shows the new network name.
            WaitForText("ConnecT: Camper Van");
        }

        [Fact]
        public void ANewAdminPasswordOpensTheRouterAtTheNextStart()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SettingsPopup");
            Phone.Tap(Line("Admin Password") + 1 + "");
            WaitFor("ChangeAdminPopup");
            // Three characters, one short of the required four.
            Phone.Type("Enter new admin password", "abc");
            Phone.Tap("Accept");
            WaitForText("You must enter a password of at least 4 characters.", 5);
            Phone.Wait(1);
            Phone.Type("Enter new admin password", "porch-light-7");
            Phone.Tap("Accept");
            WaitForText("The admin password has been changed.");
            Assert.Equal("porch-light-7", (string)RouterState()["admin_password"]);
            TapUntilGone("Continue", "SettingsPopup");
            // The settings popup shows the new password once it reloads.
            WaitForText("porch-light-7", 10);

            // Back on the dashboard, a refresh finds the router and opens it with the new password.
            Phone.Back();
            WaitFor("ConnectLaunchScreen");
            Phone.Back();
            WaitFor("GridPage");
            // Pulling the dashboard row refreshes it, and the app reaches the router with the
            // changed password.
            Phone.Pull(Serial);
            WaitForText("[" + Serial + " Device Paired", 30);
            Assert.StartsWith("== GridPage", Page);
            Phone.Tap(Serial);
            WaitFor("ConnectLaunchScreen", 20);
            // The network name is still the factory one; the row opens because the app now uses
            // the new password.
            WaitForText("ConnecT: Dalvotra2ghz002100");
        }

        [Fact]
        public void TheRouterTakesANewIPAddress()
        {
            OpenTheRouter();
            Phone.Tap("Dalvotra.images.SettingsButton.png");
            WaitFor("SettingsPopup");
            Phone.Tap("Dalvotra.images.AdvancedSettings.png");
            WaitFor("AdvancedSettings");
            string address = Router.Substring("http://".Length, Router.Length - "http://".Length - 1) + "5";
            // This entry is two lines below its label.
            Phone.Tap(Line("IP Address") + 2 + "");
            WaitFor("ChangeIPAddressPopup");
            Phone.Type("Enter new IP address", "not.an.address");
            Phone.Tap("Accept");
            // An invalid address leaves the popup open with its entry empty, and nothing is sent
            // to the router.
            WaitForText("[entry Enter new IP address. eg (192.168.0.1): ]", 5);
            // The router's LAN address is still unset after the refused entry.
            Assert.Equal("", (string)RouterState()["lan_address"]);
            Phone.Wait(1);
            Phone.Type("Enter new IP address", address);
            Phone.Tap("Accept");
            WaitForText("The IP address has been changed.");
            Assert.Equal(address, (string)RouterState()["lan_address"]);
            TapUntilGone("Continue", "AdvancedSettings");
            // The Advanced Settings page shows the new address once it reloads.
            WaitForText(address, 10);
        }
    }
}
