#pragma warning disable 1591

namespace Dalvotra {
    using Rg.Plugins.Popup.Services;
    using Syncfusion.XForms.Buttons;
    using System;
    using Dalvotra.Utility;
    using Dalvotra.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\AccountPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AccountPage : global::Xamarin.Forms.ContentPage {
        
        public AccountPage(global::Dalvotra.ConnectInformation connectInformation, bool codeScan, bool bluetooth, string MacAddress=null, string model=null, bool startUp=false, bool internetPopup=false) {
            try {
                this.InitializeComponent();
                this.NavigateToCodeScan = codeScan;
                this.NavigateToBluetooth = bluetooth;
                this.NavigateToStartUp = startUp;
                this.rememberMe = false;
                this.connectInfoProp = connectInformation;
                this.isStartUp = startUp;
                this.MacAddress = MacAddress;
                this.model = model;
                this.internetPopup = internetPopup;
                imagePath = "Dalvotra.images.";
                this.BackgroundImageSource = "Background960x1440.png";
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.60, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");
                App.MasterDetailPage.IsGestureEnabled = false;
                App.MasterDetailPage.IsPresented = false;
                var logo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1,
                };
                ButtonClicked = true;
                var togoLogo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                var touchView = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };
                var backButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1,
                };
                grid.Children.Add(logo, 2, 0);
                // if navigated to .cs page via StartUp, remove the back button
                if (!startUp) {
                    grid.Children.Add(touchView, 0, 0);
                    grid.Children.Add(backButton, 0, 0);
                }
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += this.backButtonClicked;
                backButton.GestureRecognizers.Add(tapGestureRecognizer);
                touchView.GestureRecognizers.Add(tapGestureRecognizer);
                var accountText = new Label
                {
                    Text = "Account",
                    FontSize = App.fontSize + 5,
                    TextColor = Color.FromHex("#565656"),
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                var account = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Account.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                var line = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue()
                };
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                layout.Children.Add(accountText, 0, 1);
                layout.Children.Add(account, 0, 2);
                layout.Children.Add(line, 1, 4);
                Grid.SetColumnSpan(accountText, 6);
                Grid.SetColumnSpan(account, 6);
                Grid.SetColumnSpan(line, 4);
                var accessNeededTitle = new Label
                {
                    Text = "Account Access Needed",
                    FontSize = App.fontSize,
                    TextColor = Color.FromHex("#565656"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 30),
                };
                
