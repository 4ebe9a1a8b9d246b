namespace Dalvotra
{
    /// <summary>
    /// The authetication for the oauth2 plugin
    /// </summary>
    public class AuthenticationState
    {
        /// <summary>
        /// One static instance shared across the app; setting it replaces any earlier
        /// authenticator.
        /// </summary>
        public static CustomOAuth2Authenticator Authenticator;
        
    }
}
