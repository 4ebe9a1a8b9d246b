/*
 * Drives the app's account flows end to end on the test phone, against the WebApi server the tests
 * host: creating an account, refusing a wrong password and then accepting the right one, keeping a
 * session across restarts until the server drops its token, signing out, and resetting a forgotten
 * password. Each test walks from start-up to the sign-in form, then taps and types by on-screen
 * labels and waits for a page or a message before its next step. Where a test reads or changes the
 * server's sessions, it does so on WebApi.Tokens under a lock on WebApi.
 */
using System.Linq;
using Dalvotra.WebApi;
using Xunit;

namespace DalvotraTests
{
    // The account jobs, against the web APIs' stand-in.
    public class AccountTests : PhoneTest
    {
        [Fact]
        public void CreatesAnAccountFromTheSignInForm()
        {
            StartToTheSignInForm();

            Phone.Tap("Don't have an account? Create one");
            WaitFor("RegisterPage", 2);
            Phone.Type("Enter Email Address:", "new.user@example.com");
            Phone.Type("Enter Name:", "New User");
            Phone.Type("Enter password:", "secret123");
            Phone.Type("Enter Phone Number:", "5551234567");
            Phone.Type("Re-enter password:", "secret123");
            Phone.Tap("Submit");
            WaitForText("You have successfully created a Dalvotra account!", 10);

            // The app's buttons stay locked for a second after a tap, as a user's next one comes later.
            Phone.Wait(1);
            // Continue leads back to the sign-in form, which the bracketed label of its Sign In
            // button confirms.
            Phone.Tap("Continue");
            WaitForText("[Sign In]", 5);
        }

        [Fact]
        public void SignsInWithItsOwnPasswordOnly()
        {
            // The account exists on the server before the app starts, so the first attempt is
            // refused for its wrong password and not for an unknown address.
            Registered("signin@example.com", "secret123");
            StartToTheSignInForm();

            Phone.Type("Enter username (email address):", "signin@example.com");
            Phone.Type("Enter account password:", "wrong-password");
            Phone.Tap("Sign In");
            WaitForText("Could not login. Please check your username and password and try again.", 10);

            Phone.Wait(1);
            Phone.Type("Enter account password:", "secret123");
            Phone.Tap("Sign In");
            // Signed in from start-up with no devices, the app goes on to add one.
            WaitFor("CodeScannerPage", 20);
        }

        [Fact]
        public void StartUpTakesASignedInUserOnUntilTheSessionEnds()
        {
            Registered("session@example.com", "secret123");
            StartToTheSignInForm();
            SignIn("session@example.com", "secret123");

            // A restart with a stored session passes through LoginStartUp and goes straight on to
            // the scanner, without showing the sign-in form again.
            Phone.Stop();
            Phone.Start();
            WaitFor("LoginStartUp", 2);
            WaitFor("CodeScannerPage", 30);

            // The server ends the session (as when it expires): the next start asks the user to sign in again.
            Phone.Stop();
            // ToList collects this user's tokens before any is removed, so the removal does not
            // alter the sequence being walked; the lock on WebApi keeps the server from using
            // Tokens meanwhile.
            lock (WebApi)
                foreach (var token in WebApi.Tokens.Where(t => t.Value.Email == "session@example.com").ToList())
                    WebApi.Tokens.Remove(token.Key);
            Phone.Start();
            WaitFor("LoginStartUp", 2);
            // With no valid token left, start-up ends on AccountPage offering Sign In instead of
            // reaching the scanner.
            WaitFor("AccountPage", 30);
            WaitForText("[Sign In]");
        }

        [Fact]
        public void SignsOutFromTheAccountPageAndTheServerEndsTheSession()
        {
            Registered("signout@example.com", "secret123");
            StartToTheSignInForm();
            SignIn("signout@example.com", "secret123");

            // With no device to scan, the user goes on to add one by hand and opens the side menu there.
            WaitForText("[Continue without scanning]", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
            // The menu button shows no text, so it is tapped by its image resource name.
            Phone.Tap("Dalvotra.images.MenuButtonWhite.png");
            WaitFor("Menu", 2);
            Phone.Tap("Account");
            WaitForText("Signed In", 10);
            Phone.Tap("Sign Out");
            WaitForText("You have successfully signed out.", 10);
            WaitFor("AccountPage", 5);
            WaitForText("[Sign In]", 5);
            // This passes only if no token for the address remains on the server, so a sign-out
            // that cleared only the app's own state would fail here.
            lock (WebApi)
                Assert.DoesNotContain(WebApi.Tokens.Values, t => t.Email == "signout@example.com");
        }

        [Fact]
        public void ResetsAForgottenPasswordForAKnownAddressOnly()
        {
            Registered("forgot@example.com", "secret123");
            StartToTheSignInForm();

            Phone.Tap("Forgot Password?");
            WaitForText("Enter email to reset your password", 2);
            // An unknown address is tried first, and the form must answer with the server's
            // not-found message.
            Phone.Type("Enter username (email address):", "nobody@example.com");
            Phone.Wait(1);
            Phone.Tap("Reset Password");
            WaitForText("We can't find a user with that email address.", 10);

            Phone.Wait(1);
            // Continue after the error returns to the sign-in form, so the reset form has to be
            // opened again for the known address.
            Phone.Tap("Continue");
            WaitForText("[Forgot Password?]", 5);
            Phone.Wait(1);
            Phone.Tap("Forgot Password?");
            WaitForText("Enter email to reset your password", 2);
            Phone.Type("Enter username (email address):", "forgot@example.com");
            Phone.Wait(1);
            Phone.Tap("Reset Password");
            WaitForText("Success! You should be receiving an email shortly with a link to reset your password.", 10);
            Phone.Wait(1);
            // After a successful reset, Continue also ends on the sign-in form.
            Phone.Tap("Continue");
            WaitForText("[Sign In]", 5);
        }
    }
}
