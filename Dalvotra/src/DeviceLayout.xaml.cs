using System;
using System.Collections.Generic;
using Dalvotra.Models;
using Dalvotra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Rollbar;
using Rg.Plugins.Popup.Services;

using Newtonsoft.Json;
using Dalvotra.Models.Bluetooth.Interfaces;
using System.Threading.Tasks;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceLayout : ContentView
    {
        /// <summary>
        /// Outer row of the card, split into three star-sized columns: product image, information
        /// grid, and either the signal icon or the delete button.
        /// </summary>
        Grid mainLayout { get; set; }
        /// <summary>
        /// Two-column, four-row grid holding the name, paired state, internet state and link-type
        /// rows, each text with an icon beside it.
        /// </summary>
        Grid informationLayout { get; set; }
        /// <summary>
        /// White StackLayout that wraps mainLayout, becomes the view's Content and carries the tap
        /// recognizer, so the tap handler is attached to the card as a whole.
        /// </summary>
        StackLayout layout { get; set; }

        /// <summary>
        /// Prefix for embedded resource names; every local icon is loaded as this prefix plus a
        /// file name, e.g. "Delete.png" becomes "Dalvotra.images.Delete.png".
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Set by the first connect callback after a search so later calls for that search do
        /// nothing; cleared before each new SearchAndConnectTo.
        /// </summary>
        public bool BLECallbackCalled { get; set; }

        /// <summary>
        /// Builds the whole card from the arguments in one pass; nothing is refreshed afterwards,
        /// so a changed connection state needs a new DeviceLayout. The tap and delete handlers and
        /// the two local connect callbacks capture these parameters, so the values given here
        /// decide what each later tap does. serialNumber doubles as the MAC address for Bluetooth
        /// and Trav cards, and modelImageFilePath both names the image and selects which pages a
        /// tap may open.
        /// </summary>
        public DeviceLayout(string modelImageFilePath, string serialNumber, string password, bool isConnected, bool isBluetooth, bool isPaired, ConnectInformation connectInformation, string nickname, DalvotraProduct dalvotraProduct, bool isTrav = false)
        {
			// Loads the XAML half of the partial class; any content it sets is replaced when
			// Content is assigned at the end of this constructor.
			InitializeComponent();

            imagePath = "Dalvotra.images.";
			mainLayout = new Grid();
            // Starts false so the first callback after a tap-started search is acted on.
            BLECallbackCalled = false;

            informationLayout = new Grid();
			layout = new StackLayout
			{
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The tap handler later reassigns the connectInformation parameter before a network
            // scan, so this copy keeps the value the card was built with for the not-found and
            // legacy-login branches.
            ConnectInformation currentInformation = connectInformation;

			// Star widths 0.3, 0.4 and 0.3 share the row in a 30/40/30 ratio whatever the card's
			// width.
			mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
			mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
			mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

            // Font size follows the screen width divided by pixel density: for a 1080-pixel-wide
            // screen at density 3, 360 * 0.125 / 3 * 0.8 gives 12.
            var fontSize = (App.ScreenWidth / App.PixelDensity) * 0.125 / 3 * 0.8;

			// Text column gets 85% of the width and the icon column 15%; the four 0.25-star rows
			// are equal in height.
			informationLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.85, GridUnitType.Star) });
			informationLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
			informationLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
			informationLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
			informationLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
			informationLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });
            informationLayout.RowSpacing = 5;

            var image = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Image source precedence is Bluetooth, then Trav, then the embedded image named after
            // the model, so a card with both flags set shows the Bluetooth image, which is fetched
            // from a fixed web address with modelImageFilePath appended.
            if (isBluetooth == true)
            {
                image.Source = ImageSource.FromUri(new Uri("https://images.example/images/" + modelImageFilePath));
            }
            else if (isTrav == true)
            {
                image.Source = ImageSource.FromResource(imagePath + "Travler.png");
            }
            else
            {
                // For example a modelImageFilePath of "Gateway" resolves to the embedded resource
                // "Dalvotra.images.Gateway.png".
                image.Source = ImageSource.FromResource(imagePath + modelImageFilePath + ".png");
            }

			// The name label is later placed across both columns of row 0, so it can use the icon
			// column's width too.
			Label serialLabel = new Label
			{
				Text = serialNumber,
				FontSize = fontSize,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#565656"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center
            };

            // Only null is checked, so any non-null nickname, even an empty one, replaces the
            // serial number as the shown name.
            if (nickname != null)
            {
                serialLabel.Text = nickname;
            }

			// The paired row is always visible; only its icon changes, based on isConnected alone.
			Label pairedLabel = new Label
			{
				Text = "Device Paired",
				FontSize = fontSize,
				TextColor = Color.FromHex("#565656"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
            };

			Image pairedImage = new Image
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center
            };

			// The internet row and the link-type row start hidden; only a connected network card
			// whose policy matches below makes them visible.
			Label internetLabel = new Label
			{
				Text = "Internet",
				FontSize = fontSize,
				TextColor = Color.FromHex("#565656"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false
            };

			Image internetImage = new Image
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false
            };

			Label internetStatus = new Label
			{
				TextColor = Color.FromHex("#565656"),
				FontSize = fontSize,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false

            };

			Image internetStatusImage = new Image
			{
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false
            };

            // Built for every card but only placed in the layout when the card is not connected;
            // the 25-unit margin on every side keeps the icon inset from its cell.
            ImageButton unpairButton = new ImageButton()
            {
                Source = ImageSource.FromResource(imagePath + "Delete.png"),
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(25)
            };

            // Built for every card but only placed when connected, and only made visible in the
            // network branch with a non-null policy, so connected Bluetooth and Trav cards leave
            // the right cell empty.
            Image internetSignalImg = new Image()
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            if (isConnected == true)
            {
				// A green check for paired comes from isConnected alone; the internet details
				// below come from connectInformation.
				pairedImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");

				// Internet details are read only for network devices; Bluetooth and Trav cards
				// show just the name and paired rows.
				if (isBluetooth == false && isTrav == false)
				{
                    // The policy picks the link name: wwan_only shows "4G", wan_only "WiFi" and
                    // ewan_only "Ethernet". A status starting with "Connected to" or "Connecting
                    // to" counts as up and gets green checks in both rows, any other non-null
                    // status gets red X's, and a null status leaves both rows hidden.
                    if (connectInformation.policy != null && connectInformation.policy.Equals("wwan_only"))
                    {
                        if (connectInformation.internet_status != null)
                        {
                            if (connectInformation.internet_status.StartsWith("Connected to") || connectInformation.internet_status.StartsWith("Connecting to"))
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                                internetStatus.Text = "4G";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                            }
                            else
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                                internetStatus.Text = "4G";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                            }

                            internetLabel.IsVisible = true;
                            internetStatusImage.IsVisible = true;
                            internetImage.IsVisible = true;
                            internetStatus.IsVisible = true;
                        }
                    }
                    else if (connectInformation.policy != null && connectInformation.policy.Equals("wan_only"))
                    {
                        if (connectInformation.internet_status != null)
                        {
                            if (connectInformation.internet_status.StartsWith("Connected to") || connectInformation.internet_status.StartsWith("Connecting to"))
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                                internetStatus.Text = "WiFi";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                            }
                            else
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                                internetStatus.Text = "WiFi";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                            }

                            internetLabel.IsVisible = true;
                            internetStatusImage.IsVisible = true;
                            internetImage.IsVisible = true;
                            internetStatus.IsVisible = true;
                        }
                    }
                    else if (connectInformation.policy != null && connectInformation.policy.Equals("ewan_only"))
                    {
                        if (connectInformation.internet_status != null)
                        {
                            if (connectInformation.internet_status.StartsWith("Connected to") || connectInformation.internet_status.StartsWith("Connecting to"))
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                                internetStatus.Text = "Ethernet";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "GreenCheck.png");
                            }
                            else
                            {
                                internetImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                                internetStatus.Text = "Ethernet";
                                internetStatusImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
                            }

                            internetLabel.IsVisible = true;
                            internetStatusImage.IsVisible = true;
                            internetImage.IsVisible = true;
                            internetStatus.IsVisible = true;
                        }
                    }
                    else if (connectInformation.policy != null)
                    {
                        internetImage.Source = ImageSource.FromResource(imagePath + "RedX.png");

                        internetLabel.IsVisible = true;
                        internetImage.IsVisible = true;
                    }



					// Second pass over the same policy chooses the right-hand signal icon. Unlike
					// the rows above, the cellular case here needs "Connected to"; a status of
					// "Connecting to" gets the crossed-out icon.
					if (connectInformation.policy != null)
					{
						if (connectInformation.policy == "wwan_only")
						{
							if (connectInformation.internet_status != null && connectInformation.internet_status.StartsWith("Connected to"))
							{
								if (connectInformation.modem_signal != null)
								{
									// Strength is read from the first two characters, so "85%"
									// gives "85", then 85, then 4gSig3. "100%" would give "10",
									// which is why it is replaced by "100". A one-digit value like
									// "7%" gives "7%", which TryParse rejects, leaving 0 and the
									// one-bar icon.
									char[] intSignalChars = connectInformation.modem_signal.ToCharArray();
									string intSignalString = (intSignalChars[0].ToString()) + (intSignalChars[1].ToString());
									if (connectInformation.modem_signal.Equals("100%"))
									{
										intSignalString = "100";
									}
									int intSignalInt = 0;

                                    int.TryParse(intSignalString, out intSignalInt);

                                    // Bands: 90 and above shows 4 bars, 75 to 89 shows 3, 50 to 74
                                    // shows 2, and anything lower, including an unparsable value,
                                    // shows 1.
                                    if (intSignalInt >= 90)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig4.png");
                                    }
                                    else if (intSignalInt >= 75 && intSignalInt < 90)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig3.png");
                                    }
                                    else if (intSignalInt >= 50 && intSignalInt < 75)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig2.png");
                                    }
                                    else
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig1.png");
                                    }
								}
								else
								{
                                    // Connected but with no modem_signal reported, the crossed-out
                                    // cellular icon is shown instead of a bar count.
                                    internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
								}
							}
							else
							{
                                internetSignalImg.Source = ImageSource.FromResource(imagePath + "4gSig0x.png");
							}

                            internetSignalImg.IsVisible = true;

						}
						else if (connectInformation.policy == "wan_only")
						{
							// The WiFi case reads only wifi_signal and ignores internet_status; a
							// null value or the text "No signal until connected" gives the
							// crossed-out WiFi icon.
							if (connectInformation.wifi_signal != null)
							{
                                if (connectInformation.wifi_signal.Equals("No signal until connected"))
                                {
                                    internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
                                }
								else 
								{
									// Same two-character parsing and bands as the cellular case,
									// e.g. "62%" gives 62 and WifiSig2.
									char[] intSignalChars = connectInformation.wifi_signal.ToCharArray();
									string intSignalString = (intSignalChars[0].ToString()) + (intSignalChars[1].ToString());
									if (connectInformation.wifi_signal.Equals("100%"))
									{
										intSignalString = "100";
									}
									int intSignalInt = 0;

                                    int.TryParse(intSignalString, out intSignalInt);

                                    if (intSignalInt >= 90)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig4.png");
                                    }
                                    else if (intSignalInt >= 75 && intSignalInt < 90)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig3.png");
                                    }
                                    else if (intSignalInt >= 50 && intSignalInt < 75)
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig2.png");
                                    }
                                    else
                                    {
                                        internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig1.png");
                                    }
								}
							}
							else
							{
                                internetSignalImg.Source = ImageSource.FromResource(imagePath + "WifiSig0x.png");
							}

							internetSignalImg.IsVisible = true;

						}
						else if (connectInformation.policy.Equals("ewan_only"))
						{
							// Ethernet reports no strength, so the icon only tells linked
							// ("Connected to") from not linked.
							if (connectInformation.internet_status != null && connectInformation.internet_status.StartsWith("Connected to"))
							{
                                internetSignalImg.Source = ImageSource.FromResource(imagePath + "APSig.png");
							}
							else
							{
                                internetSignalImg.Source = ImageSource.FromResource(imagePath + "APSigx.png");
							}
							internetSignalImg.IsVisible = true;

						}
						else 
						{
                            // Any other non-null policy gets the no-internet icon.
                            internetSignalImg.Source = ImageSource.FromResource(imagePath + "NoInternet.png");
							internetSignalImg.IsVisible = true;
						}
					}
				}
            }
            else
            {
                // Not connected: paired shows a red X, the internet rows stay hidden and the
                // delete button takes the right-hand cell.
                pairedImage.Source = ImageSource.FromResource(imagePath + "RedX.png");
            }

            // The delete button removes this saved product and reloads the grid page; it does
            // nothing while GridPage.ButtonClicked is set by this or another handler.
            unpairButton.Clicked += async delegate
            {
                try
                {
                    if (GridPage.ButtonClicked == false)
                    {
                        // The flag is set before the first await, so a second click during the
                        // popup or navigation finds it set and is ignored.
                        GridPage.ButtonClicked = true;

                        //Remove device
                        PopupPage loadingPopup = new PopupPage(false);
                        loadingPopup.setLabelText("Forgetting device...", true);
                        // The loading popup is pushed before the delete, so it is on screen while
                        // the product is removed and the new grid page is built.
                        await PopupNavigation.Instance.PushAsync(loadingPopup, true);
                        // App.connection.Delete receives the DalvotraProduct given to the
                        // constructor for this card.
                        App.connection.Delete(dalvotraProduct);
                        // GridPage gets connectInformation as the captured parameter currently
                        // holds it, which a tap's network scan may already have replaced.
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(connectInformation, connectInformation.IP, true));
                        // Returning false makes the timer fire once; one second after navigation
                        // the shared flag is cleared and taps are accepted again.
                        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                        {
                            GridPage.ButtonClicked = false;
                            return false;
                        });//For the pages that have timers
                    }
                }
                catch (Exception exc)
                {
                    // Failures are logged to Rollbar; when App.displayErrorMSG is true the user
                    // also sees a generic error popup.
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                    if (App.displayErrorMSG == true)
                    {
                        //Warn user that there was a problem
                        Console.WriteLine(exc.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popuppage, true);
                        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                        {
                            GridPage.ButtonClicked = false;
                            return false;
                        });//For the pages that have timers
                    }
                }
            };

            // Add(view, left, right, top, bottom) spans the name across columns 0 and 1 of row 0;
            // the other children use Add(view, column, row).
            informationLayout.Children.Add(serialLabel, 0, 2, 0, 1);
            informationLayout.Children.Add(pairedLabel, 0, 1);
            informationLayout.Children.Add(pairedImage, 1, 1);
            informationLayout.Children.Add(internetLabel, 0, 2);
			informationLayout.Children.Add(internetImage, 1, 2);
			informationLayout.Children.Add(internetStatus, 0, 3);
            informationLayout.Children.Add(internetStatusImage, 1, 3);

            mainLayout.Children.Add(image, 0, 0);
            mainLayout.Children.Add(informationLayout, 1, 0);
            // Only one of the two right-hand views is placed: the signal icon for connected cards,
            // the delete button otherwise.
            if (isConnected == true)
            {
				mainLayout.Children.Add(internetSignalImg, 2, 0);
            }
            else
            {
                mainLayout.Children.Add(unpairButton, 2, 0);
            }

            layout.Children.Add(mainLayout);

            Content = layout;

            //Called on a TAP
            var tap = new TapGestureRecognizer();
            // Tap handler routing by card type, checked in this order: Bluetooth, Trav, connected
            // network device, unconnected network device.
            tap.Tapped += async (s, e) =>
            {
                try
                {
                    // Same shared flag as the delete button; every path inside this block ends
                    // with the one-second reset timer, either after the branches or in the outer
                    // catch.
                    if (GridPage.ButtonClicked == false)
                    {
                        GridPage.ButtonClicked = true;

                        if (isBluetooth == true)
                        {
                            // The card counts as already connected if any device from
                            // GetConnectedDevices has a MAC address equal to serialNumber,
                            // ignoring case. An exception from GetConnectedDevices is swallowed
                            // and leaves the list empty, which leads to a fresh search.
                            bool isValidDevice = false;
                            List<IDalvotraDevice> deviceManagerDevices = new List<IDalvotraDevice>();
                            try{deviceManagerDevices = App.deviceManager.GetConnectedDevices();}catch{}

                            if (deviceManagerDevices.Count > 0)
                            {
                                foreach (IDalvotraDevice device in deviceManagerDevices)
                                {
                                    if (device.MacAddress.Equals(serialNumber, StringComparison.OrdinalIgnoreCase)) { isValidDevice = true; }
                                }
                            }

                            if (isValidDevice == true)
                            {
                                // The model name "SLMProButton" opens the SLM Pro home page; every
                                // other Bluetooth model opens the SmartWave home page.
                                if (modelImageFilePath.Equals("SLMProButton"))
                                {
                                    Dalvotra.BluetoothViews.SPHomePage newPage = new Dalvotra.BluetoothViews.SPHomePage();
                                    await App.MasterDetailPage.Detail.Navigation.PushAsync(newPage);
                                }
                                else
                                {//SWHomePage
                                    Dalvotra.SmartWaveViews.SWHomePage newPage = new Dalvotra.SmartWaveViews.SWHomePage();
                                    await App.MasterDetailPage.Detail.Navigation.PushAsync(newPage);
                                }
                            }
                            else
                            {
                                try
                                {
                                    // The connecting popup is not closed here; a connect callback
                                    // pops it when the search ends.
                                    PopupPage popuppage = new PopupPage(false);
                                    popuppage.setLabelText("Connecting to device...", true);
                                    await PopupNavigation.Instance.PushAsync(popuppage, true);

                                    // Cleared before each search so that search's first callback
                                    // is acted on.
                                    BLECallbackCalled = false;

                                    // SearchAndConnectTo gets the card's serial as the target, a
                                    // delegate to ConnectedToDevice and the Smartwave product;
                                    // navigation continues in that callback, not here.
                                    App.deviceManager.SearchAndConnectTo(serialNumber, new Dalvotra.Models.Dalvotra.WDAL.ConnectedToTargetDevice(ConnectedToDevice), Dalvotra.Models.Dalvotra.WDAL.TargettedProduct.Smartwave);
                                }
                                catch(Exception exc)
                                {
                                    Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, exc);
                                    if (App.displayErrorMSG == true)
                                    {
                                        Console.WriteLine(exc.ToString());
                                        PopupPage popuppage = new PopupPage(true);
                                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                        await PopupNavigation.Instance.PushAsync(popuppage, true);
                                    }
                                }
                            }
                            
                        }
                        else if (isTrav == true)
                        {
                            // Same connected-device check as the Bluetooth branch, matching MAC
                            // addresses to serialNumber ignoring case.
                            bool isValidDevice = false;
                            List<IDalvotraDevice> deviceManagerDevices = new List<IDalvotraDevice>();
                            try{deviceManagerDevices = App.deviceManager.GetConnectedDevices();}catch{}

                            if (deviceManagerDevices.Count > 0)
                            {
                                foreach (IDalvotraDevice device in deviceManagerDevices)
                                {
                                    if (device.MacAddress.Equals(serialNumber, StringComparison.OrdinalIgnoreCase)) { isValidDevice = true; }
                                }
                            }

                            if (isValidDevice == true)
                            {
                                // An already connected Trav device opens TravHomePage with false,
                                // pushed on this view's own Navigation.
                                Dalvotra.Views.TravHomePage newPage = new Dalvotra.Views.TravHomePage(false);
                                await Navigation.PushAsync(newPage);
                            }
                            else
                            {
                                try
                                {
                                    PopupPage popuppage = new PopupPage(false);
                                    popuppage.setLabelText("Connecting to device...", true);
                                    await PopupNavigation.Instance.PushAsync(popuppage, true);

                                    BLECallbackCalled = false;

                                    // The static TravRegistration.fromDashboard flag is set before
                                    // the search, since ConnectedToTravDevice opens
                                    // TravRegistration when a device is found.
                                    Dalvotra.Views.TravRegistration.fromDashboard = true;
                                    // Same search as the Bluetooth branch but with the Travler
                                    // product and ConnectedToTravDevice as the callback.
                                    App.deviceManager.SearchAndConnectTo(serialNumber, new Dalvotra.Models.Dalvotra.WDAL.ConnectedToTargetDevice(ConnectedToTravDevice), Dalvotra.Models.Dalvotra.WDAL.TargettedProduct.Travler);
                                }
                                catch (Exception exc)
                                {
                                    Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, exc);
                                    if (App.displayErrorMSG == true)
                                    {
                                        Console.WriteLine(exc.ToString());
                                        PopupPage popuppage = new PopupPage(true);
                                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                        await PopupNavigation.Instance.PushAsync(popuppage, true);
                                    }
                                }
                            }
                        }
                        else if (isConnected == true)
                        {
                            // Only model names containing "Connec", "Gateway" or "Roadlink" react
                            // when connected; for any other model the tap only starts the reset
                            // timer.
                            if (modelImageFilePath.Contains("Connec") || modelImageFilePath.Contains("Gateway") || modelImageFilePath.Contains("Roadlink"))
                            {
                                string freezeIP = "Invalid";
                                try
                                {
                                    // The Properties indexer throws when "ConnectIP" was never
                                    // stored, which the catch turns into "Invalid"; "as string"
                                    // gives null if the stored value is not a string.
                                    freezeIP = Application.Current.Properties["ConnectIP"] as string;
                                }
                                catch
                                {
                                    freezeIP = "Invalid";
                                }
                                // Outdated devices open DalvotraConnect at the stored address
                                // instead of the launch screen.
                                if (connectInformation.outdated == true)
                                {
                                    await Navigation.PushAsync(new DalvotraConnect("http://" + freezeIP, freezeIP, connectInformation));
                                }
                                else
                                {
                                    // A current device opens ConnectLaunchScreen with the stored
                                    // address and the card's connection information.
                                    await Navigation.PushAsync(new ConnectLaunchScreen(connectInformation, freezeIP, false, false));
                                }
                            }
                        }//IsConnected T|F
                        else
                        {
                            // Unconnected network card: scan the phone's subnet for the product.
                            // newConnectInformation stays empty unless the legacy-login path fills
                            // it.
                            ConnectInformation newConnectInformation = new ConnectInformation();
                            // Starts at 1, so a scan that runs out of addresses, or never runs
                            // because the phone has no address, ends as not found.
                            int loginResult = 1; //1: not found, 2: legacy login, 3: found, 4: discovery failed
                            string freezeHost = "Invalid"; //Use this for the page

                            // Reassigning the captured parameter changes it for every lambda that
                            // reads it, including later runs of the delete handler and of this
                            // handler; currentInformation keeps the original.
                            connectInformation = new ConnectInformation();

                            PopupPage popuppage = new PopupPage(false);
                            popuppage.setLabelText("Logging in...", true);
                            await PopupNavigation.Instance.PushAsync(popuppage, true);

                            // The phone's address is fetched off the UI thread; "Invalid" skips
                            // the scan and leaves loginResult at 1.
                            string phoneIP = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());

                            if (phoneIP != "Invalid")
                            {
                                //Bootleg network discovery attack!
                                string[] ipArray = phoneIP.Split('.');

                                // currentRange indexes orderOfAddresses, which holds 11 candidate
                                // last octets.
                                int currentRange = 0;
                                List<string> orderOfAddresses = new List<string>();
                                orderOfAddresses.Add("1");
                                orderOfAddresses.Add("99");
                                orderOfAddresses.Add("100");
                                orderOfAddresses.Add("2");
                                orderOfAddresses.Add("3");
                                orderOfAddresses.Add("4");
                                orderOfAddresses.Add("5");
                                orderOfAddresses.Add("6");
                                orderOfAddresses.Add("7");
                                orderOfAddresses.Add("8");
                                orderOfAddresses.Add("9");

                                Boolean foundAdd = false;

                                // The loop ends when a host is accepted, when a probe or lookup
                                // throws, or when all 11 candidates have been tried.
                                while (foundAdd == false)
                                {
                                    string hostIP = ipArray[0] + "." + ipArray[1] + "." + ipArray[2] + "." + orderOfAddresses[currentRange];

                                    try
                                    {
                                        // Any answer other than "Invalid" for this icon is taken
                                        // as a Dalvotra host. The second probe then sorts it into
                                        // one of two kinds.
                                        string discoveryResult = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"));
                                        if (discoveryResult != "Invalid")
                                        {
                                            //Legacy Connect check
                                            discoveryResult = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"));

                                            // The second path failing marks a legacy host, whose
                                            // password is then checked through
                                            // GetConnectInformation; if the second path answers,
                                            // nothing is set and the scan moves to the next
                                            // address.
                                            if (discoveryResult.Equals("Invalid"))
                                            {
                                                freezeHost = hostIP;

                                                newConnectInformation = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));

                                                // A legacy host that rejects the password still ends
                                                // the scan, as loginResult 2, so the Login page can
                                                // ask for the password.
                                                if (newConnectInformation.ValidPassword.Equals("Invalid"))
                                                {
                                                    foundAdd = true;
                                                    loginResult = 2;
                                                    freezeHost = hostIP;
                                                }
                                                else
                                                {
                                                    foundAdd = true;
                                                    // Accepted: this host's information replaces
                                                    // connectInformation, and the password, host address
                                                    // and current_connection are stored under
                                                    // "password", "ConnectIP" and "ssid", each as the
                                                    // _password value of a LoginInformation built from
                                                    // it.
                                                    connectInformation = newConnectInformation;

                                                    LoginInformation newInformation = new LoginInformation(password);
                                                    Application.Current.Properties["password"] = newInformation._password;

                                                    LoginInformation newIP = new LoginInformation(freezeHost);
                                                    Application.Current.Properties["ConnectIP"] = newIP._password;

                                                    LoginInformation newSSID = new LoginInformation(newConnectInformation.current_connection);
                                                    Application.Current.Properties["ssid"] = newSSID._password;

                                                    loginResult = 3;
                                                    freezeHost = hostIP;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //Get non-Legacy Connect
                                            ConnectInformation getConnect = await Task.Run(() => DependencyService.Get<IGetDalvotraInfo>().GetDalvotraInformation(hostIP));
                                            // When the icon probe fails, the host is asked
                                            // directly through GetDalvotraInformation; a
                                            // ValidPassword other than "Invalid" accepts it and
                                            // only its address is stored under "ConnectIP".
                                            if (getConnect.ValidPassword != "Invalid")
                                            {
                                                foundAdd = true;
                                                connectInformation = getConnect;

                                                LoginInformation newIP = new LoginInformation(hostIP);
                                                Application.Current.Properties["ConnectIP"] = newIP._password;

                                                freezeHost = hostIP;
                                                loginResult = 3;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception ends the scan at once as loginResult 4,
                                        // even if later addresses were never tried.
                                        foundAdd = true;
                                        loginResult = 4;
                                    }

                                    if (foundAdd == false)
                                    {
                                        // currentRange only passes 10 after index 10 (".9") has
                                        // failed, so all 11 candidates are probed before the scan
                                        // gives up.
                                        currentRange = currentRange + 1;

                                        if (currentRange > 10)
                                        {
                                            foundAdd = true;
                                        }
                                    }

                                }
                            }

                            // Nothing found: the loading popup is removed (an empty catch covers a
                            // missing one), a not-detected message is shown and the menu is
                            // rebuilt from the original information with freezeHost still
                            // "Invalid".
                            if (loginResult == 1)
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                { }
                                //Phone no longer on the network
                                PopupPage popuppage2 = new PopupPage(true);
                                popuppage2.SetLabels("The selected Dalvotra product was not detected on this network.", "Please make sure your phone or tablet WiFi is connected to the same network as the selected Dalvotra product and try again.", false);
                                await PopupNavigation.Instance.PushAsync(popuppage2, true);

                                App.MasterDetailPage.Master = new Menu(currentInformation, freezeHost);
                                App.MasterDetailPage.IsPresented = false;
                            }
                            else if (loginResult == 2)
                            {
                                //Connected to network with Dalvotra
                                if (currentInformation.board != null)
                                {
                                    // A legacy host was found; if the card's saved board serial
                                    // differs from serialNumber, the host is taken to be another
                                    // product and the user is told it was not detected.
                                    if (!serialNumber.Equals(currentInformation.board.serial_no))
                                    {
                                        //Not their device
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync(true);
                                        }
                                        catch
                                        { }
                                        PopupPage popuppage2 = new PopupPage(true);
                                        popuppage2.SetLabels("The selected Dalvotra product was not detected on this network.", "Please make sure your phone or tablet WiFi is connected to the same network as the selected Dalvotra product and try again.", false);
                                        await PopupNavigation.Instance.PushAsync(popuppage2, true);
                                    }
                                    else
                                    {
                                        //Correct device. Logging in now.
                                        Boolean validPassword = true;
                                        // Matching serial, or no saved board info in the branch
                                        // below, opens Login for the found host and rebuilds the
                                        // menu with the original information.
                                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(validPassword, freezeHost, false, true, currentInformation));
                                        App.MasterDetailPage.Master = new Menu(currentInformation, freezeHost);
                                        App.MasterDetailPage.IsPresented = false;
                                    }
                                }
                                else
                                {
                                    //Correct device. Logging in now.
                                    Boolean validPassword = true;
                                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(validPassword, freezeHost, false, true, currentInformation));
                                    App.MasterDetailPage.Master = new Menu(currentInformation, freezeHost);
                                    App.MasterDetailPage.IsPresented = false;
                                }

                            }
                            else if (loginResult == 3)
                            {
                                //Device found. Redirecting to connect choices
                                if (modelImageFilePath.Contains("Connec") || modelImageFilePath.Contains("Gateway") || modelImageFilePath.Contains("Roadlink"))
                                {
                                    // loginResult 3 navigates only for the Connect, Gateway and
                                    // Roadlink model names; the menu is built from
                                    // newConnectInformation, which holds data only when the legacy
                                    // path filled it.
                                    await Navigation.PushAsync(new ConnectLaunchScreen(connectInformation, freezeHost, false, true));
                                    App.MasterDetailPage.Master = new Menu(newConnectInformation, freezeHost);
                                    App.MasterDetailPage.IsPresented = false;
                                }
                            }
                            else if (loginResult == 4)
                            {
                                //Network discovery failed.

                                Boolean validPassword = false;
                                // Discovery failed: Login opens with false and freezeHost, which
                                // is the last host assigned before the exception or else
                                // "Invalid".
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new Login(validPassword, freezeHost, false, true, connectInformation));
                                App.MasterDetailPage.Master = new Menu(newConnectInformation, freezeHost);
                                App.MasterDetailPage.IsPresented = false;
                            }
                        }

                        // Reset timer for every path that got past the flag check without
                        // throwing.
                        Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                        {
                            GridPage.ButtonClicked = false;
                            return false;
                        });//For the pages that have timers
                    }
                }
                catch (Exception exc)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, exc);
                    if (App.displayErrorMSG == true)
                    {
                        Console.WriteLine(exc.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popuppage, true);
                    }
                    // The outer catch also clears the flag after one second, whether or not the
                    // error popup is shown.
                    Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        GridPage.ButtonClicked = false;
                        return false;
                    });//For the pages that have timers
                }
            };

            // Attached to the outer StackLayout, which is the view's Content.
            layout.GestureRecognizers.Add(tap);

            // Trav connect callback: closes the connecting popup (empty catch if none) and acts
            // only on its first call per search. A device opens TravRegistration with its MAC
            // address; null shows a failure popup and sends error data with the phone maker, model
            // and the card's serial in upper case.
            async void ConnectedToTravDevice(IDalvotraDevice device)
            {
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }catch{}
                if (BLECallbackCalled == false)
                {
                    BLECallbackCalled = true;

                    if (device != null)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new Dalvotra.Views.TravRegistration(device.MacAddress.ToString()));
                    }
                    else
                    {
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.setLabelText("The device that was selected could not be connected to. Please make sure the device is powered on and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popuppage, true);

                        ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Could not connect to board from dashboard" };

                        await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), serialNumber.ToUpper()));//Sends Error Info to Us
                    }
                }
            }

            // Connect callback for other Bluetooth devices. It follows the same once-only and null
            // handling as the Trav callback, but opens the SLM Pro's home page or BluetoothRegistration.
            async void ConnectedToDevice(IDalvotraDevice device)
            {
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }catch{}
                if (BLECallbackCalled == false)
                {
                    BLECallbackCalled = true;

                    // An SLMPro device is checked first and opens SPHomePage; any other non-null
                    // device opens BluetoothRegistration with its MAC address, "TH-3000" and
                    // false.
                    if (device != null && device.Type == Dalvotra.Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new Dalvotra.BluetoothViews.SPHomePage());
                    }
                    else if (device != null)
                    {
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new BluetoothRegistration(device.MacAddress.ToString(), "TH-3000", false));
                    }
                    else
                    {
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.setLabelText("The device that was selected could not be connected to. Please make sure the device is powered on and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popuppage, true);

                        // The failure report carries the phone's maker and model, tagged with the
                        // upper-cased serial the search was aimed at.
                        ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Could not connect to board from dashboard" };

                        await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), serialNumber.ToUpper()));//Sends Error Info to Us
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether internet is reachable, trying CheckForInternet with 3, then 6, then 9
        /// and stopping at the first "success".
        /// </summary>
        private static async Task<bool> CheckInternetAccess()
        {
            try
            {
                // A success on the first attempt returns at once without sending any report.
                if (DependencyService.Get<IDownloadFile>().CheckForInternet(3).Equals("success"))
                {
                    return true;
                }
                if (DependencyService.Get<IDownloadFile>().CheckForInternet(6).Equals("success"))
                {
                    // A success on the second attempt is reported through SendErrorData with the
                    // value 6 before returning true.
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6" };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example"));
                    return true;
                }
                if (DependencyService.Get<IDownloadFile>().CheckForInternet(9).Equals("success"))
                {
                    // Likewise the third attempt is reported with the value 9.
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9" };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example"));
                    return true;
                }
                // All three attempts returned something other than "success".
                return false;
            }
            catch (Exception exc)
            {
                // Any exception is logged to Rollbar; when displayErrorMSG is true it is also sent
                // as error data with its full text and a popup is shown, and false is returned
                // either way.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exc);
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(exc.ToString());
                    ErrorData errorData = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + exc.ToString() };
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.vendor.example"));
                    PopupPage popuppage = new PopupPage(true);
                    popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popuppage, true);
                }
                return false;
            }
        }
    }
}
