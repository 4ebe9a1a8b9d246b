using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rollbar;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using Plugin.DeviceOrientation;
using Newtonsoft.Json;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Plugin.SimpleAudioPlayer;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSettings : ContentPage
    {
        //ConnectInformation object to hold the child object attributes from the ConnectInformation passed in from the previous page
        public ConnectInformation connectInfoProp { get; set; }

        public ConnectInformation connect { get; set; }

        //Boolean to check if a button has already been clicked. Used to prevent button click spamming and duplicated actions
        public bool ButtonClicked { get; set; }

        //Bool to signal that the IP address label should be refreshed from local storage
        public bool getinfo { get; set; }

        //String to hold the image location and path
        public string imagePath { get; set; }

        public bool locked_provider;

        public AdvancedSettings(ConnectInformation connectInformation)
        {
            InitializeComponent();

            //Stores the ConnectInformation object passed in from the previous page
            connectInfoProp = connectInformation;

            double API = 0;

            if (connectInformation.api_version != null)
            {
                // Takes the token after the first space in api_version, so "v 1.2" gives 1.2. If
                // TryParse fails, API stays 0 and the layout with the WiFi-only checkbox is not
                // chosen.
                double.TryParse(connectInformation.api_version.Split(' ')[1], out API);
            }

            if (connectInformation.auth != null)
            {
                if (connectInformation.auth.modem != null)
                {
                    // Treats any non-empty locked_provider other than the literal "false" as
                    // locked. A locked provider hides the APN edit icon further down.
                    if ((connectInformation.auth.modem.locked_provider != null) && (connectInformation.auth.modem.locked_provider.Length > 0) && (connectInformation.auth.modem.locked_provider != "false"))
                    {
                        locked_provider = true;
                    }
                }   
            }

            //Sets the pathway to the outer folder of the images in the assets folder
            imagePath = "Dalvotra.images.";

            //Creates a new background image for the content page
            BackgroundImage = "Background960x1440.png";

            //Defines the status bar grid with one row and three columns
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            //Sets the background color of the status bar grid to be a gray color
            grid.BackgroundColor = Color.FromHex("#6D6E71");

            // Font size scales with screen width in device-independent units. For example,
            // ScreenWidth 1080 and PixelDensity 3 give 360 * 0.125 = 45, then / 3 = 15, then * 0.8
            // = 12.
            double textSize = (App.ScreenWidth / App.PixelDensity * 0.125) / 3 * 0.8;

            //Creates the Dalvotra logo image in the upper right corner of the status bar
            Image DalvotraLogo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1
            };

            //Creates the Togo logo image
            Image Togo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            //Creates the clickable view for the back button in the status bar
            Frame frame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false
            };

            //Creates the back button image in the status bar
            Image BackButtonImage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1
            };

            //Creates a second title for the content page
            Label titleTop1 = new Label
            {
                Text = "Advanced Settings",
                TextColor = Color.White,
                FontSize = App.fontSize + 5,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25, 0, 0, 0)
            };

            //Adds the logo and the back button into the status bar grid
            grid.Children.Add(DalvotraLogo, 2, 0);
            grid.Children.Add(frame, 0, 0);
            grid.Children.Add(BackButtonImage, 0, 0);

            //Tap gesture recognizer for the back button in the status bar
            var NavigateBackFromAdvanced_tap = new TapGestureRecognizer();
            NavigateBackFromAdvanced_tap.Tapped += (s, e) =>
            {
                // No timer is started on this path, so every other tap stays blocked while
                // NavigateToLaunchScreen runs.
                if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                {
                    ButtonClicked = true; //Sets the button to clicked
                    NavigateToLaunchScreen();
                }
            };

            //Adds the tap gesture recognizers to the back button and status bar
            BackButtonImage.GestureRecognizers.Add(NavigateBackFromAdvanced_tap);
            frame.GestureRecognizers.Add(NavigateBackFromAdvanced_tap);

            //Creates the title for the content layout grid
            Label titleTop = new Label
            {
                Text = "Advanced Settings",
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            //Creates an image to go underneath the title
            Image advancedsettings = new Image
            {
                Source = ImageSource.FromResource(imagePath + "AdvancedSettings.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            //Creates a grid to be used as a row line for the Settings content page
            Grid grid10 = new Grid
            {
                BackgroundColor = Utility.DalvotraColors.DalvotraBlue()
            };

            //Creates the label for the static IP address section of the content page
            Label IPAddressLabel = new Label
            {
                Text = "IP Address",
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                FontSize = textSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the static IP address value label
            Label IPValueLabel = new Label
            {
                Text = Application.Current.Properties["ConnectIP"] as String,
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the triangle image for the static IP address section that is a clickable text to send the user to a page that provides more information
            Image IPAddressTriangle = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            //Tap gesture recognizer for the triangle image
            var NavigateIPAddress_tap = new TapGestureRecognizer();
            NavigateIPAddress_tap.Tapped += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        // The timer starts before the popup is awaited, so the tap lock always
                        // releases after one second, whether or not the popup is still open.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ChangeIPAddressPopup(connectInformation));

                        //Signals that the IP address value label should be refreshed from local storage
                        getinfo = true;
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Adds the tap gesture recognizer to the image
            IPAddressTriangle.GestureRecognizers.Add(NavigateIPAddress_tap);

            //Creates the label for the saved WiFi networks section of the content page
            Label ServicesWiFiLabel = new Label
            {
                Text = "Saved WiFi Networks",
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                FontSize = textSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the saved WiFi networks description label
            Label ServicesWiFilabel1 = new Label
            {
                Text = "Forget and edit WiFi networks",
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the triangle image for the saved WiFi networks section that is a clickable text to send the user to a page that provides more information
            Image ServicesWiFiTriangle = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            //Tap gesture recognizer for the triangle image
            var NavigateSavedWiFI_tap = new TapGestureRecognizer();
            NavigateSavedWiFI_tap.Tapped += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        PopupPage popupPage = new PopupPage(false);
                        popupPage.setLabelText("Getting Saved Networks...", true);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage);
                        CommandObject commandobject;
                        // resourceid is a random number from 0 to 998 in text form.
                        int num = new Random().Next(0, 999);
                        String resourceid = num.ToString();
                        String password = Application.Current.Properties["password"] as String;
                        String IP = Application.Current.Properties["ConnectIP"] as String;
                        commandobject = new CommandObject { CommandDestination = "ConnecT", resourceid = resourceid, GetSavedNetworks = "yes", DestinationIP = IP, admin_Password = password };
                        // The command runs off the UI thread. Any exception becomes a "failed"
                        // response, so the user sees "No Saved Networks" instead of an error.
                        var responseObject = await Task.Run(() =>
                        {
                            try
                            {
                                return DependencyService.Get<ISendCommand>().SendCommand(commandobject);
                            }
                            catch (Exception)
                            {
                                return new ResponseObject { task = "failed" };
                            }
                        });
                        // A success reply without a hotspots list is handled as no saved networks.
                        if (responseObject.task.Equals("success") && responseObject.hotspots != null)
                        {
                            try
                            {
                                // The loading popup is popped inside try because an empty popup
                                // stack throws. That failure is ignored.
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SavedNetworkPopup(connectInformation, responseObject));
                            ButtonClicked = false; //Unclicks the button
                        }
                        else
                        {
                            try
                            {
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }
                            popupPage = new PopupPage(true);
                            popupPage.setLabelText("No Saved Networks", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage);
                            ButtonClicked = false; //Unclicks the button
                        }
                        // This follows the direct reset above and only sets ButtonClicked to false
                        // again after one second.
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Adds the tap gesture recognizer to the image
            ServicesWiFiTriangle.GestureRecognizers.Add(NavigateSavedWiFI_tap);

            //Creates the label for the services section of the content page
            Label ServicesLabel = new Label
            {
                Text = "Services",
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                FontSize = textSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the WiFi only report label
            Label GPSWifiLabel = new Label
            {
                Text = "Report data on Wifi only",
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the checkbox for the WiFi only reporting feature
            SfCheckBox checkbox = new SfCheckBox() { IsVisible = true };
            checkbox.CheckedColor = Utility.DalvotraColors.DalvotraBlue();
            checkbox.Margin = new Thickness(0, 5, 15, 0);
            checkbox.VerticalOptions = LayoutOptions.Center;
            checkbox.HorizontalOptions = LayoutOptions.End;
            checkbox.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            //Creates the label for the GPS section of the content page
            Label GPSLabel = new Label
            {
                Text = "GPS",
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                FontSize = textSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the GPS rate value label
            Label GPSRateValueLabel = new Label
            {
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            // tracking and gpsrate are compared as strings. A rate outside the listed seconds
            // leaves the label empty. With no GPS data the label stays blank.
            if (connectInformation.gps != null)
            {
                if (connectInformation.gps.tracking.Equals("true"))
                {
                    if (connectInformation.gps.gpsrate.Equals("30"))
                    {
                        GPSRateValueLabel.Text = "Report every 30 seconds";
                    }
                    else if (connectInformation.gps.gpsrate.Equals("60"))
                    {
                        GPSRateValueLabel.Text = "Report every minute";
                    }
                    else if (connectInformation.gps.gpsrate.Equals("300"))
                    {
                        GPSRateValueLabel.Text = "Report every 5 minutes";
                    }
                    else if (connectInformation.gps.gpsrate.Equals("600"))
                    {
                        GPSRateValueLabel.Text = "Report every 10 minutes";
                    }
                    else if (connectInformation.gps.gpsrate.Equals("3600"))
                    {
                        GPSRateValueLabel.Text = "Report every hour";
                    }
                    else if (connectInformation.gps.gpsrate.Equals("86400"))
                    {
                        GPSRateValueLabel.Text = "Report every day";
                    }
                }
                else
                {
                    GPSRateValueLabel.Text = "GPS Reporting: Off";
                }
            }

            //Creates the triangle image for the GPS section that is a clickable text to send the user to a page that provides more information
            Image GPSTriangle = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            //Tap gesture recognizer for the triangle image
            var NavigateGPSRate_tap = new TapGestureRecognizer();
            NavigateGPSRate_tap.Tapped += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new GPSRatePopup());
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Adds the tap gesture recognizer to the image
            GPSTriangle.GestureRecognizers.Add(NavigateGPSRate_tap);

            //Creates the label for the APN section of the content page
            Label CellModemLabel = new Label
            {
                Text = "APN",
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                FontSize = textSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the APN value label
            Label APNValueLabel = new Label
            {
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            // With no modem data the APN label stays empty.
            if (connectInformation.auth != null && connectInformation.auth.modem != null)
            {
                APNValueLabel.Text = connectInformation.auth.modem.apn;
            }

            //Creates the triangle image for the APN section that is a clickable text to send the user to a page that provides more information
            Image APNTriangle = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // A hidden image cannot be tapped, so a locked provider cannot open the APN popup.
            if (locked_provider)
            {
                APNTriangle.IsVisible = false;
            }

            //Tap gesture recognizer for the triangle image
            var NavigateAPN_tap = new TapGestureRecognizer();
            NavigateAPN_tap.Tapped += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new APNPopup());
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Adds the tap gesture recognizer to the image
            APNTriangle.GestureRecognizers.Add(NavigateAPN_tap);

            //Creates the label for the factory reset section of the content page
            Label FactoryReset = new Label
            {
                Text = "Factory Reset",
                FontSize = textSize,
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the label with the factory reset's brief description
            Label FactoryResetLabel = new Label
            {
                Text = "Factory Reset all Settings",
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            //Creates the factory reset button that triggers a popup page to ask the user to confirm a factory reset
            Button FactoryResetButton = new Button
            {
                Text = "Reset",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            //Creates a method to call and open a popup page when the button is clicked
            FactoryResetButton.Clicked += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new FactoryReset(connectInformation));
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Creates the label for the reboot section of the content page
            Label RebootLabel = new Label
            {
                Text = "Reboot",
                FontSize = textSize,
                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            Label RebootLabel1 = new Label
            {
                FontSize = textSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            // The reboot caption depends on the ModelValue stored in secure storage. A missing key
            // gives the "ConnecT" caption.
            if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue", null).Equals("WF2-TH2"))
            {
                RebootLabel1.Text = "Reboot Roadlink";
            }
            else
            {
                RebootLabel1.Text = "Reboot ConnecT";
            }

            //Creates the reboot button that triggers a popup page to ask the user to confirm a reboot
            Button RebootButton = new Button
            {
                Text = "Reboot",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            //Creates a method to call and open a popup page when the button is clicked
            RebootButton.Clicked += async (s, e) =>
            {
                try
                {
                    if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                    {
                        ButtonClicked = true; //Sets the button to clicked
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new RebootPopup(connectInformation));
                    }
                }
                catch (Exception exception)
                {
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(exception.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                }
            };

            //Creates the done button
            Button DoneButton = new Button
            {
                Text = "Done",
                BackgroundColor = Color.FromHex("#008bce"),
                CornerRadius = 10,
                TextColor = Color.White,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            //Defines the columns of the layout grid for the Settings content page
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            //Checks if the modem is a type of modem to determine if it has a cell connection and GPS capability
            if ((connectInformation.variant != "TH2") && (connectInformation.gps != null) && (connectInformation.auth != null) && (connectInformation.auth.modem != null) && API >= 1.2)
            {
                //Creates a layout grid for the Settings content page that contains GPS, services and APN components
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

                //Adds the title and image to the content layout grid
                layout.Children.Add(titleTop, 0, 1);
                layout.Children.Add(advancedsettings, 0, 2);

                //Adds the grid line to the content layout grid
                layout.Children.Add(grid10, 1, 4);

                //Sets the title and image to be centered in the content layout grid
                Grid.SetColumnSpan(titleTop, 6);
                Grid.SetColumnSpan(advancedsettings, 6);
                Grid.SetColumnSpan(grid10, 4);

                //Adds the IP address label, IP address value label, and image into the layout grid
                layout.Children.Add(IPAddressLabel, 1, 7);
                layout.Children.Add(IPValueLabel, 2, 8);
                layout.Children.Add(IPAddressTriangle, 4, 7);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(IPAddressLabel, 3);
                Grid.SetColumnSpan(IPValueLabel, 3);

                //Adds the saved WiFi networks labels and image into the layout grid
                layout.Children.Add(ServicesWiFiLabel, 1, 10);
                layout.Children.Add(ServicesWiFiTriangle, 4, 10);
                layout.Children.Add(ServicesWiFilabel1, 2, 11);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(ServicesWiFiLabel, 3);
                Grid.SetColumnSpan(ServicesWiFilabel1, 3);

                //Adds the GPS label, GPS rate value label, and image into the layout grid
                layout.Children.Add(GPSLabel, 1, 13);
                layout.Children.Add(GPSTriangle, 4, 13);
                layout.Children.Add(GPSRateValueLabel, 2, 14);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(GPSLabel, 3);
                Grid.SetColumnSpan(GPSRateValueLabel, 3);

                //Sends the WiFi only reporting setting to the device when the checkbox changes
                EventHandler<StateChangedEventArgs> WifiOnly_StateChanged = async (s, e) =>
                {
                    try
                    {
                        if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                        {
                            ButtonClicked = true; //Sets the button to clicked
                            PopupPage popupPage = new PopupPage(false);
                            popupPage.setLabelText("Updating settings...", true);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage);
                            CommandObject commandobject;
                            bool data = false;
                            int num = new Random().Next(0, 999);
                            String resourceid = num.ToString();
                            String password = Application.Current.Properties["password"] as String;
                            String IP = Application.Current.Properties["ConnectIP"] as String;
                            commandobject = new CommandObject { CommandDestination = "ConnecT", DestinationIP = IP, resourceid = resourceid, admin_Password = password, SetGpsRate = "yes" };
                            // data holds the opposite of the requested state, so a failed update
                            // can put the checkbox back where it was.
                            if (e.IsChecked == true)
                            {
                                commandobject.WifiOnly = "yes";
                                data = false;
                            }
                            else
                            {
                                commandobject.WifiOnly = "no";
                                data = true;
                            }
                            var responseObject = await Task.Run(() =>
                            {
                                try
                                {
                                    return DependencyService.Get<ISendCommand>().SendCommand(commandobject);
                                }
                                catch (Exception)
                                {
                                    return new ResponseObject { task = "failed" };
                                }
                            });
                            if (responseObject.task.Equals("success"))
                            {
                                try
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                catch { }
                                popupPage = new PopupPage(true);
                                popupPage.setLabelText("The settings have been updated!", false);
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage);
                            }
                            else
                            {
                                try
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                catch { }
                                popupPage = new PopupPage(true);
                                popupPage.setLabelText("There was an issue updating the settings. Please try again later.", false);
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage);
                                // Resetting IsChecked fires StateChanged again. ButtonClicked is
                                // still true here, so that second call sends no command.
                                checkbox.IsChecked = data;
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                        }
                    }
                    catch (Exception exception)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(exception.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popupPage);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                    }
                };

                // IsChecked is set before the handler is attached, so loading the current value
                // does not send a command to the device.
                if (connectInformation.gps.wifi_only.Equals("true"))
                {
                    checkbox.IsChecked = true;
                    checkbox.StateChanged += WifiOnly_StateChanged;
                }
                else
                {
                    checkbox.IsChecked = false;
                    checkbox.StateChanged += WifiOnly_StateChanged;
                }

                //Adds the services label, checkbox, and WiFi only label into the layout grid
                layout.Children.Add(ServicesLabel, 1, 16);
                layout.Children.Add(checkbox, 4, 16);
                layout.Children.Add(GPSWifiLabel, 2, 17);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(ServicesLabel, 3);
                Grid.SetColumnSpan(GPSWifiLabel, 3);

                //Adds the APN and APN value labels into the content layout grid
                layout.Children.Add(CellModemLabel, 1, 19);
                layout.Children.Add(APNValueLabel, 2, 20);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(CellModemLabel, 3);
                Grid.SetColumnSpan(APNValueLabel, 3);

                //Adds the factory reset label and brief description into the content layout grid
                layout.Children.Add(FactoryReset, 1, 22);
                layout.Children.Add(FactoryResetButton, 4, 22);

                layout.Children.Add(FactoryResetLabel, 2, 23);
                Grid.SetColumnSpan(FactoryReset, 3);
                Grid.SetColumnSpan(FactoryResetLabel, 3);

                //Adds the reboot label and brief description into the content layout grid
                layout.Children.Add(RebootLabel, 1, 25);
                layout.Children.Add(RebootButton, 4, 25);

                layout.Children.Add(RebootLabel1, 2, 26);
                Grid.SetColumnSpan(RebootLabel, 3);
                Grid.SetColumnSpan(RebootLabel1, 3);
            }
            else if (connectInformation.variant != "TH2" && (connectInformation.gps != null) && (connectInformation.auth != null) && (connectInformation.auth.modem != null)) //Checks if the modem is a type of modem to determine if it has a cell connection and GPS capability
            {
                //Creates a layout grid for the Settings content page that contains GPS and APN components
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

                //Adds the title and image to the content layout grid
                layout.Children.Add(titleTop, 0, 1);
                layout.Children.Add(advancedsettings, 0, 2);

                //Adds the grid line to the content layout grid
                layout.Children.Add(grid10, 1, 4);

                //Sets the title and image to be centered in the content layout grid
                Grid.SetColumnSpan(titleTop, 6);
                Grid.SetColumnSpan(advancedsettings, 6);
                Grid.SetColumnSpan(grid10, 4);

                //Adds the IP address label, IP address value label, and image into the layout grid
                layout.Children.Add(IPAddressLabel, 1, 7);
                layout.Children.Add(IPValueLabel, 2, 8);
                layout.Children.Add(IPAddressTriangle, 4, 7);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(IPAddressLabel, 3);
                Grid.SetColumnSpan(IPValueLabel, 3);

                //Adds the saved WiFi networks labels and image into the layout grid
                layout.Children.Add(ServicesWiFiLabel, 1, 10);
                layout.Children.Add(ServicesWiFiTriangle, 4, 10);
                layout.Children.Add(ServicesWiFilabel1, 2, 11);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(ServicesWiFiLabel, 3);
                Grid.SetColumnSpan(ServicesWiFilabel1, 3);

                //Adds the GPS label, GPS rate value label, and image into the layout grid
                layout.Children.Add(GPSLabel, 1, 13);
                layout.Children.Add(GPSTriangle, 4, 13);
                layout.Children.Add(GPSRateValueLabel, 2, 14);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(GPSLabel, 3);
                Grid.SetColumnSpan(GPSRateValueLabel, 3);

                //Adds the APN and APN value labels into the content layout grid
                layout.Children.Add(CellModemLabel, 1, 16);
                layout.Children.Add(APNValueLabel, 2, 17);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(CellModemLabel, 3);
                Grid.SetColumnSpan(APNValueLabel, 3);

                //Adds the factory reset label and brief description into the content layout grid
                layout.Children.Add(FactoryReset, 1, 19);
                layout.Children.Add(FactoryResetButton, 4, 19);

                layout.Children.Add(FactoryResetLabel, 2, 20);
                Grid.SetColumnSpan(FactoryReset, 3);
                Grid.SetColumnSpan(FactoryResetLabel, 3);

                //Adds the reboot label and brief description into the content layout grid
                layout.Children.Add(RebootLabel, 1, 22);
                layout.Children.Add(RebootButton, 4, 22);

                layout.Children.Add(RebootLabel1, 2, 23);
                Grid.SetColumnSpan(RebootLabel, 3);
                Grid.SetColumnSpan(RebootLabel1, 3);
            }
            else if (connectInformation.auth != null && connectInformation.auth.modem != null && connectInformation.variant != "TH2") //Checks if the modem is a type of cell modem
            {
                //Creates a layout grid for the Settings content page that contains the APN components
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });

                //Adds the title and image to the content layout grid
                layout.Children.Add(titleTop, 0, 1);
                layout.Children.Add(advancedsettings, 0, 2);

                //Adds the grid line to the content layout grid
                layout.Children.Add(grid10, 1, 4);

                //Sets the title and image to be centered in the content layout grid
                Grid.SetColumnSpan(titleTop, 6);
                Grid.SetColumnSpan(advancedsettings, 6);
                Grid.SetColumnSpan(grid10, 4);

                //Adds the IP address label, IP address value label, and image into the layout grid
                layout.Children.Add(IPAddressLabel, 1, 7);
                layout.Children.Add(IPValueLabel, 2, 8);
                layout.Children.Add(IPAddressTriangle, 4, 7);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(IPAddressLabel, 3);
                Grid.SetColumnSpan(IPValueLabel, 3);

                //Adds the saved WiFi networks labels and image into the layout grid
                layout.Children.Add(ServicesWiFiLabel, 1, 10);
                layout.Children.Add(ServicesWiFiTriangle, 4, 10);
                layout.Children.Add(ServicesWiFilabel1, 2, 11);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(ServicesWiFiLabel, 3);
                Grid.SetColumnSpan(ServicesWiFilabel1, 3);

                //Adds the APN and APN value labels into the content layout grid
                layout.Children.Add(CellModemLabel, 1, 13);
                layout.Children.Add(APNValueLabel, 2, 14);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(CellModemLabel, 3);
                Grid.SetColumnSpan(APNValueLabel, 3);

                //Adds the factory reset label and brief description into the content layout grid
                layout.Children.Add(FactoryReset, 1, 16);
                layout.Children.Add(FactoryResetButton, 4, 16);

                layout.Children.Add(FactoryResetLabel, 2, 17);
                Grid.SetColumnSpan(FactoryReset, 3);
                Grid.SetColumnSpan(FactoryResetLabel, 3);

                //Adds the reboot label and brief description into the content layout grid
                layout.Children.Add(RebootLabel, 1, 19);
                layout.Children.Add(RebootButton, 4, 19);

                layout.Children.Add(RebootLabel1, 2, 20);
                Grid.SetColumnSpan(RebootLabel, 3);
                Grid.SetColumnSpan(RebootLabel1, 3);
            }
            else //If it is not a cell modem
            {
                //Creates a layout grid for the Settings content page that doesn't contain GPS and APN components
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });

                //Adds the title and image to the content layout grid
                layout.Children.Add(titleTop, 0, 1);
                layout.Children.Add(advancedsettings, 0, 2);

                //Adds the grid line to the content layout grid
                layout.Children.Add(grid10, 1, 4);

                //Sets the title and image to be centered in the content layout grid
                Grid.SetColumnSpan(titleTop, 6);
                Grid.SetColumnSpan(advancedsettings, 6);
                Grid.SetColumnSpan(grid10, 4);

                //Adds the IP address label, IP address value label, and image into the layout grid
                layout.Children.Add(IPAddressLabel, 1, 7);
                layout.Children.Add(IPValueLabel, 2, 8);
                layout.Children.Add(IPAddressTriangle, 4, 7);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(IPAddressLabel, 3);
                Grid.SetColumnSpan(IPValueLabel, 3);

                //Adds the saved WiFi networks labels and image into the layout grid
                layout.Children.Add(ServicesWiFiLabel, 1, 10);
                layout.Children.Add(ServicesWiFiTriangle, 4, 10);
                layout.Children.Add(ServicesWiFilabel1, 2, 11);

                //Sets the column span, so the text does not wrap
                Grid.SetColumnSpan(ServicesWiFiLabel, 3);
                Grid.SetColumnSpan(ServicesWiFilabel1, 3);

                //Adds the factory reset label and brief description into the content layout grid
                layout.Children.Add(FactoryReset, 1, 13);
                layout.Children.Add(FactoryResetButton, 4, 13);

                layout.Children.Add(FactoryResetLabel, 2, 14);
                Grid.SetColumnSpan(FactoryReset, 3);
                Grid.SetColumnSpan(FactoryResetLabel, 3);

                //Adds the reboot label and brief description into the content layout grid
                layout.Children.Add(RebootLabel, 1, 16);
                layout.Children.Add(RebootButton, 4, 16);

                layout.Children.Add(RebootLabel1, 2, 17);
                Grid.SetColumnSpan(RebootLabel, 3);
                Grid.SetColumnSpan(RebootLabel1, 3);
            }

            // Popups publish new GPS and APN text through these messages. The labels are updated
            // on the main thread because the sender's thread is not known.
            MessagingCenter.Subscribe<UpdateGPSReportingMessage>(this, "UpdateGPSReportingMessage", message => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    GPSRateValueLabel.Text = message.message;
                });
            });

            MessagingCenter.Subscribe<UpdateAPNMessage>(this, "UpdateAPNMessage", message => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    APNValueLabel.Text = message.message;
                });
            });

            // Runs every 3 seconds while this page is shown; OnAppearing starts it and
            // OnDisappearing stops it. The IP label is re-read only after the IP popup was opened
            // and no popup is showing, so a changed address appears once the popup closes.
            refreshLabels = () =>
            {
                if (getinfo == true && PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    IPValueLabel.Text = Application.Current.Properties["ConnectIP"] as String;
                }
                return true;
            };
        }

        /// <summary>
        /// Checks the connection with growing timeouts of 3, 6 and 9. A success on a retry is
        /// reported to the server with the retry count. It returns false when all three fail or
        /// when anything throws.
        /// </summary>
        private async Task<Boolean> DoIHaveInternet()
        {
            try
            {
                String check = DependencyService.Get<IDownloadFile>().CheckForInternet(3.0);
                if (check.Equals("success"))
                {
                    return true;
                }
                else
                {
                    check = DependencyService.Get<IDownloadFile>().CheckForInternet(6.0);
                    if (check.Equals("success"))
                    {
                        ErrorData errordata = new ErrorData();
                        errordata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "First internet retry: " + 6;
                        await Task.Run(() =>
                        {
                            DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errordata), "app.service.example");
                        });
                        return true;
                    }
                    else
                    {
                        check = DependencyService.Get<IDownloadFile>().CheckForInternet(9.0);
                        if (check.Equals("success"))
                        {
                            ErrorData errordata = new ErrorData();
                            errordata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Second internet retry: " + 9;
                            await Task.Run(() =>
                            {
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errordata), "app.service.example");
                            });
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exception.ToString());
                    ErrorData errordata = new ErrorData();
                    errordata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + exception.ToString();
                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errordata), "app.service.example");
                    });
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                return false;
            }
        }

        //Used to prevent button spams that return an error
        private Boolean ClickButtonAgain()
        {
            ButtonClicked = false;
            // Returning false makes each StartTimer that uses this a one-shot reset.
            return false;
        }

        //Called when the ip address triangle is clicked to change the IP Address
        private void IPAddress_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
                {
                    ButtonClicked = true; //Sets the button to clicked
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ChangeIPAddressPopup(connectInfoProp));

                    getinfo = true;
                }
            }
            catch (Exception exception)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exception.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupPage);
                }
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
            }
        }

        //Called when the back button on the status bar is clicked
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
            {
                ButtonClicked = true; //Sets the button to clicked
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second

                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            }
        }

        private Func<bool> refreshLabels;
        private int refreshGeneration;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (refreshLabels != null)
            {
                int generation = ++refreshGeneration;
                Device.StartTimer(TimeSpan.FromSeconds(3), () => generation == refreshGeneration && refreshLabels());
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            refreshGeneration++;
        }

        //Called when the hardware back button is selected
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked) //Only allows the selection of the button if another one has NOT been selected
            {
                ButtonClicked = true; //Sets the button to clicked
                NavigateToLaunchScreen();
            }
            // Returning true stops the platform's default back navigation. The page is replaced by
            // NavigateToLaunchScreen instead.
            return true;
        }

        //Called after the back button is selected; checks the device and navigates to the matching page
        private async void NavigateToLaunchScreen()
        {
            try
            {
                PopupPage popupPage = new PopupPage(true);
                popupPage.setLabelText("Loading...", true);
                await PopupNavigation.Instance.PushAsync(popupPage);

                String ip = connectInfoProp.IP;
                String hostIP = null;
                ConnectInformation connectInformation = new ConnectInformation();
                String password = Application.Current.Properties["password"] as String;
                // If no probe matches, the device page (1) is used.
                int pageToLoad = 1; //1: device page, 2: settings page, 3: login page

                try
                {
                    hostIP = Application.Current.Properties["ConnectIP"] as String;
                    // A device counts as a match only when the first probe does not return
                    // "Invalid" and the second probe does. Only then is its information fetched
                    // with the stored password.
                    if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
                    {
                        if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
                        {
                            connectInformation = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                            // A rejected password leads to the login page (3). Otherwise the
                            // settings page (2) is shown. Both carry the probed address and the
                            // stored password.
                            if (connectInformation.ValidPassword.Equals("Invalid"))
                            {
                                pageToLoad = 3;
                                ip = hostIP;
                                connectInformation.admin_Password = password;
                                connectInformation.IP = hostIP;
                            }
                            else
                            {
                                pageToLoad = 2;
                                ip = hostIP;
                                connectInformation.admin_Password = password;
                                connectInformation.IP = hostIP;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //Searches the common device addresses on the phone's subnet
                    String localIP = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());
                    if (localIP != "Invalid")
                    {
                        String[] parts = localIP.Split('.');
                        int index = 0;
                        bool found = false;
                        // Last octets to try, in order.
                        List<String> lastOctets = new List<String> { "1", "99", "100" };
                        while (!found)
                        {
                            hostIP = parts[0] + "." + parts[1] + "." + parts[2] + "." + lastOctets[index];
                            if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
                            {
                                if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
                                {
                                    connectInformation = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                                    if (connectInformation.ValidPassword.Equals("Invalid"))
                                    {
                                        pageToLoad = 3;
                                        ip = hostIP;
                                        connectInformation.admin_Password = password;
                                        connectInformation.IP = hostIP;
                                        found = true;
                                    }
                                    else
                                    {
                                        pageToLoad = 2;
                                        ip = hostIP;
                                        connectInformation.admin_Password = password;
                                        connectInformation.IP = hostIP;
                                        found = true;
                                    }
                                }
                            }
                            if (!found)
                            {
                                index++;
                                if (index >= lastOctets.Count)
                                {
                                    found = true;
                                }
                            }
                        }
                    }
                }

                // pageToLoad stays 1 when no probe matched. It leads to the device grid if any
                // product is stored locally, or to the add-device page if none is.
                if (pageToLoad == 1)
                {
                    if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
                    {
                        // Inserting the next page below this one and then popping replaces this
                        // page, so the navigation stack does not grow.
                        Navigation.InsertPageBefore(new GridPage(connectInformation, ip, true), this);
                    }
                    else
                    {
                        Navigation.InsertPageBefore(new AddDevicePage(true, connectInformation), this);
                    }
                    await Navigation.PopAsync();
                    // The side menu is rebuilt with the freshly fetched information and address.
                    App.MasterDetailPage.Master = new Menu(connectInformation, ip);
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
                else if (pageToLoad == 2)
                {
                    Navigation.InsertPageBefore(new SettingsPopup(connectInformation), this);
                    await Navigation.PopAsync();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
                else if (pageToLoad == 3)
                {
                    Navigation.InsertPageBefore(new Login(true, ip, true, true, connectInformation), this);
                    await Navigation.PopAsync();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                }
            }
            catch (Exception exception)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain); //Resets the button to not being clicked after a second
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(exception.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
            }
        }
    }
}
