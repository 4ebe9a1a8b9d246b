/*
 * Builds one white row for a registered product: a name-and-serial column followed by five image
 * buttons, each in its own small grid. Every button's click handler follows one pattern: it sets
 * this view's ButtonClicked and the parent MyRegisteredProducts' ButtonClicked, opens a page or
 * popup, and clears both flags one second after the push finishes or fails. Failures are logged to
 * Rollbar at Critical level. When App.displayErrorMSG is set, they are also written to the console
 * and shown in an error popup. The constructor never sets Text on recoverLabel, passwordLabel,
 * editLabel or deleteLabel, so those labels stay blank unless code holding this view fills them.
 */
using System;
using Xamarin.Forms;
using Dalvotra.Views;
using Dalvotra.Utility;
using Rg.Plugins.Popup.Services;
namespace Dalvotra
{
    public class RegisteredProductView : ContentView
    {
        public String imagePath { get; set; }
        /// <summary>
        /// Tap guard shared by all five buttons. While it is true, any further tap on any button in
        /// this row is ignored, so a double tap cannot open two pages or popups.
        /// </summary>
        public Boolean ButtonClicked { get; set; }
        /// <summary>
        /// These labels are public so code outside this class can reach and change them after the
        /// view is built.
        /// </summary>
        public Label valueLabel { get; set; }
        public Label serialNumberLabel { get; set; }
        public Label recoverLabel { get; set; }
        public Label passwordLabel { get; set; }
        public Label editLabel { get; set; }
        public Label deleteLabel { get; set; }
        /// <summary>
        /// The view argument is only used for its ButtonClicked flag, which is set and cleared
        /// alongside this row's own flag. The value argument supplies the nickname, model number,
        /// serial number, id and QR code list passed to the opened pages.
        /// </summary>
        public RegisteredProductView(MyRegisteredProducts view, RegisteredInformation value)
        {
            // Prefix for embedded resource names. For example, "Dalvotra.images." + "Edit.png"
            // gives "Dalvotra.images.Edit.png", which must match the resource's namespace and
            // folder exactly or the image is blank.
            imagePath = "Dalvotra.images.";
            // Starts false so the first tap on any button goes through.
            ButtonClicked = false;
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            // The star weights add up to 1.0 (0.45 + 5 × 0.11), so the name column gets 45% of the
            // width and each button column 11%. For a 400-unit row, that is 180 and 44 units each,
            // before column spacing is taken out.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.11, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.11, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.11, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.11, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.11, GridUnitType.Star) });

            var stacklayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            // Shows either the nickname or the model number, chosen just below. It is the only
            // label here that uses the brand blue and the full App.fontSize.
            valueLabel = new Label
            {
                TextColor = DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = App.fontSize,
            };
            // Both the null check and the length check are needed, so an empty nickname also falls
            // back. For example, a nickname of "" shows product.model_number instead.
            if (value.nickname != null && value.nickname.Length > 0)
            {
                valueLabel.Text = value.nickname;
            }
            else
            {
                valueLabel.Text = value.product.model_number;
            }
            

            // Two points smaller than the name, with a 5-unit left and top margin so it sits
            // slightly indented under the name.
            serialNumberLabel  = new Label
            {
                Text = value.serial_number,
                FontSize = App.fontSize - 2,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 0, 0)
            };


            stacklayout.Children.Add(valueLabel);
            stacklayout.Children.Add(serialNumberLabel);


