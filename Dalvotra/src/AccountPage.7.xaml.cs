/*
 * Runs the login and forgot-password flows of AccountPage. loginServer picks a path from
 * login_type.SelectedIndex. Index 2 checks a registration number and goes through
 * LoginServerBackground, and index 1 sends a username and password to IServerLogin.ServerLogin.
 * Every server reply carries a message that is either a known error code or anything else. A known
 * code is shown in error_message or as a short alert. Anything else counts as success, and the
 * message and type are stored in accessTokenUsernames and accessTokenTypes before the caller's
 * Action runs. The loading dialog is shown once at the start and each branch hides it, while the
 * Action passed in carries the navigation and tab changes.
 */
using System;
using System.Threading.Tasks;
using Rollbar;
using Syncfusion.SfChart.XForms;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// This method is async void, so callers cannot await it or see its exceptions; it ends by
        /// navigating or by leaving a message on screen. Clearing error_message first matters
        /// because the check further down treats any leftover text as a failed login.
        /// </summary>
        private async void loginServer()
        {
            error_message.Text = "";

            await Task.Run(() => UserDialogs.Instance.Loading("Logging in..."));
            // Only index 2 and index 1 are accepted login types; any other index hides the loading
            // dialog and does nothing.
            switch (login_type.SelectedIndex) {
                case 2:
                    //Persist validation and use it for identity logins..
                    if (SetValidRegistrationNumber(usnr_login_email_id.Text))
                    {

                        // bc runs only after LoginServerBackground accepts the unit. It then
                        // validates again through bc_Load, which picks its own login call from the
                        // same SelectedIndex.
                        Action bc = () =>
                        {
                            bc_Load(usnr_login_email_id.Text, usnr_identity_password.Text);
                            VersionChecker.AirVersionChecker();
                        };
                        // Passing the same text twice makes the entered serial number act as the
                        // customer ID too.
                        await LoginServerBackground(usnr_login_email_id.Text, usnr_login_email_id.Text, usnr_identity_password.Text, bc);
                    }
                    else
                    {
                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                        return;
                    }

               // Index 2 always returns here and never reaches the username and password login
               // below.
               return;
                case 1:
                    break;
                default:
                    //If it doesn't validate with anything return..
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    return;
            }

            // An error already on screen stops the login before any request is sent.
            if (error_message.Text != "")
            {
                await Task.Run(() => UserDialogs.Instance.HideLoading());
                return;
            }

            // This is the index 1 path: plain username and password taken from login_user and
            // login_pass.
            LoginServer loginserver = new LoginServer {
                username = login_user.Text,
                password = login_pass.Text
            };

            // ServerLogin runs on a worker thread. Its message field holds either an error code
            // or, on success, the value saved as accessTokenUsernames.
            var response = await Task.Run(() => DependencyService.Get<IServerLogin>().ServerLogin(loginserver));

            switch (response.message)
            {
                // An unreachable server still leads to the event list, and offlineAction enables
                // the tabs and shows profile and equipment just as a real login does, but no token
                // fields are updated.
                case "Unable to reach server.":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    Action offlineAction = async () =>
                    {
                        await Navigation.PushAsync(new EventListView());
                        tabview.enableTab();
                        profile.Tab.IsVisible = true;
                        equipment.Tab.IsVisible = true;
                    };
                    Action openEvent = async () =>
                    {
                        await Navigation.PushAsync(new EventListView());
                    };
                    // passWithEvent receives both actions and chooses between them. openEvent only
                    // pushes the list, while offlineAction also enables and shows the tabs.
                    await passWithEvent("openEvent", openEvent, offlineAction);
                    VersionChecker.AirVersionChecker();
                    break;
                // Each known error code hides the loading dialog and shows a short toast, and the
                // user stays on this page.
                case "user_has_been_locked":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    await Task.Run(() => Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("Account is locked."));
                    break;
                case "email not confirmed":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    await Task.Run(() => Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("Email is not confirmed."));
                    break;
                case "invalid_username_or_password":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    await Task.Run(() => Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("Invalid username or password."));
                    break;
                case "invalid_request":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    await Task.Run(() => Xamarin.Forms.DependencyService.Get<IMessage>().ShortAlert("Invalid Email or Username."));
                    break;
                // Any message that is not one of the cases above counts as success, so a new
                // server error string would be stored as a token. New codes have to be added as
                // cases above this default.
                default:
                    accessTokenUsernames = response.message;
                    accessTokenTypes = response.type;                    
                    Action act = async () => 
                    {
                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                        await Navigation.PushAsync(new EventListView());
                        tabview.enableTab();
                        profile.Tab.IsVisible = true;
                        equipment.Tab.IsVisible = true;
                    };
                    Action openEvent2 = async () =>
                    {
                        await Navigation.PushAsync(new EventListView());
                    };
                    await passWithEvent("openEvent", openEvent2, act);//Check to see if they dont have an event
                    // enableTab runs here as well as inside act, so the tabs are enabled whichever
                    // action passWithEvent runs.
                    tabview.enableTab();
                    VersionChecker.AirVersionChecker();
                    break;
            }
        }
        /// <summary>
        /// Sends a reset request for the text in login_forgot_email. Empty input sets
        /// error_message. Non-empty input that fails checkValidEmail returns at once, with the
        /// error label and border handed to checkValidEmail for its own feedback.
        /// </summary>
        private async void forgotPasswordServer() {

            LoginServer forgotLogin = new LoginServer {
                username = ""
            };

            // Only input accepted by checkValidEmail is copied into forgotLogin.username.
            if (checkValidEmail(login_forgot_email.Text, forgot_email_error_message, email_border_color))
            {
                if (login_forgot_email.Text != "") 
                {
                    if (forgotLogin.username == "")
                    {
                        forgotLogin.username = login_forgot_email.Text;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(login_forgot_email.Text))
            {
                return;
            }

            // This point is reached only with valid or empty input, and empty input stops here
            // with a message.
            if (string.IsNullOrEmpty(login_forgot_email.Text)) {
                error_message.Text = "Email/Username is empty.";
                return;
            }

            UserDialogs.Instance.Loading("Sending Email...");
            RegisterUserErrorMsg errorMsg = await Task.Run(() => DependencyService.Get<IServerLogin>().ForgotPassword(forgotLogin));
            // Only the default arm returns early and turns forgotPasswordButton back on. Both a
            // sent reset and request_failed fall through to clear the login fields and pop to the
            // root page.
            switch (errorMsg.response) {
                case "Reset Password Sent.":
                    break;
                case "request_failed":
                    await Task.Delay(0);
                    // A timeout is reported to Rollbar and to ErrorHandling, then leaves the page
                    // the same way a sent reset does.
                    Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Error: " + "Asking to receive a new temporary password timed out.");
                    ErrorHandling.AccountErrorHandling("Asking to receive a new temporary password timed out.");
                    break;
                default:
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    forgotPasswordButton.IsEnabled = true;
                    ErrorHandling.AccountErrorHandling("Forgot Password Error: " + errorMsg.response.ToString());
                    return;
            }
            // The credentials are cleared before PopToRootAsync, so the login form is empty when
            // it is shown again.
            login_user.Text = "";
            login_pass.Text = "";
            await Task.Run(() => UserDialogs.Instance.HideLoading());
            await Navigation.PopToRootAsync(true);
        }
        /// <summary>
        /// Identity login with id, secret and a token; when called from bc_Load, the token argument
        /// is the serial number. Known error codes set error_message, and any other message is
        /// stored as the access token before act runs. An unreachable server also runs act, without
        /// touching the token fields, so act works with whatever values they held before.
        /// </summary>
        public async Task LoginServerWithDalvotraEmailAsync(string id, string secret, string token, Action act)
        {                 
            // The loading dialog is hidden before the request, so no spinner shows while
            // identityAuth runs; each case hides it again.
            await Task.Run(() => UserDialogs.Instance.HideLoading());
            tokenResponse response = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().identityAuth(id, secret, token));

            switch (response.message)
            {
                case "Unable to reach server.":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    act();
                    break;
                case "invalid_username":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Email does not exist.";
                    break;
                case "invalid_password":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Invalid password..";
                    break;
                case "request_failed":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Request failed.";
                    break;
                case "confirm_email":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Confirm email address before logging in.";
                    break;
                case "user_lockout":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Account is locked. Please contact support.";
                    break;
                default:
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    accessTokenUsernames = response.message;
                    accessTokenTypes = response.type;
                    act();
                    break;
            }
        }
        /// <summary>
        /// Unit login that authenticates the serial number through IAuth.auth and maps the reply
        /// the same way LoginServerWithDalvotraEmailAsync does. On request_failed it tries the
        /// other two auth calls in an order set by login_type.SelectedIndex, and as a last step
        /// ServerLogin with the page's username and password. act runs on any reply treated as
        /// success and also for an unregistered unit.
        /// </summary>
        public async Task LoginServerBackground(string serial_number, string customer_id, string password, Action act) { 
            string id = serial_number; 
            string secret = "<CLIENT_SECRET>"; 
            // accessToken is read once here and passed to every identityAuth retry below.
            string token = accessToken; 


            tokenResponse response = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret));

           switch (response.message) {
                case "invalid_authentication_code":   
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Dalvotra Serial Number Is Incorrect."; 
                    break;
                case "authentication_failed":  
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Cannot Reach Dalvotra Server.";  
                    break;
                case "invalid_customer_id":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Customer ID Is Incorrect.";
                    break;
                // An unregistered unit is not treated as an error: serial number and customer ID
                // are stored in Validation.ValidationData and act still runs.
                case "unit_unregistered":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    Validation.ValidationData.Serialnumber = serial_number;
                    Validation.ValidationData.Customerid = customer_id;
                    act();
                    break;
                case "invalid_password":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Password Is Incorrect";
                    Console.Write("Password is incorrect : " + response.message.ToString());
                    break;
                case "invalid_username":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Username Is Incorrect.";
                    Console.Write("Username is Incorrect : " + response.message.ToString());
                    break;

                case "error":
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    error_message.Text = "Failed.";
                    break;

                // Fallback chain. For index 2, identityAuth is tried first. If it returns
                // request_failed, auth is tried; a second request_failed sets backup and leads to
                // ServerLogin. If auth returns invalid_customer_id instead, backup stays false and
                // the chain stops.
                case "request_failed":
                    // This arm sets error_message before the loading dialog is hidden; the inner
                    // calls hide it.
                    error_message.Text = "Failed.";
                    switch (login_type.SelectedIndex) { 
                        case 2:
                            {
                                // backup becomes true only when both retries return
                                // request_failed, and only then is ServerLogin tried.
                                bool backup = false;
                                tokenResponse responses = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().identityAuth(id, secret, token));
                                switch (responses.message) {
                                    // C# picks default only when no case matches, so the default
                                    // written first does not hide the request_failed case below
                                    // it.
                                    default:
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        accessTokenUsernames = responses.message;
                                        accessTokenTypes = responses.type;
                                        act();
                                        Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful IdentityLogin: " + "responses");
                                        break;
                                    case "request_failed":
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());

                                        error_message.Text = "Request Failed.";

                                        tokenResponse responser = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret));
                                        switch (responser.message) {
                                            default:
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                accessTokenTypes = responser.type;
                                                accessTokenUsernames = responser.message;
                                                act();
                                                Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful Login: " + "responser");
                                                break;
                                            case "invalid_customer_id": 
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                error_message.Text = "Customer ID is incorrect!";
                                                break;

                                            case "request_failed":
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                error_message.Text = "Request failed.";
                                                backup = true;
                                                break;   
                                        }
                                    break;
                                }

                                // Leaves the index 2 block unless both retries failed with
                                // request_failed.
                                if (!backup) break;
                                //Instant Failed Backup
                                LoginServer loginserver = new LoginServer
                                {
                                    username = login_user.Text,
                                    password = login_pass.Text
                                };
                                // The last fallback stores whatever ServerLogin returns and runs
                                // act without checking its message.
                                tokenResponse responsex = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IServerLogin>().ServerLogin(loginserver));
                                accessTokenTypes = responsex.type;
                                accessTokenUsernames = responsex.message;
                                act();
                            }
                            break;
                        // Index 1 and the default index share one order: auth is retried first,
                        // then identityAuth, then ServerLogin.
                        case 1:
                            {
                                bool backup = false;
                                // The retry repeats the same auth(id, secret) call whose request
                                // just failed.
                                tokenResponse responser = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret));
                                switch (responser.message) {
                                    default:
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        accessTokenUsernames = responser.message;
                                        accessTokenTypes = responser.type;
                                        act();
                                        Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful Login: " + "responser");
                                        break;
                                    case "invalid_customer_id": 
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        error_message.Text = "Customer ID is incorrect!";
                                        break;

                                    case "request_failed":
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        error_message.Text = "Request failed.";

                                        tokenResponse responsex = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().identityAuth(id, secret, token));
                                        switch (responsex.message) {
                                            default:
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                accessTokenUsernames = responsex.message;
                                                accessTokenTypes = responsex.type;
                                                act();
                                                Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful IdentityLogin: " + "responsex");
                                                break;
                                            case "request_failed":
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                error_message.Text = "Request Failed.";
                                                backup = true;
                                                break;   
                                        }
                                    break;
                                }
                                // Same gate as for index 2: ServerLogin is reached only after two
                                // request_failed replies.
                                if (!backup) break;
                                //Instant Failed Backup
                                LoginServer loginserver = new LoginServer
                                {
                                    username = login_user.Text,
                                    password = login_pass.Text
                                };
                                tokenResponse responses = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IServerLogin>().ServerLogin(loginserver));
                                accessTokenTypes = responses.type;
                                accessTokenUsernames = responses.message;
                                act();
                            }
                            break;
                        // Same steps as index 1, so a change to either block has to be made in
                        // both.
                        default:
                            {
                                bool backup = false;
                                tokenResponse responser = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().auth(id, secret));
                                switch (responser.message) {
                                    default:
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        accessTokenTypes = responser.type;
                                        accessTokenUsernames = responser.message;
                                        act();
                                        Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful Login: " + "responser");
                                        break;
                                    case "invalid_customer_id": 
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        error_message.Text = "Customer ID is incorrect!";
                                        break;

                                    case "request_failed":
                                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                                        error_message.Text = "Request failed.";
                                        tokenResponse responsex = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IAuth>().identityAuth(id, secret, token));
                                        switch (responsex.message) {
                                            default:
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                accessTokenUsernames = responsex.message;
                                                accessTokenTypes = responsex.type;
                                                act();
                                                Rollbar.RollbarLocator.RollbarInstance.Info("AccountPage Failed Successful IdentityLogin: " + "responsex");
                                                break;
                                            case "request_failed":
                                                await Task.Run(() => UserDialogs.Instance.HideLoading());
                                                error_message.Text = "Request Failed.";
                                                backup = true;
                                                break;   
                                        }
                                    break;
                                }

                                if (!backup) break;
                                //Instant Failed Backup
                                LoginServer loginserver = new LoginServer
                                {
                                    username = login_user.Text,
                                    password = login_pass.Text
                                };
                                tokenResponse responses = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IServerLogin>().ServerLogin(loginserver));
                                accessTokenTypes = responses.type;
                                accessTokenUsernames = responses.message;
                                act();
                            }
                            break;
                        
                    }
                    
                break;
                // Any other message from the first auth call, a successful one included, is stored
                // as the token and act runs.
                default:
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    accessTokenTypes = response.type;
                    accessTokenUsernames = response.message;
                    act();
                break;
           }

 

            return;
        }
        void LoggedIn() {

        }
        /// <summary>
        /// Second stage of the index 2 login, run as the action that LoginServerBackground calls.
        /// It checks serial number and password with ValidateCustomerID and, when they pass, logs
        /// in again with an action that opens MainPage.
        /// </summary>
        async void bc_Load(string serial_number, string password)
        {
            bool logins = await ValidateCustomerID(serial_number, password);
            if (logins is true)
            { 
                // act is set to null first so the lambda can call itself, because C# does not let
                // a local be used inside its own initializer.
                Action act = null;
                act = async () => { 
                    UserDialogs.Instance.Loading("Loading...");
                    await Navigation.PushAsync(new MainPage());
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    tabview.enableTab();
                    // Unlike the event-list paths in loginServer, this path hides the profile and
                    // equipment tabs.
                    profile.Tab.IsVisible = false;
                    equipment.Tab.IsVisible = false;

                    // passWithEvent gets act for both choices, so either one runs this whole
                    // lambda again, including another push of MainPage.
                    await passWithEvent("openEvent", act, act);

                    tabview.enableTab();
                };
                // Index 1 uses the identity login with the serial number as token. Every other
                // index repeats LoginServerBackground with the serial number as both serial and
                // customer ID; this includes 2, the index that leads here from loginServer.
                switch (login_type.SelectedIndex) {
                    case 1:
                        await LoginServerWithDalvotraEmailAsync(login_user.Text, login_secret.Text, serial_number, act);
                        await Task.Run(() => UserDialogs.Instance.HideLoading());
                    break;
                default:
                    await LoginServerBackground(serial_number, serial_number, password, act);
                    await Task.Run(() => UserDialogs.Instance.HideLoading());
                    break;
                }
            }
            else { 
                // A serial number rejected by ValidateCustomerID only sets this message, and no
                // login call is made.
                error_message.Text = "Dalvotra Serial Number Is Incorrect."; 
            }
        }
    }
}
