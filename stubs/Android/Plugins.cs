// Stand-in for the Android entry points of the plugins Dalvotra uses (Xamarin.Auth,
// Plugin.Permissions, Plugin.CurrentActivity, Plugin.Fingerprint, ZXing.Net.Mobile,
// Rg.Plugins.Popup, Acr.UserDialogs, Plugin.FirebasePushNotification; not served): only the
// members Dalvotra calls. Where the plugin's own stand-in already has the class, the Android
// method is added to it as a static extension member (C# 14).
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Auth.Presenters.XamarinAndroid
{
    public static class AuthenticationConfiguration
    {
        // The portable presenter needs nothing from the activity here.
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        // The phone grants every permission at once (see CrossPermissions), so no request waits
        // for these results.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static Func<Activity> currentActivityResolver;

        public static void SetCurrentActivityResolver(Func<Activity> resolver)
        {
            currentActivityResolver = resolver;
        }
    }
}

// Imported by 002 without anything used from it.
namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
    }
}

namespace ZXing.Mobile
{
    public static class MobileBarcodeScannerAndroid
    {
        extension(MobileBarcodeScanner)
        {
            // The stand-in camera needs no application context.
            public static void Initialize(global::Android.App.Application app)
            {
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        // Popups are pages kept by PopupNavigation; there is no Android view to set up.
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

namespace Acr.UserDialogs
{
    public static class UserDialogsAndroid
    {
        extension(UserDialogs)
        {
            // The loading indicator is state read by the headless phone; it needs no activity.
            public static void Init(Activity activity)
            {
            }
        }
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static string DefaultNotificationChannelId { get; set; }
        public static string DefaultNotificationChannelName { get; set; }

        // No push service reaches this phone: nothing to register with.
        public static void Initialize(Context context, bool resetToken)
        {
        }
    }
}
