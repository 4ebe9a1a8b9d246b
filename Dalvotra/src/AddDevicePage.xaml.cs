/*
 * Builds the page for choosing how to find an antenna and runs the network scan behind its Wi-Fi
 * button. The constructor lays out the views in code, prunes earlier pages from the navigation
 * stack on a one-shot timer, and wires three tap handlers that share the ButtonClicked debounce
 * flag. The Bluetooth button asks for location permission before pushing the finder page. The
 * Wi-Fi button shows a popup and starts InvokeAsync, which probes candidate hosts on the phone's
 * subnet, saves any antenna it finds to the SQLite product table, and opens the login, grid or
 * "nothing found" view. Cancel branches on saved products and on CheckInternetConnection's
 * retries.
 */
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalvotra.BluetoothViews;
using Dalvotra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDevicePage : ContentPage
    {
        /// <summary>
        /// Prefix for embedded resource names; every image source below is built as this prefix
        /// plus a file name, so resources must live under this path in the assembly.
        /// </summary>
        public string imagePath { get; set; }
        public SQLite.SQLiteConnection connection;
        /// <summary>
        /// Debounce flag shared by the Bluetooth, Wi-Fi and Cancel handlers and by InvokeAsync's
        /// catch. A handler returns at once while it is true, and each path clears it on a
        /// one-second timer instead of right away, so repeated taps within that second are ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }
        
        /// <summary>
        /// The whole body runs inside one try, so a failure while building the page is logged and,
        /// if enabled, shown as a popup instead of escaping the constructor. The information
        /// argument is captured by the Cancel handler and read only when that label is tapped.
        /// </summary>
        public AddDevicePage(bool showNoDevices, ConnectInformation information)
        {
            try
            {
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;

                BackgroundImageSource = "Background960x1440.png";
                
                // menuimage, bargrid and grid are declared in the XAML and are null until
                // InitializeComponent runs, so every use of them has to come after this call.
                InitializeComponent();
                // Lets the flyout menu be opened by swipe as well as by the menu button below.
                App.MasterDetailPage.IsGestureEnabled = true;
                
                menuimage.Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png");
                menuimage.Aspect = Aspect.AspectFit;
                menuimage.BackgroundColor = Color.Transparent;
                menuimage.HeightRequest = 25;
                menuimage.HorizontalOptions = LayoutOptions.Start;
                menuimage.VerticalOptions = LayoutOptions.Start;
                // Setting IsPresented opens the flyout menu; it does not navigate.
                menuimage.Clicked += async (sender, e) =>
                {
                    App.MasterDetailPage.IsPresented = true;
                };

                //Labels
                Label instructionLabel = new Label
                {
                    Text = "Choose how to connect to your device",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = App.fontSize,
                    IsVisible = true,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(5, 25, 5, 5)
                };

                Label cancelLabel = new Label
                {
                    Text = "Cancel",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    FontSize = App.fontSize,
                    IsVisible = true,
                    Margin = new Thickness(0, 0, 5, 5),
                    TextColor = Color.FromHex("#008bce")
                };

                //Images
                ImageButton wifiImage = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "WiFiScanButton.png"),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 10, 5, 5)
                };

                ImageButton btImage = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "BTScanButton.png"),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(5, 5, 5, 10),
                    VerticalOptions = LayoutOptions.Start
                };

                Image winImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 10, 5),
                    Opacity = 1
                };

                Image togoImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                Button addTraveler = new Button
                {
                    Text = "Travler",
                    BackgroundColor = Color.Black,
                    TextColor = Color.White
                };

                // Pushes onto the Detail page's navigation stack, not this page's own Navigation
                // that the Bluetooth handler uses.
                addTraveler.Clicked += async (sender, e) =>
                {
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new TravWifiSetupOverviewPage(false));
                };


                // Top bar: one fixed 45-unit row and three star columns in the ratio 0.15 : 0.6 :
                // 0.25. For example, a 400-unit-wide screen gives columns of 60, 240 and 100
                // units.
                bargrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                bargrid.BackgroundColor = Color.FromHex("#6D6E71");
                // The logo goes in column 2, the rightmost quarter of the bar, at row 0.
                bargrid.Children.Add(winImage, 2, 0);

                StackLayout stack = new StackLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

                StackLayout stack2 = new StackLayout { BackgroundColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand };

                stack.Children.Add(btImage);

                stack2.Children.Add(wifiImage);

                // Star heights split the free height 2 : 3 : 3 : 2; on a 1000-unit-tall grid that
                // is 200, 300, 300 and 200 units.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Runs once, 500 ms after construction, so the page has had time to be pushed, and
                // then removes the listed setup pages from the stack so back navigation can no
                // longer reach them.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    // The stack is copied first because RemovePage changes NavigationStack, and
                    // changing a collection while a foreach walks it throws.
                    List<Page> stack3 = new List<Page>();
                    foreach (Page page in Navigation.NavigationStack)
                    {
                        stack3.Add(page);
                    }
                    // Reversing walks the pages from the top of the stack down toward the root.
                    stack3.Reverse();
                    foreach (Page page in stack3)
                    {
                        // Matching is on the plain type name string, so renaming any of these
                        // classes would stop that page from being removed, with no compile error.
                        if (page.GetType().Name.Equals("StartUp") || page.GetType().Name.Equals("TermsAndConditions") ||
                            page.GetType().Name.Equals("LoginStartUp") || page.GetType().Name.Equals("AccountPage") || page.GetType().Name.Equals("CodeScannerPage"))
                        {
                            Navigation.RemovePage(page);
                        }
                    }
                    // Returning false stops the timer after this single run.
                    return false;
                });

                // A snapshot of the product table taken when the page is built; the Cancel handler
                // reads this list, so products saved later by a scan do not change its count.
                var details = App.connection.Table<DalvotraProduct>().Select(x => x).ToList();

                // Row 1 holds the instruction, rows 2 and 3 hold the Bluetooth and Wi-Fi button
                // stacks, and Cancel goes in row 4.
                grid.Children.Add(instructionLabel, 0, 1);
                grid.Children.Add(stack, 0, 2);
                grid.Children.Add(stack2, 0, 3);
                grid.Children.Add(cancelLabel, 0, 4);

                // The Bluetooth finder is only pushed once location permission is granted; any
                // other outcome shows an explanation popup instead.
                btImage.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Ignores the tap while an earlier tap is still inside its one-second
                        // lockout.
                        if (ButtonClicked)
                            return;

                        ButtonClicked = true;

                        // Checks the current status first and prompts the user only if it is not
                        // already granted.
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

                        if (status != PermissionStatus.Granted)
                        {
                            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);

                            //Best practice to always check that the key exists
                            if (results.ContainsKey(Permission.Location))
                                status = results[Permission.Location];
                        }

                        // Only an exact Granted result proceeds; Denied, Unknown or a result with
                        // no Location key all fall to the popup branch.
                        if (status == PermissionStatus.Granted)
                        {
                            var bttable = new BTDeviceFinderPage();
                            await Navigation.PushAsync(bttable);
                            // The flag is cleared one second after the push, so taps made during
                            // the page transition are still ignored.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                        else
                        {
                            PopupPage popup = new PopupPage(true);
                            popup.setLabelText("Location permission is required to use this product. Make sure that the Dalvotra Connected app has access to your device’s location. You can verify this on your phone in the device's settings.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs to Rollbar, shows the generic error popup only when displayErrorMSG
                        // is set, and still clears the flag so the button works again.
                        Rollbar.RollbarLocator.RollbarInstance.Error(ex);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent " +
                                "to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                // Shows a popup, then starts the network scan in InvokeAsync, which later pops it
                // on the no-device path and pushes the next page on the other paths.
                wifiImage.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (ButtonClicked)
                            return;

                        ButtonClicked = true;
                        PopupPage popup = new PopupPage(false);
                        await PopupNavigation.Instance.PushAsync(popup, true);
                        // InvokeAsync is async void and is not awaited, so this handler carries on
                        // at once and the flag is cleared after one second even while probing
                        // continues. Exceptions inside the scan are handled by InvokeAsync's own
                        // catch, not by this one.
                        InvokeAsync();
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Error(ex);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent " +
                                "to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                // Cancel goes to the grid when products are already saved, otherwise to the
                // scanner if internet is reachable, and otherwise closes the app.
                cancelLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            if (ButtonClicked)
                                return;

                            ButtonClicked = true;
                            if (details.Count > 0)
                            {
                                // Uses the ConnectInformation passed to the constructor and its
                                // IP, not anything found by a scan on this page.
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(information, information.IP, false));
                            }
                            else if (await CheckInternetConnection())
                            {
                                // Reached only when the product snapshot is empty and one of
                                // CheckInternetConnection's up to three attempts succeeded.
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new CodeScannerPage(null));
                            }
                            else
                            {
                                // With no saved products and no internet, the platform service
                                // closes the app rather than leaving the user on this page.
                                Xamarin.Forms.DependencyService.Get<ICloseApplication>().closeApplication();
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                        catch (Exception ex)
                        {
                            Rollbar.RollbarLocator.RollbarInstance.Error(ex);
                            if (App.displayErrorMSG == true)
                            {
                                Console.WriteLine(ex.ToString());
                                PopupPage popup = new PopupPage(true);
                                popup.SetLabels("An error has occurred.", "A message has been sent " +
                                    "to Dalvotra support.", false);
                                await PopupNavigation.Instance.PushAsync(popup, true);
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    })
                });
            }
            catch (Exception e)
            {
                // PushAsync is not awaited here because a constructor cannot await; the popup is
                // shown after construction returns.
                Rollbar.RollbarLocator.RollbarInstance.Error(e);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent " +
                        "to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popup, true);
                }
            }

        }

        /// <summary>
        /// Scans the phone's /24 subnet for an antenna and sets decide to pick the next view: 1 for
        /// none found, 2 for a host that rejects the stored password, 3 for a recognised and saved
        /// device, 4 for a probe that threw. It then pushes that view and rebuilds the flyout Menu
        /// with connectInfo and IP.
        /// </summary>
        private async void InvokeAsync()
        {
            try
            {
                ConnectInformation connectInfo = new ConnectInformation();

                int decide = 1;
                // 1 = Unknown
                // 2 = Present Login Page Unknown
                // 3 = Known
                // 4 = Present Login with Known Information
                string IP = "Invalid";

                // Two objects are kept: connectInfo holds the raw result of GetConnectInformation
                // and is what Login and Menu receive, while connectInformation is only filled on
                // success and is what GridPage receives.
                ConnectInformation connectInformation = new ConnectInformation();
                
                //Find the AP IP Address
                string locationIP = await Task.Run(() =>
                {
                    // The platform lookup runs on the thread pool and returns the string "Invalid"
                    // when it has no address; that sentinel is compared below.
                    return DependencyService.Get<IIPAddressManager>().GetIPAddress();
                });

                // Without a usable address the loop is skipped, decide stays 1 and the "no
                // antennas" popup is shown.
                if (locationIP != "Invalid")
                {
                    // Only the first three octets are reused; the last octet is replaced from
                    // IPList on each pass.
                    string[] IPAddress = locationIP.Split('.');
                    // Index into IPList; the loop stops after it passes 10, so all 11 candidates
                    // are tried at most once.
                    int i = 0;
                    bool FoundConnecT = false;

                    //IP List including all possible IP addresses the device could start with
                    List<string> IPList = new List<string>() { "1", "99", "100", "2", "3", "4", "5", "6", "7", "8", "9" };

                    //Try each IP address until you can find a ConnecT Antenna on that IP
                    while (FoundConnecT == false)
                    {
                        // For a phone at a.b.c.57 the hosts tried are a.b.c.1, a.b.c.99,
                        // a.b.c.100, then a.b.c.2 through a.b.c.9, in that order.
                        string hostIP = IPAddress[0] + "." + IPAddress[1] + "." + IPAddress[2] + "." + IPList[i];
                        try
                        {
                            //Ping hostIP/dalvotra.ico
                            var s = await Task.Run(() =>
                            {
                                // The first probe asks for the host's icon file; "Invalid" means
                                // no answer.
                                return DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico");
                            });
                            
                            // An answer leads to the second, negative probe; no answer falls
                            // through to the GetDalvotraInformation lookup in the else branch
                            // below.
                            if (s != "Invalid")
                            {
                                //Pings hostIP/models/ifthisworksthisisntus.html
                                //If /dalvotra.ico answers but /models/ifthisworksthisisntus.html does not, the host is a ConnecT.
                                //Must be two pings to ensure that all generations of ConnecT can be found. 
                                //Some web pages cache and always allow pinging of the /dalvotra.ico 


                                //Lets figure out which generation ConnecT we are on and take the appropriate action
                                string ifThisWorks = await Task.Run(() =>
                                {
                                    return DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html");
                                });

                                //Sucessfully Found ConnecT
                                if (ifThisWorks.Equals("Invalid"))
                                {
                                    // Reached only when the second probe got no answer. If it did
                                    // answer, FoundConnecT stays false and the loop moves to the
                                    // next candidate.
                                    IP = hostIP;
                                    // Properties is a dictionary, so a missing "password" key
                                    // makes this indexer throw; the per-host catch then ends the
                                    // scan with decide 4. A value that is not a string becomes
                                    // null through the as cast.
                                    string password = Application.Current.Properties["password"] as string;

                                    connectInfo = await Task.Run(() =>
                                    {
                                        return DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password);
                                    });

                                    // A rejected password leaves the password login as the next
                                    // step: decide 2, and the break skips image mapping and the
                                    // database write, so nothing is saved for this host.
                                    if (connectInfo.ValidPassword.Equals("Invalid"))
                                    {
                                        FoundConnecT = true;
                                        decide = 2;
                                        IP = hostIP;
                                        break;
                                    }
                                    else
                                    {
                                        FoundConnecT = true;
                                        connectInformation = connectInfo;
                                    }

                                    //determine the model name of the device
                                    string imageFileName = "";
                                    // With a null model the image name stays empty and the row is
                                    // still saved with that empty name.
                                    if (connectInformation.model != null)
                                    {
                                        // Product rules are checked before model rules, and the
                                        // else-if order decides ties. For example, a model holding
                                        // the required word, "2" and "4G" matches the first model
                                        // rule, never the 4G rule, and a product starting with
                                        // "GW" picks the gateway image whatever the model says.
                                        if (connectInformation.product != null)
                                        {
                                            //determine the model name of the device
                                            if (connectInformation.product.Contains("WF2-TH2"))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.product.StartsWith("GW"))
                                                imageFileName = "Gateway";
                                            else if (connectInformation.model.Equals("Dalvotra Connect 2.0") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) ||
                                                connectInformation.model.Contains("Marine"))
                                                imageFileName = "ConnecT4G1";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") ||
                                                connectInformation.model.Contains("ConnecT"))
                                                imageFileName = "ConnecTWF1";
                                        }
                                        else
                                        {
                                            //determine the model name of the device
                                            if (connectInformation.model.Equals("Dalvotra Connect 2.0") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) ||
                                                connectInformation.model.Contains("Marine"))
                                                imageFileName = "ConnecT4G1";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") ||
                                                connectInformation.model.Contains("ConnecT"))
                                                imageFileName = "ConnecTWF1";
                                        }
                                    }

                                    // insert/assign information into product database
                                    // number assigned sequentially at first but not after due to duplicate prevention.
                                    int id = 0;
                                    // Upsert keyed on the board serial number: every row is
                                    // scanned, and if more than one row matches, the last match's
                                    // Id and nickname are the ones kept.
                                    bool insert = true;
                                    string nickname = "";
                                    foreach (DalvotraProduct wp in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (connectInformation.board.serial_no.Equals(wp.SerialNumber))
                                        {
                                            id = wp.Id;
                                            nickname = wp.nickname;
                                            insert = false;
                                        }
                                    }
                                    if (insert == true)
                                    {
                                        // No Id is given, so the table assigns one on insert.
                                        App.connection.Insert(new DalvotraProduct { AdminPassword = password, SerialNumber = connectInformation.board.serial_no, ModelImageFileName = imageFileName });
                                    }
                                    else
                                    {
                                        // Reusing the found Id makes InsertOrReplace overwrite
                                        // that row, carrying the old nickname forward while
                                        // updating the password and image name.
                                        App.connection.InsertOrReplace(new DalvotraProduct { AdminPassword = password, SerialNumber = connectInformation.board.serial_no, Id = id, ModelImageFileName = imageFileName, nickname = nickname });
                                    }

                                    // This flag is set only on this password-verified path, not on
                                    // the fallback path that keys rows by MAC address.
                                    Plugin.SecureStorage.CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                                    // Breaking here skips the counter step, so IP and decide keep
                                    // this host's values.
                                    decide = 3;
                                    IP = hostIP;
                                    break;
                                }
                            }
                            else
                            {
                                // The host gave no answer to the icon probe, so a second kind of
                                // device lookup is tried on the same address.
                                ConnectInformation hostInfo = await Task.Run(() =>
                                {
                                    return DependencyService.Get<IGetDalvotraInfo>().GetDalvotraInformation(hostIP);
                                });

                                // Only the listed fields are copied across; product is not copied,
                                // so the product-based image rules below depend only on what
                                // connectInformation already held.
                                if (hostInfo.ValidPassword != "Invalid")
                                {
                                    FoundConnecT = true;
                                    connectInformation.model = hostInfo.model;
                                    connectInformation.mac_address = hostInfo.mac_address;
                                    connectInformation.wifi_version = hostInfo.wifi_version;
                                    connectInformation.boot_version = hostInfo.boot_version;
                                    connectInformation.app_version = hostInfo.app_version;
                                    connectInformation.errorfix = hostInfo.errorfix;
                                    connectInformation.errorcause = hostInfo.errorcause;
                                    connectInformation.lasterror = hostInfo.lasterror;

                                    //determine the model name of the device
                                    string imageFileName = "";
                                    if (connectInformation.model != null)
                                    {
                                        if (connectInformation.product != null)
                                        {
                                            //determine the model name of the device
                                            if (connectInformation.product.Contains("WF2-TH2"))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.product.StartsWith("GW"))
                                                imageFileName = "Gateway";
                                            else if (connectInformation.model.Equals("Dalvotra Connect 2.0") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) ||
                                                connectInformation.model.Contains("Marine"))
                                                imageFileName = "ConnecT4G1";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") ||
                                                connectInformation.model.Contains("ConnecT"))
                                                imageFileName = "ConnecTWF1";
                                        }
                                        else
                                        {
                                            //determine the model name of the device
                                            if (connectInformation.model.Equals("Dalvotra Connect 2.0") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("2")))
                                                imageFileName = "ConnecT20";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT 4G") ||
                                                (connectInformation.model.Contains("ConnecT") && connectInformation.model.Contains("4G")) ||
                                                connectInformation.model.Contains("Marine"))
                                                imageFileName = "ConnecT4G1";
                                            else if (connectInformation.model.Equals("Dalvotra ConnecT WF1") ||
                                                connectInformation.model.Contains("ConnecT"))
                                                imageFileName = "ConnecTWF1";
                                        }
                                    }

                                    // insert/assign information into product database
                                    // number assigned sequentially at first but not after due to duplicate prevention.
                                    int id = 0;
                                    bool insert = true;
                                    string nickname = "";
                                    // Same upsert as the password path, but keyed on the MAC
                                    // address, which is stored in the SerialNumber column.
                                    foreach (DalvotraProduct wp in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (connectInformation.mac_address.Equals(wp.SerialNumber))
                                        {
                                            id = wp.Id;
                                            nickname = wp.nickname;
                                            insert = false;
                                        }
                                    }
                                    if (insert == true)
                                    {
                                        // This path never reads or checks a password, so the row
                                        // stores "N/A" as the admin password.
                                        App.connection.Insert(new DalvotraProduct { AdminPassword = "N/A", SerialNumber = connectInformation.mac_address, ModelImageFileName = imageFileName });
                                    }
                                    else
                                    {
                                        App.connection.InsertOrReplace(new DalvotraProduct { AdminPassword = "N/A", SerialNumber = connectInformation.mac_address, Id = id, ModelImageFileName = imageFileName, nickname = nickname });
                                    }

                                    // There is no break here; the loop still ends because
                                    // FoundConnecT is true, which also skips the counter step.
                                    IP = hostIP;
                                    decide = 3;
                                }
                                else
                                {
                                    //Continue Waiting
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception on any host stops the whole scan with decide 4 instead
                            // of trying the remaining candidates.
                            FoundConnecT = true;
                            decide = 4;
                        }

                        // A miss moves to the next candidate; after the 11th miss i becomes 11,
                        // passes the limit, and the loop ends with decide still 1.
                        if (FoundConnecT == false)
                        {
                            i++;
                            if (i > 10)
                            {
                                //some error has occured so assume no device
                                FoundConnecT = true;
                            }
                        }
                    }
                }

                if (decide == 1)
                {
                    try
                    {
                        // Pops the scanning popup shown by the Wi-Fi handler; the empty catch
                        // swallows the failure when no popup is on the stack.
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch
                    {

                    }
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("No Dalvotra antennas detected on this network.", "Please make sure your phone or tablet WiFi is connected to the same network as the Dalvotra antenna and scan for antennas again.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                    // Here IP is always still "Invalid", because decide 1 is only reached when no
                    // host was accepted.
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                    App.MasterDetailPage.IsPresented = false;
                    return;
                }
                else if (decide == 2)
                {
                    //present login page
                    bool adminLogin = true;
                    // Admin login for a host that rejected the stored password; IP is the host
                    // that answered both probes.
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(adminLogin, IP, false, true, connectInfo));
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                    App.MasterDetailPage.IsPresented = false;
                    return;
                }
                else if (decide == 3)
                {
                    //present grid page
                    //GridPage -- we know its a ConnecT
                    
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, IP, true));
                    // The Menu receives connectInfo. On the fallback path connectInfo is still the
                    // empty object created at the start, while GridPage got the filled
                    // connectInformation.
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                    App.MasterDetailPage.IsPresented = false;
                    return;
                }
                else if (decide == 4)
                {
                    //present login page
                    bool adminLogin = false;
                    // Non-admin login after an exception. IP is a host address only if the throw
                    // came after IP was assigned; otherwise it is still "Invalid".
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(adminLogin, IP, false, true, connectInfo));
                    App.MasterDetailPage.Master = new Menu(connectInfo, IP);
                    App.MasterDetailPage.IsPresented = false;
                }
            }
            catch (Exception e)
            {
                // Clears the debounce flag too, since the Wi-Fi handler's own one-second reset may
                // already have fired before this failure.
                Rollbar.RollbarLocator.RollbarInstance.Error(e);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent " +
                        "to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    ButtonClicked = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// Tries CheckForInternet up to three times, with arguments 3, 6 and 9, and returns true on
        /// the first result equal to "success". A success on the second or third try also sends a
        /// diagnostic report, so late successes can be counted. It returns false when all three
        /// fail or when anything throws.
        /// </summary>
        internal static async Task<bool> CheckInternetConnection()
        {
            try
            {
                // The first attempt returns directly and sends no report.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else
                {
                    if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                    {
                        // The report holds only the phone's manufacturer and model and which retry
                        // succeeded; its send is awaited before the method returns true.
                        ErrorData errorData = new ErrorData();
                        errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + 
                            "First internet retry: 6";

                        await Task.Run(() =>
                        {
                            DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");

                        });
                        return true;
                    }
                    else
                    {
                        if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                        {
                            ErrorData errorData = new ErrorData();
                            errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " +
                                "Second internet retry: 9";

                            await Task.Run(() =>
                            {
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");

                            });
                            return true;
                        }
                        // All three attempts returned something other than "success".
                        return false;
                    }
                }

                
            }
            catch (Exception e)
            {
                // The error report and popup are sent only when displayErrorMSG is set; the method
                // returns false in either case, so callers treat an exception like no internet.
                Rollbar.RollbarLocator.RollbarInstance.Error(e);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                    });

                    popup.SetLabels("An error has occurred.", "A message has been sent " +
                        "to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
                return false;
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped; the platform
        /// service closes the app instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.DependencyService.Get<ICloseApplication>().closeApplication();
            return true;
        }
    }
}
