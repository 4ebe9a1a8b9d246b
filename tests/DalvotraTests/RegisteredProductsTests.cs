using System;
using System.Linq;
using Dalvotra.WebApi;
using Xunit;

namespace DalvotraTests
{
    // The product registration jobs behind "Manage Devices" (MyRegisteredProducts), against the web APIs' stand-in.
    public class RegisteredProductsTests : PhoneTest, IDisposable
    {
        public void Dispose()
        {
            WebApi.Internet = true;
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", null);
            // A serial is registered once on the one server of the run: what these tests registered goes again.
            lock (WebApi)
            {
                WebApi.UserRegistrations.RemoveAll(u => WebApi.Registrations.Any(g => g.Id == u.RegistrationId && g.Email.EndsWith("@registered.example")));
                WebApi.Registrations.RemoveAll(g => g.Email.EndsWith("@registered.example"));
            }
        }

        // A signed-in user on their account page (start-up's code scanner, then the menu's Account).
        void SignInToTheAccountPage(string email)
        {
            Registered(email, "secret123");
            StartToTheSignInForm();
            SignIn(email, "secret123");
            WaitForText("[Continue without scanning]", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
            Phone.Tap("Dalvotra.images.MenuButtonWhite.png");
            WaitFor("Menu", 2);
            Phone.Tap("Account");
            WaitForText("Signed In", 10);
        }

        // A product registered earlier to this account, as the Bluetooth scan or the form registers one.
        Registration Has(string email, string serial, string productId, string nickname = null)
        {
            var g = new Registration { Id = Guid.NewGuid().ToString(), Email = email, SerialNumber = serial, ProductId = productId, Nickname = nickname };
            lock (WebApi)
                WebApi.Registrations.Add(g);
            return g;
        }

        // Fills the registration form and submits it; the form first loads its pickers' lists.
        void Submit(string product, string serial, string nickname)
        {
            WaitForText("[picker Select Product: ]", 15);
            Phone.Pick("Select Product:", product);
            Phone.Type("Enter Serial Number:", serial);
            Phone.Pick("Select Provider:", "Over-the-air only");
            Phone.Pick("Select Retailer:", "Example RV Outfitters");
            Phone.Type("Enter nickname for product:", nickname);
            Phone.Pick("Select Yes or No:", "No");
            Phone.Tap("Submit");
        }

        [Fact]
        public void RegistersTwoProductsFromTheFormAndARegisteredSerialIsRefused()
        {
            SignInToTheAccountPage("form@registered.example");
            Phone.Tap("Register New Device");
            WaitFor("RegisterProduct", 5);
            // The form's product list holds the products registrable from a phone only.
            Assert.Throws<ArgumentException>(() => Phone.Pick("Select Product:", "CX-10 (Coax cable)"));
            Submit("TH-3000 (SmartWave)", "SW-FORM-0001", "Kitchen antenna");
            WaitForText("Product has been successfully registered!", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("AccountPage", 5);

            Phone.Wait(1);
            Phone.Tap("Register New Device");
            WaitFor("RegisterProduct", 5);
            Submit("CT-2100 (ConnecT)", "SW-FORM-0001", "Camper router");
            WaitForText("The serial number has already been registered.", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("AccountPage", 5);

            Phone.Wait(1);
            Phone.Tap("Register New Device");
            WaitFor("RegisterProduct", 5);
            Submit("CT-2100 (ConnecT)", "CT-FORM-0002", "Camper router");
            WaitForText("Product has been successfully registered!", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("AccountPage", 5);

            Phone.Wait(1);
            Phone.Tap("Manage Devices");
            WaitFor("MyRegisteredProducts", 15);
            WaitForText("Kitchen antenna", 5);
            Assert.True(Shows("SW-FORM-0001"));
            Assert.True(Shows("Camper router"));
            Assert.True(Shows("CT-FORM-0002"));
            lock (WebApi)
                Assert.Equal(new[] { "101", "103" }, WebApi.Registrations.Where(g => g.Email == "form@registered.example").Select(g => g.ProductId));
        }

        // A signed-in user's list of registered products (the account page's Manage Devices).
        void OpenMyRegisteredProducts(string email)
        {
            SignInToTheAccountPage(email);
            Phone.Tap("Manage Devices");
            WaitFor("MyRegisteredProducts", 15);
        }

        // Taps an image of the row that shows the serial number.
        void TapInRow(string serial, string image)
        {
            var lines = Phone.Screen();
            int row = lines.FindIndex(l => l.Text == serial);
            Assert.True(row >= 0, $"no row for {serial}\n{Phone.Show()}");
            Phone.Tap(lines.FindIndex(row, l => l.Text == "[image Dalvotra.images." + image + "]").ToString());
        }

        [Fact]
        public void RenamesARegistrationAndTheListShowsTheNewNickname()
        {
            Has("rename@registered.example", "SW-RENAME-0001", "101", "Den antenna");
            var router = Has("rename@registered.example", "CT-RENAME-0002", "103");
            OpenMyRegisteredProducts("rename@registered.example");
            // With no nickname, the row shows the product's model number.
            Assert.True(Shows("CT-2100"));

            TapInRow("CT-RENAME-0002", "Edit.png");
            WaitFor("EditGPSDevice", 5);
            WaitForText("No nickname for this device", 5);
            Phone.Type("Enter new nickname:", "Camper router");
            Phone.Tap("Accept");
            WaitForText("[Continue]", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("MyRegisteredProducts", 5);
            WaitForText("Camper router", 15);
            Assert.True(Shows("Den antenna"));
            Assert.False(Shows("CT-2100"));
            lock (WebApi)
                Assert.Equal("Camper router", router.Nickname);
        }

        [Fact]
        public void DeletesOwnRegistrationOnlyAndTheListNoLongerHasIt()
        {
            Has("delete@registered.example", "SW-DELETE-0001", "101", "Den antenna");
            var router = Has("delete@registered.example", "CT-DELETE-0002", "103", "Camper router");
            OpenMyRegisteredProducts("delete@registered.example");

            TapInRow("CT-DELETE-0002", "Delete.png");
            WaitFor("DeleteRegistration", 5);
            Phone.Tap("Remove");
            WaitForText("The registration has been removed from your account.", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("MyRegisteredProducts", 5);
            for (int waited = 0; waited < 30 && Shows("CT-DELETE-0002"); waited++)
                Phone.Wait(0.5);
            Assert.False(Shows("Camper router"));
            Assert.True(Shows("SW-DELETE-0001"));

            // The antenna passes to another account while the list still shows it: it is no longer this user's to remove.
            lock (WebApi)
                WebApi.Registrations.Single(g => g.SerialNumber == "SW-DELETE-0001").Email = "other@registered.example";
            Phone.Wait(1);
            TapInRow("SW-DELETE-0001", "Delete.png");
            WaitFor("DeleteRegistration", 5);
            Phone.Tap("Remove");
            WaitForText("There was an issue removing the registration. Please try again later.", 10);
            lock (WebApi)
            {
                Assert.DoesNotContain(router, WebApi.Registrations);
                Assert.Contains(WebApi.Registrations, g => g.SerialNumber == "SW-DELETE-0001" && g.Email == "other@registered.example");
            }
        }

        [Fact]
        public void ATravelerAnotherAccountRegisteredOpensWithThePinCodeItsOwnerSent()
        {
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "traveler");
            lock (WebApi)
            {
                // The Traveler is registered once, to its owner, who gave this user access (the code came by mail).
                WebApi.Registrations.RemoveAll(g => g.SerialNumber == "00171A0E0F10");
                var owned = Has("owner@registered.example", "00171A0E0F10", null, "Family dish");
                WebApi.UserRegistrations.Add(new UserRegistration
                {
                    Identifier = Guid.NewGuid().ToString(), RegistrationId = owned.Id, Owner = "0", Name = "Sam Guest", Email = "guest@registered.example",
                    AccessExpiresAt = DateTime.Now.AddDays(30).ToString("yyyy-M-d 12:00:00", System.Globalization.CultureInfo.InvariantCulture), PairingCode = "482913"
                });
            }
            Registered("guest@registered.example", "secret123");
            StartToTheSignInForm();
            SignIn("guest@registered.example", "secret123");
            WaitForText("[Continue without scanning]", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
            Phone.Tap("Dalvotra.images.BTScanButton.png");
            WaitFor("BTDeviceFinderPage", 5);
            WaitForText("[row Traveler | 00171A0E0F10]", 10);
            Phone.Tap("Traveler");
            WaitFor("TravRegistration", 10);
            WaitForText("[Continue]", 20);
            Phone.Tap("Continue");
            WaitForText("Please enter the 6 digit pin code provided in the email", 20);
            Phone.Type("Enter pin code provided in email", "111111");
            Phone.Tap("Continue");
            WaitForText("The pairing code is incorrect.", 10);
            Phone.Wait(1);
            Phone.Type("Enter pin code provided in email", "482913");
            Phone.Tap("Continue");
            WaitForText("Access has been verified!", 10);
            WaitFor("TravHomePage", 40);
            lock (WebApi)
            {
                Assert.True(WebApi.UserRegistrations.Single(u => u.Email == "guest@registered.example").Verified);
                Assert.DoesNotContain(WebApi.Registrations, g => g.Email == "guest@registered.example");
            }
        }
    }
}
