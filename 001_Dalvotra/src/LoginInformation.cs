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
        /// Keeps the given password as is for binding; no check is made on it.
        /// </summary>
        public LoginInformation(string password)
        {
            this._password = password;
          
        }
    }
}
