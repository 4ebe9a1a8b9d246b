/*
 * Sets up the app's shared static state when it starts, then chooses the first page. The
 * constructor opens the SQLite database, builds a fixed connection record, reads the phone model
 * and screen metrics, writes client credentials to secure storage and creates the tower data
 * manager. It then installs a master-detail root whose detail page depends on whether a "terms"
 * property was ever saved. Other pages read these static fields directly. deviceManager stays null
 * until OnStart runs, which happens after the constructor.
 */
using Dalvotra.BluetoothViews;
using Dalvotra.Models.TowerData;
using Dalvotra.Models.Dalvotra.WDAL;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Plugin.SecureStorage;
using SQLite;
using Dalvotra.Models;

namespace Dalvotra
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// The root page, assigned in both constructor branches before MainPage is set.
        /// </summary>
        public static MasterDetailPage MasterDetailPage;
        public static DalvotraDeviceManager deviceManager;
        public static TowerDataManager towerDataManager;
        public static SQLiteConnection connection;
        /// <summary>
        /// Starts null, so readers must handle the case where no device has been chosen.
        /// </summary>
        public static BluetoothViews.WGDevice currentlySelectedWGDevice = null;
        public static bool displayErrorMSG = true;
        public static bool displayBLECodeScanError = false;
        public static double ScreenWidth;
        public static double ScreenHeight;
        public static double PixelDensity;
        public static double fontSize;
        public static string PhoneModel = "Model Unknown";
        public static string PhoneManufacturer = "Manufacturer Unknown";
        public static ConnectInformation debugConnectInformation;
        /// <summary>
        /// The signed-in user, read by the side menu (Menu.cs) to show Login or Logout. The
        /// sign-in pages keep the user token in secure storage ("userToken") and do not set this.
        /// </summary>
        public static LoginInformation user;
        /// <summary>
        /// Used by the code scanner page (CodeScannerPage.xaml.cs): its "Contact Dalvotra support"
        /// number (shown there as 1-800-555-0100), the permissions a Bluetooth device needs, and
        /// whether the user left the scanner without registering a device.
        /// </summary>
        public static string supportPhoneNumber = "18005550100";
        public static BLEHelper bleHelper = new BLEHelper();
        public static bool UserIsNotRegistered;
        /// <summary>
        /// Because this is a const, any branch on it is fixed when the app is built, and changing
        /// it needs a rebuild.
        /// </summary>
        public const bool useDebugConnect = false;
        
        public App()
        {
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            // The connection comes from the platform's IDatabaseConnection registration, so each
            // platform decides where the database file lives.
            connection = DependencyService.Get<IDatabaseConnection>().DbConnection();
            // sqlite-net's CreateTable creates the table only if it is missing, so running it on
            // every launch keeps existing rows.
            connection.CreateTable<DalvotraProduct>();
            // A hard-coded connection record, rebuilt on each launch without contacting any
            // device.
            debugConnectInformation = new ConnectInformation
            {
                current_connection = "Dalvotra2ghz002100",
                model = "Dalvotra ConnecT WF/4G",
                factory_settings = "yes",
                internet_status = "Connected to WiFi \"Sample WIFI\"",
                policy = "wan_only",
                wifi_signal = "91%",
                board = new ConnectBuild
                {
                    bootloader = "WGEX-BOOT-20170629 (Jun 29 2017 - 11:56:06)",
                    firmware = "WGEX-BOTH-20190431",
                    macaddr = "00:17:1A:00:21:00",
                    serial_no = "WGC00171A002100",
                    version = "WGEX-20190431 #3 Fri Jun 28 12:34:56 CDT 2019",
                },
                api_version = "API 1.0",
                subscription = new DataPlan
                {
                    percent_available = "100",
                    plan_left = "1024",
                    plan_used = "56",
                    rate_plan = "Dalvotra - 1GB LTE Plan"
                },
                modem_signal = "No signal until connected",
                auth = new Auth
                {
                    sta2ghz = new Sta2ghz
                    {
                        encrypt = "WPA2",
                        ssid = "Sample WIFI",
                        disabled = "false"
                    },
                    modem = new Modem
                    {
                        apn = "Sample APN",
                        iccid = "Sample ICCID",
                        imei = "Sample IMEI",
                        imsi = "Sample IMSI",
                        provider = "DALVOTRA",
                        firmware = "RHL75xx.A.2.15.151600.201809201422.x7160_3",
                    },
                    wifi2ghz = new Sta2ghz
                    {
                        encrypt = "WPA2",
                        ssid = "Dalvotra2ghz002100",
                        disabled = "false"
                    },
                    wifi5ghz = new Sta2ghz
                    {
                        encrypt = "WPA2",
                        ssid = "Dalvotra5ghz002100",
                        disabled = "true"
                    },
                    guest2ghz = new Sta2ghz
                    {
                        encrypt = "WPA2",
                        ssid = "DalvotraGuest002100",
                        disabled = "true"
                    }
                },
                admin_Password = "admin",
                IP = "10.11.12.1",
                ValidPassword = "true"
            };
            
            // If either value is null, the "Unknown" default set in the field initializer is kept.
            if (DeviceInfo.Model != null)
            {
                PhoneModel = DeviceInfo.Model;
            }
            if (DeviceInfo.Manufacturer != null)
            {
                PhoneManufacturer = DeviceInfo.Manufacturer;
            }


            // On Android, this makes the window shrink when the soft keyboard opens instead of
            // panning, so fields near the bottom stay visible.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this, WindowSoftInputModeAdjust.Resize);


            // Xamarin.Essentials reports Height and Width in physical pixels, and Density is
            // pixels per device-independent unit.
            ScreenHeight = DeviceDisplay.MainDisplayInfo.Height;
            ScreenWidth = DeviceDisplay.MainDisplayInfo.Width;
            PixelDensity = DeviceDisplay.MainDisplayInfo.Density;
            // The pixel width is converted to device-independent units, then 1/8 of that is
            // divided by 3. For example, 1080 px at density 3 gives 360, then 45, then a font size
            // of 15.
            fontSize = (((ScreenWidth / PixelDensity) * 0.125) / 3);

            // Both branches write the same two values, so the stored client_id and client_secret
            // are replaced on every launch whether or not they existed.
            if (!CrossSecureStorage.Current.HasKey("client_id"))
            {
                CrossSecureStorage.Current.SetValue("client_id", "YOUR_CLIENT_ID");
                CrossSecureStorage.Current.SetValue("client_secret", "YOUR_CLIENT_SECRET");
            }
            else
            {
                CrossSecureStorage.Current.SetValue("client_id", "YOUR_CLIENT_ID");
                CrossSecureStorage.Current.SetValue("client_secret", "YOUR_CLIENT_SECRET");
            }
            // Created before the page is chosen, so the first page can already use it.
            towerDataManager = new TowerDataManager();

            try
            {
                // The Properties indexer throws when "terms" was never stored, so a first launch
                // falls into the catch block. The value that is read is not used; only whether the
                // key exists matters.
                var termsOff = Xamarin.Forms.Application.Current.Properties["terms"];
                // Gestures are off and the menu starts hidden, so the side menu opens only when
                // code sets IsPresented.
                MasterDetailPage = new MasterDetailPage()
                {
                    Master = new ContentPage() { Title = "menu" },
                    IsGestureEnabled = false,
                    IsPresented = false,
                    Detail = new NavigationPage(new LoginStartUp())
                };
                MainPage = MasterDetailPage;
            }
            catch
            {
                // The terms page is shown whenever reading the property throws, for any reason.
                MasterDetailPage = new MasterDetailPage()
                {
                    Master = new ContentPage() { Title = "menu" },
                    IsGestureEnabled = false,
                    IsPresented = false,
                    Detail = new NavigationPage(new TermsAndConditions())
                };
                MainPage = MasterDetailPage;
            }
        }

        protected override void OnStart()
        {
            // Created here rather than in the constructor, so code that runs before OnStart sees
            // null.
            deviceManager = new DalvotraDeviceManager();
        }

        /// <summary>
        /// Nothing is saved when the app goes to the background.
        /// </summary>
        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Nothing is reloaded on return, so static fields keep whatever values they held before.
        /// </summary>
        protected override void OnResume()
        {
        }
    }
}
