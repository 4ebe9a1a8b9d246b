/*
 * Builds a health-check popup whose contents depend on isTravler: normally a title, a blue strip,
 * Download Logs and Close; with isTravler true, Calibrate Elevation takes the place of Download
 * Logs. Download Logs checks storage permission and asks for it if needed. It then pushes
 * DownloadLogPopup with the constructor's information argument, or a notice popup if permission is
 * refused. All three buttons share the ButtonClicked flag as a tap guard: a handler returns at
 * once while it is set, sets it itself, and a one-shot one-second timer clears it. Failures go to
 * Rollbar and, when App.displayErrorMSG is on, to an error popup.
 */
using System;
using Dalvotra.Utility;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HealthCheck : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Shared tap guard for the Download Logs, Close and Calibrate handlers, so a second tap
        /// within about a second of the first is ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public string imagePath { get; set; }

        /// <summary>
        /// Read by OnBackButtonPressed; while true, the hardware back button is consumed and does
        /// nothing.
        /// </summary>
        public bool preventBackButton { get; set; }

        /// <summary>
        /// The Download Logs handler captures the constructor's information argument directly
        /// rather than reading this property.
        /// </summary>
        public ConnectInformation connectInformation { get; set; }
        

        public object permissionChecked
        {
            get;
        }

        public HealthCheck(ConnectInformation information, bool isTravler= false)
        {
            try
            {
                // InitializeComponent creates the XAML-declared stack that the controls are added
                // to at the end of the constructor, so it has to run before those Add calls.
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                preventBackButton = true;
                ButtonClicked = false;
                // One absolute 300-unit column and one absolute 5-unit row with a blue background
                // give a thin coloured strip under the title; the empty label only fills its
                // single cell.
                Grid grid = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue(),
                    Children =
                    {
                        new Label
                        {
                        },
                    },
                    ColumnDefinitions =
                    {

                        new ColumnDefinition
                        {
                          Width = new GridLength(300)
                        }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(5)
                        }
                    }

                };

                Label brand = new Label
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Text = "Health Check",
                    FontSize = App.fontSize + 5,
                    Margin = new Thickness(0, 20, 0, 20),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = DalvotraColors.DalvotraBlue()
                };

                Button calibrate = new Button {

                    Text = "Calibrate Elevation",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 20, 0, 20),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,

                };
                calibrate.Clicked += Calibrate_Clicked;

                Button help = new Button
                {

                    Text = "Download Logs",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 20, 0, 20),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,

                };
                // The handler is async, so the guard flag is set before the first await; otherwise
                // a quick second tap could start a second permission request.
                help.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (ButtonClicked)
                            return;

                        ButtonClicked = true;
                        var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            // The rationale alert is shown only when the platform says one should
                            // be, for example after an earlier refusal; either way the request
                            // follows.
                            if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                            {
                                await DisplayAlert("Need Permission", "Dalvotra needs permission to access the storage on this device", "Ok");
                            }

                            // If the result dictionary lacks the Storage key, status keeps the
                            // earlier non-granted value and the refusal popup is shown.
                            var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[] { Plugin.Permissions.Abstractions.Permission.Storage });
                            //Best practice to always check that the key exists
                            if (results.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                                status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                        }
                        if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            await PopupNavigation.Instance.PushAsync(new DownloadLogPopup(information), true);
                        }
                        else
                        {
                            PopupPage popup = new PopupPage(true);
                            popup.setLabelText("In order to download a log file, permission must be granted.",false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }

                        // The callback returns false, so the timer fires once and clears the guard
                        // one second after the popup is pushed, not one second after the tap.
                        Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                            ButtonClicked = false;

                            return false; // True = Repeat again, False = Stop the timer
                        });

                    }
                    catch (Exception eio)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, eio);
                        if (App.displayErrorMSG)
                        {
                                Console.WriteLine(eio.ToString());
                                PopupPage popup = new PopupPage(true);
                                popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                                await PopupNavigation.Instance.PushAsync(popup, true);
                        }

                        // Clearing the guard here as well keeps the button usable after a failure;
                        // without it ButtonClicked would stay true and every later tap would
                        // return early.
                        Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                            ButtonClicked = false;

                            return false;
                        });
                    }

                };

                Button close = new Button
                {
                    Text = "Close",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    Margin = new Thickness(0, 20, 0, 25),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                };
                close.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (ButtonClicked)
                            return;
                        ButtonClicked = true;
                        // Pops the topmost popup, which is this page while no other popup has been
                        // pushed on top of it.
                        await PopupNavigation.Instance.PopAsync(true);
                        Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                            ButtonClicked = false;

                            return false; // True = Repeat again, False = Stop the timer
                        });
                    }
                    catch (Exception oi)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, oi.ToString());
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(oi.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        }
                };
                // The choice is made once, at construction; a page built with isTravler true never
                // gets the Download Logs button, and one built with false never gets Calibrate
                // Elevation.
                if (!isTravler)
                {
                    stack.Children.Add(brand);
                    stack.Children.Add(grid);
                    stack.Children.Add(help);
                    stack.Children.Add(close);
                }
                else
                {
                    stack.Children.Add(brand);
                    stack.Children.Add(grid);
                    stack.Children.Add(calibrate);
                    stack.Children.Add(close);
                }

            }
            catch (Exception e)
            {

                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {

                    Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
                    // A constructor cannot await, so the error popup is pushed without waiting for
                    // the push to complete.
                    PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
            
        }

        /// <summary>
        /// This sets ButtonClicked and clears it one second after the calibration popup is pushed.
        /// </summary>
        private async void Calibrate_Clicked (object sender, EventArgs e)
        {

            // Same guard pattern as the constructor's handlers, written as a condition around the
            // body instead of an early return.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // Push the popup
                await PopupNavigation.Instance.PushAsync(new TravElCalPopup());
                // One-shot timer: returning false stops it after it has cleared the flag once.
                Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                    ButtonClicked = false;

                    return false; // True = Repeat again, False = Stop the timer
                });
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
        protected override bool OnBackButtonPressed()
        {

            // Both branches return true, which tells the platform the press was handled; the page
            // pops itself only when preventBackButton has been set to false after construction.
            if (!preventBackButton)
            {
                try
                {
                    // The pop is not awaited, so the try block only catches exceptions thrown
                    // before PopAsync returns its task.
                    PopupNavigation.Instance.PopAsync(true);
                }
                catch { };
                return true;
            }
            else
                return true;

        
        }

    }
}
