using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Dalvotra.Interfaces;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravRegistration : ContentPage
    {
        /// <summary>
        /// Shared by every instance of the page; the disconnect handler below creates its own local
        /// popup instead of using this field.
        /// </summary>
        private static Dalvotra.CustomViews.PopupPageViews.GenericTaskInProgressPopup popupPage;

        /// <summary>
        /// Guards the back, Continue and PIN buttons against double taps. Each guarded handler
        /// clears it again on a one-second timer, so a second tap inside that second is dropped.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Holds the device object used after registration. Its traveler member sets the location
        /// and reports the network state, and its OnSetupComplete event and setupCompleted flag
        /// decide when the Continue button appears. It is created with the page, so it exists
        /// before the constructor subscribes to the event.
        /// </summary>
        public TravRegistrationViewModel viewModel = new TravRegistrationViewModel();
        /// <summary>
        /// Static, so the value is shared by every instance of this page.
        /// </summary>
        public static bool CanNavigateToStartUp = true;
        public string imagePath { get; set; }
        /// <summary>
        /// Request body for the QR-initiated registration call. It is created once in the
        /// constructor, and its fields are overwritten just before each registerQR call, so each
        /// attempt on the same page sends the current macAddress.
        /// </summary>
        public RegisterProductClass registerProductClass { get; set; }
        /// <summary>
        /// Copy of the constructor argument. It appears in the title label and in the
        /// not-recognized popup, is compared with server serial numbers, is the secure-storage key
        /// read on the dashboard path, and becomes TravHomePage.serialNumber in the network
        /// callbacks.
        /// </summary>
        public string macAddress { get; set; }
        /// <summary>
        /// Identifier of the last invited-user record whose serial number matched macAddress. The
        /// PIN button passes it to VerifyUserRegistration, so the PIN step works only after a
        /// search has filled it.
        /// </summary>
        public string guestIndentifier { get; set; }
        /// <summary>
        /// Set to false in the constructor and to true by any matching invited-user record,
        /// including an expired one. Nothing later in this page sets it back. When the match is
        /// neither expired nor verified, this flag is what selects the PIN step.
        /// </summary>
        public bool guestAccessFound { get; set; }
        /// <summary>
        /// Copied from the matching invited-user record's product short title. GuestAccessImageName
        /// below takes the file name of the same product's thumbnail.
        /// </summary>
        public string GuestAccessTitle { get; set; }
        public string GuestAccessImageName { get; set; }
        /// <summary>
        /// Static and set by the page that opens this one. When true, Continue skips the server
        /// lookup and goes straight to the network check, because the product is already stored on
        /// the phone. Every exit path sets it back to false, so the next setup starts with a server
        /// lookup unless the caller sets it again.
        /// </summary>
        public static bool fromDashboard = false;
        /// <summary>
        /// Holds the matching invited-user record once the registrations list has been searched.
        /// The PIN handler reads its serial number and product details, so it must be filled before
        /// the PIN entry is shown.
        /// </summary>
        public UserRegistrations guestRegistration { get; set; }
        bool disconnectDisplayed = false;
        /// <summary>
        /// Set only when the view model reports that setup over Bluetooth has finished. The
        /// 45-second timer in the constructor reads it to decide whether to abandon the page.
        /// </summary>
        public bool BLESetupComplete;
        /// <summary>
        /// Only the first network-state callback is acted on. Later callbacks see this flag set and
        /// return without pushing the home page a second time.
        /// </summary>
        public bool networkStatusReceived;
        /// <summary>
        /// These three controls are fields rather than constructor locals because OnAppearing and
        /// the OnSetupComplete handler change them after construction. The PIN entry and its button
        /// grid stay locals and are reached only through the constructor's lambdas.
        /// </summary>
        Label secondaryLabel;
        ActivityIndicator activityIndicator;
        Button ContinueButton;
        /// <summary>
        /// The parameter is the antenna identifier read over Bluetooth. It is matched against the
        /// server serial numbers and used as the key in secure storage.
        /// </summary>
        public TravRegistration(string MacAddress)
        {
            // Has to run first. It creates the page's XAML elements, including grid and content,
            // which the rest of the constructor fills with rows, columns and child views.
            InitializeComponent();
            guestAccessFound = false;
            macAddress = MacAddress;
            // Prefix for embedded image resources, for example "Dalvotra.images." +
            // "WLogoWhite.png".
            imagePath = "Dalvotra.images.";
            // Starts cleared, so the first tap on the back button or on the PIN button is handled.
            ButtonClicked = false;
            // Sets the flag on BluetoothRegistration, not on this class's own static field of the
            // same name. DisconnectedFromDevice clears it before opening the grid page.
            BluetoothRegistration.CanNavigateToStartUp = true;
            BackgroundImageSource = "Background960x1440.png";
            // Both objects exist before any handler runs. guestRegistration starts as an empty
            // record and is replaced by the matching invited-user record before the PIN step or
            // the verified branch reads it.
            registerProductClass = new RegisterProductClass();
            guestRegistration = new UserRegistrations();
            // Header row. The three columns below share the width 15/60/25. The back button and
            // the transparent frame share column 0, and the logo sits in column 2.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            // Star widths are shares of the row width. On a 400-unit-wide grid the columns come
            // out at 60, 240 and 100 units, because 0.15, 0.6 and 0.25 add up to 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            grid.BackgroundColor = Color.FromHex("#6D6E71");



            content.BackgroundColor = Color.White;

            // The End and Start options pin the logo to the top-right of column 2. AspectFit keeps
            // its proportions inside the 45-unit row.
            var topLogo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,

                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1,
            };
            // An empty frame with no shadow and a transparent background, placed under the back
            // button in column 0.
            var logo = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };

            // The transparent background leaves only the white arrow image visible over the grey
            // header.
            var backimage = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,

                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1,
                BackgroundColor = Color.Transparent,
            };




            // Children.Add takes the column first and the row second, so (topLogo, 2, 0) places
            // the logo in column 2 of row 0.
            grid.Children.Add(topLogo, 2, 0);
            grid.Children.Add(logo, 0, 0);
            // Added after the frame in the same cell, so it is drawn on top and receives the taps.
            grid.Children.Add(backimage, 0, 0);



            // For a serial number of AA:BB the label reads "Device Setup (AA:BB)". The 100-unit
            // top margin pushes the body text well below the header.
            var macAddressLabel = new Label()
            {
                FontSize = App.fontSize + 5,

                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,

                TextColor = DalvotraColors.DalvotraBlue(),
                Text = "Device Setup (" + macAddress + ")",
                Margin = new Thickness(0, 100, 0, 0),

            };

            // The single status line for the whole flow. Each stage rewrites its text, the PIN
            // step turns it red on a bad entry, and the PIN button sets the grey colour back
            // before verifying.
            secondaryLabel = new Label()
            {
                FontSize = App.fontSize + 2,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#565656"),
                Text = "Waiting for connection to establish...",
                Margin = new Thickness(5, 20, 5, 20),

            };


            // Running from the start while the page waits for Bluetooth setup. Stages that wait
            // for the user hide it, and PIN verification shows it again.
            activityIndicator = new ActivityIndicator
            {
                Color = DalvotraColors.DalvotraBlue(),
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Hidden until an invited user who has not yet verified is found. The code accepts
            // only exactly 6 characters, but the numeric keyboard does not stop non-digits from
            // being pasted in.
            Entry pinCodeEntry = new Entry()
            {
                Placeholder = "Enter pin code provided in email",
                IsPassword = false,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                IsVisible = false,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White


            };

            // Stays hidden until Bluetooth setup completes, either through OnSetupComplete or in
            // OnAppearing, so registration cannot start before the device is ready.
            ContinueButton = new Button
            {
                Text = "Continue",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Margin = new Thickness(0, 10, 0, 10)
            };
            // The PIN step's own Continue button, separate from ContinueButton. Its handler checks
            // that the code has six characters and then calls the verification service.
            Button cont = new Button
            {
                Text = "Continue",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // The PIN step's Cancel button, which leaves the page without verifying.
            Button cancel = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Column 0 holds Cancel and column 1 holds Continue for the PIN step. No column
            // definitions are added, so the grid creates the two columns on demand.
            Grid buttongrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 30)
            };
            // A single fixed row, 50 units high, holds both buttons side by side.
            buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttongrid.Children.Add(cont, 1, 0);
            buttongrid.Children.Add(cancel, 0, 0);
            // Shown together with the PIN entry when an invited-user record that is neither
            // expired nor verified is found. It is hidden again while a PIN is being verified.
            buttongrid.IsVisible = false;







            // The order of these adds is the order of the children in content: title, status line,
            // spinner, PIN entry, PIN buttons, then the main Continue button.
            content.Children.Add(macAddressLabel);
            content.Children.Add(secondaryLabel);
            content.Children.Add(activityIndicator);
            content.Children.Add(pinCodeEntry);
            content.Children.Add(buttongrid);
            content.Children.Add(ContinueButton);





            // No timer clears ButtonClicked in this handler, so further taps on the back button
            // are ignored while the page is being popped.
            backimage.Clicked += async (sender, e) =>
            {

                // Disconnect handling is removed before leaving, so closing the page does not also
                // show the "Device Disconnected" popup.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    IgnoreDisconnects();
                    // NavigateToLaunchScreen disconnects the devices synchronously and then
                    // returns at its awaited pop, so this handler finishes before the page has
                    // gone.
                    NavigateToLaunchScreen();
                }

            };

            // This handler does not check ButtonClicked before running; it clears the flag at the
            // start and again on the timer at the end. The rest of the handler takes one of four
            // paths. First, the product comes from the dashboard. Second, the serial number is
            // already in the account's registrations. Third, a new registration succeeds. Fourth,
            // a failed registration falls back to the invited-user list.
            ContinueButton.Clicked += async (sender, e) =>
            {
                // Receives the SetLocation result on every path that reaches the network check.
                // GetNetworkState is called whatever that result is.
                bool networkResult;
                ButtonClicked = false;
                // The dashboard path makes no server call and writes nothing to the local table or
                // to secure storage. It only reads the stored value and goes straight to the
                // network check.
                if (fromDashboard)
                {
                    // Each successful path sends this same message under the "UpdateMenuMessage"
                    // key. It is posted through the main thread, so subscribers run there.
                    var message = new UpdateMenuMessage { message = "update" };
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            MessagingCenter.Send(message, "UpdateMenuMessage");
                        }
                    );

                    // The stored value has the form "model,thumbnail,title", as written by the
                    // SetValue calls below. The split result is not used on this path.
                    var currentDevice = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue(macAddress);
                    var currentDeviceInfo = currentDevice.Split(',');
                    secondaryLabel.Text = "Checking network connection...";
                    // Hidden so Continue cannot be tapped again while the location and network
                    // requests are in flight. Nothing in this handler shows it again.
                    ContinueButton.IsVisible = false;

                    // The location is set on the antenna before its network state is asked for.
                    // The callback then opens the home page.
                    networkResult = await viewModel.traveler.SetLocation();
                    // Returns without waiting for the report. NetworkStateCallback later pushes
                    // the home page, and its networkStatusReceived flag drops any further reports.
                    viewModel.traveler.GetNetworkState(this.NetworkStateCallback);
                    // Cleared only after both requests have been made, so the next page opened
                    // starts with the server lookup unless its caller sets the flag again.
                    fromDashboard = false;


                }
                else
                {

                    // Set by any registration whose serial number matches. Once true, it stays
                    // true for the rest of the loop.
                    bool found = false;

                    this.ContinueButton.IsVisible = false;
                    // The spinner was hidden when setup completed, so it is shown again for the
                    // server round trips.
                    this.activityIndicator.IsVisible = true;
                    secondaryLabel.Text = "Checking network connection...";


                    DalvotraWebServer responseSN = await Task.Run(() =>
                    {
                        // Runs on a worker thread, so the blocking service call does not freeze
                        // the UI. The whole list is asked for in one call, with paginated=false.
                        return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/products/registrations?paginated=false");
                    });

                    // A null or empty list falls through to the else branch. There, a "404"
                    // comment sends the user to sign in, and anything else tries a new
                    // registration.
                    if (responseSN.registrations != null && responseSN.registrations.Length != 0)
                    {
                        // The loop does not stop at the first match. Every matching entry rewrites
                        // the local row and the secure-storage value, so the last match read is
                        // the one left in storage.
                        foreach (RegisteredInformation comp in responseSN.registrations)
                        {

                            // Serial numbers are compared ignoring case, so "AA:BB" and "aa:bb"
                            // match.
                            if (comp.serial_number != null && comp.serial_number.Equals(macAddress, StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                                // Defaults for the case where no local row exists. insert stays
                                // true, and productId and productNickname are used only by the
                                // replace branch.
                                int productId = 0;
                                bool insert = true;
                                string productNickname = "";

                                // Looks through the local table for a row with this serial number,
                                // so the row keeps its Id and the nickname the user gave it. If
                                // more than one row matches, the last one read wins.
                                foreach (var product in App.connection.Table<DalvotraProduct>())
                                {
                                    if (comp.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                    {
                                        productId = product.Id;
                                        productNickname = product.nickname;
                                        insert = false;
                                    }

                                }

                                // The two branches write the same fields apart from Id and
                                // nickname. A row that already existed keeps its Id and nickname,
                                // while its image file name is refreshed from the server.
                                if (insert)
                                {

                                    App.connection.Insert(new DalvotraProduct

                                    {
                                        AdminPassword = "N/A",
                                        SerialNumber = comp.serial_number,
                                        ModelImageFileName = comp.product.thumbnail.filename,
                                        isTrav = true,
                                    });
                                }
                                else
                                {

                                    // Reuses the existing Id, so the row is replaced rather than
                                    // duplicated, and passes the nickname back so it is not lost.
                                    App.connection.InsertOrReplace(new DalvotraProduct

                                    {
                                        AdminPassword = "N/A",
                                        SerialNumber = comp.serial_number,
                                        Id = productId,
                                        ModelImageFileName = comp.product.thumbnail.filename,
                                        nickname = productNickname,
                                        isTrav = true,
                                    });
                                }


                                // Stored under the serial number as "model,thumbnail,title". The
                                // dashboard path splits it back on commas, so a title that
                                // contains a comma adds extra fields.
                                CrossSecureStorage.Current.SetValue(comp.serial_number, comp.product.model_number + ","
                                + comp.product.thumbnail.filename + "," + comp.product.short_title);


                                // Only the first QR code is looked at, and only when both its
                                // variant and that variant's capability list are present.
                                if (comp.redactedQrCodes != null && comp.redactedQrCodes.Length != 0)
                                {
                                    if (comp.redactedQrCodes[0].variant != null && comp.redactedQrCodes[0].variant.capabilities != null)
                                    {
                                        foreach (QRCapabilities capabilities in comp.redactedQrCodes[0].variant.capabilities)
                                        {
                                            if (capabilities.name.Equals("preamp"))
                                            {
                                                //just a sample here, amplifier may or may not exist on the traveler
                                            }
                                        }
                                    }

                                }
                            }
                        }

                        // Only an exact serial-number match counts as already registered. Any
                        // other result tries to register the product.
                        if (found)
                        {
                            // Unlike the new-registration path, this path shows no success message
                            // and has no pause. The menu update is sent and the network check
                            // starts at once.
                            var message = new UpdateMenuMessage { message = "update" };
                            Device.BeginInvokeOnMainThread(() =>
                                {
                                    MessagingCenter.Send(message, "UpdateMenuMessage");
                                }
                            );

                            //change message
                            secondaryLabel.Text = "Checking network connection...";
                            ContinueButton.IsVisible = false;
                            networkResult = await viewModel.traveler.SetLocation();
                            viewModel.traveler.GetNetworkState(this.NetworkStateCallback);

                        }
                        else
                        {
                            // Fixed fields sent with every registration made from a QR code.
                            registerProductClass.retailer_id = "8";
                            // The serial number is the only field taken from this page. It is the
                            // identifier read over Bluetooth, not anything the user typed.
                            registerProductClass.serial_number = macAddress;
                            registerProductClass.provider_id = "11";
                            registerProductClass.receive_offers = "0";
                            registerProductClass.originated_from = "app.vendor.example";
                            registerProductClass.qr_code_initiated = "true";

                            // Set before the blocking call, so the user sees the current stage
                            // while the worker thread waits.
                            secondaryLabel.Text = "Registering the product...";
                            // Runs on a worker thread like the registrations lookup, so the UI
                            // thread stays free while the request is made.
                            RegisterQR response = await Task.Run(() =>
                            {
                                return DependencyService.Get<IRegisterProduct>().registerQR(registerProductClass);
                            });



                            // Only a "created" comment with a serial number counts as success. Any
                            // other comment goes on to the invited-user lookup below, because the
                            // product may belong to someone who shared it.
                            if (response.comment != null && response.comment.Equals("created"))
                            {
                                // A "created" response without a serial number is treated as an
                                // unknown product and leads to the support popup in the else
                                // branch.
                                if (response.serial_number != null)
                                {
                                    // Created now, but sent only after the 3-second pause below,
                                    // once the local row and secure storage have been written.
                                    var message = new UpdateMenuMessage { message = "update" };
                                    int productId = 0;
                                    bool insert = true;
                                    string productNickname = "";

                                    // Matches on the serial number the server returned rather than
                                    // on macAddress, so the local row and the storage key follow
                                    // the server's value.
                                    foreach (var product in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (response.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                        {
                                            productId = product.Id;
                                            productNickname = product.nickname;
                                            insert = false;
                                        }

                                    }

                                    if (insert)
                                    {

                                        App.connection.Insert(new DalvotraProduct

                                        {
                                            AdminPassword = "N/A",
                                            SerialNumber = response.serial_number,
                                            ModelImageFileName = response.product.thumbnail.filename,
                                            isTrav = true,
                                        });
                                    }
                                    else
                                    {

                                        App.connection.InsertOrReplace(new DalvotraProduct

                                        {
                                            AdminPassword = "N/A",
                                            SerialNumber = response.serial_number,
                                            Id = productId,
                                            ModelImageFileName = response.product.thumbnail.filename,
                                            nickname = productNickname,
                                            isTrav = true,
                                        });
                                    }

                                    // For a product with model number M1, thumbnail p.png and
                                    // short title Trav, the stored value is "M1,p.png,Trav". It is
                                    // kept under the serial number returned by the server.
                                    CrossSecureStorage.Current.SetValue(response.serial_number, response.product.model_number + ","
                                    + response.product.thumbnail.filename + "," + response.product.short_title);

                                    // Only the first returned QR code is examined, and only when
                                    // its variant and its capability list are both present.
                                    if (response.qrCodes != null && response.qrCodes.Length != 0)
                                    {
                                        if (response.qrCodes[0].variant != null && response.qrCodes[0].variant.capabilities != null)
                                        {
                                            foreach (QRCapabilities capabilities in response.qrCodes[0].variant.capabilities)
                                            {
                                                if (capabilities.name.Equals("preamp"))
                                                {
                                                    //just a sample here, amplifier may or may not exist on the traveler
                                                }
                                            }
                                        }
                                    }



                                    this.secondaryLabel.Text = "Product has been successfully registered!";
                                    // The spinner stays hidden from here to the end of this path,
                                    // including during the network check.
                                    this.activityIndicator.IsVisible = false;

                                    // Leaves the success message on screen for 3 seconds before
                                    // the label changes to the network check.
                                    await Task.Delay(TimeSpan.FromSeconds(3));
                                    // Sent after the pause, so the menu refreshes only once the
                                    // success message has been shown.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {

                                        MessagingCenter.Send(message, "UpdateMenuMessage");
                                    }
                                     );

                                    System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");



                                    //change message
                                    secondaryLabel.Text = "Checking network connection...";
                                    ContinueButton.IsVisible = false;
                                    networkResult = await viewModel.traveler.SetLocation();
                                    // This branch hands the report to NetworkStateCallback. The
                                    // equivalent branch where the registrations list was empty
                                    // uses NetworkStateCallback2.
                                    viewModel.traveler.GetNetworkState(this.NetworkStateCallback);
                                }
                                else
                                {
                                    // A local variable that hides the static popupPage field.
                                    var popupPage = new PopupPage(true);
                                    // The message includes macAddress, so the user can quote the
                                    // identifier. Every popup in this page passes false as the
                                    // second argument of setLabelText.
                                    popupPage.setLabelText("This product is not recognized. Please send this product ID: " + macAddress + " to Dalvotra Support.", false);
                                    // The popup is pushed and awaited before leaving. Popups sit
                                    // on their own navigation stack, so the page pop that follows
                                    // leaves the popup showing.
                                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                                    // Each popup exit in this handler runs the same three steps in
                                    // this order: stop disconnect handling, clear fromDashboard,
                                    // then disconnect the devices and pop the page.
                                    IgnoreDisconnects();
                                    fromDashboard = false;
                                    NavigateToLaunchScreen();

                                }





                            }
                            else
                            {
                                // display becomes true when a matching record's expiry has passed,
                                // and accessAttempted takes the matching record's verified flag.
                                // Both start false, so when nothing matches the code falls through
                                // to the error popup below.
                                bool display = false;
                                bool accessAttempted = false;
                                // Fetched only after registration has failed. The records come
                                // back as one array, which is searched for macAddress below.
                                UserRegistrationsArray response2 = await Task.Run(() =>
                                {
                                    return DependencyService.Get<IUserRegistrations>().GetUserRegistrations(false);
                                });

                                // When this call fails, the popup text comes from the failed
                                // registration response, not from this call.
                                if (response2.isSuccessful)
                                {



                                    // An empty or null list leads to the same kind of popup as a
                                    // list with no match, again built from the registration
                                    // response.
                                    if (response2.userRegistrations != null && response2.userRegistrations.Length != 0)
                                    {
                                        // Each match overwrites the fields, but display is never
                                        // cleared. With two matching records, the first expired
                                        // and the second verified, display and accessAttempted
                                        // both end true, and the expired popup wins.
                                        foreach (UserRegistrations accessGuest in response2.userRegistrations)
                                        {
                                            // Unlike the registration match, this comparison is
                                            // case-sensitive. If several entries match, the last
                                            // one wins.
                                            if (accessGuest.registration.serial_number.Equals(macAddress))
                                            {
                                                // A null expiry skips the time check, so that record
                                                // counts as not expired.
                                                if (accessGuest.access_expires_at != null)
                                                {
                                                    // An expiry time that has passed sets display. The
                                                    // expired popup then takes priority over the
                                                    // verified and PIN branches below.
                                                    // Convert.ToDateTime throws if the text cannot be
                                                    // parsed.
                                                    if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(accessGuest.access_expires_at)) > 0)
                                                    {
                                                        // With the local time at 10:00 and an expiry of
                                                        // 09:00 the same day, Compare returns a positive
                                                        // value and display is set. An expiry exactly equal
                                                        // to now returns 0 and leaves display clear.
                                                        display = true;

                                                    }
                                                }


                                                // Set even for an expired record. The expired check
                                                // below is tested first, so the PIN step is not
                                                // reached in that case.
                                                guestAccessFound = true;
                                                guestIndentifier = accessGuest.identifier;
                                                GuestAccessImageName = accessGuest.registration.product.thumbnail.filename;
                                                GuestAccessTitle = accessGuest.registration.product.short_title;
                                                // The verified flag from the server. When it is true
                                                // the PIN step is skipped.
                                                accessAttempted = accessGuest.verified;
                                                // The last matching record is kept. The verified
                                                // branch and the PIN handler read its serial number
                                                // and product details.
                                                guestRegistration = accessGuest;


                                            }
                                        }

                                        // The branches are tried in this order: expired, then
                                        // verified, then matched but unverified (the PIN step),
                                        // then no match (the error popup).
                                        if (display)
                                        {
                                            var popupPage = new PopupPage(true);
                                            popupPage.setLabelText("Your access to this product has expired.", false);

                                            await PopupNavigation.Instance.PushAsync(popupPage, true);

                                            IgnoreDisconnects();
                                            fromDashboard = false;
                                            NavigateToLaunchScreen();

                                        }
                                        else if (accessAttempted)
                                        {
                                            // The message object is created before the pause and
                                            // sent only at the end of this path.
                                            var accessMessage = new UpdateMenuMessage { message = "update" };
                                            secondaryLabel.Text = "Access has been verified!";
                                            this.activityIndicator.IsVisible = false;

                                            // Leaves "Access has been verified!" on screen for 3
                                            // seconds before the product is saved.
                                            await Task.Delay(TimeSpan.FromSeconds(3));
                                            int productId = 0;
                                            bool insert = true;
                                            string productNickname = "";

                                            // This lookup ignores case, while the match against
                                            // macAddress above did not.
                                            foreach (var product in App.connection.Table<DalvotraProduct>())
                                            {
                                                if (guestRegistration.registration.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    productId = product.Id;
                                                    productNickname = product.nickname;
                                                    insert = false;
                                                }

                                            }

                                            if (insert)
                                            {

                                                App.connection.Insert(new DalvotraProduct

                                                {
                                                    AdminPassword = "N/A",
                                                    SerialNumber = guestRegistration.registration.serial_number,
                                                    ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                                    isTrav = true,
                                                });
                                            }
                                            else
                                            {

                                                App.connection.InsertOrReplace(new DalvotraProduct

                                                {
                                                    AdminPassword = "N/A",
                                                    SerialNumber = guestRegistration.registration.serial_number,
                                                    Id = productId,
                                                    ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                                    nickname = productNickname,
                                                    isTrav = true,
                                                });
                                            }


                                            // The record matched macAddress exactly, so the
                                            // storage key written here has the same spelling as
                                            // macAddress, which the dashboard path reads later.
                                            CrossSecureStorage.Current.SetValue(guestRegistration.registration.serial_number, guestRegistration.registration.product.model_number + ","
                                             + guestRegistration.registration.product.thumbnail.filename + "," + guestRegistration.registration.product.short_title);


                                            // A second 3-second pause. About 6 seconds pass
                                            // between "Access has been verified!" and the network
                                            // check, against 3 seconds on the new-registration
                                            // path.
                                            await Task.Delay(TimeSpan.FromSeconds(3));
                                            Device.BeginInvokeOnMainThread(() =>
                                            {

                                                MessagingCenter.Send(accessMessage, "UpdateMenuMessage");
                                            }
                                       );

                                            System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");



                                            //change message
                                            secondaryLabel.Text = "Checking network connection...";
                                            ContinueButton.IsVisible = false;
                                            networkResult = await viewModel.traveler.SetLocation();
                                            // Uses NetworkStateCallback, while the same verified
                                            // case in the empty-list branch below uses
                                            // NetworkStateCallback2.
                                            viewModel.traveler.GetNetworkState(this.NetworkStateCallback);

                                        }
                                        else if (guestAccessFound)
                                        {
                                            // Waits for the user. The PIN button's handler
                                            // finishes this path.
                                            secondaryLabel.Text = "Please enter the 6 digit pin code provided in the email";

                                            // The spinner is hidden because the page now waits for
                                            // the user rather than for the server.
                                            this.activityIndicator.IsVisible = false;
                                            // The entry is shown with whatever text it already
                                            // holds. Nothing here clears it.
                                            pinCodeEntry.IsVisible = true;
                                            buttongrid.IsVisible = true;


                                        }
                                        else
                                        {
                                            /*
                                             * popup here
                                             *Json return error Message 
                                             */
                                            if (response.message != null)
                                            {

                                                // Reached when a record list came back but none of
                                                // its entries matched macAddress. The popup text
                                                // comes from the failed registration response.
                                                var popupPage = new PopupPage(true);
                                                if (response.errors != null)
                                                {

                                                    // Field errors are tried in a fixed order, and only
                                                    // the first message of the first non-null list is
                                                    // shown. With serial_number ["taken"] and nickname
                                                    // ["too long"], the popup shows "taken". With no
                                                    // field errors, it falls back to response.message.
                                                    if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                                    {

                                                        popupPage.setLabelText(response.errors.serial_number[0], false);
                                                    }
                                                    else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                                    {
                                                        popupPage.setLabelText(response.errors.nickname[0], false);
                                                    }
                                                    else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                                    {
                                                        popupPage.setLabelText(response.errors.purchased_at[0], false);
                                                    }
                                                    else
                                                    {
                                                        popupPage.setLabelText(response.message, false);
                                                    }

                                                }
                                                else
                                                {
                                                    popupPage.setLabelText(response.message, false);
                                                }


                                                // Awaited before the exit steps, like the other
                                                // popup exits.
                                                await PopupNavigation.Instance.PushAsync(popupPage, true);

                                                IgnoreDisconnects();
                                                fromDashboard = false;
                                                NavigateToLaunchScreen();

                                            }
                                            else
                                            {
                                                var popupPage = new PopupPage(true);
                                                // Used when the registration response has no message
                                                // to show.
                                                popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                                await PopupNavigation.Instance.PushAsync(popupPage, true);

                                                IgnoreDisconnects();
                                                fromDashboard = false;
                                                NavigateToLaunchScreen();

                                            }


                                        }




                                    }
                                    else
                                    {
                                        //popup here
                                        // Json return error Message
                                        if (response.message != null)
                                        {
                                            // Reached when the invited-user list is empty or null.
                                            // The popup follows the same field order as the
                                            // no-match case above.
                                            var popupPage = new PopupPage(true);
                                            if (response.errors != null)
                                            {

                                                if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                                {

                                                    popupPage.setLabelText(response.errors.serial_number[0], false);
                                                }
                                                else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                                {
                                                    popupPage.setLabelText(response.errors.nickname[0], false);
                                                }
                                                else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                                {
                                                    popupPage.setLabelText(response.errors.purchased_at[0], false);
                                                }
                                                else
                                                {
                                                    popupPage.setLabelText(response.message, false);
                                                }

                                            }
                                            else
                                            {
                                                popupPage.setLabelText(response.message, false);
                                            }


                                            await PopupNavigation.Instance.PushAsync(popupPage, true);

                                            IgnoreDisconnects();
                                            fromDashboard = false;
                                            NavigateToLaunchScreen();

                                        }
                                        else
                                        {
                                            // Generic text for an empty list when the registration
                                            // response has no message.
                                            var popupPage = new PopupPage(true);
                                            popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                            await PopupNavigation.Instance.PushAsync(popupPage, true);

                                            IgnoreDisconnects();
                                            fromDashboard = false;
                                            NavigateToLaunchScreen();

                                        }

                                    }


                                }
                                else
                                {
                                    // A "404" comment means a signed-in account is needed. The
                                    // account page is inserted below this page and this page is
                                    // popped, so Back from the account page does not return here.
                                    if (response.comment != null && response.comment.Equals("404"))
                                    {
                                        //send page that needs token
                                        var accountPage = new AccountPage(new ConnectInformation(), false, true, macAddress, "Trav");
                                        // Unlike the other exits, this one does not call
                                        // NavigateToLaunchScreen, so connected devices stay
                                        // connected. OnDisappearing still removes disconnect
                                        // handling as the page goes.
                                        Navigation.InsertPageBefore(accountPage, this);
                                        await Navigation.PopAsync();

                                        // Returning here skips the one-second timer at the end of
                                        // the handler. ButtonClicked was already cleared at the
                                        // start, so nothing is left set.
                                        return;
                                    }



                                    /*
                                    *popup here
                                    *Json return error Message 
                                    */
                                    if (response.message != null)
                                    {

                                        // Reached when the invited-user call itself failed, so the
                                        // popup text again comes from the registration response.
                                        var popupPage = new PopupPage(true);
                                        if (response.errors != null)
                                        {

                                            if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                            {

                                                popupPage.setLabelText(response.errors.serial_number[0], false);
                                            }
                                            else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                            {
                                                popupPage.setLabelText(response.errors.nickname[0], false);
                                            }
                                            else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                            {
                                                popupPage.setLabelText(response.errors.purchased_at[0], false);
                                            }
                                            else
                                            {
                                                popupPage.setLabelText(response.message, false);
                                            }

                                        }
                                        else
                                        {
                                            popupPage.setLabelText(response.message, false);
                                        }


                                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                                        IgnoreDisconnects();
                                        fromDashboard = false;
                                        NavigateToLaunchScreen();


                                    }
                                    else
                                    {
                                        // Generic text when the invited-user call failed and the
                                        // registration response has no message.
                                        var popupPage = new PopupPage(true);
                                        popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                                        IgnoreDisconnects();
                                        fromDashboard = false;
                                        NavigateToLaunchScreen();


                                    }

                                }

                            }
                        }
                    }
                    else
                    {
                        // Same sign-in redirect as above, used when the registrations list comes
                        // back empty or null.
                        if (responseSN.comment != null && responseSN.comment.Equals("404"))
                        {
                            //send page that needs token
                            var accountPage = new AccountPage(new ConnectInformation(), false, true, macAddress, "Trav");
                            // Same redirect as above. This check runs before any registration
                            // attempt in this branch.
                            Navigation.InsertPageBefore(accountPage, this);
                            await Navigation.PopAsync();

                            // Like the other account redirect, this return skips the timer at the
                            // end of the handler.
                            return;
                        }
                        // The same fixed values as in the no-match branch. registerProductClass is
                        // reused, so each call overwrites the previous values.
                        registerProductClass.retailer_id = "8";
                        registerProductClass.serial_number = macAddress;
                        registerProductClass.provider_id = "11";
                        registerProductClass.receive_offers = "0";
                        registerProductClass.originated_from = "app.vendor.example";
                        registerProductClass.qr_code_initiated = "true";

                        secondaryLabel.Text = "Registering the product...";
                        // Runs on a worker thread, as in the other registration call.
                        RegisterQR response = await Task.Run(() =>
                        {
                            return DependencyService.Get<IRegisterProduct>().registerQR(registerProductClass);
                        });



                        // Same success rule as the no-match branch: only "created" together with a
                        // serial number counts.
                        if (response.comment != null && response.comment.Equals("created"))
                        {
                            if (response.serial_number != null)
                            {
                                var message = new UpdateMenuMessage { message = "update" };
                                int productId = 0;
                                bool insert = true;
                                string productNickname = "";

                                // Matches on the server's serial number, ignoring case, so an
                                // existing local row keeps its Id and nickname.
                                foreach (var product in App.connection.Table<DalvotraProduct>())
                                {
                                    if (response.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                    {
                                        productId = product.Id;
                                        productNickname = product.nickname;
                                        insert = false;
                                    }

                                }

                                if (insert)
                                {

                                    App.connection.Insert(new DalvotraProduct

                                    {
                                        AdminPassword = "N/A",
                                        SerialNumber = response.serial_number,
                                        ModelImageFileName = response.product.thumbnail.filename,
                                        isTrav = true,
                                    });
                                }
                                else
                                {

                                    App.connection.InsertOrReplace(new DalvotraProduct

                                    {
                                        AdminPassword = "N/A",
                                        SerialNumber = response.serial_number,
                                        Id = productId,
                                        ModelImageFileName = response.product.thumbnail.filename,
                                        nickname = productNickname,
                                        isTrav = true,
                                    });
                                }

                                // The same "model,thumbnail,title" value as in the other branches.
                                // The dashboard path reads it back when this page is opened again
                                // with fromDashboard set.
                                CrossSecureStorage.Current.SetValue(response.serial_number, response.product.model_number + ","
                                + response.product.thumbnail.filename + "," + response.product.short_title);

                                if (response.qrCodes != null && response.qrCodes.Length != 0)
                                {
                                    if (response.qrCodes[0].variant != null && response.qrCodes[0].variant.capabilities != null)
                                    {
                                        foreach (QRCapabilities capabilities in response.qrCodes[0].variant.capabilities)
                                        {
                                            if (capabilities.name.Equals("preamp"))
                                            {
                                                //just a sample here, amplifier may or may not exist on the traveler
                                            }
                                        }
                                    }
                                }



                                // Shown for 3 seconds, with the spinner hidden, before the menu
                                // update and the network check.
                                this.secondaryLabel.Text = "Product has been successfully registered!";
                                this.activityIndicator.IsVisible = false;

                                await Task.Delay(TimeSpan.FromSeconds(3));
                                Device.BeginInvokeOnMainThread(() =>
                                {

                                    MessagingCenter.Send(message, "UpdateMenuMessage");
                                }
                                 );

                                System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");



                                //change message
                                secondaryLabel.Text = "Checking network connection...";
                                ContinueButton.IsVisible = false;
                                networkResult = await viewModel.traveler.SetLocation();
                                // This path and the verified-guest path in this branch use
                                // NetworkStateCallback2. Its body is the same as
                                // NetworkStateCallback.
                                viewModel.traveler.GetNetworkState(this.NetworkStateCallback2);
                            }
                            else
                            {
                                // A "created" response without a serial number ends here, the same
                                // as in the no-match branch.
                                var popupPage = new PopupPage(true);
                                popupPage.setLabelText("This product is not recognized. Please send this product ID: " + macAddress + " to Dalvotra Support.", false);
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                                IgnoreDisconnects();
                                fromDashboard = false;
                                NavigateToLaunchScreen();

                            }





                        }
                        else
                        {
                            // Same meaning as in the other branch: accessAttempted copies the
                            // verified flag, and display records an expiry that has passed.
                            bool accessAttempted = false;
                            bool display = false;
                            // Asked for only after registration has failed, as in the other
                            // branch.
                            UserRegistrationsArray response2 = await Task.Run(() =>
                            {
                                return DependencyService.Get<IUserRegistrations>().GetUserRegistrations(false);
                            });

                            // A failed call leads to a popup built from the registration response.
                            if (response2.isSuccessful)
                            {

                                if (response2.userRegistrations != null && response2.userRegistrations.Length != 0)
                                {

                                    foreach (UserRegistrations userRegistration in response2.userRegistrations)
                                    {
                                        // Case-sensitive. A record whose serial number differs
                                        // from macAddress only in letter case is not matched here,
                                        // although the registration lookup earlier ignores case.
                                        if (userRegistration.registration.serial_number.Equals(macAddress))
                                        {



                                            if (userRegistration.access_expires_at != null)
                                            {
                                                // Convert.ToDateTime parses the text using the
                                                // current culture. The record counts as expired once
                                                // the local time is past that value.
                                                if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(userRegistration.access_expires_at)) > 0)
                                                {
                                                    display = true;
                                                }
                                            }


                                            // Set for any match, including an expired one. The
                                            // expired branch is tested first below.
                                            guestAccessFound = true;
                                            guestIndentifier = userRegistration.identifier;
                                            GuestAccessImageName = userRegistration.registration.product.thumbnail.filename;
                                            GuestAccessTitle = userRegistration.registration.product.short_title;
                                            accessAttempted = userRegistration.verified;
                                            // Kept for the verified branch and the PIN handler,
                                            // which read its serial number and product details.
                                            guestRegistration = userRegistration;
                                        }

                                    }

                                    // Same order as the other branch: expired first, then
                                    // verified, then the PIN step, then the error popup.
                                    if (display)
                                    {
                                        var popupPage = new PopupPage(true);
                                        popupPage.setLabelText("Your access to this product has expired.", false);

                                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                                        IgnoreDisconnects();
                                        fromDashboard = false;
                                        NavigateToLaunchScreen();

                                    }
                                    else if (accessAttempted)
                                    {


                                        secondaryLabel.Text = "Access has been verified!";

                                        this.activityIndicator.IsVisible = false;

                                        // First 3-second pause. Another follows after the product
                                        // is saved.
                                        await Task.Delay(TimeSpan.FromSeconds(3));
                                        int productId = 0;
                                        bool insert = true;
                                        string productNickname = "";

                                        foreach (var product in App.connection.Table<DalvotraProduct>())
                                        {
                                            // Case-insensitive lookup of an existing local row, so
                                            // its Id and nickname are kept.
                                            if (guestRegistration.registration.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                            {
                                                productId = product.Id;
                                                productNickname = product.nickname;
                                                insert = false;
                                            }

                                        }

                                        if (insert)
                                        {

                                            App.connection.Insert(new DalvotraProduct

                                            {
                                                AdminPassword = "N/A",
                                                SerialNumber = guestRegistration.registration.serial_number,
                                                ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                                isTrav = true,
                                            });
                                        }
                                        else
                                        {

                                            App.connection.InsertOrReplace(new DalvotraProduct

                                            {
                                                AdminPassword = "N/A",
                                                SerialNumber = guestRegistration.registration.serial_number,
                                                Id = productId,
                                                ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                                nickname = productNickname,
                                                isTrav = true,
                                            });
                                        }


                                        // Keyed by the record's serial number, which equals
                                        // macAddress exactly because of the case-sensitive match
                                        // above.
                                        CrossSecureStorage.Current.SetValue(guestRegistration.registration.serial_number, guestRegistration.registration.product.model_number + ","
                                        + guestRegistration.registration.product.thumbnail.filename + "," + guestRegistration.registration.product.short_title);

                                        await Task.Delay(TimeSpan.FromSeconds(3));
                                        // Created after the second pause and sent straight away
                                        // through the main thread.
                                        var message2 = new UpdateMenuMessage { message = "update" };
                                        Device.BeginInvokeOnMainThread(() =>
                                        {

                                            MessagingCenter.Send(message2, "UpdateMenuMessage");
                                        }
                                 );

                                        System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");



                                        //change message
                                        secondaryLabel.Text = "Checking network connection...";
                                        ContinueButton.IsVisible = false;
                                        networkResult = await viewModel.traveler.SetLocation();
                                        // This branch uses NetworkStateCallback2. Both callbacks
                                        // share networkStatusReceived, so only the first report to
                                        // reach either one is acted on.
                                        viewModel.traveler.GetNetworkState(this.NetworkStateCallback2);

                                    }

                                    else if (guestAccessFound)
                                    {
                                        //call display password screen
                                        secondaryLabel.Text = "Please enter the 6 digit pin code provided in the email";

                                        // The page now waits for a PIN, so the spinner is hidden
                                        // and the entry and its buttons are shown.
                                        this.activityIndicator.IsVisible = false;
                                        pinCodeEntry.IsVisible = true;
                                        buttongrid.IsVisible = true;
                                    }

                                    else
                                    {
                                        /*
                                         * popup here
                                         *Json return error Message 
                                         */
                                        if (response.message != null)
                                        {

                                            // No matching record. The popup uses the registration
                                            // response, with the same field order as elsewhere in
                                            // this handler.
                                            var popupPage = new PopupPage(true);
                                            if (response.errors != null)
                                            {

                                                if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                                {

                                                    popupPage.setLabelText(response.errors.serial_number[0], false);
                                                }
                                                else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                                {
                                                    popupPage.setLabelText(response.errors.nickname[0], false);
                                                }
                                                else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                                {
                                                    popupPage.setLabelText(response.errors.purchased_at[0], false);
                                                }
                                                else
                                                {
                                                    popupPage.setLabelText(response.message, false);
                                                }

                                            }
                                            else
                                            {
                                                popupPage.setLabelText(response.message, false);
                                            }


                                            await PopupNavigation.Instance.PushAsync(popupPage, true);

                                            IgnoreDisconnects();
                                            fromDashboard = false;
                                            NavigateToLaunchScreen();

                                        }
                                        else
                                        {
                                            // Generic text when the registration response has no
                                            // message.
                                            var popupPage = new PopupPage(true);
                                            popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                            await PopupNavigation.Instance.PushAsync(popupPage, true);

                                            IgnoreDisconnects();
                                            fromDashboard = false;
                                            NavigateToLaunchScreen();

                                        }


                                    }




                                }
                                else
                                {
                                    //popup here
                                    // Json return error Message
                                    if (response.message != null)
                                    {
                                        // Reached when the invited-user list is empty or null.
                                        var popupPage = new PopupPage(true);
                                        if (response.errors != null)
                                        {

                                            if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                            {

                                                popupPage.setLabelText(response.errors.serial_number[0], false);
                                            }
                                            else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                            {
                                                popupPage.setLabelText(response.errors.nickname[0], false);
                                            }
                                            else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                            {
                                                popupPage.setLabelText(response.errors.purchased_at[0], false);
                                            }
                                            else
                                            {
                                                popupPage.setLabelText(response.message, false);
                                            }

                                        }
                                        else
                                        {
                                            popupPage.setLabelText(response.message, false);
                                        }


                                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                                        IgnoreDisconnects();
                                        fromDashboard = false;
                                        NavigateToLaunchScreen();

                                    }
                                    else
                                    {
                                        // Generic fallback for an empty list when the registration
                                        // response has no message.
                                        var popupPage = new PopupPage(true);
                                        popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                        await PopupNavigation.Instance.PushAsync(popupPage, true);

                                        IgnoreDisconnects();
                                        fromDashboard = false;
                                        NavigateToLaunchScreen();

                                    }

                                }


                            }
                            else
                            {

                                /*
                                *popup here
                                *Json return error Message 
                                */
                                if (response.message != null)
                                {

                                    // Reached when the invited-user call failed. The popup is
                                    // again built from the registration response.
                                    var popupPage = new PopupPage(true);
                                    if (response.errors != null)
                                    {

                                        if (response.errors.serial_number != null && response.errors.serial_number[0] != null)
                                        {

                                            popupPage.setLabelText(response.errors.serial_number[0], false);
                                        }
                                        else if (response.errors.nickname != null && response.errors.nickname[0] != null)
                                        {
                                            popupPage.setLabelText(response.errors.nickname[0], false);
                                        }
                                        else if (response.errors.purchased_at != null && response.errors.purchased_at[0] != null)
                                        {
                                            popupPage.setLabelText(response.errors.purchased_at[0], false);
                                        }
                                        else
                                        {
                                            popupPage.setLabelText(response.message, false);
                                        }

                                    }
                                    else
                                    {
                                        popupPage.setLabelText(response.message, false);
                                    }


                                    await PopupNavigation.Instance.PushAsync(popupPage, true);

                                    IgnoreDisconnects();
                                    fromDashboard = false;
                                    NavigateToLaunchScreen();


                                }
                                else
                                {
                                    // Generic fallback when neither call produced a message to
                                    // show.
                                    var popupPage = new PopupPage(true);
                                    popupPage.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again", false);
                                    await PopupNavigation.Instance.PushAsync(popupPage, true);

                                    IgnoreDisconnects();
                                    fromDashboard = false;
                                    NavigateToLaunchScreen();


                                }

                            }

                        }



                    }

                }
                // Clears the double-tap guard one second after the handler has finished, including
                // after the awaited work.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    // Returning false makes StartTimer run this callback once instead of repeating
                    // every second.
                    return false;
                });

            };



            // Verifies the PIN for the invited-user record found by the Continue handler. It uses
            // guestIndentifier and guestRegistration, which that handler set.
            cont.Clicked += async (sender, e) =>
            {
                // Taps that arrive while ButtonClicked is set are dropped. The timer at the end
                // clears the flag one second after this handler's work has finished.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Exactly 6 characters is required before the service is called. Anything else
                    // only shows the red prompt.
                    if (pinCodeEntry.Text != null && pinCodeEntry.Text.Length.Equals(6))
                    {
                        // Resets the colour, which an earlier failed attempt may have turned red.
                        secondaryLabel.TextColor = Color.FromHex("#565656");
                        // The status text and spinner change before the request, so the user sees
                        // progress while the worker thread waits.
                        secondaryLabel.Text = "Verifying...";
                        this.activityIndicator.IsVisible = true;
                        // The entry and both PIN buttons are hidden, so no second code can be sent
                        // while this one is being checked.
                        buttongrid.IsVisible = false;
                        pinCodeEntry.IsVisible = false;
                        // The code is sent as typed. "123456" passes the length check and goes to
                        // the server, while "12345" only brings up the red prompt below.
                        VerifyUserRegistration verify = new VerifyUserRegistration();
                        verify.pairing_code = pinCodeEntry.Text;
                        VerifyURResponse response = await Task.Run(() =>
                        {
                            // guestIndentifier was set while searching the registrations list,
                            // before the PIN entry was made visible.
                            return DependencyService.Get<IUserRegistrations>().VerifyUserRegistration(guestIndentifier, verify);
                        });
                        // On success the product is saved in the same way as on the verified path
                        // in the Continue handler.
                        if (response.isSuccessful)
                        {
                            // Created now and sent only after the second 3-second pause.
                            var message2 = new UpdateMenuMessage { message = "update" };
                            secondaryLabel.Text = "Access has been verified!";

                            this.activityIndicator.IsVisible = false;

                            // The first of two 3-second pauses. As on the verified path, about 6
                            // seconds pass before the network check.
                            await Task.Delay(TimeSpan.FromSeconds(3));
                            int productId = 0;
                            bool insert = true;
                            string productNickname = "";

                            // Case-insensitive lookup of an existing row by the record's serial
                            // number, so the row keeps its Id and nickname.
                            foreach (var product in App.connection.Table<DalvotraProduct>())
                            {
                                if (guestRegistration.registration.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                {
                                    productId = product.Id;
                                    productNickname = product.nickname;
                                    insert = false;
                                }

                            }

                            if (insert)
                            {

                                App.connection.Insert(new DalvotraProduct

                                {
                                    AdminPassword = "N/A",
                                    SerialNumber = guestRegistration.registration.serial_number,
                                    ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                    isTrav = true,
                                });
                            }
                            else
                            {

                                App.connection.InsertOrReplace(new DalvotraProduct

                                {
                                    AdminPassword = "N/A",
                                    SerialNumber = guestRegistration.registration.serial_number,
                                    Id = productId,
                                    ModelImageFileName = guestRegistration.registration.product.thumbnail.filename,
                                    nickname = productNickname,
                                    isTrav = true,
                                });
                            }

                            // The same "model,thumbnail,title" value as on the other paths, keyed
                            // by the record's serial number.
                            CrossSecureStorage.Current.SetValue(guestRegistration.registration.serial_number, guestRegistration.registration.product.model_number + ","
                            + guestRegistration.registration.product.thumbnail.filename + "," + guestRegistration.registration.product.short_title);






                            await Task.Delay(TimeSpan.FromSeconds(3));
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                MessagingCenter.Send(message2, "UpdateMenuMessage");
                            }
                     );

                            System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");



                            //change message
                            secondaryLabel.Text = "Checking network connection...";
                            ContinueButton.IsVisible = false;
                            // A local variable of this handler, separate from the networkResult in
                            // the Continue handler. GetNetworkState is called whatever it holds.
                            var networkResult = await viewModel.traveler.SetLocation();
                            // The PIN path reports to NetworkStateCallback.
                            viewModel.traveler.GetNetworkState(this.NetworkStateCallback);





                        }
                        else
                        {
                            // A "BadRequest" status, such as a wrong PIN, leaves the entry on
                            // screen for another try. Any other failure shows a popup and leaves
                            // the page.
                            if (response.statusCode.Equals("BadRequest"))
                            {
                                // The spinner is hidden and the entry and buttons come back, so
                                // the user can try another code.
                                this.activityIndicator.IsVisible = false;
                                pinCodeEntry.IsVisible = true;
                                buttongrid.IsVisible = true;
                                // Shows the server's message in red. The next tap with six
                                // characters sets the colour back to grey before verifying.
                                secondaryLabel.Text = response.message;
                                secondaryLabel.TextColor = Color.Red;
                            }
                            else
                            {




                                var popupPage = new PopupPage(true);
                                // The server's message is shown as it comes back, without the
                                // field-level lookup used for registration errors.
                                popupPage.setLabelText(response.message, false);
                                await PopupNavigation.Instance.PushAsync(popupPage, true);

                                IgnoreDisconnects();
                                fromDashboard = false;
                                NavigateToLaunchScreen();
                                // Runs after NavigateToLaunchScreen has returned at its awaited
                                // pop, while the page may still be on screen.
                                this.activityIndicator.IsVisible = false;
                            }

                        }

                    }
                    else
                    {
                        // Reached for null text and for any length other than 6, including an
                        // empty entry.
                        secondaryLabel.Text = "Please enter the 6 digit pin code provided in the email";
                        secondaryLabel.TextColor = Color.Red;
                    }





                    // Started on every path through the guarded block, so the PIN button works
                    // again one second after a bad entry or a failed verification.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });

                }


            };





            // No double-tap guard here. Each tap disconnects the devices and pops the page.
            cancel.Clicked += async (sender, e) =>
            {



                // Leaves the page in the same way as the popup exits, but shows no popup.
                IgnoreDisconnects();
                fromDashboard = false;
                NavigateToLaunchScreen();




            };



            // Runs once, because the callback returns false. If Bluetooth setup has not finished
            // within 45 seconds, the devices are disconnected and the page is left. The callback
            // does nothing if the page has already closed.
            Device.StartTimer(TimeSpan.FromSeconds(45), () =>
            {

                // If setup completes after 30 seconds, BLESetupComplete is set and the page stays.
                // If setup has not completed at 45 seconds, the page is left, even while a server
                // call started by Continue might still be running.
                if (!BLESetupComplete && Navigation.NavigationStack.Contains(this))
                {
                    IgnoreDisconnects();
                    fromDashboard = false;
                    NavigateToLaunchScreen();
                }



                // Returning false stops the timer after this single run.
                return false;
            });


            // The event may be raised off the UI thread, so the controls are changed on the main
            // thread.
            viewModel.OnSetupComplete += () =>
            {
                Device.BeginInvokeOnMainThread(() =>
               {
                   // Set inside the main-thread action, so the 45-second timer sees the flag only
                   // once this action has run.
                   BLESetupComplete = true;
                   secondaryLabel.Text = "Press continue";
                   activityIndicator.IsVisible = false;
                   // Besides OnAppearing, this is the only place that shows the main Continue
                   // button.
                   ContinueButton.IsVisible = true;

               }
               );




            };
        }

        /// <summary>
        /// Removes disconnect handling whenever the page is hidden, including when the home page or
        /// account page is pushed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removed on every hide. OnAppearing registers the handler again when the page comes
            // back.
            IgnoreDisconnects();
        }

        /// <summary>
        /// Removes the handler that ObserveDisconnects registered. Every exit that disconnects the
        /// devices calls this first, so the disconnection is not reported as a lost device.
        /// </summary>
        public void IgnoreDisconnects()
        {
            App.deviceManager.RemoveDisconnect();
        }

        /// <summary>
        /// Registered as the disconnect handler. It shows a popup for 2 seconds, then opens the
        /// grid page and rebuilds the menu. The trailing catch covers the case where no popups are
        /// left to close. It returns true without waiting for the main-thread work.
        /// </summary>
        public bool DisconnectedFromDevice()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                System.Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
                // A local popup that hides the static popupPage field. PopAllAsync at the end
                // closes it.
                Dalvotra.CustomViews.PopupPageViews.GenericTaskInProgressPopup popupPage = new Dalvotra.CustomViews.PopupPageViews.GenericTaskInProgressPopup("Device Disconnected");
                await PopupNavigation.Instance.PushAsync(popupPage, true);

                await Task.Delay(TimeSpan.FromSeconds(2));
                // Cleared before the grid page is pushed. The constructor does the opposite and
                // sets it to true.
                BluetoothRegistration.CanNavigateToStartUp = false;
                // Pushed on top of this page, so this page stays underneath in the navigation
                // stack. Both arguments come from the static GridPage.currentConnectInformation.
                await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
                // Replaces the side menu with one built from the same connect information.
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                try
                {
                    // Closes the disconnect popup together with any other open popups.
                    await PopupNavigation.Instance.PopAllAsync();
                }
                catch { }




            });

            return true;

        }


        /// <summary>
        /// Paired with IgnoreDisconnects. It is called in OnAppearing, so handling comes back after
        /// returning from a pushed page.
        /// </summary>
        public void ObserveDisconnects()
        {

            // Passes DisconnectedFromDevice as the handler, so a lost device is reported to this
            // page instance.
            App.deviceManager.SetupForDisconnect(DisconnectedFromDevice);

        }

        /// <summary>
        /// async void, so callers do not wait for it. The devices are disconnected first, then the
        /// page is popped. Any error while listing devices leaves the list empty, and the pop still
        /// happens.
        /// </summary>
        private async void NavigateToLaunchScreen()
        {
            var connectedDevices = new List<Dalvotra.Models.Bluetooth.Interfaces.IDalvotraDevice>();
            try
            {
                connectedDevices = App.deviceManager.GetConnectedDevices();
            }
            catch (Exception ex)
            {

            }

            // Each connected device is disconnected before the pop. Every caller in this page has
            // already removed disconnect handling, so these disconnects raise no popup from this
            // page.
            foreach (var device in connectedDevices)
            {
                App.deviceManager.DisconnectDalvotraDevice(device);
            }
            // Pops this page and returns to the page that opened it. OnDisappearing runs as the
            // page goes.
            await Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();

            // Registered on every appearance, both the first one and each return from a pushed
            // page.
            ObserveDisconnects();
            // Covers setup that finished while the page was not showing, so the Continue button
            // still appears.
            if (viewModel.setupCompleted)
            {
                // The same updates as the OnSetupComplete handler, done directly because
                // OnAppearing already runs on the UI thread.
                BLESetupComplete = true;
                secondaryLabel.Text = "Press continue";
                activityIndicator.IsVisible = false;
                ContinueButton.IsVisible = true;

            }

        }



        /// <summary>
        /// Returning true stops the default back behaviour, because the page pops itself after
        /// disconnecting. Disconnect handling is removed first, like the on-screen back button,
        /// so the disconnect popup is not raised.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            // The same two steps as the on-screen back button, without the ButtonClicked check.
            IgnoreDisconnects();
            NavigateToLaunchScreen();
            return true;
        }




        /// <summary>
        /// Handles the antenna's network report. Connected means Wi-Fi with internet. Any other
        /// state with an SSID means Wi-Fi without internet. No SSID means no Wi-Fi. In every case
        /// the firmware-update flags are set and the home page is pushed, and the push is not
        /// awaited.
        /// </summary>
        private bool NetworkStateCallback(Dalvotra.Models.Dalvotra.Device.Traveler.Traveler.NetworkState state, string ssid)
        {

            if (!networkStatusReceived)
            {
                // Set first, so any report that arrives after this point is dropped, whichever
                // callback receives it.
                networkStatusReceived = true;
                System.Console.WriteLine($"State: {state}, SSID: {ssid}");

                // TravHomePage reads these static values when it is built, so they must be set
                // before it is created.
                TravHomePage.serialNumber = macAddress;


                // Connected is the only state that counts as Wi-Fi with internet. Other states are
                // split on whether an SSID came with the report.
                if (state.Equals(Dalvotra.Models.Dalvotra.Device.Traveler.Traveler.NetworkState.Connected))
                {
                    System.Console.WriteLine($"Get Network State: {state}");
                    // hasWifi takes one wifiState value: hasInternet here, isConnected for an SSID
                    // without internet, and NoConnnection when no SSID came back.
                    TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                    TravHomePage.connectedWifiSSID = ssid;
                    // Both update checks run, and either one being true is enough to set
                    // updateAvailable. No branch here sets it to false.
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    // Removed before the push. OnDisappearing removes it again as the home page
                    // covers this one.
                    IgnoreDisconnects();
                    fromDashboard = false;
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    // This page stays under the home page on the stack. Returning from the home
                    // page shows it again, and OnAppearing runs.
                    Navigation.PushAsync(tpage);
                }
                else if (ssid != null)
                {

                    System.Console.WriteLine($"Get Network State: {state}");
                    // For example, a state other than Connected with the SSID "HomeNet" sets
                    // hasWifi to isConnected and connectedWifiSSID to "HomeNet".
                    TravHomePage.hasWifi = TravHomePage.wifiState.isConnected;
                    TravHomePage.connectedWifiSSID = ssid;
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    IgnoreDisconnects();
                    fromDashboard = false;
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    Navigation.PushAsync(tpage);
                }
                else
                {
                    System.Console.WriteLine($"Get Network State: {state}");
                    // No SSID came back, so connectedWifiSSID keeps whatever value it already had.
                    TravHomePage.hasWifi = TravHomePage.wifiState.NoConnnection;
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    IgnoreDisconnects();
                    fromDashboard = false;
                    // isConnected is set to true in all three branches, including this one with no
                    // Wi-Fi.
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    Navigation.PushAsync(tpage);



                }



            }
            // Returns true whether this report was acted on or dropped.
            return true;
        }

        /// <summary>
        /// Same as NetworkStateCallback and shares the networkStatusReceived flag with it, so only
        /// one of the two callbacks pushes the home page.
        /// </summary>
        private bool NetworkStateCallback2(Dalvotra.Models.Dalvotra.Device.Traveler.Traveler.NetworkState state, string ssid)
        {

            if (!networkStatusReceived)
            {
                // Setting the shared flag here also stops NetworkStateCallback from acting on a
                // later report, and the reverse.
                networkStatusReceived = true;
                System.Console.WriteLine($"State: {state}, SSID: {ssid}");
                TravHomePage.serialNumber = macAddress;
                // The same three-way split as NetworkStateCallback: Connected, any other state
                // with an SSID, and no SSID.
                if (state.Equals(Dalvotra.Models.Dalvotra.Device.Traveler.Traveler.NetworkState.Connected))
                {
                    System.Console.WriteLine($"Get Network State: {state}");
                    TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                    TravHomePage.connectedWifiSSID = ssid;
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    IgnoreDisconnects();
                    fromDashboard = false;
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    Navigation.PushAsync(tpage);
                }
                else if (ssid != null)
                {
                    System.Console.WriteLine($"Get Network State: {state}");
                    TravHomePage.hasWifi = TravHomePage.wifiState.isConnected;
                    TravHomePage.connectedWifiSSID = ssid;
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    IgnoreDisconnects();
                    fromDashboard = false;
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    Navigation.PushAsync(tpage);
                }
                else
                {
                    System.Console.WriteLine($"Get Network State: {state}");
                    // As in the first callback, connectedWifiSSID keeps its earlier value when no
                    // SSID is reported.
                    TravHomePage.hasWifi = TravHomePage.wifiState.NoConnnection;
                    var pageResult = viewModel.traveler.isFirmwareUpdateAvailable();
                    var pageResultOdu = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (pageResult || pageResultOdu)
                    {
                        TravHomePage.updateAvailable = true;


                    }
                    IgnoreDisconnects();
                    fromDashboard = false;
                    TravHomePage.isConnected = true;
                    TravHomePage tpage = new TravHomePage(false);
                    // Not awaited, as in NetworkStateCallback.
                    Navigation.PushAsync(tpage);



                }



            }
            // Returns true in every case.
            return true;
        }
    }
}
