/*
 * Builds a page that lists the user's registered products, using registration data handed in by
 * the caller, and offers a way to register another one. The constructor builds the layout in code:
 * a top bar with back and logo images, a header with a divider, one row and separator per
 * registration, and a register strip. When a registration has a nickname, the constructor also
 * copies it into any matching local product row that has none. A message from UpdateGPSDevicePage
 * makes the page fetch the registrations again and rebuild the list in place. ButtonClicked is one
 * shared guard that stops the back tap, the hardware back button and the register tap from firing
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using Rollbar;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyRegisteredProducts : ContentPage
    {
        /// <summary>
        /// Set from the constructor's argument; nothing else in this page reads it.
        /// </summary>
        public ConnectInformation connectInfoProp { get; set; }  
        public ConnectInformation connect { get; set; }
        /// <summary>
        /// Prefix for embedded resource names; the full id is this prefix plus a file name, as in
        /// "Dalvotra.images.WLogoWhite.png".
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Shared re-entry guard; the back paths set it and never clear it, while the register path
        /// clears it again through RegisterButtonResetTimer.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// dalvotraWebServer must already hold the registrations; the constructor only reads them
        /// and makes no server call of its own.
        /// </summary>
        public MyRegisteredProducts(ConnectInformation connectInformation, DalvotraWebServer dalvotraWebServer)
        {
            // Any exception while building the page is logged to Rollbar and, when
            // App.displayErrorMSG is set, shown in a popup.
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                connectInfoProp = connectInformation;
                ButtonClicked = false;

                double frameheight = ((App.ScreenWidth / App.PixelDensity) * .125) / 3;

                BackgroundImage = "Background960x1440.png";

                // Top bar: a single row 45 units high, split into star columns of .15, .6 and .25
                // that add up to 1.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });


                grid.BackgroundColor = Color.FromHex("#6D6E71");
                //Add Image
                Image image = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,

                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1

                };

                // A transparent frame under the back image in column 0; it takes the same tap as
                // the image, so the whole left cell works as the back button.
                Frame topBar = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false

                };


            

                Image toggologo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center

                };


                Image image2 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,

                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1

                };

                // The logo sits in the right column and the back image in the left one, on top of
                // topBar, which was added first.
                grid.Children.Add(image, 2, 0);
                grid.Children.Add(topBar, 0, 0);
                grid.Children.Add(image2, 0, 0);

                var BackButton = new TapGestureRecognizer();
                // The flag blocks a second tap while the pop is under way; because nothing on this
                // path clears it, later back taps stay blocked.
                BackButton.Tapped += async (sender, e) => {

                    // handle the tap
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        // Not awaited: NavigateToLaunchScreen is async void and returns once the
                        // pop has started.
                        NavigateToLaunchScreen();
                    }
                };

                // One recognizer is shared by both views, so tapping either one runs the same
                // guarded handler.
                image2.GestureRecognizers.Add(BackButton);
                topBar.GestureRecognizers.Add(BackButton);

                Label managedevices = new Label
                {
                    Text = "Manage Devices",
                    FontSize = App.fontSize + 5,
                    TextColor = Color.FromHex("#565656"),
                    FontAttributes = FontAttributes.Bold,

                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center

                };

                Image registerImage = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "RegisteredProducts.png"),
                    Aspect = Aspect.AspectFit,

                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center

                };


                Grid line = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue()
                };

                Image search = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "RegisterProduct.png"),
                    Aspect = Aspect.AspectFit,

                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
 
                };
                Label registerLabel = new Label
                {
                    Text = "Register New Device",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,

                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center

                };

                var registerTap = new TapGestureRecognizer();
                // Uses a Command rather than the Tapped event and passes the label as the sender;
                // RegisterTapped never reads the sender.
                registerTap.Command = new Command(() => { RegisterTapped(registerLabel, new EventArgs()); });
                registerLabel.GestureRecognizers.Add(registerTap);
                  

                StackLayout productStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                Grid registerStrip = new Grid
                {
                    Margin = new Thickness(20, 5, 20, 15),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };



                // Register strip star widths are .10, .07, .13, .6 and .1, which add up to 1; the
                // icon goes in column 2 and the label in column 3.
                registerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) }); //0
                registerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.07, GridUnitType.Star) }); //1
                registerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.13, GridUnitType.Star) }); //2
                registerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) }); //3
                registerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star)}); //4

                // A fixed row 50 units high, so the strip keeps its height however many products
                // are listed above it.
                registerStrip.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

                registerStrip.Children.Add(search, 2, 0);
                registerStrip.Children.Add(registerLabel, 3, 0);

                // The header grid has seven star columns that add up to 1 (.01 + .09 + .09 + .3 +
                // .17 × 3).
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.01, GridUnitType.Star) }); //0
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.09, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.09, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.17, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.17, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.17, GridUnitType.Star) });

                // Row 1 (40 units) holds the title and row 4 (5 units) holds the divider; the
                // other thin rows only add spacing.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });//1
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });//2
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                layout.Children.Add(managedevices, 0, 1);

                // The divider starts in column 1 and, with the span of 6 set below, covers columns
                // 1 through 6, leaving column 0 as an indent.
                layout.Children.Add(line, 1, 4);

                // The title spans all seven columns so it centres across the whole width.
                Grid.SetColumnSpan(managedevices, 7);
                Grid.SetColumnSpan(line, 6);

                // If registrations is null this foreach throws, and the outer catch logs it; an
                // empty array just leaves productStack with no rows.
                foreach (RegisteredInformation registration in dalvotraWebServer.registrations)
                {
                    // Only a non-empty server nickname is copied; null or "" leaves the local rows
                    // untouched.
                    if (registration.nickname != null && registration.nickname.Length > 0)
                    {
                        foreach (DalvotraProduct product in App.connection.Table<DalvotraProduct>())
                        {
                            // Serial numbers are compared ignoring case, and a local row is
                            // updated only while its nickname is still null, so a nickname already
                            // set on the device is never overwritten.
                            if (registration.serial_number != null && registration.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase) && product.nickname == null)
                            {
                                // Builds a new object that carries the stored row's Id, password,
                                // serial and image name, adds the server nickname, and writes it
                                // with InsertOrReplace.
                                App.connection.InsertOrReplace(new DalvotraProduct
                                {
                                    AdminPassword = product.AdminPassword,
                                    SerialNumber = product.SerialNumber,
                                    Id = product.Id,
                                    ModelImageFileName = product.ModelImageFileName,
                                    nickname = registration.nickname
                                });
                            }
                        }
                    }

                    // Each row's height is a tenth of the screen height in layout units; for
                    // example 1920 pixels at density 3 gives 1920 / 3 / 10 = 64.
                    productStack.Children.Add(new RegisteredProductView(this, registration) { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, WidthRequest = 1000, HeightRequest = App.ScreenHeight / App.PixelDensity / 10 });
                    // A blue rule 2 units high follows each product row as a separator.
                    productStack.Children.Add(new Grid { BackgroundColor = DalvotraColors.DalvotraBlue(), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = 2 });
                }

                // productStack is added before registerStrip, so the register strip always appears
                // below the list.
                content.Children.Add(productStack);
                content.Children.Add(registerStrip);


                //wait for sent message from UpdateGPSPage
                MessagingCenter.Subscribe<UpdateGPSDevicePage>(this, "UpdateGPSDevicePage", async (message) => {

                    // The handler touches views and popups, so its work runs on the UI thread; the
                    // awaits inside keep the server call off that thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Holds the loading popup only after it has been pushed, so the catch can
                        // tell whether there is one to remove.
                        PopupPage loadingPopup = null;

                        try
                        {

                            //load MyRegisteredProducts from server and loop through adding a View child to ProductStack
                            await Task.Delay(TimeSpan.FromMilliseconds(500));


                            // The refresh runs only when no popup is open after the 500 ms wait;
                            // if one is still showing, the message is dropped and the list stays
                            // as it was.
                            if (PopupNavigation.Instance.PopupStack.Count == 0)
                            {


                                //load data with a popup
                                var popup = new PopupPage(false);
                                popup.setLabelText("Getting Registered Products...", true);
                                await PopupNavigation.Instance.PushAsync(popup);
                                loadingPopup = popup;


                                // The server call runs on a worker thread so the UI stays
                                // responsive. The result replaces the captured dalvotraWebServer
                                // for later messages.
                                dalvotraWebServer = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/products/registrations?paginated=false"));


                                // A null or empty result goes to the else branch, which closes the
                                // loading popup and leaves this page.
                                if (dalvotraWebServer.registrations != null && dalvotraWebServer.registrations.Length > 0)
                                {
                                    // Hidden while its children are rebuilt and shown again at the
                                    // end of the loop.
                                    productStack.IsVisible = false;

                                    //clear existing children
                                    var childrenlist = new List<View>();
                                    foreach (View listitem in productStack.Children)
                                    {
                                        childrenlist.Add(listitem);
                                    }
                                    foreach (View listitem in childrenlist)
                                    {
                                        productStack.Children.Remove(listitem);
                                    }

                                    //get registered products information
                                    foreach (RegisteredInformation registration in dalvotraWebServer.registrations)
                                    {


                                        // Same nickname sync as in the constructor, repeated for
                                        // the newly fetched registrations.
                                        if (registration.nickname != null && registration.nickname.Length > 0)
                                        {
                                            foreach (DalvotraProduct product in App.connection.Table<DalvotraProduct>())
                                            {
                                                if (registration.serial_number != null && registration.serial_number.Equals(product.SerialNumber, StringComparison.OrdinalIgnoreCase) && product.nickname == null)
                                                {
                                                    App.connection.InsertOrReplace(new DalvotraProduct
                                                    {
                                                        AdminPassword = product.AdminPassword,
                                                        SerialNumber = product.SerialNumber,
                                                        Id = product.Id,
                                                        ModelImageFileName = product.ModelImageFileName,
                                                        nickname = registration.nickname
                                                    });
                                                }
                                            }
                                        }

                                        // Rows built here use a fixed height of 80, not the
                                        // screen-based height used when the page is first built.
                                        productStack.Children.Add(new RegisteredProductView(this, registration) { Margin = new Thickness(0, 10, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, WidthRequest = 1000, HeightRequest = 80 });
                                        productStack.Children.Add(new Grid { BackgroundColor = DalvotraColors.DalvotraBlue(), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, HeightRequest = 2 });
 

                                    }
                                    productStack.IsVisible = true;

                                    try
                                    {
                                        // Closes the loading popup; any failure here is swallowed
                                        // so the rebuilt list still stays visible.
                                        await PopupNavigation.Instance.PopAsync();
                                    }
                                    catch
                                    {

                                    }



                                }
                                else
                                {

                                    try
                                    {
                                        //pop loading screen
                                        await PopupNavigation.Instance.PopAsync();
                                        

                                    }
                                    catch
                                    {
                                    }

                                    // This popup stays open after this page is popped off the
                                    // navigation stack on the next line, so the user sees the
                                    // message on the previous page.
                                    var popup2 = new PopupPage(true);
                                    popup2.setLabelText("No Products Registered", false);
                                    await PopupNavigation.Instance.PushAsync(popup2);
                                    
                                    await Navigation.PopAsync();

                                }

                            }

                        }
                        catch (Exception e)
                        {
                            // Removes the loading popup only if it is still on the stack, so an
                            // unrelated popup is not closed by mistake.
                            if (loadingPopup != null && PopupNavigation.Instance.PopupStack.Contains(loadingPopup))
                            {
                                try { await PopupNavigation.Instance.RemovePageAsync(loadingPopup); } catch { }
                            }
                            // Logged even when displayErrorMSG is off; the flag only controls the
                            // console output and the alert popup.
                            RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                            if (App.displayErrorMSG)
                            {
                                Console.WriteLine(e.ToString());
                                // display alert
                                var popup2 = new PopupPage(true);
                                popup2.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                await PopupNavigation.Instance.PushAsync(popup2);

                            }


                        }

                    });
                });

            }
            catch (Exception e)
            {
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    // display alert
                    var popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited, because a constructor cannot await; the popup is pushed in the
                    // background.
                    PopupNavigation.Instance.PushAsync(popup);

                }

            }

        }

        /// <summary>
        /// Sends the hardware back button through the same guarded path as the on-screen back tap;
        /// returning true tells the platform not to do its own back handling.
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
        /// async void, so callers cannot await it or catch its exceptions.
        /// </summary>
        async void NavigateToLaunchScreen()
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Timer callback: clears the guard and returns false, so Device.StartTimer runs it only
        /// once.
        /// </summary>
        private bool RegisterButtonResetTimer()
        {
            ButtonClicked = false;
            return false;
        }

        /// <summary>
        /// Tries the connectivity check up to three times, passing 3, 6 and then 9, and stops at
        /// the first result that equals "success" exactly (case-sensitive).
        /// </summary>
        internal static async Task<bool> hasInternet()
        {
            try
            {
                // A null result would throw on Equals and end in the catch below, which returns
                // false.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                {
                    // A pass on the second or third try still returns true, but first sends an
                    // error record with the device maker and model noting which retry succeeded.
                    ErrorData errdata = new ErrorData();
                    errdata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errdata), "app.vendor.example"));
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                {
                    ErrorData errdata = new ErrorData();
                    errdata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9";
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errdata), "app.vendor.example"));
                    return true;
                }

                // Reached only when all three checks fail.
                return false;
            }
            catch (Exception e)
            {
                // Every exception here returns false, so callers treat an error the same as having
                // no connection.
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    // display alert

                    ErrorData errdata = new ErrorData();
                    // The error report and the alert are both inside the displayErrorMSG check;
                    // when it is off, only Rollbar receives the exception.
                    errdata.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errdata), "app.vendor.example"));


                    var popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup);

                }

                return false;
            }
        }


        /// <summary>
        /// Runs the connectivity check, then opens the RegisterProduct popup or a no-connection
        /// message, and keeps further taps blocked until about a second after that popup is pushed.
        /// </summary>
        async void RegisterTapped(object sender, EventArgs e)
        {
            try
            {
                // Taps that arrive while a check is still running, or within the one-second
                // window, are ignored.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // The check can take several attempts, and the guard stays set the whole time,
                    // so repeated taps cannot queue more checks.
                    if (await hasInternet())
                    {
                        await PopupNavigation.Instance.PushAsync(new RegisterProduct());
                    }
                    else
                    {
                        var popup = new PopupPage(true);
                        popup.setLabelText("No internet connection. Check your network and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popup);
                    }

                    // The timer starts only after the popup has been pushed; for example, a check
                    // taking 2 s puts the reset about 3 s after the tap.
                    Device.StartTimer(TimeSpan.FromSeconds(1), RegisterButtonResetTimer);
                }
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    // display alert
                    var popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup);
                }
                // The guard is reset on the error path too, so an exception does not leave the
                // register button dead.
                Device.StartTimer(TimeSpan.FromSeconds(1), RegisterButtonResetTimer);
            }

        }

    }
}
