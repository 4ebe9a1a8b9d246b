using System;
using Xamarin.Auth;

namespace Dalvotra
{
    /// <summary>
    /// The OAuth2 authenticator of the provider ("Togo") sign-in. The sign-in page opens in the
    /// phone's browser; its redirect to com.dalvotracompany.DalvotraDashboard:/oauth2redirect comes
    /// back through the Android URLInterceptorActivity, which hands the URL to OnPageLoading of the
    /// authenticator kept in AuthenticationState.Authenticator.
    /// </summary>
    public class CustomOAuth2Authenticator : OAuth2Authenticator
    {
        public CustomOAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : base(clientId, scope, authorizeUrl, redirectUrl, getUsernameAsync, isUsingNativeUI)
        {
        }
    }
}
