/*
 * Presents a quick-setup wizard for a ConnecT device as a popup. The constructor builds it in code
 * as a carousel whose ItemsSource is swapped between three lists: a welcome card; four setup cards
 * for the admin password, network name, network password and verification; and a completion card.
 * The welcome Yes button loads the setup list. A scroll reported in the Right direction at
 * position 2 of that list validates the three entries and fills both the verify card and the
 * completion card. Verify Yes sends one quick-setup command through the ISendCommand dependency
 * service on a background task, updates stored application properties on success and reveals the
 * outcome. All controls are constructor locals captured by the event handlers, so the handlers
 * share them as state instead of fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CarouselQuickSetup : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Carousel position last reported by PositionSelected. The Scrolled handler reads it so
        /// validation runs only at position 2. Positions count within whichever list is the current
        /// ItemsSource, and only the four-card setup list has a position 2.
        /// </summary>
        public int pageState {get; set;}
        public string adminPassword { get; set; }
        public string networkName { get; set; }
        public string networkPassword { get; set; }
        /// <summary>
        /// factoryDefault only affects the welcome card. The exact, case-sensitive string "yes"
        /// adds the factory-defaults notice; null or any other value leaves it out.
        /// </summary>
        public CarouselQuickSetup(string factoryDefault)
        {
            InitializeComponent();

            this.Title = "Carousel View";

            // Summary error placed at the top of the verify card. Its visibility is the only gate
            // on the verify Yes button. Only the Scrolled handler changes it, so it reflects the
            // entries as they stood at the last qualifying scroll from position 2, not as they are
            // when Yes is pressed.
            Label errorLabel = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16
            };

            // Indicators start hidden while only the welcome card is loaded. The welcome Yes
            // handler turns them on, together with arrows, when it loads the setup list.
            var carouselView = new CarouselView.FormsPlugin.Abstractions.CarouselViewControl()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                ShowIndicators = false
            };

            // Welcome card. It holds the optional factory notice, the question and the Yes/No
            // grid.
            StackLayout quickSetup1 = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };

            Label welcomeLabel = new Label()
            {
                Text = "Would you like to run the Quick Start guide to help with initial setup?",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };


            Label factoryLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            // The null check has to come first because Equals is called on factoryDefault itself.
            if (factoryDefault != null)
            {
                if (factoryDefault.Equals("yes"))
                {
                    factoryLabel.Text = "Your ConnecT system is using the factory defaults.";
                    factoryLabel.FontAttributes = FontAttributes.None;
                    // Added before the welcome text and buttons, so the notice appears at the top
                    // of the card.
                    quickSetup1.Children.Add(factoryLabel);
                }
            }

            Button welcomeYesButton = new Button()
            {
                Text = "Yes",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };

            Button welcomeNoButton = new Button()
            {
                Text = "No",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };
            // No on the welcome card takes the same exit as Cancel on the verify card, storing the
            // reminder value before closing.
            welcomeNoButton.Clicked += CancelButton_Clicked;

            Grid welcomeHorizontalStack = new Grid()
            {
                Padding = new Thickness(20, 10, 20, 0),
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(50) },
                },
                IsVisible = true
            };

            // Yes goes in column 1 and No in column 0, so No sits on the left and Yes on the
            // right.
            welcomeHorizontalStack.Children.Add(welcomeYesButton, 1, 0);
            welcomeHorizontalStack.Children.Add(welcomeNoButton, 0, 0);

            quickSetup1.Children.Add(welcomeLabel);
            quickSetup1.Children.Add(welcomeHorizontalStack);




            StackLayout quickSetup2 = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };
            Label passwordHeaderLabel = new Label()
            {
                Text = "ConnecT Administrator Password",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };

            // Read by the Scrolled handler for the summaries and by the verify Yes handler for
            // AdminPassword. Null or empty text means the current password is kept. IsPassword is
            // false, so the text shows as typed, just as the summary labels echo it.
            Entry passwordEntry = new Entry()
            {
                Placeholder = "Enter new admin password",
                FontSize = 18,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                IsPassword = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            Label adminText = new Label()
            {
                Text = "Change the administrator password to enhance the security of your ConnecT extender. Your ConnecT device uses this password to safeguard features such as scanning for available WiFi networks and updating ConnecT software. It is HIGHLY RECOMMENDED to change this password from the factory default.",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                FontAttributes = FontAttributes.None
            };

            Label adminEnterText = new Label()
            {
                Text = "Enter your new administrator password below (or leave blank to keep the current password)",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };

            quickSetup2.Children.Add(passwordHeaderLabel);
            quickSetup2.Children.Add(adminText);
            quickSetup2.Children.Add(adminEnterText);
            quickSetup2.Children.Add(passwordEntry);

            StackLayout quickSetup3 = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };
            Label nameLabelHeader = new Label()
            {
                Text = "ConnecT Network Name (aka SSID and ConnecT Name)",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };

            // The 4-to-32 character rule is enforced only in the Scrolled handler. Empty or null
            // text shows as Unchanged.
            Entry SSIDEntry = new Entry()
            {
                Placeholder = "Enter new network name (SSID)",
                FontSize = 18,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                IsPassword = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            // Name-card copy of the network-name error. It is shown or hidden together with
            // errorLabel when the name is judged.
            Label error3Label = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 18
            };


            Label nameText = new Label()
            {
                Text = "Change the network name of your ConnecT extender to uniquely identify your network. Your phone, tablet, or computer connects to this network name to gain access to the internet.",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                FontAttributes = FontAttributes.None
            };

            Label nameEnterText = new Label()
            {
                Text = "Enter your new, unique network name below (or leave blank to keep the current name)",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };

            // Hint text only; the Scrolled handler does the actual length check.
            Label star1 = new Label()
            {
                Text = "* must be between 4 and 32 characters",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };

            quickSetup3.Children.Add(error3Label);
            quickSetup3.Children.Add(nameLabelHeader);
            quickSetup3.Children.Add(nameText);
            quickSetup3.Children.Add(nameEnterText);
            quickSetup3.Children.Add(SSIDEntry);
            quickSetup3.Children.Add(star1);

            StackLayout quickSetup4 = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };



            Label passwordNetLabel = new Label()
            {
                Text = "ConnecT Network Password",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };

            // Lengths of 8 or more pass the handler's >= 8 check, so exactly 8 characters is
            // accepted. Empty or null text shows as Unchanged.
            Entry passwordNetworkEntry = new Entry()
            {
                Placeholder = "Enter new network password",
                FontSize = 18,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                Keyboard = Keyboard.Default,
                TextColor = Color.FromHex("#565656"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            // Password-card copy of the network-password error, placed first on that card.
            Label errorLabel4 = new Label()
            {
                TextColor = Color.Red,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 18
            };


            Label passwordNetText = new Label()
            {
                Text = "Change the network password of your ConnecT extender to make it easier to remember. Your phone, tablet, or computer uses this password when connecting to the ConnecT network.",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                FontAttributes = FontAttributes.None
            };

            Label passwordNetEnterText = new Label()
            {
                Text = "Enter your new, easy-to-remember network password below (or leave blank to keep the current password)",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };

            // Hint text only; the Scrolled handler applies the length rule.
            Label star3 = new Label()
            {
                Text = "* must be at least 8 characters",
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            quickSetup4.Children.Add(errorLabel4);
            quickSetup4.Children.Add(passwordNetLabel);
            quickSetup4.Children.Add(passwordNetText);
            quickSetup4.Children.Add(passwordNetEnterText);
            quickSetup4.Children.Add(passwordNetworkEntry);
            quickSetup4.Children.Add(star3);

            // Verify card. It shows the summary error, the three pending values and the Yes/Cancel
            // grid.
            StackLayout quickSetup5 = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(20, 20, 20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };

            Label headerLabel = new Label()
            {
                Text = "Verify Changes",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            // adminLabel, nameLabel and passwordLabel start empty and are filled only by the
            // Scrolled handler. Gray means unchanged, black means accepted and red means rejected.
            Label adminLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            Label nameLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            Label passwordLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            Label verifyLabel = new Label()
            {
                Text = "Are these ConnecT settings correct?",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.FromHex("#565656"),
                FontSize = 18
            };
            Button verifyYesButton = new Button()
            {
                Text = "Yes",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            Button verifyNoButton = new Button()
            {
                Text = "Cancel",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Cancel here shares the welcome No handler, so backing out at verification also
            // stores the reminder value.
            verifyNoButton.Clicked += CancelButton_Clicked;

            // Same layout as the welcome grid: Cancel in column 0 and Yes in column 1.
            Grid verifyHorizontalStack = new Grid()
            {
                Padding = new Thickness(20, 10, 20, 0),
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(50) },
                }
            };

            verifyHorizontalStack.Children.Add(verifyYesButton, 1, 0);
            verifyHorizontalStack.Children.Add(verifyNoButton, 0, 0);


            quickSetup5.Children.Add(errorLabel);
            quickSetup5.Children.Add(headerLabel);
            quickSetup5.Children.Add(adminLabel);
            quickSetup5.Children.Add(nameLabel);
            quickSetup5.Children.Add(passwordLabel);
            quickSetup5.Children.Add(verifyLabel);
            quickSetup5.Children.Add(verifyHorizontalStack);

            // Completion card. Only the waiting text and spinner start visible. The verify handler
            // later hides them and reveals either the success group or the error text, plus
            // Continue in both outcomes.
            StackLayout complete = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 5, 5, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 5, 5)
            };
            Label WaitingLabel = new Label()
            {
                Text = "Waiting for ConnecT to respond...",
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center
            };
            // Runs from the moment it is built. After the send it is hidden, not stopped.
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };
            Label SuccessLabel = new Label()
            {
                Text = "Congrats! Your Dalvotra ConnecT is now ready to keep you connected!",
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };

            Label WriteDownLabel = new Label()
            {
                Text = "Please write down or take a screenshot of your new settings",
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            // AdmLabel, NetwLabel and NetwpLabel get their text in the Scrolled handler alongside
            // the verify labels. The completion card therefore repeats the verified values without
            // recomputing them.
            Label AdmLabel = new Label()
            {
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Label NetwLabel = new Label()
            {
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Label NetwpLabel = new Label()
            {
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10),
                IsVisible = false
            };
            Label connectErrorLabel = new Label()
            {
                Text = "There was an error communicating to the device. Please try again later.",
                TextColor = Color.FromHex("#565656"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            Button ContinueButton = new Button()
            {
                Text = "Continue",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = false
            };
            // The handler is a local function declared at the end of the constructor; C# lets it
            // be referenced before its declaration.
            ContinueButton.Clicked += ContinueButton_Clicked;
            complete.Children.Add(WaitingLabel);
            complete.Children.Add(activityIndicator);
            complete.Children.Add(SuccessLabel);
            complete.Children.Add(WriteDownLabel);
            complete.Children.Add(AdmLabel);
            complete.Children.Add(NetwLabel);
            complete.Children.Add(NetwpLabel);
            complete.Children.Add(connectErrorLabel);
            complete.Children.Add(ContinueButton);

            // Never added to any layout. Only its Text is read, as the placeholder value for blank
            // fields.
            Label unchanged = new Label()
            {
                Text = "Unchanged",
                TextColor = Color.Gray
            };
            // Three fixed lists swapped into ItemsSource. Swapping them, rather than keeping all
            // cards in one list, is how the wizard moves between stages. It also keeps the welcome
            // and completion cards out of swipe reach while the setup cards are loaded.
            ObservableCollection<StackLayout> allQuickSetupList = new ObservableCollection<StackLayout>
                {
                    quickSetup1
                };
            ObservableCollection<StackLayout> quickSetupList2 = new ObservableCollection<StackLayout>
                {
                    quickSetup2,
                    quickSetup3,
                    quickSetup4,
                    quickSetup5
                };
            ObservableCollection<StackLayout> quickSetupList3 = new ObservableCollection<StackLayout>
                {
                    complete
                };
            // Only the welcome card is reachable until its Yes button is pressed.
            carouselView.ItemsSource = allQuickSetupList;

            StackLayout buttonStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Star heights of 0.1, 0.8 and 0.1 give the rows 10%, 80% and 10% of the grid height.
            // The carousel goes in the middle row (column 0, row 1).
            popupGrid.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
            popupGrid.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            popupGrid.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
            popupGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            popupGrid.Children.Add(carouselView, 0, 1);

            // Records the settled position for the Scrolled handler. e.NewValue is an index into
            // the current ItemsSource.
            carouselView.PositionSelected += (sender, e) =>
            {
                this.pageState = e.NewValue;
            };

            // Validation runs only for a scroll reported with direction Right while position 2,
            // the network-password card, is selected. Each pass rewrites the verify summaries, the
            // completion labels and the error labels, so a later pass replaces what an earlier one
            // set.
            carouselView.Scrolled += (sender, e) =>
            {
                if (pageState == 2)
                {
                    if (e.Direction == CarouselView.FormsPlugin.Abstractions.ScrollDirection.Right)
                    {
                        // The admin password has no length rule. Any non-empty text is shown in
                        // black, and null or empty text shows Unchanged in gray. Example: "abc"
                        // gives "ConnecT Administrator Password: abc".
                        if(passwordEntry.Text != null)
                        {
                            if(passwordEntry.Text.Length != 0)
                            {
                                adminLabel.Text = "ConnecT Administrator Password: " + passwordEntry.Text;
                                AdmLabel.Text = "ConnecT Administrator Password: " + passwordEntry.Text;
                                adminLabel.TextColor = Color.Black;
                            }
                            else
                            {
                                adminLabel.Text = "ConnecT Administrator Password: " + unchanged.Text;
                                AdmLabel.Text = "ConnecT Administrator Password: " + unchanged.Text;
                                adminLabel.TextColor = Color.Gray;
                            }

                        }
                        else
                        {
                            adminLabel.Text = "ConnecT Administrator Password: " + unchanged.Text;
                            AdmLabel.Text = "ConnecT Administrator Password: " + unchanged.Text;
                            adminLabel.TextColor = Color.Gray;
                        }


                        // Non-null name text has three outcomes. 4 to 32 characters is accepted, 0
                        // shows Unchanged, and anything else, such as 3 or 33 characters, raises
                        // both name errors and shows the value in red. The accepted and empty
                        // branches leave errorLabel as they find it, so an error left by an
                        // earlier password check survives until the password step below.
                        if (SSIDEntry.Text != null)
                        {
                            if(SSIDEntry.Text.Length >= 4 && SSIDEntry.Text.Length <= 32)
                            {
                                if (errorLabel.IsVisible == false)
                                {
                                    errorLabel.IsVisible = false;
                                }
                                error3Label.IsVisible = false;
                                nameLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                NetwLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                nameLabel.TextColor = Color.Black;
                            }
                            else if(SSIDEntry.Text.Length == 0)
                            {
                                if (errorLabel.IsVisible == false)
                                {
                                    errorLabel.IsVisible = false;
                                }
                                error3Label.IsVisible = false;
                                nameLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                NetwLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                nameLabel.TextColor = Color.Gray;
                            }
                            else
                            {
                                // Both labels get the same message, but errorLabel's text may be
                                // replaced below by the password message.
                                errorLabel.IsVisible = true;
                                error3Label.IsVisible = true;
                                errorLabel.Text = "Network name must be between 4 and 32 characters";
                                error3Label.Text = "Network name must be between 4 and 32 characters";
                                nameLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                NetwLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                nameLabel.TextColor = Color.Red;
                            }
                        }
                        else
                        {
                            // Null name text hides errorLabel outright. Every other branch can
                            // leave it visible only while the text is non-null. That is what lets
                            // the password step read SSIDEntry.Text.Length without its own null
                            // check.
                            errorLabel.IsVisible = false;
                            error3Label.IsVisible = false;
                            nameLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                            NetwLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                            nameLabel.TextColor = Color.Gray;
                        }

                        // For the network password, 8 or more characters is accepted, 0 shows
                        // Unchanged and 1 to 7 is rejected. Null text is handled like empty in the
                        // final else.
                        if(passwordNetworkEntry.Text != null)
                        {
                            if(passwordNetworkEntry.Text.Length >= 8)
                            {
                                // A still-visible errorLabel is re-judged against the name. A
                                // valid (4 to 32) or empty name means the error came from an
                                // earlier pass, so it is cleared. A rejected name matches neither
                                // branch and keeps it. Example: with name "home" and a password
                                // raised from 5 to 8 characters, the old summary error disappears.
                                if (errorLabel.IsVisible == true)
                                {
                                    if ((SSIDEntry.Text.Length >= 4) && (SSIDEntry.Text.Length <= 32))
                                    {
                                        errorLabel.IsVisible = false;
                                        error3Label.IsVisible = false;
                                        nameLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                        NetwLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                        nameLabel.TextColor = Color.Black;
                                    }
                                    else if (SSIDEntry.Text.Length == 0)
                                    {
                                        errorLabel.IsVisible = false;
                                        error3Label.IsVisible = false;
                                        nameLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                        NetwLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                        nameLabel.TextColor = Color.Gray;
                                    }
                                }
                                else
                                {
                                    errorLabel.IsVisible = false;
                                }
                                errorLabel4.IsVisible = false;
                                passwordLabel.Text = "ConnecT Network Password: " + passwordNetworkEntry.Text;
                                NetwpLabel.Text = "ConnecT Network Password: " + passwordNetworkEntry.Text;
                                passwordLabel.TextColor = Color.Black;
                            }
                            else if(passwordNetworkEntry.Text.Length == 0)
                            {
                                // Same re-judging as above. An empty password is accepted, so it
                                // must not leave behind an error from an earlier pass.
                                if (errorLabel.IsVisible == true)
                                {
                                    if ((SSIDEntry.Text.Length >= 4) && (SSIDEntry.Text.Length <= 32))
                                    {                                       
                                        errorLabel.IsVisible = false;
                                        error3Label.IsVisible = false;
                                        nameLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                        NetwLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                        nameLabel.TextColor = Color.Black;                                        
                                    }
                                    else if (SSIDEntry.Text.Length == 0)
                                    {
                                        errorLabel.IsVisible = false;
                                        error3Label.IsVisible = false;
                                        nameLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                        NetwLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                        nameLabel.TextColor = Color.Gray;
                                    }
                                }
                                else
                                {
                                    errorLabel.IsVisible = false;
                                }
                                errorLabel4.IsVisible = false;
                                passwordLabel.Text = "ConnecT Network Password: " + unchanged.Text;
                                NetwpLabel.Text = "ConnecT Network Password: " + unchanged.Text;
                                passwordLabel.TextColor = Color.Gray;
                            }
                            else
                            {
                                // A short password sets errorLabel whatever the name result and
                                // replaces its text. When both values are rejected, the summary
                                // shows only the password message while each card shows its own.
                                errorLabel.IsVisible = true;
                                errorLabel4.IsVisible = true;
                                errorLabel4.Text = "Network Password must be more than 8 characters";
                                errorLabel.Text = "Network Password must be more than 8 characters";
                                passwordLabel.Text = "ConnecT Network Password: " + passwordNetworkEntry.Text;
                                NetwpLabel.Text = "ConnecT Network Password: " + passwordNetworkEntry.Text;
                                passwordLabel.TextColor = Color.Red;
                            }


                        }
                        else
                        {
                            // Null password text keeps the current password and re-judges a
                            // leftover errorLabel in the same way.
                            if (errorLabel.IsVisible == true)
                            {
                                if ((SSIDEntry.Text.Length >= 4) && (SSIDEntry.Text.Length <= 32))
                                {
                                    errorLabel.IsVisible = false;
                                    error3Label.IsVisible = false;
                                    nameLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                    NetwLabel.Text = "ConnecT Network Name: " + SSIDEntry.Text;
                                    nameLabel.TextColor = Color.Black;
                                }
                                else if (SSIDEntry.Text.Length == 0)
                                {
                                    errorLabel.IsVisible = false;
                                    error3Label.IsVisible = false;
                                    nameLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                    NetwLabel.Text = "ConnecT Network Name: " + unchanged.Text;
                                    nameLabel.TextColor = Color.Gray;
                                }
                            }
                            else
                            {
                                errorLabel.IsVisible = false;
                            }
                            errorLabel4.IsVisible = false;
                            passwordLabel.Text = "ConnecT Network Password: " + unchanged.Text;
                            NetwpLabel.Text = "ConnecT Network Password: " + unchanged.Text;
                            passwordLabel.TextColor = Color.Gray;
                        }
                        

                    }
                }
            };

            // Enters the setup stage. It shows indicators and arrows and replaces the welcome card
            // with the four setup cards.
            welcomeYesButton.Clicked += (sender, e) =>
            {
                carouselView.ShowIndicators = true;
                carouselView.ShowArrows = true;
                carouselView.ItemsSource = quickSetupList2;
            };

            // Sends the quick setup only while errorLabel is hidden. A click while the error shows
            // does nothing and leaves the user on the verify card.
            verifyYesButton.Clicked += async (sender, e) =>
            {
                if (!errorLabel.IsVisible)
                {
                    // resourceid is a random number from 0 to 998 as text, because Next excludes
                    // its upper bound.
                    string random = (new Random()).Next(0, 999).ToString();
                    // The current admin password and device address come from application
                    // properties. The as-casts yield null when the stored value is not a string.
                    string pass = Application.Current.Properties["password"] as string;
                    string ip = Application.Current.Properties["ConnectIP"] as string;
                    CommandObject quickSetupCommand = new CommandObject
                    {
                        CommandDestination = "ConnecT",
                        DestinationIP = ip,
                        admin_Password = pass,
                        resourceid = random
                    };
                    // Entries are copied as typed. AdminPassword and SSID are set only when their
                    // text is non-null, while Key is copied from the network password entry's text
                    // every time, so Key can be null or empty.
                    quickSetupCommand.QuickSetup = "yes";
                    if (passwordEntry.Text != null)
                    {
                        quickSetupCommand.AdminPassword = passwordEntry.Text;
                    }
                    if (SSIDEntry.Text != null)
                    {
                        quickSetupCommand.SSID = SSIDEntry.Text;
                    }
                    if (passwordNetworkEntry != null)
                    {
                        quickSetupCommand.Key = passwordNetworkEntry.Text;
                    }

                    // Switches to the completion card before sending, so the waiting text and
                    // spinner show during the call. Arrows and indicators are hidden because that
                    // list holds a single card.
                    carouselView.ItemsSource = quickSetupList3;
                    carouselView.ShowIndicators = false;
                    carouselView.ShowArrows = false;

                    // SendCommand runs on a thread-pool task so the UI stays responsive. Any
                    // exception becomes a response with task "failed". ConfigureAwait(true)
                    // resumes on the captured context, so the label changes below run where the
                    // controls were created.
                    ResponseObject response = await Task<ResponseObject>.Run(delegate ()
                    {
                        try
                        {
                            return DependencyService.Get<ISendCommand>().SendCommand(quickSetupCommand);
                        }
                        catch (Exception)
                        {
                            return new ResponseObject
                            {
                                task = "failed"
                            };
                        }
                    }).ConfigureAwait(true);

                    // Only the exact string "success" counts. Any other task value, including
                    // "failed", takes the error branch.
                    if (response.task == "success")
                    {
                        // The stored "password" and "ssid" properties change only after the device
                        // confirms success. A failed send leaves the previous values in place.
                        if (!string.IsNullOrEmpty(quickSetupCommand.AdminPassword))
                        {
                            // Stores the _password field of a new LoginInformation built from the
                            // new value. IsNullOrEmpty skips a blank admin entry, so the stored
                            // password stays as it was.
                            LoginInformation temppassword = new LoginInformation(quickSetupCommand.AdminPassword);
                            Application.Current.Properties["password"] = temppassword._password;
                        }
                        // Unlike the password, the SSID is checked only for null, so an empty name
                        // entry still writes a value under "ssid".
                        if (quickSetupCommand.SSID != null)
                        {
                            LoginInformation tempssid = new LoginInformation(quickSetupCommand.SSID);
                            Application.Current.Properties["ssid"] = tempssid._password;
                        }

                        // On success, the waiting group is swapped for the success group. The
                        // summary labels already hold their text from the last validation pass.
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        SuccessLabel.IsVisible = true;
                        WriteDownLabel.IsVisible = true;
                        AdmLabel.IsVisible = true;
                        NetwLabel.IsVisible = true;
                        NetwpLabel.IsVisible = true;

                        ContinueButton.IsVisible = true;



                    }
                    else
                    {
                        // On failure, the generic error shows and Continue is still offered, which
                        // only closes the popup. No stored property changes on this path.
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        connectErrorLabel.IsVisible = true;
                        ContinueButton.IsVisible = true;
                    }
                }
            };




            // Local function shared by welcome No and verify Cancel. It stores the _password field
            // of a LoginInformation built from "dont" under "reminder", then closes the popup
            // without awaiting PopAsync.
            void CancelButton_Clicked(object sender, EventArgs e)
            {
                var temppassword = new LoginInformation("dont");
                Application.Current.Properties["reminder"] = temppassword._password;
                PopupNavigation.Instance.PopAsync(true);

            }
            // Closes the popup from the completion card after either outcome. Unlike the cancel
            // handler, it writes no reminder value.
            void ContinueButton_Clicked(object sender, EventArgs e)
            {
                PopupNavigation.Instance.PopAsync(true);
            }

        }


        /// <summary>
        /// Adds nothing to the base behavior; all setup happens in the constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Adds nothing to the base behavior; no handlers are detached here.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
