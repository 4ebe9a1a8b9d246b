using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace DalvotraTests
{
    // The support and content jobs (policies, contact form, manual, dealers, speed test), against the web APIs' stand-in.
    public class SupportTests : PhoneTest, IDisposable
    {
        public SupportTests() => WebApi.Internet = true;

        public void Dispose() => WebApi.Internet = true;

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
    }
}
