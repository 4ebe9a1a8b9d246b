/*
 * Shows a popup form that collects a guest's name, email, owner flag and expiry date into a
 * CreateUserRegistration bound to the given registration id, then sends it through the
 * IUserRegistrations dependency service. Submitting validates the entries, swaps the form for a
 * loading indicator, and then shows the server's result with a Continue button. Continue and
 * Cancel share one handler: it closes the popup and raises OnUpdateScreen only if a registration
 * succeeded, so the caller can refresh. ButtonClicked is a shared guard that each handler sets on
 * entry; submit clears it one second later with a one-shot timer.
 */
using Rollbar;
using Syncfusion.XForms.Buttons;
using System;
using System.Globalization;
using Dalvotra.Interfaces;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAuthorizedUser : Rg.Plugins.Popup.Pages.PopupPage
    {
        public delegate void UpdateScreen();
        public event UpdateScreen OnUpdateScreen;
        public bool ButtonClicked { get; set; }
        public bool preventBackButton { get; set; }
        public CreateUserRegistration userRegistration { get; set; }
        public string imagePath { get; set; }
        public bool isOwner { get; set; }
        public bool updateScreen { get; set; }

        public AddAuthorizedUser(RegisteredInformation information)
        {
            InitializeComponent();
            isOwner = false;
            updateScreen = false;
            ButtonClicked = false;
            imagePath = "Dalvotra.images.";
            // The same registration object is reused for every submit attempt in this popup, so
            // each attempt overwrites the fields set by the one before.
            userRegistration = new CreateUserRegistration() { registration_id = information.id };

            AcceptButton.Clicked += SubmitButton_Clicked;
            CancelButton.Clicked += CancelButton_Clicked;
            ContinueButton.Clicked += CancelButton_Clicked;

            // These start at the app-wide font size; the form fields and labels are later resized
            // by width in OnSizeAllocated.
            Load.FontSize = App.fontSize;
            ContactForm.FontSize = App.fontSize;
            WifiSourceError.FontSize = App.fontSize;
            AcceptButton.FontSize = App.fontSize;
            CancelButton.FontSize = App.fontSize;
            SuccessOrFailureLabel.FontSize = App.fontSize;
            ContinueButton.FontSize = App.fontSize;
            // Contact questions table definitions
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            // The star weights split the width 20:5:75, so a 400-unit-wide grid gives columns of
            // 80, 20 and 300.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) });
            // Five fixed 60-unit rows; the owner checkbox goes in the third row.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

            // The checkbox is built in code rather than XAML so its StateChanged handler can close
            // over it and update its own text.
            SfCheckBox checkbox = new SfCheckBox { Text = "Is Owner: False", IsChecked = false, IsVisible = true, CheckedColor = DalvotraColors.DalvotraBlue(), Margin = new Thickness(0, 5, 15, 0), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HorizontalTextAlignment = TextAlignment.Center };
            checkbox.StateChanged += delegate (object sender, StateChangedEventArgs e)
            {
                // Owners get no expiry, so the expiry picker and its labels are hidden while the
                // box is checked and shown again when it is cleared.
                if (e.IsChecked.Value == true)
                {
                    isOwner = true;
                    checkbox.Text = "Is Owner: True";
                    ExpiresAsterik.IsVisible = false;
                    ExpiresPicker.IsVisible = false;
                    ExpiresLabel.IsVisible = false;
                }
                else
                {
                    isOwner = false;
                    checkbox.Text = "Is Owner: False";
                    ExpiresAsterik.IsVisible = true;
                    ExpiresPicker.IsVisible = true;
                    ExpiresLabel.IsVisible = true;
                }
            };

            // User Section
            AcceptButton.Clicked += SubmitButton_Clicked;
            CancelButton.Clicked += CancelButton_Clicked;
            ContinueButton.Clicked += CancelButton_Clicked;
            // Column 2 is the wide 75-star column; row 2 is the third row.
            grid.Children.Add(checkbox, 2, 2);
            
        }

        /// <summary>
        /// Serves both Cancel and Continue. If ButtonClicked is still set, the tap is ignored, so a
        /// Continue tap within a second of a submit does nothing.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // updateScreen is set only after a successful registration, so cancelling without
                // a success closes the popup without notifying the listener.
                if (updateScreen)
                    OnUpdateScreen?.Invoke();
                try { await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(); }
                catch (Exception ex) { }
            }
        }

        /**
         * Closes the popup on the android hardware back button unless that is prevented
         */
        protected override bool OnBackButtonPressed()
        {
            // Both branches return true, so the platform's own back handling is always suppressed.
            // When back is allowed, the popup pops itself, without raising OnUpdateScreen and
            // without awaiting the pop.
            if (!this.preventBackButton)
            {
                try { Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(); }
                catch (Exception ex) { }
                return true;
            }
            else
                return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // width * .125 / 3 equals width / 24, so a 360-unit-wide page gives a font size of 15.
            NameEntry.FontSize = width * .125 / 3;
            NameAsterik.FontSize = width * .125 / 3;
            NameLabel.FontSize = width * .125 / 3;
            EmailLabel.FontSize = width * .125 / 3;
            EmailAsterik.FontSize = width * .125 / 3;
            EmailEntry.FontSize = width * .125 / 3;
            OwnerAsterik.FontSize = width * .125 / 3;
            OwnerLabel.FontSize = width * .125 / 3;
            ExpiresAsterik.FontSize = width * .125 / 3;
            ExpiresLabel.FontSize = width * .125 / 3;
            ExpiresPicker.FontSize = width * .125 / 3;
        }

        /// <summary>
        /// Device.StartTimer repeats while its callback returns true, so returning false makes this
        /// a one-shot reset of the guard.
        /// </summary>
        bool ClickedReset()
        {
            this.ButtonClicked = false;
            return false;
        }

        private async void SubmitButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    bool shouldSubmit = true;
                    // A name needs at least five characters, so a four-letter name such as "Anne"
                    // is rejected.
                    if (NameEntry.Text != null && NameEntry.Text.Length > 4)
                        userRegistration.name = NameEntry.Text;
                    else
                    {
                        WifiSourceError.Text = "A name for the guest must be entered";
                        shouldSubmit = false;
                    }
                    if (EmailEntry.Text != null && ValidationHelper.IsValidEmailAddress(EmailEntry.Text))
                        userRegistration.email = EmailEntry.Text;
                    else
                    {
                        // Only one error line exists, so when both the name and the email fail,
                        // the later email message replaces the name message.
                        WifiSourceError.Text = "An email address for the guest must be entered";
                        shouldSubmit = false;
                    }
                    // Owners are sent without an expiry, even after an earlier non-owner attempt
                    // in this popup.
                    if (isOwner)
                    {
                        // The owner flag is sent as the string "1" or "0", not as a boolean.
                        userRegistration.owner = "1";
                        userRegistration.access_expires_at = null;
                    }
                    else
                    {
                        userRegistration.owner = "0";
                        DateTime date = ExpiresPicker.Date;
                        // The invariant "M/d/yyyy" format makes the split order fixed: "3/7/YYYY"
                        // becomes ["3","7","YYYY"] and then "YYYY-3-7 12:00:00", with no zero
                        // padding and a fixed noon time.
                        String[] splitDateString = ExpiresPicker.Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture).Split('/');
                        String serverDateString = splitDateString[2] + "-" + splitDateString[0] + "-" + splitDateString[1] + " 12:00:00";
                        userRegistration.access_expires_at = serverDateString;
                    }



                    if (shouldSubmit == true)
                    {
                        // The form, its buttons and the error line are hidden while the request
                        // runs; only the loading label and spinner stay visible.
                        WifiSourceError.IsVisible = false;
                        grid.IsVisible = false;
                        ContactForm.IsVisible = false;
                        buttongrid.IsVisible = false;
                        Load.Text = "Waiting for a response from the server...";
                        Load.IsVisible = true;
                        activity.IsVisible = true;
                        stack.Padding = new Thickness(20, 20, 20, 20);
                        // The service call runs on a background task so the spinner can animate
                        // while the page awaits the response.
                        var response = await System.Threading.Tasks.Task.Run(() => DependencyService.Get<IUserRegistrations>().CreateUserRegistration(userRegistration));

                        // "failed" in identifier marks a failed request; any other value counts as
                        // success.
                        if (response.identifier != "failed")
                        {
                            // Setting this flag makes the later Continue tap raise OnUpdateScreen.
                            updateScreen = true;
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            SuccessOrFailureLabel.Text = "The guest user has been granted access!";
                            SuccessOrFailureLabel.IsVisible = true;
                            ContinueButton.IsVisible = true;
                        }
                        else
                        {
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            ContinueButton.IsVisible = true;
                            // The generic "Exception thrown" message is replaced with a
                            // connectivity hint; any other server message is shown as it is.
                            if (response.message.Equals("Exception thrown", StringComparison.OrdinalIgnoreCase))
                                SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. " +
                                                                "Please check your internet connection " +
                                                                "and try again";
                            else
                                SuccessOrFailureLabel.Text = response.message;
                            SuccessOrFailureLabel.IsVisible = true;
                        }
                    }
                    else
                        WifiSourceError.IsVisible = true;
                    // The guard is released one second after every outcome, so a failed validation
                    // can be corrected and submitted again.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickedReset);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged; the error popup is shown to the user only when
                // App.displayErrorMSG is set.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    // This unqualified PopupPage is a different type from the Rg.Plugins base
                    // class of this page.
                    PopupPage page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
                }
                // The guard is also released after an exception, so another submit is possible.
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickedReset);
                return;
            }
        }
    }
}
