/*
 * Shows a popup of buttons that copy a saved device position, and optionally the phone position,
 * to the clipboard as "latitude, longitude" text, then push a confirmation popup. One
 * ButtonClicked flag is shared by both share handlers and the Close handler. Each share tap sets
 * the flag and a one-shot timer clears it about a second later, so repeated taps in that window
 * are ignored. Failures are logged to Rollbar and, when App.displayErrorMSG is set, shown to the
 * user in an error popup.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using Rollbar;
using Rg.Plugins.Popup.Services;
using Plugin.Clipboard;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareLocationPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region BindingContexts

        /// <summary>
        /// When true, OnBackButtonPressed does not pop the popup. The constructor starts it as
        /// false.
        /// </summary>
        public bool preventBackButton { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// Shared tap lock. Either share handler sets it, and while it is true both share handlers
        /// and Close do nothing.
        /// </summary>
        public bool ButtonClicked { get; set; }

        #endregion

        /// <summary>
        /// Both positions are captured by the click lambdas, so they are fixed at construction and
        /// later position changes are not seen. The phone button is created either way but only
        /// added when ShouldShowUserLocation is true.
        /// </summary>
        public ShareLocationPopup(Position currentConnectLocation, Position currentPhoneLocation, bool ShouldShowUserLocation)
        {
            try
            {
                InitializeComponent();
                
                ButtonClicked = false;

                preventBackButton = false;

                imagePath = "Dalvotra.images.";

                // The buttons are built in code and placed into the XAML-declared stack, which
                // exists only after InitializeComponent has run.
                var SharePhoneConnectButton = new Button()
                {
                    Text = "Share Device Location",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20)
                };

                var SharePhoneLocationButton = new Button()
                {
                    Text = "Share Phone Location",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20)
                };

                var CloseButton = new Button()
                {
                    Text = "Close",
                    FontSize = App.fontSize,
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(20)
                };

                CloseButton.Clicked += CloseButton_Clicked;

                // Resulting order is device button, then the optional phone button, then Close.
                stack.Children.Add(SharePhoneConnectButton);
                if (ShouldShowUserLocation)
                {
                    stack.Children.Add(SharePhoneLocationButton);
                }
                stack.Children.Add(CloseButton);

                SharePhoneConnectButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Example: a tap at 0 s sets the lock, a second tap at 0.5 s falls through
                        // this check, and a tap after the timer fires is accepted again.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            // Copies as "latitude, longitude" using the invariant culture, so the
                            // decimal separator is always a period whatever the device culture.
                            CrossClipboard.Current.SetText(currentConnectLocation.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + currentConnectLocation.Longitude.ToString(CultureInfo.InvariantCulture));

                            // This is the project's PopupPage type, not the Rg base class, which
                            // is written fully qualified in the class declaration. The
                            // confirmation is pushed on top of this popup.
                            var pagee = new PopupPage(true);
                            pagee.setLabelText("Your location information has been copied to the clipboard", false);
                            await PopupNavigation.Instance.PushAsync(pagee);

                            // Returning false makes the timer run once. It starts only after
                            // PushAsync completes, so the lock lasts for the push time plus one
                            // second.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        // The lock is released below even on failure. Without that, a throw after
                        // the flag is set would block every button until the popup is rebuilt.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(error.ToString());
                            var page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                // Same flow as the device button, but it copies the phone position.
                SharePhoneLocationButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            CrossClipboard.Current.SetText(currentPhoneLocation.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + currentPhoneLocation.Longitude.ToString(CultureInfo.InvariantCulture));

                            var pagee = new PopupPage(true);
                            pagee.setLabelText("Your location information has been copied to the clipboard", false);
                            await PopupNavigation.Instance.PushAsync(pagee);

                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(error.ToString());
                            var page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(page, true);
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };
            }
            catch (Exception error)
            {
                // A throw here can leave the popup partly built, for example with handlers not yet
                // attached.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(error.ToString());
                    var page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // The push is not awaited because a constructor cannot await.
                    PopupNavigation.Instance.PushAsync(page, true);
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

        protected override bool OnBackButtonPressed()
        {
            // Both paths return true, so the back press is always consumed. The popup is popped
            // only when back is not being prevented.
            if (!preventBackButton)
            {
                PopupNavigation.Instance.PopAsync();
                return true;
            }

            return true;
        }

        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            // Close is ignored while a share lock is active, so it cannot pop during the window
            // after a copy.
            if (!ButtonClicked)
            {
                try
                {
                    // PopAsync pops the most recently pushed popup. Any exception it throws is
                    // swallowed.
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception)
                {
                    //Do nothing
                }
            }
        }
    }
}
