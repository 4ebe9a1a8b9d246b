/*
 * Shows whether a software update is available and steps the user from Continue to Update Now to a
 * circular progress display. The constructor builds the header and body around grids declared in
 * the XAML (grid, layout, content) and subscribes to the view model's progress events and to
 * device-disconnect messages. OnDisappearing removes those subscriptions. Three buttons share one
 * grid cell, and their IsVisible flags decide which one shows at each step. Button text doubles as
 * state: "Done" tells the Continue and Cancel handlers to just leave the page.
 */
using System;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSoftwareUpdatePage : ContentPage
    {
        /// <summary>
        /// Kept as fields so the click and progress handlers can later change their visibility and
        /// text.
        /// </summary>
        private Button ContinueButton;
        private Button UpdateButton;
        private Button CancelButton;
        private Label doNotTurnOffLabel;
        private Label softwareupdatinglabel;
        private Syncfusion.XForms.ProgressBar.SfCircularProgressBar progressbar;
        /// <summary>
        /// Makes sure only one reconnect popup is pushed per disconnect. It is set on the first
        /// disconnect message and cleared after a successful reconnection.
        /// </summary>
        public bool deviceDisconnected = false;
        public string imagePath { get; set; }
        /// <summary>
        /// Latch for the back button, so fast repeated taps pop the page only once.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Undoes what the constructor set up, so the page stops reacting to messages and view
        /// model events once it has left the screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            viewModel.close();
            IgnoreDisconnects();
            // The same method groups used in the constructor must be removed here; otherwise the
            // view model keeps a delegate to this page and keeps calling its handlers.
            viewModel.OnIDUFirmwareDownloadProgressChangedd -= ViewModel_OnFirmwareUpdateProgressChanged;
            viewModel.OnODUFirmwareDownloadProgessChanged -= ViewModel_OnFirmwareDownloadProgessChanged;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so viewModel already exists when the
        /// constructor reads it.
        /// </summary>
        public TravSoftwareUpdateViewModel viewModel = new TravSoftwareUpdateViewModel();

        public TravSoftwareUpdatePage(bool updateAvailable)
        {
            InitializeComponent();
            // The argument is overwritten here, so the page always shows the view model's answer
            // rather than the caller's value.
            updateAvailable = viewModel.isUpdateAvailable();
            // Paired with IgnoreDisconnects in OnDisappearing.
            ObserveDisconnects();

            viewModel.OnIDUFirmwareDownloadProgressChangedd += ViewModel_OnFirmwareUpdateProgressChanged;
            viewModel.OnODUFirmwareDownloadProgessChanged += ViewModel_OnFirmwareDownloadProgessChanged;

            // Images are loaded as embedded resources named prefix plus file name, e.g.
            // "Dalvotra.images.WLogoWhite.png".
            imagePath = "Dalvotra.images.";
            BackgroundImageSource = "Background960x1440.png";

            // Header: one 45-unit row and proportional columns 0.15 / 0.6 / 0.25. The back button
            // sits in column 0 and the logo in column 2.
            grid.RowDefinitions.Add(new RowDefinition() { Height = 45 });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.25, GridUnitType.Star) });
            grid.BackgroundColor = Color.FromHex("#6D6E71");

            ButtonClicked = false;

            Image logo = new Image();
            logo.Source = ImageSource.FromResource(imagePath + "WLogoWhite.png");
            logo.Aspect = Aspect.AspectFit;
            logo.VerticalOptions = LayoutOptions.Start;
            logo.HorizontalOptions = LayoutOptions.End;
            logo.Margin = new Thickness(0, 5, 5, 5);
            logo.Opacity = 1;

            Frame Frame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };

            ImageButton backButton = new ImageButton();
            backButton.Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png");
            backButton.Aspect = Aspect.AspectFit;
            backButton.VerticalOptions = LayoutOptions.Start;
            backButton.HorizontalOptions = LayoutOptions.Start;
            backButton.Margin = new Thickness(5, 5, 5, 5);
            backButton.Opacity = 1;
            backButton.BackgroundColor = Color.Transparent;
            // ButtonClicked is set before the await, so a second tap during navigation is ignored.
            // It is never reset on this page.
            backButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();
                }
            };

            Image menuButton = new Image
            {
                Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20,
            };

            grid.Children.Add(logo, 2, 0);
            grid.Children.Add(Frame, 0, 0);
            // Shares cell (0,0) with the frame; added later, so it is drawn on top and receives
            // the taps.
            grid.Children.Add(backButton, 0, 0);

            Label title = new Label
            {
                Text = "Software Update",
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            Image logoImage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Update.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };

            Grid overalllayout = new Grid
            {
                BackgroundColor = DalvotraColors.DalvotraBlue()
            };

            overalllayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // Column widths sum to 1.0. overalllayout starts at column 1 and spans 4 columns: 0.1
            // + 0.1 + 0.4 + 0.2 = 0.8 of the width.
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.1, GridUnitType.Star) });

            // Fixed row heights 5, 40, 60, 5, 5, 5, 10, 30. The title goes in row 1 (40), the
            // image in row 2 (60) and the blue overalllayout in row 4, making a thin 5-unit bar.
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });

            layout.Children.Add(title, 0, 1);
            layout.Children.Add(logoImage, 0, 2);

            layout.Children.Add(overalllayout, 1, 4);

            // Title and image span all six columns, so they center across the full width.
            Grid.SetColumnSpan(title, 6);
            Grid.SetColumnSpan(logoImage, 6);
            Grid.SetColumnSpan(overalllayout, 4);

            Label routerHandshakeLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 2,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            this.softwareupdatinglabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15,15,15,0),

            };

            this.doNotTurnOffLabel = new Label()
            {
                Text = "Please do not turn off your system",
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 2,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 15, 15, 0),
            };

            this.UpdateButton = new Button()
            {
                Text = "Update Now",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            UpdateButton.Clicked += UpdateButton_Clicked;

            this.CancelButton = new Button()
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            CancelButton.Clicked += CancelButton_Clicked;

            this.ContinueButton = new Button()
            {
                Text = "Continue",
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                FontSize = App.fontSize,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            ContinueButton.Clicked += ContinueButton_Clicked;


            // A 0–100 range lets a percent value from the view model be assigned to Progress
            // unchanged.
            this.progressbar = new Syncfusion.XForms.ProgressBar.SfCircularProgressBar()
            {
                ProgressColor = DalvotraColors.DalvotraBlue(),
                Minimum = 0,
                Maximum = 100,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Progress = 0,
                Margin = new Thickness(15, 15, 15, 0)
            };

            // Picks the initial message. With no update, Continue is relabeled "Done", which
            // ContinueButton_Clicked checks to close the page instead of offering the update.
            if (updateAvailable)
                this.softwareupdatinglabel.Text = "Update Available";
            else
            {
                ContinueButton.Text = "Done";

                this.softwareupdatinglabel.Text = "Your software is up to date";
            }

            Grid progressBarLayout = new Grid();
            progressBarLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            progressBarLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Label progressLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            // Binds the label to the bar's own Progress, so it updates whenever Progress is set.
            // For example, Progress 42 formats through "{0}%" as "42%".
            progressLabel.BindingContext = progressbar;
            progressLabel.SetBinding(Label.TextProperty, new Binding("Progress", stringFormat: "{0}%"));

            Label progressLabel2 = new Label
            {
                Text = "complete",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            Grid.SetRow(progressLabel, 0);
            Grid.SetRow(progressLabel2, 1);

            progressBarLayout.Children.Add(progressLabel);
            progressBarLayout.Children.Add(progressLabel2);

            // The 3:1 row grid becomes the bar's content, placing the percent above "complete"
            // inside the circle.
            progressbar.Content = progressBarLayout;

            
            StackLayout FirmwareUpdatePage = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            FirmwareUpdatePage.Children.Add(softwareupdatinglabel);
            FirmwareUpdatePage.Children.Add(doNotTurnOffLabel);
            FirmwareUpdatePage.Children.Add(progressbar);

            content.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // Message, warning and progress bar take the top 0.75 of the height; the button cell
            // takes the bottom 0.25.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.75, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.25, GridUnitType.Star) });

            content.Children.Add(FirmwareUpdatePage, 0, 0);
            // All three buttons occupy the same cell. Only the IsVisible flags below and in the
            // handlers keep them from overlapping on screen.
            content.Children.Add(this.CancelButton, 0, 1);
            content.Children.Add(this.ContinueButton, 0, 1);
            content.Children.Add(this.UpdateButton, 0, 1);

            // Start state: only the Continue button and the status label are visible.
            UpdateButton.IsVisible = false;
            CancelButton.IsVisible = false;
            progressbar.IsVisible = false;
            this.doNotTurnOffLabel.IsVisible = false;
        }

        /// <summary>
        /// Moves to the in-progress view: hides Update Now, shows Cancel, the progress bar and the
        /// warning, and changes the status text.
        /// </summary>
        private void UpdateButton_Clicked(object sender, EventArgs e)
        {
            UpdateButton.IsVisible = false;
            CancelButton.IsVisible = true;
            progressbar.IsVisible = true;
            this.doNotTurnOffLabel.IsVisible = true;
            this.softwareupdatinglabel.Text = "Update in progress...";
        }

        /// <summary>
        /// Second step of the flow. With "Done" (no update available) it leaves the page. Otherwise
        /// it swaps Continue for Update Now in the shared cell.
        /// </summary>
        private async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            if (ContinueButton.Text == "Done")
            {
                await Navigation.PopAsync();
                return;
            }
            ContinueButton.IsVisible = false;
            UpdateButton.IsVisible = true;
        }

        /// <summary>
        /// Cancel is relabeled "Done" when progress reaches 100. After that it only leaves the
        /// page; before that it calls cancelUpdate first.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (CancelButton.Text == "Done")
            {
                await Navigation.PopAsync();
            }
            else
            {
                viewModel.cancelUpdate();
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// The message name must match the one in ObserveDisconnects exactly, or the subscription
        /// stays active.
        /// </summary>
        public void IgnoreDisconnects()
        {
            MessagingCenter.Unsubscribe<Models.Dalvotra.WDAL.DalvotraDeviceManager>(this, "SLMPro disconnected");
        }

        /// <summary>
        /// A null device is ignored. Any exception from popping the current popup is swallowed, so
        /// the success popup is still shown. Clearing deviceDisconnected lets a later disconnect
        /// show the reconnect popup again.
        /// </summary>
        public async void HandleSuccessfulReconnection(Models.Bluetooth.Interfaces.IDalvotraDevice device)
        {
            if (device != null)
            {
                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
                var popupPage = new PopupPage(true);
                popupPage.setLabelText("Successfully reconnected to device", false);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                deviceDisconnected = false;
            }
        }

        public async void ObserveDisconnects()
        {
            // Repeated disconnect messages push no further popups until
            // HandleSuccessfulReconnection clears the flag.
            MessagingCenter.Subscribe<Models.Dalvotra.WDAL.DalvotraDeviceManager>(this, "SLMPro disconnected", async (sender) => {
                if (!deviceDisconnected)
                {
                    deviceDisconnected = true;
                    var popupPage = new PopupPage(false);
                    popupPage.setLabelText("Attempting to reconnect to device...", true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                }
            });
        }

        private void ViewModel_OnFirmwareDownloadProgessChanged(int percentComplete)
        {
        }

        /// <summary>
        /// Converts the integer percent to double for the bar, which also refreshes the bound
        /// percent label.
        /// </summary>
        private void ViewModel_OnFirmwareUpdateProgressChanged(int percentComplete, Models.Dalvotra.Device.Traveler.FirmwareImageState imageState, Models.Dalvotra.Device.Traveler.OTAState oTAState)
        {
            this.progressbar.Progress = (double)percentComplete;

            // Only an exact 100 completes the view. For example, 99 moves the bar but leaves
            // Cancel as a real cancel.
            if (percentComplete == 100)
            {
                this.CancelButton.Text = "Done";
                this.softwareupdatinglabel.Text = "Update completed";
                this.doNotTurnOffLabel.IsVisible = false;
            }
        }
    }
}
