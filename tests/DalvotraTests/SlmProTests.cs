using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Android.Bluetooth.StandIn;
using Dalvotra.Peripherals;
using Xunit;
using Xunit.Abstractions;

namespace DalvotraTests
{
    // The SLM Pro's jobs past its home page, online and signed in, with the phone's position (DALVOTRA_GPS) among
    // the web-API stand-in's TV towers.
    public class SlmProTests : PhoneTest, IDisposable
    {
        readonly ITestOutputHelper output;

        public SlmProTests(ITestOutputHelper output)
        {
            this.output = output;
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "slmpro,smartwave");
        }

        public void Dispose()
        {
        }

        void Dump(string what) => output.WriteLine("---- " + what + "\n" + Phone.Show());

        // Signed in, from start-up's code scanner to the Bluetooth scan, then the SLM Pro to its home page.
        void ConnectTheSlmPro(string email)
        {
            Registered(email, "secret123");
            StartToTheSignInForm();
            SignIn(email, "secret123");
            // On a later start the app has its client token when it asks for the towers around the phone.
            Phone.Stop();
            Phone.Start();
            WaitFor("CodeScannerPage", 40);
            WaitForText("[Continue without scanning]", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
            Phone.Tap("Dalvotra.images.BTScanButton.png");
            WaitFor("BTDeviceFinderPage", 5);
            WaitForText("[row SLMPro]", 5);
            Phone.Tap("SLMPro");
            WaitFor("SPHomePage", 10);
            // The meter's page opens on connection; the app subscribes to its scan data once it has found its services.
            Phone.Wait(3);
        }

        // The line that shows the text (a list row), for what it says beside it.
        string LineWith(string text) => Phone.Screen().Select(l => l.Text).FirstOrDefault(t => t.Contains(text)) ?? "";

        // The views of a kind on screen that the Phone doesn't print as lines (a map's pins, a chart's series).
        List<T> OnScreen<T>() where T : Element
        {
            var found = new List<T>();
            void Walk(Element element)
            {
                if (element is T match)
                    found.Add(match);
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child);
            }
            Walk(Phone.Current);
            return found;
        }

        [Fact]
        public void TheChannelScanListsTheChannelsTheMeterFoundOverTheTowersAroundThePhoneWithTheirLevels()
        {
            ConnectTheSlmPro("slmpro-scan@example.com");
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
        }

        [Fact]
        public void ViewTowersShowsTheTowersAroundThePhoneOnTheMap()
        {
            ConnectTheSlmPro("slmpro-towers@example.com");
            Phone.Tap("Dalvotra.images.ViewTowersButton.png");
            WaitFor("SPViewTowersPage", 5);
            WaitForText("70 mi", 5);
            // A pin per station with its place (the second channel of a station has none of its own) and the phone's.
            var pins = OnScreen<Map>().Single().Pins.Select(p => p.Label + " " + p.Address).OrderBy(p => p).ToList();
            Assert.Equal(new[] { "ABC 2.7miles", "CBS 0.4miles", "FOX 2.7miles", "NBC 0.4miles", "PBS 0.4miles" }, pins.Where(p => p.Contains("miles")));
        }
    }
}
