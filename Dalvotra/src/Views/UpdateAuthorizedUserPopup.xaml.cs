/*
 * Shows a popup form that edits one authorized user's registration: whether the user is an owner,
 * whether a new access code is created, and, for non-owners, when access expires. The constructor
 * builds the grid and two checkboxes, whose handlers keep the isOwner and createNewCode flags in
 * step with what the user ticks. Accept_Clicked copies those flags and the picked date into
 * userRegistration, sends it through the IUserRegistrations dependency service on a background
 * task, and replaces the form with a result message. The ButtonClicked flag is shared by both
 * click handlers and blocks a click from acting while an earlier one is being handled. After a
 * successful save, closing the popup raises OnUpdateScreen.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Syncfusion.XForms.Buttons;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Dalvotra.Interfaces;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateAuthorizedUserPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Shared guard for Accept_Clicked and CancelButton_Clicked. A handler sets it when it
        /// starts. After Accept, a one-second timer clears it; Cancel never clears it, because the
        /// popup is closing.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// When true, the back button is swallowed without closing the popup. It is false unless a
        /// caller sets it.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Request payload that Accept_Clicked fills with "1"/"0" flags and, for non-owners only,
        /// the expiry string.
        /// </summary>
        public UpdateUserRegistration userRegistration { get; set; }
        public string imagePath { get; set; }
        public bool isOwner { get; set; }
        public bool createNewCode { get; set; }

        public delegate void UpdateScreen ();
        /// <summary>
        /// Raised by CancelButton_Clicked only when updateScreen is true, which happens only after
        /// a successful save, so listeners refresh only when data actually changed.
        /// </summary>
        public event UpdateScreen OnUpdateScreen;
        public bool updateScreen { get; set; }

        /// <summary>
        /// Its identifier selects which registration the service updates.
        /// </summary>
        public RedactedUserRegistrations redactedUser { get; set; }

        public UpdateAuthorizedUserPopup(RedactedUserRegistrations user)
        {
            InitializeComponent();

            

            isOwner = false;
            createNewCode = false;
            ButtonClicked = false;
            updateScreen = false;

            imagePath = "Dalvotra.images.";

            redactedUser = user;

            // A new payload for each popup, so fields set here never carry over from another user.
            userRegistration = new UpdateUserRegistration();



            AcceptButton.Clicked += Accept_Clicked;
            CancelButton.Clicked += CancelButton_Clicked;
            // Continue shares the Cancel handler, so closing from the result view takes the same
            // path that may raise OnUpdateScreen.
            ContinueButton.Clicked += CancelButton_Clicked;



            Load.FontSize = App.fontSize;
            ContactForm.FontSize = App.fontSize;
            WifiSourceError.FontSize = App.fontSize;
            AcceptButton.FontSize = App.fontSize;
            CancelButton.FontSize = App.fontSize;
            SuccessOrFailureLabel.FontSize = App.fontSize;
            ContinueButton.FontSize = App.fontSize;

            // For columns
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
            // Star weights of .2, .05 and .75 split the width 20%, 5% and 75%; column 2 holds both
            // checkboxes.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.75, GridUnitType.Star) });
            // For Rows
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            // Five fixed rows of 60 units each; the checkboxes sit in rows 1 and 2 of column 2.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });


            //SfCheckbox implementation
            SfCheckBox checkbox = new SfCheckBox
            {
                Text = "Is Owner: False",
                IsChecked = false,
                IsVisible = true,
                CheckedColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(0, 5, 15, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Ticking owner hides the expiry controls, because Accept_Clicked sets no expiry for
            // owners; unticking shows them again.
            checkbox.StateChanged += (sender, e) =>
            {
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

            //SfCheckbox implementation
            SfCheckBox codeCheckbox = new SfCheckBox
            {
                Text = "Create new access code: False",
                IsChecked = false,
                IsVisible = true,
                CheckedColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(0, 5, 15, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Only mirrors the tick into createNewCode and the label text; nothing is sent until
            // Accept.
            codeCheckbox.StateChanged += (sender, e) =>
            {
                if (e.IsChecked.Value == true)
                {
                    codeCheckbox.Text = "Create new access code: True";
                    createNewCode = true;
                }
                else
                {
                    codeCheckbox.Text = "Create new access code: False";
                    createNewCode = false;
                }
            };

            AcceptButton.Clicked += Accept_Clicked;
            CancelButton.Clicked += CancelButton_Clicked;
            ContinueButton.Clicked += CancelButton_Clicked;

            // Grid.Children.Add takes column then row, so this is column 2, row 2.
            grid.Children.Add(checkbox, 2, 2);
            grid.Children.Add(codeCheckbox, 2, 1);
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Once set here, the flag is never cleared on this path, so later Cancel or Continue
            // clicks do nothing while the pop completes.
            if(ButtonClicked == false)
            {
                ButtonClicked = true;

                // The refresh event fires before the pop, while the popup is still on the stack.
                if (updateScreen == true)
                {
                    OnUpdateScreen?.Invoke();
                }

                try
                {
                    // Any exception from the pop is swallowed, so a failed close leaves the popup
                    // open instead of crashing the async void handler.
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            }
        }



        protected override bool OnBackButtonPressed()
        {
            // Both branches return true, so the back press never reaches the page below; the pop
            // is not awaited, and any exception it throws synchronously is ignored.
            if (preventBackButton == false)
            {
                try
                {
                    PopupNavigation.Instance.PopAsync();
                }
                catch { }

                return (true);
            }
            else
            {
                return (true);
            }

        }



        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Font size is width × .125 / 3. For example, a width of 360 gives 15. It is
            // recalculated every time the page is resized.
            OwnerAsterik.FontSize = (width * .125 / 3);
            OwnerLabel.FontSize = (width * .125 / 3);
            ExpiresAsterik.FontSize = (width * .125 / 3);
            ExpiresLabel.FontSize = (width * .125 / 3);
            ExpiresPicker.FontSize = (width * .125 / 3);
            CreateNewCodeLabel.FontSize = (width * .125 / 3);
            CreateNewCodeAsterik.FontSize = (width * .125 / 3);

        }

        private async void Accept_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ButtonClicked == false)
                {
                    ButtonClicked = true;

                    bool isReady = true;


                    if (createNewCode == true)
                    {
                        // The service takes these flags as the strings "1" and "0", not as
                        // booleans.
                        userRegistration.create_code = "1";
                    }
                    else
                    {
                        userRegistration.create_code = "0";
                    }

                    if(isOwner == true)
                    {
                        userRegistration.owner = "1";
                    }
                    else
                    {
                        userRegistration.owner = "0";

                        //Convert date to format for rest
                        var dateString = ExpiresPicker.Date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
                        // The date is formatted invariantly as M/d/yyyy, split on '/' into month,
                        // day and year, then rebuilt as year-month-day with a fixed 12:00:00 time.
                        // Month and day keep no leading zero, so month 3, day 5 comes out as "-3-5
                        // 12:00:00" after the year.
                        var dateSplit = dateString.Split('/');
                        var finalDate = dateSplit[2] + "-" + dateSplit[0] + "-" + dateSplit[1] + " 12:00:00";
                        userRegistration.access_expires_at = finalDate;
                    }

                    if (isReady == true)
                    {
                        // Hides the form and buttons and shows the spinner and waiting text while
                        // the request runs.
                        WifiSourceError.IsVisible = false;


                        grid.IsVisible = false;
                        ContactForm.IsVisible = false;
                        buttongrid.IsVisible = false;
                        Load.Text = "Waiting for a response from the server...";
                        Load.IsVisible = true;
                        activity.IsVisible = true;
                        stack.Padding = new Thickness(20, 20, 20, 20);

                        // Task.Run keeps the service call off the UI thread; the label updates
                        // after the await run on the handler's context.
                        var returnedValue = await Task.Run(() =>
                        {
                            return DependencyService.Get<IUserRegistrations>().UpdateUserRegistration(redactedUser.identifier, userRegistration);

                        });

                        if (returnedValue.isSuccessful == true)
                        {
                            // Lets Continue raise OnUpdateScreen so the caller can reload the
                            // changed user.
                            updateScreen = true;

                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            SuccessOrFailureLabel.Text = "Changes were successful!";
                            SuccessOrFailureLabel.IsVisible = true;
                            ContinueButton.IsVisible = true;
                        }
                        else
                        {
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            ContinueButton.IsVisible = true;

                            // The service's "Exception thrown" message, matched
                            // case-insensitively, is replaced with a connection hint; any other
                            // message is shown as received.
                            if (returnedValue.message.Equals("Exception thrown", StringComparison.OrdinalIgnoreCase))
                            {
                                SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                            }
                            else
                            {
                                SuccessOrFailureLabel.Text = returnedValue.message;
                            }
                            SuccessOrFailureLabel.IsVisible = true;
                        }
                    }

                    // One-shot timer: returning false stops it after its first run, so the guard
                    // clears one second after the result shows.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        resetButtonClicked();
                        return false; // Runs again, or false to stop

                    });
                }
            }
            catch (Exception ex)
            {
                // Show the form again so the user can retry.
                Load.IsVisible = false;
                activity.IsVisible = false;
                grid.IsVisible = true;
                ContactForm.IsVisible = true;
                buttongrid.IsVisible = true;

                // Sends the exception to Rollbar and discards the returned task without awaiting
                // it.
                _ = RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                // App.displayErrorMSG controls both the console dump and the error popup.
                if (App.displayErrorMSG == true)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popupPage = new PopupPage(true);
                    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }

                // Clears the guard after one second, the same as on the normal path, so the user
                // can press Accept again.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    resetButtonClicked();
                    return false; // Runs again, or false to stop

                });
            }
        }

        /// <summary>
        /// Its false return value is not used; both timer lambdas return their own false to stop
        /// repeating.
        /// </summary>
        private bool resetButtonClicked()
        {
            ButtonClicked = false;

            return false;
        }
    }
}
