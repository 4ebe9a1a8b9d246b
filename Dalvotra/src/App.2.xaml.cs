/*
 * Holds the static state that the pages share: a current product view model created on first use,
 * the master-detail page, the device manager, a version string and two flags. On start it
 * configures Rollbar error reporting, then checks for GPS permission.
 */
using Rollbar;
using System.Runtime.CompilerServices;
using Dalvotra.BluetoothViews;
using Dalvotra.SmartWaveViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: InternalsVisibleTo("DalvotraTests")]
namespace Dalvotra
{
    public partial class App : Application
    {
        static ProductViewModel product;
        /// <summary>
        /// The getter creates a ProductViewModel on first read, so it never returns null; assigning
        /// null makes the next read build a fresh one.
        /// </summary>
        public static ProductViewModel CurrentProduct
        {
            get
            {
                if (product == null)
                {
                    product = new ProductViewModel();
                }
                return product;
            }
            set
            {
                product = value;
            }
        }


        public static MasterDetailPage MasterDetailPage { get; set; }
        public static IDeviceManager deviceManager;
        public static string DalvotraAppVersion = "4.0.4";
        public static int totalCouponsShown = 0;
        /// <summary>
        /// When true, the Menu click handlers print caught exceptions and show an error popup as
        /// well as logging them to Rollbar.
        /// </summary>
        public static bool displayErrorMSG = false;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            // Handle when your app starts

            string rollbarToken = "YOUR_ROLLBAR_ACCESS_TOKEN";
            //Rollbar SDK initialization.
            RollbarLocator.RollbarInstance.Configure(new RollbarConfig(rollbarToken));

            // Check and request device location
            DevicePermission.CheckForGPSPermission();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }



    }
}
