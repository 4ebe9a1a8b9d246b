/*
 * Builds a popup that lists saved Wi-Fi networks from a ResponseObject, one grid row per entry in
 * its hotspots, each row with Connect, edit and delete controls, plus a Close bar underneath. The
 * grid and stack come from XAML, and rows are added in code after InitializeComponent. Connect
 * sends a command through the ISendCommand dependency service on a worker thread and swaps a
 * progress popup for a result popup, while edit and delete push other popups for that row's
 * network. One ButtonClicked flag, shared by every button, debounces taps: each handler sets it,
 * and all but Close clear it one second later with a one-shot timer.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavedNetworkPopup : Rg.Plugins.Popup.Pages.PopupPage {
        /// <summary>
        /// When false, the back button pops this popup; when true, the press is swallowed. The
        /// constructor sets it to true, so it takes effect only if changed afterwards.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Prefix for embedded resource names; a file name is appended to it, as in
        /// "Dalvotra.images." + "Edit.png".
        /// </summary>
        public string imagePath { get; set; }
        public ConnectInformation connectInformation { get; set; }
        public object permissionChecked { get; }
        /// <summary>
        /// While true, every tap handler on this page returns without acting. Close sets it and
        /// never clears it, so the page's other buttons stay inert after a Close tap.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// responseObject.hotspots is enumerated directly, so a null response or list throws and
        /// ends up in the outer catch with the page only partly built.
        /// </summary>
        public SavedNetworkPopup(ConnectInformation connect, ResponseObject responseObject)
        {

            try
            {

                // layout, stack and title are elements named in the XAML and are null until
                // InitializeComponent runs, so this call has to come before any step that touches
                // them.
                InitializeComponent();

                imagePath = "Dalvotra.images.";
                this.preventBackButton = true;

                // Scales text to the screen's width in density-independent units: with ScreenWidth
                // 1080 and PixelDensity 3, 1080 / 3 = 360, * 0.125 = 45, / 3 = 15, * 0.8 = 12.
                // This size is used only for the per-network SSID and security labels.
                double fontSize = (App.ScreenWidth / App.PixelDensity * 0.125) / 3 * 0.8;
                ButtonClicked = false;

                title.TextColor = DalvotraColors.DalvotraBlue();

                Label ssid_label = new Label() { Text = "SSID", FontSize = App.fontSize - 5, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = DalvotraColors.DalvotraBlue() };
                Label security_label = new Label() { Text = "Security", FontSize = App.fontSize - 5, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = DalvotraColors.DalvotraBlue() };
                Label priority_label = new Label() { Text = "Priority", FontSize = App.fontSize - 5, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = DalvotraColors.DalvotraBlue() };

                Label ssid_data = new Label() { Text = "WBF25", FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#565656") };
                Label security_data = new Label() { Text = "WPA2 PSK", FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#565656") };
                Label priority_data = new Label() { Text = "First", FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#565656") };

                Image editImage = new Image() { Source = ImageSource.FromResource(imagePath + "Edit.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit };
                Image deleteImage = new Image() { Source = ImageSource.FromResource(imagePath + "Delete.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit };


                // Bottom bar with star columns 0.3 / 0.4 / 0.3, so the Close button placed in the
                // middle column gets 40% of the width, centred.
                Grid layout_menu = new Grid();
                layout_menu.BackgroundColor = Color.White;
                layout_menu.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                layout_menu.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                layout_menu.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

                Button buttonExit = new Button() { Text = "Close", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White };
                buttonExit.Clicked += async (sender, e) => {


                    // The check and set run on the UI thread, so a second tap that arrives while
                    // PopAsync is still animating finds the flag already set.
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        try
                        {
                            // Pops the top popup, which is this page while it is showing; a
                            // failure to pop is ignored.
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch (Exception)
                        {

                        }
                    }
                };

                layout_menu.Children.Add(buttonExit, 1, 0);







                // Column weights add up to 1.0 (0.001 + 0.4 + 0.2 + 0.2 + 0.0995 + 0.0995). Column
                // 0 is a near-zero spacer, and columns 1 to 5 hold SSID, security, Connect, edit
                // and delete.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.001, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.0995, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.0995, GridUnitType.Star) });

                // Row 0 is a 10-unit gap, row 1 the 20-unit header, and rows 2 to 8 are 35 units
                // each, leaving room for seven networks before the loop adds rows.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });




                // Grid.Children.Add takes the column first and then the row, so the headers sit in
                // columns 1 and 2 of row 1.
                layout.Children.Add(ssid_label, 1, 1);
                layout.Children.Add(security_label, 2, 1);

                // Grid row for the next network, starting just below the header row 1.
                int x = 2;

                // The foreach variable is a new variable on each pass, so the commands built below
                // each capture their own row's network.
                foreach (SavedNetworks savedNetworks in responseObject.hotspots)
                {
                    layout.Children.Add(new Label() { Text = savedNetworks.ssid, FontSize = fontSize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#565656") }, 1, x);
                    layout.Children.Add(new Label() { Text = savedNetworks.encryption, FontSize = fontSize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#565656") }, 2, x);

                    Button buttonConnect = new Button() { Text = "Connect", FontSize = 12, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White };
                    buttonConnect.Command = new Command(async () =>
                    {
                        // Bails out while any other tap is in progress. The flag is set before the
                        // first await, so a double tap cannot send two commands.
                        if (ButtonClicked)
                        {
                            return;
                        }
                        ButtonClicked = true;
                        // True only while the progress popup is on the stack, so the catch below
                        // pops it only when it really was pushed and does not remove some other
                        // page.
                        bool connectingShown = false;

                        try
                        {




                            //Open a popup to let the user know we are attempting to communicate
                            PopupPage displayPopup = new PopupPage(false);
                            displayPopup.setLabelText("Connecting to " + savedNetworks.ssid + "...", true);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(displayPopup, true);
                            connectingShown = true;
                            // Random.Next's upper bound is exclusive, so the id is "0" to "998".
                            String resourceid = new Random().Next(0, 999).ToString();

                            // The Properties indexer throws if a key is absent, which lands in the
                            // catch. `as String` yields null when the stored value is not a
                            // string.
                            String admin_password = Application.Current.Properties["password"] as String;
                            String ConnectIP = Application.Current.Properties["ConnectIP"] as String;

                            CommandObject commandObject = new CommandObject
                            {
                                CommandDestination = "ConnecT",
                                DestinationIP = ConnectIP,
                                resourceid = resourceid,
                                admin_Password = admin_password,
                                ConnectToSavedNetwork = "yes",
                                SSID = savedNetworks.ssid
                            };



                            // SendCommand blocks, so it runs on the thread pool to keep the UI
                            // thread free to show the progress popup. The await then continues on
                            // the calling context, where the popups are touched.
                            ResponseObject commandResponse = await Task.Run(() =>
                            {
                                return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
                            });


                            // Only the exact string "success" counts; any other value takes the
                            // else branch. A null response or task throws and goes to the catch.
                            if (commandResponse.task.Equals("success"))
                            {
                                try
                                {
                                    // Pops the progress popup first, so the result popup replaces
                                    // it instead of stacking above it.
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                catch (Exception)
                                {

                                }
                                connectingShown = false;
                                //Open a popup just to notify if a sucess occured
                                PopupPage loginSucessPopup = new PopupPage(true);
                                loginSucessPopup.SetLabels("The ConnecT is attempting to connect to " + savedNetworks.ssid + ".", "You may need to reconnect your device to the ConnecT.");
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loginSucessPopup, true);
                            }
                            else
                            {
                                try
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                catch (Exception)
                                {

                                }
                                connectingShown = false;
                                PopupPage loginSucessPopup = new PopupPage(true);
                                loginSucessPopup.SetLabels("There was an issue communicating to the ConnecT.", "Please try again later.");
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loginSucessPopup, true);
                            }


                            // One-shot timer: returning false stops it after the first tick, so
                            // ButtonClicked clears one second after the result popup is shown.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {

                                ButtonClicked = false;

                                return false;
                            });

                        }
                        catch (Exception err)
                        {
                            // By this point connectingShown is false if the failure came after the
                            // progress popup had already been popped, so it is not popped twice.
                            if (connectingShown)
                            {
                                try
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            // Exceptions are always logged, at Info level. The popup below appears
                            // only when App.displayErrorMSG is set.
                            Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, err);
                            if (App.displayErrorMSG)
                            {
                                Console.WriteLine(err.ToString());
                                PopupPage errorPopup = new PopupPage(true);
                                errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopup, true);
                            }

                            // Clears the flag after a failure too, so the buttons become usable
                            // again one second later.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {

                                ButtonClicked = false;

                                return false;
                            });

                        }

                    });
                    layout.Children.Add(buttonConnect, 3, x);


                    ImageButton editImageClick = new ImageButton() { Source = ImageSource.FromResource(imagePath + "Edit.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent };
                    // This command is synchronous, and the push below is not awaited, so the catch
                    // sees only exceptions thrown before PushAsync returns its task.
                    editImageClick.Command = new Command(() =>
                    {
                        try
                        {
                            if (ButtonClicked == false)
                            {
                                ButtonClicked = true;

                                // Passes this row's captured network to the edit popup.
                                UpdateWiFiPopup updateWiFiPopup = new UpdateWiFiPopup(savedNetworks);
                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(updateWiFiPopup, true);




                                // The flag is cleared one second after the push, whether or not
                                // the edit popup is still open.
                                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                {

                                    ButtonClicked = false;

                                    return false;
                                });

                            }

                        }
                        catch (Exception err)
                        {
                            Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, err);
                            if (App.displayErrorMSG)
                            {
                                Console.WriteLine(err.ToString());
                                PopupPage errorPopup = new PopupPage(true);
                                errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopup, true);
                            }

                            // Resets the flag even if the exception came before it was set, which
                            // leaves it false as before.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {

                                ButtonClicked = false;

                                return false;
                            });

                        }
                    });
                    layout.Children.Add(editImageClick, 4, x);

                    ImageButton deleteImageClick = new ImageButton() { Source = ImageSource.FromResource(imagePath + "Delete.png"), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent };
                    // Same pattern as edit: set the flag, push a popup for this row's network
                    // without awaiting it, then clear the flag after one second.
                    deleteImageClick.Command = new Command(() =>
                    {
                        try
                        {
                            if (ButtonClicked == false)
                            {

                                ButtonClicked = true;
                                // ForgetNetworkPopup receives the same captured network as the
                                // edit button on this row.
                                ForgetNetworkPopup updateWiFiPopup = new ForgetNetworkPopup(savedNetworks);
                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(updateWiFiPopup, true);
                                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                                {
                                    ButtonClicked = false;
                                    return false;
                                });



                            }



                        }
                        catch (Exception err)
                        {
                            Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, err);
                            if (App.displayErrorMSG)
                            {
                                Console.WriteLine(err.ToString());
                                PopupPage errorPopup = new PopupPage(true);
                                errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopup, true);
                            }

                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {

                                ButtonClicked = false;

                                return false;
                            });

                        }
                    });
                    layout.Children.Add(deleteImageClick, 5, x);
                    // Move to the next row. The grid starts with rows up to index 8, so once x
                    // passes 8 a 35-unit row is added for the next network. For example, the
                    // seventh network lands in row 8, x becomes 9, and row 9 is added.
                    x++;

                    if (x > 8)
                    {
                        layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
                    }

                }

                // The Close bar is appended to the XAML stack after whatever that stack already
                // holds, so it appears below the network grid.
                stack.Children.Add(layout_menu);
            }
            catch (Exception err)
            {
                // Constructor failures are logged and optionally reported, and the page keeps
                // whatever rows were added before the exception.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, err);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(err.ToString());
                    PopupPage errorPopup = new PopupPage(true);
                    errorPopup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopup, true);
                }
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }



        /// <summary>
        /// Both branches return true, which tells the platform the press was handled, so the
        /// default back navigation never runs. With preventBackButton false, this popup is popped
        /// explicitly instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (this.preventBackButton == false)
            {
                try
                {
                    // Not awaited, so the try only catches exceptions thrown before PopAsync
                    // returns its task.
                    PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception)
                {

                }

                return true;

            }
            else
            {
                return true;
            }



        }



    }
}
