/*
 * Receives the OAuth redirect for the app's custom scheme and passes its URI to the stored
 * Xamarin.Auth authenticator to finish sign-in. It then returns to MainActivity and closes itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Auth;


namespace Dalvotra.Droid
{ 
    /// <summary>
    /// NoHistory keeps this activity out of the back stack once the user moves on.
    /// </summary>
    [Activity(Label = "URLInterceptorActivity", NoHistory = true, LaunchMode = LaunchMode.SingleTop)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataSchemes = new[] { "com.dalvotracompany.DalvotraDashboard" }, DataPath = "/oauth2redirect")]
    public class URLInterceptorActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var uri_android = new System.Uri(Intent.Data.ToString());
            AuthenticationState.Authenticator.OnPageLoading(uri_android);

            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop with SingleTop reuses an existing MainActivity and removes activities above
            // it, instead of starting a new copy.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);

            Finish();
        }
    }
}
