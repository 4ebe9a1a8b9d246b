// Stand-in for the Xamarin.Auth package (not served): only the members Dalvotra calls.
// OAuth2Authenticator reads the sign-in result from the redirect URL it is given (OnPageLoading);
// there is no browser here, so the presenter reports the sign-in as cancelled.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Account
    {
        internal Account(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account) => Account = account;
        public Account Account { get; }
        public bool IsAuthenticated => Account != null;
    }

    public class AuthenticatorErrorEventArgs : EventArgs
    {
        public AuthenticatorErrorEventArgs(string message) => Message = message;
        public string Message { get; }
    }

    public class OAuth2Authenticator
    {
        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
        }

        public OAuth2Authenticator(string clientId, Uri authorizeUrl, Uri redirectUrl, string responseType)
            : this(clientId, "", authorizeUrl, redirectUrl)
        {
        }

        internal Uri AuthorizeUrl { get; }
        internal Uri RedirectUrl { get; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        // The browser reached url. A redirect back to RedirectUrl ends the sign-in: with an
        // "error" parameter it raises Error, with an "access_token" it raises Completed with the
        // parameters (query and fragment) as the account's properties.
        public virtual void OnPageLoading(Uri url)
        {
            if (url == null || RedirectUrl == null ||
                !url.GetLeftPart(UriPartial.Path).Equals(RedirectUrl.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
                return;
            var values = new Dictionary<string, string>();
            AddParameters(url.Query, values);
            AddParameters(url.Fragment, values);
            if (values.TryGetValue("error", out var error))
                OnError(values.TryGetValue("error_description", out var description) ? description : error);
            else if (values.ContainsKey("access_token"))
                OnSucceeded(new Account(values));
        }

        internal void OnCancelled() => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));

        void OnSucceeded(Account account) => Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));

        void OnError(string message) => Error?.Invoke(this, new AuthenticatorErrorEventArgs(message));

        static void AddParameters(string part, Dictionary<string, string> values)
        {
            foreach (var pair in part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                string value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                values[key] = value;
            }
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        // There is no browser or sign-in service here: the sign-in ends as if the user cancelled.
        public void Login(OAuth2Authenticator authenticator)
        {
            Console.WriteLine("Xamarin.Auth stand-in: no browser for sign-in at " + authenticator.AuthorizeUrl + "; reported as cancelled.");
            authenticator.OnCancelled();
        }
    }
}
