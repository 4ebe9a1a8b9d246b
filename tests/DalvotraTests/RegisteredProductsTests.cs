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
            // A serial is registered once on the one server of the run: what these tests registered goes again.
            lock (WebApi)
                WebApi.Registrations.RemoveAll(g => g.Email.EndsWith("@registered.example"));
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
    }
}
