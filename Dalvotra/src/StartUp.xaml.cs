/*
 * Startup page that shows a header logo and, half a second after construction, tries once to find
 * and log into a device on the local network, then chooses the next page. The constructor
 * snapshots the stored products and hands them to ConnectToAny through a one-shot timer.
 * ConnectToAny first probes the address saved under "ConnectIP". Only if reading that setting
 * throws does it scan addresses .1 and .2 of the phone's own subnet. Each probe records its
 * outcome in the local decide code and IP string, and the final navigation step reads those two
 * values together with the stored-product count.
 */
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.SecureStorage;
using Plugin.SimpleAudioPlayer;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartUp : ContentPage
    {

        /// <summary>
        /// Prefix for embedded resource names: the constructor appends a file name to it, so
        /// "Dalvotra.images." plus "WLogoWhite.png" forms the full resource path passed to
        /// ImageSource.FromResource.
        /// </summary>
        public string imagePath { get; set; }
        public Boolean ButtonClicked { get; set; }
        public StartUp()
        {
            InitializeComponent();

            imagePath = "Dalvotra.images.";
            // Starts false on every new page; nothing in this page's own code sets it to true.
            ButtonClicked = false;

            BackgroundImageSource = "Background960x1440.png";

            // Snapshot of every stored product, taken before any probe runs. ConnectToAny uses
            // only its Count to choose between GridPage and AddDevicePage, so a row inserted
            // during the probe does not change that choice.
            var details = App.connection.Table<DalvotraProduct>().Select(x => x).ToList();

            // Logo for the header bar, loaded from the embedded resource built from imagePath and
            // pinned to the top right of its cell with a small margin.
            Xamarin.Forms.Image image = new Xamarin.Forms.Image();
            image.Source = ImageSource.FromResource(imagePath + "WLogoWhite.png");
            image.Aspect = Aspect.Fill;
            image.VerticalOptions = LayoutOptions.Start;
            image.HorizontalOptions = LayoutOptions.End;
            image.Margin = new Thickness(0, 5, 10, 5);
            image.Opacity = 1.0;

            // One fixed 45-unit header row; the three star columns below split the width 0.15 :
            // 0.6 : 0.25, so on a 400-unit-wide screen that is 60, 240 and 100 units.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            grid.BackgroundColor = Color.FromHex("#6D6E71");
            // Column index 2 is the right-hand 25% column, which matches the logo's End horizontal
            // alignment.
            grid.Children.Add(image, 2, 0);

            // The probe is delayed 500 ms and runs on the timer's callback rather than inside the
            // constructor, so construction finishes and the page can appear before network work
            // starts.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), (() =>
            {
                ConnectToAny(details);
                // Returning false stops the timer after this first tick, so ConnectToAny is
                // started exactly once per page instance.
                return false;
            }));
        }

        /// <summary>
        /// async void, so callers cannot await it, and an exception escaping its catch blocks is
        /// not returned to the timer. decide ends as 1 when no address answered as a device (or the
        /// second check answered), 2 when the device rejected the stored password, 3 when login
        /// succeeded and the product was saved, and 4 when a probe threw.
        /// </summary>
        async void ConnectToAny(List<DalvotraProduct> details)
        {
            // Runs only when no popup is open; if one is already showing, the method does nothing
            // at all, including no navigation.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                var optionsPage = new PopupPage(false);
                optionsPage.setLabelText("Searching for devices...", true);
                // The waiting popup stays up through every probe and is removed once, just before
                // navigation.
                await PopupNavigation.Instance.PushAsync(optionsPage);
                // Starts as an empty ConnectInformation, and that empty object is what is passed
                // on when no login succeeds.
                var connectInformation = new ConnectInformation();
                int decide = 1;
                string IP = "Invalid";

                try
                {
                    // A throw from this read, for example when no "ConnectIP" entry was ever
                    // stored, is the only thing that reaches the outer catch and triggers the
                    // subnet scan. A failure in any later probe is caught by the inner catch as
                    // decide 4 instead.
                    string hostIP = Application.Current.Properties["ConnectIP"] as string;
                    try
                    {
                        // First check: the host must answer for "/dalvotra.ico". Any reply other
                        // than "Invalid" counts as a hit.
                        var response3 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"));

                        if (response3 != "Invalid")
                        {
                            var response4 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"));
                            // Second check runs the other way round: the host is accepted only
                            // when "/models/ifthisworksthisisntus.html" comes back "Invalid".
                            if (response4.Equals("Invalid"))
                            {
                                // The password comes from the same application properties as the
                                // address and is sent with the information request.
                                string password = Application.Current.Properties["password"] as string;
                                var answer = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));

                                // A reply whose ValidPassword is "Invalid" records decide 2 and
                                // remembers the host, but stores nothing and leaves
                                // connectInformation empty.
                                if (answer.ValidPassword.Equals("Invalid"))
                                {
                                    decide = 2;
                                    IP = hostIP;
                                }
                                else
                                {
                                    connectInformation = answer;
                                    // Stays empty when model is null or when no rule below
                                    // matches, and is saved that way.
                                    string modelImageFileName = "";

                                    if (connectInformation.model != null)
                                    {
                                        if (connectInformation.product != null)
                                        {
                                            // Product checks come before any model check: a
                                            // product containing "WF2-TH2" maps to ConnecT20 and
                                            // one starting with "GW" maps to Gateway, whatever the
                                            // model says.
                                            if (connectInformation.product.Contains("WF2-TH2"))
                                            {
                                                modelImageFileName = "ConnecT20";
                                            }
                                            else if (connectInformation.product.StartsWith("GW"))
                                            {
                                                modelImageFileName = "Gateway";
                                            }
                                            else if ((connectInformation.model.Equals("Dalvotra Connect 2.0")) || ((connectInformation.model.Contains("ConnecT")) && (connectInformation.model.Contains("2"))))
                                            {
                                                // Model "Dalvotra Connect 2.0", or any model
                                                // containing both "ConnecT" and "2". Because this
                                                // test comes first, a model such as "ConnecT 4G2"
                                                // lands here rather than in the 4G case.
                                                modelImageFileName = "ConnecT20";
                                            }
                                            else if ((connectInformation.model.Equals("Dalvotra ConnecT 4G"))
                                                || ((connectInformation.model.Contains("ConnecT")) && connectInformation.model.Contains("4G") || (connectInformation.model.Contains("Marine"))))
                                            {
                                                // && binds tighter than ||, so a model containing
                                                // "Marine" matches here even without "ConnecT". For
                                                // example, "Dalvotra ConnecT 4G" has no "2", skips
                                                // the test above and matches here.
                                                modelImageFileName = "ConnecT4G1";
                                            }
                                            else if ((connectInformation.model.Equals("Dalvotra ConnecT WF1")) || ((connectInformation.model.Contains("ConnecT"))))
                                            {
                                                // Catch-all for any remaining model containing
                                                // "ConnecT", such as "Dalvotra ConnecT WF1".
                                                modelImageFileName = "ConnecTWF1";
                                            }
                                        }
                                        else
                                        {
                                            // With no product string, the same model rules apply
                                            // in the same order, minus the two product checks.
                                            if ((connectInformation.model.Equals("Dalvotra Connect 2.0")) || ((connectInformation.model.Contains("ConnecT")) && (connectInformation.model.Contains("2"))))
                                            {
                                                modelImageFileName = "ConnecT20";
                                            }
                                            else if ((connectInformation.model.Equals("Dalvotra ConnecT 4G"))
                                                || ((connectInformation.model.Contains("ConnecT")) && connectInformation.model.Contains("4G") || (connectInformation.model.Contains("Marine"))))
                                            {
                                                modelImageFileName = "ConnecT4G1";
                                            }
                                            else if ((connectInformation.model.Equals("Dalvotra ConnecT WF1")) || ((connectInformation.model.Contains("ConnecT"))))
                                            {
                                                modelImageFileName = "ConnecTWF1";
                                            }
                                        }
                                    }

                                    int primKey = 0;
                                    bool addNew = true;
                                    string nickname = "";
                                    // Scans every stored product for a matching serial number.
                                    // With several matches the last one wins, and its Id and
                                    // nickname are kept. A null board here throws and ends up as
                                    // decide 4.
                                    foreach (var item in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (connectInformation.board.serial_no.Equals(item.SerialNumber))
                                        {
                                            primKey = item.Id;
                                            nickname = item.nickname;
                                            addNew = false;
                                        }
                                    }
                                    // An unknown serial becomes a new row with no nickname. A
                                    // known one is rewritten with the same Id and its existing
                                    // nickname, while the password and model image are refreshed
                                    // from this login.
                                    if (addNew)
                                    {
                                        App.connection.Insert(new DalvotraProduct
                                        {
                                            AdminPassword = password,
                                            SerialNumber = connectInformation.board.serial_no,
                                            ModelImageFileName = modelImageFileName
                                        });
                                    }
                                    else
                                    {
                                        App.connection.InsertOrReplace(new DalvotraProduct
                                        {
                                            AdminPassword = password,
                                            SerialNumber = connectInformation.board.serial_no,
                                            Id = primKey,
                                            ModelImageFileName = modelImageFileName,
                                            nickname = nickname
                                        });
                                    }

                                    // Stored in secure storage as the string "True", separate from
                                    // the application properties used for address and password.
                                    CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                                    // Only this path sets decide 3, which later always opens
                                    // GridPage regardless of the product snapshot.
                                    decide = 3;
                                    IP = hostIP;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure in the probes or the database work lands here. A decide set
                        // earlier in this block is overwritten with 4, and IP keeps whatever value
                        // it already had.
                        decide = 4;
                    }
                }
                catch (Exception)
                {
                    // Subnet fallback: the phone's own IPv4 address supplies the first three
                    // octets of the candidate hosts.
                    var returnString = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());
                    if (returnString != "Invalid")
                    {
                        var IPAddress = returnString.Split('.');
                        for (var i = 1; i <= 2; i++)
                        {
                            // The scan does not stop after a hit, so when both addresses change
                            // decide or IP, the values from .2 are the ones used for navigation.
                            string hostIP = IPAddress[0] + "." + IPAddress[1] + "." + IPAddress[2] + "." + i;
                            try
                            {
                                // Same two-check test, password request, model-image rules and
                                // product save as the stored-address path above, applied to each
                                // candidate host.
                                var response1 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"));

                                if (response1 != "Invalid")
                                {
                                    var response2 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"));
                                    if (response2.Equals("Invalid"))
                                    {
                                        string password = Application.Current.Properties["password"] as string;
                                        var answer = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));

                                        // A rejected password here also records this candidate as
                                        // IP with decide 2.
                                        if (answer.ValidPassword.Equals("Invalid"))
                                        {
                                            decide = 2;
                                            IP = hostIP;
                                        }
                                        else
                                        {
                                            connectInformation = answer;

                                            string modelImageFileName = "";

                                            if (connectInformation.model != null)
                                            {
                                                if (connectInformation.product != null)
                                                {
                                                    if (connectInformation.product.Contains("WF2-TH2"))
                                                    {
                                                        modelImageFileName = "ConnecT20";
                                                    }
                                                    else if (connectInformation.product.StartsWith("GW"))
                                                    {
                                                        modelImageFileName = "Gateway";
                                                    }
                                                    else if ((connectInformation.model.Equals("Dalvotra Connect 2.0")) || ((connectInformation.model.Contains("ConnecT")) && (connectInformation.model.Contains("2"))))
                                                    {
                                                        modelImageFileName = "ConnecT20";
                                                    }
                                                    else if ((connectInformation.model.Equals("Dalvotra ConnecT 4G"))
                                                        || ((connectInformation.model.Contains("ConnecT")) && connectInformation.model.Contains("4G") || (connectInformation.model.Contains("Marine"))))
                                                    {
                                                        modelImageFileName = "ConnecT4G1";
                                                    }
                                                    else if ((connectInformation.model.Equals("Dalvotra ConnecT WF1")) || ((connectInformation.model.Contains("ConnecT"))))
                                                    {
                                                        modelImageFileName = "ConnecTWF1";
                                                    }
                                                }
                                                else
                                                {
                                                    if ((connectInformation.model.Equals("Dalvotra Connect 2.0")) || ((connectInformation.model.Contains("ConnecT")) && (connectInformation.model.Contains("2"))))
                                                    {
                                                        modelImageFileName = "ConnecT20";
                                                    }
                                                    else if ((connectInformation.model.Equals("Dalvotra ConnecT 4G"))
                                                        || ((connectInformation.model.Contains("ConnecT")) && connectInformation.model.Contains("4G") || (connectInformation.model.Contains("Marine"))))
                                                    {
                                                        modelImageFileName = "ConnecT4G1";
                                                    }
                                                    else if ((connectInformation.model.Equals("Dalvotra ConnecT WF1")) || ((connectInformation.model.Contains("ConnecT"))))
                                                    {
                                                        modelImageFileName = "ConnecTWF1";
                                                    }
                                                }
                                            }

                                            int primKey = 0;
                                            bool addNew = true;
                                            string nickname = "";
                                            // Same serial-number match as above: the last stored
                                            // row with this serial supplies the Id and nickname to
                                            // keep.
                                            foreach (var item in App.connection.Table<DalvotraProduct>())
                                            {
                                                if (connectInformation.board.serial_no.Equals(item.SerialNumber))
                                                {
                                                    primKey = item.Id;
                                                    nickname = item.nickname;
                                                    addNew = false;
                                                }
                                            }
                                            if (addNew)
                                            {
                                                App.connection.Insert(new DalvotraProduct
                                                {
                                                    AdminPassword = password,
                                                    SerialNumber = connectInformation.board.serial_no,
                                                    ModelImageFileName = modelImageFileName
                                                });
                                            }
                                            else
                                            {
                                                App.connection.InsertOrReplace(new DalvotraProduct
                                                {
                                                    AdminPassword = password,
                                                    SerialNumber = connectInformation.board.serial_no,
                                                    Id = primKey,
                                                    ModelImageFileName = modelImageFileName,
                                                    nickname = nickname
                                                });
                                            }

                                            // A successful login on a scanned address sets the
                                            // same flag and decide 3, and IP becomes that scanned
                                            // host.
                                            CrossSecureStorage.Current.SetValue("HasConnecT", "True");
                                            decide = 3;
                                            IP = hostIP;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // A throw for one candidate sets decide 4 but does not end the
                                // loop, so the next candidate is still tried and can replace that
                                // value.
                                decide = 4;
                            }
                        }
                    }
                }

                // Every failure during navigation is swallowed by the surrounding catch, so a
                // failed push leaves the user on this page with no message.
                try
                {
                    try
                    {
                        // A failure closing the waiting popup is ignored so that navigation still
                        // goes ahead.
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch { }

                    // Codes 1, 2 and 4 share one rule: GridPage when the snapshot holds at least
                    // one stored product, otherwise AddDevicePage. Each branch then re-enables the
                    // swipe gesture and builds a new Menu from the same connectInformation and IP.
                    if (decide == 1)
                    {
                        if (details.Count > 0)
                        {
                            // For decide 1, IP is still "Invalid" and connectInformation is the
                            // empty object created at the start.
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, IP, false));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                        else
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new AddDevicePage(true, connectInformation));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                    }
                    else if (decide == 2)
                    {
                        // For decide 2, IP is the host that rejected the password, but
                        // connectInformation holds no device details.
                        if (details.Count > 0)
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, IP, false));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                        else
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new AddDevicePage(true, connectInformation));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                    }
                    else if (decide == 3)
                    {
                        // After a successful login the grid page opens even when the snapshot was
                        // empty, because the device was saved during this run.
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, IP, false));
                        App.MasterDetailPage.IsGestureEnabled = true;
                        App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                    }
                    else if (decide == 4)
                    {
                        // For decide 4, IP keeps any host recorded before the failure, or
                        // "Invalid" if none was.
                        if (details.Count > 0)
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, IP, false));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                        else
                        {
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new AddDevicePage(true, connectInformation));
                            App.MasterDetailPage.IsGestureEnabled = true;
                            App.MasterDetailPage.Master = new Menu(connectInformation, IP);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returning false does not consume the hardware back press, so the platform's default back
        /// handling proceeds.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
