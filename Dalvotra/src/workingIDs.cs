namespace Dalvotra
{
    /// <summary>
    /// The app's client id and secret, for a new service access token (AccountPage.Appearing.cs).
    /// Each method asks IAuth.auth (client credentials) for it, as the menu renews the token
    /// (Menu.Appearing.cs); a failure comes back as access_token "failed". The three names are the
    /// three cases of the caller: the stored token was refused, checking it failed, there is none.
    /// </summary>
    public class workingIDs
    {
        public string id { get; set; }
        public string secret { get; set; }

        public tokenResponse ResetTogoToken()
        {
            return Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret);
        }

        public tokenResponse ResetDalvotraToken()
        {
            return Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret);
        }

        public tokenResponse TestDalvotraEndPoint()
        {
            return Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret);
        }
    }
}
