/*
 * Shows the user's GPS-enabled registrations as a list under a header bar. Each registration gets
 * a block of rows with its nickname or model number, a View button, an Edit button and its serial
 * number. The constructor builds the blocks from the registrations already held by the passed
 * web-server object and copies each nickname into matching rows of the local product table. A
 * MessagingCenter handler later refetches the registrations, removes every child after the first
 * three and rebuilds the same blocks, or shows a message and leaves the page when none come back.
 * A single ButtonClicked flag is shared by the header tap, the hardware back button, View and
 * Edit, so only one of these actions starts at a time.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Rollbar;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPSDeviceListPage : ContentPage
    {
        /// <summary>
        /// Holds the connection details given to the constructor; the View commands capture the
        /// constructor parameter directly rather than reading this property.
        /// </summary>
        public ConnectInformation connectInfoProp { get; set; }
        public ConnectInformation connect { get; set; }
        /// <summary>
        /// Prefix for embedded resource names; every image is loaded with
        /// ImageSource.FromResource(imagePath + file name), so the prefix must end with the dot
        /// that comes before the file name.
        /// </summary>
        public string imagePath { get; set; }
        /// <summary>
        /// Guard against repeated taps. The header tap and the back button set it and do not clear
        /// it, because the page is being left. View and Edit set it and clear it again one second
        /// later through a one-shot timer.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public bool getinfo { get; set; }

        /// <summary>
        /// The whole body runs inside one try. A failure at any step is logged to Rollbar and, when
        /// App.displayErrorMSG is set, shown in an error popup. The page is still returned with
        /// whatever was added before the failure.
        /// </summary>
        public GPSDeviceListPage(ConnectInformation connectInformation, DalvotraWebServer dalvotraWebServer, bool ShouldShow)
        {
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                connectInfoProp = connectInformation;
                ButtonClicked = false;
                BackgroundImage = "Background960x1440.png";

                // Header bar: one 45-unit row split into star columns in the ratio .15 : .6 : .25.
                // On a 360-wide page the columns are 54, 216 and 90 wide.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(45)

                });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");


                // Scales label text with screen width. For example, a ScreenWidth of 1080 and a
                // PixelDensity of 3 give 360 * .125 = 45, then 45 / 3 = 15, then 15 * .8 = 12.
                var fontSize = ((App.ScreenWidth / App.PixelDensity) * .125)/3 * .8;


                // Logo in the right header column, pinned to the top-right corner of its cell.
                Image main = new Image { Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"), Aspect = Aspect.AspectFit };
                main.VerticalOptions = LayoutOptions.Start;
                main.HorizontalOptions = LayoutOptions.End;
                main.Margin = new Thickness(0, 5, 5, 5);
                main.Opacity = 1;
                // Transparent, shadowless frame that shares column 0 with the back arrow and gets
                // the same tap recognizer, so a tap on either one goes back.
                Frame middle = new Frame();

                middle.BackgroundColor = Color.Transparent;
                middle.HasShadow = false;
                Image middleImage = new Image { Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"), Aspect = Aspect.AspectFit };
                middleImage.HorizontalOptions = LayoutOptions.Center;
                middleImage.VerticalOptions = LayoutOptions.Center;
                Image left = new Image { Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"), Aspect = Aspect.AspectFit };
                left.VerticalOptions = LayoutOptions.Start;

                left.HorizontalOptions = LayoutOptions.Start;
                left.Margin = new Thickness(5, 5, 5, 5);
                left.Opacity = 1;
                grid.Children.Add(main, 2, 0);
                // The frame is added before the arrow, so the arrow is drawn above it in the same
                // cell.
                grid.Children.Add(middle, 0, 0);
                grid.Children.Add(left, 0, 0);
                var TapGestureRecognizer = new TapGestureRecognizer();
                // Sets the shared flag before navigating, so a second tap or a hardware back press
                // during the pop does nothing.
                TapGestureRecognizer.Tapped += async (sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        NavigateToLaunchScreen();
                    }
                };
                left.GestureRecognizers.Add(TapGestureRecognizer);
                middle.GestureRecognizers.Add(TapGestureRecognizer);


                Label DalvotraProducts = new Label
                {
                    Text = "My GPS Devices",
                    FontSize = App.fontSize + 5,
                    TextColor = Color.FromHex("#565656"),
                    FontAttributes = FontAttributes.Bold
                };
                DalvotraProducts.VerticalOptions = LayoutOptions.Center;

                DalvotraProducts.HorizontalOptions = LayoutOptions.Center;
                // A second name for the title label, used when placing it in the grid and setting
                // its span.
                Label label = DalvotraProducts;

                //DEVICES
                Image imgGps = new Image { Source = ImageSource.FromResource(imagePath + "FindMyDevice.png"), Aspect = Aspect.AspectFit };
                imgGps.VerticalOptions = LayoutOptions.Center;

                imgGps.HorizontalOptions = LayoutOptions.Center;


                // Thin blue bar in row 4 (5 units high). It starts at column 1 and spans five
                // columns, so the narrow .01 column stays empty.
                Grid devices = new Grid
                {
                    BackgroundColor = Utility.DalvotraColors.DalvotraBlue()
                };               

                // Body columns in the ratio .01 : .1 : .1 : .4 : .2 : .19. Device rows use column
                // 1 onward: the name spans columns 1-3, the serial spans 2-3 so it is indented by
                // one column, View sits in column 4 and Edit in column 5.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.01, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.19, GridUnitType.Star) });





                // Fixed rows 0-6: spacer, title (40), image (60), spacer, blue bar, spacer and a
                // 10-unit gap. Device blocks start right after them, which is why count starts at
                // 7.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                // Only these three children come before the device rows. The reload handler
                // depends on this when it keeps exactly the first three children.
                layout.Children.Add(label, 0, 1);
                layout.Children.Add(imgGps, 0, 2);
                layout.Children.Add(devices, 1, 4);
                Grid.SetColumnSpan(label, 6);
                Grid.SetColumnSpan(imgGps, 6);
                Grid.SetColumnSpan(devices, 5);

                // Next free row index. Each registration uses four rows and moves count forward by
                // four.
                int count = 7;

                // In C# each foreach iteration gets a new value variable, so every View and Edit
                // command created below captures its own registration.
                foreach (RegisteredInformation value in dalvotraWebServer.registrations)
                {


                    //adding name of product to list
                    if (value.nickname != null && value.nickname.Length > 0)
                    {
                        layout.Children.Add(new Label
                        {
                            Text = value.nickname,
                            FontSize = fontSize,
                            TextColor = Utility.DalvotraColors.DalvotraBlue(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start,

                        },1,4,count,count+1);

                        // Copies the server nickname into every locally stored product whose
                        // serial matches ignoring case. Each write keeps the stored Id, admin
                        // password and image file name and replaces only the nickname.
                        foreach (var item in App.connection.Table<DalvotraProduct>())
                        {
                            if (value.serial_number.Equals(item.SerialNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                App.connection.InsertOrReplace(new DalvotraProduct
                                {
                                    AdminPassword = item.AdminPassword,
                                    SerialNumber = item.SerialNumber,
                                    Id = item.Id,
                                    ModelImageFileName = item.ModelImageFileName,
                                    nickname = value.nickname
                                });
                            }
                        }
                    }
                    else
                    {
                        // Without a nickname the model number is shown instead, and the local
                        // table is left unchanged.
                        layout.Children.Add(new Label
                        {
                            Text = value.product.model_number,
                            FontSize = fontSize,
                            TextColor = Utility.DalvotraColors.DalvotraBlue(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Start,

                        },1,4,count,count+1);
                    }



                    // View button in column 4 of the block's first row, sized with the same
                    // computed fontSize as the labels.
                    layout.Children.Add(new Button
                    {
                        Text = "View",
                        CornerRadius = 5,
                        FontSize = fontSize,
                        BackgroundColor = Color.FromHex("#008bce"),
                        TextColor = Color.White,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Command = new Command(() =>
                        {
                            // Checked when the command runs. Another View or Edit tap within a
                            // second of this one, or during a back navigation, is ignored.
                            if (!ButtonClicked)
                            {
                                try
                                {
                                    ButtonClicked = true;
                                    // Opens the device page for this registration's id and serial,
                                    // passing the constructor's connection details.
                                    Navigation.PushAsync(new MainPage(connectInformation, false, value.id, value.serial_number));
                                    // One-shot timer: returning false stops it after its first
                                    // tick, which re-enables the buttons one second after the push
                                    // starts.
                                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                    {
                                        ButtonClicked = false;
                                        return false;
                                    });
                                }
                                catch (Exception ex)
                                {
                                    // Failures are always logged; the error popup appears only
                                    // when App.displayErrorMSG is set.
                                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                                    if (App.displayErrorMSG)
                                    {
                                        Console.WriteLine(ex.ToString());
                                        PopupPage error = new PopupPage(true);
                                        error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                        PopupNavigation.Instance.PushAsync(error);
                                    }
                                }
                            }
                        })
                    },4,count);
                    

                    // Edit button in column 5 of the same row as View, kept at the right edge with
                    // a 5-unit right margin.
                    layout.Children.Add(new ImageButton
                    {
                        Source = ImageSource.FromResource(imagePath + "Edit.png"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        BackgroundColor = Color.Transparent,
                        Margin = new Thickness(0, 0, 5, 0),
                        Command = new Command(() =>
                        {
                            if (!ButtonClicked)
                            {
                                try
                                {
                                    ButtonClicked = true;
                                    // Opens the edit popup with this registration's serial, id and
                                    // nickname; the nickname passed may be null or empty.
                                    PopupNavigation.Instance.PushAsync(new EditGPSDevice(value.serial_number, value.id, value.nickname));
                                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                    {
                                        ButtonClicked = false;
                                        return false;
                                    });
                                }
                                catch (Exception ex)
                                {
                                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                                    if (App.displayErrorMSG)
                                    {
                                        Console.WriteLine(ex.ToString());
                                        PopupPage error = new PopupPage(true);
                                        error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                        PopupNavigation.Instance.PushAsync(error);
                                    }
                                }
                            }
                        })
                    },5,count);

                    // The two pre-increments are evaluated left to right. With count 7, the serial
                    // label gets top 8 and bottom 9, so it fills row 8 only, and count becomes 9.
                    layout.Children.Add(new Label
                    {
                        Text = value.serial_number,
                        FontSize = fontSize,
                        TextColor = Color.FromHex("#565656"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                    },2,4,++count,++count);


                    //start space
                    layout.Children.Add(new Grid
                    {
                        BackgroundColor = Utility.DalvotraColors.DalvotraBlue()
                    },1,6,count,++count);
                    // Continuing the example, the 2-high blue separator takes row 9 across columns
                    // 1-5 and count reaches 10. This increment moves count to 11, the first row of
                    // the next block, and leaves row 10 empty as the gap.
                    count++;


                    // Defines the four rows the block just used: 30 for the name and buttons, 20
                    // for the serial, 2 for the separator and 10 for the gap. Because they are
                    // appended in order, they line up with rows 7-10 for the first block, 11-14
                    // for the second, and so on.
                    layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                    layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                    layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
                    layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });




                }
                // The handler stays subscribed so that each message performs a reload.
                MessagingCenter.Subscribe<UpdateGPSDevicePage>(this, "UpdateGPSDevicePage", message => {
                    // MessagingCenter runs the handler on the thread that sent the message, so the
                    // work is moved to the main thread before it touches popups or the layout.
                    Device.BeginInvokeOnMainThread(async () => {
                        // Declared outside the try so the catch can remove this loading popup if
                        // the reload fails.
                        PopupPage popup = null;
                        try
                        {
                            await Task.Delay(TimeSpan.FromMilliseconds(500));
                            // After a half-second pause, the reload runs only when no popup is
                            // shown. A message that arrives while any popup is still open is
                            // dropped, not retried.
                            if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
                            {
                                //show loading screen
                                popup = new PopupPage(false);
                                popup.setLabelText("Getting Registered GPS Products...", true);
                                // Awaited, so the loading popup is on the stack before the fetch
                                // starts.
                                await PopupNavigation.Instance.PushAsync(popup, true);
                                // The server request runs on a thread-pool thread. The await
                                // resumes on the main thread's context before the layout is
                                // changed.
                                var products = await Task.Run(() => {
                                    return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.devices.example/v2/products/registrations?gps_enabled=1&paginated=false");
                                });
                                // A null or empty list goes to the else branch, which leaves the
                                // page instead of showing an empty list. Old rows are removed only
                                // after a non-empty list arrives.
                                if (products.registrations != null && products.registrations.Length != 0)
                                {
                                    //removing old products
                                    int childCount = layout.Children.Count;
                                    int childCountCurrent = 0;
                                    // Removes every child except the first three (title, image and
                                    // blue bar). Enumerable.Reverse copies the children before
                                    // yielding them, so removing inside the loop does not disturb
                                    // it. The first childCount - 3 items of the reversed copy are
                                    // the device views; with two devices shown, 13 children lead
                                    // to 10 removals.
                                    if (childCount > 3)
                                    {
                                        foreach (Xamarin.Forms.View dObj in layout.Children.Reverse())
                                        {
                                            if (childCountCurrent < childCount - 3)
                                            {
                                                layout.Children.Remove(dObj);
                                            }
                                            childCountCurrent++;
                                        }

                                    }

                                    //put back in regitsterd devices
                                    count = 7;

                                    // Rebuilds from row 7 using the same four-row block per
                                    // registration as the constructor. count is the constructor's
                                    // local, captured by this handler, and is reset to 7 just
                                    // before this loop.
                                    foreach (RegisteredInformation value in products.registrations)
                                    {


                                        //adding name of product to list
                                        if (value.nickname != null && value.nickname.Length > 0)
                                        {
                                            layout.Children.Add(new Label
                                            {
                                                Text = value.nickname,
                                                FontSize = fontSize,
                                                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start,

                                            }, 1, 4, count, count + 1);

                                            // The same local nickname copy as in the constructor,
                                            // but this comparison uses the default string Equals,
                                            // which is ordinal and case-sensitive. Serials that
                                            // differ only in case are not updated here.
                                            foreach (var item in App.connection.Table<DalvotraProduct>())
                                            {
                                                if (value.serial_number.Equals(item.SerialNumber))
                                                {
                                                    App.connection.InsertOrReplace(new DalvotraProduct
                                                    {
                                                        AdminPassword = item.AdminPassword,
                                                        SerialNumber = item.SerialNumber,
                                                        Id = item.Id,
                                                        ModelImageFileName = item.ModelImageFileName,
                                                        nickname = value.nickname
                                                    });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            layout.Children.Add(new Label
                                            {
                                                Text = value.product.model_number,
                                                FontSize = fontSize,
                                                TextColor = Utility.DalvotraColors.DalvotraBlue(),
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start,

                                            }, 1, 4, count, count + 1);
                                        }



                                        // Same View button as the constructor's, except that its
                                        // font size is fixed at 9 instead of the computed
                                        // fontSize.
                                        layout.Children.Add(new Button
                                        {
                                            Text = "View",
                                            FontSize = 9,
                                            CornerRadius = 5,
                                            BackgroundColor = Color.FromHex("#008bce"),
                                            TextColor = Color.White,
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            Command = new Command(() =>
                                            {
                                                if (!ButtonClicked)
                                                {
                                                    try
                                                    {
                                                        ButtonClicked = true;
                                                        Navigation.PushAsync(new MainPage(connectInformation, false, value.id, value.serial_number));
                                                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                                        {
                                                            ButtonClicked = false;
                                                            return false;
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                                                        if (App.displayErrorMSG)
                                                        {
                                                            Console.WriteLine(ex.ToString());
                                                            PopupPage error = new PopupPage(true);
                                                            error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                                            PopupNavigation.Instance.PushAsync(error);
                                                        }
                                                    }
                                                }
                                            })
                                        }, 4, count);


                                        layout.Children.Add(new ImageButton
                                        {
                                            Source = ImageSource.FromResource(imagePath + "Edit.png"),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.End,
                                            BackgroundColor = Color.Transparent,
                                            Margin = new Thickness(0, 0, 5, 0),
                                            Command = new Command(() =>
                                            {
                                                if (!ButtonClicked)
                                                {
                                                    try
                                                    {
                                                        ButtonClicked = true;
                                                        PopupNavigation.Instance.PushAsync(new EditGPSDevice(value.serial_number, value.id, value.nickname));
                                                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                                        {
                                                            ButtonClicked = false;
                                                            return false;
                                                        });
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                                                        if (App.displayErrorMSG)
                                                        {
                                                            Console.WriteLine(ex.ToString());
                                                            PopupPage error = new PopupPage(true);
                                                            error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                                            PopupNavigation.Instance.PushAsync(error);
                                                        }
                                                    }
                                                }
                                            })
                                        }, 5, count);

                                        // Same row arithmetic as the constructor: the serial goes
                                        // on the row after the name, followed by the separator,
                                        // the gap and four new row definitions.
                                        layout.Children.Add(new Label
                                        {
                                            Text = value.serial_number,
                                            FontSize = fontSize,
                                            TextColor = Color.FromHex("#565656"),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Start,
                                        }, 2, 4, ++count, ++count);


                                        //start space
                                        layout.Children.Add(new Grid
                                        {
                                            BackgroundColor = Utility.DalvotraColors.DalvotraBlue()
                                        }, 1, 6, count, ++count);
                                        count++;


                                        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                                        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                                        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
                                        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });




                                    }


                                    // Closes the loading popup. Any failure while closing it is
                                    // ignored, so the rebuilt list stays in place.
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {
                                        //nothing
                                    }
                                }
                                else
                                {
                                    // Closes the loading popup before the message is shown,
                                    // ignoring any failure.
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {
                                        //nothing
                                    }
                                    
                                    // Tells the user, unsubscribes so this page stops reacting to
                                    // the message, and then pops the page from the navigation
                                    // stack.
                                    PopupPage popupError = new PopupPage(true);
                                    popupError.setLabelText("No GPS Products Registered", false);
                                    await PopupNavigation.Instance.PushAsync(popupError, true);
                                    MessagingCenter.Unsubscribe<UpdateGPSDevicePage>(this, "UpdateGPSDevicePage");
                                    await Navigation.PopAsync();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Removes only the loading popup this handler pushed, and only
                                // while it is still on the stack, so a popup opened elsewhere is
                                // left alone.
                                if (popup != null && PopupNavigation.Instance.PopupStack.Contains(popup))
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(popup, true);
                                }
                            }
                            catch
                            {
                                //nothing
                            }
                            // Always logged. The error popup appears only when App.displayErrorMSG
                            // is set, and here its push is awaited.
                            RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                            if (App.displayErrorMSG)
                            {
                                Console.WriteLine(ex.ToString());
                                PopupPage error = new PopupPage(true);
                                error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                await PopupNavigation.Instance.PushAsync(error, true);
                            }
                        }
                    });

                });

            }
            catch (Exception e)
            {
                // Reached when any step of the build throws. Rows added before that step remain,
                // and because the MessagingCenter subscription comes last, a failure before it
                // means the page never reloads.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage error = new PopupPage(true);
                    error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(error);
                }
            }
        }
        /// <summary>
        /// Only calls the base implementation. The list is built once in the constructor and
        /// refreshed only by the message handler, not each time the page appears.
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
        /// Returns true in every case, so the platform's default back navigation never runs. The
        /// page is popped through NavigateToLaunchScreen instead, which also unsubscribes. A press
        /// while the flag is already set is swallowed with no effect.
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


        //navigaiton methods
        private async void NavigateToLaunchScreen()
        {
            // An async void method gives callers no task, so a failing pop is caught and logged
            // here instead of escaping.
            try
            {
                // The page is left, so it no longer reloads on a rename.
                MessagingCenter.Unsubscribe<UpdateGPSDevicePage>(this, "UpdateGPSDevicePage");
                await Navigation.PopAsync();
            }
            catch (Exception e)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());
                    PopupPage error = new PopupPage(true);
                    error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(error, true);
                }
            }
        }


    }
}
