// Stand-in for AndroidX.Core (not served): only the members Dalvotra calls. The phone grants every
// permission (as the Plugin.Permissions stand-in does).
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // The answer comes back later on the main thread, through the activity's OnRequestPermissionsResult.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Permission.Granted).ToArray();
            HeadlessPlatform.BeginInvokeOnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}
