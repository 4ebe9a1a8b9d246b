/*
 * Android entry point. The launcher activity wires up error reporting and initializes
 * Xamarin.Forms and each plugin with this activity. It then creates the Bluetooth central
 * controller, loads the shared App and requests Bluetooth and location permissions. Permission
 * results are forwarded to the Permissions plugin, and the back button is swallowed while any Rg
 * popup is showing. MainApplication runs at process start, before the activity, and sets up
 * Firebase push notifications, plus the default notification channel on Android 8.0 and later.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Runtime;
using Acr.UserDialogs;
using System.Net.NetworkInformation;
using Plugin.FirebasePushNotification;
using static Plugin.Fingerprint.CrossFingerprint;
using Plugin.Permissions;
using Plugin.CurrentActivity;
using ZXing.Mobile;
using Android.OS;
using Xamarin.Auth.Presenters.XamarinAndroid;
using Android.Util;
using Rg.Plugins.Popup.Services;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Droid.Bluetooth;
using Dalvotra.Utility;

namespace Dalvotra.Droid
{
    /// <summary>
    /// Locked to portrait, and screen size or orientation changes are handled without recreating
    /// the activity. The intent filter lets links with the wc-connected scheme open this activity.
    /// </summary>
    [Activity(
    Name= "com.dalvotracompany.DalvotraDashboard.MainActivity",
    Label = "Connected",
    Icon = "@drawable/DalvotraAppIcon",
    Theme = "@style/splashscreen",
    MainLauncher = true,
    ScreenOrientation = ScreenOrientation.Portrait,
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
    WindowSoftInputMode = SoftInput.AdjustNothing
    )]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
             Categories = new[] { Android.Content.Intent.ActionView, Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
             DataScheme = "wc-connected")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        // Set at the end of OnCreate, so it stays null until the first activity has finished
        // creating, and it is replaced whenever Android creates a new instance.
        internal static MainActivity Instance { get; private set; }
        // Forwarding to the Permissions plugin lets its pending permission requests complete; the
        // base call keeps the activity's own handling.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            RollbarHelper.ConfigureRollbarSingleton();
            RollbarHelper.RegisterForGlobalExceptionHandling();
            // Exceptions that reach the Android runtime are wrapped and logged as critical through
            // a blocking logger that waits up to 10 seconds, so the report can go out before the
            // process ends.
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (sender, args) =>
            {
                ApplicationException exception = new ApplicationException("AndroidEnvironment_UnhandledExceptionRaiser", args.Exception);
                Rollbar.RollbarLocator.RollbarInstance
                .AsBlockingLogger(TimeSpan.FromSeconds(10))
                .Critical(exception);
            };
            // Must be set before base.OnCreate and LoadApplication so the Forms renderers inflate
            // these tab and toolbar layouts.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Dalvotra.Droid.Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Dalvotra.Droid.Resource.Layout.Toolbar;
            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
         
            AuthenticationConfiguration.Init(this, savedInstanceState);
            // The resolver is a lambda evaluated only when fingerprint authentication runs, so
            // initializing CrossCurrentActivity on the next line is early enough.
            Plugin.Fingerprint.CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            Xamarin.FormsMaps.Init(this, savedInstanceState);
            MobileBarcodeScanner.Initialize(Application);

            Rg.Plugins.Popup.Popup.Init(this, savedInstanceState);

            UserDialogs.Init(this);

            // Created before LoadApplication so shared code started by App can already use
            // BLEManager.bleCentral.
            BLEManager.bleCentral = new BLECentralController();

            LoadApplication(new App());

            //Permisisons For Location
            var permissions = new string[] { Android.Manifest.Permission.BluetoothAdmin, Android.Manifest.Permission.Bluetooth, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };
            // Uses request code 0; the user's answers arrive in OnRequestPermissionsResult above.
            AndroidX.Core.App.ActivityCompat.RequestPermissions(this, permissions, 0);

            //Fixed keyboard overlap
            this.Window.SetSoftInputMode(SoftInput.AdjustPan);

            Instance = this;
        }
        // With no popup open the normal back behaviour runs; otherwise the press is ignored here.
        public override void OnBackPressed()
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0)
            {
                base.OnBackPressed();
            }
        }
    }


    [Application]
    public class MainApplication : Android.App.Application
    {

        /// <summary>
        /// Constructor Android uses when it creates the managed Application from its native handle;
        /// it needs no body.
        /// </summary>
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {

        }
        public override void OnCreate()
        {
            base.OnCreate();

            //Versions after O (26) require channel registration.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
            }

			//Handle notification when app is closed here
			FirebasePushNotificationManager.Initialize(this, false);

            // The handler only writes a debug line; nothing else is done with received
            // notifications here.
            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
            	System.Diagnostics.Debug.WriteLine("Received");
            };
        }
    }
}
