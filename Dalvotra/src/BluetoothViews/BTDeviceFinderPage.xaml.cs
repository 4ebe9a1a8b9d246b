/*
 * Lists nearby Bluetooth devices found by a view model, connects to the one the user taps, then
 * opens a registration, account or home page chosen by the tapped device's type. Each time the
 * page appears it rebuilds its header, separator and list, wires the list tap and discovery-update
 * events, binds the list to the view model and starts discovery. A tap shows a connecting popup,
 * records the device type and hands the device to the view model; the view model's connected event
 * hides the popup and runs the routing. A shared ButtonClicked flag stops navigation from firing
 * twice in quick succession.
 */
using System;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Dalvotra.Models.Dalvotra.Device;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;
using Newtonsoft.Json;
using Dalvotra.CustomViews.ListViews;
using System.Net.Http.Headers;
using Dalvotra.ViewModels;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.HeaderViews;
using Plugin.SecureStorage;
using Rollbar;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BTDeviceFinderPage : WGStandardPage
    {
        private BTDeviceFinderListView listView { get; set; }
        private BTDeviceFinderHeaderView headerView { get; set; }
        private BoxView separator;
        private BTDeviceFinderViewModel deviceFinderViewModel;
        /// <summary>
        /// Set on each list tap and read later by GoToHomePageAsync, after the connection
        /// completes, to pick the navigation branch.
        /// </summary>
        private Dalvotra.Models.Dalvotra.Enums.DalvotraDevice selectedDeviceType;
        /// <summary>
        /// Debounce flag: while true, routing, menu taps and the back button do nothing;
        /// GoToHomePageAsync clears it again one second after it runs.
        /// </summary>
        private bool ButtonClicked { get; set; }
        public BTDeviceFinderPage() : base(true, "", false, "SLMPro")
        {
            InitializeComponent();
            deviceFinderViewModel = new BTDeviceFinderViewModel();
            // The connected-device handler is subscribed once here, while the list and discovery
            // handlers are attached in OnAppearing.
            deviceFinderViewModel.OnConnectedDevice += DeviceFinderViewModel_OnConnectedDevice;
            ButtonClicked = false;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // InitView must run before SetupDelegation and the binding below, because it creates
            // the listView they attach to; each appearance replaces the previous list and header.
            InitView();
            SetupDelegation();

            listView.BindingContext = deviceFinderViewModel;
            deviceFinderViewModel.Refresh();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

  

        void InitView()
        {
            listView = new BTDeviceFinderListView();
            headerView = new BTDeviceFinderHeaderView();
            
            // Star rows split the height 24:1:75, so on 800 units of height the header gets about
            // 192, the separator row 8 and the list 600.
            var screenGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(.24, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(.01, GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength (.75, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            separator = new BoxView()
            {
                Color = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10,2,10,2)
            };

            screenGrid.Children.Add(headerView, 0, 0);
            screenGrid.Children.Add(separator, 0, 1);
            screenGrid.Children.Add(listView, 0, 2);

            var containerFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(15, 15, 15, 0),
                Margin = new Thickness(0),
                CornerRadius = 5,
                Content = screenGrid
            };
            // containerView comes from the base page; the whole layout is placed inside it.
            containerView.Content = containerFrame;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Asks the device manager to remove its devices whenever this page goes off screen,
            // including after navigating onward to a registration or home page.
            App.deviceManager.RemoveDevices();
        }

        void SetupDelegation()
        {
            listView.ItemTapped += async (sender, e) =>
            {
                Console.WriteLine("BT Device selected, connect" + e.Item?.ToString());
                Console.Write("Show connecting");
                // The popup is awaited before the cast and the connect request, so the Connecting
                // message is on screen before the connection starts.
                await ShowPopup("Connecting...");
                Console.WriteLine("Finish showing connecting");
                // Items come from the discovery list assigned below, so each is expected to be a
                // WGDevice; any other type makes this cast throw.
                WGDevice device = (WGDevice)e.Item;

                // Stored before UserSelected, because the connected event that later triggers
                // routing reads this field.
                selectedDeviceType = device.DeviceType;

                deviceFinderViewModel.UserSelected(device);
                App.currentlySelectedWGDevice = device;
            };

            deviceFinderViewModel.OnUpdatedDiscoveredDeviceList += (List<WGDevice> devices) =>
            {
                Console.WriteLine("Updated Discovered Device List");
                // Each update replaces ItemsSource with the new list, so the whole list is
                // redrawn.
                listView.ItemsSource = devices;
            };
            // Discovery starts only after the update handler is attached, so the first result list
            // reaches the list view.
            deviceFinderViewModel.StartDiscovery();
        }

        /// <summary>
        /// BeginInvokeOnMainThread puts the popup removal and navigation on the UI thread whichever
        /// thread raised the event, and the popup is hidden before navigating.
        /// </summary>
        void DeviceFinderViewModel_OnConnectedDevice()
        {
            Console.WriteLine("Hide The Popup");
            Device.BeginInvokeOnMainThread(async () =>{
                await HidePopup();
                await GoToHomePageAsync();
            });


        }


        bool Home()
        {
            GoToHomePageAsync();
            return false;
        }

        /// <summary>
        /// Probes connectivity up to three times with arguments 3, 6 and 9, accepting only the
        /// exact string "success"; a pass on the second or third probe also sends an error report
        /// naming that retry. Returns false when all three fail or when any step throws.
        /// </summary>
        async Task<bool> DoIHaveInternet()
        {
            try
            {
                string connectivityResult = await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3));

                // A null result makes Equals throw, and the catch below turns that into false.
                if (connectivityResult.Equals("success"))
                {
                    return true;
                }
                else
                {
                    connectivityResult = await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6));
                    if (connectivityResult.Equals("success"))
                    {
                        var errorData = new ErrorData
                        {
                            ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6"
                        };
                        await Task.Run(() => {
                            DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                        });
                        return true;
                    }
                    else
                    {
                        connectivityResult = await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9));
                        if (connectivityResult.Equals("success"))
                        {
                            var errorData = new ErrorData
                            {
                                ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9"
                            };
                            await Task.Run(() => {
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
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
            catch (Exception e)
            {
                // Every exception is logged at Info level; the error report and popup follow only
                // when App.displayErrorMSG is set.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    var errorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString()
                    };
                    await Task.Run(() => {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                    });

                    var popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                }
                return false;
            }
        }

        bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        /// <summary>
        /// Opens the next page for selectedDeviceType, guarded by ButtonClicked so a second call
        /// inside the debounce window is ignored.
        /// </summary>
        async Task GoToHomePageAsync()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                switch (selectedDeviceType)
                {
                    case DalvotraDevice.SmartWave:
                        // The SmartWave and Traveler branches only queue their work on the main
                        // thread and do not wait for it, so the one-second timer below starts
                        // before their navigation finishes.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Rechecks the device manager's selected device before the cast; if it
                            // is not a SmartWave nothing happens.
                            if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.SmartWave)
                            {
                                return;
                            }

                            SmartWave currentDevice = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                            String model = currentDevice.GetModelNumber();
                            // The MAC address is passed on as the serial number to registration or
                            // the account page.
                            String serialNumber = currentDevice.MacAddress;
                            Console.Write("Model: " + model + ", Address: " + serialNumber);
                            if (await DoIHaveInternet())
                            {
                                // A stored user or identity token sends the user straight to
                                // registration; otherwise the account page is opened with the
                                // serial number and model.
                                if (CrossSecureStorage.Current.HasKey("userToken") || CrossSecureStorage.Current.HasKey("identityToken"))
                                {
                                    BluetoothRegistration reg = new BluetoothRegistration(serialNumber, model, false);
                                    await Navigation.PushAsync(reg);
                                }
                                else
                                {
                                    AccountPage accountPage = new AccountPage(new ConnectInformation(), false, true, serialNumber, model, false, false);
                                    await Navigation.PushAsync(accountPage);
                                }
                            }
                            else
                            {
                                var popupPage = new PopupPage(true);
                                popupPage.setLabelText("No internet connection. Check your network and try again.");
                                await PopupNavigation.Instance.PushAsync(popupPage, true);
                            }
                        });
                        break;
                    case DalvotraDevice.Traveler:

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.Traveler)
                            {
                                return;
                            }
                            Traveler currentDevice = (Traveler)App.deviceManager.selectedDalvotraDevice;
                            string address = currentDevice.MacAddress;

                            Views.TravRegistration.fromDashboard = false;
                            Views.TravRegistration travRegistrationPage = new Views.TravRegistration(address);
                            // Inserting the registration page below this one and then popping
                            // replaces the finder page, so Back from registration does not return
                            // here.
                            Navigation.InsertPageBefore(travRegistrationPage, this);
                            await Navigation.PopAsync();
                        });
                        break;
                    case DalvotraDevice.SLMPro:
                        // The SLMPro route is awaited directly, with no recheck of the device
                        // manager's selected device.
                        await Navigation.PushAsync(new SPHomePage());
                        break;
                    default:
                        break;
                }

                // Returning false from ClickButtonAgain makes the timer fire once, clearing the
                // flag one second after the switch.
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }




        /// <summary>
        /// Passes the menu tap to the base page only when the flag is clear, then sets it so
        /// repeated taps are ignored.
        /// </summary>
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                //Go back
                base.MenuTap_TappedAsync(sender, e);
            }
        }

        /// <summary>
        /// Returns true in both cases, so this page always handles Back: the first press pops it,
        /// and later presses while the flag is set do nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                //Go back
                Navigation.PopAsync();
                return true;
            }
            else
                return true;
        }
    }


    /// <summary>
    /// Data for one discovered device shown in the finder list; DeviceType decides which page
    /// GoToHomePageAsync opens after connecting.
    /// </summary>
    public class WGDevice
    {
        public string WgDeviceName { get; set; }
        public string WgDeviceId { get; set; }
        public string WgShortId { get; set; }
        public string WgMacAddress { get; set; }
        public DalvotraDevice DeviceType { get; set; }
        public Xamarin.Forms.ImageSource WgDeviceIcon { get; set; }
    }
}
