/*
 * Shows a password prompt for a device at a given host address and sends the user to the next page
 * based on the device's answer. The constructor builds the header bar and wires three handlers:
 * back-arrow tap, login button and recover-password tap. They share the ButtonClicked flag, which
 * blocks a second tap while one is running. Login first checks that the phone and the host share
 * the first three address octets. It then asks the device to validate the password, stores or
 * updates a local DalvotraProduct row keyed by serial number, and replaces this page in the
 * navigation stack with the next one.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Dalvotra.Utility;
using Plugin.SecureStorage;
using Newtonsoft.Json;
using Rollbar;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Login : ContentPage
    {
        /// <summary>
        /// Re-entry guard shared by all three tap handlers and the login button. Each handler
        /// returns at once while it is true. It is set true when work starts. It goes back to false
        /// at once after a rejected password, or one second later from a timer after the recover
        /// flow or any handled exception.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Resource prefix that image file names are appended to for ImageSource.FromResource, e.g.
        /// "WLogoWhite.png" becomes the full embedded-resource name.
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Host address kept for OnBackButtonPressed, which cannot reach the constructor's hostIP
        /// parameter.
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// Connection details handed to the constructor. OnBackButtonPressed passes them on. A
        /// successful login does not update this property, because it overwrites only the captured
        /// constructor parameter.
        /// </summary>
        public ConnectInformation connectInfo { get; set; }

        /// <summary>
        /// showInvalidPassword shows the error label when the page opens. passwordChanged picks the
        /// page after a successful login. closePopup pops one popup shortly after construction. Any
        /// exception here is logged and the page stays partly built.
        /// </summary>
        public Login(bool showInvalidPassword, string hostIP, bool passwordChanged, bool closePopup, ConnectInformation connectInformation)
        {
            try
            {
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                connectInfo = connectInformation;
                IPAddress = hostIP;

                ButtonClicked = false;
                loginbutton.BackgroundColor = DalvotraColors.DalvotraBlue();

                string[] first3hostIP = hostIP.Split('.');
                string first3hostIPstring = first3hostIP[0] + "." + first3hostIP[1] + "." + first3hostIP[2];
                
                if (closePopup)
                {
                    // Pops one popup 50 ms after construction, so it runs after the current page
                    // setup. ClosePopup returns false, so the timer fires only once.
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 50), ClosePopup);
                }

                NavigationPage.SetHasNavigationBar(this, false);

                // Header row of 45 units with three star columns in a 15/60/25 split. The back
                // arrow sits in column 0, the logo in column 2, and the middle column stays empty.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });

                var icon = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Opacity = 1,
                    Margin = new Thickness(0, 5, 10, 5)
                };

                var backbuttonFrame = new Frame()
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                var backbutton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Opacity = 1,
                    Margin = new Thickness(5, 5, 5, 5)
                };

                backbuttonFrame.Content = backbutton;

                grid.Children.Add(backbutton, 0, 0);
                grid.Children.Add(icon, 2, 0);

                grid.BackgroundColor = Color.FromHex("#6D6E71");

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Back arrow: swaps this page for AddDevicePage with an empty ConnectInformation
                // and a menu built with the host text "Invalid". ButtonClicked is never reset on
                // success, because the page is leaving.
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    try
                    {
                        if (ButtonClicked)
                        {
                            return;
                        }
                        ButtonClicked = true;
                        ConnectInformation emptyConnectInformation = new ConnectInformation();
                        App.MasterDetailPage.Master = new Menu(emptyConnectInformation, "Invalid");
                        // Inserting the next page before this one and then popping replaces the
                        // current page without letting the stack grow. Every navigation in this
                        // file uses the same pattern.
                        Navigation.InsertPageBefore(new AddDevicePage(true, emptyConnectInformation), this);
                        await Navigation.PopAsync(true);
                    }
                    catch (Exception ex)
                    {
                        // Failures are always logged to Rollbar. The console trace and the error
                        // popup appear only when App.displayErrorMSG is set.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popupPage);
                        }
                    }
                };

                // The same recognizer goes on both the frame and the image. The frame itself is
                // never added to the grid.
                backbuttonFrame.GestureRecognizers.Add(tapGestureRecognizer);
                backbutton.GestureRecognizers.Add(tapGestureRecognizer);

                // Login flow: validate input, show a loading popup, compare subnets, ask the
                // device to check the password, save the product row, then navigate according to
                // the result.
                loginbutton.Clicked += async (s, e) =>
                {
                    try
                    {
                        String inputpass = passwordentry.Text;
                        // Empty or whitespace input shows the error label and clears the entry. It
                        // is checked before ButtonClicked, so it works even while another action
                        // is running.
                        if (string.IsNullOrWhiteSpace(inputpass))
                        {
                            PasswordError.IsVisible = true;
                            passwordentry.Text = "";
                        }
                        else
                        {
                            if (ButtonClicked)
                            {
                                return;
                            }
                            // The password is wrapped once. The same _password value goes into the
                            // app properties, the device check and the saved product row.
                            LoginInformation loginInformation = new LoginInformation(inputpass);

                            var popup = new PopupPage(false);
                            popup.setLabelText("Loading...", true);
                            await PopupNavigation.Instance.PushAsync(popup);
                            // The flag is raised only after the loading popup is on screen. The
                            // catch block relies on this order: a true flag means there is a popup
                            // to pop.
                            ButtonClicked = true;

                            if (PasswordError.IsVisible)
                            {
                                PasswordError.IsVisible = false;
                            }

                            // The entered password is kept in Application.Current.Properties under
                            // "password" before the entry field is cleared.
                            Application.Current.Properties["password"] = loginInformation._password;

                            passwordentry.Text = "";

                            // The phone's address lookup runs on a worker thread through the
                            // platform service. A result of "Invalid" means no address.
                            var s7 = Task.Run(() => {
                                return DependencyService.Get<IIPAddressManager>().GetIPAddress();
                            });
                            string phoneIP = await s7;

                            string first3phoneIPstring;

                            if (phoneIP != "Invalid")
                            {
                                char[] charSeparators = new char[] { '.' };
                                string[] first3phoneIP = phoneIP.Split(charSeparators);
                                first3phoneIPstring = first3phoneIP[0] + "." + first3phoneIP[1] + "." + first3phoneIP[2];
                            }
                            else
                            {
                                first3phoneIPstring = "Invalid";
                            }

                            if (first3hostIPstring == first3phoneIPstring)
                            {
                                var s6 = Task.Run(() => {
                                    return DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, loginInformation._password);
                                });
                                // Overwrites the captured constructor parameter with the device's
                                // reply. ValidPassword is then read as "Valid", "Invalid" or some
                                // other value.
                                connectInformation = await s6;

                                if (connectInformation.ValidPassword.Equals("Valid"))
                                {
                                    // Stays empty when the reply has no model, so the saved row
                                    // gets an empty image name.
                                    string imageFile = "";

                                    // Order matters because several tests overlap. With a product
                                    // value, "WF2-TH2" anywhere in it wins first, then a "GW"
                                    // prefix, then the model tests. Without a product value, only
                                    // the model tests run. Among the model tests, "ConnecT" plus
                                    // "2" comes before the 4G/Marine test, and any other "ConnecT"
                                    // model becomes WF1. For example, model "Marine Unit" gives
                                    // ConnecT4G1, and model "Other" falls through to ConnecT20.
                                    if (connectInformation.model != null)
                                    {
                                        if (connectInformation.product != null)
                                        {
                                            if (connectInformation.product.Contains("WF2-TH2"))
                                            {
                                                imageFile = "ConnecT20";
                                            }
                                            else if (connectInformation.product.StartsWith("GW"))
                                            {
                                                imageFile = "Gateway";
                                            }
                                            else if (connectInformation.model.Equals("Dalvotra Connect 2.0") || (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                            {
                                                imageFile = "ConnecT20";
                                            }
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") || ((connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) || connectInformation.model.Contains("Marine")))
                                            {
                                                imageFile = "ConnecT4G1";
                                            }
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") || connectInformation.model.Contains("ConnecT"))
                                            {
                                                imageFile = "ConnecTWF1";
                                            }
                                            else
                                            {
                                                imageFile = "ConnecT20";
                                            }
                                        }
                                        else if (connectInformation.model.Equals("Dalvotra Connect 2.0") || (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                        {
                                            imageFile = "ConnecT20";
                                        }
                                        else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") || ((connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) || connectInformation.model.Contains("Marine")))
                                        {
                                            imageFile = "ConnecT4G1";
                                        }
                                        else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") || connectInformation.model.Contains("ConnecT"))
                                        {
                                            imageFile = "ConnecTWF1";
                                        }
                                        else
                                        {
                                            imageFile = "ConnecT20";
                                        }
                                    }

                                    int confirmID = 0;
                                    bool first = true;
                                    String nickname = "";
                                    // Scans every stored product for one with the device's serial
                                    // number. If several rows match, the last one scanned supplies
                                    // the Id and nickname. first stays true only when nothing
                                    // matched.
                                    foreach (var product in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (connectInformation.board.serial_no.Equals(product.SerialNumber))
                                        {
                                            confirmID = product.Id;
                                            nickname = product.nickname;
                                            first = false;
                                        }
                                    }
                                    if (first)
                                    {
                                        // New serial: a row is inserted without Id or nickname.
                                        App.connection.Insert(new DalvotraProduct
                                        {
                                            AdminPassword = loginInformation._password,
                                            SerialNumber = connectInformation.board.serial_no,
                                            ModelImageFileName = imageFile
                                        });
                                    }
                                    else
                                    {
                                        // Known serial: the row is rewritten under the same Id. It
                                        // keeps the stored nickname and refreshes the password and
                                        // image name.
                                        App.connection.InsertOrReplace(new DalvotraProduct
                                        {
                                            AdminPassword = loginInformation._password,
                                            SerialNumber = connectInformation.board.serial_no,
                                            Id = confirmID,
                                            ModelImageFileName = imageFile,
                                            nickname = nickname
                                        });
                                    }
                                    // Sets the secure-storage flag "HasConnecT" to "True" after
                                    // any successful login.
                                    CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                                    // A login right after a password change opens
                                    // ConnectLaunchScreen. Otherwise it opens GridPage. Both also
                                    // rebuild the side menu with the new connection and enable the
                                    // menu swipe gesture.
                                    if (passwordChanged)
                                    {
                                        App.MasterDetailPage.Master = new Menu(connectInformation, hostIP);
                                        App.MasterDetailPage.IsGestureEnabled = true;
                                        Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInformation, hostIP, false, true), this);
                                        await Navigation.PopAsync(true);
                                    }
                                    else
                                    {
                                        App.MasterDetailPage.Master = new Menu(connectInformation, hostIP);
                                        App.MasterDetailPage.IsGestureEnabled = true;
                                        Navigation.InsertPageBefore(new GridPage(connectInformation, hostIP, true), this);
                                        await Navigation.PopAsync(true);
                                    }
                                }
                                else if (connectInformation.ValidPassword.Equals("Invalid"))
                                {
                                    // Rejected password: the flag is cleared at once so the user
                                    // can retry. The loading popup is popped and the error label
                                    // is shown, and the page stays.
                                    ButtonClicked = false;
                                    ClosePopup();
                                    PasswordError.IsVisible = true;
                                }
                                else
                                {
                                    // A ValidPassword that is neither "Valid" nor "Invalid" sends
                                    // the user to AddDevicePage with the reply as received.
                                    App.MasterDetailPage.Master = new Menu(connectInformation, hostIP);
                                    Navigation.InsertPageBefore(new AddDevicePage(true, connectInformation), this);
                                    await Navigation.PopAsync(true);
                                }
                            }
                            else
                            {
                                // Different subnet: a blank ConnectInformation is sent to
                                // AddDevicePage, but the menu still gets the real host address.
                                ConnectInformation emptyConnectInformation = new ConnectInformation();
                                App.MasterDetailPage.Master = new Menu(emptyConnectInformation, hostIP);
                                Navigation.InsertPageBefore(new AddDevicePage(true, emptyConnectInformation), this);
                                await Navigation.PopAsync(true);
                            }

                            loginInformation = null;
                        }
                        inputpass = null;
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        // A true flag means the loading popup was pushed, so it is popped. Any
                        // failure from that pop is ignored so the error report still runs.
                        if (ButtonClicked)
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }
                        }
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        // The guard is released one second after the error, which blocks repeat
                        // taps while the error popup appears.
                        Device.StartTimer(TimeSpan.FromSeconds(1), delegate {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                var recoverPasswordTap = new TapGestureRecognizer();
                // Recover-password tap: with a stored "userToken", fetch the account's product
                // registrations. Without one, open AccountPage if the internet is reachable.
                // loadingPopup lets the catch block remove only the popup this handler pushed.
                recoverPasswordTap.Tapped += async (s, e) =>
                {
                    PopupPage loadingPopup = null;
                    try
                    {
                        if (ButtonClicked)
                        {
                            return;
                        }
                        ButtonClicked = true;
                        // A fresh, empty ConnectInformation is passed to whichever page opens.
                        // This local hides the connectInfo property inside the handler.
                        ConnectInformation connectInfo = new ConnectInformation();
                        if (CrossSecureStorage.Current.HasKey("userToken"))
                        {
                            PopupPage pop = new PopupPage(false);
                            pop.setLabelText("Getting Registered Products...", true);
                            await PopupNavigation.Instance.PushAsync(pop);
                            loadingPopup = pop;

                            // The registration list is fetched on a worker thread through the
                            // platform service, with pagination turned off.
                            var s1 = Task.Run(() => {
                                return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/products/registrations?paginated=false");
                            });
                            DalvotraWebServer dalvotraServerInformation = await s1;

                            // A null or empty registration array is treated as no products. In
                            // that case the loading popup is swapped for a message popup instead
                            // of navigating.
                            if (dalvotraServerInformation.registrations != null && dalvotraServerInformation.registrations.Length != 0)
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch { }
                                // This pushes onto the master-detail Detail stack, not this page's
                                // Navigation, and then closes the side menu.
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new MyRegisteredProducts(connectInfo, dalvotraServerInformation));
                                App.MasterDetailPage.IsPresented = false;
                            }
                            else
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch { }
                                pop = new PopupPage(true);
                                pop.setLabelText("No products registered to this account", false);
                                await PopupNavigation.Instance.PushAsync(pop);
                            }
                            dalvotraServerInformation = null;
                        }
                        else
                        {
                            // CheckForInternet can make up to three attempts before this branch is
                            // chosen.
                            if (await CheckForInternet())
                            {
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(connectInfo, false, false));
                            }
                            else
                            {
                                PopupPage pop = new PopupPage(true);
                                pop.setLabelText("No internet connection. Check your network and try again.", false);
                                await PopupNavigation.Instance.PushAsync(pop);
                            }
                        }
                        // On the normal path the guard also reopens after one second, whether or
                        // not a page was pushed.
                        Device.StartTimer(TimeSpan.FromSeconds(1), delegate {
                            ButtonClicked = false;
                            return false;
                        });
                        connectInfo = null;
                    }
                    catch (Exception ex)
                    {
                        // The loading popup is removed by reference, and only while it is still on
                        // the popup stack. This avoids popping some other popup that is on top.
                        if (loadingPopup != null && PopupNavigation.Instance.PopupStack.Contains(loadingPopup))
                        {
                            try { await PopupNavigation.Instance.RemovePageAsync(loadingPopup); } catch { }
                        }
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), delegate {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                recoverpassword.GestureRecognizers.Add(recoverPasswordTap);

                // Every text element takes the app-wide font size, which overrides any size set in
                // XAML.
                PasswordError.FontSize = App.fontSize;
                EnterPassword.FontSize = App.fontSize;
                passwordentry.FontSize = App.fontSize;
                loginbutton.FontSize = App.fontSize;
                recoverpassword.FontSize = App.fontSize;
                passwordlabel.FontSize = App.fontSize;

                if (showInvalidPassword)
                {
                    PasswordError.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The constructor cannot await, so the error popup's PushAsync is started without
                // being awaited.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
        }
        /// <summary>
        /// Handles the hardware back button. If any product rows are stored, it goes to GridPage,
        /// otherwise to AddDevicePage. Both use the saved IPAddress and connectInfo. Returning true
        /// stops the default back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
            {
                string hostIP = IPAddress;
                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                Navigation.InsertPageBefore(new GridPage(connectInfo, hostIP, false), this);
                Navigation.PopAsync(true);
            }
            else    // there is no saved product data on the phone
            {
                string hostIP = IPAddress;
                App.MasterDetailPage.Master = new Menu(connectInfo, hostIP);
                Navigation.InsertPageBefore(new AddDevicePage(false, connectInfo), this);
                Navigation.PopAsync(true);
            }

            return true;
        }

        /// <summary>
        /// Returns true if any of three connectivity checks, passed 3, 6 and 9 in that order,
        /// returns "success". A success on the second or third check also sends a report naming the
        /// retry, together with the phone manufacturer and model. Any exception is logged and
        /// possibly reported, and the method returns false.
        /// </summary>
        static async Task<bool> CheckForInternet()
        {
            try
            {
                // Each check runs on a worker thread. The next one starts only after the previous
                // one fails, so the worst case is three checks in sequence.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";
                    // The retry report is awaited before returning true, so the caller continues
                    // only after it has been sent.
                    await Task.Run(() => {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9";
                    await Task.Run(() => {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                    await Task.Run(() => {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
            // Reached only after the catch block runs. The plain failure branch returns false on
            // its own.
            return false;
        }

        /// <summary>
        /// Returns false so that, when used as a Device.StartTimer callback, the timer runs only
        /// once. The constructor and the rejected-password branch both use it to pop the top popup.
        /// </summary>
        static bool ClosePopup()
        {
            try
            {
                // PopAsync is not awaited, so the catch sees only exceptions thrown before the
                // returned task starts. Later failures in the pop are not observed here.
                PopupNavigation.Instance.PopAsync(true);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