                // LoginStuff
                var value = new StackLayout();
                value.BackgroundColor = Color.White;
                value.VerticalOptions = LayoutOptions.FillAndExpand;
                value.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.loginstack = value;
                var label = new Label
                {
                    TextColor = Color.Red,
                    FontSize = App.fontSize,
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                };
                this.LblErrorMsg = label;
                // sign in label
                var label0 = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    Text = "Sign in to your account",
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                };
                label0.FontSize = App.fontSize + 5;
                this.signInLabel = label0;
                // username
                var entry = new Entry();
                entry.Placeholder = "Enter username (email address)";
                entry.IsPassword = false;
                entry.IsTextPredictionEnabled = false;
                entry.IsSpellCheckEnabled = false;
                entry.Keyboard = Keyboard.Default;
                entry.TextColor = Color.FromHex("#565656");
                entry.HorizontalOptions = LayoutOptions.FillAndExpand;
                entry.BackgroundColor = Color.White;
                this.userEntry = entry;
                // sign in password
                var entry0 = new Entry();
                entry0.Placeholder = "Enter account password";
                entry0.IsPassword = true;
                entry0.IsTextPredictionEnabled = false;
                entry0.IsSpellCheckEnabled = false;
                entry0.Keyboard = Keyboard.Default;
                entry0.TextColor = Color.FromHex("#565656");
                entry0.HorizontalOptions = LayoutOptions.FillAndExpand;
                entry0.BackgroundColor = Color.White;
                this.passwordEntry = entry0;
                // sign in checkboxes
                var box = new SfCheckBox
                {
                    Text = "Keep Me Signed In",
                    IsChecked = false,
                    IsVisible = true,
                    CheckedColor = DalvotraColors.DalvotraBlue(),
                    Margin = new Thickness(0, 5, 15, 0),
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                this.checkbox = box;
                this.checkbox.StateChanged += this.StateChanged;
                var box0 = new SfCheckBox
                {
                    Text = "Show Password",
                    IsChecked = false,
                    IsVisible = true,
                    CheckedColor = DalvotraColors.DalvotraBlue(),
                    Margin = new Thickness(0, 5, 15, 0),
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                this.showPassword = box0;
                this.showPassword.StateChanged += this.StateChanged1;
                // forgot password
                var label1 = new Label
                {
                    Text = "Forgot Password?",
                    TextColor = Color.Blue,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                };
                label1.FontSize = App.fontSize - 6;
                this.forgotLabel = label1;
                // don't have an acc
                var label2 = new Label
                {
                    Text = "Don't have an account? Create one",
                    TextColor = Color.Blue,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextDecorations = TextDecorations.Underline,
                };
                label2.FontSize = App.fontSize - 2;
                this.createAccount = label2;
                var gesture = new TapGestureRecognizer();
                gesture.Tapped += this.loginClick;
                this.createAccount.GestureRecognizers.Add(gesture);
                // forgot pass
                var label3 = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    Text = "Enter email to reset your password",
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 10),
                };
                label3.FontSize = App.fontSize + 5;
                this.enterEmailResetLabel = label3;
                // forgot password email entry
                var entry1 = new Entry();
                entry1.Placeholder = "Enter username (email address)";
                entry1.FontSize = App.fontSize;
                entry1.IsPassword = false;
                entry1.IsTextPredictionEnabled = false;
                entry1.IsSpellCheckEnabled = false;
                entry1.Keyboard = Keyboard.Default;
                entry1.TextColor = Color.FromHex("#565656");
                entry1.BackgroundColor = Color.White;
                this.forgotEmailEntry = entry1;
                var signInButton = new Button
                {
                    Text = "Sign In",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                signInButton.FontSize = App.fontSize;
                // reset pass
                var button = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                this.ContinueButton1 = button;
                var resetButton = new Button
                {
                    Text = "Reset Password",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                var cancel = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10),
                };
                // for layout of signin button
                this.buttongrid = new Grid();
                this.buttongrid.Padding = new Thickness(20, 10, 20, 0);
                this.buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                this.buttongrid.Children.Add(signInButton, 0, 2, 0, 1);
                // for layout of forgot password buttons
                this.buttongrid1 = new Grid();
                this.buttongrid1.Padding = new Thickness(20, 10, 20, 0);
                this.buttongrid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                this.buttongrid1.Children.Add(resetButton, 1, 0);
                this.buttongrid1.Children.Add(cancel, 0, 0);
                // waiting label
                var label4 = new Label
                {
                    Text = "Signing in...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };
                this.WaitingLabel = label4;
                // activity indicator
                var indicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };
                this.activityIndicator = indicator;
                // success label
                var label5 = new Label
                {
                    Text = "You have successfully signed in!",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };
                this.SuccessLabel = label5;
                // add children to stack layout
                this.loginstack.Children.Add(this.LblErrorMsg);
                this.loginstack.Children.Add(this.signInLabel);
                this.loginstack.Children.Add(this.userEntry);
                this.loginstack.Children.Add(this.passwordEntry);
                this.loginstack.Children.Add(this.showPassword);
                this.loginstack.Children.Add(this.checkbox);
                this.loginstack.Children.Add(this.buttongrid);
                this.loginstack.Children.Add(this.createAccount);
                this.loginstack.Children.Add(this.forgotLabel);
                var tapGestureRecognizer1 = new TapGestureRecognizer();
                tapGestureRecognizer1.Tapped += this.forgotPass;
                this.forgotLabel.GestureRecognizers.Add(tapGestureRecognizer1);
                resetButton.Clicked += this.accountResetButtonClicked;
                this.ContinueButton1.Clicked += this.CancelCreateClickedMethod;
                cancel.Clicked += this.CancelCreateClickedMethod;
                var button0 = new ImageButton();
                button0.Source = ImageSource.FromResource(imagePath + "DalvotraSignInButton.png");
                button0.VerticalOptions = LayoutOptions.Center;
                button0.HorizontalOptions = LayoutOptions.Center;
                button0.Margin = new Thickness(20, 10, 20, 0);
                this.DalvotraLoginButton = button0;
                var button1 = new ImageButton();
                button1.Source = ImageSource.FromResource(imagePath + "TogoSignInButton.png");
                
                button1.VerticalOptions = LayoutOptions.Center;
                button1.HorizontalOptions = LayoutOptions.Center;
                button1.Margin = new Thickness(20, 10, 20, 150);
                this.TogoLoginButton = button1;
                // LoginStuff
                // do not logged in
                var versionLabel = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 5, 0),
                    TextColor = DalvotraColors.DalvotraBlue(),
                    Text = GridPage.versionNumber,
                    FontSize = App.fontSize - 4,
                };
                var value0 = new StackLayout();
                value0.BackgroundColor = Color.White;
                value0.VerticalOptions = LayoutOptions.FillAndExpand;
                value0.Margin = new Thickness(0, 0, 0, 0);
                this.notLoggedInLayout = value0;
                this.notLoggedInLayout.Children.Add(accessNeededTitle);
                var scroller = new ScrollView
                {
                    Content = this.loginstack
                };
                this.notLoggedInLayout.Children.Add(scroller);
                this.notLoggedInLayout.Children.Add(versionLabel);
                // logged in
                var signedInText = new Label
                {
                    Text = "Signed In",
                    FontSize = App.fontSize,
                    TextColor = Color.FromHex("#565656"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 30),
                };
                this.LoggedInLabel = signedInText;
                var findButton = new Button
                {
                    Text = "Find My Device",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(20, 25, 20, 0),
                };
                var value1 = new Image();
                value1.Source = ImageSource.FromResource(imagePath + "FindMyDevice.png");
                value1.Aspect = Aspect.AspectFit;
                value1.HorizontalOptions = LayoutOptions.Start;
                value1.VerticalOptions = LayoutOptions.Center;
                var gpsLabel = new Label
                {
                    Text = "GPS Devices",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                this.findLabel = gpsLabel;
                this.findLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Button_Clicked2) });
                var registerButton = new Button
                {
                    Text = "Register Product",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(20, 25, 20, 0),
                };
                var value2 = new Image();
                value2.Source = ImageSource.FromResource(imagePath + "RegisterProduct.png");
                value2.Aspect = Aspect.AspectFit;
                value2.HorizontalOptions = LayoutOptions.Start;
                value2.VerticalOptions = LayoutOptions.Center;
                var image = value2;
                var registerText = new Label
                {
                    Text = "Register New Device",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                this.registerLabel = registerText;
                this.registerLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Button_Clicked1) });
                var value3 = new Image();
                value3.Source = ImageSource.FromResource(imagePath + "RegisteredProducts.png");
                value3.Aspect = Aspect.AspectFit;
                value3.HorizontalOptions = LayoutOptions.Start;
                value3.VerticalOptions = LayoutOptions.Center;
                var image0 = value3;
                var manageLabel = new Label
                {
                    Text = "Manage Devices",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                var logoutButton = new Button
                {
                    Text = "Logout",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    FontSize = 18,
                    IsVisible = false,
                    IsEnabled = false,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20, 25, 20, 100),
                };
                var value4 = new Image();
                value4.Source = ImageSource.FromResource(imagePath + "Signout.png");
                value4.Aspect = Aspect.AspectFit;
                value4.HorizontalOptions = LayoutOptions.Start;
                value4.VerticalOptions = LayoutOptions.Center;
                var image1 = value4;
                var signOutLabel = new Label
                {
                    Text = "Sign Out",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                this.logoutLabel = signOutLabel;
                var label6 = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 5, 0),
                    TextColor = DalvotraColors.DalvotraBlue(),
                    Text = GridPage.versionNumber,
                    FontSize = App.fontSize - 4,
                };
                var line0 = new Grid
                {
                    BackgroundColor = Color.White,
                    Margin = new Thickness(10, 10, 10, 300),
                };
                line0.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                line0.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.07, GridUnitType.Star) });
                line0.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.13, GridUnitType.Star) });
                line0.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                line0.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                line0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                line0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                line0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                line0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                line0.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                line0.Children.Add(image, 2, 1);
                line0.Children.Add(this.registerLabel, 3, 1);
                line0.Children.Add(image0, 2, 2);
                line0.Children.Add(manageLabel, 3, 2);
                line0.Children.Add(image1, 2, 3);
                line0.Children.Add(this.logoutLabel, 3, 3);
                line0.Children.Add(label6, 3, 4);
                var value5 = new StackLayout();
                value5.BackgroundColor = Color.White;
                value5.VerticalOptions = LayoutOptions.FillAndExpand;
                this.loggedInLayout = value5;
                this.loggedInLayout.Children.Add(this.LoggedInLabel);
                this.loggedInLayout.Children.Add(line0);
                this.logoutLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(this.Button_Clicked3) });
                var tapGestureRecognizer2 = new TapGestureRecognizer();
                tapGestureRecognizer2.Tapped += this.signInviewTapped;
                manageLabel.GestureRecognizers.Add(tapGestureRecognizer2);
                Device.StartTimer(TimeSpan.FromMilliseconds(500), new Func<bool>(this.checkPreference));
                MessagingCenter.Subscribe<UserTokenMessage>(this, "UserTokenMessage", this.userTokenMessageReceived);
                this.DalvotraLoginButton.Clicked += this.dalvotraLogin_Clicked;
                this.TogoLoginButton.Clicked += this.OnButtonPressedTogoSignIn;
                signInButton.Clicked += this.loginbutton_Clicked;
            }
            catch (Exception e) {
                // for the hundred-billionth-time, track our logs with Rollbar!
                Rollbar.RollbarLocator.RollbarInstance.Log(
                    Rollbar.ErrorLevel.Error,
                    e
                );
                if (App.displayErrorMSG) {
                    Console.WriteLine(e.ToString());
                    PopupPage myPopup = new PopupPage(true);
                    myPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",
                        false);
                    PopupNavigation.Instance.PushAsync(myPopup);
                }
            }
        }
    }
}
