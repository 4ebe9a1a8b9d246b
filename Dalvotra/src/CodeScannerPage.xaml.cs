using System;
using System.Threading.Tasks;
using Rollbar;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Dalvotra.Utility;
using System.Net.Http;
using ZXing;
using ZXing.Net.Mobile.Forms;
using Plugin.Permissions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Dalvotra.IPDataClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance of this page. The 500 ms timer below polls it
        /// and switches the screen to the connect-type view once it is true.
        /// </summary>
        public static bool BLECodeScanned;
        public string imagePath { get; set; }
        public RegisterProductClass registerProductClass { get; set; }
        public CustomOAuth2Authenticator authenticator { get; set; }
        public bool retailerIDChosen { get; set; }
        public bool rvTypeChosen { get; set; }
        public DalvotraWebServer webServerInfo { get; set; }
        public ConnectInformation newConnectInformation { get; set; }
        public string hostIP { get; set; }
        public string registrationID { get; set; }
        public string imei { get; set; }
        public string iccid { get; set; }
        public string modeltype { get; set; }
        public string adminPassword { get; set; }
        public bool unitSetupSuccessful { get; set; }
        public bool TH2Unit { get; set; }
        public bool ConnecTUnit { get; set; }
        public bool BLEUnit { get; set; }
        public bool BLECallbackCalled { get; set; }
        /// <summary>
        /// Holds the last connect-type choice: true from the "Buy Data" button, false from
        /// "Continue without scanning".
        /// </summary>
        public bool useTogoDataPlan;
        ZXingScannerView scannerView;

        /// <summary>
        /// Builds the whole screen in code: a header row, a scan view, a support view and a
        /// connect-type view. The scan, support and connect-type stacks take turns being visible.
        /// Any exception while building is logged and reported, and whatever was built up to that
        /// point is kept.
        /// </summary>
        public CodeScannerPage(ConnectInformation connectInformation = null)
        {
            try
            {
                InitializeComponent();
                // Turned off so the side menu cannot be swiped open over the scanner. The close
                // paths set it off again after popping.
                App.MasterDetailPage.IsGestureEnabled = false;
                BLECallbackCalled = false;
                imagePath = "Dalvotra.images.";
                unitSetupSuccessful = false;
                TH2Unit = false;
                ConnecTUnit = false;
                BLEUnit = false;
                ButtonClicked = false;
                BackgroundImageSource = "Background960x1440.png";
                newConnectInformation = new ConnectInformation();
                webServerInfo = new DalvotraWebServer();
                registerProductClass = new RegisterProductClass();
                App.displayBLECodeScanError = true;
                // Placeholder until a scan sets a real host or the default.
                hostIP = "nothing";

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45)});

                // Star widths are proportional: 0.15 / 0.6 / 0.25. On a 400-unit-wide row that
                // gives 60 / 240 / 100. The logo goes in the last column.
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.15, GridUnitType.Star)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.6, GridUnitType.Star)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.25, GridUnitType.Star)
                });

                grid.BackgroundColor = Color.FromHex("#6D6E71");
                content.BackgroundColor = Color.White;

                var imageDalvotraLogo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                var closeFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                var imageBackButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5,5,5,5),
                    Opacity = 1
                };

                grid.Children.Add(imageDalvotraLogo, 2, 0); 

                topBlueLabel = new Label
                {
                    FontSize = App.fontSize + 8,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Device Setup",
                    IsVisible = false,
                    TextColor = DalvotraColors.DalvotraBlue(),
                    Margin = new Thickness(0, 5, 0, 0)
                };

                secondaryLabel = new Label
                {
                    FontSize = App.fontSize + 6,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Scan Dalvotra Code",
                    IsVisible = false,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(5, 20, 5, 20)
                };

                // The side length is the screen width in device-independent units, minus 20. For
                // example, 1080 px at density 3 gives 360 - 20 = 340. The overlay and the wrapping
                // grid use the same size so they line up exactly.
                scannerView = new ZXingScannerView
                {
                    WidthRequest = App.ScreenWidth / App.PixelDensity - 20,
                    HeightRequest = App.ScreenWidth / App.PixelDensity - 20,
                    IsAnalyzing = true,
                    IsScanning = true,
                };

                ZXingDefaultOverlay overlay = new ZXingDefaultOverlay
                {
                    WidthRequest = App.ScreenWidth / App.PixelDensity - 20,
                    HeightRequest = App.ScreenWidth / App.PixelDensity - 20,
                    ShowFlashButton = scannerView.HasTorch,
                };


                overlay.FlashButtonClicked += (sender, e) =>
                {
                    scannerView.IsTorchOn = !scannerView.IsTorchOn;
                };

                scannergrid = new Grid
                {
                    WidthRequest = App.ScreenWidth / App.PixelDensity - 20,
                    HeightRequest = App.ScreenWidth / App.PixelDensity - 20,
                    Margin = new Thickness(5)
                };

                scannergrid.Children.Add(scannerView);
                // The overlay is added after the scanner, so it is drawn on top and receives the
                // flash-button taps.
                scannergrid.Children.Add(overlay);

                permissionsLabel = new Label
                {
                    Text = "The camera permission is required to use this feature. Make sure that the Dalvotra Connected app has access to your device’s camera. You can verify this on your phone in the device's settings.",
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize + 6,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 20, 5, 20)
                };

                barcodeImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "DataMatrix.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5)

                };

                scanLabel = new Label
                {
                    FontSize = App.fontSize + 6,
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Scan the Code",
                    IsVisible = true,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(5, 5, 5, 5)
                };

                manualLabel = new Label
                {
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Find your code on the device or on the product manual.",
                    IsVisible = true,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(15, 20, 15, 20)
                };

                ContinueWOScanningButton = new Button
                {
                    Text = "Continue without scanning",
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(20, 10, 20, 10)
                };

                scanStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                // The font scales with screen width: 360 units / 20 gives 18.
                ssidLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.ScreenWidth / App.PixelDensity / 20,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(0, 10, 0, 0)
                };

                networkPasswordLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = App.ScreenWidth / App.PixelDensity / 20,
                    TextColor = Color.FromHex("#565656"),
                    Margin = new Thickness(0, 10, 0, 0)
                };

                myUnitIsNotListed = new Label
                {
                    Text = "I cannot find my device's network name (SSID)",
                    TextDecorations = TextDecorations.Underline,
                    FontSize = App.fontSize - 4,
                    Margin = new Thickness(0, 30, 0, 30),
                    TextColor = Color.Blue,
                    HorizontalOptions = LayoutOptions.Center
                };

                ContinueButton = new Button
                {
                    Text = "Continue",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(20, 10, 20, 300)
                };
                ContinueButton.Clicked += OnContinueClicked;

                supportText = new Label
                {
                    Text = "Cannot find your network name (SSID)?",
                    FontSize = App.fontSize - 2,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                supportPowerOn = new Label
                {
                    Text = "- Make sure your device is powered on and try again",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                turnOffMobileData = new Label
                {
                    Text = "- Make sure your mobile data is turned off and try again",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                thisHelpedMe = new Label
                {
                    Text = "This helped me",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.Blue,
                    TextDecorations = TextDecorations.Underline,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                // Resets the app before opening the dialer on App.supportPhoneNumber.
                thisHelpedMe.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        registerProductClass.ResetApp();
                        Device.OpenUri(new Uri("tel:" + App.supportPhoneNumber));
                    })
                });

                ContactSupport = new Label
                {
                    Text = "Contact Dalvotra support",
                    FontSize = App.fontSize - 2,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0),
                };

                SupportNumberValueLabel = new Label
                {
                    Text = "1-800-555-0100",
                    TextColor = Color.Blue,
                    FontSize = App.fontSize - 2,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0),
                    GestureRecognizers = {
                        new TapGestureRecognizer {
                            // Dials App.supportPhoneNumber. The label's Text is only shown, not
                            // used for the call.
                            Command = new Command (() => {
                                registerProductClass.ResetApp();
                                Device.OpenUri(new Uri("tel:" + App.supportPhoneNumber));
                            })
                        }
                    }
                };

                supportContinue = new Button
                {
                    Text = "Cannot Find Network Name",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(20, 10, 20, 0)
                };
                // Swaps the scan view for the support view without touching the scan results.
                supportContinue.Clicked += (o, e) =>
                {
                    scanStack.IsVisible = false;
                    supportStack.IsVisible = true;
                };

                var unitIsConnected = new Button
                {
                    Text = "Buy Data",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(20, 10, 20, 0)
                };

                var unitIsNotConnected = new Button
                {
                    Text = "Not Now",
                    FontSize = App.fontSize,
                    Margin = new Thickness(20, 10, 20, 0),
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce")
                };

                datagrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0)
                };

                datagrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(50)
                });

                // "Not Now" sits in column 0, left of "Buy Data" in column 1. The columns are
                // created implicitly by the cell indices.
                datagrid.Children.Add(unitIsConnected, 1, 0);
                datagrid.Children.Add(unitIsNotConnected, 0, 0);

                unitIsNotConnected.Clicked += OnNotNowClicked;
                unitIsConnected.Clicked += OnBuyDataClicked;
                ContinueButton1 = new Button
                {
                    Text = "Close",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(20, 40, 20, 300)
                };
                ContinueButton1.Clicked += OnCloseButtonClicked;

                Label registrationLabel = new Label
                {
                    Text = "1. Skip 4G Setup. You can setup and Buy Data at a later time.",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Label mobileDataLabel = new Label
                {
                    Text = "2. Scan For WiFi. Connect to an available WiFi network within the list provided. Once connected you will be able to Buy Data.",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                Label wifiLabel = new Label
                {
                    Text = "3. Turn your phone or tablet's WiFi connection off in order to Buy Data over your cellular connection. Once the purchase is complete you can turn the WiFi connection back and reconnect to the device.",
                    FontSize = App.fontSize - 4,
                    TextColor = Color.FromHex("#565656"),
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                optionsStack = new StackLayout();
                optionsStack.Margin = new Thickness(0, 10, 0, 0);
                optionsStack.Children.Add(registrationLabel);
                optionsStack.Children.Add(mobileDataLabel);
                optionsStack.Children.Add(wifiLabel);


                Button togoDataPlanButton = new Button
                {
                    Text = "Buy Data",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(5, 2, 5, 0)
                };

                Button connectToDeviceButton = new Button
                {
                    Text = "Scan",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(5, 2, 5, 0)
                };

                Button skipButton = new Button
                {
                    Text = "Skip",
                    FontSize = App.fontSize,
                    Margin = new Thickness(5, 2, 5, 0),
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce")
                };

                datagrid1 = new Grid
                {
                    Padding = new Thickness(5, 2, 5, 0)
                };

                // The row height scales with screen height. For example, 2400 px at density 3
                // gives 800 / 7.53 ≈ 106 units.
                datagrid1.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(App.ScreenHeight / App.PixelDensity / 7.53)
                });

                datagrid1.Children.Add(skipButton, 0, 0);
                datagrid1.Children.Add(connectToDeviceButton , 1, 0);
                datagrid1.Children.Add(togoDataPlanButton, 2, 0);

                // Both labels start hidden. Only SendConnectTypeToDevice makes them visible here.
                content.Children.Add(topBlueLabel);
                content.Children.Add(secondaryLabel);
                CheckForPermission();

                skipButton.Clicked += OnSkipClicked;
                // The scan view is hidden before the permission request. If permission is refused,
                // the page stays on the header only.
                connectToDeviceButton.Clicked += (o, e) =>
                {
                    scanStack.IsVisible = false;

                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (await App.bleHelper.GetPermissions())
                        {
                            // When permission is granted, the page waits 2 s and then closes its
                            // own modal.
                            await Task.Delay(2000);
                            await Navigation.PopModalAsync();
                        }
                    });

                };
                // Both buttons share one handler and differ only in the plan flag.
                togoDataPlanButton.Clicked += (o, e) => SendConnectTypeToDevice(true);

                ContinueWOScanningButton.Clicked += (o, e) => SendConnectTypeToDevice(false);
                ContinueWOScanningButton.Clicked += ContinueWOScanningButton_ClickedAsync;

                TapGestureRecognizer onCloseTapped = new TapGestureRecognizer();
                onCloseTapped.Tapped += CloseButtonClicked;
                imageBackButton.GestureRecognizers.Add(onCloseTapped);
                // The same recognizer is attached to both the back image and the close frame, so
                // either one closes the page.
                closeFrame.GestureRecognizers.Add(onCloseTapped);

                // ZXing can raise this more than once for the same code and off the UI thread, so
                // every UI change below is marshalled to the main thread.
                scannerView.OnScanResult += async (result) =>
                {
                    await Task.Run(async () =>
                    {
                        // Analysis stops first so further frames do not queue more results while
                        // this one is handled.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            scannerView.IsAnalyzing = false;
                        });

                        // The delay runs inside Task.Run, so the UI thread is not blocked. If the
                        // close button is pressed during the 1.5 s wait, ButtonClicked is true and
                        // the result is dropped.
                        await Task.Delay(1500);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (!ButtonClicked)
                            {
                                // An empty result turns analysis back on and waits for the next
                                // code, leaving every field as it was.
                                if(string.IsNullOrEmpty(result.ToString()))
                                {
                                    scannerView.IsAnalyzing = true;
                                    return;
                                }

                                // Only a ConnecT's code has a "dpm=" part; any other code names its
                                // product type, which the server's types tell how to set up.
                                if (!result.ToString().Contains("dpm="))
                                {
                                    Scanner_OnScanResult(result);
                                    return;
                                }

                                // The payload is '|'-separated. Inside a part holding "dpm=",
                                // entries are '#'-separated. Each test is a plain substring match,
                                // so one part can feed more than one branch, and Replace strips
                                // every occurrence of the key, not only a leading one.
                                var myResultArray = result.ToString().Split('|');
                                // Cleared on each scan so a missing "ip=" part falls through to
                                // the default below instead of keeping the earlier value.
                                hostIP = "";

                                foreach(var part in myResultArray)
                                {
                                   if(part.Contains("dpm="))
                                   {
                                        var lstText = part.Replace("dpm=", "");
                                        var secondArray = lstText.Split('#');

                                        foreach(var entry in secondArray)
                                        {
                                            if(entry.Contains("dsn="))
                                            {

                                                var serialTxt = entry.Replace("dsn=", "");
                                                registerProductClass.serial_number = serialTxt;

                                            }
                                            if(entry.Contains("SSID="))
                                            {

                                                // Example: "SSID=Abc DEF" gives "Abc" and "DEF",
                                                // which are joined as "Abcdef". Only the part after
                                                // the space is lower-cased; a name without one is
                                                // kept as it is.
                                                var serialTxt = entry.Replace("SSID=", "");
                                                var ssidArray = serialTxt.Split(' ');
                                                var ssidTxt = ssidArray[0].Replace(" ", "");
                                                var ssidTxt2 = ssidArray.Length > 1 ? ssidArray[1].Replace(" ", "") : "";
                                                var ssidV3 = serialTxt.Replace("v3","");

                                                if (ssidV3.Contains("v3"))
                                                {
                                                    newConnectInformation.SSID = ssidTxt + ssidTxt2.ToLower() + "v3";
                                                }
                                                else
                                                {
                                                    newConnectInformation.SSID = ssidTxt + ssidTxt2.ToLower();
                                                }
                          
                                            }
                                        }
                                   }

                                   if(part.Contains("pwd"))
                                   {
                                        // For example, a part "/pwd.html?pwd=xyz" leaves "xyz".
                                        // Any other part that merely contains "pwd" is stored with
                                        // only that prefix removed.
                                        var lstText = part.Replace("/pwd.html?pwd=", "");
                                        adminPassword = lstText;

                                   }

                                   // Last match wins if several parts contain "ip=".
                                   if(part.Contains("ip="))
                                   {
                                        var lstText = part.Replace("ip=", "");
                                        hostIP = lstText;

                                   }
                                }

                                // Forward slashes and backslashes are stripped from the stored
                                // password before it is shown.
                                if (adminPassword.Contains("/"))
                                {
                                    adminPassword = adminPassword.Replace("/", string.Empty);

                                }

                                if (adminPassword.Contains("\\"))
                                {
                                   adminPassword = adminPassword.Replace("\\", string.Empty);

                                }

                                // Continue logs in to the unit with it.
                                Application.Current.Properties["password"] = adminPassword;

                                // Used only when no "ip=" part gave a value.
                                if (String.IsNullOrEmpty(hostIP))
                                {
                                    hostIP = "192.168.1.7";

                                }

                                // Analysis resumes, but ShowUnitNetwork below takes the scan view off
                                // the page, so no later scan re-runs this handler.
                                scannerView.IsAnalyzing = true;
                                scanLabel.IsVisible = false;
                                barcodeImage.IsVisible = false;
                                manualLabel.IsVisible = false;
                                ContinueWOScanningButton.IsVisible = false;

                                secondaryLabel.Text = "Turn Wi-Fi On";
                                topBlueLabel.Text = "Setup Device";

                                ssidLabel.Text = "Device Network " + newConnectInformation.SSID;

                                // The display form is the first four characters, upper-cased. For
                                // example, "abcdef" becomes "ABCD".
                                var displayPassword = "Administrator Password |" + adminPassword.Substring(0, 4).ToUpper();

                                // The check is on the label text, which includes the SSID. A "v3"
                                // network shows the full password as the Wi-Fi password; any other
                                // network shows the shortened admin form.
                                if (ssidLabel.Text.Contains("v3"))
                                {
                                    networkPasswordLabel.Text = "Wifi Password |" + adminPassword;

                                }
                                else
                                {
                                    networkPasswordLabel.Text = displayPassword;

                                }

                                supportStack.IsVisible = false;
                                scanStack.IsVisible = true;
                                ShowUnitNetwork();
                            }

                        });
                    });
                }; 

                // Tapping "cannot find SSID" returns from the support view to the scan view.
                TapGestureRecognizer goBackFromWebview = new TapGestureRecognizer();
                goBackFromWebview.Tapped += GoBackToScanStack;
                myUnitIsNotListed.GestureRecognizers.Add(goBackFromWebview);

                // Polls the static BLECodeScanned flag every 500 ms on the main thread. The return
                // inside the async lambda only ends that check; the outer return decides whether
                // the timer fires again.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    Device.InvokeOnMainThreadAsync(async () =>
                    {
                        if (BLECodeScanned)
                        {
                            Console.WriteLine("this can run now 000000");

                            topBlueLabel.IsVisible = false;
                            secondaryLabel.IsVisible = false;
                            scanStack.IsVisible = false;
                            supportStack.IsVisible = false;
                            connectTypeStack.IsVisible = true;

                            return;
                        }
                    });


                    return true; // runs again, or false to stop
                });

                // Local function so it can reach the local labels. It records the choice, shows
                // the header and hides all three stacks, then asks for BLE permissions. The result
                // of that request is not used here.
                async void SendConnectTypeToDevice(bool dataPlan)
                {
                    useTogoDataPlan = dataPlan;
                    topBlueLabel.IsVisible = true;
                    secondaryLabel.IsVisible = true;
                    scanStack.IsVisible = false;
                    supportStack.IsVisible = false;
                    connectTypeStack.IsVisible = false;
                    await App.bleHelper.GetPermissions();
                }

                void GoBackToScanStack(object sender, System.EventArgs e)
                {
                    supportStack.IsVisible = false;
                    scanStack.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // The error is logged at Info level. The popup appears only when
                // App.displayErrorMSG is set, and it is not awaited because a constructor cannot
                // await.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, ex);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());

                    PopupPage popupP = new PopupPage(true);
                    popupP.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popupP, true);
                }
                return;
            }
        }

        /// <summary>
        /// Setting ButtonClicked first makes any scan result still inside its 1.5 s delay get
        /// ignored.
        /// </summary>
        void CloseButtonClicked(object sender, System.EventArgs e)
        {
            ButtonClicked = true;
            scannerView.IsScanning = false;
            App.UserIsNotRegistered = true;

            DalvotraWebServer webServerInfo = DataAccessManager.GetDalvotraWebServerData();
            // With no stored web server record (null or id <= 0), the master-detail navigation is
            // popped before the modal. Otherwise only this modal is closed.
            if (webServerInfo == null || webServerInfo.id <= 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.MasterDetailPage.Navigation.PopAsync();
                    App.MasterDetailPage.IsGestureEnabled = false;
                    await App.MasterDetailPage.Navigation.PopModalAsync();
                });
            } else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                    App.MasterDetailPage.IsGestureEnabled = false;
                });
            }


        }

        /// <summary>
        /// Returning true consumes the hardware back button, so the page can only be left through
        /// the close controls or the scan flow.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        /// <summary>
        /// The camera runs only while the page is on screen. OnAppearing turns it back on.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the camera while the page is hidden.
            scannerView.IsScanning = false;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            scannerView.IsScanning = true;
        }
    }
}
