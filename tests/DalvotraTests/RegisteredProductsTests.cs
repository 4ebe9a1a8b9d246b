/*
 * UI tests that drive the phone app through registering products, renaming and deleting them,
 * sharing a product with other users, finding a router on the map and registering from a
 * signed-out Bluetooth scan. Each test checks both the screen and the records of the in-memory web
 * API. Has seeds registrations straight into WebApi. SignInToTheAccountPage and
 * OpenMyRegisteredProducts walk the app to the page under test. TapInRow taps by a row's serial.
 * WebApi is shared with the running app, so every read or write of its lists happens under a lock
 * on it, and each test uses its own email addresses so seeded records never meet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Dalvotra.WebApi;
using Xunit;

namespace DalvotraTests
{
    // The product registration jobs behind "Manage Devices" (MyRegisteredProducts), against the web APIs' stand-in.
    public class RegisteredProductsTests : PhoneTest, IDisposable
    {
        /// <summary>
        /// xUnit makes and disposes one instance per test, so this runs after every test: it turns
        /// the API's internet back on and clears the variable that picks what the Bluetooth scan
        /// finds. Without it, the next test would start offline or see another test's scanned
        /// devices.
        /// </summary>
        public void Dispose()
        {
            WebApi.Internet = true;
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", null);
        }

        // A signed-in user on their account page (start-up's code scanner, then the menu's Account).
        void SignInToTheAccountPage(string email)
        {
            // The base class signs the user in and leaves the app on the add-device page; the menu
            // is the only way from there to the account page.
            SignInToTheAddDevicePage(email);
            Phone.Tap("Dalvotra.images.MenuButtonWhite.png");
            WaitFor("Menu", 2);
            Phone.Tap("Account");
            // "Signed In" shows only once the account page has loaded the user, so callers can tap
            // its buttons right after.
            WaitForText("Signed In", 10);
        }

        // A product registered earlier to this account, as the Bluetooth scan or the form registers one.
        Registration Has(string email, string serial, string productId, string nickname = null)
        {
            // A fresh GUID Id lets tests find the record again, as the sharing test does through
            // router.Id. Scanned products are seeded with a null ProductId, as the form never
            // sends one.
            var g = new Registration { Id = Guid.NewGuid().ToString(), Email = email, SerialNumber = serial, ProductId = productId, Nickname = nickname };
            // The app reads WebApi.Registrations on its own threads, so the list is only touched
            // under this lock.
            lock (WebApi)
                WebApi.Registrations.Add(g);
            // The returned object is the one in the list, so a test can later see the API change
            // it (a new Nickname) or drop it (DoesNotContain).
            return g;
        }

        // Fills the registration form and submits it; the form first loads its pickers' lists.
        void Submit(string product, string serial, string nickname)
        {
            // The product picker shows with no selection once the form is up; the 15 s wait keeps
            // the picks below from running before the lists arrive.
            WaitForText("[picker Select Product: ]", 15);
            Phone.Pick("Select Product:", product);
            Phone.Type("Enter Serial Number:", serial);
            // Provider, retailer and the yes/no answer are fixed; only product, serial and
            // nickname vary between calls.
            Phone.Pick("Select Provider:", "Over-the-air only");
            Phone.Pick("Select Retailer:", "Example RV Outfitters");
            Phone.Type("Enter nickname for product:", nickname);
            Phone.Pick("Select Yes or No:", "No");
            Phone.Tap("Submit");
        }

        /// <summary>
        /// Registers once through the form, then sends the same serial with another product, which
        /// the API must refuse.
        /// </summary>
        [Fact]
        public void RegistersAProductFromTheFormAndARegisteredSerialIsRefused()
        {
            SignInToTheAccountPage("form@registered.example");
            Phone.Tap("Register New Device");
            WaitFor("RegisterProduct", 5);
            // The form's product list holds the products registrable from a phone only.
            Assert.Throws<ArgumentException>(() => Phone.Pick("Select Product:", "CX-10 (Coax cable)"));
            Submit("TH-3000 (SmartWave)", "SW-FORM-0001", "Kitchen antenna");
            WaitForText("Product has been successfully registered!", 10);
            // The one-second pause lets the result popup's button answer; a tap made sooner is
            // ignored.
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("AccountPage", 5);

            Phone.Wait(1);
            Phone.Tap("Register New Device");
            WaitFor("RegisterProduct", 5);
            // Only the serial repeats here; the product and nickname differ, so the refusal rests
            // on the serial alone.
            Submit("CT-2100 (ConnecT)", "SW-FORM-0001", "Camper router");
            WaitForText("The serial number has already been registered.", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("AccountPage", 5);

            Phone.Wait(1);
            Phone.Tap("Manage Devices");
            WaitFor("MyRegisteredProducts", 15);
            // The list shows the nickname and the serial of the one registration that succeeded.
            WaitForText("Kitchen antenna", 5);
            Assert.True(Shows("SW-FORM-0001"));
            // Exactly one record with product "101" proves the refused second submit added
            // nothing.
            lock (WebApi)
                Assert.Equal(new[] { "101" }, WebApi.Registrations.Where(g => g.Email == "form@registered.example").Select(g => g.ProductId));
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
            // Phone.Screen() is the page as a list of text lines; rows are found by their index in
            // it.
            var lines = Phone.Screen();
            // The serial's line marks the row; the search for the image starts there, so the
            // tapped image is the first one at or after that row.
            int row = lines.FindIndex(l => l.Text == serial);
            Assert.True(row >= 0, $"no row for {serial}\n{Phone.Show()}");
            // Phone.Tap also takes a screen line index as a string, which is how a single image
            // among many identical ones is tapped.
            Phone.Tap(lines.FindIndex(row, l => l.Text == "[image Dalvotra.images." + image + "]").ToString());
        }

        [Fact]
        public void RenamesARegistrationAndTheListShowsTheNewNickname()
        {
            // The first product has a nickname and the second has none, so the list shows one name
            // and one model number.
            Has("rename@registered.example", "SW-RENAME-0001", "101", "Den antenna");
            var router = Has("rename@registered.example", "CT-RENAME-0002", "103");
            OpenMyRegisteredProducts("rename@registered.example");
            // With no nickname, the row shows the product's model number.
            Assert.True(Shows("CT-2100"));

            TapInRow("CT-RENAME-0002", "Edit.png");
            WaitFor("EditGPSDevice", 5);
            // This text shows the edit page opened for the device without a nickname, the second
            // row.
            WaitForText("No nickname for this device", 5);
            Phone.Type("Enter new nickname:", "Camper router");
            Phone.Tap("Accept");
            WaitForText("[Continue]", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("MyRegisteredProducts", 5);
            // The list reloads from the API after Continue, which can take up to 15 s.
            WaitForText("Camper router", 15);
            Assert.True(Shows("Den antenna"));
            // Once the router has a nickname, its model number no longer appears anywhere in the
            // list.
            Assert.False(Shows("CT-2100"));
            // The API changed the same object that Has returned, so its Nickname is read directly.
            lock (WebApi)
                Assert.Equal("Camper router", router.Nickname);
        }

        [Fact]
        public void DeletesOwnRegistrationOnlyAndTheListNoLongerHasIt()
        {
            // Two products on one account: the router is removed through the app, and the antenna
            // is later moved away from the account.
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
            // Polls up to 30 times at 0.5 s, that is 15 s, for the reloaded list to drop the
            // removed row.
            for (int waited = 0; waited < 30 && Shows("CT-DELETE-0002"); waited++)
                Phone.Wait(0.5);
            Assert.False(Shows("Camper router"));
            Assert.True(Shows("SW-DELETE-0001"));

            // The antenna passes to another account while the list still shows it: it is no longer this user's to remove.
            lock (WebApi)
                WebApi.Registrations.Single(g => g.SerialNumber == "SW-DELETE-0001").Email = "other@registered.example";
            // The pause lets the list's buttons answer again after the page change.
            Phone.Wait(1);
            TapInRow("SW-DELETE-0001", "Delete.png");
            WaitFor("DeleteRegistration", 5);
            Phone.Tap("Remove");
            WaitForText("There was an issue removing the registration. Please try again later.", 10);
            lock (WebApi)
            {
                // The first removal deleted the record; the refused second one left the antenna's
                // record in place under its new email.
                Assert.DoesNotContain(router, WebApi.Registrations);
                Assert.Contains(WebApi.Registrations, g => g.SerialNumber == "SW-DELETE-0001" && g.Email == "other@registered.example");
            }
        }

        [Fact]
        public void ATravelerAnotherAccountRegisteredOpensWithThePinCodeItsOwnerSent()
        {
            // This variable picks the devices the Bluetooth scan finds; "traveler" makes it list
            // the device this test registers.
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "traveler");
            lock (WebApi)
            {
                // The Traveler is registered once, to its owner, who gave this user access (the code came by mail).
                var owned = Has("owner@registered.example", "00171A0E0F10", null, "Family dish");
                // Owner "0" marks a guest. The expiry is 30 days ahead at noon, written in the
                // invariant culture so the API can read it whatever the machine's culture is.
                WebApi.UserRegistrations.Add(new UserRegistration
                {
                    Identifier = Guid.NewGuid().ToString(), RegistrationId = owned.Id, Owner = "0", Name = "Sam Guest", Email = "guest@registered.example",
                    AccessExpiresAt = DateTime.Now.AddDays(30).ToString("yyyy-M-d 12:00:00", System.Globalization.CultureInfo.InvariantCulture), PairingCode = "482913"
                });
            }
            SignInToTheBluetoothScan("guest@registered.example");
            WaitForText("[row Traveler | 00171A0E0F10]", 10);
            Phone.Tap("Traveler");
            WaitFor("TravRegistration", 10);
            WaitForText("[Continue]", 20);
            Phone.Tap("Continue");
            WaitForText("Please enter the 6 digit pin code provided in the email", 20);
            // A wrong pin first, to show the app reports a bad code and keeps the form open for
            // another try.
            Phone.Type("Enter pin code provided in email", "111111");
            Phone.Tap("Continue");
            WaitForText("The pairing code is incorrect.", 10);
            // Waits out the error popup before typing the right code.
            Phone.Wait(1);
            Phone.Type("Enter pin code provided in email", "482913");
            Phone.Tap("Continue");
            WaitForText("Access has been verified!", 10);
            // Up to 40 s, as after verification the app connects to the device before its home
            // page shows.
            WaitFor("TravHomePage", 40);
            lock (WebApi)
            {
                // Verification sets the flag on the guest's access record.
                Assert.True(WebApi.UserRegistrations.Single(u => u.Email == "guest@registered.example").Verified);
                // The guest gets no registration of their own; their access is only the owner's
                // record plus this access entry.
                Assert.DoesNotContain(WebApi.Registrations, g => g.Email == "guest@registered.example");
            }
        }

        [Fact]
        public void AddsTwoAuthorizedUsersUpdatesOneAndRemovesTheOther()
        {
            // The returned record's Id is how the check at the end finds the users left on this
            // product.
            var router = Has("share@registered.example", "CT-SHARE-0001", "103", "Camper router");
            OpenMyRegisteredProducts("share@registered.example");
            TapInRow("CT-SHARE-0001", "AddAccount.png");
            WaitFor("ManageAuthorizedUsers", 10);
            WaitForText("There are no authorized users for this product. Please select the button below to add an authorized user.", 10);
            // One user until a day the form's calendar gives, one as an owner (the form's one check box).
            var expires = DateTime.Today.AddDays(5);
            AddUser("Sam Guest", "sam@registered.example", owner: false, expires: expires);
            WaitForText("Sam Guest", 15);
            // A user just added is unverified until their mailed code is used.
            Assert.True(Shows("Not Verified"));
            // The guest verifies from another phone, which here is a direct call to the API.
            VerifiesWithTheMailedCode("sam@registered.example");
            // The owner after a refused first try (too short a name) as a guest.
            AddUser("Kim Owner", "kim@registered.example", owner: true, refusedName: "Kim");
            WaitForText("Kim Owner", 15);
            // An owner's access has no end date.
            Assert.True(Shows("Access does not expire"));
            // The list, new after the second user, has Sam verified until noon of that day.
            Assert.Contains(Phone.Screen(), l => l.Text == "Verified");
            // The text comes from DateTime's ToString in the current culture: if today is day D,
            // it reads D plus 5 days at 12:00:00.
            Assert.True(Shows($"Expires at {expires.AddHours(12)}"));
            string firstCode;
            lock (WebApi)
                firstCode = WebApi.UserRegistrations.Single(u => u.Email == "sam@registered.example").PairingCode;

            // Sam becomes an owner (no end to the access) with a new code: the form's two check boxes, owner first.
            Phone.Wait(1);
            TapInRow("Sam Guest", "Edit.png");
            WaitFor("UpdateAuthorizedUserPopup", 5);
            // The first check box on the form makes the user an owner; the last asks for a new
            // code.
            Phone.Tap(Phone.Screen().FindIndex(l => l.Text.StartsWith("[check ")).ToString());
            Phone.Tap(Phone.Screen().FindLastIndex(l => l.Text.StartsWith("[check ")).ToString());
            Phone.Tap("Submit");
            WaitForText("Changes were successful!", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("ManageAuthorizedUsers", 5);
            // Polls up to 15 s for the reloaded list, in which no user has an expiry any more.
            for (int waited = 0; waited < 30 && Shows("Expires at"); waited++)
                Phone.Wait(0.5);
            Assert.False(Shows("Expires at"));

            Phone.Wait(1);
            // Removes the other owner, so that only the updated user is left.
            TapInRow("Kim Owner", "Delete.png");
            WaitFor("DeleteAuthorizedUserPopup", 5);
            Phone.Tap("Remove");
            WaitForText("The selected user's access has been revoked.", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("ManageAuthorizedUsers", 5);
            for (int waited = 0; waited < 30 && Shows("Kim Owner"); waited++)
                Phone.Wait(0.5);
            Assert.False(Shows("Kim Owner"));
            Assert.True(Shows("Sam Guest"));
            lock (WebApi)
            {
                // Single fails unless exactly one access record is left on the product.
                var left = WebApi.UserRegistrations.Single(u => u.RegistrationId == router.Id);
                // Owner "1" with a null expiry is how the API stores an owner with no end to the
                // access.
                Assert.Equal(("sam@registered.example", "1", null), (left.Email, left.Owner, left.AccessExpiresAt));
                // The new code must differ from the first one.
                Assert.NotEqual(firstCode, left.PairingCode);
            }
        }

        // The guest, on their own phone, verifies the access with the code mailed to them.
        static void VerifiesWithTheMailedCode(string email)
        {
            // Maps a new bearer token to the guest's email, reads the access identifier and the
            // code under the lock, then posts the code to the verify endpoint as a form, as the
            // guest's own app would.
            string token = Guid.NewGuid().ToString("N"), identifier, code;
            lock (WebApi)
            {
                WebApi.Tokens[token] = new Token { Email = email };
                var u = WebApi.UserRegistrations.Single(x => x.Email == email);
                (identifier, code) = (u.Identifier, u.PairingCode);
            }
            var verify = new HttpRequestMessage(HttpMethod.Post, $"https://api.products.example/v2/products/user-registrations/{identifier}/verify")
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["pairing_code"] = code })
            };
            // The token added to WebApi.Tokens above is what ties this request to the guest's
            // email.
            verify.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using (var http = new HttpClient())
                Assert.Equal(HttpStatusCode.OK, http.Send(verify).StatusCode);
        }

        /// <summary>
        /// Adds one authorized user through the form. Given a refusedName, it first submits that
        /// name, expects the form's refusal and waits for the popup to go before filling the form
        /// again. For an owner it ticks the form's one check box, and for a guest with an expiry it
        /// types the day into the date field.
        /// </summary>
        void AddUser(string name, string email, bool owner, string refusedName = null, DateTime? expires = null)
        {
            Phone.Tap("Add new user");
            WaitFor("AddAuthorizedUser", 5);
            if (refusedName != null)
            {
                Phone.Type("Enter guest's name:", refusedName);
                Phone.Type("Enter guest's email address:", email);
                Phone.Tap("Submit");
                WaitForText("A name for the guest must be entered", 5);
                // The 1.5 s pause outlasts the refusal popup, so the typing below reaches the
                // form.
                Phone.Wait(1.5);
            }
            Phone.Type("Enter guest's name:", name);
            Phone.Type("Enter guest's email address:", email);
            if (owner)
                Phone.Tap("[check ");
            if (expires != null)
                Phone.Type("[date ", expires.Value.ToString("yyyy-MM-dd"));
            Phone.Tap("Submit");
            WaitForText("The guest user has been granted access!", 10);
            Phone.Wait(1);
            Phone.Tap("Continue");
            WaitFor("ManageAuthorizedUsers", 5);
        }

        // The pins of the map on screen.
        string[] Pins() => Phone.Current is Dalvotra.MainPage page
            ? ((Xamarin.Forms.StackLayout)page.FindByName("stack")).Children.OfType<Xamarin.Forms.Maps.Map>()
                .SelectMany(m => m.Pins).Select(p => $"{p.Label} {p.Position.Latitude:0.0000},{p.Position.Longitude:0.0000}").ToArray()
            : new string[0];

        /// <summary>
        /// Two routers: one registered from its scan with a saved position, and one from the form
        /// that never reported a position.
        /// </summary>
        [Fact]
        public void FindsARouterOnTheMapAtItsLastFixAndSharesIt()
        {
            Has("gps@registered.example", "WGC00171A002100", null, "Camper router");
            Has("gps@registered.example", "CT-GPS-0002", "103", "Cabin router");
            OpenMyRegisteredProducts("gps@registered.example");

            // A router that reported no position.
            TapInRow("CT-GPS-0002", "FindMyDevice.png");
            WaitFor("MainPage", 5);
            // With no position from the API, the map page shows this error instead of a pin.
            WaitForText("Error: No GPS information available. Make sure GPS tracking is enabled and try again.", 15);
            Phone.Wait(1);
            // Back returns to the product list for the second router.
            Phone.Back();
            WaitFor("MyRegisteredProducts", 5);

            Phone.Wait(1);
            TapInRow("WGC00171A002100", "FindMyDevice.png");
            WaitFor("MainPage", 5);
            WaitForText("[image Dalvotra.images.ShareLocation.png]", 15);
            // One pin only, labelled with the router's name and its last position at four
            // decimals.
            Assert.Equal(new[] { "My RV 40.7612,-73.9776" }, Pins());
            Phone.Wait(1);
            Phone.Tap("Dalvotra.images.ShareLocation.png");
            WaitFor("ShareLocationPopup", 5);
            // Opened from the product list, the map leaves the phone's own position out: only the router's is offered.
            Assert.False(Shows("Share Phone Location"));
            Phone.Tap("Share Device Location");
            WaitForText("Your location information has been copied to the clipboard", 5);
            // The clipboard gets latitude and longitude separated by a comma and a space, unlike
            // the pin's label.
            Assert.Equal("40.7612, -73.9776", Plugin.Clipboard.CrossClipboard.Current.GetTextAsync().Result);
        }

        [Fact]
        public void TheBluetoothScanSignedOutListsTheSmartWaveAndChoosingItAsksToSignInFirst()
        {
            // "smartwave" makes the Bluetooth scan list the antenna this test chooses.
            Environment.SetEnvironmentVariable("DALVOTRA_BLE", "smartwave");
            // The account exists, but the app is started without signing in.
            Registered("scan@registered.example", "secret123");
            StartToTheSignInForm();
            OpenTheMenu();
            Phone.Tap("Add Device");
            WaitFor("CodeScannerPage", 5);
            Phone.Tap("Continue without scanning");
            WaitFor("AddDevicePage", 5);
            Phone.Tap("Dalvotra.images.BTScanButton.png");
            WaitFor("BTDeviceFinderPage", 5);
            WaitForText("[row SmartWave | 00171A0B0C0D]", 10);

            // With no user signed in, choosing the scanned antenna leads to the sign-in form on
            // the account page.
            Phone.Tap("SmartWave");
            WaitFor("AccountPage", 10);
            WaitForText("[Sign In]", 10);
            Phone.Type("Enter username (email address):", "scan@registered.example");
            Phone.Type("Enter account password:", "secret123");
            Phone.Tap("Sign In");
            // Signed in from there, the app registers the antenna it chose.
            WaitForText("Product has been successfully registered!", 20);
            // The record has the scanned serial under the account that just signed in.
            lock (WebApi)
                Assert.Contains(WebApi.Registrations, g => g.Email == "scan@registered.example" && g.SerialNumber == "00171A0B0C0D");
        }
    }
}
