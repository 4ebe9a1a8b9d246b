/*
 * Builds the home page that lists saved products and shows which one matches the current
 * connection. The constructor reads the connection details it is given and stores a device address
 * and a network name in application properties. It schedules one-shot Device timers for popups
 * about outdated firmware, factory settings or device errors, then adds one grid row per row of
 * the local product table, with matched products first. Pull-to-refresh, a messaging-center
 * message and the add-antenna tap probe a few host addresses on the phone's subnet and push a new
 * GridPage, a Login page or an add-device page, depending on what answers. The static
 * ButtonClicked flag is a debounce shared by every instance: handlers set it, then schedule
 * clearButtonClick after buttonDelay seconds to reset it.
 */
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Device;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SecureStorage;
using Plugin.Connectivity;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GridPage : ContentPage
	{

		public const uint FadeTime = 100;
		/// <summary>
		/// Seconds passed to TimeSpan.FromSeconds when scheduling clearButtonClick, so with 1 a
		/// handler keeps further taps blocked for about one second after it schedules the reset.
		/// </summary>
		public const int buttonDelay = 1;
		/// <summary>
		/// Static, so one flag is shared by all GridPage instances and by the static helpers.
		/// OnRefreshing, Handle_TapForAddNew, QRCodeConnect, HandleClicked_InNewDevice and
		/// handle_addDevice all do nothing while it is true.
		/// </summary>
		public static bool ButtonClicked { get; set; }
		public string imagePath { get; set; }
		/// <summary>
		/// Static copy of the latest connection details; each constructor overwrites it with its
		/// connectInfo argument, so it follows the most recently built page.
		/// </summary>
		public static ConnectInformation currentConnectInformation = new ConnectInformation();
		public static string versionNumber = "1.5.2";
		public const string dalvotraServerImageLink = "https://images.antenna-cloud.example/images/";
		/// <summary>
		/// Base address joined with /v2/locations/countries in refreshToken; a null countries list
		/// from that call is taken to mean the stored token no longer works.
		/// </summary>
		public const string dalvotraServerLink = "https://api.antenna-cloud.example";
		public bool BackButtonPressed { get; set; }
		public bool startLongRunningService { get; set; }

		/// <summary>
		/// connectInfo and connectionInformation both start as the constructor argument.
		/// OnRefreshing and searchForDevices later replace connectInfo, and searchForDevices also
		/// replaces connectionInformation with a new object holding only the fields it copies.
		/// </summary>
		ConnectInformation connectInfo;
		string hostIP;
		ConnectInformation connectionInformation;


        /// <summary>
        /// Returning true consumes the back press. Before the platform ICloseApplication service
        /// ends the app, each connected Traveler device is asked to disconnect. If
        /// GetConnectedDevices throws, the empty list is kept, so the app still closes without
        /// sending any disconnect request.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            List<Models.Bluetooth.Interfaces.IDalvotraDevice> deviceList = new List<Models.Bluetooth.Interfaces.IDalvotraDevice>();

            try
            {
                deviceList = App.deviceManager.GetConnectedDevices();
            }
            catch
            {
            }

            foreach (Models.Bluetooth.Interfaces.IDalvotraDevice device in deviceList)
            {
                if (device.Type.Equals(Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.Traveler))
                {
                    ((Traveler)(device)).RequestDisconnect();
                }
            }


            DependencyService.Get<ICloseApplication>().closeApplication();

            return true;

        }

		/// <summary>
		/// When ClosePopUp is true, a popup left on the popup stack by the caller, such as the one
		/// pushed by Handle_TapForAddNew, is popped 50 ms after construction. Nearly all of the
		/// body is inside one try, so an exception partway through skips every later step,
		/// including the product rows, the pull-to-refresh handlers and the message subscription.
		/// </summary>
		public GridPage (ConnectInformation connectInfo, string hostIP, bool ClosePopUp)
		{
			this.connectInfo = connectInfo;
			this.hostIP = hostIP;

			try
			{

                // Local, synchronous internet check that makes a single attempt with argument 3.0,
                // unlike the static DoIHaveInternet, which retries. Only the exact string
                // "success" counts as online. An exception is logged and treated as offline.
                bool DoIHaveInternet2()
                {
                    try
                    {
                        if (DependencyService.Get<IDownloadFile>().CheckForInternet(3.0).Equals("success"))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(e.ToString());
                            PopupPage popUpPage = new PopupPage(true);
                            popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popUpPage);
                        }
                        return false;
                    }
                }

                // Prefix joined to each file name to form the embedded resource name that
                // ImageSource.FromResource looks up.
                imagePath = "Dalvotra.images.";
                currentConnectInformation = connectInfo;
                startLongRunningService = true;

				BackButtonPressed = true;
				ButtonClicked = false;

				// Must run before any XAML-named element is used: menuimagecell, bargrid, grid and
				// pullToRefresh are only assigned by it.
				InitializeComponent();

                // The 50 ms timer lets the page finish building first. ClosePopup returns false,
                // so the timer fires only once.
                if(ClosePopUp)
                    Device.StartTimer(new TimeSpan(0, 0, 0, 0, 50), ClosePopup);

                connectionInformation = connectInfo;
				BackgroundImage = "Background960x1440.png";

				// Row height for most product rows. For example, a ScreenHeight of 1920 and a
				// PixelDensity of 3 give 1920 / 3 / 6.5 ≈ 98.5 layout units.
				double controlHeight = App.ScreenHeight / App.PixelDensity / 6.5;

				var wifi1Button = new Image { Source = ImageSource.FromResource(imagePath + "ConnectWF1Button.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
				var connect2Button = new Image { Source = ImageSource.FromResource(imagePath + "ConnecT20Button.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
				var connect4GButton = new Image { Source = ImageSource.FromResource(imagePath + "Connect4G1Button.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
				var addAntennaButton = new Image { Source = ImageSource.FromResource(imagePath + "AddAntennaButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
				var supportButton = new Image { Source = ImageSource.FromResource(imagePath + "SupportButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start };
				var scanButton = new Button { BackgroundColor = Color.Black, Text = "Bluetooth", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
				scanButton.Clicked += handle_scanForDevices;
				var menuImage = new Image { };
                var qrToGoLink = new ImageButton { Source = ImageSource.FromResource(imagePath + "QRTogoButton.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End };
                qrToGoLink.Clicked += QRCodeConnect;
                // Placed by the code below in the grid row that follows the last product row, so
                // it sits at the end of the list.
                var newDeviceLink = new Button { BackgroundColor = Color.FromHex("#008bce"), Text = "Add New Device", TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = App.fontSize, Margin = new Thickness(30, 25, 30, 10) };
                menuImage.Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png");
				menuImage.Aspect = Aspect.AspectFit;
				menuImage.HorizontalOptions = LayoutOptions.Start;
				menuImage.VerticalOptions = LayoutOptions.Start;
				menuImage.HeightRequest = 20;
				menuimagecell.Content = menuImage;
				menuimagecell.HorizontalOptions = LayoutOptions.Start;
				menuimagecell.HeightRequest = 30;
				menuimagecell.WidthRequest = 30;
				menuimagecell.BackgroundColor = Color.Transparent;
                menuimagecell.Padding = new Thickness(0, 0, 5, 5);
                menuimagecell.HasShadow = false;


				var topBar = new Image { Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"), Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Start, HorizontalOptions=LayoutOptions.End, Margin = new Thickness(0, 5, 10, 5), Opacity = 1 };
				var dalvotraLogo = new Image { Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };


				// The title bar has one 45-unit row and three star columns in the ratio 0.15 : 0.6
				// : 0.25; topBar is added to column 2, the rightmost quarter.
				bargrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
				bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
				bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
				bargrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
				bargrid.BackgroundColor = Color.FromHex("#6D6E71");

				// A single linkTap recognizer is shared by the three connect images, so a tap on
				// any of them reaches handle_addDevice through Handle_TapForLink.
				var linkTap = new TapGestureRecognizer();
				linkTap.Tapped += Handle_TapForLink;
				var menuOpen = new TapGestureRecognizer();
				menuOpen.Tapped += Handle_TapForMenu;
				var addOpen = new TapGestureRecognizer();
				addOpen.Tapped += Handle_TapForAddNew;

				wifi1Button.GestureRecognizers.Add(linkTap);
				connect2Button.GestureRecognizers.Add(linkTap);
				connect4GButton.GestureRecognizers.Add(linkTap);
				menuImage.GestureRecognizers.Add(menuOpen);
				addAntennaButton.GestureRecognizers.Add(addOpen);
                menuimagecell.GestureRecognizers.Add(menuOpen);

				bargrid.Children.Add(topBar, 2, 0);

				// Every connectivity change runs eventRemoveMarkers on this page. The 500 ms
				// one-shot timer lets the page finish being pushed before removeSetupPages edits
				// the navigation stack.
				Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged += eventRemoveMarkers;
				Device.StartTimer(TimeSpan.FromMilliseconds(500), removeSetupPages);

				// Starts true and is cleared when the model or product string matches any of the
				// device families below. Each branch only clears it, so one match is enough. For
				// example, model "Carryout G3" clears it, and so does a product containing
				// "WF2-TH2". The firmware and factory-settings checks further down run only when
				// it is cleared or a Bluetooth device is connected.
				bool testOutNClosePopUp = true;
				// A null model means the page was built with no detected device, so both model
				// matching and the storing of address and network name are skipped.
				if (connectionInformation.model != null)
				{
                    // With a product string, the product checks run first, then the same model
                    // checks as the else branch.
                    if (connectInfo.product != null)
                    {
                        if (connectionInformation.product.Contains("WF2-TH2"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.product.StartsWith("GW"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Carryout G3"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Trav'ler") || connectionInformation.model.StartsWith("Trav"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra Connect 2.0") || ((connectionInformation.model.Contains("ConnecT") && connectionInformation.model.Contains("2"))))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra ConnecT 4G") || ((connectionInformation.model.Contains("ConnecT") && (connectionInformation.model.Contains("4G") || connectionInformation.model.Contains("Marine")))))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra ConnecT WF1") || connectionInformation.model.Contains("ConnecT"))
                        {
                            testOutNClosePopUp = false;
                        }

                        // Stores the discovered host and the saved password on connectInfo and
                        // puts values derived by LoginInformation into the "ConnectIP" and "ssid"
                        // properties. Later, eventRemoveMarkers reads "ssid" back. If the
                        // "password" key is missing, the Properties indexer throws and the outer
                        // catch skips the rest of the page setup.
                        if (connectInfo.model.Contains("Dalvotra Connec"))
                        {
                            LoginInformation networkHelper = new LoginInformation(hostIP);
                            connectInfo.IP = hostIP;
                            connectInfo.admin_Password = Application.Current.Properties["password"] as string;
                            // sets the global ConnecT/Togo ip address for the adapter
                            Application.Current.Properties["ConnectIP"] = networkHelper._password;
                            LoginInformation networkConnection = new LoginInformation(connectInfo.current_connection);
                            Application.Current.Properties["ssid"] = networkConnection._password;
                        }

                    }
                    else
                    {
                        if (connectionInformation.model.Equals("Carryout G3"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Trav'ler") || connectionInformation.model.StartsWith("Trav"))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra Connect 2.0") || ((connectionInformation.model.Contains("ConnecT") && connectionInformation.model.Contains("2"))))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra ConnecT 4G") || ((connectionInformation.model.Contains("ConnecT") && (connectionInformation.model.Contains("4G") || connectionInformation.model.Contains("Marine")))))
                        {
                            testOutNClosePopUp = false;
                        }
                        else if (connectionInformation.model.Equals("Dalvotra ConnecT WF1") || connectionInformation.model.Contains("ConnecT"))
                        {
                            testOutNClosePopUp = false;
                        }


                        // Same storing of host, password, "ConnectIP" and "ssid" as in the product
                        // branch above.
                        if (connectInfo.model.Contains("Dalvotra Connec"))
                        {
                            LoginInformation networkHelper = new LoginInformation(hostIP);
                            connectInfo.IP = hostIP;
                            connectInfo.admin_Password = Application.Current.Properties["password"] as string;
                            // sets the global ConnecT/Togo ip address for the adapter
                            Application.Current.Properties["ConnectIP"] = networkHelper._password;
                            LoginInformation networkConnection = new LoginInformation(connectInfo.current_connection);
                            Application.Current.Properties["ssid"] = networkConnection._password;
                        }


                    }

                }


                // Read again here so the product matching below sees the current Bluetooth
                // connections. A failure leaves the list empty, so only the board serial number
                // can mark a product as matched.
                List<Models.Bluetooth.Interfaces.IDalvotraDevice> deviceList = new List<Models.Bluetooth.Interfaces.IDalvotraDevice>();

                try
                {
                    deviceList = App.deviceManager.GetConnectedDevices();
                }
                catch
                {
                }

                if (!testOutNClosePopUp || deviceList.Count != 0)
                {

                    // Only these exact firmware strings mark the device as outdated; any other
                    // value skips this branch. A null board is not checked here, so it throws into
                    // the outer catch.
                    if (connectInfo.model != null && connectInfo.model.Contains("Dalvotra Connec") && (connectInfo.board.firmware.Equals("WGEX-BOTH-20170830") || connectInfo.board.firmware.Equals("WGEX-BOTH-20170503") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180212") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180430") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180431") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180725") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180912") || connectInfo.board.firmware.Equals("WGEX-BOTH-20181031")))
                    {
                        connectInfo.outdated = true;
                        connectionInformation.outdated = true;
                        // The update screen is scheduled 1.5 s later only when the phone has
                        // internet and the device reports an internet_status beginning with
                        // "Connected to". Otherwise a popup at once explains that the device first
                        // needs an internet connection.
                        if (DoIHaveInternet2() && connectInfo.internet_status.StartsWith("Connected to"))
                        {
                            Device.StartTimer(new TimeSpan(0, 0, 0, 1, 500), eventOpenUpdateScreen);
                            connectInfo.outdated = true;
                            connectionInformation.outdated = true;
                        }
                        else
                        {
                            PopupPage popUpPage = new PopupPage(true);
                            popUpPage.SetLabels("Your ConnecT software is out of date and needs to be updated.", "You will need to setup a internet connection and update the ConnecT in order to use the features on the mobile app.", false);
                            PopupNavigation.Instance.PushAsync(popUpPage);
                        }
                    }
                    else if (connectInfo.factory_settings != null && connectInfo.factory_settings == "yes")
                    {


                        // The Properties indexer throws when "reminder" is absent, so quick setup
                        // is scheduled only when that key has never been stored, and not for the
                        // "TH2" variant. It opens 2.5 s later.
                        try
                        {
                            _ = Application.Current.Properties["reminder"];

                        }
                        catch (Exception)
                        {
                            if (connectInfo.variant != "TH2")
                            {
                                Device.StartTimer(new TimeSpan(0, 0, 0, 2, 500), ShowQuickSetupOnce);
                            }
                        }
                    }

                }

                grid.Margin = new Thickness(0, 20, 0, 0);
                grid.RowSpacing = 20;

                // Grid row index for the next product row. After the loop it equals the number of
                // products, which is where the add button goes.
                int count = 0;
                var productList = new List<DalvotraProduct>();
                var deviceNotList = new List<DalvotraProduct>();
                var finalDevices = new List<DalvotraProduct>();


                // Each table row lands in exactly one of the two lists. isBLE is tested before
                // isTrav, so a row with both flags is handled as Bluetooth. Rows with neither flag
                // are matched on the board serial number of the current Wi-Fi connection.
                foreach (DalvotraProduct wg in App.connection.Table<DalvotraProduct>())
                {
                    if (wg.isBLE)
                    {
                        if(deviceList.Count > 0)
                        {
                            foreach(Models.Bluetooth.Interfaces.IDalvotraDevice device in deviceList.OrderByDescending(d => wg.SerialNumber.Equals(d.MacAddress, StringComparison.OrdinalIgnoreCase)).Take(1))
                            {
                                // A Bluetooth or Trav product is matched on its serial number
                                // against the connected devices' MAC addresses, ignoring case:
                                // the matching device is taken first, so the product is listed once.
                                if(wg.SerialNumber.Equals(device.MacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    productList.Add(wg);
                                }
                                else
                                {
                                    deviceNotList.Add(wg);
                                }
                            }
                        }
                        else
                        {
                            deviceNotList.Add(wg);
                        }
                    }
                    else if (wg.isTrav)
                    {
                        if (deviceList.Count > 0)
                        {
                            // Same single-device match as the Bluetooth branch, applied to Trav
                            // rows.
                            foreach (Models.Bluetooth.Interfaces.IDalvotraDevice device in deviceList.OrderByDescending(d => wg.SerialNumber.Equals(d.MacAddress, StringComparison.OrdinalIgnoreCase)).Take(1))
                            {
                                if (wg.SerialNumber.Equals(device.MacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    productList.Add(wg);
                                }
                                else
                                {
                                    deviceNotList.Add(wg);
                                }
                            }
                        }
                        else
                        {
                            deviceNotList.Add(wg);
                        }
                    }
                    else
                    {
                        // Without a model, no board details are available, so Wi-Fi products go to
                        // the unmatched list.
                        if (connectionInformation.model != null)
                        {

                            if (connectionInformation.board.serial_no.Equals(wg.SerialNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                productList.Add(wg);
                            }
                            else
                            {
                                deviceNotList.Add(wg);
                            }

                        }
                        else
                        {
                            deviceNotList.Add(wg);
                        }

                    }

                }



                // Matched products go first, then unmatched ones, each group in table order. For
                // example, table rows A, B, C with only B connected give B, A, C.
                foreach (DalvotraProduct wgproduct in productList)
                {
                    finalDevices.Add(wgproduct);
                }

                foreach (DalvotraProduct wgproduct in deviceNotList)
                {
                    finalDevices.Add(wgproduct);
                }


                // The matching is repeated here so that each row's flags agree with the ordering
                // built above. The fourth DeviceLayout argument is true only for a matched
                // product, the fifth only for Bluetooth rows, and Trav rows pass an extra trailing
                // true. Each layout spans columns 0 to 1 in row count.
                foreach (DalvotraProduct wgproduct in finalDevices)
                {
                    if (wgproduct.isBLE)
                    {
                        if (deviceList.Count > 0)
                        {
                            // One layout and one row per product: the matching connected device
                            // comes first.
                            foreach (Models.Bluetooth.Interfaces.IDalvotraDevice device in deviceList.OrderByDescending(d => wgproduct.SerialNumber.Equals(d.MacAddress, StringComparison.OrdinalIgnoreCase)).Take(1))
                            {
                                if (wgproduct.SerialNumber.Equals(device.MacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, true, true, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });
                                }
                                else
                                {
                                    grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, true, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                                    // A Bluetooth product that is not the connected one, while
                                    // some device is connected, gets a fixed 115-unit row instead
                                    // of controlHeight.
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(115.0, GridUnitType.Absolute) });
                                }
                            }
                        }
                        else
                        {
                            grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, true, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });

                        }
                    }
                    else if (wgproduct.isTrav)
                    {
                        if (deviceList.Count > 0)
                        {
                            foreach (Models.Bluetooth.Interfaces.IDalvotraDevice device in deviceList.OrderByDescending(d => wgproduct.SerialNumber.Equals(d.MacAddress, StringComparison.OrdinalIgnoreCase)).Take(1))
                            {
                                if (wgproduct.SerialNumber.Equals(device.MacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, true, false, false, connectionInformation, wgproduct.nickname, wgproduct, true), 0, 2, count, count + 1);
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });
                                }
                                else
                                {
                                    grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, false, false, connectionInformation, wgproduct.nickname, wgproduct, true), 0, 2, count, count + 1);
                                    // As with Bluetooth, a Trav product that does not match a
                                    // connected device gets the fixed 115-unit row.
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(115.0, GridUnitType.Absolute) });
                                }
                            }
                        }
                        else
                        {
                            grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, false, false, connectionInformation, wgproduct.nickname, wgproduct, true), 0, 2, count, count + 1);
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });

                        }
                    }
                    else
                    {
                        if (connectionInformation.model != null)
                        {

                            if (connectionInformation.board.serial_no.Equals(wgproduct.SerialNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, true, false, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });
                            }
                            else
                            {
                                grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, false, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });
                            }

                        }
                        else
                        {
                            grid.Children.Add(new DeviceLayout(wgproduct.ModelImageFileName, wgproduct.SerialNumber, wgproduct.AdminPassword, false, false, false, connectionInformation, wgproduct.nickname, wgproduct), 0, 2, count, count + 1);
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(controlHeight, GridUnitType.Absolute) });

                        }

                    }

                    // Advanced once per product, so no two layouts share a row.
                    count += 1;
                }


				grid.Children.Add(newDeviceLink, 0, 2, count, count + 1);
				newDeviceLink.Clicked += HandleClicked_InNewDevice;

				// Pulling is never cancelled; releasing the pull runs OnRefreshing.
				pullToRefresh.Pulling += PullToRefresh_Pulling;
				this.pullToRefresh.Refreshing += OnRefreshing;
				// Another page can trigger a refresh by sending UpdateGridPageMessage. The handler
				// moves to the main thread and waits 500 ms before calling OnRefreshing. On
				// failure it pops the top popup, ignoring errors from that pop, and then logs and
				// reports.
				MessagingCenter.Subscribe<UpdateGridPageMessage>(this, "UpdateGridPageMessage", (message) =>
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						try
						{
							await Task.Delay(TimeSpan.FromMilliseconds(500));
							OnRefreshing("bluetooth", new EventArgs());
						}
						catch (Exception ex)
						{
                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }
                            Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                            if (App.displayErrorMSG)
							{
								System.Console.WriteLine(ex.ToString());
								PopupPage popUpPage = new PopupPage(true);
								popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
								await PopupNavigation.Instance.PushAsync(popUpPage);
							}
						}

                    });
				});

				// A device error alert is scheduled 250 ms later for these two model families. It
				// needs a non-null lasterror and an errorcause and an errorfix that are each
				// longer than one character.
				if (connectInfo.model != null)
				{
					if (connectInfo.model.Equals("Carryout G3") || connectInfo.model.StartsWith("Trav"))
					{
						if (connectInfo.lasterror != null && connectInfo.errorcause != null && connectInfo.errorfix != null && connectInfo.errorcause.Length > 1 && connectInfo.errorfix.Length > 1)
						{
							Device.StartTimer(TimeSpan.FromMilliseconds(250), eventOpenErrorAlert);
						}
					}
				}
			}
			catch (Exception e)
			{
                // Any failure during construction is logged to Rollbar; a popup is shown only when
                // App.displayErrorMSG is set. The page still appears, holding whatever was built
                // before the exception.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
				{
					System.Console.WriteLine(e.ToString());
					PopupPage popUpPage = new PopupPage(true);
					popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
					PopupNavigation.Instance.PushAsync(popUpPage);
				}
			}


		}

        /// <summary>
        /// Timer callback that starts popping the top popup without awaiting it. It returns false
        /// on both paths, so the timer runs once.
        /// </summary>
        private bool ClosePopup()
        {
            try
            {
                PopupNavigation.Instance.PopAsync(true);
                return false;
            }
            catch(Exception e)
            {
                return false;
            }
        }

        void PullToRefresh_Pulling(object sender, PullingEventArgs args)
		{
			args.Cancel = false;
		}

		/// <summary>
		/// Rediscovers a device on the phone's subnet and replaces the view with the result. decide
		/// records the outcome: 1 means nothing answered, 2 means a device accepted the saved
		/// password, and 3 means it rejected it. The probing runs inside Task.Run, so the blocking
		/// .Result calls stay off the UI thread. An exception skips the clearButtonClick timer.
		/// </summary>
		async void OnRefreshing(object sender, EventArgs e)
		{

            try
            {
                if (!GridPage.ButtonClicked)
                {
                    pullToRefresh.IsRefreshing = true;
                    int decide = 1;
                    connectInfo = new ConnectInformation();
                    hostIP = null;
                    ButtonClicked = true;
                    string IP = "Invalid";
                    await Task.Run(() =>
                    {
                        string tempIP = DependencyService.Get<IIPAddressManager>().GetIPAddress();

                        if (tempIP != "Invalid")
                        {
                            String[] Hostinformation = tempIP.Split('.');

                            int count = 0;
                            bool FoundConnecT = false;
                            var testingIPs = new List<string> { "1", "99", "100" };
                            while (!FoundConnecT)
                            {
                                // Keeps the first three octets of the phone's address. An address
                                // with fewer than three dot-separated parts throws
                                // IndexOutOfRangeException, which the outer catch handles.
                                hostIP = Hostinformation[0] + "." + Hostinformation[1] + "." + Hostinformation[2] + "." + testingIPs[count];
                                // A host counts as a ConnecT only when it serves dalvotra.ico and
                                // does not serve the second path, so any other web server that
                                // answers every URL is rejected.
                                if (DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico").Result != "Invalid" && DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html").Result.Equals("Invalid"))
                                {
                                    try
                                    {
                                        string password = Application.Current.Properties["password"] as string;
                                        // An exception while reading device information is
                                        // swallowed, FoundConnecT stays false, and the next
                                        // candidate is tried.
                                        connectInfo = DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password);

                                        if (connectInfo.ValidPassword.Equals("Invalid"))
                                        {
                                            FoundConnecT = true;
                                            IP = hostIP;
                                            connectInfo.admin_Password = password;
                                            connectInfo.IP = hostIP;
                                            decide = 3;
                                        }
                                        else
                                        {
                                            FoundConnecT = true;
                                            connectInfo.admin_Password = password;
                                            connectInfo.IP = hostIP;
                                            IP = hostIP;
                                            decide = 2;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (!FoundConnecT)
                                {
                                    count++;
                                    if (count > 1)
                                    {
                                        FoundConnecT = true;
                                    }
                                }
                            }
                        }
                    });

                    // When nothing was found, the page is rebuilt if the product table has rows;
                    // otherwise the add-device flow opens.
                    if (decide == 1)
                    {
                        if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
                        {
                            await this.Navigation.PushAsync(new GridPage(connectInfo, IP, true));
                            pullToRefresh.IsRefreshing = false;
                        }
                        else
                        {
                            await this.Navigation.PushAsync(new AddDevicePage(true, connectInfo));
                            pullToRefresh.IsRefreshing = false;
                        }
                    }
                    else if (decide == 2)
                    {
                        await this.Navigation.PushAsync(new GridPage(connectInfo, IP, true));
                        pullToRefresh.IsRefreshing = false;
                    }
                    else if (decide == 3)
                    {
                        // Inserting Login before this page and then popping replaces this page, so
                        // going back from Login does not return to the stale list.
                        this.Navigation.InsertPageBefore(new Login(true, IP, true, true, connectInfo), this);
                        pullToRefresh.IsRefreshing = false;
                        await this.Navigation.PopAsync();
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
                }
            }catch(Exception err)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, err);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(err.ToString());
                    PopupPage popUpPage = new PopupPage(true);
                    popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popUpPage);
                }
            }
		}
		/// <summary>
		/// Adapts the tap recognizer's signature to handle_addDevice.
		/// </summary>
		void Handle_TapForLink(object s, EventArgs e)
		{
			handle_addDevice(s, e);
		}
		/// <summary>
		/// The popup pushed here stays open while searchForDevices probes. In the outcomes that
		/// build a GridPage, the new page pops it through ClosePopUp = true. searchForDevices is
		/// async void and is not awaited, so this handler returns before the scan ends.
		/// </summary>
		async void Handle_TapForAddNew(object sender, EventArgs e)
		{
			if (!GridPage.ButtonClicked)
			{
				GridPage.ButtonClicked = true;
				PopupPage popUpPage = new PopupPage(false);
				await PopupNavigation.Instance.PushAsync(popUpPage);
				searchForDevices();
			}
		}
		/// <summary>
		/// Probes hosts .1 through .9 on the phone's subnet: count starts at 1 and the loop stops
		/// once it passes 9 or a device answers. Any exception during a probe ends the scan with
		/// decide 4. Every outcome pushes onto the master-detail Detail stack, replaces the Master
		/// menu with a new Menu built from connectInfo and IP, and closes the menu.
		/// </summary>
		async void searchForDevices()
		{
			connectInfo = new ConnectInformation();
			int decide = 1;
			string IP = "Invalid";
			connectionInformation = new ConnectInformation();
			string tempIP = await Task.Run(() =>
			{
				return DependencyService.Get<IIPAddressManager>().GetIPAddress();
			});

			if (tempIP != "Invalid")
			{
				String[] Hostinformation = tempIP.Split('.');

				int count = 1;
				bool FoundConnecT = false;
				while (!FoundConnecT)
				{
					hostIP = Hostinformation[0] + "." + Hostinformation[1] + "." + Hostinformation[2] + "." + count.ToString();
					try
					{
						// Hosts that do not serve dalvotra.ico are asked for device information
						// through a second service, so non-ConnecT products on the same subnet can
						// be found too.
						if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
						{
							if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
							{
								IP = hostIP;

								string password = Application.Current.Properties["password"] as string;
								ConnectInformation ci = await Task.Run(() =>
								{
									return DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password);
								});
								connectInfo = ci;

								// As in OnRefreshing, "Invalid" from GetConnectInformation means
								// the saved password was rejected, so decide 2 sends the user to
								// Login.
								if (connectInfo.ValidPassword.Equals("Invalid"))
								{
									FoundConnecT = true;
									decide = 2;
									IP = hostIP;
								}
								else
								{
									FoundConnecT = true;
									// Only the listed fields are copied into the fresh
									// connectionInformation; IP and admin_Password are not, so
									// they keep their defaults on the new object.
									connectionInformation.current_connection = connectInfo.current_connection;
									connectionInformation.internet_status = connectInfo.internet_status;
									connectionInformation.model = connectInfo.model;
									connectionInformation.modem_signal = connectInfo.modem_signal;
									connectionInformation.wifi_signal = connectInfo.wifi_signal;
									connectionInformation.board = connectInfo.board;
									connectionInformation.outdated = connectInfo.outdated;
									connectionInformation.subscription = connectInfo.subscription;
									connectionInformation.auth = connectInfo.auth;
									connectionInformation.policy = connectInfo.policy;
									connectionInformation.factory_settings = connectInfo.factory_settings;
									connectionInformation.board_odu = connectInfo.board_odu;
									connectionInformation.gps = connectInfo.gps;
									//Connected with ConnecT Showing Home Page
									decide = 3;
									IP = hostIP;
								}
							}
						}
						else
						{
							ConnectInformation ci = await Task.Run(() =>
							{
								return DependencyService.Get<IGetDalvotraInfo>().GetDalvotraInformation(hostIP);
							});
							// A device found through this path is accepted unless ValidPassword is
							// "Invalid". Its lasterror, errorcause and errorfix travel to the next
							// GridPage, where the constructor may schedule the error alert from
							// them.
							if (ci.ValidPassword != "Invalid")
							{
								FoundConnecT = true;
								connectionInformation.model = ci.model;
								connectionInformation.mac_address = ci.mac_address;
								connectionInformation.wifi_version = ci.wifi_version;
								connectionInformation.boot_version = ci.boot_version;
								connectionInformation.app_version = ci.app_version;
								connectionInformation.errorfix = ci.errorfix;
								connectionInformation.errorcause = ci.errorcause;
								connectionInformation.lasterror = ci.lasterror;

								IP = hostIP;
								decide = 3;
							}
						}
					}
					catch (Exception)
					{
						FoundConnecT = true;
						decide = 4;
					}

					if (!FoundConnecT)
					{
						count++;
						if (count > 9)
						{
							FoundConnecT = true;
						}
					}
				}
			}

			// With nothing found, the new page gets an empty ConnectInformation whose model is
			// null and an IP of "Invalid", so it lists every saved product as unmatched.
			if (decide == 1)
			{
				await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectionInformation, IP, true));
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
				App.MasterDetailPage.IsPresented = false;
			}
			else if (decide == 2)
			{
				bool insertPage = true;
				await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(insertPage, IP, false, true, connectInfo));
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
				App.MasterDetailPage.IsPresented = false;
			}
			else if (decide == 3)
			{
				await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectionInformation, IP, true));
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
				App.MasterDetailPage.IsPresented = false;
			}
			else if (decide == 4)
			{
				// Reached after a probe throws; unlike decide 2, Login is told not to insert a
				// page.
				bool insertPage = false;
				await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(insertPage, IP, false, true, connectInfo));
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
				App.MasterDetailPage.IsPresented = false;
			}
		}
		/// <summary>
		/// Static Clicked handler for the scan button. It runs DeleteRegistration("13") off the UI
		/// thread and discards the result.
		/// </summary>
		internal static async void handle_scanForDevices(object sender, EventArgs e)
		{
			await Task.Run(() =>
			{
				return DependencyService.Get<IRegisterProduct>().DeleteRegistration("13");
			});
		}
		/// <summary>
		/// Tries up to three times with widening arguments of 3.0, 6.0 and 9.0, and returns true at
		/// the first "success". A success on the second or third attempt also sends a report such
		/// as "&lt;maker&gt;, &lt;model&gt;: First internet retry: 6". Returns false after three
		/// failures. After an exception, the report and popup are sent only when displayErrorMSG is
		/// set, and the result is false.
		/// </summary>
		internal static async Task<bool> DoIHaveInternet()
		{
			try
			{
				if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3.0))).Equals("success"))
				{
					return true;
				}
				if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6.0))).Equals("success"))
				{
					ErrorData err = new ErrorData();
					err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: " + 6;
					await Task.Run(() =>
					{
						DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(err), "app.antenna-cloud.example");
					});

					return true;
				}
				if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9.0))).Equals("success"))
				{
					ErrorData err = new ErrorData();
					err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: " + 9;
					await Task.Run(() =>
					{
						DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(err), "app.antenna-cloud.example");
					});

					return true;
				}
				return false;
			}
			catch (Exception e)
			{ //internet drop may make us land here
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
				{
					System.Console.WriteLine(e.ToString());
					ErrorData err = new ErrorData();
					err.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();
					await Task.Run(() =>
					{
						DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(err), "app.antenna-cloud.example");
					});
					PopupPage popUpPage = new PopupPage(true);
					popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
					await PopupNavigation.Instance.PushAsync(popUpPage);
				}
				return false;
			}
		}
		/// <summary>
		/// One-shot timer callback form; the "blah" sender is not read by ShowNoAntennaPopup.
		/// </summary>
		internal static bool ShowNoAntennaPopupOnce()
		{
			ShowNoAntennaPopup("blah", new EventArgs());
			return false;
		}

		/// <summary>
		/// Copies the stack first because removing pages while enumerating NavigationStack would
		/// change the collection being enumerated. Pages are matched by class name string, so
		/// renaming one of those page classes would leave it on the stack. Returns false, so it
		/// runs once.
		/// </summary>
		bool removeSetupPages()
		{
			List<Page> pages = new List<Page>();
			foreach (Page page in Navigation.NavigationStack)
			{
				pages.Add(page);
			}
			pages.Reverse();
			foreach (Page page in pages)
			{
				if (page.GetType().Name.Equals("StartUp") || page.GetType().Name.Equals("TermsAndConditions") || page.GetType().Name.Equals("LoginStartUp") || page.GetType().Name.Equals("AccountPage") || page.GetType().Name.Equals("CodeScannerPage"))
				{
					Navigation.RemovePage(page);
				}
			}
			return false;
		}

		/// <summary>
		/// Renews tokens in secure storage using a probe call to the countries endpoint. A probe
		/// whose countries list is null, or that throws, counts as a failed token. When a userToken
		/// exists and fails, it is deleted and the authToken is checked the same way. A failed or
		/// missing authToken triggers auth with the stored client_id and client_secret. The new
		/// access token is saved unless it is null or "failed". A working userToken leaves
		/// everything unchanged.
		/// </summary>
		internal static async void refreshToken()
		{
            if (CrossSecureStorage.Current.HasKey("userToken"))
            {
                try
                {
                   

                    // If this probe throws instead, for example because the call returns null,
                    // control jumps to the catch below, which also deletes userToken and follows
                    // the same authToken steps.
                    if ((await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation(GridPage.dalvotraServerLink + "/v2/locations/countries"))).countries == null)
                    { 
                        CrossSecureStorage.Current.DeleteKey("userToken");

                        if (CrossSecureStorage.Current.HasKey("authToken"))
                        {

                            // Set to 1 only when the second probe throws, so a thrown probe and a
                            // null countries list both lead to re-authentication.
                            int decide = 0;
                            try
                            {
                                if ((await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation(GridPage.dalvotraServerLink + "/v2/locations/countries"))).countries == null)
                                {
                                    var id = CrossSecureStorage.Current.GetValue("client_id");
                                    var secret = CrossSecureStorage.Current.GetValue("client_secret");
                                    var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                                    if (response.access_token != null && !response.access_token.Equals("failed"))
                                    {
                                        CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                                    }
                                }
                            }
                            catch
                            {
                                decide = 1;
                            }

                            if (decide == 1)
                            {
                                var id = CrossSecureStorage.Current.GetValue("client_id");
                                var secret = CrossSecureStorage.Current.GetValue("client_secret");
                                var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                                if (response.access_token != null && !response.access_token.Equals("failed"))
                                {
                                    CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                                }
                            }

                        }
                        else
                        {
                            var id = CrossSecureStorage.Current.GetValue("client_id");
                            var secret = CrossSecureStorage.Current.GetValue("client_secret");
                            var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                            if (response.access_token != null && !response.access_token.Equals("failed"))
                            {
                                CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                            }
                        }


                    }
                }
                catch
                {
                    // Same steps as the null-probe path above: drop userToken, then re-check or
                    // re-create authToken.
                    CrossSecureStorage.Current.DeleteKey("userToken");
                    if (CrossSecureStorage.Current.HasKey("authToken"))
                    {
                        try
                        {
                            if ((await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation(GridPage.dalvotraServerLink + "/v2/locations/countries"))).countries == null)
                            {
                                var id = CrossSecureStorage.Current.GetValue("client_id");
                                var secret = CrossSecureStorage.Current.GetValue("client_secret");
                                var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                                if (response.access_token != null && !response.access_token.Equals("failed"))
                                {
                                    CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                                }
                            }
                        }
                        catch
                        {
                            var id = CrossSecureStorage.Current.GetValue("client_id");
                            var secret = CrossSecureStorage.Current.GetValue("client_secret");
                            var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                            if (response.access_token != null && !response.access_token.Equals("failed"))
                            {
                                CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                            }
                        }
                    }
                    else
                    {

                        var id = CrossSecureStorage.Current.GetValue("client_id");
                        var secret = CrossSecureStorage.Current.GetValue("client_secret");
                        var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                        if (response.access_token != null && !response.access_token.Equals("failed"))
                        {
                            CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                        }
                    }
                }
            }
            else
            {
                // Without a userToken, only the authToken is probed, and a failure
                // re-authenticates with the stored client credentials.
                if (CrossSecureStorage.Current.HasKey("authToken"))
                {
                    try
                    {
                        if ((await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation(GridPage.dalvotraServerLink + "/v2/locations/countries"))).countries == null)
                        {
                            var id = CrossSecureStorage.Current.GetValue("client_id");
                            var secret = CrossSecureStorage.Current.GetValue("client_secret");
                            var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                            if (response.access_token != null && !response.access_token.Equals("failed"))
                            {
                                CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                            }
                        }
                    }
                    catch
                    {
                        var id = CrossSecureStorage.Current.GetValue("client_id");
                        var secret = CrossSecureStorage.Current.GetValue("client_secret");
                        var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                        if (response.access_token != null && !response.access_token.Equals("failed"))
                        {
                            CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                        }
                    }
                }
                else
                {

                    // No token of either kind: authenticate directly with the stored client
                    // credentials.
                    var id = CrossSecureStorage.Current.GetValue("client_id");
                    var secret = CrossSecureStorage.Current.GetValue("client_secret");
                    var response = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));

                    if (response.access_token != null && !response.access_token.Equals("failed"))
                    {
                        CrossSecureStorage.Current.SetValue("authToken", response.access_token);
                    }
                }
            }
        }
		/// <summary>
		/// Static, so it can be used without a page instance; sender and e are not read.
		/// </summary>
		internal static async void ShowNoAntennaPopup(object sender, EventArgs e)
		{
			PopupPage popUpPage = new PopupPage(true);
            popUpPage.SetLabels("No Dalvotra antennas detected on this network.", "Please make sure your phone or tablet WiFi is connected to the same network as the Dalvotra antenna and scan for antennas again.", false);
            await PopupNavigation.Instance.PushAsync(popUpPage);
		}
		/// <summary>
		/// Opens the side menu; the tap recognizers on menuImage and menuimagecell both route here.
		/// </summary>
		internal static async void Handle_TapForMenu(object sender, System.EventArgs e)
		{
			App.MasterDetailPage.IsPresented = true;
		}

		/// <summary>
		/// Checks camera permission and requests it if it is not granted, reading the result only
		/// when the returned dictionary has the camera key. Without permission nothing happens and
		/// ButtonClicked is left unchanged. With it, the scanner opens only when an identityToken
		/// is stored and DoIHaveInternet succeeds; otherwise a popup explains why.
		/// </summary>
		async void QRCodeConnect(object sender, System.EventArgs e)
		{
            if (!GridPage.ButtonClicked)
            {
                PermissionStatus cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (cameraStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Camera))
                        cameraStatus = results[Permission.Camera];
                }

                if (cameraStatus == PermissionStatus.Granted)
                {
                    GridPage.ButtonClicked = true;

                    if (CrossSecureStorage.Current.HasKey("identityToken"))
                    {
                        if (await DoIHaveInternet())
                        {
                            await this.Navigation.PushAsync(new CodeScannerPage());
                        }
                        else
                        {
                            PopupPage popUpPage = new PopupPage(true);
                            popUpPage.setLabelText("No internet connection. Check your network and try again.", false);
                            await PopupNavigation.Instance.PushAsync(popUpPage);
                        }
                    }
                    else
                    {
                        PopupPage popUpPage = new PopupPage(true);
                        popUpPage.setLabelText("You must be logged in order to use this feature. Go to the account page and login.", false);
                        await PopupNavigation.Instance.PushAsync(popUpPage);
                    }

                    Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
                }
            }
		}
		/// <summary>
		/// Opens the code scanner with the current connectionInformation. The reset timer is
		/// scheduled on both the success and the error path, so the debounce flag is cleared either
		/// way.
		/// </summary>
		async void HandleClicked_InNewDevice(object sender, System.EventArgs e)
		{

            try
            {
                if (!GridPage.ButtonClicked)
                {
                    GridPage.ButtonClicked = true;
                    await this.Navigation.PushAsync(new CodeScannerPage(connectionInformation));
                    Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
                }
            }
            catch (Exception esg)
            {

                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, esg);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(esg.ToString());
                    PopupPage popUpPage = new PopupPage(true);
                    popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popUpPage);
                }
                Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
            }
		}
		async void handle_addDevice(object sender, System.EventArgs e)
		{

            try
            {
                if (!GridPage.ButtonClicked)
                {
                    GridPage.ButtonClicked = true;
                    if (connectInfo.outdated)
                    {

                        this.Navigation.InsertPageBefore(new DalvotraConnect("http://" + hostIP, hostIP, connectInfo), this);
                        await this.Navigation.PopAsync();
                    }
                    else
                    {
                        if (connectionInformation.model.Contains("Connec"))
                        {
                            this.Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInfo, hostIP, false, false), this);
                        }
                        else
                        {
                            this.Navigation.InsertPageBefore(new DalvotraDeviceLaunchScreen(connectionInformation, hostIP), this);
                        }
                        await this.Navigation.PopAsync();
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
                }
            }
            catch (Exception esg)
            {

                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, esg);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(esg.ToString());
                    PopupPage popUpPage = new PopupPage(true);
                    popUpPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popUpPage);
                }
                Device.StartTimer(TimeSpan.FromSeconds(buttonDelay), clearButtonClick);
            }
		}
		/// <summary>
		/// Timer callback that clears the debounce flag; it returns false so it fires once.
		/// </summary>
		internal static bool clearButtonClick()
		{
			GridPage.ButtonClicked = false;
			return false;
		}
		/// <summary>
		/// Runs on every connectivity change, not only a change of network. It warns only when a
		/// current connection is known and no other popup is open, so warnings do not stack. The
		/// network name comes from the "ssid" property. When that key is missing the indexer
		/// throws, and the message uses current_connection instead.
		/// </summary>
		async void eventRemoveMarkers(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args)
		{
			if (connectInfo.current_connection != null)
			{
				if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
                {
					PopupPage popUpPage = new PopupPage(true);
					try
					{
						string ssid = Application.Current.Properties["ssid"] as string;
						popUpPage.SetLabels("Your phone or tablet has switched to a different WiFi network.", "Please make sure your phone or tablet is connected to network name " + ssid + ".", false);
					}
					catch
					{
						popUpPage.SetLabels("Your phone or tablet has switched to a different WiFi network.", "Please make sure your phone or tablet is connected to network name " + connectInfo.current_connection + ".", false);
					}
					await PopupNavigation.Instance.PushAsync(popUpPage);
				}

			}

		}
		/// <summary>
		/// One-shot timer wrapper scheduled by the constructor for outdated firmware.
		/// </summary>
		bool eventOpenUpdateScreen()
		{
			showDalvotraUpdatePage("blah", new EventArgs());
			return false;
		}
		/// <summary>
		/// One-shot timer wrapper; the constructor schedules it only after checking that errorcause
		/// and errorfix are set.
		/// </summary>
		bool eventOpenErrorAlert()
		{
			eventErrorAlert("blah", new EventArgs());
			return false;
		}
		/// <summary>
		/// Shows the device's error cause as the title and its suggested remedy as the body, both
		/// taken from connectInfo.
		/// </summary>
		async void eventErrorAlert(object sender, System.EventArgs e)
		{

			PopupPage popUpPage = new PopupPage(true);
			popUpPage.SetLabels(connectInfo.errorcause, connectInfo.errorfix, false);
			await PopupNavigation.Instance.PushAsync(popUpPage);

		}
		/// <summary>
		/// The popup is set up through outOfDate with the stored host address and connection
		/// details.
		/// </summary>
		async void showDalvotraUpdatePage(object sender, System.EventArgs e)
		{


			PopupPage popUpPage = new PopupPage(true);
			popUpPage.outOfDate(hostIP, connectInfo);
			await PopupNavigation.Instance.PushAsync(popUpPage);
		}
		/// <summary>
		/// One-shot timer wrapper scheduled by the constructor when the device reports factory
		/// settings.
		/// </summary>
		bool ShowQuickSetupOnce()
		{
			ShowQuickSetup("blah", new EventArgs());
			return false;
		}

		/// <summary>
		/// Both platform branches build a QuickSetup from connectInfo and push it as a popup.
		/// </summary>
		async void ShowQuickSetup(object sender, System.EventArgs e)
		{

            if (Device.RuntimePlatform == "iOS")
            {
                QuickSetup page = new QuickSetup(connectInfo);
                await PopupNavigation.Instance.PushAsync(page);
            }
            else
            {
                QuickSetup page = new QuickSetup(connectInfo);
                await PopupNavigation.Instance.PushAsync(page);
            }


		}

	}
}
