namespace Dalvotra
{
    /// <summary>
    /// App-wide sign-in state. The side menu (Menu.cs) sets loggedIn from the user token each time
    /// a UserTokenMessage arrives.
    /// </summary>
    public static class SiteState
    {
        public static bool loggedIn;
    }
}
