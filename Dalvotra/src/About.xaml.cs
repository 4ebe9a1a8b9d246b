/*
 * Builds a read-only page showing the last known details of a connected device (network, hardware,
 * modem and GPS) from a ConnectInformation object. It also routes taps to update checks, a side
 * menu and a back flow. The constructor fills a header grid and a vertical layout, and adds the
 * modem and GPS rows only when that data is present. All actions share the ButtonClicked flag as
 * one gate: the first action sets it, later taps are ignored, and it is cleared by a one-second
 * timer calling ClickButtonAgain or by the error path of NavigateToLaunchScreen. Going back probes
 * the device again by its stored address, or by scanning the phone's subnet, then replaces this
 * page with one chosen by whether the stored password was accepted.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using SQLite;
using System.IO;
using Dalvotra.Utility;
using Newtonsoft.Json;
using Rollbar;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    /// <summary>
    /// About ConnecT device
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        /// <summary> Dalvotra ConnecT information </summary>
        public ConnectInformation connectInfoProp { get; set; }

        /// <summary> Determines if a button has been clicked </summary>
        public bool ButtonClicked { get; set; }

        /// <summary> Path to the image directory </summary>
        public string imagePath { get; set; }

        /// <summary>
        /// Displays last known info about a ConnecT device
        /// </summary>
        /// <param name="connectInformation"> Dalvotra Connect device </param>
        public About(ConnectInformation connectInformation)
        {
            // Any exception while building the page jumps to the catch, so rows after the failing
            // step are never added. connectInformation.board and connectInformation.auth are read
            // without null checks, so both must be set. When the catch runs, the page shows only
            // what was built before the failure.
            try
            {
                // InitializeComponent must run first. grid, layout and menuimagecell are used
                // below and are only assigned by it, so touching them earlier would throw a
                // NullReferenceException.
                InitializeComponent();

                // ImageSource.FromResource takes a full embedded resource name, so each image
                // below is loaded as this prefix followed by its file name.
                imagePath = "Dalvotra" + ".images.";
                //We need the ConnectInformation present
                connectInfoProp = connectInformation;

                // version stays 0 when api_version is null or its second token does not parse.
                // Because the modem update button needs version >= 1.1, a version of 0 keeps that
                // button hidden.
                double version = 0;
                if (connectInformation.api_version != null)
                {
                    // Splits on spaces and parses the token at index 1. For a value such as "api
                    // 1.2", Split gives ["api", "1.2"] and version becomes 1.2, which passes the
                    // later >= 1.1 check. A value such as "api 1.0" gives 1.0 and hides the modem
                    // update button.
                    double.TryParse(connectInformation.api_version.Split(' ')[1], out version);
                }

                BackgroundImage = "Background960x1440.png";

                //Initializes row and column arrays
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                // Star widths are relative: .15, .60 and .25 sum to 1, so the three header columns
                // take 15%, 60% and 25% of the grid width. The single header row added above is
                // fixed at 45 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.60, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });

                grid.BackgroundColor = Color.FromHex("#6D6E71");


                //Logo shown in the header
                var toggleButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath  + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1,
                };

                var logo = new Image { Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }; //Dalvotra image

                //Changes to adding device page on pressed
                var backButtonCell = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                var backButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1,
                };
                var titleLabel = new Label { Text = "About", TextColor = Color.White, FontSize = App.fontSize, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 0, 0, 0) }; //Label title
                var menuImage = new Image { Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"), Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HeightRequest= 20 }; //Menu button image

                // menuimagecell is a fixed 25 by 25 transparent frame. It gets the same tap
                // recognizer as the menu image further down, so a tap on the frame also opens the
                // side menu.
                menuimagecell.HorizontalOptions = LayoutOptions.Start;
                menuimagecell.HeightRequest = 25;
                menuimagecell.WidthRequest = 25;
                menuimagecell.BackgroundColor = Color.Transparent;
                menuimagecell.Padding=new Thickness(0, 0,5,5);
                menuimagecell.HasShadow = false;

                // Grid.Children.Add(view, left, top) takes the column before the row, so the logo
                // lands in the right-hand 25% column of the header row.
                grid.Children.Add(toggleButton, 2, 0); //Third column, first row
                // The back frame and the back image share cell (0,0) and overlap. Both get the
                // same tap recognizer below, so a tap on either one starts the back flow.
                grid.Children.Add(backButtonCell, 0, 0);
                grid.Children.Add(backButton, 0, 0);


                //Hardware Title
                var hardwareLabel = new Label
                {
                    Text = "Antenna Unit",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.Transparent,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 24,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Model grid header
                var modelHeader = new Label
                {
                    Text = "  Model #",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions=LayoutOptions.FillAndExpand
                };
                //Device model number
                var modelLabel = new Label
                {
                    Text = connectInformation.model,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // When product is present, it replaces model as the shown model text; model is
                // shown only when product is null.
                if (connectInformation.product != null)
                {
                    modelLabel.Text = connectInformation.product;
                }

                //SSID grid header
                var currentConnectionHeader = new Label
                {
                    Text = "  SSID",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //SSID of the current wifi network
                var currentConnectionLabel = new Label
                {
                    Text = connectInformation.current_connection,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Software version grid header
                var hardwareHeader = new Label
                {
                    Text = "  Software Version",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //hardware version number
                var hardwareLabel2 = new Label
                {
                    Text = connectInformation.board.version,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Refresh Button
                var refreshButton = new Button
                {
                    Text = "Check for update",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize
                };

                // Both update buttons go through the ButtonClicked gate and the internet check.
                // This one opens UpdatePopup with false; the modem button opens it with true.
                refreshButton.Clicked += Update_Clicked;

                //Bootloader grid header
                var bootLoaderHeader = new Label
                {
                    Text = "  Bootloader Version",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //Bootloader version number
                var bootLoaderLabel = new Label
                {
                    Text = connectInformation.board.bootloader,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Serial number grid header
                var serialHeader = new Label
                {
                    Text = "  Serial #",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //Serial number
                var serialLabel = new Label
                {
                    Text = connectInformation.board.serial_no,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Mac address grid header
                var macHeader = new Label
                {
                    Text = "  Mac Address",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //Mac address number
                var macLabel = new Label
                {
                    Text = connectInformation.board.macaddr,
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };


                //Modem title
                var modemLabel = new Label
                {
                    Text = "4G/LTE Modem",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.Transparent,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Carrier grid header
                var carrierHeader = new Label
                {
                    Text = "  Carrier",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //Carrier name
                var carrierLabel = new Label
                {
                    Text = "Carrier Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Sim ICCID grid header
                var iccidHeader = new Label
                {
                    Text = "  Sim (ICCID)",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //Sim ICCID number
                var iccidLabel = new Label
                {
                    Text = "Sim Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //SimIMSI grid header
                var imsiHeader = new Label
                {
                    Text = "  Sim (IMSI)",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //SimIMSI number
                var imsiLabel = new Label
                {
                    Text = "Sim Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Modem IMEI grid header
                var imeiHeader = new Label
                {
                    Text = "  Modem (IMEI)",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Modem IMEI number
                var imeiLabel = new Label
                {
                    Text = "Modem IMEI Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Modem firmware grid header
                var firmwareHeader = new Label
                {
                    Text = "  Firmware",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Modem firmware number
                var firmwareLabel = new Label
                {
                    Text = "Firmware Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Update Button
                var updateButton = new Button
                {
                    Text = "Check for modem update",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"), //008bce
                    FontSize = App.fontSize
                };

                // Wired here but added to the layout only when modem data exists and the parsed
                // API version is at least 1.1.
                updateButton.Clicked += ModemUpdate_Clicked;



                //GPS Coordinates grid header
                var gpsHeader = new Label
                {
                    Text = "  GPS Position",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //GPS Coordinates label
                var gpsLabel = new Label
                {
                    Text = "GPS Position Information Unavailable",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //GPS Location Services grid header
                var gpsTrackingHeader = new Label
                {
                    Text = "  GPS Location Services",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    BackgroundColor = Color.FromHex("#D7D7D7"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                //GPS Location Services label
                var gpsTrackingLabel = new Label
                {
                    Text = "Off",
                    Margin = new Thickness(10, 0, 0, 0),
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                //Find My ConnecT Button
                var findMyButton = new Button
                {
                    Text = "Find My ConnecT",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };

                //Modem information
                if (connectInformation.auth.modem != null)
                {
                    // Provider "DALVOTRA" is shown under its branded carrier name. Other providers
                    // are shown as sent, and the placeholder text stays when the provider is null.
                    if (connectInformation.auth.modem.provider != null)
                    {
                        // string.Equals is ordinal and case-sensitive, so only this exact
                        // uppercase value maps to the branded carrier text; "Dalvotra" or any
                        // other spelling is shown as sent.
                        if (connectInformation.auth.modem.provider.Equals("DALVOTRA"))
                        {
                            carrierLabel.Text = "Dalvotra FreedomGO";
                        }
                        else
                        {
                            carrierLabel.Text = connectInformation.auth.modem.provider;
                        }
                    }

                    // Each modem field replaces its placeholder only when it is non-null. An empty
                    // string still replaces the placeholder and shows as a blank row.
                    if (connectInformation.auth.modem.iccid != null)
                    {
                        iccidLabel.Text = connectInformation.auth.modem.iccid;
                    }

                    if (connectInformation.auth.modem.imsi != null)
                    {
                        imsiLabel.Text = connectInformation.auth.modem.imsi;
                    }

                    if (connectInformation.auth.modem.imei != null)
                    {
                        imeiLabel.Text = connectInformation.auth.modem.imei;
                    }

                    if (connectInformation.auth.modem.firmware != null)
                    {
                        firmwareLabel.Text = connectInformation.auth.modem.firmware;
                    }
                }

                    // GPS text is filled whenever GPS data exists, matching the GPS rows added below.
                    if (connectInformation.gps != null)
                    {
                        // Both coordinates must be present. With one missing, the label keeps its
                        // placeholder, and the matching check further down also leaves the
                        // position rows out of the layout.
                        if (connectInformation.gps.latitude != null && connectInformation.gps.longitude != null)
                        {
                            // Joins the values as they are; for example, latitude 40.1 and
                            // longitude -75.2 give "Lat: 40.1, Long: -75.2".
                            gpsLabel.Text = "Lat: " + connectInformation.gps.latitude + ", Long: " + connectInformation.gps.longitude;
                        }

                        // Only the exact lowercase "true" switches the label to On. Any other
                        // non-null value, such as "True" or "false", leaves it as Off while the
                        // tracking row is still shown.
                        if (connectInformation.gps.tracking != null && connectInformation.gps.tracking.Equals("true"))
                        {
                            gpsTrackingLabel.Text = "On";
                        }
                    }

                // Rows go in as header and value pairs, in display order. These base device rows
                // are always added, and the software update button sits directly under the
                // software version value, before the bootloader rows.
                layout.Children.Add(currentConnectionHeader);
                layout.Children.Add(currentConnectionLabel);
                layout.Children.Add(modelHeader);
                layout.Children.Add(modelLabel);
                layout.Children.Add(serialHeader);
                layout.Children.Add(serialLabel);
                layout.Children.Add(macHeader);
                layout.Children.Add(macLabel);
                layout.Children.Add(hardwareHeader);
                layout.Children.Add(hardwareLabel2);
                layout.Children.Add(refreshButton);
                layout.Children.Add(bootLoaderHeader);
                layout.Children.Add(bootLoaderLabel);

                // The modem rows form one block that appears only when auth.modem exists. A device
                // without modem data shows no carrier, SIM, IMEI or firmware rows and no modem
                // update button.
                if (connectInformation.auth.modem != null)
                {
                    layout.Children.Add(carrierHeader);
                    layout.Children.Add(carrierLabel);
                    layout.Children.Add(iccidHeader);
                    layout.Children.Add(iccidLabel);
                    layout.Children.Add(imsiHeader);
                    layout.Children.Add(imsiLabel);
                    layout.Children.Add(imeiHeader);
                    layout.Children.Add(imeiLabel);
                    layout.Children.Add(firmwareHeader);
                    layout.Children.Add(firmwareLabel);

                    //if there was an API version provided and it is at least 1.1
                    if (connectInformation.api_version != null && version >= 1.1)
                    {
                        layout.Children.Add(updateButton);
                    }
                }

                // The position pair and the tracking pair are independent: each is added only when
                // its own source values are non-null, so either pair can appear without the other.
                if (connectInformation.gps != null)
                {
                    if (connectInformation.gps.latitude != null && connectInformation.gps.longitude != null)
                    {
                        layout.Children.Add(gpsHeader);
                        layout.Children.Add(gpsLabel);
                    }

                    if (connectInformation.gps.tracking != null)
                    {
                        layout.Children.Add(gpsTrackingHeader);
                        layout.Children.Add(gpsTrackingLabel);
                    }
                }

                //Opens the side menu
                TapGestureRecognizer menuImageTapped = new TapGestureRecognizer();
                // One recognizer instance serves both the menu image and its frame. OpenMenu is
                // static and only touches the app-level menu, so it needs no page state.
                menuImageTapped.Tapped += OpenMenu;
                menuImage.GestureRecognizers.Add(menuImageTapped);
                menuimagecell.GestureRecognizers.Add(menuImageTapped);


                //Opens Add Device Page
                var backButtonCellTapped = new TapGestureRecognizer();
                backButtonCellTapped.Tapped += async (sender, e) => {
                    // Stops repeated taps from starting several NavigateToLaunchScreen runs at
                    // once. The flag is not cleared here: on success this page is replaced, and on
                    // error NavigateToLaunchScreen clears it in its own catch.
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        // Called without await, so the tap handler returns right away while the
                        // probing and navigation continue in the background.
                        NavigateToLaunchScreen();
                    }
                };

                backButton.GestureRecognizers.Add(backButtonCellTapped);
                backButtonCell.GestureRecognizers.Add(backButtonCellTapped);

            }
            catch (Exception e)
            {
                // The Rollbar log happens whether or not App.displayErrorMSG is set. The popup is
                // pushed without await because a constructor cannot await.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
        }



        /// <summary>
        /// Timer callback for Device.StartTimer. It clears the ButtonClicked gate and returns
        /// false, which tells the timer not to repeat, so each StartTimer call reopens the gate
        /// exactly once after its one-second delay.
        /// </summary>
        private bool ClickButtonAgain()
        {
            try
            {
                //after a 1 second delay, we reset the button
                ButtonClicked = false;

                return false;
            }
            catch (Exception e)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupPage);
                }

                // Also returns false so that a failure here still stops the timer instead of
                // firing it every second.
                return false;
            }
        }

        /// <summary>
        /// Checks connectivity with up to three CheckForInternet calls, using arguments 3, 6 and 9,
        /// and stops at the first that returns "success". A pass on the first call returns true
        /// silently. A pass on a later call returns true and also sends a report naming the phone
        /// and which retry passed. If all three fail, it returns false.
        /// </summary>
        private async Task<bool> DoIHaveInternet()
        {
            try
            {
                // Each blocking platform call runs on a thread-pool thread through Task.Run, so
                // the UI thread stays responsive while the check waits.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData();
                    // The report reads like "manufacturer, model: First internet retry: 6". It is
                    // serialized to JSON and sent before returning, so the caller also waits for
                    // the send.
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });

                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9";

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });

                    return true;
                }
                else
                {
                    // Reached only after all three checks fail; both update handlers then show the
                    // no-internet popup.
                    return false;
                }
            }
            catch (Exception e)
            {
                // On any exception the result is false, so callers treat it the same as having no
                // connection. The Rollbar log always happens, but the server report and the popup
                // are sent only when App.displayErrorMSG is set.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example");
                    });

                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                return false;
            }
        }



        /// <summary>
        /// Handler for the modem update button. The gate, internet check, no-internet popup and
        /// one-second reset match Update_Clicked; the only difference is that UpdatePopup is
        /// created with true.
        /// </summary>
        private async void ModemUpdate_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Makes sure the spam clicker clicks once and whether or not internet is available
                if (!ButtonClicked)
                {
                    // The flag is set before the first await, so a second tap during the
                    // connectivity check finds it set and does nothing.
                    ButtonClicked = true;
                    if (await DoIHaveInternet())
                    {
                        UpdatePopup popup = new UpdatePopup(connectInfoProp, true);
                        await PopupNavigation.Instance.PushAsync(popup);

                        //after a 1 second delay, we reset the button
                        Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
                    }
                    else
                    {
                        // Every branch, including the catch, starts the same one-second timer. The
                        // gate therefore reopens whether the update popup showed, internet was
                        // missing or an error was thrown.
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);

                        //after a 1 second delay, we reset the button
                        Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
                    }
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }

                //after a 1 second delay, we reset the button
                Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
            }
        }



        /// <summary>
        /// Handler for the software update button. After a passing internet check it opens
        /// UpdatePopup with false; otherwise it follows the same gate, no-internet popup and
        /// one-second reset as ModemUpdate_Clicked.
        /// </summary>
        private async void Update_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Makes sure the spam clicker clicks once and whether or not internet is available
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    if (await DoIHaveInternet())
                    {
                        UpdatePopup popup = new UpdatePopup(connectInfoProp, false);
                        await PopupNavigation.Instance.PushAsync(popup);

                        //after a 1 second delay, we reset the button
                        Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
                    }
                    else
                    {
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);

                        //after a 1 second delay, we reset the button
                        Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
                    }
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }

                //after a 1 second delay, we reset the button
                Device.StartTimer(new TimeSpan(0, 0, 1), ClickButtonAgain);
            }
        }



        /// <summary>
        /// Finds the device again and swaps this page for the next one. It first shows a loading
        /// popup, then probes the stored ConnectIP; if that path throws, it scans the phone's own
        /// subnet instead. The outcome is held in admin_Password: null means no device was
        /// confirmed, false means the password was rejected, and true means it was accepted. Each
        /// value selects a different replacement page.
        /// </summary>
        private async void NavigateToLaunchScreen()
        {
            try
            {
                PopupPage popupPage = new PopupPage(true);
                popupPage.setLabelText("Loading...", true);
                await PopupNavigation.Instance.PushAsync(popupPage);

                // storedIP starts as this page's device address and is overwritten only when a
                // probe confirms a device, so the null outcome passes the old address to the
                // rebuilt Menu.
                string storedIP = connectInfoProp.IP;

                var hostIP = "";
                // Stays a fresh, empty object unless a probe confirms a device, since it is
                // reassigned only in the branches that also set admin_Password.
                ConnectInformation connectInformation = new ConnectInformation();

                //get the stored password
                var password = Application.Current.Properties["password"] as string;
                bool? admin_Password = null; //stays null until a device answers
                // Covers only the stored-address path. A missing "ConnectIP" key makes the
                // Properties indexer throw, and any exception from the probes or
                // GetConnectInformation also lands in the catch, which scans the subnet. The
                // password read just above sits outside this try, so a missing "password" key goes
                // to the outer catch instead.
                try
                {
                    //get the stored ip address
                    hostIP = Application.Current.Properties["ConnectIP"] as string;


                    //if we get a response back it was done so successfully
                    if ((await Task.Run(async () => { return await DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"); })) != "Invalid")
                    {
                        // A device counts as confirmed only when the icon path answered and this
                        // second path returns "Invalid". If both paths answer, nothing is set and
                        // admin_Password stays null.
                        if ((await Task.Run(async () => { return await DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"); })).Equals("Invalid"))
                        {
                            // Reads the device details using the stored password. A ValidPassword
                            // of "Invalid" marks the password as rejected. In either case the
                            // password and address are copied onto the result, so the next page
                            // can reuse them.
                            connectInformation = await Task.Run(() => { return DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password); });

                            if (connectInformation.ValidPassword.Equals("Invalid"))
                            {
                                admin_Password = false;
                                storedIP = hostIP;
                                connectInformation.admin_Password = password;
                                connectInformation.IP = hostIP;
                            }
                            else
                            {
                                admin_Password = true;
                                storedIP = hostIP;
                                connectInformation.admin_Password = password;
                                connectInformation.IP = hostIP;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Fallback scan: the phone's own IPv4 address supplies the first three octets,
                    // and each candidate host swaps in a new last octet. If the phone address
                    // comes back "Invalid", nothing is probed and admin_Password stays null.
                    var deviceIP = await Task.Run(() => { return DependencyService.Get<IIPAddressManager>().GetIPAddress(); });
                    if (deviceIP != "Invalid")
                    {
                        var ipParts = deviceIP.Split('.'); //192.168.1.152

                        int i = 0;
                        bool done = false;
                        List<String> hostSuffixes = new List<String>()
                {
                    "1",
                    "99",
                    "100"
                };

                        while (!done)
                        {
                            hostIP = ipParts[0] + "." + ipParts[1] + "." + ipParts[2] + "." + hostSuffixes[i];

                            //if we get a response back it was done so successfully
                            if ((await Task.Run(async () => { return await DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"); })) != "Invalid")
                            {
                                if ((await Task.Run(async () => { return await DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"); })).Equals("Invalid"))
                                {
                                    connectInformation = await Task.Run(() => { return DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password); });

                                    if (connectInformation.ValidPassword.Equals("Invalid"))
                                    {
                                        admin_Password = false;
                                        storedIP = hostIP;
                                        connectInformation.admin_Password = password;
                                        connectInformation.IP = hostIP;
                                    }
                                    else
                                    {
                                        admin_Password = true;
                                        storedIP = hostIP;
                                        connectInformation.admin_Password = password;
                                        connectInformation.IP = hostIP;
                                    }
                                }
                            }

                            // Trace: after the first pass i is 1 and the loop goes on; after the
                            // second pass i is 2, the i > 1 check sets done, and the loop ends, so
                            // two suffixes are probed. Both probes run even after a match, and a
                            // later match overwrites connectInformation, storedIP and
                            // admin_Password.
                            i++;
                            if (i > 1)
                            {
                                done = true;
                            }
                        }
                    }
                }

                // No device confirmed: the page is replaced with AddDevicePage, and the side menu
                // is rebuilt from connectInformation, which here is still the empty object created
                // above.
                if (admin_Password == null)
                {
                    // InsertPageBefore puts the new page under this one, and PopAsync then removes
                    // this page. The stack ends with the new page where About was, so pressing
                    // back does not return here.
                    this.Navigation.InsertPageBefore(new AddDevicePage(true, connectInformation), this);
                    await this.Navigation.PopAsync();
                    App.MasterDetailPage.Master = new Menu(connectInformation, storedIP);

                    try
                    {
                        // Dismisses the loading popup; the catch swallows the exception thrown
                        // when the popup stack is already empty.
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //Do nothing, no pages in stack
                    }
                }
                else if (admin_Password == true)
                {
                    // Password accepted: opens the launch screen with the fetched device details
                    // and the confirmed address.
                    this.Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInformation, storedIP, false, true), this);
                    await this.Navigation.PopAsync();
                }
                else
                {
                    // Password rejected: opens Login for the confirmed address, passing along the
                    // fetched details.
                    this.Navigation.InsertPageBefore(new Login(true, storedIP, true, true, connectInformation), this);
                    await this.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                // Reopens the gate so the user can try going back again after an error. The
                // loading popup is closed first, with an empty popup stack ignored, and only then
                // is the error logged and shown.
                ButtonClicked = false;
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {
                    //Do nothing, no pages in stack
                }
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Critical, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
        }



        //Override Back Button
        protected override bool OnBackButtonPressed()
        {
            //if we press the Android back button
            //We need to know if we have clicked so we don't multiple click it
            if (!ButtonClicked)
            {
                // Android hardware back: uses the same gate and back flow as the on-screen back
                // button, so a hardware press and a tap cannot both start navigation.
                ButtonClicked = true;
                NavigateToLaunchScreen();
            }

            //don't use base method because we don't want to go back
            return true;
        }

        /// <summary>
        /// Ignores sender and e, so every view it is attached to opens the same menu. Being static,
        /// it can serve as a handler without any page instance.
        /// </summary>
        internal static async void OpenMenu(object sender, EventArgs e)
        {
            //controls App.cs MenuPage
            //Sets master-detail leftmenu to visible state
            App.MasterDetailPage.IsPresented = true;
        }
    }
}
