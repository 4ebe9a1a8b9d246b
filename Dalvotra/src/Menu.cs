/*
 * Builds the main menu page in its constructor from a connection description and a host address.
 * It creates icon and label pairs, wires tap recognizers to handler methods, and marks the wired
 * device outdated when its firmware string matches a listed build. The antenna grid then gets one
 * row for the wired device, one for each connected Bluetooth device, and a final Add Device row,
 * with gridCount tracking the next free row. Bluetooth devices are either synced to the local
 * product table or named from secure storage. The outdated flag must be set before the tools
 * section is shown or filled. Message subscriptions and a repeating timer keep login state, menu
 * content and outdated status current after construction.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Plugin.SecureStorage;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Dalvotra.Enums;

namespace Dalvotra {
    public partial class Menu : global::Xamarin.Forms.ContentPage {
        /// <summary>
        /// Most of the choices below depend on the connection description, and its model, product,
        /// board and outdated members are read straight from the parameter. A null connectInfo
        /// makes the first model check throw, so callers must pass an instance even when no device
        /// is wired.
        /// </summary>
        public Menu(ConnectInformation connectInfo, string hostIP) {
            // InitializeComponent loads the page markup that supplies the named elements used
            // below, such as versionTag, registerButton, the section grids and antennagrid.
            // Touching any of them before this call would find them unset.
            InitializeComponent ();
            // Both values are kept in members. The rest of the constructor keeps reading the
            // connectInfo parameter, which refers to the same object.
            this.connectInfo = connectInfo;
            this.hostIP = hostIP;
            // Prefix for embedded image resources. File names below are appended to it, for
            // example "Dalvotra.images." + "Shop.png".
            imagePath = "Dalvotra.images."; //new root node for images
            ButtonClicked = false;
            // The version label shows the shared version number in the brand colour.
            versionTag.Text = GridPage.versionNumber;
            versionTag.TextColor = Utility.DalvotraColors.DalvotraBlue();
            // gridCount is the next free row of antennagrid and starts at 0. For example, a wired
            // device plus two Bluetooth devices advance it to 3. The Add Device pair then lands in
            // row 3, and the grid ends with four 25-unit rows.
            int gridCount = 0;
            // The source and text set on this pair are only defaults. Each wired-device branch
            // below reassigns both before placing the pair, so the image shown depends on the
            // product and model tests.
            Image connectIcon = new Image{Source = ImageSource.FromResource(imagePath + "ConnecT20.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center,VerticalOptions = LayoutOptions.Center};
            Label connect = new Label{Text = "ConnecT 2.0", TextColor = Color.FromHex( "#565656"), FontSize = 18};
                // One recognizer is shared by every ConnecT icon and label, so all of them open
                // the same ConnectTap handler.
                var settingsTap = new TapGestureRecognizer();
                settingsTap.Tapped +=ConnectTap;
                connectIcon.GestureRecognizers.Add(settingsTap);
                connect.GestureRecognizers.Add(settingsTap);
                // speedtestTap, shopTap and termsTap are attached to views before they have any
                // handler; their Tapped handlers are added at the very end. Because each view
                // holds a reference to the same recognizer object, handlers added later still fire
                // for views that already carry it.
                var speedtestTap = new TapGestureRecognizer();
           		var shopTap = new TapGestureRecognizer();
                var termsTap = new TapGestureRecognizer();
                // The WF1 and 4G pairs also carry settingsTap, so a tap on either of them reaches
                // ConnectTap like the 2.0 pair.
                Image connectTWF1Icon = new Image{Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label connectTWF1 = new Label{Text = "ConnecT WF1", TextColor = Color.FromHex( "#565656"), FontSize = 18};
                connectTWF1Icon.GestureRecognizers.Add(settingsTap);
                connectTWF1.GestureRecognizers.Add(settingsTap);
                Image connect4GIcon = new Image{Source = ImageSource.FromResource(imagePath + "ConnecT4G1.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label connect4G = new Label{Text = "ConnecT 4G", TextColor = Color.FromHex( "#565656"), FontSize = 18};
                connect4GIcon.GestureRecognizers.Add(settingsTap);
            	connect4G.GestureRecognizers.Add(settingsTap);
                // The Add Device pair has its own recognizer, which routes taps to AddAntennaTap,
                // and it is placed after every device row.
                Image addDeviceIcon = new Image{Source = ImageSource.FromResource(imagePath + "AddAntenna.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label addDevice = new Label{Text = "Add Device", TextColor = Color.FromHex( "#565656"), FontSize = 18};
                var addTap = new TapGestureRecognizer();
                addTap.Tapped +=AddAntennaTap;
                addDeviceIcon.GestureRecognizers.Add(addTap);
            	addDevice.GestureRecognizers.Add(addTap);
                // The shop icon and label share shopTap, which only calls ShopTapped once the
                // handler is attached near the end.
                Image shopIcon = new Image{Source = ImageSource.FromResource(imagePath + "Shop.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label shop = new Label{Text = "Shop", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                shopIcon.GestureRecognizers.Add(shopTap);
                shop.GestureRecognizers.Add(shopTap);
                // The speed test label and its image share speedtestTap2, which calls
                // GetSpeedTapped. They appear only in the tools grid, which is filled only for
                // devices that are not outdated.
                Label getSpeedLabel = new Label{Text = "Test Internet Speed", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var speedtestTap2 = new TapGestureRecognizer();
                speedtestTap2.Tapped +=GetSpeedTapped;
                getSpeedLabel.GestureRecognizers.Add(speedtestTap2);
                // quickStartTap is attached to the quick start image and label after the grids are
                // set up, and it gets QuickStartTapped at the very end.
                var quickStartTap = new TapGestureRecognizer();
                Image support = new Image{Source = ImageSource.FromResource(imagePath + "Support.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Image speedImage = new Image{Source = ImageSource.FromResource(imagePath + "Speedtest.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                speedImage.GestureRecognizers.Add(speedtestTap2);
                // The terms image and its label share termsTap, which is later given TermsTapped.
                Image terms = new Image{Source = ImageSource.FromResource(imagePath + "Terms.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                terms.GestureRecognizers.Add(termsTap);
                Label getHelp = new Label{Text = "Support", TextColor =  Color.FromHex("#565656"), FontSize = 18};
            	support.GestureRecognizers.Add(speedtestTap);
            	getHelp.GestureRecognizers.Add(speedtestTap);
                Label getTerms = new Label{Text = "Terms and Conditions", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                getTerms.GestureRecognizers.Add(termsTap);
                    Label register = new Label{Text = "Register User", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                    var regTap = new TapGestureRecognizer();
                    regTap.Tapped +=RegisterTap;
                    register.GestureRecognizers.Add(regTap);
                // The account label calls AccountTapped and sits in row 0 of the second section
                // grid, next to accountImage.
                Label account = new Label{Text = "Account", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var accountTap = new TapGestureRecognizer ();
                accountTap.Tapped+= AccountTapped;
                account.GestureRecognizers.Add(accountTap);
            	Image accountImage = new Image{Source = ImageSource.FromResource(imagePath + "Account.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                // Tapping the logout label calls LogoutTapped.
                Label logout = new Label{Text = "Logout", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var logoutTap = new TapGestureRecognizer ();
                logoutTap.Tapped+= LogoutTapped;
                logout.GestureRecognizers.Add(logoutTap);
                // quickStartLabel, quickStartImage, findDeviceImage and findDeviceLabel are
                // assigned to members rather than declared as locals like the other entries, so
                // they stay reachable after the constructor returns.
                quickStartLabel= new Label{Text = "Quick Setup (ConnecT)", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                Label scan = new Label{Text = "QR Code Scanner", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var scanTap = new TapGestureRecognizer ();
                scanTap.Tapped+= ScanTap;
            	scan.GestureRecognizers.Add(scanTap);
                quickStartImage= new Image{Source = ImageSource.FromResource(imagePath + "QuickStart.png"), Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center,VerticalOptions = LayoutOptions.End};
                // findDeviceLabel gets findDeviceTap further down, which calls FindDeviceTap.
                findDeviceImage= new Image{Source = ImageSource.FromResource(imagePath + "RegisteredProducts.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
            	findDeviceLabel= new Label{Text = "Manage Devices", TextColor =  Color.FromHex("#565656"), FontSize = 18};

				// The calculator and dealer pairs get their recognizers only at the end. When the
				// tools grid is filled, they go in rows 1 and 2.
				Image calcImage= new Image{Source = ImageSource.FromResource(imagePath + "Calc.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
				Label calc = new Label{Text = "Data Calculator", TextColor = Color.FromHex( "#565656"), FontSize = 18};
                Image dealerImage= new Image{Source = ImageSource.FromResource(imagePath + "Dealer.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label findDealer = new Label{Text = "Find a Dealer", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                // The SLM Pro pair is placed once for each connected SLM Pro device, and a tap on
                // either view calls SLMProTap.
                Image slmImage= new Image{Source = ImageSource.FromResource(imagePath + "SLMProSmall.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label slmPro = new Label{Text = "SLM Pro", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var slmProTap = new TapGestureRecognizer();
            	slmProTap.Tapped+=SLMProTap;
            	slmImage.GestureRecognizers.Add(slmProTap);
            	slmPro.GestureRecognizers.Add(slmProTap);
                // The wave pair is the fallback entry for Bluetooth devices that are neither SLM
                // Pro nor Traveler. Its text and image may later be replaced by a stored nickname
                // and a remote image.
                Image waveImage= new Image{Source = ImageSource.FromResource(imagePath + "SmartWaveSmall.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label wave = new Label{Text = "Dalvotra Antenna", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var waveTap = new TapGestureRecognizer();
            	waveTap.Tapped+=WaveTap;
            	waveImage.GestureRecognizers.Add(waveTap);
            	wave.GestureRecognizers.Add(waveTap);
                // The Traveler pair starts with the same caption as the wave pair. Only a stored
                // nickname, or the generic fallback, changes it.
                Image travImage= new Image{Source = ImageSource.FromResource(imagePath + "Travler.png") , Aspect = Aspect.AspectFit,HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End};
                Label traveler = new Label{Text = "Dalvotra Antenna", TextColor =  Color.FromHex("#565656"), FontSize = 18};
                var travelerTap = new TapGestureRecognizer();
            	travelerTap.Tapped+=TravelerTap;
            	travImage.GestureRecognizers.Add(travelerTap);
            	traveler.GestureRecognizers.Add(travelerTap);
            // A null model skips both the firmware check and the connected-device row further
            // down. In that case only Bluetooth devices and the Add Device row appear.
            if(connectInfo.model != null){
                if(connectInfo.model.Contains("Dalvotra Connec"))
                {
                    // Marks the device outdated only when the model contains "Dalvotra Connec" and
                    // the firmware string exactly equals one of these listed builds. The
                    // comparison is case-sensitive and requires board to be set. Being outdated
                    // hides the tools section below.
                    if(connectInfo.board.firmware.Equals("WGEX-BOTH-20170830") || connectInfo.board.firmware.Equals("WGEX-BOTH-20170503") ||connectInfo.board.firmware.Equals("WGEX-BOTH-20180212") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180430") ||connectInfo.board.firmware.Equals("WGEX-BOTH-20180431") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180725") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180912") || connectInfo.board.firmware.Equals("WGEX-BOTH-20181031"))
                        connectInfo.outdated = true;
                }
            }

            // Returning true keeps the timer firing every 200 ms for as long as the app runs, so
            // the outdated check is repeated continually.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), ( ) => {
                // CheckOutdatedConnecT runs on each tick after construction. The first call comes
                // one 200 ms interval after the timer starts, not at once.
                CheckOutdatedConnecT();
                return true;
                });
                                // The login button text and SiteState.loggedIn follow the user
                                // token. A null user or an empty token counts as logged out.
                                MessagingCenter.Subscribe<UserTokenMessage>( this, "UserTokenMessage", ( sender ) => {
                                    // The && short-circuits, so token is read only for a non-null
                                    // user. For example, a token "abc" has length 3, so the button
                                    // reads "Logout"; an empty token has length 0, so it reads
                                    // "Login".
                                    if(App.user!=null && App.user.token.Length > 0)
                                    {
                                        registerButton.Text = "Logout";
                                        SiteState.loggedIn = true;
                                    }else
                                    {
                                        registerButton.Text = "Login";
                                        SiteState.loggedIn = false;
                                    }
                                } );

                // Another part of the app can post this message to force the menu to rebuild.
                MessagingCenter.Subscribe<UpdateMenuMessage>( this, "UpdateMenuMessage", ( sender ) => {
                    // This page instance is the subscriber, matched by the message name, and each
                    // UpdateMenuMessage it receives calls RefreshMenu.
                    RefreshMenu();
                } );

            // This recognizer is attached to the Manage Devices label; findDeviceImage gets no
            // recognizer in this constructor.
            var findDeviceTap = new TapGestureRecognizer();
            findDeviceTap.Tapped += FindDeviceTap;
            findDeviceLabel.GestureRecognizers.Add(findDeviceTap);
            
                // The quick start image and label share one recognizer, whose handler is attached
                // at the end.
                quickStartImage.GestureRecognizers.Add(quickStartTap);
            quickStartLabel.GestureRecognizers.Add(quickStartTap);

            // Section header rows are 30 units tall, while item rows inside the grids are 25.
            My_Antennas.RowDefinitions.Add(new RowDefinition(){ Height = new GridLength(30) });
            My_Dalvotra.RowDefinitions.Add(new RowDefinition(){ Height = new GridLength(30) });
            // The tools header row and section are shown only for non-outdated devices. The tools
            // grid itself is filled under the same condition below.
            if(!connectInfo.outdated){
                // Only here does the tools section get its header row. An outdated device
                // therefore leaves My_Tools hidden and without that row.
                My_Tools.RowDefinitions.Add(new RowDefinition(){ Height = new GridLength(30) });
                My_Tools.IsVisible=true;
            }
            else
                My_Tools.IsVisible = false;
            // Column 0 is a fixed 25-unit icon column, and column 1 holds the label text.
            antennagrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(25) });
                            // Branch order matters here. Product codes are tested first, then the
                            // model text, and the bare "ConnecT" test comes last as a catch-all.
                            // For example, "Dalvotra ConnecT 4G" also contains "ConnecT", so it
                            // must be tested for 4G before the WF1 branch. All Contains checks are
                            // case-sensitive.
                            if(connectInfo.model != null){
                                // Product codes win over the model text. "WF2-TH2" and "WF2-35B"
                                // match anywhere in the product string, while "GW" must be a
                                // prefix. For example, the product "XGW1" fails the prefix test
                                // and falls through to the model checks. If no test matches, no
                                // wired row is added and gridCount stays 0.
                                if(connectInfo.product != null){
                                    // A product containing "WF2-TH2" is labelled "Roadlink C2" but
                                    // reuses the ConnecT 2.0 image.
                                    if(connectInfo.product.Contains("WF2-TH2")){
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                                        connect.Text = "Roadlink C2";
                                        // Every row added to antennagrid increments gridCount and
                                        // appends a 25-unit row definition. This keeps the next
                                        // free row index equal to the number of rows used.
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        // Each wired branch adds exactly one pair and one row, so
                                        // there is at most one wired row, and it occupies row 0.
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    } else if(connectInfo.product.Contains("WF2-35B")){
                                        // "WF2-35B" gets the same image and caption as the 2.0
                                        // model branch.
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                                        connect.Text = "ConnecT 2.0";
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    }
                                    else if(connectInfo.product.StartsWith("GW")){
                                        // Gateway is the only wired entry with its own image, and
                                        // it needs only the product prefix, ignoring the model
                                        // text.
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "Gateway.png");
                                        connect.Text = "Gateway";
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    }
                                    else if(connectInfo.model.Equals("Dalvotra Connect 2.0") || (connectInfo.model.Contains("ConnecT")&&connectInfo.model.Contains("2"))){
                                        // The condition above also accepts any model containing
                                        // both "ConnecT" and the digit 2 anywhere. For example,
                                        // "ConnecT 4G v2" matches here and is shown as 2.0,
                                        // because this test runs before the 4G one. The exact
                                        // comparison uses "Connect" with a lower-case t.
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                                        connect.Text = "ConnecT 2.0";
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    }
                                    else if(connectInfo.model.Equals("Dalvotra ConnecT 4G") || (connectInfo.model.Contains("ConnecT")&&(connectInfo.model.Contains("4G")||connectInfo.model.Contains("Marine")))){
                                        // Models containing "ConnecT" together with "4G" or
                                        // "Marine" reach this branch once the 2.0 test has failed.
                                        // For example, "ConnecT Marine" has no digit 2, so it is
                                        // shown as ConnecT 4G.
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT4G1.png");
                                        connect.Text = "ConnecT 4G";
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    }
                                    else if(connectInfo.model.Equals("Dalvotra ConnecT WF1") || connectInfo.model.Contains("ConnecT")){
                                        // Any remaining model containing "ConnecT" is shown as
                                        // WF1. A model that spells it with other casing and
                                        // matches none of the exact strings gets no wired row.
                                        connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png");
                                        connect.Text = "ConnecT WF1";
                                        antennagrid.Children.Add(connectIcon, 0, gridCount);
                                        antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                    }
                                } else if(connectInfo.model.Equals("Dalvotra Connect 2.0") || (connectInfo.model.Contains("ConnecT")&&connectInfo.model.Contains("2"))){
                                    // Without a product string the same three model tests run in
                                    // the same order. A given model therefore gets the same row
                                    // here as it would after failing every product-code test.
                                    connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT20.png");
                                    connect.Text = "ConnecT 2.0";
                                    antennagrid.Children.Add(connectIcon, 0, gridCount);
                                    antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                    antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                }
                                else if(connectInfo.model.Equals("Dalvotra ConnecT 4G") || (connectInfo.model.Contains("ConnecT")&&(connectInfo.model.Contains("4G")||connectInfo.model.Contains("Marine")))){
                                    connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecT4G1.png");
                                    connect.Text = "ConnecT 4G";
                                    antennagrid.Children.Add(connectIcon, 0, gridCount);
                                    antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                    antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                }
                                else if(connectInfo.model.Equals("Dalvotra ConnecT WF1") || connectInfo.model.Contains("ConnecT")){
                                    connectIcon.Source = ImageSource.FromResource(imagePath + "ConnecTWF1.png");
                                    connect.Text = "ConnecT WF1";
                                    antennagrid.Children.Add(connectIcon, 0, gridCount);
                                    antennagrid.Children.Add(connect, 1, gridCount); gridCount++;
                                    antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                                }
                            }
                            // The list starts empty, so if GetConnectedDevices throws, the
                            // exception is swallowed and the menu shows only the wired device and
                            // Add Device.
                            List<IDalvotraDevice> list = new List<IDalvotraDevice>();
                            try {
                                list = App.deviceManager.GetConnectedDevices();
                            } catch (Exception) {
                                
                            }
                            // With an empty list the loop is skipped. Only the wired entry, if
                            // any, and Add Device appear.
                            if (list.Count > 0) {
                                // Devices are placed one row each, in the order the device manager
                                // returns them.
                                foreach (var device in list) {
                                    // SLM Pro devices both get a row and are written to the local
                                    // product table. The other types only read from that table.
                                    if (device.Type == DalvotraDevice.SLMPro) {
                                        antennagrid.Children.Add(slmImage, 0, gridCount);
                                        antennagrid.Children.Add(slmPro, 1, gridCount);
                                        gridCount++;
                                        antennagrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(25)});
                                        // These defaults stay in place when no table row matches
                                        // the MAC address. The device is then treated as new, and
                                        // nickname stays empty.
                                        int recordIndex= 0;
                                        Boolean newRecord = true;
                                        string nickname = "";
                                        // Scans the whole product table. If several records share
                                        // this serial number, the last one read supplies the Id
                                        // and nickname. This match is case-sensitive, unlike the
                                        // Traveler and wave lookups below.
                                        foreach (var dev in App.connection.Table<DalvotraProduct>()) {
                                            // The MAC address is matched against SerialNumber,
                                            // which is where the inserts below store it.
                                            if (device.MacAddress.Equals(dev.SerialNumber)) {
                                                recordIndex = dev.Id;
                                                nickname = dev.nickname;
                                                newRecord = false;
                                            }
                                        }
                                        // A device not yet stored is inserted with a default Id. A
                                        // known device is rewritten under its existing Id with its
                                        // nickname carried over, so the row is replaced rather
                                        // than duplicated.
                                        if (newRecord)
                                        {
                                                    //Save New Connection
                                                    App.connection.Insert(new DalvotraProduct
                                                    {
                                                        AdminPassword = "N/A",
                                                        SerialNumber = device.MacAddress,
                                                        ModelImageFileName = "SLMProButton",
                                                        isBLE = true,
                                                    });
                                        }else{
                                                    // The replacement writes the same fixed
                                                    // AdminPassword, ModelImageFileName and isBLE values
                                                    // as a fresh insert, taking only Id and nickname
                                                    // from the matched row. Each build of the menu
                                                    // therefore resets those fixed fields for every
                                                    // stored SLM Pro that is connected.
                                                    App.connection.InsertOrReplace(new DalvotraProduct
                                                    {
                                                        AdminPassword = "N/A",
                                                        SerialNumber = device.MacAddress,
                                                        Id = recordIndex,
                                                        ModelImageFileName = "SLMProButton",
                                                        nickname = nickname,
                                                        isBLE = true,
                                                    });
                                        }
                                    }
                                    else
                                    {
                                        // Bluetooth devices that are neither SLM Pro nor Traveler
                                        // fall to the wave entry. The secure storage lookup runs
                                        // only when a table record matches the MAC address,
                                        // ignoring case.
                                        if (device.Type.Equals(DalvotraDevice.Traveler)){
                                            // Each Traveler device adds its row first, and only
                                            // then is the table scanned for records that match its
                                            // MAC address.
                                            antennagrid.Children.Add(travImage, 0, gridCount);
                                            antennagrid.Children.Add(traveler, 1, gridCount);
                                            gridCount++;
                                            antennagrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(25)});
                                            foreach (var dev in App.connection.Table<DalvotraProduct>()) {
                                                // Ignoring case lets a lower-case serial match an
                                                // upper-case MAC and the reverse. The storage key is
                                                // still the upper-cased MAC, whatever casing the
                                                // record uses.
                                                if(device.MacAddress.Equals(dev.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // Without a stored value under that key, the
                                                    // Traveler row keeps its default caption and image.
                                                    if(CrossSecureStorage.Current.HasKey(device.MacAddress.ToUpper()))
                                                    {
                                                        // The secure storage value is keyed by the
                                                        // upper-cased MAC address and holds comma-separated
                                                        // fields: password, image, nickname. It needs at
                                                        // least three fields, or the indexing below throws.
                                                        // For example, "pw,cabin.png,Cabin" gives image
                                                        // "cabin.png" and nickname "Cabin".
                                                        string[] test = CrossSecureStorage.Current.GetValue(device.MacAddress.ToUpper()).Split( ',');
                                                        string passwd = test[0];
                                                        string image = test[1];
                                                        string nickname = test[2];
                                                        // Both the nickname and the image must be longer
                                                        // than two characters to be used. For example, the
                                                        // nickname "ab" falls back to the generic name and
                                                        // thumbnail.
                                                        if(nickname.Length>2&&image.Length>2)
                                                        {
                                                            // Here only the label changes; the Traveler image
                                                            // keeps its default resource.
                                                            traveler.Text = nickname;
                                                        }else{
                                                            // The fallback applies only when a stored value
                                                            // exists and either field is two characters or
                                                            // shorter. A missing key leaves the
                                                            // construction-time defaults untouched.
                                                            traveler.Text = "Dalvotra Antenna";
                                                            travImage.Source = ImageSource.FromResource("Dalvotra.images.DalvotraGenericThumb.png");
                                                        }
                                                    }

                                                }
                                            }
                                        }else{
                                            // Any device type other than SLM Pro or Traveler lands
                                            // here.
                                            antennagrid.Children.Add(waveImage, 0, gridCount);
                                            antennagrid.Children.Add(wave, 1, gridCount);
                                            gridCount++;
                                            antennagrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(25)});
                                             // This is the same case-insensitive scan as the
                                             // Traveler entry. Each matching record repeats the
                                             // storage read and writes the same result.
                                             foreach (var dev in App.connection.Table<DalvotraProduct>()) {
                                                if(device.MacAddress.Equals(dev.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // As with the Traveler entry, the storage key is the
                                                    // upper-cased MAC, so the casing of the matched
                                                    // serial does not matter.
                                                    if(CrossSecureStorage.Current.HasKey(device.MacAddress.ToUpper()))
                                                    {
                                                        // Same comma-separated layout as the Traveler entry:
                                                        // password, image, nickname.
                                                        string[] test = CrossSecureStorage.Current.GetValue(device.MacAddress.ToUpper()).Split( ',');
                                                        string passwd = test[0];
                                                        string image = test[1];
                                                        string nickname = test[2];
                                                        if(nickname.Length>2&&image.Length>2)
                                                        {
                                                            // Unlike the Traveler entry, a valid stored value
                                                            // replaces both the caption and the image here.
                                                            wave.Text = nickname;
                                                            // The image field is a file name appended to the
                                                            // remote image base address.
                                                            waveImage.Source = ImageSource.FromUri(new Uri("https://cdn.example/images/"+image));
                                                        }else{
                                                            wave.Text = "Dalvotra Antenna";
                                                            // This fallback loads the generic thumbnail by its
                                                            // full resource name rather than through imagePath,
                                                            // and it matches the Traveler fallback.
                                                            waveImage.Source = ImageSource.FromResource("Dalvotra.images.DalvotraGenericThumb.png");
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Add Device always takes the first free row after all devices.
                            // gridCount is not advanced because nothing follows it.
                            antennagrid.Children.Add(addDeviceIcon, 0, gridCount);
                            antennagrid.Children.Add(addDevice, 1, gridCount);
                            // This final row definition gives the Add Device row its 25-unit
                            // height, so the grid ends with one row more than gridCount.
                            antennagrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                            // The second section grid uses the same 25-unit icon column as
                            // antennagrid. Its six rows are fixed rather than counted as devices
                            // are added.
                            dalvotragrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(25) });
                dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                            dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                dalvotragrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                            // The account, shop, support and terms entries fill fixed rows 0 to 3
                            // of this grid.
                            dalvotragrid.Children.Add(account, 1, 0);
                            // Column 0 holds each icon and column 1 its caption, matching the
                            // 25-unit icon column defined above.
                            dalvotragrid.Children.Add(accountImage, 0, 0);
                            dalvotragrid.Children.Add(shopIcon, 0, 1);
                            dalvotragrid.Children.Add(shop, 1, 1);

                            dalvotragrid.Children.Add(support, 0, 2);
                            dalvotragrid.Children.Add(getHelp, 1, 2);
                            dalvotragrid.Children.Add(terms, 0, 3);
                            dalvotragrid.Children.Add(getTerms, 1, 3);
            //Tools Row
            if(!connectInfo.outdated){
                toolsgrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(25) });
                toolsgrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                // Each tools entry adds its 25-unit row just before its pair, so speed test,
                // calculator and dealer take rows 0, 1 and 2 in that order.
                toolsgrid.Children.Add(speedImage, 0, 0);
                toolsgrid.Children.Add(getSpeedLabel, 1, 0);
                toolsgrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                toolsgrid.Children.Add(calcImage, 0, 1);
                toolsgrid.Children.Add(calc, 1, 1); 
                toolsgrid.RowDefinitions.Add(new RowDefinition{Height = new GridLength(25)});
                toolsgrid.Children.Add(dealerImage, 0, 2);
                toolsgrid.Children.Add(findDealer, 1, 2);
            }
            
            // speedtestTap is attached to the Support icon and label, so it opens support. The
            // speed test entries use speedtestTap2 instead.
            speedtestTap.Tapped +=SupportTapped;
            // Shop, terms and quick start recognizers were added to their views earlier. Their
            // handlers are wired here, after the layout is built.
            shopTap.Tapped +=ShopTapped;
            termsTap.Tapped +=TermsTapped;
            quickStartTap.Tapped +=QuickStartTapped;
            // The calculator recognizer is attached whether or not the tools grid was filled, and
            // a tap on either view calls CalcTap.
            var calcTap2 = new TapGestureRecognizer();
            calcTap2.Tapped +=CalcTap;
            calc.GestureRecognizers.Add(calcTap2);
            calcImage.GestureRecognizers.Add(calcTap2);

            // The dealer pair follows the same pattern: one recognizer shared by image and label,
            // calling DealerTap.
            var dealerTap2 = new TapGestureRecognizer();
            dealerTap2.Tapped +=DealerTap;
            findDealer.GestureRecognizers.Add(dealerTap2);
            dealerImage.GestureRecognizers.Add(dealerTap2);
        }
    }
}
