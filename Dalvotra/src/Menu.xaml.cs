/*
 * Builds the menu page in code and runs the flow that connects the phone to an RV from a scanned
 * QR code. Both connect buttons get a ConnectInformation from ScanConnectInfo, which pushes a
 * ZXing scanner page and awaits a TaskCompletionSource. The connect buttons then require
 * App.isRvOnline, a passing IpAvailable Wi-Fi check and a true result from
 * SendConnectionInformation before stopping the wait animation and pushing MainMenu; any other
 * outcome resets the button appearance or shows a failure popup. The three section headers share
 * one tap pattern that flashes the header and then pushes a page. CheckInternetConnection is a
 * static helper that retries an internet check up to three times.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Rollbar;
using System.Xml;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using Xamarin.Auth;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms.PlatformConfiguration;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Hides the navigation bar before building the view tree, so the page appears without one
        /// when pushed.
        /// </summary>
        public Menu()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

        }

        /// <summary>
        /// Builds the view tree in code rather than from XAML. The order of layout.Children.Add
        /// fixes the vertical order: devices header, devices grid, tools header, tools grid,
        /// company header, company grid, version label. Each header is a gray Grid holding one
        /// label at row 0, column 0, followed by an empty content grid. On iOS the page also gets a
        /// 20-unit top padding.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Menu";
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

            layout = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };

            //Devices section
            My_Antennas = new Grid { BackgroundColor = Color.FromHex("#d7d7d7") };
            var antennaLabel = new Label
            {
                Text = "My Devices",
                TextColor = Color.FromHex("#0089CE"),
                FontSize = 20,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(antennaLabel, 0);
            Grid.SetRow(antennaLabel, 0);
            My_Antennas.Children.Add(antennaLabel);
            layout.Children.Add(My_Antennas);

            antennagrid = new Grid { Padding = new Thickness(32, 5, 0, 5), ColumnSpacing = 10 };
            layout.Children.Add(antennagrid);

            //Tools section
            My_Tools = new Grid { BackgroundColor = Color.FromHex("#d7d7d7") };
            var toolsLabel = new Label
            {
                Text = "My Tools",
                TextColor = Color.FromHex("#0089CE"),
                FontSize = 20,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(toolsLabel, 0);
            Grid.SetRow(toolsLabel, 0);
            My_Tools.Children.Add(toolsLabel);
            layout.Children.Add(My_Tools);

            toolsgrid = new Grid { Padding = new Thickness(32, 5, 0, 5), ColumnSpacing = 10 };
            layout.Children.Add(toolsgrid);

            //Company section
            My_Dalvotra = new Grid { BackgroundColor = Color.FromHex("#d7d7d7") };
            var dalvotraLabel = new Label
            {
                Text = "My Dalvotra",
                TextColor = Color.FromHex("#0089CE"),
                FontSize = 20,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(dalvotraLabel, 0);
            Grid.SetRow(dalvotraLabel, 0);
            My_Dalvotra.Children.Add(dalvotraLabel);
            layout.Children.Add(My_Dalvotra);

            dalvotragrid = new Grid { Padding = new Thickness(32, 5, 0, 5), ColumnSpacing = 10 };
            layout.Children.Add(dalvotragrid);

            //Version label
            versionTag = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#8DC63F"),
                FontSize = 18,
                Margin = new Thickness(0, 0, 5, 0)
            };
            layout.Children.Add(versionTag);

            Content = layout;
        }

        //Button callbacks
        async void scanQR_Clicked(object sender, System.EventArgs e)
        {
            // Any exception from the scan, the checks or navigation ends in the catch, which
            // resets the button and logs.
            try
            {
                // A null result means the scanner closed without a scan, the QR text failed to
                // parse, or opening the scanner threw; each case only resets the button.
                ConnectInformation connectInfo = await ScanConnectInfo();
                if (connectInfo != null)
                {
                    // Nothing is checked or sent unless App.isRvOnline is already true.
                    if (App.isRvOnline)
                    {
                        // The IP is captured here and later becomes the MainMenu constructor
                        // argument.
                        var hostIP = connectInfo.IpAddress;
                        // The Wi-Fi check must pass before any server call is made.
                        if (await IpAvailable.WifiConnectionPassed(connectInfo.UniqueId, false, 5, false))
                        {
                            // False covers a server-reported failure and any exception inside
                            // SendConnectionInformation, so this popup appears in both cases.
                            if (await SendConnectionInformation(connectInfo.UniqueId, connectInfo.IpAddress))
                            {
                                // The wait animation is stopped only on the success path, just
                                // before navigating.
                                App.waitTime.clickWaveAnim.Stop();
                                await Navigation.PushAsync(new MainMenu(hostIP), true);
                            }
                            else
                            {
                                PopupPage popupPage = new PopupPage(true);
                                popupPage.SetLabels("Connection Failed.", "Please verify your SSID and password are correct.", false);
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                            }
                        }
                        else
                        {
                            ResetCommsBtnAppearance();
                        }
                    }
                    else
                    {
                        ResetCommsBtnAppearance();
                    }
                }
                else
                {
                    ResetCommsBtnAppearance();
                }
            }
            catch (Exception ex)
            {
                // Logged to Rollbar and the console; the user sees only the reset button.
                ResetCommsBtnAppearance();
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Follows the same sequence as scanQR_Clicked, but gets its connection info through
        /// ScanForBroadcasts.
        /// </summary>
        async void searchNetwork_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                ConnectInformation connectInfo = await ScanForBroadcasts();
                if (connectInfo != null)
                {
                    if (App.isRvOnline)
                    {
                        var hostIP = connectInfo.IpAddress;
                        if (await IpAvailable.WifiConnectionPassed(connectInfo.UniqueId, false, 5, false))
                        {
                            if (await SendConnectionInformation(connectInfo.UniqueId, connectInfo.IpAddress))
                            {
                                App.waitTime.clickWaveAnim.Stop();
                                await Navigation.PushAsync(new MainMenu(hostIP), true);
                            }
                            else
                            {
                                PopupPage popupPage = new PopupPage(true);
                                popupPage.SetLabels("Connection Failed.", "Please verify your SSID and password are correct.", false);
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                            }
                        }
                        else
                        {
                            ResetCommsBtnAppearance();
                        }
                    }
                    else
                    {
                        ResetCommsBtnAppearance();
                    }
                }
                else
                {
                    ResetCommsBtnAppearance();
                }
            }
            catch (Exception ex)
            {
                ResetCommsBtnAppearance();
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Turns the scanner's events into one awaitable result. The source is completed with
        /// TrySetResult, so whichever comes first wins and later calls are ignored: a parsed scan,
        /// a parse failure (null), or the scanner page disappearing (null). For example, after a
        /// good scan the page is popped and Disappearing fires, but its TrySetResult(null) has no
        /// effect because the result is already set.
        /// </summary>
        async Task<ConnectInformation> ScanConnectInfo()
        {
            try
            {
                //Create new code reader
                var scanPage = new ZXingScannerPage();
                var scanCompleted = new TaskCompletionSource<ConnectInformation>();

                //Create new action for event handler
                Action lambda = async () =>
                {
                    //Pop page and begin navigation
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Moves the pop onto the UI thread because it is called from the scan
                        // callback and from a timer. The pop is not awaited.
                        Navigation.PopAsync();
                    });
                };

                //Event handler to pop when qr code is scanned
                scanPage.OnScanResult += (result) =>
                {
                    // Stop analysis until we navigate away so we don't keep reading barcodes
                    scanPage.IsAnalyzing = false;
                    // Parsing sits inside its own try so that malformed QR text still completes
                    // the task and closes the scanner.
                    try
                    {

                    //Split QR code string 
                    var connectionInfo = result.Text;
                    // The QR text must hold at least ten colon-separated fields; fewer throws
                    // IndexOutOfRange, which the catch below handles by closing the scanner
                    // with no result. Order is uniqueId, ipAddress,
                    // idealTablet, tv, cabinetMask, multipleAntenna, statusTest,
                    // visionRVConnectivityUniqueId, then two booleans.
                    var uniqueId = connectionInfo.Split(':')[0];
                    var ipAddress = connectionInfo.Split(':')[1];
                    var idealTablet = connectionInfo.Split(':')[2];
                    var tv = connectionInfo.Split(':')[3];
                    var cabinetMask = connectionInfo.Split(':')[4];
                    var multipleAntenna = connectionInfo.Split(':')[5];
                    var statusTest = connectionInfo.Split(':')[6];
                    var visionRVConnectivityUniqueId = connectionInfo.Split(':')[7];
                    // Convert.ToBoolean accepts only "true" or "false", in any case. Any other
                    // text throws FormatException, which goes to the catch below. The ToString
                    // call on the string has no effect.
                    var customerContactV2 = Convert.ToBoolean(connectionInfo.Split(':')[8].ToString());
                    var neverShowContact = Convert.ToBoolean(connectionInfo.Split(':')[9].ToString());

                    //If saveQR switch is toggled then set QRCode var in App class equal to this part of the saved text
                    //We can then use the appProperties to populate this text in the resave textbox when the settings page is opened
                    if(App.saveQR == true)
                    {
                        // The raw scan text is kept only when App.saveQR is on.
                        App.QRCodeTxt = result.Text;

                        //update QR information data
                        Task.Run(() =>
                        {
                            // The save runs on the thread pool and is not awaited, so it neither
                            // delays the scan nor reaches this handler's catch.
                            Xamarin.Forms.DependencyService.Get<ISaveConnectInfo>().SaveConnectInformation(App.QRCodeTxt);
                        });
                    }

                    // The arguments follow the QR field order parsed above.
                    ConnectInformation connectInfo = new ConnectInformation(uniqueId, ipAddress, idealTablet, tv, cabinetMask, multipleAntenna, statusTest, visionRVConnectivityUniqueId, customerContactV2, neverShowContact);
                    // This completes the caller's await before the scanner page has been popped.
                    scanCompleted.TrySetResult(connectInfo);
                    
                    // delay for some reason to allow user to interact with popup page without error.
                    Device.StartTimer(TimeSpan.FromSeconds(.1), () =>
                    {
                        // Pop the page and show the result
                        lambda();
                        // Returning false makes the 0.1-second timer fire once only.
                        return false;
                    });
                    }
                    catch (Exception ex)
                    {
                        // On a parse failure the result is null and the scanner is popped at once,
                        // without the timer delay.
                        Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        Console.WriteLine(ex.ToString());
                        scanCompleted.TrySetResult(null);
                        lambda();
                    }
                };

                //No result when the scanner is closed without a scan
                scanPage.Disappearing += (s, args) => scanCompleted.TrySetResult(null);
                
                //Push scanner page
                await Navigation.PushAsync(scanPage);

                //Wait until connect info is found
                return await scanCompleted.Task;
            }
            catch (Exception ex)
            {
                // Reached if pushing the scanner page fails; callers treat null as "no connection
                // info".
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                Console.WriteLine(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Returns whatever ScanConnectInfo yields, or null if an exception escapes it.
        /// </summary>
        async Task<ConnectInformation> ScanForBroadcasts()
        {
            try
            {
                CommSettings networkSettings = new CommSettings();

                //Create QR code scanner and process connectInfo
                var connectInfo = await ScanConnectInfo();

                return connectInfo;
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                Console.WriteLine(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Runs the connection handshake and returns true only for a paired device. The internet,
        /// server and RV checks run in that order and are awaited without looking at a result, so a
        /// failure stops the method only if one of them throws; the catch turns any exception into
        /// false. The server replies are plain strings compared exactly. "true" leads to event
        /// recording and pairing. Its own pairing reply of "match", "neither" or "overwrite" counts
        /// as success, and any other reply is shown as a toast and returns false.
        /// </summary>
        async Task<bool> SendConnectionInformation(string uniqueId, string ipAddress)
        {
            try
            {
                //Check internet connection or die if no connection
                await IpAvailable.tryInternet();

                //Check to see if dalvotra server is available
                await IpAvailable.CheckServerIP();

                // The same form content, holding only the unique id, is reused for CheckRvIP,
                // SendConnectionInformation and PairDeviceWithRv.
                var values = new Dictionary<string, string>{
                   { "rvUniqueId", uniqueId }
                };
                var content = new FormUrlEncodedContent(values);

                //Check to see if RV is available, and test ip UUID against stored UUID, throw error if different
                await IpAvailable.CheckRvIP(content, ipAddress);

                string result = await App.WvAPI.SendConnectionInformation(content, uniqueId, ipAddress);

                // A null reply would throw here and be caught, giving false.
                if (result.Equals("This device is not paired with this RV."))
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().SafeMakeToast("This device is not paired with this RV.");
                    return false;
                }
                else if (result.Equals("true"))
                {
                    // The properties read App state. If App.controlCenterSummaryData is null, this
                    // throws and the method returns false before pairing.
                    TrackableEvent trackableEvent = new TrackableEvent()
                    {
                         EventName = RequestType.Connection.ToString(),
                         Properties = new Dictionary<string, string>()
                         {
                             { "uniqueId", uniqueId },
                             { "ipAddress", ipAddress },
                             { "model", App.GetModelRequest },
                             { "simId", App.serialNumber },
                             { "description", App.controlCenterSummaryData.description },
                             { "remoteKey", App.remoteKey },
                             { "batteryLevel", App.controlCenterSummaryData.bb } 
                         }
                    };

                    // The connection event is recorded before pairing, so it is recorded even when
                    // pairing then fails.
                    App.WvAPI.RecordEvent(trackableEvent);

                    //Pair this device with an rv combination
                    result = await App.WvAPI.PairDeviceWithRv(content, uniqueId);

                    //Check if the UUID's match or neither have one
                    if (result.Equals("match") || result.Equals("neither"))
                    {
                        // "match" and "neither" succeed silently.
                        return true;
                    }
                    //Notify user
                    else if(result.Equals("overwrite"))
                    {
                        // "overwrite" still succeeds, but tells the user the device is now paired.
                        Xamarin.Forms.DependencyService.Get<IToast>().SafeMakeToast("This device has been paired with this RV.");
                        return true;
                    }
                    else
                    {
                        // Any other pairing reply is shown to the user word for word and treated
                        // as failure.
                        Xamarin.Forms.DependencyService.Get<IToast>().SafeMakeToast(result);
                        return false;
                    }
                }
                else
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().SafeMakeToast(result);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                Console.WriteLine(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Runs only while the header shows its resting gray, so taps during the 300 ms flash are
        /// ignored. After about 400 ms it pushes a page only if the navigation stack holds at most
        /// one page, which stops stacked pushes from repeated taps.
        /// </summary>
        async void AntennaTapped(object sender, EventArgs e)
        {
            if (My_Antennas.BackgroundColor == Xamarin.Forms.Color.FromHex("#d7d7d7"))
            {
                antennaTapped = true;
                My_Antennas.BackgroundColor = Xamarin.Forms.Color.LightSlateGray;
                await Task.Delay(300);
                My_Antennas.BackgroundColor = Xamarin.Forms.Color.FromHex("#d7d7d7");
                await Task.Delay(100);
                if (Navigation.NavigationStack.Count < 2 && antennaTapped == true)
                {
                    antennaTapped = false;
                    // App.cacheArrowStatus decides whether the Test page or MyAntennas opens.
                    if (App.cacheArrowStatus)
                    {
                        await Navigation.PushAsync(new Test(), true);
                    }
                    else
                    {
                        await Navigation.PushAsync(new MyAntennas(), true);
                    }
                }
            }
        }

        /// <summary>
        /// These flags are set when a flash starts and cleared just before navigating; together
        /// with the stack count they gate the push for each header.
        /// </summary>
        bool antennaTapped = false;
        bool toolTapped = false;
        bool dalvotraTapped = false;

        /// <summary>
        /// Uses the same flash-and-gate pattern as AntennaTapped, and opens DalvotraTools.
        /// </summary>
        async void ToolTapped(object sender, EventArgs e)
        {
            if (My_Tools.BackgroundColor == Xamarin.Forms.Color.FromHex("#d7d7d7"))
            {
                toolTapped = true;
                My_Tools.BackgroundColor = Xamarin.Forms.Color.LightSlateGray;
                await Task.Delay(300);
                My_Tools.BackgroundColor = Xamarin.Forms.Color.FromHex("#d7d7d7");
                await Task.Delay(100);
                if (Navigation.NavigationStack.Count < 2 && toolTapped == true)
                {
                    toolTapped = false;
                    await Navigation.PushAsync(new DalvotraTools(), true);
                }
            }
        }

        /// <summary>
        /// Uses the same flash-and-gate pattern, and opens DalvotraInformation.
        /// </summary>
        async void DalvotraTapped(object sender, EventArgs e)
        {
            if (My_Dalvotra.BackgroundColor == Xamarin.Forms.Color.FromHex("#d7d7d7"))
            {
                dalvotraTapped = true;
                My_Dalvotra.BackgroundColor = Xamarin.Forms.Color.LightSlateGray;
                await Task.Delay(300);
                My_Dalvotra.BackgroundColor = Xamarin.Forms.Color.FromHex("#d7d7d7");
                await Task.Delay(100);
                if (Navigation.NavigationStack.Count < 2 && dalvotraTapped == true)
                {
                    dalvotraTapped = false;
                    await Navigation.PushAsync(new DalvotraInformation(), true);
                }
            }
        }
        /// <summary>
        /// Calls CheckForInternet with 3, then 6, then 9, stopping at the first "success", and
        /// returns false if all three fail. A pass on a retry also reports which retry worked. For
        /// example, if the first check fails and the second succeeds, it sends "manufacturer,
        /// model: First internet retry: 6" and returns true.
        /// </summary>
        internal static async Task<bool> CheckInternetConnection()
        {
            try
            {
                var FirstCheck = Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(3);
                if (FirstCheck.Equals("success"))
                {
                    return true;
                }
                else
                {
                    var SecondCheck = Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(6);
                    if (SecondCheck.Equals("success"))
                    {
                        ErrorData errorData = new ErrorData()
                        {
                            ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "First internet retry: " + "6",
                        };
                        // The report is awaited, so it is sent before true is returned.
                        await Task.Run(() =>
                        {
                            Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                        });
                        return true;
                    }
                    else
                    {
                        var ThirdCheck = Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(9);
                        if (ThirdCheck.Equals("success"))
                        {
                            ErrorData errorData = new ErrorData()
                            {
                                ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Second internet retry: " + "9",
                            };
                            await Task.Run(() =>
                            {
                                Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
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
            catch (Exception ex)
            {
                // Always returns false after logging. Only when App.displayErrorMSG is true does
                // it also send the error text and show the error popup.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                //Bool to display errors
                if (App.displayErrorMSG == true)
                {
                    //Print error to console
                    Console.WriteLine(ex.ToString());
                    ErrorData errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString(),
                    };
                    await Task.Run(() =>
                    {
                        Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                    });
                    //PopupPage error page
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }

                return false;
            }
        }
    }
}
