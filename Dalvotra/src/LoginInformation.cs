using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    /// <summary>
    /// Used in the XAML bindings context.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class LoginInformation
    {
        public string _password;
        /// <summary>
        /// The provider sign-in (AccountPage.Login.cs) carries the provider's access token and
        /// the app's client id and secret here; the side menu reads token from App.user.
        /// </summary>
        public string token;
        public string id;
        public string secret;

        public LoginInformation()
        {
        }
        

        /// <summary>
        /// Keeps the given password as is for binding; no check is made on it.
        /// </summary>
        public LoginInformation(string password)
        {
            this._password = password;
          
        }
    }
}
