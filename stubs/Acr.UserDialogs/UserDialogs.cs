// Stand-in for the Acr.UserDialogs package (not served): only the members Dalvotra calls.
// The loading indicator is kept as state (LoadingTitle) for the headless phone to show.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        // The title of the loading indicator on screen, or null when none is shown.
        string LoadingTitle { get; }
        void Loading(string title);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new LoadingState();

        class LoadingState : IUserDialogs
        {
            volatile string title;

            public string LoadingTitle => title;

            public void Loading(string title) => this.title = title ?? "";

            public void HideLoading() => title = null;
        }
    }
}