            var gridAuthorize = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            // Sits alone in gridAuthorize, so it takes that grid's default row and column 0.
            // gridAuthorize is placed in column 2 of the outer grid.
            ImageButton authButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "AddAccount.png"),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                BackgroundColor = Color.Transparent
            };

            gridAuthorize.Children.Add(authButton);


            
            var trackerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            // Sits alone in trackerGrid, which goes in column 3 of the outer grid.
            ImageButton findTrack = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "FindMyDevice.png"),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                BackgroundColor = Color.Transparent
            };


            trackerGrid.Children.Add(findTrack);
            // Holds the password button in row 0 and a two-label stack in row 1. The grid gains
            // its second row from that Add call, since no row definitions are declared.
            var passwordGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            ImageButton passwordButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "RecoverPassword.png"),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                BackgroundColor = Color.Transparent
            };



            // Stacks recoverLabel above passwordLabel under the password button.
            var passwordLabelStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            recoverLabel = new Label
            {
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                Margin = new Thickness(0, 2, 0, 0)
            };
            passwordLabel = new Label
            {
                
                FontSize = App.fontSize,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            passwordLabelStack.Children.Add(recoverLabel);
            passwordLabelStack.Children.Add(passwordLabel);
            passwordGrid.Children.Add(passwordButton, 0, 0);
            passwordGrid.Children.Add(passwordLabelStack, 0, 1);
          
            // Same two-row layout as passwordGrid, but with a single label under the button.
            var editGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            ImageButton editButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                BackgroundColor = Color.Transparent
            };
            editLabel = new Label
            {
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                Margin = new Thickness(0, 2, 0, 0)
            };

            // The (column, row) arguments put the button on top and the label beneath it.
            editGrid.Children.Add(editButton, 0, 0);
            editGrid.Children.Add(editLabel, 0, 1);

            



            // Placed in the last column (5) of the outer grid.
            var deleteGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };


            ImageButton deleteButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "Delete.png"),
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                BackgroundColor = Color.Transparent
            };
            deleteLabel = new Label
            {
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                Margin = new Thickness(0, 2, 0, 0)
            };
            deleteGrid.Children.Add(deleteButton, 0, 0);
            deleteGrid.Children.Add(deleteLabel, 0, 1);
         

            // Column order differs from creation order: 0 name/serial, 1 password, 2 authorize, 3
            // tracker, 4 edit, 5 delete. Changing a column count or the star weights above must
            // keep these indexes within the six defined columns.
            grid.Children.Add(stacklayout, 0, 0);
            grid.Children.Add(passwordGrid, 1, 0);
            grid.Children.Add(gridAuthorize, 2, 0);
            grid.Children.Add(trackerGrid, 3, 0);
            grid.Children.Add(editGrid, 4, 0);
            grid.Children.Add(deleteGrid, 5, 0);
            
            // Opens a full page on the navigation stack, not a popup, passing the whole
            // registration record.
            authButton.Clicked += async (sender, e) =>
            {
                // A tap while the flag is set falls through with no feedback.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    // Mirrors the guard onto the parent page so the parent can also see that a tap
                    // from this row is in progress.
                    view.ButtonClicked = true;
                    try
                    {
                        // The timer is started only after this await completes, so the flags stay
                        // set for the whole push plus one more second.
                        await Navigation.PushAsync(new ManageAuthorizedUsers(value));
                        // Returning false makes the timer fire once. This one-shot delay is the
                        // only place the flags are reset on success.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception ex)
                    {
                        // Logged whether or not the error popup is enabled.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        // With App.displayErrorMSG off, the user sees nothing, and only the
                        // Rollbar log records the failure.
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage();
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(page);
                        }
                        // The failure path resets the flags the same way, so a failed push does
                        // not leave every button in the row disabled.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                }
            };
            // Pushes a MainPage built from the static GridPage.currentConnectInformation, a false
            // flag, and this registration's id and serial number.
            findTrack.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    view.ButtonClicked = true;
                    try
                    {
                        // GridPage.currentConnectInformation is read at tap time, not at
                        // construction, so it reflects whatever that static holds when the user
                        // taps.
                        await Navigation.PushAsync(new MainPage(GridPage.currentConnectInformation, false, value.id, value.serial_number));
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage();
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(page);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                }
            };
            // Opens a popup rather than a page, using the id of the first entry in
            // redactedQrCodes.
            passwordButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    view.ButtonClicked = true;
                    try
                    {
                        // If redactedQrCodes is empty or null, this expression throws before any
                        // popup opens. The catch below then logs the error and resets the flags.
                        await PopupNavigation.Instance.PushAsync(new RecoverQRInformation(value.redactedQrCodes[0].id));
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage();
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(page);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                }
            };
            // Opens the edit popup with the serial number, id and current nickname. The nickname
            // is passed as stored, so it may be null or empty.
            editButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    view.ButtonClicked = true;
                    try
                    {
                        // Uses PopupNavigation instead of Navigation. The flag reset waits only
                        // for the popup push, not for the popup to be closed.
                        await PopupNavigation.Instance.PushAsync(new EditGPSDevice(value.serial_number, value.id, value.nickname));
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage();
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(page);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                }
            };
            // Opens the delete popup, which receives only the registration id.
            deleteButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    view.ButtonClicked = true;
                    try
                    {
                        // Like the edit and password handlers, this awaits only the popup push.
                        // After one second the row accepts taps again even if the popup is still
                        // open.
                        await PopupNavigation.Instance.PushAsync(new DeleteRegistration(value.id));
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage();
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(page);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            view.ButtonClicked = false;
                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                }
            };

            // Set after all handlers are attached, so the grid is already fully wired when it is
            // shown.
            this.Content = grid;


        }
        /// <summary>
        /// Runs whenever the platform assigns this view a size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Calling the base implementation first keeps the normal ContentView layout of the
            // grid.
            base.OnSizeAllocated(width, height);
            // Screen width divided by pixel density. For example, a width of 1080 with a density
            // of 3 gives 360.
            var intPrintHeight = App.ScreenWidth / App.PixelDensity;
        }
    }
}
