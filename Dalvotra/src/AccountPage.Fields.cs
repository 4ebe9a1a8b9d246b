using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace Dalvotra
{
    /// <summary>
    /// The fields of the account page. There is no AccountPage.xaml: InitializeComponent
    /// (AccountPage.xaml.cs) creates stack, grid, layout and contentstack, and the constructor
    /// (AccountPage.xaml.g.cs) creates the rest; the other parts use them.
    /// </summary>
    public partial class AccountPage : ContentPage
    {
        StackLayout stack;
        Grid grid;
        Grid layout;
        StackLayout contentstack;

        StackLayout loginstack;
        Label LblErrorMsg;
        Label signInLabel;
        Entry userEntry;
        Entry passwordEntry;
        SfCheckBox checkbox;
        SfCheckBox showPassword;
        Label forgotLabel;
        Label createAccount;
        Label enterEmailResetLabel;
        Entry forgotEmailEntry;
        Button ContinueButton1;
        Grid buttongrid;
        Grid buttongrid1;
        Label WaitingLabel;
        ActivityIndicator activityIndicator;
        Label SuccessLabel;
        ImageButton DalvotraLoginButton;
        ImageButton TogoLoginButton;
        StackLayout notLoggedInLayout;
        Label LoggedInLabel;
        Label findLabel;
        Label registerLabel;
        Label logoutLabel;
        StackLayout loggedInLayout;

        string imagePath;

        /// <summary>
        /// The constructor's arguments. OnAppearing (AccountPage.Appearing.cs) goes on to the page the
        /// NavigateTo flags name once the user is signed in; isStartUp makes Back close the app.
        /// </summary>
        ConnectInformation connectInfoProp;
        bool NavigateToCodeScan;
        bool NavigateToBluetooth;
        bool NavigateToStartUp;
        bool isStartUp;
        string MacAddress;
        string model;
        bool internetPopup;

        /// <summary>
        /// The page's tap lock: a guarded handler sets it and a timer clears it again.
        /// </summary>
        bool ButtonClicked;

        /// <summary>
        /// "Keep Me Signed In"; the sign-in sends it as remember_me.
        /// </summary>
        bool rememberMe;

        /// <summary>
        /// The authenticator of the provider sign-in that is under way (AccountPage.Login.cs).
        /// </summary>
        CustomOAuth2Authenticator authenticator;

        // AccountPage.Tokens.cs reads and clears the NavigateTo flags under these names.
        bool codeScan { get => NavigateToCodeScan; set => NavigateToCodeScan = value; }
        bool bluetooth { get => NavigateToBluetooth; set => NavigateToBluetooth = value; }
        bool startUp { get => NavigateToStartUp; set => NavigateToStartUp = value; }
    }
}
