using Xunit;

namespace DalvotraTests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void FirstRunAsksForTheTermsThenGoesOnToLoginAndRemembersThem()
        {
            var starting = System.Diagnostics.Stopwatch.StartNew();
            Phone.Start();
            WaitFor("TermsAndConditions");
            // The location lookup the app starts waits for its permissions without holding up the start.
            Assert.True(starting.Elapsed < System.TimeSpan.FromSeconds(6), $"the terms came after {starting.Elapsed}");

            Phone.Tap("Dalvotra.images.AcceptButton.png");
            // Start-up's popup over its page while it checks the internet.
            WaitForText("Setting things up...", 2);
            // Online (the web APIs' stand-in), not signed in and with no devices, start-up goes on to the account page.
            WaitFor("AccountPage");
            WaitForText("[Sign In]", 5);

            Phone.Stop();
            Phone.Start();
            WaitFor("LoginStartUp", 2);
            WaitFor("AccountPage");
        }

        [Fact]
        public void DecliningTheTermsSaysTheyMustBeAccepted()
        {
            Phone.Start();
            WaitFor("TermsAndConditions");

            Phone.Tap("Dalvotra.images.DeclineButton.png");
            WaitFor("PopupPage", 2);
            Assert.True(Shows("You must accept the Terms and Conditions"));

            Phone.Back();
            WaitFor("TermsAndConditions", 2);
            Phone.Tap("Dalvotra.images.AcceptButton.png");
            WaitForText("Setting things up...", 2);
            WaitFor("AccountPage");
        }
    }
}
