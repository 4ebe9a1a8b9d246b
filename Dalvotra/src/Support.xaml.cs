/*
 * Builds a support page in code: a header bar with a back control, a title block, and a list of
 * icon-and-label rows whose contents depend on the menu and bluetooth flags given to the
 * constructor. Each row's tap handler opens a popup or page, or hands a tel: or mailto: address to
 * the device. All of them share the ButtonClicked flag, so only one tap is acted on until a
 * one-second timer clears it. The manual and help request rows first await DoIHaveInternet, which
 * tries an injected connectivity check up to three times and reports late successes to a server
 * before answering. Back navigation, from the header or the hardware button, goes through
 * NavigateToLaunchScreen, which restores the side-menu swipe that the constructor turned off and
 * then pops this page.
 */
using System;
using System.Xml.Serialization;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Dalvotra.Views;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Support : ContentPage
    {
        public ConnectInformation connectInfoProp { get; set; }
        /// <summary>
        /// Debounce flag shared by every tap handler and by the back button. It is set to true when
        /// a tap is accepted and cleared by a one-shot timer about a second later. On back
        /// navigation it stays set, because the page is leaving.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Prefix for embedded resource names: each image source is this prefix plus a file name
        /// passed to ImageSource.FromResource, so the images must be compiled into the assembly
        /// under those exact names.
        /// </summary>
        public string imagePath { get; set; }
        public const uint FadeTime = 100;

        /// <summary>
        /// menu and bluetooth choose which support rows are laid out. connectInformation is
        /// captured by the health check, FAQ and help request handlers, and isTravler is passed on
        /// only to HealthCheck. The whole build runs inside one try, so a failure part way through
        /// leaves the page holding whatever was added before it, after logging and an optional
        /// error popup.
        /// </summary>
        public Support(bool menu, bool bluetooth, ConnectInformation connectInformation, bool isTravler = false)
        {
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                BackgroundImage = "Background960x1440.png";
                ButtonClicked = false;
                
                // Closes the side menu and blocks the swipe that opens it while this page is on
                // top; NavigateToLaunchScreen is where the gesture is switched back on.
                App.MasterDetailPage.IsPresented = false;
                App.MasterDetailPage.IsGestureEnabled = false;

                // Header row is a fixed 45 units high. The star widths .15, .6 and .25 sum to 1,
                // so the three columns split the width 15%, 60% and 25%.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");

                Image WLogo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1,
                };

                // A transparent, shadowless frame placed under the back arrow in the same cell, so
                // the whole first column takes taps and not only the drawn arrow.
                Frame clickFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                Image imgBack = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                Label heading = new Label
                {
                    Text = "Support",
                    TextColor = Color.White,
                    FontSize = 20,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25, 0, 0, 0)
                };

                // WLogo goes in the right-hand column, pinned to its end. clickFrame is added
                // before imgBack so the arrow is drawn on top of the frame.
                grid.Children.Add(WLogo, 2, 0);
                grid.Children.Add(clickFrame, 0, 0);
                grid.Children.Add(imgBack, 0, 0);

                Image LogoImage = new Image()
                {
                    Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // One recognizer serves both the arrow and the frame, so a tap on either reaches
                // the same handler.
                TapGestureRecognizer tgr = new TapGestureRecognizer();

                tgr.Tapped += async (sender, e) =>
                {
                    // The flag is not reset on this path, because the page is about to be popped.
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        NavigateToLaunchScreen();
                    }
                };

                imgBack.GestureRecognizers.Add(tgr);
                clickFrame.GestureRecognizers.Add(tgr);

                // menugrid gets a single fixed cell, 20 units high and 20 units wide.
                menugrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                menugrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
                
                // The title uses App.fontSize plus 5, so it stays larger than the row labels,
                // which use App.fontSize.
                Label SupportConnectLabel = new Label
                {
                    Text = "Dalvotra Support",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize + 5,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold
                };

                Image SupportConnectImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Support.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };


                // Given one full-width star column and placed in grid2's 5-unit row, this grid
                // shows as a thin coloured bar under the support image.
                Grid topGrid = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue(),
                };

                topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Image RegisterProductImage = new Image()
                {
                    Source = ImageSource.FromResource(imagePath + "RegisterProduct.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label RegisterProductLabel = new Label
                {
                    Text = "Register Product",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                TapGestureRecognizer tapRegister = new TapGestureRecognizer();

                // Declared async void so the synchronous Command can call it without awaiting.
                // Exceptions thrown after its first await surface on the synchronization context
                // rather than in the Command's catch block.
                async void RegisterProductImage_Tapped()
                {
                    await PopupNavigation.Instance.PushAsync(new RegisterProduct(), true);
                }

                tapRegister.Command = new Command(() => {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            RegisterProductImage_Tapped();
                            // The timer starts once the call above reaches its first await, so the
                            // flag clears about one second after the tap, whenever the popup
                            // finishes opening. Returning false makes the timer fire only once.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rollbar logging happens on every failure. App.displayErrorMSG controls
                        // only the console dump and the popup.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            // PopupPage(true) followed by SetLabels with a title and a body is the
                            // error popup used across this page. Here the push is not awaited,
                            // because the Command body is synchronous.
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(page, true);
                        }
                        // Clear the flag on the error path too; otherwise every tap target that
                        // checks it would stay locked.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                });
                RegisterProductLabel.GestureRecognizers.Add(tapRegister);

                Image HealthCheckImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Diagnostics.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label HealthCheckLabel = new Label
                {
                    Text = "Health Check",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };


                TapGestureRecognizer tap1 = new TapGestureRecognizer();

                tap1.Tapped += async (s, e) => {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // The health check popup receives the same connection details and
                            // traveller flag that the page was built with.
                            HealthCheck MyPage = new HealthCheck(connectInformation, isTravler);
                            await PopupNavigation.Instance.PushAsync(MyPage, true);
                            // This comes after the awaited push, so the one-second lockout counts
                            // from when the popup has been pushed, not from the tap.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                };
                HealthCheckLabel.GestureRecognizers.Add(tap1);
                HealthCheckImage.GestureRecognizers.Add(tap1);

                //Product Manual Button

                Image ProductManualImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Manual.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label ProductManualLabel = new Label
                {
                    Text = "Product Manual",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                TapGestureRecognizer tap2 = new TapGestureRecognizer();

                tap2.Tapped += async (s, e) => {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // The connectivity check can take up to three rounds (see
                            // DoIHaveInternet). ButtonClicked stays set for the whole wait, so
                            // repeated taps meanwhile are ignored.
                            if (await DoIHaveInternet())
                            {
                                ManualPopup MyPage = new ManualPopup();
                                await PopupNavigation.Instance.PushAsync(MyPage, true);
                            }
                            else
                            {
                                // When offline, a one-line message popup is shown instead of the
                                // manual.
                                PopupPage page = new PopupPage(true);
                                page.setLabelText("No internet connection. Check your network and try again.", false);
                                await PopupNavigation.Instance.PushAsync(page, true);
                            }
                            // This runs after either outcome of the connectivity check, so the row
                            // unlocks one second after whichever popup was pushed.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                };
                ProductManualLabel.GestureRecognizers.Add(tap2);
                ProductManualImage.GestureRecognizers.Add(tap2);



                //FAQ Button
                Image FAQImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Faq.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label FAQLabel = new Label
                {
                    Text = "FAQs",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                TapGestureRecognizer tapFAQ = new TapGestureRecognizer();

                // Pushes the FAQ web page onto the regular navigation stack, not as a popup. Its
                // address is built from connectInformation's IP plus a fixed path, with the admin
                // credentials passed as query values. It does nothing when menu is true. It has
                // its own catch because, as an async void, failures after its await would not
                // reach the caller's catch.
                async void FAQLabel_Tapped()
                {
                    try
                    {
                        if (!menu)
                        {
                            await Navigation.PushAsync(new DalvotraConnect("http://" + connectInformation.IP + "/cgi-bin/luci/themes/dalvotra2/faq.htm?luci_password=" + connectInformation.admin_Password + "&luci_username=admin", connectInformation.IP, connectInformation));
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        // Clears the flag again on failure. The caller's timer may already have
                        // cleared it, and setting false a second time has no further effect.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                }

                // Uses the Command form rather than a Tapped event. The body runs synchronously
                // and carries on as soon as FAQLabel_Tapped reaches its first await.
                tapFAQ.Command = new Command(() => {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // When menu is true, a tap only locks the page for a second and opens
                            // nothing.
                            if (!menu)
                            {
                                FAQLabel_Tapped();
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(page, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                });
                FAQLabel.GestureRecognizers.Add(tapFAQ);

                //Help Request Button
                Image HelpRequestImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Help.png"),
                    Aspect = Aspect.AspectFit,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label HelpRequestLabel = new Label
                {
                    Text = "Submit Help Request",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };

                TapGestureRecognizer tapHelp = new TapGestureRecognizer();

                // Same pattern as the manual row: lock, check connectivity, open ContactUsPage or
                // an offline message, then unlock one second after the push.
                tapHelp.Tapped += async (s, e) => {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            if (await DoIHaveInternet())
                            {
                                // ContactUsPage receives the connection details and the literal
                                // text no file as its second argument.
                                ContactUsPage MyPage = new ContactUsPage(connectInformation, "no file");
                                await PopupNavigation.Instance.PushAsync(MyPage, true);
                            }
                            else
                            {
                                PopupPage page = new PopupPage(true);
                                page.setLabelText("No internet connection. Check your network and try again.", false);
                                await PopupNavigation.Instance.PushAsync(page, true);
                            }
                            Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while checking or pushing lands here and still schedules the
                        // unlock below, so the row does not stay dead after an error.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; });
                    }
                };
                HelpRequestLabel.GestureRecognizers.Add(tapHelp);
                HelpRequestImage.GestureRecognizers.Add(tapHelp);

                Image IconNumber = new Image()
                {
                    Source = ImageSource.FromResource(imagePath + "Phone.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };


                Label SupportNumberValueLabel = new Label
                {
                    Text = "1-800-555-0199",
                    TextColor = Color.Blue,
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Turns the label purple to mark it as used, then hands a tel: URI to the platform
                // through Device.OpenUri, behind the same one-second lockout as the other rows.
                SupportNumberValueLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (!ButtonClicked) { ButtonClicked = true; SupportNumberValueLabel.TextColor = Color.Purple; Device.OpenUri(new Uri("tel:18005550199")); Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; }); } }) });


                Image ImailIcon = new Image()
                {
                    Source = ImageSource.FromResource(imagePath + "Email.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 20),
                };


                Label EmailSupportValueLabel = new Label
                {
                    Text = "help@dalvotra.example",
                    TextColor = Color.Blue,
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 0, 0, 20),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Same as the phone label, but with a mailto: URI. The label's colour change also
                // persists until the page is rebuilt.
                EmailSupportValueLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (!ButtonClicked) { ButtonClicked = true; EmailSupportValueLabel.TextColor = Color.Purple; Device.OpenUri(new Uri("mailto:help@dalvotra.example")); Device.StartTimer(TimeSpan.FromSeconds(1), () => { ButtonClicked = false; return false; }); } }) });

                // The five star widths .1, .07, .13, .6 and .1 sum to 1, giving 10%, 7%, 13%, 60%
                // and 10% of the width. Icons go in column 2 and labels in column 3, between the
                // outer margins.
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.07, GridUnitType.Star) });
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.13, GridUnitType.Star) });
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });


                // Fixed rows: a 15-unit top gap, 40 for the title, 50 for the image, 5 for the
                // bar, then three 50-unit rows for the first entries. The branches below add rows
                // for the remaining entries.
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });


                grid2.Children.Add(SupportConnectLabel, 1, 1);
                grid2.Children.Add(SupportConnectImage, 1, 2);
                grid2.Children.Add(topGrid, 1, 3);
                // A span of 3 starting at column 1 covers columns 1 to 3, i.e. 7% + 13% + 60% =
                // 80% of the width, centred between the two 10% margins.
                Grid.SetColumnSpan(SupportConnectLabel, 3);
                Grid.SetColumnSpan(SupportConnectImage, 3);
                Grid.SetColumnSpan(topGrid, 3);

                // The full list appears only when neither flag is set: Health Check first, then
                // manual, help request, phone and email in rows 4 to 8. Seven rows exist so far (0
                // to 6), and the two added below bring the count to nine, so that rows 7 and 8
                // have defined 50-unit heights.
                if (!menu && !bluetooth)
                {
                    grid2.Children.Add(HealthCheckImage, 2, 4);
                    grid2.Children.Add(HealthCheckLabel, 3, 4);

                    grid2.Children.Add(ProductManualImage, 2, 5);
                    grid2.Children.Add(ProductManualLabel, 3, 5);

                    grid2.Children.Add(HelpRequestImage, 2, 6);
                    grid2.Children.Add(HelpRequestLabel, 3, 6);

                    grid2.Children.Add(IconNumber, 2, 7);
                    grid2.Children.Add(SupportNumberValueLabel, 3, 7);

                    grid2.Children.Add(ImailIcon, 2, 8);
                    grid2.Children.Add(EmailSupportValueLabel, 3, 8);

                    grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                    grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                }
                else if (bluetooth)
                {
                    // Bluetooth takes this branch whether or not menu is set. With no Health
                    // Check, the four remaining entries move up one to rows 4 to 7, and one extra
                    // row makes eight (0 to 7).
                    grid2.Children.Add(ProductManualImage, 2, 4);
                    grid2.Children.Add(ProductManualLabel, 3, 4);

                    grid2.Children.Add(HelpRequestImage, 2, 5);
                    grid2.Children.Add(HelpRequestLabel, 3, 5);

                    grid2.Children.Add(IconNumber, 2, 6);
                    grid2.Children.Add(SupportNumberValueLabel, 3, 6);

                    grid2.Children.Add(ImailIcon, 2, 7);
                    grid2.Children.Add(EmailSupportValueLabel, 3, 7);

                    grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                }
                else
                {
                    // Reached only when menu is true and bluetooth is false; the layout matches
                    // the bluetooth branch.
                    grid2.Children.Add(ProductManualImage, 2, 4);
                    grid2.Children.Add(ProductManualLabel, 3, 4);

                    grid2.Children.Add(HelpRequestImage, 2, 5);
                    grid2.Children.Add(HelpRequestLabel, 3, 5);

                    grid2.Children.Add(IconNumber, 2, 6);
                    grid2.Children.Add(SupportNumberValueLabel, 3, 6);

                    grid2.Children.Add(ImailIcon, 2, 7);
                    grid2.Children.Add(EmailSupportValueLabel, 3, 7);

                    grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                }
            }
            catch (Exception ex)
            {
                // Any failure while building is logged here. The popup push is not awaited,
                // because a constructor cannot await.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(page, true);
                }
            }
        }
        /// <summary>
        /// Runs IDownloadFile.CheckForInternet on a worker thread with 3, then 6, then 9, stopping
        /// at the first call that returns "success". A success on the second or third try also
        /// sends an ErrorData report naming that retry before returning true. Example: 3 fails and
        /// 6 succeeds, so one report reading First internet retry: 6 is sent and the result is
        /// true. If all three fail, the result is false and no report is sent.
        /// </summary>
        private async Task<bool> DoIHaveInternet() {
           
            try
            {
                // Equals is called on the returned string, so a null result throws; that lands in
                // the catch below and the method returns false.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else
                {
                    if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                    {
                        ErrorData serverErrorData = new ErrorData
                        {
                            ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "First internet retry: 6"
                        };

                        // The report send is awaited, so a slow send delays the true result the
                        // tap handler is waiting on.
                        await Task.Run(() => { DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(serverErrorData), "app.dalvotra.example"); });

                        return true;
                    }
                    else
                    {
                        if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                        {
                            ErrorData serverErrorData = new ErrorData
                            {
                                ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Second internet retry: 9"
                            };

                            // Same report as above, but naming the second retry, which is the last
                            // attempt before giving up.
                            await Task.Run(() => { DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(serverErrorData), "app.dalvotra.example"); });

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including one from a report send, ends here and yields false.
                // When displayErrorMSG is set, the exception text is also sent to the server and
                // an error popup is shown before returning.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    ErrorData serverErrorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString()
                    };

                    await Task.Run(() => { DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(serverErrorData), "app.dalvotra.example"); });

                    PopupPage page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(page, true);
                }
                return false;
            }
            
        }
        /// <summary>
        /// Only defers to the base class; no page-specific work happens on appear or disappear.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Hardware back is routed through the same path as the header arrow. Returning true tells
        /// Xamarin.Forms the press has been handled, so the platform's own back action does not
        /// also pop the page. A press while ButtonClicked is set is swallowed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                NavigateToLaunchScreen();
            }          
            return true;
        }

        /// <summary>
        /// Turns the swipe gesture back on before popping, so the page underneath has the side menu
        /// available again. As an async void, it lets callers continue without waiting for the pop
        /// to finish.
        /// </summary>
        private async void NavigateToLaunchScreen()
        {
            App.MasterDetailPage.IsGestureEnabled = true;
            await this.Navigation.PopAsync();
        }
    }
}
