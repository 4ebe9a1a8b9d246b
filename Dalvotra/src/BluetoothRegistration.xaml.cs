/*
 * Runs the setup and registration step after a Bluetooth device is chosen, keyed by the device's
 * MAC address, which is sent as the product serial number. The constructor builds the whole UI in
 * code and then picks one of two flows. When login is needed, a guest form sends the name and
 * email to the server with a temporary token. Otherwise, after 500 ms, local functions look up the
 * account's registrations, save or register the product, fetch tower data and replace this page
 * with the start page. A shared ButtonClicked flag stops double taps, and a disconnect callback
 * shows GridPage and clears the static CanNavigateToStartUp so the pending start-page navigation
 * is skipped.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Rollbar;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.Models.Bluetooth;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.TowerData;
using Dalvotra.SmartWaveViews;
using Dalvotra.SmartWaveViews.CompanionViews;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothRegistration : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance. The constructor sets it back to true, and
        /// DisconnectedFromDevice sets it to false so that NavigateToStartPageAfterDataAsync does
        /// not swap this page out after GridPage has already been pushed.
        /// </summary>
        public static bool CanNavigateToStartUp = true;
        /// <summary>
        /// Guards against double taps: each handler acts only when this is false and sets it to
        /// true first. Only the accept handler and the no-location branch of GetTowerDataAsync
        /// clear it again, through one-shot 1-second timers. The other handlers navigate away and
        /// leave it set.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Prefix for embedded resource names. For example, "WLogoWhite.png" is loaded as this
        /// prefix followed by that file name.
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Created empty in the constructor. RegisterProductAsync fills in its fixed fields before
        /// sending it, so any field not set there keeps its default.
        /// </summary>
        public RegisterProductClass registerProductClass { get; set; }

        public bool retailerIDChosen { get; set; } = false;
        private static Dalvotra.CustomViews.PopupPageViews.GenericTaskInProgressPopup popupPage;
        /// <summary>
        /// Assigned only in the no-location branch of GetTowerDataAsync. Its DataRetrieved event
        /// leads on to the start page, and its UserCancelled event leads back out through
        /// NavigateToLaunchScreen.
        /// </summary>
        public SmartWaveLocationSettingsView locationSettingsView;
        private bool disconnectDisplayed;

        /// <summary>
        /// MacAddress is used as the serial number for registration, for the tower lookup and for
        /// AccountPage. model picks the guest product id. needsLogin picks between the guest form
        /// and the automatic lookup flow. The local functions below capture all three parameters.
        /// </summary>
        public BluetoothRegistration(string MacAddress, string model, bool needsLogin)
        {
            // Any exception while building the page is sent to Rollbar. An error popup is shown
            // only when App.displayErrorMSG is set.
            try
            {
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                // Reset on every construction because the flag is static, and an earlier
                // instance's disconnect handler may have left it false.
                CanNavigateToStartUp = true;
                BackgroundImageSource = "Background960x1440.png";

                registerProductClass = new RegisterProductClass();

                // Header row 45 units high, split into star columns of 0.15, 0.6 and 0.25. The
                // back button goes in column 0 and the logo in column 2; the middle column stays
                // empty.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                //top staff
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                grid.BackgroundColor = Color.FromHex("#6D6E71");
                content.BackgroundColor = Color.White;

                var DalvotraLogoImage = new Image();
                DalvotraLogoImage.Source = ImageSource.FromResource(imagePath + "WLogoWhite.png");
                DalvotraLogoImage.Aspect = Aspect.AspectFit;

                DalvotraLogoImage.VerticalOptions = LayoutOptions.Start;
                DalvotraLogoImage.HorizontalOptions = LayoutOptions.End;
                DalvotraLogoImage.Margin = new Thickness(0, 5, 5, 5);
                DalvotraLogoImage.Opacity = 1.0;

                // This transparent frame fills the column 0 cell and gets the same tap recognizer
                // as the back image. A tap anywhere in that cell therefore counts as back, not
                // just a tap on the image.
                var backbuttonFrame = new Frame();
                backbuttonFrame.BackgroundColor = Color.Transparent;
                backbuttonFrame.HasShadow = false;

                var backButtonImage = new Image();
                backButtonImage.Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png");
                backButtonImage.Aspect = Aspect.AspectFit;

                backButtonImage.VerticalOptions = LayoutOptions.Start;
                backButtonImage.HorizontalOptions = LayoutOptions.Start;
                backButtonImage.Margin = new Thickness(5, 5, 5, 5);
                backButtonImage.Opacity = 1.0;

                grid.Children.Add(DalvotraLogoImage, 2, 0);
                grid.Children.Add(backbuttonFrame, 0, 0);
                // The image is added after the frame so it is drawn on top of the frame in the
                // same cell.
                grid.Children.Add(backButtonImage, 0, 0);

                //content staff.
                var topBlueLabel = new Label
                {
                    FontSize = App.fontSize + 5,
                    TextColor = DalvotraColors.DalvotraBlue(),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = "Device Setup",
                    Margin = new Thickness(0, 25, 0, 0),
                };

                // Checked by the accept handler, which requires a non-null name of at least 5
                // characters.
                var nameEntry = new Entry
                {
                    Placeholder = "Enter name",
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Keyboard = Keyboard.Default,
                    IsVisible = true,
                    Margin = new Thickness(15, 15, 15, 0)
                };

                // Uses the default keyboard. The only check on this value is the simple rule in
                // the accept handler.
                var emailEntry = new Entry
                {
                    Placeholder = "Enter email address",
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Keyboard = Keyboard.Default,
                    IsVisible = true,
                    Margin = new Thickness(15, 5, 15, 0)
                };

                // Tapping this label replaces the page with AccountPage through createAccountTab.
                // It is added only in the needsLogin layout.
                var createAccount = new Label
                {
                    Text = "I already have an account",
                    TextColor = Color.Blue,
                    TextDecorations = TextDecorations.Underline,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.fontSize - 2,
                    Margin = new Thickness(0, 10, 0, 10)

                };

                // Placed in column 1, so it sits on the right with Cancel on the left. buttongrid
                // has no column definitions, so its columns are created from the child positions.
                var acceptBtn = new Button
                {
                    Text = "Accept",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                var rejectBtn = new Button
                {
                    Text = "Cancel",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 0, 0, 10)
                };

                // Hidden while a guest registration is in progress and shown again on every
                // failure path.
                var buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 30)
                };
                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                buttongrid.Children.Add(acceptBtn, 1, 0);
                buttongrid.Children.Add(rejectBtn, 0, 0);

                // verifyLabel and ContinueButton are added to content only after a guest
                // registration returns "created".
                var verifyLabel = new Label
                {
                    Text = "At the Dalvotra Company we take our online security, the security of your device, and the protection of your privacy, identity and personal information seriously. To help us reliably protect you, we've automatically created an account for you and your device. If you do not wish or need to access your account, there is nothing more for you to do. If you want to unlock the full potential of your account and device, pleasefollow the instructions in the email that was sent to the email address you entered.",
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.fontSize + 5,
                    Margin = new Thickness(0, 10, 0, 10)
                };

                var ContinueButton = new Button
                {
                    Text = "Continue",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 10, 0, 10)
                };

                // One recognizer is shared by the back image and its frame. It runs
                // NavigateToLaunchScreen, which disconnects the devices and pops this page, so
                // ButtonClicked is never cleared here.
                var tapayConDownGestureRecognizerType_CAH = new TapGestureRecognizer();
                tapayConDownGestureRecognizerType_CAH.Tapped += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            NavigateToLaunchScreen();
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            var popupPageEx = new PopupPage(true);

                            popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                            await PopupNavigation.Instance.PushAsync(popupPageEx);
                        }
                    }
                };

                // Puts AccountPage below this page and then pops this page. Going back from
                // AccountPage therefore skips this page. The purple text marks the tap as taken.
                var createAccountTab = new TapGestureRecognizer();
                createAccountTab.Tapped += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            createAccount.TextColor = Color.Purple;
                            // Passes the same MacAddress and model that this page received.
                            AccountPage accountPage = new AccountPage(new ConnectInformation(), false, true, MacAddress, model, false, false);
                            Navigation.InsertPageBefore(accountPage, this);
                            await Navigation.PopAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            var popupPageEx = new PopupPage(true);

                            popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                            await PopupNavigation.Instance.PushAsync(popupPageEx);
                        }
                    }
                };

                backButtonImage.GestureRecognizers.Add(tapayConDownGestureRecognizerType_CAH);
                backbuttonFrame.GestureRecognizers.Add(tapayConDownGestureRecognizerType_CAH);
                createAccount.GestureRecognizers.Add(createAccountTab);

                // Guest registration runs in this order: validate the input, hide the form, get a
                // temporary guest token, send the registration, then either show confirmation or
                // restore the form with an error. Every await runs in sequence inside one try, so
                // a failure at any step falls into the Rollbar catch below.
                acceptBtn.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (ButtonClicked)
                        {
                            return;
                        }
                        ButtonClicked = true;

                        bool canRegisterUser = true;
                        // A null or short name fails. For example, "Anna" (4 characters) is
                        // rejected and "Annie" (5) passes.
                        if ((nameEntry.Text == null) || (nameEntry.Text.Length < 5))
                        {
                            topBlueLabel.Text = "Name is required and must be at least 5 characters";
                            topBlueLabel.TextColor = Color.Red;
                            canRegisterUser = false;
                        }

                        if ((emailEntry.Text == null) || (emailEntry.Text.Length <= 3) || (!emailEntry.Text.Contains("@") || (!emailEntry.Text.Contains("."))))
                        {
                            topBlueLabel.Text = "A valid email address is required";
                            topBlueLabel.TextColor = Color.Red;
                            canRegisterUser = false;
                        }

                        // When validation fails, nothing is sent and control goes straight to the
                        // 1-second timer that clears ButtonClicked.
                        if (canRegisterUser)
                        {
                            //Final call to the server for Guest user registration.
                            GuestRegisterProductClass guestRegistration = new GuestRegisterProductClass
                            {
                                email = emailEntry.Text,
                                name = nameEntry.Text,
                                originated_from = "app.device-portal.example",
                                serial_number = MacAddress,
                                provider_id = "11",
                                retailer_id = "8",
                                qr_code_initiated = "false"
                            };
                            // A null model becomes "" so the Equals call below cannot throw. Only
                            // an exact, case-sensitive "TH-3000" gets the first product id; any
                            // other model, including an empty one, gets the second.
                            if (model == null)
                                model = "";
                            if (model.Equals("TH-3000"))
                            {
                                guestRegistration.product_id = "11914";
                            }
                            else
                            {
                                guestRegistration.product_id = "11915";
                            }

                            //For processing, replace everything we're looking at with a Activity indicator
                            topBlueLabel.IsVisible = false;
                            nameEntry.IsVisible = false;
                            emailEntry.IsVisible = false;
                            buttongrid.IsVisible = false;
                            createAccount.IsVisible = false;

                            var registeringPopup = new PopupPage(false);
                            registeringPopup.setLabelText("Registering the product...", true);
                            await PopupNavigation.Instance.PushAsync(registeringPopup);


                            //Get the TempToken first
                            var tempTokenResult = await Task.Run(() =>
                             {
                                 return DependencyService.Get<IAuth>().getGuestToken("guest-product-registration");
                             });

                            if (tempTokenResult.access_token != "failed")
                            {
                                //Send registration online to the server
                                var guestRegisterResult = await Task.Run(() =>
                                {
                                    return DependencyService.Get<IRegisterProduct>().guestRegisterProduct(guestRegistration, tempTokenResult.access_token);
                                });

                                // A null message is handled like a token failure and shows the
                                // same connection text.
                                if (guestRegisterResult.message != null)
                                {
                                    if (guestRegisterResult.message.Equals("created"))
                                    {
                                        // Errors from popping are swallowed, so the flow continues
                                        // even when the popup is already gone. The same pattern
                                        // wraps every PopAsync in this file.
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync();
                                        }
                                        catch
                                        {

                                        }

                                        // On success, the loading popup is swapped for a success
                                        // popup. That popup stays for 3 seconds and is then
                                        // popped.
                                        var popupPage = new PopupPage(false);
                                        popupPage.setLabelText("Product has been successfully registered!");
                                        await PopupNavigation.Instance.PushAsync(popupPage);

                                        await Task.Delay(TimeSpan.FromSeconds(3));

                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync();
                                        }
                                        catch
                                        {

                                        }

                                        UpdateMenuMessage message = new UpdateMenuMessage
                                        {
                                            message = "update"
                                        };

                                        // Sent on the main thread so MessagingCenter subscribers
                                        // to "UpdateMenuMessage" can refresh.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
                                        });

                                        // On success the form stays hidden. Only the label comes
                                        // back, now in black, followed by the explanation text and
                                        // the Continue button.
                                        topBlueLabel.TextColor = Color.Black;
                                        topBlueLabel.Text = "Your guest product registration from the Dalvotra Company has been received.";
                                        topBlueLabel.IsVisible = true;

                                        content.Children.Add(verifyLabel);
                                        content.Children.Add(ContinueButton);
                                    }
                                    else if (guestRegisterResult.errors != null)
                                    {
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync();
                                        }
                                        catch
                                        {

                                        }

                                        topBlueLabel.TextColor = Color.Red;
                                        if (guestRegisterResult.errors.email != null && guestRegisterResult.errors.email[0] != null)
                                        {
                                            topBlueLabel.Text = guestRegisterResult.errors.email[0];
                                        }
                                        else if (guestRegisterResult.errors.name != null && guestRegisterResult.errors.name[0] != null)
                                        {
                                            topBlueLabel.Text = guestRegisterResult.errors.name[0];
                                        }
                                        else if (guestRegisterResult.errors.serial_number != null && guestRegisterResult.errors.serial_number[0] != null)
                                        {
                                            topBlueLabel.Text = guestRegisterResult.errors.serial_number[0];
                                        }
                                        else
                                        {
                                            topBlueLabel.Text = guestRegisterResult.message;
                                        }

                                        // The form is restored so the user can fix the input and
                                        // tap Accept again once the 1-second timer has cleared
                                        // ButtonClicked.
                                        topBlueLabel.IsVisible = true;
                                        nameEntry.IsVisible = true;
                                        emailEntry.IsVisible = true;
                                        buttongrid.IsVisible = true;
                                        createAccount.IsVisible = true;
                                    }
                                    else
                                    {
                                        try
                                        {
                                            await PopupNavigation.Instance.PopAsync();
                                        }
                                        catch
                                        {

                                        }

                                        topBlueLabel.TextColor = Color.Red;
                                        topBlueLabel.Text = guestRegisterResult.message;

                                        topBlueLabel.IsVisible = true;
                                        nameEntry.IsVisible = true;
                                        emailEntry.IsVisible = true;
                                        buttongrid.IsVisible = true;
                                        createAccount.IsVisible = true;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync();
                                    }
                                    catch
                                    {

                                    }

                                    topBlueLabel.TextColor = Color.Red;
                                    topBlueLabel.Text = "There was an issue authenticating with the server. Please check your internet connection and try again.";

                                    topBlueLabel.IsVisible = true;
                                    nameEntry.IsVisible = true;
                                    emailEntry.IsVisible = true;
                                    buttongrid.IsVisible = true;
                                    createAccount.IsVisible = true;
                                }
                            }
                            else
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync();
                                }
                                catch
                                {

                                }

                                topBlueLabel.TextColor = Color.Red;
                                topBlueLabel.Text = "There was an issue authenticating with the server. Please check your internet connection and try again.";

                                topBlueLabel.IsVisible = true;
                                nameEntry.IsVisible = true;
                                emailEntry.IsVisible = true;
                                buttongrid.IsVisible = true;
                                createAccount.IsVisible = true;
                            }
                        }
                        // One-shot timer: returning false stops it after its first tick.
                        // ButtonClicked is cleared 1 second after the handler finishes its awaits,
                        // on every path including success, where Continue then relies on the flag.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        // The handler is async void, so this catch is the only place its
                        // exceptions are handled.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            var popupPageEx = new PopupPage(true);

                            popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                            await PopupNavigation.Instance.PushAsync(popupPageEx);
                        }
                    }
                };

                // Puts the start page below this page and then pops this page, so the start page
                // replaces it in the navigation stack.
                ContinueButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            System.Console.WriteLine("fja;lskdjf;lasjdf;klsadj");
                            var newStartUpPage = new QuickPointStartPage();
                            Navigation.InsertPageBefore(newStartUpPage, this);
                            await Navigation.PopAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            var popupPageEx = new PopupPage(true);

                            popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                            await PopupNavigation.Instance.PushAsync(popupPageEx);
                        }
                    }
                };

                // Waits 5 seconds, pops the top popup and broadcasts a menu update. It then
                // replaces this page with the start page only while CanNavigateToStartUp is still
                // true. IgnoreDisconnects runs first so that leaving the page does not fire the
                // disconnect handler.
                async Task NavigateToStartPageAfterDataAsync()
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));

                    try
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch
                    {

                    }

                    UpdateMenuMessage message = new UpdateMenuMessage
                    {
                        message = "update"
                    };

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
                    });

                    if (CanNavigateToStartUp)
                    {
                        IgnoreDisconnects();
                        var newStartUpPage = new QuickPointStartPage();
                        Navigation.InsertPageBefore(newStartUpPage, this);
                        await Navigation.PopAsync();
                    }
                }

                // async void wrapper with the signature that the DataRetrieved event of
                // SmartWaveLocationSettingsView accepts.
                async void LocationDataRetrieved()
                {
                    await NavigateToStartPageAfterDataAsync();
                }

                // Shows a progress popup, then branches on the tower data result: success goes on
                // to the start page; the exact error code "Null location using plugin" opens
                // location settings; any other failure shows an error, reports it and leaves the
                // page.
                async Task GetTowerDataAsync()
                {
                    var towerPopup = new PopupPage(false);
                    towerPopup.setLabelText("Getting HDTV channel info...", true);
                    await PopupNavigation.Instance.PushAsync(towerPopup);

                    // The local tower data is updated for this device's MAC address. The result
                    // carries isSuccessful and an errorCode string.
                    var towerResponse = await App.towerDataManager.UpdateLocalTowerDataWithResult(MacAddress);

                    if (towerResponse.isSuccessful)
                    {
                        await NavigateToStartPageAfterDataAsync();
                    }
                    else if (towerResponse.errorCode.Equals("Null location using plugin"))
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        // The view is sized to the page's current Width and centred. Its two
                        // events carry on to either the start page or the launch screen.
                        locationSettingsView = new SmartWaveLocationSettingsView(true) { HeightRequest = Width };
                        locationSettingsView.VerticalOptions = LayoutOptions.Center;
                        locationSettingsView.DataRetrieved += LocationDataRetrieved;
                        locationSettingsView.UserCancelled += NavigateToLaunchScreen;

                        // ButtonClicked is cleared 1 second later so the page can respond to taps
                        // again while the location popup is open.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });

                        // The settings popup is pushed on the main thread and is not awaited, so
                        // GetTowerDataAsync returns right after queuing it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(locationSettingsView, "Location"));
                        });
                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        var errorPopup = new PopupPage(true);
                        // Codes containing "address/zip" get a heading without the internet
                        // connection hint. Every other code gets that hint. Both headings show the
                        // raw errorCode as the second line.
                        if (towerResponse.errorCode.Contains("address/zip"))
                        {
                            errorPopup.SetLabels("There was an issue getting TV information.", towerResponse.errorCode);
                        }
                        else
                        {
                            errorPopup.SetLabels("There was an issue getting TV information. Please check your internet connection and try again.", towerResponse.errorCode);
                        }
                        await PopupNavigation.Instance.PushAsync(errorPopup);

                        // Best-effort report: the phone maker, model and error code are serialized
                        // to JSON and sent with the MAC address on a background thread. Any
                        // failure is ignored.
                        try
                        {
                            var errorData = new ErrorData();
                            errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Error with titan data, " + towerResponse.errorCode;
                            await Task.Run(() =>
                            {
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), MacAddress);
                            });
                        }
                        catch
                        {

                        }

                        // Stops watching for disconnects before NavigateToLaunchScreen disconnects
                        // the devices itself, so that this deliberate disconnect does not trigger
                        // DisconnectedFromDevice.
                        IgnoreDisconnects();
                        NavigateToLaunchScreen();
                    }
                }

                // Fills the shared registerProductClass and sends it through registerQR. A
                // "created" comment saves the product locally, sets the boost flag and shows
                // success for 3 seconds, then moves on to GetTowerDataAsync. Any other result
                // shows an error popup and leaves the page.
                async Task RegisterProductAsync()
                {
                    registerProductClass.retailer_id = "8";
                    registerProductClass.serial_number = MacAddress;
                    registerProductClass.provider_id = "11";
                    registerProductClass.receive_offers = "0";
                    registerProductClass.originated_from = "app.device-portal.example";
                    // Unlike the guest path, this request is marked as QR-initiated with "true",
                    // and offers are set to "0".
                    registerProductClass.qr_code_initiated = "true";

                    var registeringPopup = new PopupPage(false);
                    registeringPopup.setLabelText("Registering the product...", true);
                    await PopupNavigation.Instance.PushAsync(registeringPopup);

                    var registerResult = await Task.Run(() =>
                    {
                        return DependencyService.Get<IRegisterProduct>().registerQR(registerProductClass);
                    });

                    // comment is checked for null before Equals. Any other value, including null,
                    // goes to the error branch.
                    if (registerResult.comment != null && registerResult.comment.Equals("created"))
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        // The product is stored locally before the tower lookup, using the serial
                        // number, model, thumbnail and title from the server's reply.
                        SaveRegisteredProduct(registerResult.serial_number, registerResult.product.model_number, registerResult.product.thumbnail.filename, registerResult.product.short_title);
                        // Only the first QR code's capabilities are checked, and only when the
                        // array is non-empty and its variant and capabilities are not null.
                        if (registerResult.qrCodes != null && registerResult.qrCodes.Length != 0 && registerResult.qrCodes[0].variant != null && registerResult.qrCodes[0].variant.capabilities != null)
                        {
                            SetBoostFunction(registerResult.qrCodes[0].variant.capabilities);
                        }

                        var successPopup = new PopupPage(false);
                        successPopup.setLabelText("Product has been successfully registered!");
                        await PopupNavigation.Instance.PushAsync(successPopup);

                        await Task.Delay(TimeSpan.FromSeconds(3));

                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        await GetTowerDataAsync();
                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {

                        }

                        // When a message is present, the popup shows the first field error in this
                        // order: serial number, nickname, purchase date, then the message itself.
                        // With no message, a fixed connection error text is shown instead.
                        var errorPopup = new PopupPage(true);
                        if (registerResult.message != null)
                        {
                            if (registerResult.errors != null)
                            {
                                if (registerResult.errors.serial_number != null && registerResult.errors.serial_number[0] != null)
                                {
                                    errorPopup.setLabelText(registerResult.errors.serial_number[0]);
                                }
                                else if (registerResult.errors.nickname != null && registerResult.errors.nickname[0] != null)
                                {
                                    errorPopup.setLabelText(registerResult.errors.nickname[0]);
                                }
                                else if (registerResult.errors.purchased_at != null && registerResult.errors.purchased_at[0] != null)
                                {
                                    errorPopup.setLabelText(registerResult.errors.purchased_at[0]);
                                }
                                else
                                {
                                    errorPopup.setLabelText(registerResult.message);
                                }
                            }
                            else
                            {
                                errorPopup.setLabelText(registerResult.message);
                            }
                        }
                        else
                        {
                            errorPopup.setLabelText("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                        }
                        await PopupNavigation.Instance.PushAsync(errorPopup);

                        // Same order as the tower failure path: stop observing, then disconnect
                        // the devices and pop the page.
                        IgnoreDisconnects();
                        NavigateToLaunchScreen();
                    }
                }

                // The automatic flow starts by observing disconnects, then fetches every
                // registration on the account. A non-empty list is searched for this device. A
                // "404" comment sends the user to AccountPage. Any other result, such as an empty
                // list, goes straight to RegisterProductAsync.
                async void RetailerChosenGetConfigAfterSomeMoreChecks()
                {
                    try
                    {
                        ObserveDisconnects();
                        var loadingPopup = new PopupPage(false);
                        bool productFound = false;
                        loadingPopup.setLabelText("Getting Registered Products...", true);
                        await PopupNavigation.Instance.PushAsync(loadingPopup);

                        var serverInformation = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.device-portal.example/v2/products/registrations?paginated=false");
                        });

                        if (serverInformation.registrations != null && serverInformation.registrations.Length != 0)
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch
                            {

                            }

                            // The loop has no break, so every registration whose serial matches is
                            // saved and can set the boost flag. The match ignores case, so "AA:BB"
                            // matches "aa:bb".
                            foreach (RegisteredInformation registration in serverInformation.registrations)
                            {
                                if (registration.serial_number != null && registration.serial_number.Equals(MacAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    productFound = true;
                                    SaveRegisteredProduct(registration.serial_number, registration.product.model_number, registration.product.thumbnail.filename, registration.product.short_title);
                                    if (registration.redactedQrCodes != null && registration.redactedQrCodes.Length != 0 && registration.redactedQrCodes[0].variant != null && registration.redactedQrCodes[0].variant.capabilities != null)
                                    {
                                        SetBoostFunction(registration.redactedQrCodes[0].variant.capabilities);
                                    }
                                }
                            }

                            // A device already on the account skips registration and goes straight
                            // to tower data. Otherwise it is registered first.
                            if (productFound)
                            {
                                await GetTowerDataAsync();
                            }
                            else
                            {
                                await RegisterProductAsync();
                            }
                        }
                        else if (serverInformation.comment != null && serverInformation.comment.Equals("404"))
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch
                            {

                            }

                            AccountPage accountPage = new AccountPage(new ConnectInformation(), false, true, MacAddress, model, false, false);
                            Navigation.InsertPageBefore(accountPage, this);
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch
                            {

                            }

                            await RegisterProductAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(ex.ToString());
                            var popupPageEx = new PopupPage(true);

                            popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                            await PopupNavigation.Instance.PushAsync(popupPageEx);
                        }
                    }
                }

                // One-shot timer 500 ms after construction that removes the earlier setup pages
                // (start-up, terms, login, account and scanner) from the navigation stack, so
                // going back from here skips them. The stack is first copied and reversed, so
                // RemovePage runs while a separate list is being walked, from the top down. Pages
                // are matched by exact runtime type name, and any exception is ignored.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    try
                    {
                        var navigationStack = new List<Page>();
                        foreach (Page page in Navigation.NavigationStack)
                        {
                            navigationStack.Add(page);
                        }
                        navigationStack.Reverse();

                        foreach (Page page in navigationStack)
                        {
                            if (page.GetType().Name.Equals("StartUp") || page.GetType().Name.Equals("TermsAndConditions") ||
                                page.GetType().Name.Equals("LoginStartUp") || page.GetType().Name.Equals("AccountPage") ||
                                        page.GetType().Name.Equals("CodeScannerPage"))
                            {
                                Navigation.RemovePage(page);
                            }
                        }
                    }
                    catch
                    {

                    }
                    return false;
                });

                // With needsLogin, only the guest form is shown and nothing is sent until Accept
                // is tapped. Without it, the lookup flow starts 500 ms later from a one-shot
                // timer.
                if (needsLogin)
                {
                    topBlueLabel.Text = "Create a guest account";
                    content.Children.Add(topBlueLabel);
                    content.Children.Add(nameEntry);
                    content.Children.Add(emailEntry);
                    content.Children.Add(buttongrid);
                    content.Children.Add(createAccount);
                }
                else
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        // RetailerChosenGetConfigAfterSomeMoreChecks is async void, so the timer
                        // callback returns false at once while the flow runs on its own.
                        RetailerChosenGetConfigAfterSomeMoreChecks();
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(ex.ToString());
                    var popupPageEx = new PopupPage(true);

                    popupPageEx.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");

                    // Not awaited, because a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(popupPageEx);
                }
            }
        }

        /// <summary>
        /// Each time the page appears it calls RemoveDisconnect and then SetupForDisconnect, which
        /// pairs with the removal in OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IgnoreDisconnects();
            ObserveDisconnects();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        /// <summary>
        /// Called before every deliberate exit from the page and whenever the page disappears.
        /// </summary>
        public void IgnoreDisconnects()
        {
            App.deviceManager.RemoveDisconnect();
        }

        /// <summary>
        /// Callback given to the device manager. It returns true at once and queues its UI work on
        /// the main thread. That work shows a "Device Disconnected" popup, waits 2 seconds, clears
        /// CanNavigateToStartUp so a pending start-page navigation is skipped, pushes GridPage with
        /// the static current connection and its IP, rebuilds the menu and closes every popup.
        /// </summary>
        public bool DisconnectedFromDevice()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                System.Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
                var popupPage = new GenericTaskInProgressPopup("Device Disconnected");
                await PopupNavigation.Instance.PushAsync(popupPage);

                await Task.Delay(TimeSpan.FromSeconds(2));

                CanNavigateToStartUp = false;
                await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);

                await PopupNavigation.Instance.PopAllAsync();
            });

            return true;
        }

        /// <summary>
        /// Registers DisconnectedFromDevice with the device manager. It is called in OnAppearing
        /// and at the start of the automatic lookup flow.
        /// </summary>
        public void ObserveDisconnects()
        {
            App.deviceManager.SetupForDisconnect(DisconnectedFromDevice);
        }

        /// <summary>
        /// Hardware back does the same as the on-screen back button. Returning true suppresses the
        /// default back action, because NavigateToLaunchScreen pops the page itself. ButtonClicked
        /// is not cleared, so later presses are ignored.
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

        async private void DelayedNavigateToLaunchScreen()
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            var devices = new List<IDalvotraDevice>();
            try
            {
                devices = App.deviceManager.GetConnectedDevices();
            }
            catch
            {

            }
            foreach (IDalvotraDevice device in devices)
            {
                App.deviceManager.DisconnectDalvotraDevice(device);
            }
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Disconnects each connected device, then pops this page. If GetConnectedDevices throws,
        /// the list stays empty and the pop still happens. Because the method is async void,
        /// callers and event subscribers such as UserCancelled cannot await it.
        /// </summary>
        async private void NavigateToLaunchScreen()
        {
            var devices = new List<IDalvotraDevice>();
            try
            {
                devices = App.deviceManager.GetConnectedDevices();
            }
            catch
            {

            }

            foreach (IDalvotraDevice device in devices)
            {
                App.deviceManager.DisconnectDalvotraDevice(device);
            }
            await Navigation.PopAsync();

        }

        /// <summary>
        /// Stores the product in the local table and in secure storage, and sets the static display
        /// name and image used by QuickPointBasePage. The table is scanned for a row whose
        /// SerialNumber matches, ignoring case; if several match, the last one's Id and nickname
        /// are used.
        /// </summary>
        private void SaveRegisteredProduct(string serialNumber, string modelNumber, string thumbnailFileName, string shortTitle)
        {
            int productId = 0;
            bool isNewProduct = true;
            string nickname = "";
            foreach (DalvotraProduct product in App.connection.Table<DalvotraProduct>())
            {
                if (serialNumber.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase))
                {
                    productId = product.Id;
                    nickname = product.nickname;
                    isNewProduct = false;
                }
            }

            // A new serial is inserted without an Id or nickname. An existing one is replaced
            // under the same Id, keeping its nickname and updating its thumbnail file name.
            if (isNewProduct)
            {
                App.connection.Insert(new DalvotraProduct
                {
                    AdminPassword = "N/A",
                    SerialNumber = serialNumber,
                    ModelImageFileName = thumbnailFileName,
                    isBLE = true
                });
            }
            else
            {
                App.connection.InsertOrReplace(new DalvotraProduct
                {
                    AdminPassword = "N/A",
                    SerialNumber = serialNumber,
                    Id = productId,
                    ModelImageFileName = thumbnailFileName,
                    nickname = nickname,
                    isBLE = true
                });
            }

            // Secure storage is keyed by serial number, and the value joins the three parts with
            // commas. For example, model "M1", thumbnail "t.png" and title "Amp" are stored as
            // "M1,t.png,Amp".
            CrossSecureStorage.Current.SetValue(serialNumber, modelNumber + "," + thumbnailFileName + "," + shortTitle);
            // A null model number gives an empty display name. The display image is loaded from
            // the images host followed by the thumbnail file name.
            QuickPointBasePage._displayName = modelNumber ?? "";
            QuickPointBasePage.displayImage = ImageSource.FromUri(new Uri("https://images.device-portal.example/images/" + thumbnailFileName));
        }

        /// <summary>
        /// Sets the static hasBoostFunction to true when any capability is named exactly "preamp".
        /// It never sets the flag to false, so an earlier true value remains.
        /// </summary>
        private void SetBoostFunction(IEnumerable<QRCapabilities> capabilities)
        {
            foreach (QRCapabilities capability in capabilities)
            {
                if (capability.name.Equals("preamp"))
                {
                    QuickPointBasePage.hasBoostFunction = true;
                }
            }
        }
    }
}
